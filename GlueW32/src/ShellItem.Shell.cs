using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module
{
	[DllImport("shell32.dll")]
	public static extern unsafe _ITEMIDLIST* ILCreateFromPathA(sbyte* pszPath);
}

namespace GlueW32
{
	public partial class ShellItem
	{
		public unsafe void Attach(string displayName)
		{
			IntPtr name = Marshal.StringToHGlobalAnsi(displayName);
			try
			{
				Attach(Module.ILCreateFromPathA((sbyte*)name));
			}
			finally
			{
				Marshal.FreeHGlobal(name);
			}
		}

		public unsafe void ReleaseCachedObjects()
		{
			if(_pshf != null)
			{
				// IUnknown::Release
				((delegate* unmanaged[Stdcall]<IShellFolder*, uint>)(*(void***)_pshf)[2])(_pshf);
				_pshf = null;
			}
		}

		public static unsafe void Free(_ITEMIDLIST* pidl)
		{
			// The shell's allocator (SHGetMalloc) is the COM task allocator.
			Marshal.FreeCoTaskMem((IntPtr)pidl);
		}

		public string GetDisplayName(uint flags)
		{
			throw new NotImplementedException();
		}

		public unsafe ShellItem[] GetChildren(HWND__* hwnd, uint grfFlags)
		{
			throw new NotImplementedException();
		}

		protected void CheckHasParent()
		{
			throw new NotImplementedException();
		}

		public unsafe IShellFolder* IShellFolder
		{
			get { throw new NotImplementedException(); }
		}

		public unsafe string Path
		{
			get
			{
				sbyte* path = stackalloc sbyte[260];
				return Module.SHGetPathFromIDListA(_pidl, path) != 0 ? new string(path) : null;
			}
		}
	}
}
