/*
 * Setup installer that stops other running copies of this executable before install and uninstall,
 * and starts it with Options.StandbyModeOption after commit. Errors in stopping or starting are
 * swallowed so they do not abort setup.
 */
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;          // for IDictionary
using System.Configuration.Install;
using System.Reflection;		// for Assembly

namespace AutoDCF {
 [RunInstaller(true)]
 public class Installer : System.Configuration.Install.Installer {
	/// Required designer variable.
	private System.ComponentModel.Container components = null;

	public Installer()
	{
		// This call is required by the Designer.
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
	}

	protected override void OnBeforeInstall(IDictionary savedState)
	{
		try {
			// Stops running copies before setup continues.
			KillMe();
		} catch {
			;
		}

		base.OnBeforeInstall (savedState);
	}

	protected override void OnBeforeUninstall(IDictionary savedState)
	{
		try {
			KillMe();
		} catch {
			;
		}

		base.OnBeforeUninstall(savedState);
	}

	public override void Commit(IDictionary savedState)
	{
		base.Commit(savedState);

		try {
			Assembly myAsm = Assembly.GetExecutingAssembly();
			string myPath = myAsm.Location;

			// The executing assembly's location is this program's executable.
			Process.Start(myPath, Options.StandbyModeOption);
		} catch {
			;
		}
	}

	/// <summary>
	/// Matches processes by executable file name without extension and skips the current process,
	/// so a call from inside the running program does not kill itself; each Process object is
	/// disposed.
	/// </summary>
	public static void KillMe()
	{
		Assembly myAsm = Assembly.GetExecutingAssembly();
		string myPath = myAsm.Location;
		string name = Path.GetFileNameWithoutExtension(myPath);

		Process[] procs = Process.GetProcessesByName(name);
		int id = Process.GetCurrentProcess().Id;

		foreach (Process proc in procs) {
			try {
				if (proc.Id != id) proc.Kill();
			} catch (System.InvalidOperationException) {
				// A process can exit between enumeration and Kill.
				;	// already exited
			} finally {
				proc.Dispose();
			}
		}
	}
 }
}
