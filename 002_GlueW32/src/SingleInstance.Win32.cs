using System;

namespace GlueW32
{
	using System.Windows.Forms;

	public partial class SingleInstanceEventArgs
	{
		public SingleInstanceEventArgs(IntPtr lParam) {
			throw new NotImplementedException();
		}
	}

	public partial class SingleInstance
	{
		public SingleInstance(string name, SingleInstanceEventHandler handler) {
			throw new NotImplementedException();
		}

		public void SendString(IWin32Window owner, int id, string text) {
			throw new NotImplementedException();
		}

		public unsafe int SendMessage(uint uMsg, void* wParam, void* lParam) {
			throw new NotImplementedException();
		}
	}
}
