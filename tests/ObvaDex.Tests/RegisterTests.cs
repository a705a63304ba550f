using System;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class RegisterTests
	{
		static Ui.Step CloseRegisterDialog(Action<Register> read)
		{
			return Ui.On(f => f is Register, f => { read((Register)f); Ui.Click(f, "bCancel"); });
		}

		static Ui.Step EnterKey(string mail, string key)
		{
			return Ui.On(f => f is Register, f => {
				Ui.Get<TextBox>(f, "tMail").Text = mail;
				Ui.Get<TextBox>(f, "tKey").Text = key;
				Ui.Click(f, "bOK");
			});
		}

		[Fact]
		public void FirstRun_StartsThe30DayTrialAndTheGateLetsTheScanGo()
		{
			TestEnv.FirstStart();
			Register.AllowTrial(Application2.ProductVersion, TimeSpan.FromDays(14));	// as MainForm starts

			using (RegistryKey gsfr = Registry.CurrentUser.OpenSubKey(@"Software\GSFR"))
				Assert.NotNull(gsfr.GetValue(TestEnv.TrialRecordName));
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
			Assert.Equal(30, Register.DaysLeft);
			string top = null;
			bool allowed = false;
			Ui.Run(() => allowed = Register.CheckFeature(null, false, true, false),	// as MainForm's scan start
				CloseRegisterDialog(f => top = Ui.Get<Label>(f, "lTop").Text));
			Assert.True(allowed);
			Assert.Contains("あと 30 日間", top);
		}

		[Fact]
		public void AfterTheTrialPeriod_StoredFirstRunRecordExpiresAndTheGateRefuses()
		{
			TestEnv.FirstStart();
			// a first run 31 days ago, written by the program's own writer
			TestEnv.SetRegister("_FirstRunVersion", Application2.ProductVersion);
			TestEnv.SetRegister("_FirstRunDate", DateTime.UtcNow.AddDays(-31));
			TestEnv.CallRegister("PersistFirstRunDate", true);
			// the next start reads it back from the registry
			TestEnv.SetRegister("_FirstRunVersion", null);
			TestEnv.SetRegister("_cache", null);
			Register.AllowTrial(Application2.ProductVersion, TimeSpan.FromDays(14));

			Assert.Equal(Register.StateValues.Expired, Register.State);
			string top = null;
			bool allowed = true;
			Ui.Run(() => allowed = Register.CheckFeature(null, false, true, false),
				CloseRegisterDialog(f => top = Ui.Get<Label>(f, "lTop").Text));
			Assert.False(allowed);
			Assert.StartsWith("体験版のご利用期限を過ぎました。", top);
		}

		[Fact]
		public void HelpMenuRegister_ServerRefusesTheKey()
		{
			TestEnv.FirstStart();
			using (Form main = new Form())
			{
				main.Menu = new MainMenu();
				Register.AddHelpMenuItems(main.Menu, false);	// as MainForm
				main.Show();
				string message = null;
				Ui.Run(() => Register.MenuItemHelpRegister.PerformClick(),
					EnterKey("user@example.com", "ABCDEFGHJK"),
					Ui.OnMessage(m => message = m),
					CloseRegisterDialog(f => { }));
				Assert.StartsWith("この入力内容でのお支払いが確認できませんでした。", message);
			}
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
			// after a restart the stored licence cache still holds the mail address, and no registration
			TestEnv.SetRegister("_cache", null);
			string mail = null;
			Ui.Run(() => Register.ShowRegisterDialog(null), CloseRegisterDialog(f => mail = Ui.Get<TextBox>(f, "tMail").Text));
			Assert.Equal("user@example.com", mail);
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
		}

		[Fact]
		public void OfflineKey_ShowsTheMachineIdAndRefusesAKeyThatDoesNotMatch()
		{
			TestEnv.FirstStart();
			string mid = null, url = null, message = null;
			Ui.Run(() => Register.ShowRegisterDialog(null),
				Ui.On(f => f is Register, f => {
					LinkLabel link = Ui.Get<LinkLabel>(f, "lnkOfflineKey");
					typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
				}),
				Ui.On(f => f is OfflineKey, f => {
					mid = Ui.Get<TextBox>(f, "txtMacAddress").Text;
					url = Ui.Get<LinkLabel>(f, "lnkOfflineKey").Text;
					Ui.Click(f, "bCancel");
				}),
				EnterKey("user@example.com", "TEST11-TEST11-TEST11"),
				Ui.OnMessage(m => message = m),
				CloseRegisterDialog(f => { }));
			Assert.Contains("?p=" + TestEnv.Product + "/OfflineKey", url);
			if (mid.Length > 0)
				Assert.EndsWith("&mid=" + mid, url);
			Assert.StartsWith("この入力内容でのお支払いが確認できませんでした。", message);
			Assert.Equal(Register.StateValues.NotRegistered, Register.State);
		}
	}
}
