/*
 * The eject dialog (File menu → デバイスの取り外し) on the Win32 stand-in's removable drive X:: it
 * lists the drive with its hot-plug parent and its Eject button ejects it; when a file on the drive
 * is open the eject is vetoed, the dialog says so in a message box and lists the drive again.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DeviceManager;
using ObvaDex;
using Xunit;

// These tests change the working directory, where the stand-in's drives are.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoDCF.Tests
{
	public class EjectDialogTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "autodcf-eject-" + Guid.NewGuid().ToString("N"));
		readonly string _cwd = Directory.GetCurrentDirectory();
		string _message;

		public EjectDialogTests()
		{
			Directory.CreateDirectory(Path.Combine(_dir, "X:", "DCIM"));
			File.WriteAllText(Path.Combine(_dir, "X:", "DCIM", "IMG_0001.JPG"), "jpeg");
			Directory.SetCurrentDirectory(_dir);
			// The program's message boxes are titled after it, its entry assembly.
			if (!Application2.HasMainAssembly)
				Application2.MainAssembly = typeof(EjectDialog).Assembly;
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(_cwd);
			Directory.Delete(_dir, true);
		}

		// Shows the dialog and clicks its Eject button; a message box that this brings up is read
		// (Mono's message box draws its text from a string field) and answered with its OK button.
		void ClickEject(EjectDialog dlg)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				foreach (Form form in Application.OpenForms) {
					if (form.GetType().DeclaringType != typeof(MessageBox))
						continue;
					timer.Stop();
					foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
						if (field.FieldType == typeof(string))
							_message += field.GetValue(form);
					((Button)form.AcceptButton).PerformClick();
					return;
				}
			};
			timer.Start();
			dlg.Show();
			((Button)dlg.Controls["bEject"]).PerformClick();
			timer.Dispose();
		}

		[Fact]
		public void EjectButtonEjectsTheListedDrive()
		{
			using (EjectDialog dlg = new EjectDialog()) {
				TreeView tree = (TreeView)dlg.Controls["DeviceTree"];
				Assert.Equal(1, tree.Nodes.Count);
				Assert.StartsWith("X: ", tree.Nodes[0].Text);
				Assert.True(((DeviceInstance)tree.Nodes[0].Tag).IsHotPlug);

				ClickEject(dlg);

				Assert.Null(_message);
				Assert.Equal(DialogResult.OK, dlg.DialogResult);
			}
			Assert.False(Directory.Exists("X:"));
		}

		[Fact]
		public void VetoedEjectIsToldAndTheDriveListedAgain()
		{
			using (File.OpenRead(Path.Combine("X:", "DCIM", "IMG_0001.JPG")))
			using (EjectDialog dlg = new EjectDialog()) {
				TreeView tree = (TreeView)dlg.Controls["DeviceTree"];
				TreeNode before = tree.Nodes[0];

				ClickEject(dlg);

				Assert.Contains("取り外しができませんでした", _message);
				Assert.NotEqual(DialogResult.OK, dlg.DialogResult);
				Assert.Equal(1, tree.Nodes.Count);
				Assert.NotSame(before, tree.Nodes[0]);
				Assert.StartsWith("X: ", tree.Nodes[0].Text);
				Assert.True(dlg.Controls["bEject"].Enabled);
			}
			Assert.True(Directory.Exists("X:"));
		}
	}
}
