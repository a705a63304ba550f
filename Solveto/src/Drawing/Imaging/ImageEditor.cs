/*
 * Holds one editable image at a time and owns it: loading by path, by drag and drop or by
 * assigning Image disposes the previous image and raises ImageChanged. Saving either writes the
 * image through a save dialog whose filter lists every installed GDI+ encoder, or applies the EXIF
 * orientation as encoder transformations and removes the orientation tag. Path is known only when
 * the image came from Open or a drop.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Solveto.Drawing.Imaging
{
	public class ImageEditor: IDisposable
	{
		/// <summary>
		/// Owned by this editor: it is disposed when it is replaced and in Dispose.
		/// </summary>
		Image           _image = null;
		string          _path;

		public ImageEditor() {
		}
		
		#region IDisposable Members
		public void Dispose() {
			SetImageCore( null );
		}
		#endregion

		private string TraceCategory {
			get {
				return "ImageEditor";
			}
		}

		public Image Image {
			get {
				return _image;
			}
			set {
				// Without this same-reference check, SetImageCore would dispose the very image
				// being assigned.
				if ( _image == value ) {
					return;
				}

				SetImageCore( value );
				// An assigned image has no file behind it, so the instance SetFilter leaves the
				// dialog's name box empty.
				_path = null;
				
				OnImageChanged();
			}
		}
		
		public bool Is( ImageFormat format ) {
			Image img = Image;
			if ( null == img ) {
				return false;
			}
			return img.RawFormat.Guid == format.Guid;
		}

		Image ImageOrThrow {
			get {
				Image img = this.Image;
				if ( null == img ) {
					throw new ArgumentNullException( "image" );
				}
				
				return img;
			}
		}
		
		public string Path {
			get {
				return _path;
			}
		}

		/// <summary>
		/// Disposes the old image before storing the new one, so callers must not keep using an
		/// image after it has been replaced here.
		/// </summary>
		void SetImageCore( Image value ) {
			if ( null != _image ) {
				_image.Dispose();
			}
			
			_image = value;
		}
		
		public event EventHandler ImageChanged;
		void OnImageChanged() {
			if ( null != ImageChanged ) {
				ImageChanged( this, EventArgs.Empty );
			}
		}

		public void Open( string path ) {
			// Under GDI+, Image.FromFile keeps the file locked while the image is current, and saving
			// over it (the name the save dialog offers) fails, so there the image is read from a copy
			// in memory. libgdiplus (Mono) locks nothing but reads no EXIF tags from a stream, so there
			// it is read from the file. If loading throws, the previous image and path remain.
			SetImageCore( Type.GetType( "Mono.Runtime" ) != null ? Image.FromFile( path )
				: Image.FromStream( new MemoryStream( File.ReadAllBytes( path ) ) ) );
			_path = path;			
			OnImageChanged();
		}
		
		public void RegisterAsDropTarget( Control control ) {
			control.AllowDrop = true;
			control.DragEnter += new DragEventHandler( OnDragEnter );
			control.DragDrop += new DragEventHandler( OnDragDrop );
		}
		
		private void OnDragEnter(object sender, DragEventArgs e) {
			// The effect keeps its default unless a non-empty file list is offered, so other kinds
			// of data can't be dropped.
			string[] files = (string[])e.Data.GetData( DataFormats.FileDrop );
			if ( null != files && files.Length > 0 ) {
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void OnDragDrop(object sender, DragEventArgs e) {
			string[] files = (string[])e.Data.GetData( DataFormats.FileDrop );
			if ( null != files && files.Length > 0 ) {
				// Only the first dropped file is opened, and exceptions from loading propagate out
				// of the drop handler.
				Open( files[0] );
			}
		}
		
		public DialogResult Save( IWin32Window owner ) {
			Image img = ImageOrThrow;
			using ( SaveFileDialog dlg = CreateSaveFileDialog() ) {
				DialogResult res = dlg.ShowDialog( owner );
				if ( res != DialogResult.OK ) {
					return res;
				}
				// The chosen filter isn't passed on; Image.Save receives the file name alone.
				img.Save( dlg.FileName );
			}
			
			return DialogResult.OK;
		}
		
		static public DialogResult Save( IWin32Window owner, Image img, string defaultValue ) {
			if ( null == img ) {
				throw new ArgumentNullException( "image" );
			}

			using ( SaveFileDialog dlg = CreateSaveFileDialog() ) {
				DialogResult res = dlg.ShowDialog( owner );
				if ( res != DialogResult.OK ) {
					return res;
				}

				img.Save( dlg.FileName );
			}
			
			return DialogResult.OK;
		}

		static public SaveFileDialog CreateSaveFileDialog() {
			SaveFileDialog dlg = new SaveFileDialog();
			// Guid.Empty matches no encoder, so the first filter entry is preselected.
			SetFilter( dlg, Guid.Empty );
			return dlg;
		}
		
		public void SetFilter( SaveFileDialog dlg ) {
			dlg.FileName = this.Path;
			
			// Throws NotSupportedException when no installed encoder handles the image's raw
			// format.
			ImageCodecInfo info = GetRawFormatEncoder();
			SetFilter( dlg, info.FormatID );
		}
		
		static public void SetFilter( FileDialog dlg, Guid defaultFileFormat ) {
			ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

			System.Text.StringBuilder filter = new System.Text.StringBuilder();
			int idx = 0;
			int nDefault = 0;
			foreach ( ImageCodecInfo encoder in encoders ) {
				// Each encoder adds a pair in the form "description (patterns)|patterns", and
				// pairs are joined by bars.
				if ( filter.Length > 0 ) {
					filter.Append( "|" );
				}
				filter.Append( encoder.FormatDescription );
				filter.Append( " (" );
				filter.Append( encoder.FilenameExtension );
				filter.Append( ")|" );
				filter.Append( encoder.FilenameExtension );
				
				if ( defaultFileFormat == encoder.FormatID ) {
					nDefault = idx;
				}
				idx += 1;
			}
			
			dlg.Filter = filter.ToString();
			// FilterIndex is one-based while idx counts from zero; with the default at the third
			// encoder, nDefault is 2 and FilterIndex is 3. A default that isn't found leaves index
			// 1.
			dlg.FilterIndex = nDefault + 1;
		}

		/// <summary>
		/// Looks up the encoder for the format the image was loaded in, so a JPEG is re-encoded as
		/// JPEG.
		/// </summary>
		public ImageCodecInfo GetRawFormatEncoder() {
			return GetEncoderInfo( ImageOrThrow.RawFormat.Guid );
		}
		
		static public ImageCodecInfo GetEncoderInfo( string mimeType ) {
            foreach( ImageCodecInfo info in ImageCodecInfo.GetImageEncoders() ) {
                if ( info.MimeType == mimeType ) {
                    return info;
                }
            }

            throw new NotSupportedException( string.Format( "Encoder for MIME {0} not supported", mimeType ) );
		}
		
		static public ImageCodecInfo GetEncoderInfo( Guid formatID ) {
            foreach( ImageCodecInfo info in ImageCodecInfo.GetImageEncoders() ) {
                if ( info.FormatID == formatID ) {
                    return info;
                }
            }

            throw new NotSupportedException( string.Format( "Encoder for GUID {0} not supported", formatID ) );
		}
		
		/// <summary>
		/// Turns a rotate/flip into Encoder.Transformation parameters that are applied while
		/// re-encoding. A combined case needs two steps: Rotate90FlipX becomes rotate 90 plus flip
		/// horizontal. Returns null when nothing is needed, so Save runs without parameters.
		/// </summary>
		static private EncoderParameters GetEncoderParameters( RotateFlipType type ) {	
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			
			switch ( type ) {
				case RotateFlipType.RotateNoneFlipX: {
					list.Add( EncoderValue.TransformFlipHorizontal );
					break;
				}
				
				case RotateFlipType.Rotate180FlipNone: {
					list.Add( EncoderValue.TransformRotate180 );
					break;
				}
				case RotateFlipType.Rotate180FlipX: {
					// Rotating 180 degrees and flipping horizontally equals a vertical flip, so
					// one step is enough.
					list.Add( EncoderValue.TransformFlipVertical );
					break;
				}
				case RotateFlipType.Rotate90FlipNone: {
					list.Add( EncoderValue.TransformRotate90 );
					break;
				}
				case RotateFlipType.Rotate90FlipX: {
					list.Add( EncoderValue.TransformRotate90 );
					list.Add( EncoderValue.TransformFlipHorizontal );
					break;
				}
				case RotateFlipType.Rotate270FlipNone: {
					list.Add( EncoderValue.TransformRotate270 );
					break;
				}
				case RotateFlipType.Rotate270FlipX: {
					list.Add( EncoderValue.TransformRotate90 );
					list.Add( EncoderValue.TransformFlipVertical );
					break;
				}
				
				case RotateFlipType.RotateNoneFlipNone: {
					break;
				}
				
				default: {
					break;
				}
			}
			
			if ( list.Count == 0 ) {
				return null;
			}
			
			EncoderParameters encoderParameters = new EncoderParameters( list.Count );
			Encoder transformEncoder = Encoder.Transformation;
			for ( int i = 0; i < list.Count; i++ ) {
				EncoderValue transform = (EncoderValue) list[i];
				// The transformation parameter takes the EncoderValue as a long.
				encoderParameters.Param[i] = new EncoderParameter( transformEncoder, (long) transform );
			}
			return encoderParameters;
		}
		
		public void AdjustExifOrientation() {
			Image img = ImageOrThrow;
			RotateFlipType type;
			
			// ArgumentException covers both a missing Orientation tag and a value outside 1 to 8;
			// either one leaves the image untouched and raises no event, while other conversion
			// errors propagate.
			try {
				int orientation = Exif.GetIntValue( img, Exif.Tag.Orientation );
				type = Exif.GetRotateFlipType( orientation );
			}
			catch ( ArgumentException ) {
				return;
			}
			
			if ( type == RotateFlipType.RotateNoneFlipNone ) {
				return;
			}
			
			// Rotates the pixels in memory, so the result applies both to display and to a later
			// save in any format. The tag goes with it, so neither a second call nor a viewer of the
			// saved file turns the upright pixels again.
			img.RotateFlip( type );
			img.RemovePropertyItem( (int) Exif.Tag.Orientation );
			OnImageChanged();
		}
		
		public bool CanAdjustExifOrientationOnSave {
			get {
				// Encoder.Transformation is a JPEG encoder parameter, so only JPEG images are
				// turned while saving.
				return Is( ImageFormat.Jpeg );
			}
		}
		
		public EncoderParameters GetEncoderParametersToAdjustExifOrientation() {
			// Here any failure to read the orientation means no transform and a null result,
			// unlike AdjustExifOrientation.
			RotateFlipType type = Exif.GetRotateFlipType( ImageOrThrow );
			return GetEncoderParameters( type );
		}
		
		public DialogResult SaveAdjustExifOrientation( IWin32Window owner ) {
			using ( SaveFileDialog dlg = new SaveFileDialog() ) {
			    // The instance SetFilter prefills Path and preselects the image's own format.
			    this.SetFilter( dlg );
				DialogResult res = dlg.ShowDialog( owner );
				if ( res != DialogResult.OK ) {
					return res;
				}
				SaveAdjustExifOrientation( dlg.FileName );
			}
			
			return DialogResult.OK;
		}

		public void SaveAdjustExifOrientation( string path ) {
			Image img = ImageOrThrow;
			EncoderParameters eps = GetEncoderParametersToAdjustExifOrientation();
			
			// libgdiplus (Mono) ignores Encoder.Transformation, so there the pixels are turned here.
			if ( null != eps && Type.GetType( "Mono.Runtime" ) != null ) {
				img.RotateFlip( Exif.GetRotateFlipType( img ) );
			}

			// The tag is removed only when a transform is applied, so a viewer won't rotate the
			// already upright file a second time.
			if ( null != eps ) {
				img.RemovePropertyItem( (int) Exif.Tag.Orientation );
			}
			
			// Always encodes with the raw-format encoder, whatever extension the target path has;
			// eps may be null.
			img.Save( path, GetRawFormatEncoder(), eps );
		}
	}
}
