/*
 * Gives names to four common Win32 HRESULT status codes.
 */
namespace Solveto.Win32
{
	public enum HRESULT : uint
	{
		S_OK = 0,
		S_FALSE = 1,
		/// <summary>
		/// Failure codes set the top bit, which is why the enum uses uint.
		/// </summary>
		E_NOTIMPL = 0x80004001,
		E_FAIL = 0x80004005,
	}
}
