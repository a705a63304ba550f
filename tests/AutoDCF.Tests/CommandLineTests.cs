/*
 * Single instance and command line, with the README's start command as child processes: a second
 * start hands its command line to the running copy and exits (-d DIR opens the sort of DIR there);
 * -s starts hidden while AutoStart is on and exits while it is off; an unknown option starts the
 * program as usual.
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
		const string Title = "デジカメ コピー さすけ!";
		const string Started = "LEAVE: AutoDCF.StandbyForm:StartMainForm";
		readonly string _dir = Path.Combine(Path.GetTempPath(), "autodcf-cmd-" + Guid.NewGuid().ToString("N"));
		readonly StringBuilder _output = new StringBuilder();
		Process _first;

		Process Start(string args)
		{
			return _first = ProgramWindows.Start(_dir, args, "M:AutoDCF.StandbyForm:StartMainForm,M:AutoDCF.MainForm:DispatchFiles", _output);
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
			IntPtr dialog = IntPtr.Zero;
			for (int i = 0; i < 100 && dialog == IntPtr.Zero; i++, System.Threading.Thread.Sleep(100))
				dialog = ProgramWindows.FindWindow("振り分け");	// the sort-only dialog of the running copy
			Assert.NotEqual(IntPtr.Zero, dialog);
		}

		[Fact]
		public void StandbyStartStaysHiddenWhileAutoStartIsOnAndEndsWhileItIsOff()
		{
			Process p = Start("-s");	// a new registry: AutoStart is on
			Assert.True(ProgramWindows.WaitFor(p, _output, Started));
			System.Threading.Thread.Sleep(1000);
			Assert.False(p.HasExited);
			Assert.Equal(IntPtr.Zero, ProgramWindows.FindWindow(Title));
			p.Kill();
			p.WaitForExit();

			// AutoStart off, as the options dialog stores it
			string key = Path.Combine(_dir, "home/.mono/registry/CurrentUser/software/fabrikam/autodcf/2.1");
			Directory.CreateDirectory(key);
			File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"AutoStart\" type=\"int\">0</value></values>");
			p = Start("-s");
			Assert.True(p.WaitForExit(60000), "the program did not end");
			Assert.Equal(0, p.ExitCode);
		}

		[Fact]
		public void UnknownOptionStartsAsUsual()
		{
			Process p = Start("-x");
			Assert.True(ProgramWindows.WaitFor(p, _output, Started), "the start did not end");
			Assert.NotEqual(IntPtr.Zero, ProgramWindows.FindWindow(Title));
			Assert.Equal(IntPtr.Zero, ProgramWindows.FindWindow("AutoDCF : エラーが発生しました"));
		}
	}
}
