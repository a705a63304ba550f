/*
 * For the screen tests: the program's main window made in this process as StandbyForm makes it, a
 * user answering its modal windows one after another (a WinForms timer acting on the top window),
 * and the program's registry key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaDex;
using Xunit;

namespace AutoDCF.Tests
{
	static class ScreensUi
	{
		/// <summary>
		/// Runs the program (AutoDCF.exe's Main) in a new application domain of this process, with its own HOME (Mono
		/// keeps the registry of the HOME that the process started with, so the registry is this process's) and TMPDIR
		/// (its own single-instance mutex of the Win32 stand-in), and the licence and
		/// error-report setting pointed at url. user runs first in that domain (e.g. to start a timer that acts once the
		/// main window shows); check runs there after the program has ended. Exceptions of check come back here.
		/// </summary>
		public static void RunProgram(string url, CrossAppDomainDelegate user, CrossAppDomainDelegate check)
		{
			string dir = Path.Combine(Path.GetTempPath(), "autodcf-screens-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string tmp = Environment.GetEnvironmentVariable("TMPDIR"), home = Environment.GetEnvironmentVariable("HOME");
			Environment.SetEnvironmentVariable("TMPDIR", dir);
			Environment.SetEnvironmentVariable("HOME", dir);
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(dir);	// where the kernel32 stand-in finds the X: drive entries
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
			// Mono reads the web service's appSettings from "<entry assembly>.config" beside it: the setting is
			// written there for this run, and the file put back afterwards.
			string config = typeof(MainForm).Assembly.Location + ".config", shipped = File.ReadAllText(config);
			File.WriteAllText(config, "<configuration><appSettings><add key=\"ObvaDex.RegSvc.RegSvc\" value=\"" + url + "\" /></appSettings></configuration>");
			AppDomain domain = AppDomain.CreateDomain("AutoDCF", null, setup);
			try
			{
				domain.SetData("dir", dir);
				if (_servers.Count > 0)
					domain.SetData("regsvc", _servers[_servers.Count - 1].Id);
				domain.DoCallBack(user);
				domain.ExecuteAssembly(typeof(MainForm).Assembly.Location, new string[0]);
				string error = (string)domain.GetData("error");
				Assert.True(error == null, error);
				domain.SetData("check", check);
				domain.DoCallBack(Check);
				error = (string)domain.GetData("error");
				Assert.True(error == null, error);
			}
			finally
			{
				domain.DoCallBack(CloseWindows);
				AppDomain.Unload(domain);
				File.WriteAllText(config, shipped);
				Environment.SetEnvironmentVariable("TMPDIR", tmp);
				Environment.SetEnvironmentVariable("HOME", home);
				Directory.SetCurrentDirectory(cwd);
				Directory.Delete(dir, true);
			}
		}

		// The program's windows outlive its domain (a hidden main window, the single-instance watcher): they are
		// destroyed, so that later tests do not find them on the display.
		static void CloseWindows()
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				f.Dispose();
			System.Collections.Hashtable windows = (System.Collections.Hashtable)typeof(NativeWindow)
				.GetField("window_collection", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// Mono's DestroyHandle takes only a control's window: the watcher's X window goes through its X calls.
			Assembly swf = typeof(Form).Assembly;
			BindingFlags any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			Type x11 = swf.GetType("System.Windows.Forms.XplatUIX11"), hwnd = swf.GetType("System.Windows.Forms.Hwnd");
			object display = x11.GetField("DisplayHandle", any).GetValue(null);
			foreach (NativeWindow w in new System.Collections.ArrayList(windows.Values))
				if (w is GlueW32.SingleInstance && w.Handle != IntPtr.Zero)
				{
					object h = hwnd.GetMethod("ObjectFromHandle", any).Invoke(null, new object[] { w.Handle });
					x11.GetMethod("XDestroyWindow", any).Invoke(null, new object[] { display, hwnd.GetField("whole_window", any).GetValue(h) });
				}
			x11.GetMethod("XFlush", any).Invoke(null, new object[] { display });
		}

		static void Check()
		{
			try
			{
				((CrossAppDomainDelegate)Data("check"))();
			}
			catch (Exception e)
			{
				Set("error", e.ToString());	// xunit's exceptions do not cross domains
			}
		}

		/// <summary>
		/// stubs/regsvc/regsvc.py on a free 127.0.0.1 port, storing what AppMessage sends in dir/messages.txt;
		/// returns its URL. It stops when this process ends (its standard input closes).
		/// </summary>
		public static string StartRegSvc(string messages)
		{
			string stubs = Path.GetDirectoryName(typeof(ScreensUi).Assembly.Location);
			while (!File.Exists(Path.Combine(stubs, "stubs/regsvc/regsvc.py")))
				stubs = Path.GetDirectoryName(stubs);
			stubs = Path.Combine(stubs, "stubs");
			ProcessStartInfo psi = new ProcessStartInfo("python3",
				string.Format("\"{0}\" 0 \"{1}\"", Path.Combine(stubs, "regsvc/regsvc.py"), messages));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardInput = true;
			Process server = Process.Start(psi);
			_servers.Add(server);
			return "http://127.0.0.1:" + server.StandardOutput.ReadLine().Substring("ready ".Length) + "/Regist/RegSvc.asmx";
		}
		static System.Collections.Generic.List<Process> _servers = new System.Collections.Generic.List<Process>();

		/// <summary>In the program's domain: its working folder (HOME).</summary>
		public static string Dir
		{
			get { return (string)AppDomain.CurrentDomain.GetData("dir"); }
		}

		/// <summary>In the program's domain: values kept by the user's steps for the check.</summary>
		public static object Data(string name)
		{
			return AppDomain.CurrentDomain.GetData(name);
		}

		public static void Set(string name, object value)
		{
			AppDomain.CurrentDomain.SetData(name, value);
		}

		/// <summary>
		/// In the program's domain: once the main window shows, act runs on it from the message loop; a failure is kept
		/// for RunProgram and the program ends (Application.Exit) after act.
		/// </summary>
		public static void OnMainWindow(Action<MainForm> act)
		{
			int seen = 0;
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate {
				AppMessage crash = Application.OpenForms.OfType<AppMessage>().FirstOrDefault();
				if (crash != null)
				{
					// the program's error-report dialog: an error nobody handled
					Set("error", "" + Field(crash, "Error"));
					crash.Close();
					timer.Stop();
					return;
				}
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => IsMessage(f) && f.Visible);
				if (box != null)
				{
					// a message at the start (e.g. a licence cache that an older build stored unreadable): OK
					Set("start message", MessageText(box));
					((Button)box.AcceptButton).PerformClick();
					return;
				}
				MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
				if (main == null || ++seen < 5)	// the start (StandbyForm's Load) has ended
					return;
				timer.Stop();
				try
				{
					act(main);
				}
				catch (Exception e)
				{
					Set("error", e.ToString());
				}
				Application.Exit();
			};
			timer.Start();
		}

		/// <summary>HKCU\Software\Fabrikam\AutoDCF\2.1, where Options and FormStateSaver keep their values.</summary>
		public static RegistryKey Key
		{
			get { return Application2.UserAppDataRegistry; }
		}

		/// <summary>The menu item with this text (mnemonic included) in the form's menu bar.</summary>
		public static MenuItem Menu(Form f, string text)
		{
			return Find(f.Menu.MenuItems, text);
		}

		static MenuItem Find(Menu.MenuItemCollection items, string text)
		{
			foreach (MenuItem mi in items)
			{
				if (mi.Text == text)
					return mi;
				MenuItem found = Find(mi.MenuItems, text);
				if (found != null)
					return found;
			}
			return null;
		}

		public static T Get<T>(Control f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true)[0];
		}

		/// <summary>Clicks the button as a user does, on its tab page brought to the front.</summary>
		public static void Click(Control f, string name)
		{
			Front<Button>(f, name).PerformClick();
		}

		/// <summary>The control, on its tab page brought to the front (as a user sees it before using it).</summary>
		public static T Front<T>(Control f, string name) where T : Control
		{
			T control = Get<T>(f, name);
			for (Control c = control; c != null; c = c.Parent)
				if (c is TabPage)
					((TabControl)c.Parent).SelectedTab = (TabPage)c;
			return control;
		}

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>Text of a Mono message box.</summary>
		public static string MessageText(Form f)
		{
			return (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
		}

		public static bool IsMessage(Form f)
		{
			return f.GetType().Name == "MessageBoxForm";
		}

		/// <summary>
		/// Runs show (which opens modal windows); acts[i] is done on the i-th new top window, from the message loop.
		/// </summary>
		public static void Run(Action show, params Action<Form>[] acts)
		{
			int next = 0;
			Form last = null;
			Stopwatch sw = Stopwatch.StartNew();
			Timer timer = new Timer();
			timer.Interval = 150;
			timer.Tick += delegate {
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
				if (top != null && sw.Elapsed > TimeSpan.FromSeconds(30))
					top.Close();	// stuck: let the test end and fail
				else if (top != null && top != last && next < acts.Length)
				{
					last = top;
					Action<Form> act = acts[next++];
					top.BeginInvoke((Action)delegate {
						try
						{
							act(top);
						}
						catch (Exception e)
						{
							Set("error", Data("error") + e.ToString());
							top.Close();
						}
					});
				}
			};
			timer.Start();
			try
			{
				show();
			}
			finally
			{
				timer.Dispose();
			}
			Assert.Equal(acts.Length, next);
		}
	}
}
