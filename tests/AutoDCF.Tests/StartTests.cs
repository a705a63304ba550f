/*
 * Start: the README's start command (mono AutoDCF.exe in its own working directory, stubs/bin on
 * PATH, a fresh HOME so that the registry is new) opens the main window with its title and its
 * File and Help menus; the test then closes the program as a session end does.
 * The window is found on the X display by its title; the menus are seen being drawn, and the start
 * ending, through Mono's own trace (of MenuItem.Text and StandbyForm.StartMainForm), which the child
 * process prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace AutoDCF.Tests
{
	public class StartTests
	{
		const string Title = "デジカメ コピー さすけ!";

		[Fact]
		public void StartCommandOpensMainWindow()
		{
			string dir = Path.Combine(Path.GetTempPath(), "autodcf-start-" + Guid.NewGuid().ToString("N"));
			StringBuilder output = new StringBuilder();
			// Windows of this title that other tests of this process left on the display are not the program's.
			List<IntPtr> others = ProgramWindows.FindWindows(Title);
			using (Process p = ProgramWindows.Start(dir, "", "M:System.Windows.Forms.MenuItem:get_Text,M:AutoDCF.StandbyForm:StartMainForm", output))
			{
				try
				{
					IntPtr window = IntPtr.Zero;
					bool menus = false, started = false;
					for (int i = 0; i < 600 && !(window != IntPtr.Zero && menus && started) && !p.HasExited; i++)
					{
						Thread.Sleep(100);
						window = ProgramWindows.FindWindows(Title).Except(others).FirstOrDefault();
						lock (output)
						{
							string s = output.ToString();
							menus = s.Contains("get_Text ()[STRING:") && s.Contains(":ファイル(&F)]") && s.Contains(":ヘルプ(&H)]");
							started = s.Contains("LEAVE: AutoDCF.StandbyForm:StartMainForm");
						}
					}
					Assert.False(p.HasExited, "the program ended");
					Assert.NotEqual(IntPtr.Zero, window);
					Assert.True(menus, "the File and Help menus were not drawn");
					Assert.True(started, "the start did not end");

					// Closing the main window only hides it while AutoStart is on (the default), unless the
					// session is ending: then it closes the standby form, which ends the program.
					ProgramWindows.PostMessageA(window, 0x0011 /* WM_QUERYENDSESSION */, UIntPtr.Zero, IntPtr.Zero);
					ProgramWindows.PostMessageA(window, 0x0010 /* WM_CLOSE */, UIntPtr.Zero, IntPtr.Zero);
					Assert.True(p.WaitForExit(10000), "the program did not end");
				}
				finally
				{
					if (!p.HasExited)
						p.Kill();
					Directory.Delete(dir, true);
				}
			}
		}
	}
}
