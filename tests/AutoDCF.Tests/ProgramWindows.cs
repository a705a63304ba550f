/*
 * For the tests that run AutoDCF.exe as a child process (StartTests, CommandLineTests): stubs/bin for
 * PATH, the program's windows found on the X display by their title, and window messages posted to
 * them through the user32 stand-in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AutoDCF.Tests
{
	static class ProgramWindows
	{
		/// <summary>
		/// The README's start command: mono AutoDCF.exe args in dir/run, with HOME dir/home (a registry of its own)
		/// and stubs/bin on PATH; Mono traces the methods named in trace into output.
		/// </summary>
		public static Process Start(string dir, string args, string trace, StringBuilder output)
		{
			Directory.CreateDirectory(Path.Combine(dir, "home"));
			Directory.CreateDirectory(Path.Combine(dir, "run"));
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(StandbyForm).Assembly.Location + "\" " + args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.WorkingDirectory = Path.Combine(dir, "run");
			info.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
			info.EnvironmentVariables["TMPDIR"] = dir;	// the stand-in's single-instance mutex: one per test
			info.EnvironmentVariables["PATH"] = StubBin() + ":" + Environment.GetEnvironmentVariable("PATH");
			info.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--trace=" + trace;
			Process p = new Process();
			p.StartInfo = info;
			p.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e)
			{
				lock (output) output.AppendLine(e.Data);
			};
			p.Start();
			p.BeginOutputReadLine();
			return p;
		}

		/// <summary>Waits (up to 60 s) until the output holds text or the process has ended.</summary>
		public static bool WaitFor(Process p, StringBuilder output, string text)
		{
			for (int i = 0; i < 600 && !p.HasExited; i++)
			{
				lock (output)
					if (output.ToString().Contains(text))
						return true;
				System.Threading.Thread.Sleep(100);
			}
			lock (output)
				return output.ToString().Contains(text);
		}

		public static string StubBin()
		{
			for (string d = Path.GetDirectoryName(typeof(ProgramWindows).Assembly.Location); d != null; d = Path.GetDirectoryName(d))
			{
				if (File.Exists(Path.Combine(d, "stubs/bin/Explorer")))
					return Path.Combine(d, "stubs/bin");
			}
			return "";
		}

		// The handles of the forms whose top-level X windows have this title (a handle is its child window).
		public static List<IntPtr> FindWindows(string title)
		{
			List<IntPtr> found = new List<IntPtr>();
			IntPtr dpy = XOpenDisplay(IntPtr.Zero);
			if (dpy == IntPtr.Zero)
				return found;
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
						found.Add(children[0]);
				}
				return found;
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
		[DllImport("user32")] public static extern int PostMessageA(IntPtr hwnd, uint msg, UIntPtr wParam, IntPtr lParam);
	}
}
