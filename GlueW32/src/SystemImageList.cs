namespace GlueW32
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using GlueW32.Win32;
	using System.Windows.Forms;
	using Module=GlueW32.Win32.Module;

	public partial class SystemImageList
	{
		private const uint LVM_SETIMAGELIST = 0x1003;
		private const uint TVM_SETIMAGELIST = 0x1109;
		private const uint LVSIL_NORMAL     = 0;
		private const uint LVSIL_SMALL      = 1;
		private const uint TVSIL_NORMAL     = 0;

		/// <summary>
		/// Handles the HandleCreated event of a ListView and sends LVM_SETIMAGELIST
		/// with the small and the large system image lists.
		///</summary>
		/// <param name="listView">Event source of a handle generation process.</param>
		public static unsafe void OnHandleCreated(ListView listView) {
			HWND__* handle = (HWND__*)listView.Handle.ToPointer();
			Module.SendMessageA(handle,LVM_SETIMAGELIST,LVSIL_SMALL,GetSystemImageListHandle(1));		// Small icons.
			Module.SendMessageA(handle,LVM_SETIMAGELIST,LVSIL_NORMAL,GetSystemImageListHandle(0));		// Large icons.
		}

		/// <summary>
		/// Handles the HandleCreated event of a TreeView and sends TVM_SETIMAGELIST
		/// with the small system image list.
		///</summary>
		/// <param name="treeView">Event source of a handle generation process.</param>
		public static unsafe void OnHandleCreated(TreeView treeView) {
			HWND__* handle = (HWND__*)treeView.Handle.ToPointer();
			Module.SendMessageA(handle,TVM_SETIMAGELIST,TVSIL_NORMAL,GetSystemImageListHandle(1));		// Small icons.
		}

		public static Bitmap GetSystemImageListBitmap(int index) {
			return GetSystemImageListBitmap(index,ShellFileInfo.IconType.Large);
		}
	}
}
