using System;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class AppMessageTests
	{
		[Fact]
		public void Send_ReachesTheServiceWithTheText()
		{
			TestEnv.Init();
			string text = "スキャン中のエラー " + Guid.NewGuid();
			AppMessage.Send(null, text);	// as MainForm's エラーの内容を送信
			Assert.Contains("p: " + TestEnv.Product + "\nx: " + text + "\n----\n", RegSvcStandIn.Messages);
		}

		[Fact]
		public void TrySend_ReportsTheErrorAndTheVersionsWhenTheUserAgrees()
		{
			TestEnv.Init();
			string id = Guid.NewGuid().ToString();
			string message = null;
			Ui.Run(() => AppMessage.TrySend(null, new ApplicationException(id)),	// as Application2.Run on a crash
				Ui.On(f => f is AppMessage, f => Ui.Click(f, "bOK")),
				Ui.OnMessage(m => message = m));
			Assert.Equal("送信しました。", message);
			string sent = RegSvcStandIn.Messages;
			Assert.Contains("Product: " + TestEnv.Product + "\n", sent);
			Assert.Contains("IE: \n", sent);	// no Internet Explorer here
			Assert.Contains("Message: " + id + "\nType: System.ApplicationException", sent);
		}
	}
}
