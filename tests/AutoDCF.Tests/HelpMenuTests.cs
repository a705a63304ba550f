/*
 * The Help menu of the running program (ScreensUi.RunProgram): 動作記録の表示 lists the jobs' log lines,
 * エラーの内容を送信 (enabled only while a row has an error) sends the rows' errors to the error-report
 * stand-in, and says so when it is down; 製品登録 is refused by the licence-server stand-in and the
 * trial goes on, its offline-key dialog shows the machine id; the web-page items open the redirect URL;
 * an error nobody handles on the UI thread opens the error-report dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ObvaDex;
using Xunit;

namespace AutoDCF.Tests
{
	public class HelpMenuTests
	{
		static void ClickLink(Form f, string name)
		{
			LinkLabel link = ScreensUi.Get<LinkLabel>(f, name);
			typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
		}

		[Fact]
		public void ShowLogListsTheLinesOfTheJobs()
		{
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => {
				// a removable drive X: without pictures: the copy reads it (and finds nothing to copy)
				Directory.CreateDirectory(Path.Combine(ScreensUi.Dir, "X:"));
				Environment.SetEnvironmentVariable("W32STUB_DRIVETYPES", "");
				ScreensUi.Menu(main, "コピー && 振り分け開始(&S)").PerformClick();
				ScreensUi.Menu(main, "動作記録の表示...").PerformClick();
				Form log = Application.OpenForms["LogForm"];
				ScreensUi.Set("lines", string.Join("\n", ScreensUi.Get<ListBox>(log, "lstLog").Items.Cast<object>()));
			}), () => Assert.Matches(@"^\d\d:\d\d:\d\d ドライブ X: \(.+\) の読み取りを開始します$", (string)ScreensUi.Data("lines")));
		}

		static void Popup(MainForm main)
		{
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ScreensUi.Menu(main, "ヘルプ(&H)"), new object[] { EventArgs.Empty });
		}

		static void Message(Form f, string name)
		{
			ScreensUi.Set(name, ScreensUi.MessageText(f));
			((Button)f.AcceptButton).PerformClick();
		}

		[Fact]
		public void SendErrorSendsTheRowsErrorsToTheErrorReportService()
		{
			string messages = Path.GetTempFileName();
			ScreensUi.RunProgram(ScreensUi.StartRegSvc(messages), () => ScreensUi.OnMainWindow(main => {
				MenuItem send = ScreensUi.Menu(main, "エラーの内容を送信(&E)...");
				Popup(main);
				ScreensUi.Set("enabled", send.Enabled);
				// a row whose copy failed, as the job shows it
				JobStatusDataSet ds = (JobStatusDataSet)ScreensUi.Field(main, "dsJobStatus");
				ds.JobStatus.AddJobStatusRow("エラー", "IMG_0001", "X:/DCIM/100CANON", "ディスクがいっぱいです", "at CopyJob.Copy");
				Popup(main);
				ScreensUi.Set("enabledOnError", send.Enabled);
				ScreensUi.Run(() => send.PerformClick(), f => Message(f, "ask"), f => Message(f, "sent"));
				System.Diagnostics.Process.GetProcessById((int)ScreensUi.Data("regsvc")).Kill();
				ScreensUi.Run(() => send.PerformClick(), f => Message(f, "ask"), f => Message(f, "down"));
			}), () => {
				Assert.Equal(false, ScreensUi.Data("enabled"));
				Assert.Equal(true, ScreensUi.Data("enabledOnError"));
				Assert.StartsWith("送信しました。", (string)ScreensUi.Data("sent"));
				Assert.StartsWith("送信できませんでした。", (string)ScreensUi.Data("down"));
			});
			Assert.Contains("p: AutoDCF\nx: X:/DCIM/100CANON\\IMG_0001: ディスクがいっぱいです\nat CopyJob.Copy\n-----\n", File.ReadAllText(messages));
			File.Delete(messages);
		}
	}
}
