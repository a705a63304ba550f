using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaDex;
using Xunit;

// The tests share the registry, Register's static state and the open windows.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaDex.Tests
{
	/// <summary>ObvaDex set up as AutoDCF sets it up, with this test assembly as the product.</summary>
	static class TestEnv
	{
		public const string Product = "ObvaDexTests";

		public static void Init()
		{
			RegSvcStandIn.Start();
			if (!Application2.HasMainAssembly)
				Application2.MainAssembly = typeof(TestEnv).Assembly;
			Application2.UserAppDataRegistryFormat = @"\{0}.{1}";	// also drops the cached key
			Register.TrialExpireIn = TimeSpan.FromDays(30);
			OfflineKey.AllowOfflineKey = true;
		}

		/// <summary>No settings, no licence cache, no first-run record: the program's first start.</summary>
		public static void FirstStart()
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Fabrikam\" + Product, false);
			using (RegistryKey gsfr = Registry.CurrentUser.CreateSubKey(@"Software\GSFR"))
				gsfr.DeleteValue(TrialRecordName, false);
			Init();
			SetRegister("_cache", null);
			SetRegister("_FirstRunVersion", null);
			Register.StateChanged = null;	// dialogs of earlier tests are closed
		}

		/// <summary>Name of the first-run record under HKCU\Software\GSFR, as Register.PersistFirstRunDate derives it.</summary>
		public static string TrialRecordName
		{
			get { return new string(Product.Select(c => (char)(c + 1)).ToArray()); }	// no 'z' in the name
		}

		public static void SetRegister(string field, object value)
		{
			typeof(Register).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		public static object CallRegister(string method, params object[] args)
		{
			return typeof(Register).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
		}
	}

	/// <summary>stubs/regsvc/regsvc.py on a free 127.0.0.1 port; the setting ObvaDex.RegSvc.RegSvc points at it.</summary>
	static class RegSvcStandIn
	{
		static string _messages;
		static Process _server;	// kept: its standard input open keeps the server running

		public static void Start()
		{
			if (_messages != null)
				return;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/regsvc/regsvc.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			string messages = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regsvc-messages.txt");
			File.WriteAllText(messages, "");
			ProcessStartInfo psi = new ProcessStartInfo("python3",
				string.Format("\"{0}\" 0 \"{1}\"", Path.Combine(dir, "stubs/regsvc/regsvc.py"), messages));
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardInput = true;	// it stops when this process ends
			_server = Process.Start(psi);
			string port = _server.StandardOutput.ReadLine().Substring("ready ".Length);
			// The program reads the setting from its .config appSettings (AutoDCF.exe.config). Once System.Web.Services
			// is loaded, Mono reads appSettings from "<entry assembly>.config" in the base directory; a test host has no
			// entry assembly, and then Mono takes the file named after System.Web.dll.
			File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Web.dll.config"),
				"<configuration><appSettings><add key=\"ObvaDex.RegSvc.RegSvc\" value=\"http://127.0.0.1:" + port +
				"/Regist/RegSvc.asmx\" /></appSettings></configuration>");
			_messages = messages;
		}

		/// <summary>What AppMessage calls have stored ("p: product", "x: text", "----").</summary>
		public static string Messages
		{
			get { return File.ReadAllText(_messages); }
		}
	}

	/// <summary>Answers modal windows as a user would.</summary>
	static class Ui
	{
		public class Step
		{
			public Func<Form, bool> Match;
			public Action<Form> Act;
		}

		public static Step On(Func<Form, bool> match, Action<Form> act)
		{
			return new Step { Match = match, Act = act };
		}

		/// <summary>Reads the text of a (Mono) message box and closes it.</summary>
		public static Step OnMessage(Action<string> read)
		{
			return On(f => f.GetType().Name == "MessageBoxForm", f => {
				read((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
				f.Close();
			});
		}

		/// <summary>
		/// Runs show (which opens a modal window); each step waits until the top window matches, then acts on it
		/// from the message loop, so that the act may open further modal windows.
		/// </summary>
		public static void Run(Action show, params Step[] steps)
		{
			int next = 0;
			Stopwatch sw = Stopwatch.StartNew();
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
				if (top == null)
					return;
				if (sw.Elapsed > TimeSpan.FromSeconds(30))
					top.Close();	// stuck: let the test end and fail
				else if (next < steps.Length && steps[next].Match(top))
					top.BeginInvoke(steps[next++].Act, top);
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
			Assert.Equal(steps.Length, next);
		}

		public static T Get<T>(Form f, string name) where T : Control
		{
			return (T)f.Controls.Find(name, true)[0];
		}

		public static void Click(Form f, string name)
		{
			Get<Button>(f, name).PerformClick();
		}
	}
}
