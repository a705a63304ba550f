using System;

namespace GlueW32
{
	using System.Windows.Forms;

	public partial class FolderDialog
	{
		public DialogResult ShowDialog(IWin32Window owner)
		{
			throw new NotImplementedException();
		}
	}
}
