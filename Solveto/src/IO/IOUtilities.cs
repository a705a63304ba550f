/*
 * Builds file names that can be created without clashing: it replaces invalid characters, asks
 * Windows for a temporary name, or probes numbered siblings of a file until one can be created
 * new.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Solveto.Win32;

namespace Solveto.IO
{
	public class IOUtilities
	{
		public const int MAX_PATH = 260;
		
		/// <summary>
		/// The output has the same length as the input, with each bad character replaced by '_':
		/// "a/b:c?" becomes "a_b_c_". A null name throws.
		/// </summary>
		static public string ReplaceInvalidPathChars( string name ) {
			char[] chars = new char[name.Length];
			for ( int i = 0; i < name.Length; i++ ) {
				char ch = name[i];
				if ( IsInvalidPathChar( ch ) ) {
					ch = '_';
				}
				
				chars[i] = ch;
			}
			
			return new string( chars );
		}
		
		static public bool IsInvalidPathChar( char ch ) {
			return ch == Path.DirectorySeparatorChar 
				|| ch == Path.AltDirectorySeparatorChar
				|| ch == Path.VolumeSeparatorChar
				|| ch == '?'
				|| ch == '*'
				|| Array.IndexOf( Path.InvalidPathChars, ch ) >= 0;
		}
		
		static public string GetTempFileName( string directory ) {
			StringBuilder builder = new StringBuilder( MAX_PATH );
			if ( 0 == WinKernel.GetTempFileName( 
			        directory, // directory for tmp files
			        "tmp",     // temp file name prefix 
			        0,         // create unique name
			        builder )  // pointer to buffer that receives the name
			   ) {
				Win32Error.ThrowIOError();
			}

			return builder.ToString();
		}
		
		static public FileStream CreateTemporaryFileStream( string path ) {
			return CreateTemporaryFileStream( new FileInfo( path ) );
		}
		
		static public FileStream CreateTemporaryFileStream( FileInfo file ) {
			// Candidates add a counter before the extension again; for example, photo.jpg gives
			// photo.jpg.0.jpg, then photo.jpg.1.jpg, and so on.
			for ( int i = 0; ; i++ ) {
				string path;
				
				try {
					path = Path.Combine( file.DirectoryName, file.Name + "." + i + file.Extension );
					// CreateNew fails if the file exists, so the existence check and the creation
					// happen as one step.
					return new FileStream( path, FileMode.CreateNew );
				}
				catch ( System.IO.IOException ex ) {
					if ( Win32Error.GetErrorCode( ex ) == Win32Error.Code.ERROR_FILE_EXISTS ) {
						// OK, not unique
						continue;
					}
					
					// Any I/O error other than an existing file ends the search.
					throw;
				}
			}
		}
	}
}
