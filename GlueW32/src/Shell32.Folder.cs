using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GlueW32
{
	abstract public
	partial class Shell32
	{
		const int CSIDL_FLAG_CREATE = 0x8000;
		const int MAX_PATH = 260;

		public
		static
		unsafe string GetFolderPath(Form owner, CSIDL csidl, bool create)
		{
			sbyte* path = stackalloc sbyte[MAX_PATH];
			HWND__* hwnd = owner != null ? (HWND__*)owner.Handle.ToPointer() : null;
			int hr = Module.SHGetFolderPathA(hwnd, (int)csidl | (create ? CSIDL_FLAG_CREATE : 0), null, 0, path);
			if(hr != 0)
			{
				Marshal.ThrowExceptionForHR(hr);
				return( null );		// S_FALSE: the folder does not exist
			}
			return( new string(path) );
		}
	};
}
