using System;
using System.Windows.Forms;
using GlueW32;
using Xunit;

public class FolderDialogTests
{
	// Options.ChangeCopyPath: the browser starts at FolderName and gives back the chosen folder.
	[Fact]
	public void ShowDialogReturnsTheChosenFolder()
	{
		Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "echo \"$1/chosen\"");
		try {
			using (FolderDialog dlg = new FolderDialog()) {
				dlg.Title = "Choose";
				dlg.FolderName = "/tmp/start";
				Assert.Equal(DialogResult.OK, dlg.ShowDialog(null));
				Assert.Equal("/tmp/start/chosen", dlg.FolderName);
			}
		} finally {
			Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", null);
		}
	}

	// Cancel keeps the caller's folder (ChangeCopyPath returns its path).
	[Fact]
	public void CancelledPickerGivesCancel()
	{
		Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "exit 1");
		try {
			using (FolderDialog dlg = new FolderDialog()) {
				dlg.FolderName = "/tmp/start";
				Assert.Equal(DialogResult.Cancel, dlg.ShowDialog(null));
				Assert.Equal("/tmp/start", dlg.FolderName);
			}
		} finally {
			Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", null);
		}
	}
}
