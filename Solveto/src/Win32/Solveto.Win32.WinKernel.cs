/*
 * Declares two kernel32 imports: FormatMessage, which Win32Error.GetMessage uses to turn error
 * codes into text, and GetTempFileName. Both set the last error, so after a failure callers can
 * read it with Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;

namespace Solveto.Win32 {
    public class WinKernel {
        /// <summary>
        /// FormatMessage
        /// <para>[See MSDN] .</para><br/>
        /// </summary>
        [DllImport("kernel32", SetLastError=true)]
        public static extern int FormatMessage(
            int dwFlags, string lpSource, int dwMessageId,
            int dwLanguageId, System.Text.StringBuilder lpBuffer,
            int nSize, string Arguments);
		
        [DllImport("kernel32", SetLastError=true)]
        public static extern int GetTempFileName(
          string lpPathName,         // directory name
          string lpPrefixString,     // file name prefix
          int uUnique,               // integer
          System.Text.StringBuilder lpTempFileName // file name
        );
	}
}
