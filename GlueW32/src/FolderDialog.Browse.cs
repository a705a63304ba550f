using System;

namespace GlueW32
{
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	public partial class FolderDialog
	{
		unsafe delegate int BrowseCallback(HWND__* hwnd, uint uMsg, nint lp, nint pData);

		static unsafe readonly BrowseCallback browseCallback = new BrowseCallback(Module.BrowseCallbackProc);

		const uint BIF_RETURNONLYFSDIRS = 1;

		public
		unsafe DialogResult ShowDialog(IWin32Window owner)
		{
			sbyte* displayName = stackalloc sbyte[260];
			IntPtr title = Marshal.StringToHGlobalAnsi(Title);
			GCHandle self = GCHandle.Alloc(this);
			try
			{
				_browseinfoA bi = new _browseinfoA();
				bi.hwndOwner = owner != null ? (HWND__*)owner.Handle.ToPointer() : null;
				bi.pidlRoot = RootItem != null ? RootItem.Pidl : null;
				bi.pszDisplayName = displayName;
				bi.lpszTitle = (sbyte*)title;
				bi.ulFlags = BIF_RETURNONLYFSDIRS;
				bi.lpfn = Marshal.GetFunctionPointerForDelegate(browseCallback).ToPointer();
				bi.lParam = (nint)GCHandle.ToIntPtr(self);

				_ITEMIDLIST* pidl = Module.SHBrowseForFolderA(&bi);
				if(pidl == null)
					return DialogResult.Cancel;
				ClearSelectedItem();
				SelectedItem = new ShellItem(pidl);
				return DialogResult.OK;
			}
			finally
			{
				self.Free();
				Marshal.FreeHGlobal(title);
			}
		}
	}
}
