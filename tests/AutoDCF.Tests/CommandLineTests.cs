/*
 * Single instance and command line, with the README's start command as child processes: a second
 * start hands its command line to the running copy and exits (-d DIR opens the sort of DIR there);
 * -s starts hidden while AutoStart is on and exits while it is off; an unknown option starts the
 * program as usual, also when a second start hands it over.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace AutoDCF.Tests
{
	public class CommandLineTests : IDisposable
	{
		const string Started = "LEAVE: AutoDCF.StandbyForm:StartMainForm";
		readonly string _dir = Path.Combine(Path.GetTempPath(), "autodcf-cmd-" + Guid.NewGuid().ToString("N"));
		readonly StringBuilder _output = new StringBuilder();
		Process _first;

		Process Start(string args)
		{
			return _first = ProgramWindows.Start(_dir, args, "M:AutoDCF.StandbyForm:StartMainForm,M:AutoDCF.MainForm:DispatchFiles,M:System.Windows.Forms.Control:Show,M:System.Windows.Forms.Form:ShowDialog,M:ObvaDex.AppMessage:TrySend", _output);
		}

		public void Dispose()
		{
			if (!_first.HasExited)
				_first.Kill();
			_first.WaitForExit();
			_first.Dispose();
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void SecondStartHandsItsCommandLineToTheRunningCopy()
		{
			Process first = Start("");
			Assert.True(ProgramWindows.WaitFor(first, _output, Started));
			string pictures = Path.Combine(_dir, "my pictures");
			Directory.CreateDirectory(pictures);

			StringBuilder output = new StringBuilder();
			using (Process second = ProgramWindows.Start(_dir, "-d \"" + pictures + "\"", "M:AutoDCF.StandbyForm:Main", output))
			{
				Assert.True(second.WaitForExit(60000), "the second copy did not end");
				Assert.Equal(0, second.ExitCode);
			}
			Assert.True(ProgramWindows.WaitFor(first, _output, "ENTER: AutoDCF.MainForm:DispatchFiles"));
			Assert.True(ProgramWindows.WaitFor(first, _output, "ENTER: System.Windows.Forms.Form:ShowDialog"));	// the sort-only dialog
		}

		[Fact]
		public void StandbyStartStaysHiddenWhileAutoStartIsOnAndEndsWhileItIsOff()
		{
			Process p = Start("-s");	// a new registry: AutoStart is on
			Assert.True(ProgramWindows.WaitFor(p, _output, Started));
			System.Threading.Thread.Sleep(1000);
			Assert.False(p.HasExited);
			lock (_output)
				Assert.DoesNotContain("ENTER: System.Windows.Forms.Control:Show", _output.ToString());	// the main window stays hidden
			p.Kill();
			p.WaitForExit();

			// AutoStart off, as the options dialog stores it
			string key = Path.Combine(_dir, "home/.mono/registry/CurrentUser/software/fabrikam/autodcf/2.1");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"AutoStart\" type=\"int\">0</value></values>");
			lock (_output) _output.Clear();
			p = Start("-s");
			Assert.True(p.WaitForExit(60000), "the program did not end");
			lock (_output)
				Assert.DoesNotContain("ENTER: System.Windows.Forms.Control:Show", _output.ToString());
		}

		[Fact]
		public void UnknownOptionStartsAsUsual()
		{
			Process p = Start("-x");
			Assert.True(ProgramWindows.WaitFor(p, _output, Started), "the start did not end");
			lock (_output)
			{
				Assert.Contains("ENTER: System.Windows.Forms.Control:Show", _output.ToString());	// the main window
				Assert.DoesNotContain("ENTER: ObvaDex.AppMessage:TrySend", _output.ToString());	// no error report
			}
			// a second start with it, handed to the running copy, shows its window
			lock (_output) _output.Clear();
			using (Process second = ProgramWindows.Start(_dir, "-x", "M:AutoDCF.StandbyForm:Main", new StringBuilder()))
				Assert.True(second.WaitForExit(60000) && second.ExitCode == 0);
			Assert.True(ProgramWindows.WaitFor(p, _output, "ENTER: System.Windows.Forms.Control:Show"));
			lock (_output)
				Assert.DoesNotContain("ENTER: ObvaDex.AppMessage:TrySend", _output.ToString());
		}
	}
}
