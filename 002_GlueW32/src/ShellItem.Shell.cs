using System;

namespace GlueW32
{
	public partial class ShellItem
	{
		public void Attach(string displayName)
		{
			throw new NotImplementedException();
		}

		public void ReleaseCachedObjects()
		{
			throw new NotImplementedException();
		}

		public static unsafe void Free(_ITEMIDLIST* pidl)
		{
			throw new NotImplementedException();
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

		public string Path
		{
			get { throw new NotImplementedException(); }
		}
	}
}
