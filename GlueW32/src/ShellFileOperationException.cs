/*
 * Defines an ApplicationException subclass that carries an integer error code for callers.
 */
using ApplicationException=System.ApplicationException;

namespace GlueW32
{
	using GlueW32.Win32;
	using Module=GlueW32.Win32.Module;

	public class ShellFileOperationException : ApplicationException
	{
		/// <summary>
		/// Stays 0 unless the code that throws the exception sets it.
		/// </summary>
		public int ErrorCode;
	}
}
