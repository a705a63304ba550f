using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module
{
	[DllImport("kernel32", SetLastError=true)]
	public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* lpMutexAttributes, int bInitialOwner, sbyte* lpName);
}

namespace GlueW32
{
	using System.Text;
	using System.Windows.Forms;
	using Module=GlueW32.Win32.Module;

	public partial class SingleInstanceEventArgs
	{
		public unsafe SingleInstanceEventArgs(IntPtr lParam) {
			_pcds = (tagCOPYDATASTRUCT*)lParam.ToPointer();
		}
	}

	public partial class SingleInstance
	{
		///<summary>
		///Creates the named mutex. The first instance also creates its window named name; a later one
		///finds the window of the first instead.
		///</summary>
		public unsafe SingleInstance(string name, SingleInstanceEventHandler handler) {
			_name = name;
			DataReceived = handler;
			IntPtr pName = Marshal.StringToHGlobalAnsi(name);
			try {
				_hMutex = Module.CreateMutexA(null, 0, (sbyte*)pName);
				// ERROR_ALREADY_EXISTS
				if (Marshal.GetLastWin32Error() == 183) {
					Module.CloseHandle(_hMutex);
					_hMutex = null;
					_hWnd = Module.FindWindowA(null, (sbyte*)pName);
				} else {
					CreateHandle();
				}
			} finally {
				Marshal.FreeHGlobal(pName);
			}
		}

		/// <summary>Sends text to the previous instance as WM_COPYDATA with the id.</summary>
		public unsafe void SendString(IWin32Window owner, int id, string text) {
			byte[] bytes = Encoding.Default.GetBytes(text + "\0");
			fixed (byte* data = bytes) {
				tagCOPYDATASTRUCT cds;
				cds.dwData = (nuint)id;
				cds.cbData = (uint)bytes.Length;
				cds.lpData = data;
				SendMessage(WM_COPYDATA, owner != null ? owner.Handle.ToPointer() : null, &cds);
			}
		}

		public unsafe int SendMessage(uint uMsg, void* wParam, void* lParam) {
			EnsureWindowHandle();
			return Module.SendMessageA(_hWnd, uMsg, (nuint)wParam, (nint)lParam);
		}
	}
}
