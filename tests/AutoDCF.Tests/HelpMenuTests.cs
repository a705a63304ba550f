/*
 * The Help menu of the running program (ScreensUi.RunProgram): 動作記録の表示 lists the jobs' log lines,
 * エラーの内容を送信 (enabled only while a row has an error) sends the rows' errors to the error-report
 * stand-in, and says so when it is down; 製品登録 is refused by the licence-server stand-in and the
 * trial goes on, its offline-key dialog shows the machine id; an error nobody handles on the UI thread opens the error-report dialog.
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

		[Fact]
		public void RegisterIsRefusedAndTheTrialGoesOn()
		{
			ScreensUi.RunProgram(ScreensUi.StartRegSvc(Path.Combine(Path.GetTempPath(), "autodcf-regsvc.txt")), () => ScreensUi.OnMainWindow(main => {
				ScreensUi.Run(() => ScreensUi.Menu(main, "製品登録(&R)...").PerformClick(),
					f => {
						ScreensUi.Get<TextBox>(f, "tMail").Text = "user@example.com";
						ScreensUi.Get<TextBox>(f, "tKey").Text = "ABCDEFGHJK";
						ScreensUi.Click(f, "bOK");
					},
					f => Message(f, "refused"),
					f => ClickLink(f, "lnkOfflineKey"),
					f => {
						ScreensUi.Set("mid", ScreensUi.Get<TextBox>(f, "txtMacAddress").Text);
						ScreensUi.Click(f, "bCancel");
					},
					f => {
						ScreensUi.Set("continue", ScreensUi.Get<Button>(f, "bCancel").Text);
						ScreensUi.Click(f, "bCancel");
					});
			}), () => {
				Assert.StartsWith("この入力内容でのお支払いが確認できませんでした。", (string)ScreensUi.Data("refused"));
				Assert.Equal("試用を続ける", ScreensUi.Data("continue"));
				Assert.Equal(Register.StateValues.NotRegistered, Register.State);
				Assert.True(Register.DaysLeft > 0);
				string mid = (string)ScreensUi.Data("mid");	// the first network adapter's address, as the NetBIOS stand-in gives it
				Assert.Matches("^([0-9A-F]{12})?$", mid);
			});
		}

		[Fact]
		public void UnhandledErrorOnTheUiThreadOpensTheErrorReport()
		{
			string messages = Path.GetTempFileName();
			ScreensUi.RunProgram(ScreensUi.StartRegSvc(messages), () => ScreensUi.OnMainWindow(main => {
				ScreensUi.Run(() => {
						// an event handler that fails while the window paints
						bool thrown = false;
						main.Paint += delegate {
							if (!thrown && (thrown = true))
								throw new InvalidOperationException("テストの失敗");
						};
						main.Invalidate();
						for (int i = 0; i < 600 && ScreensUi.Data("sent") == null; i++)
						{
							Application.DoEvents();
							System.Threading.Thread.Sleep(50);
						}
					},
					f => {
						ScreensUi.Set("title", f.Text);
						ScreensUi.Click(f, "bOK");	// 送る
					},
					f => Message(f, "sent"));
			}), () => {
				Assert.Equal("AutoDCF : エラーが発生しました", ScreensUi.Data("title"));
				Assert.Equal("送信しました。", ScreensUi.Data("sent"));
			});
			Assert.Contains("Message: テストの失敗\nType: System.InvalidOperationException", File.ReadAllText(messages));
			File.Delete(messages);
		}
	}
}
