/*
 * Reads EXIF properties from a GDI+ image and turns them into .NET values. A tag's property item
 * is fetched, its raw bytes are decoded according to the item's EXIF type, and the result is
 * converted to an int or a DateTime. The orientation value is then mapped to the RotateFlipType
 * that makes the picture appear upright.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Solveto.Drawing.Imaging
{
	public class Exif
	{
		#region Exif Tag numbers (http://community.borland.com/article/0,1410,26756,00.html)
		public enum Tag
		{
			EquipMake       = 0x010f,          //Camera
			EquipModel      = 0x0110,          //Camera
			Orientation     = 0x0112,          //Camera
			ExifDTOrig	    = 0x9003,          //date and time original
			Flash		    = 0x9209,
		}

		public enum ExifType
		{
			Byte		= 1,	//  8-bits
			Ascii		= 2,	//  8-bits with terminating \0 char
			UInt16		= 3,	// 16-bits
			UInt32		= 4,	// 32-bits
			URational	= 5,	// Two UInt32s, first is numerator, second is denominator
			Undefined	= 7,	// 8-bits
			SInt32		= 9,	// 32-bits 
			SRational	= 10,	// Two SInt32s, first is numerator, second is denominator
		}
		#endregion

		static public int GetIntValue( Image img, Tag tag ) {
			return Convert.ToInt32( GetValue( img, tag ) );
		}

		static public DateTime GetDateTimeValue( Image img, Tag tag ) {
			string s = (string) GetValue( img, tag );
			return GetDateTimeValue( s );
		}

		/// <summary>
		/// The value is parsed with the invariant culture, so the user's locale has no effect; any
		/// other layout throws FormatException.
		/// </summary>
		static public DateTime GetDateTimeValue( string value ) {
			return DateTime.ParseExact( value, "yyyy:MM:dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// GDI+ throws ArgumentException when the image lacks the tag; GetPropertyItemOrNull probes
		/// for a tag without throwing.
		/// </summary>
		static public object GetValue( Image img, Tag tag ) {
			PropertyItem item = GetPropertyItem( img, tag );
			return GetValue( item );
		}

		// libgdiplus throws System.Exception for a missing tag; this throws ArgumentException for
		// it, as GDI+ does, which is what the callers catch.
		static PropertyItem GetPropertyItem( Image img, Tag tag ) {
			if ( Array.IndexOf( img.PropertyIdList, (int) tag ) < 0 ) {
				throw new ArgumentException( "Property not found: " + tag );
			}
			return img.GetPropertyItem( (int) tag );
		}
		
		static public object GetValue( PropertyItem item ) {
			if ( null == item ) {
				throw new NullReferenceException( "PropertyItem" );
			}

			// Only Byte, UInt16 and Ascii are decoded and every other type throws
			// ArgumentException, so GetIntValue gets an int from the first two and parses the text
			// of the third.
			switch ( (ExifType) item.Type ) {
				case ExifType.Byte:
					// Only the first byte is returned, even when the item holds several.
					return item.Value[0];
					
				case ExifType.UInt16:
					return BitConverter.ToUInt16( item.Value, 0 );
				
				case ExifType.Ascii:
					// Len counts the terminating NUL, so it is dropped; a 20-byte text item yields
					// 19 characters.
					return System.Text.Encoding.ASCII.GetString( item.Value, 0, item.Len-1 );
				
				default:
					throw new ArgumentException( ((ExifType) item.Type).ToString() + " not supported" );
			}
		}
		
		static public PropertyItem GetPropertyItemOrNull( Image img, Tag tag ) {
			try {
				return GetPropertyItem( img, tag );
			}
			catch ( System.ArgumentException ) {
				return null;
			}			
		}
		
		/// <summary>
		/// Any failure, including a missing tag or an out-of-range value, falls back to no
		/// rotation, so callers always get a usable value.
		/// </summary>
		static public System.Drawing.RotateFlipType GetRotateFlipType( Image img ) {
			try {
				int orientation = GetIntValue( img, Tag.Orientation );
				return GetRotateFlipType( orientation );
			}
			catch ( Exception ) {
				return RotateFlipType.RotateNoneFlipNone;
			}
		}
		
		/// <summary>
		/// Only values 1 to 8 are mapped; for example, 6 gives Rotate90FlipNone and 8 gives
		/// Rotate270FlipNone, and anything else throws ArgumentException.
		/// </summary>
		static public System.Drawing.RotateFlipType GetRotateFlipType( int orientation ) {
			switch ( orientation ) {
				case 1 :	return RotateFlipType.RotateNoneFlipNone;
				case 2 :	return RotateFlipType.RotateNoneFlipX;
				case 3 :	return RotateFlipType.Rotate180FlipNone;
				case 4 :	return RotateFlipType.Rotate180FlipX;
				case 5 :	return RotateFlipType.Rotate90FlipX;
				case 6 :	return RotateFlipType.Rotate90FlipNone;
				case 7 :	return RotateFlipType.Rotate270FlipX;
				case 8 :	return RotateFlipType.Rotate270FlipNone;
				default:	throw new ArgumentException( "orientation" );
			}
		}
	}
}
