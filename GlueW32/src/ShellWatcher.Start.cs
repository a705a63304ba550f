using System;

namespace GlueW32
{
	using System.Windows.Forms;
	using GlueW32.Win32;

	public partial class ShellWatcherEventArgs
	{
		/// <summary>The event and the full names of its one or two items.</summary>
		public unsafe ShellWatcherEventArgs(ShellWatcherEventType type, _ITEMIDLIST** pidls) {
			EventType = type;
			FullNames = new string[pidls[0] == null ? 0 : pidls[1] == null ? 1 : 2];
			sbyte* path = stackalloc sbyte[260];
			for (int i = 0; i < FullNames.Length; i++) {
				Module.SHGetPathFromIDListA(pidls[i], path);
				FullNames[i] = new string(path);
			}
		}
	}

	public partial class ShellWatcher
	{
		/// <summary>Starts monitoring all shell events.</summary>
		public unsafe void Start() {
			CreateParams cp = new CreateParams();
			cp.Caption = "";	// Mono can't make a window without a caption.
			CreateHandle(cp);

			PIDLSTRUCT item;
			item.pidl = null;		// The desktop, that is everything.
			item.fRecursive = 1;
			// SHCNRF_InterruptLevel | SHCNRF_ShellLevel, SHCNE_ALLEVENTS, WM_USER + 1.
			_hNotify = Module.SHChangeNotifyRegister((HWND__*)Handle.ToPointer(), 0x0003, 0x7FFFFFFF, 0x0401, 1, &item);
		}

		/// <summary>
		/// Lets the window go. (Mono's NativeWindow.DestroyHandle takes every window for a Control's and
		/// throws InvalidCastException for this one; the window goes when the process ends.)
		/// </summary>
		public override void DestroyHandle() {
			ReleaseHandle();
		}
	}
}
