using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GlueW32;
using Xunit;

public class SingleInstanceTests
{
	const int SendDataMagicNumber = 19651127;

	// A second copy (another process, as AutoDCF's StandbyForm_Load does it) forwards its command line.
	[Fact]
	public void SecondCopySendsItsCommandLineToTheFirst()
	{
		string name = "GlueW32.Tests.CommandWatcher", received = null;
		int id = 0;
		SingleInstance si = new SingleInstance(name, (s, e) => { id = e.Id; received = e.StringData; });
		try {
			Assert.True(si.IsCreated);
			Pump(() => false, 300); // the window gets its name in the message loop
			string script = Path.GetTempFileName();
			File.WriteAllText(script, "var si = new GlueW32.SingleInstance(\"" + name + "\", null);\n" +
				"if (!si.IsCreated) si.SendString(null, " + SendDataMagicNumber + ", System.Environment.CommandLine);\n");
			Process second = Process.Start(new ProcessStartInfo("csharp", "-r:System.Windows.Forms -r:\"" +
				typeof(SingleInstance).Assembly.Location + "\" " + script + " -- -open X:/DCIM") { UseShellExecute = false });
			Pump(() => received != null, 20000);
			second.WaitForExit(20000);
			File.Delete(script);
			Assert.Equal(SendDataMagicNumber, id);
			Assert.EndsWith(" -- -open X:/DCIM", received);
		} finally {
			si.Dispose();
		}
	}

	internal static void Pump(Func<bool> done, int ms)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done() && sw.ElapsedMilliseconds < ms) {
			Application.DoEvents();
			System.Threading.Thread.Sleep(20);
		}
	}
}
