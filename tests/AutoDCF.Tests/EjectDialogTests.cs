/*
 * The eject dialog (File menu → デバイスの取り外し, EjectDialog.ShowEjectDialog) on the Win32 stand-in's
 * removable drive X:: it lists the drive with its hot-plug parent and its Eject button ejects it; when
 * a file on the drive is open the eject is vetoed, the dialog says so in a message box and lists the
 * drive again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceManager;
using Xunit;

// These tests change the working directory, where the stand-in's drives are.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoDCF.Tests
{
	public class EjectDialogTests
	{
		// Opens the dialog from the menu; act runs on it once it shows (JobRun answers the message boxes) and
		// only keeps what it sees: the asserts come after the dialog.
		static void OnEjectDialog(JobRun run, Action<EjectDialog, TreeView> act)
		{
			File.WriteAllText(Path.Combine(run.Card, "IMG_0001.JPG"), "jpeg");
			run.Expected = typeof(EjectDialog);
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				EjectDialog dlg = Application.OpenForms.OfType<EjectDialog>().FirstOrDefault(f => f.Visible);
				if (dlg == null)
					return;
				timer.Stop();
				act(dlg, (TreeView)dlg.Controls["DeviceTree"]);
			};
			timer.Start();
			run.Click("menuItemEject");
			timer.Dispose();
		}

		[Fact]
		public void EjectButtonEjectsTheListedDrive()
		{
			using (JobRun run = new JobRun())
			{
				bool listed = false;
				OnEjectDialog(run, (dlg, tree) => {
					listed = tree.Nodes.Count == 1 && tree.Nodes[0].Text.StartsWith("X: ") && ((DeviceInstance)tree.Nodes[0].Tag).IsHotPlug;
					((Button)dlg.Controls["bEject"]).PerformClick();
				});

				Assert.True(listed);
				Assert.Empty(run.Messages);
				Assert.False(Directory.Exists(run.Card));
			}
		}

		[Fact]
		public void VetoedEjectIsToldAndTheDriveListedAgain()
		{
			using (JobRun run = new JobRun())
			{
				bool listedAgain = false;
				OnEjectDialog(run, (dlg, tree) => {
					using (File.OpenRead(Path.Combine(run.Card, "IMG_0001.JPG")))
					{
						TreeNode before = tree.Nodes[0];
						((Button)dlg.Controls["bEject"]).PerformClick();
						listedAgain = tree.Nodes.Count == 1 && tree.Nodes[0] != before && tree.Nodes[0].Text.StartsWith("X: ")
							&& dlg.Controls["bEject"].Enabled && dlg.Visible;
					}
					((Button)dlg.Controls["bCancel"]).PerformClick();
				});

				Assert.Contains(run.Messages, m => m.Contains("取り外しができませんでした"));
				Assert.True(listedAgain);
				Assert.True(Directory.Exists(run.Card));
			}
		}
	}
}
