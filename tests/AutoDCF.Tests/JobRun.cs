/*
 * One run of the program for the job tests: a run folder as working directory (where the Win32
 * stand-in finds the drive X:), the program's main window with its DcfManager and Options, and a
 * user who answers the dialogs a job opens: the registration dialog of the trial gate (試用を続ける),
 * the sort and backup dialogs (実行) and message boxes (OK, their text kept in Messages). Any other
 * window that opens (an error report, say) is closed and fails the test with its text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;
using ObvaDex;

namespace AutoDCF.Tests
{
	sealed class JobRun : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "autodcf-job-" + Guid.NewGuid().ToString("N"));
		public readonly List<string> Answered = new List<string>();
		public readonly List<string> Messages = new List<string>();
		public readonly List<string> Unexpected = new List<string>();
		public Type Expected;	// a window the test answers itself
		public MainForm Form;
		public Options Options;
		public int AllDone;
		readonly string _cwd = Directory.GetCurrentDirectory();
		readonly System.Windows.Forms.Timer _user = new System.Windows.Forms.Timer();

		public JobRun(bool fCard = true)
		{
			Directory.CreateDirectory(Path.Combine(Dir, "Pictures"));
			if (fCard)
				Directory.CreateDirectory(Card);
			Directory.SetCurrentDirectory(Dir);
			Environment.SetEnvironmentVariable("EXPLORER_STUB_LOG", Path.Combine(Dir, "viewer.log"));
			string path = Environment.GetEnvironmentVariable("PATH");
			if (!path.Contains("stubs/bin"))
				Environment.SetEnvironmentVariable("PATH", ProgramWindows.StubBin() + ":" + path);
			if (!Application2.HasMainAssembly)
				Application2.MainAssembly = typeof(MainForm).Assembly;
			Application2.UserAppDataRegistryFormat = "\\{0}.{1}";	// as StandbyForm.Main sets it before the main window
			if (Assembly.GetEntryAssembly() == null)
				RunEntry();

			_user.Interval = 100;
			_user.Tick += delegate { Answer(); };
			_user.Start();
			// Controls are touched on their own thread only, as WinForms checks under a debugger.
			Control.CheckForIllegalCrossThreadCalls = true;
			Form = new MainForm();
			Options = Form.DcfManager.Options;
			Form.DcfManager.AllDone += delegate { Interlocked.Increment(ref AllDone); };
			// The options the jobs read, as a user sets them in the options dialog.
			Options.CopyPath = Path.Combine(Dir, "Pictures");
			Options.CopyDispatchMode = CopyDispatchMode.CopyAndDispatch;
			Options.CopyVerify = true;
			Options.RemoveSource = false;
			Options.CopyNonDcfFiles = false;
			Options.AutoEject = false;
			Options.AutoStart = false;	// no copy started by the card's folder filling up (media inserted)
			Options.HandleEvent = false;
			Options.CheckContents = true;
			Options.UseFileDate = false;
			Options.Viewer = "Explorer";
			Tags(0, "yyyyMMdd", "{0}", PropertyTags.PropertyTag.ExifDTOrig);
		}

		public string Card { get { return Path.Combine(Dir, "X:"); } }
		public string Dest { get { return Options.CopyPath; } }

		// The sort rules: the checked entries in this order, then the others.
		public void Tags(int timeOffset, string dateFormat, string fileNameFormat, params PropertyTags.PropertyTag[] levels)
		{
			PropertyTags tags = Options.PropertyTags;
			tags.TimeOffset = timeOffset;
			tags.DateFormat = dateFormat;
			tags.FileNameFormat = fileNameFormat;
			tags.UserText = "Trip";
			using (CheckedListBox list = new CheckedListBox())
			{
				tags.Fill(list);
				object[] items = new object[list.Items.Count];
				list.Items.CopyTo(items, 0);
				list.Items.Clear();
				foreach (PropertyTags.PropertyTag id in levels)
					list.Items.Add(Array.Find(items, o => ((PropertyTags.PropertyTagEntry)o).Id == id), true);
				foreach (PropertyTags.PropertyTagEntry e in items)
					if (Array.IndexOf(levels, e.Id) < 0)
						list.Items.Add(e, false);
				tags.Update(list);
			}
		}

		public string Jpeg(string path, string model, string date)
		{
			return ExifJpeg.Write(Path.Combine(Dir, path), model, date);
		}

		// Clicks a menu item of the main window, as a user does.
		public void Click(string menuItem)
		{
			((MenuItem)typeof(MainForm).GetField(menuItem, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form)).PerformClick();
		}

		// Runs the window's messages until the jobs are done (count AllDone events), then a little more.
		public void WaitDone(int count = 1)
		{
			Pump(() => AllDone >= count, 30000);
			Assert(AllDone >= count, "the job did not end " + string.Join("; ", Unexpected));
			Pump(() => false, 300);
		}

		public void Pump(Func<bool> until, int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!until() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public string Status(string fileName)
		{
			JobStatusDataSet ds = (JobStatusDataSet)typeof(MainForm).GetField("dsJobStatus", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
			foreach (JobStatusDataSet.JobStatusRow row in ds.JobStatus.Rows)
				if (row.FileName == fileName)
					return row.Status + (string.IsNullOrEmpty(row.Error) ? "" : ": " + row.Error);
			return null;
		}

		public string StatusBar
		{
			get { return ((Control)typeof(MainForm).GetField("statusBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form)).Text; }
		}

		// The files under a folder of the run, as "sub/name" sorted.
		public string[] Files(string dir)
		{
			string root = Path.Combine(Dir, dir);
			if (!Directory.Exists(root))
				return new string[0];
			string[] files = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++)
				files[i] = files[i].Substring(root.Length + 1);
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		void Answer()
		{
			foreach (Form f in Application.OpenForms)
			{
				string text = f is Register ? "試用を続ける" : f is OptionDialog || f is BackupDialog ? "実行" : null;
				if (f.GetType().DeclaringType == typeof(MessageBox))
				{
					foreach (FieldInfo field in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
						if (field.FieldType == typeof(string))
							Messages.Add((string)field.GetValue(f));
					((Button)f.AcceptButton).PerformClick();
					return;
				}
				foreach (Button b in Buttons(f))
				{
					if (b.Text == text && b.Visible)
					{
						Answered.Add(f.GetType().Name);
						b.PerformClick();
						return;
					}
				}
				if (text == null && f.Modal && f.Visible && f.GetType() != Expected)
				{
					Unexpected.Add(f.GetType().Name + ": " + Texts(f));
					f.Close();
					return;
				}
			}
		}

		static string Texts(Control c)
		{
			string s = c.Text;
			foreach (Control child in c.Controls)
				s += " " + Texts(child);
			return s;
		}

		static IEnumerable<Button> Buttons(Control c)
		{
			foreach (Control child in c.Controls)
			{
				if (child is Button)
					yield return (Button)child;
				foreach (Button b in Buttons(child))
					yield return b;
			}
		}

		static void Assert(bool b, string message)
		{
			Xunit.Assert.True(b, message);
		}

		// Options.Save writes the Run key under the entry assembly's file name; xunit's domain has no
		// entry assembly, so an empty program is run in it first (Mono takes it as the entry).
		static void RunEntry()
		{
			string name = "autodcf-tests-entry-" + Guid.NewGuid().ToString("N") + ".exe";
			AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(Path.GetFileNameWithoutExtension(name)), AssemblyBuilderAccess.Save, Path.GetTempPath());
			TypeBuilder tb = ab.DefineDynamicModule(name, name).DefineType("Entry");
			MethodBuilder main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
			main.GetILGenerator().Emit(OpCodes.Ret);
			tb.CreateType();
			ab.SetEntryPoint(main);
			ab.Save(name);
			AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Path.GetTempPath(), name));
			File.Delete(Path.Combine(Path.GetTempPath(), name));
		}

		public void Dispose()
		{
			_user.Stop();
			Control.CheckForIllegalCrossThreadCalls = false;
			Form.Dispose();
			Directory.SetCurrentDirectory(_cwd);
			try { Directory.Delete(Dir, true); } catch (IOException) { }
			Assert(Unexpected.Count == 0, "unexpected window: " + string.Join("; ", Unexpected));
		}
	}
}
