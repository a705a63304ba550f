/*
 * 設定 (File menu): the options dialog shows the saved options, OK writes every control back and
 * Options.Save stores them in the registry (with the Run value while AutoStart is on); Cancel keeps
 * them. 参照 picks the folder through FolderDialog, <ユーザ設定…> edits the format in CustomFormatForm.
 * The toolbar's folder button changes CopyPath and the free-space label. The sort-only dialog shows
 * only its own tab. Each test runs the program (ScreensUi.RunProgram) and acts as its user.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaDex;
using Xunit;

namespace AutoDCF.Tests
{
	public class OptionsDialogTests
	{
		[Fact]
		public void OkStoresEveryChangedControlAndCancelKeepsThem()
		{
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => {
				// The shell32 stand-in's folder picker prints the folder chosen.
				Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "echo " + ScreensUi.Dir);
				Options o = main.DcfManager.Options;
				o.HandleEvent = true;
				o.Viewer = "Explorer";
				o.StartSound = "start.wav";
				o.AutoStart = o.CopyVerify = false;
				o.AutoEject = true;
				o.PropertyTags.DateFormat = "yyyyMMdd";
				o.Save();
				ScreensUi.Run(() => ScreensUi.Menu(main, "設定(&O)...").PerformClick(),
					dlg => {
						ScreensUi.Set("pages", ScreensUi.Get<TabControl>(dlg, "tab").TabPages.Count);
						ScreensUi.Set("loaded", ScreensUi.Get<RadioButton>(dlg, "chkModeEvent").Checked
							&& ScreensUi.Get<RadioButton>(dlg, "chkViewerExplorer").Checked
							&& ScreensUi.Front<SoundFileTextBox>(dlg, "txtStartSound").Text == "start.wav");
						ScreensUi.Get<RadioButton>(dlg, "chkModeAuto").Checked = true;
						ScreensUi.Get<CheckBox>(dlg, "chkStartNoCopy").Checked = false;
						ScreensUi.Get<CheckBox>(dlg, "chkCopyVerify").Checked = true;
						CheckBox autoEject = ScreensUi.Front<CheckBox>(dlg, "chkAutoEject");
						ScreensUi.Set("autoEject", autoEject.Visible && autoEject.Checked);
						autoEject.Checked = false;
						ScreensUi.Click(dlg, "bBrowse");
						ScreensUi.Get<RadioButton>(dlg, "chkViewerApp").Checked = true;
						ScreensUi.Get<TextBox>(dlg, "txtViewer").Text = "/usr/bin/viewer";
						ScreensUi.Front<CheckBox>(dlg, "chkStartSound").Checked = false;
						ComboBox formats = ScreensUi.Get<ComboBox>(dlg, "lstDateFormat");
						formats.SelectedIndex = formats.FindStringExact("<ユーザ設定...>");
					},
					custom => {
						TextBox format = ScreensUi.Get<TextBox>(custom, "txtFormat");
						format.Text = "yyyy{";
						ScreensUi.Set("refused", !ScreensUi.Get<Button>(custom, "bOK").Enabled);
						format.Text = "yyyy_MM";
						ScreensUi.Set("sample", ScreensUi.Get<Label>(custom, "lSample").Text);
						ScreensUi.Click(custom, "bOK");
					},
					dlg => ScreensUi.Click(dlg, "bOK"));
				ScreensUi.Set("AutoStart", ScreensUi.Key.GetValue("AutoStart"));

				ScreensUi.Run(() => ScreensUi.Menu(main, "設定(&O)...").PerformClick(),
					dlg => {
						ScreensUi.Get<RadioButton>(dlg, "chkModeManual").Checked = true;
						ScreensUi.Click(dlg, "bCancel");
					});
				o.AutoStart = false;	// lets the program end
			}), () => {
				Assert.Equal(5, ScreensUi.Data("pages"));
				Assert.Equal(true, ScreensUi.Data("loaded"));
				Assert.Equal(true, ScreensUi.Data("refused"));
				Assert.Equal("例 : " + DateTime.Now.ToString("yyyy_MM"), ScreensUi.Data("sample"));
				RegistryKey key = ScreensUi.Key;
				Assert.Equal(1, ScreensUi.Data("AutoStart"));
				Assert.Equal(1, key.GetValue("AutoStart"));	// Cancel kept it
				Assert.Equal(1, key.GetValue("HandleEvent"));
				Assert.Equal(1, key.GetValue("CopyVerify"));
				Assert.Equal(true, ScreensUi.Data("autoEject"));	// shown, with the option on
				Assert.Equal(0, key.GetValue("AutoEject"));
				Assert.Equal(ScreensUi.Dir, key.GetValue("CopyPath"));
				Assert.Equal("/usr/bin/viewer", key.GetValue("Viewer"));
				Assert.Equal("", key.GetValue("StartSound"));
				Assert.Equal("yyyy_MM", key.GetValue("DateFormat"));
				using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
					Assert.Equal("\"" + typeof(MainForm).Assembly.Location + "\" -s", run.GetValue("AutoDCF.exe"));
			});
		}

		[Fact]
		public void FolderButtonSavesTheCopyPathAndShowsItsFreeSpace()
		{
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => {
				Label free = ScreensUi.Get<Label>(main, "lDiskFree");
				ToolBar bar = ScreensUi.Get<ToolBar>(main, "Toolbar");
				MethodInfo click = typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance);
				main.DcfManager.Options.CopyPath = "";
				Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "false");	// Cancel
				click.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[4]) });	// コピー先変更
				ScreensUi.Set("unknown", free.Text);

				string shm = Path.Combine("/dev/shm", "autodcf-" + Guid.NewGuid());	// a file system other than the root's
				Directory.CreateDirectory(shm);
				Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "echo " + shm);
				click.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[4]) });
				ScreensUi.Set("shm", free.Text);
				ScreensUi.Set("shmFree", string.Format("空き容量 : {0:F1}GB", FreeBytes(shm) / (1024.0 * 1024 * 1024)));
				Directory.Delete(shm);

				Environment.SetEnvironmentVariable("W32STUB_FOLDERPICKER", "echo " + ScreensUi.Dir);
				click.Invoke(bar, new object[] { new ToolBarButtonClickEventArgs(bar.Buttons[4]) });
				ScreensUi.Set("free", free.Text);
			}), () => {
				Assert.Equal("空き容量 : 不明", ScreensUi.Data("unknown"));
				Assert.Equal(ScreensUi.Data("shmFree"), ScreensUi.Data("shm"));
				Assert.Matches(@"^空き容量 : [0-9.]+(GB|MB|KB)$", (string)ScreensUi.Data("free"));
				Assert.Equal(ScreensUi.Dir, ScreensUi.Key.GetValue("CopyPath"));
			});
		}

		// The free bytes of the file system that holds dir, as stat(1) tells them.
		static double FreeBytes(string dir)
		{
			ProcessStartInfo psi = new ProcessStartInfo("stat", "-f -c \"%a %S\" \"" + dir + "\"");
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				string[] blocks = p.StandardOutput.ReadToEnd().Split(' ');
				return double.Parse(blocks[0]) * double.Parse(blocks[1]);
			}
		}

		[Fact]
		public void SortOnlyDialogShowsOnlyItsTab()
		{
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => {
				ScreensUi.Run(() => ScreensUi.Menu(main, "振り分け開始(&D)...").PerformClick(),
					dlg => {
						ScreensUi.Set("pages", ScreensUi.Get<TabControl>(dlg, "tab").TabPages.Count);
						ScreensUi.Click(dlg, "bCancel");
					});
			}), () => Assert.Equal(1, ScreensUi.Data("pages")));
		}
	}
}
