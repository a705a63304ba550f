/*
 * Start: the README's start command (mono AutoDCF.exe in its own working directory, stubs/bin on
 * PATH, a fresh HOME so that the registry is new) opens the main window with its title and its
 * File and Help menus; the test then closes the program as a session end does.
 * The window is found on the X display by its title; the menus are seen being drawn, and the start
 * ending, through Mono's own trace (of MenuItem.Text and StandbyForm.StartMainForm), which the child
 * process prints.
 */
using System;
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
			Directory.CreateDirectory(Path.Combine(dir, "home"));
			Directory.CreateDirectory(Path.Combine(dir, "run"));

			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(StandbyForm).Assembly.Location + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = Path.Combine(dir, "run");
			info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
			info.EnvironmentVariables["PATH"] = StubBin() + ":" + Environment.GetEnvironmentVariable("PATH");
			info.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--trace=M:System.Windows.Forms.MenuItem:get_Text,M:AutoDCF.StandbyForm:StartMainForm";

			StringBuilder output = new StringBuilder();
			using (Process p = new Process())
			{
				p.StartInfo = info;
				p.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
				{
					lock (output) output.AppendLine(e.Data);
				};
				p.Start();
				p.BeginOutputReadLine();
				try
				{
					IntPtr window = IntPtr.Zero;
					bool menus = false, started = false;
					for (int i = 0; i < 600 && !(window != IntPtr.Zero && menus && started) && !p.HasExited; i++)
					{
						Thread.Sleep(100);
						window = FindWindow(Title);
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
					PostMessageA(window, 0x0011 /* WM_QUERYENDSESSION */, UIntPtr.Zero, IntPtr.Zero);
					PostMessageA(window, 0x0010 /* WM_CLOSE */, UIntPtr.Zero, IntPtr.Zero);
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

		static string StubBin()
		{
			for (string d = Path.GetDirectoryName(typeof(StartTests).Assembly.Location); d != null; d = Path.GetDirectoryName(d))
			{
				if (File.Exists(Path.Combine(d, "stubs/bin/Explorer")))
					return Path.Combine(d, "stubs/bin");
			}
			return "";
		}

		// The handle of the form whose top-level X window has this title (the handle is its child window).
		static IntPtr FindWindow(string title)
		{
			IntPtr dpy = XOpenDisplay(IntPtr.Zero);
			if (dpy == IntPtr.Zero)
				return IntPtr.Zero;
			try
			{
				IntPtr atom = XInternAtom(dpy, "_NET_WM_NAME", false);
				foreach (IntPtr w in Children(dpy, XDefaultRootWindow(dpy)))
				{
					IntPtr type, n, after, data;
					int format;
					if (XGetWindowProperty(dpy, w, atom, IntPtr.Zero, (IntPtr)256, false, IntPtr.Zero,
						out type, out format, out n, out after, out data) != 0 || data == IntPtr.Zero)
						continue;
					byte[] b = new byte[(int)n];
					Marshal.Copy(data, b, 0, b.Length);
					XFree(data);
					IntPtr[] children = Children(dpy, w);
					if (Encoding.UTF8.GetString(b) == title && children.Length > 0)
						return children[0];
				}
				return IntPtr.Zero;
			}
			finally
			{
				XCloseDisplay(dpy);
			}
		}

		static IntPtr[] Children(IntPtr dpy, IntPtr w)
		{
			IntPtr root, parent, list;
			int n;
			if (XQueryTree(dpy, w, out root, out parent, out list, out n) == 0 || list == IntPtr.Zero)
				return new IntPtr[0];
			IntPtr[] a = new IntPtr[n];
			Marshal.Copy(list, a, 0, n);
			XFree(list);
			return a;
		}

		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr dpy);
		[DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr dpy);
		[DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr dpy, string name, bool onlyIfExists);
		[DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr dpy, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int n);
		[DllImport("libX11.so.6")] static extern int XGetWindowProperty(IntPtr dpy, IntPtr w, IntPtr property, IntPtr offset, IntPtr length, bool delete,
			IntPtr reqType, out IntPtr actualType, out int actualFormat, out IntPtr nItems, out IntPtr bytesAfter, out IntPtr data);
		[DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
		[DllImport("user32")] static extern int PostMessageA(IntPtr hwnd, uint msg, UIntPtr wParam, IntPtr lParam);
	}
}
