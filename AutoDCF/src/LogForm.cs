/*
 * The activity log: Add keeps a timestamped line from any thread, and ShowLogWindow opens one
 * read-only window listing the lines so far, which then adds new lines as they come.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using ObvaDex;

namespace AutoDCF
{
	public class LogForm : System.Windows.Forms.Form
	{
		private delegate void AddLineHandler(string line);

		private static ArrayList Lines = new ArrayList();
		private static LogForm Current;

		private System.Windows.Forms.ListBox lstLog;

		public LogForm()
		{
			this.lstLog = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstLog.HorizontalScrollbar = true;
			this.lstLog.IntegralHeight = false;
			this.lstLog.Name = "lstLog";
			this.lstLog.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(480, 240);
			this.Controls.Add(this.lstLog);
			this.Name = "LogForm";
			this.ShowInTaskbar = false;
			this.Text = "動作記録 - " + Application2.Title;
			this.Closed += new EventHandler(this.OnClosed);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Keeps a line (string.Format(format, args) after the time); callable from any thread.
		/// </summary>
		public static void Add(string format, params object[] args)
		{
			string line = DateTime.Now.ToString("HH:mm:ss ") + string.Format(format, args);
			LogForm form;
			lock (Lines)
			{
				Lines.Add(line);
				form = Current;
			}

			if (form == null)
				return;
			try
			{
				form.BeginInvoke(new AddLineHandler(form.AddLine), new object[] { line });
			}
			catch (Exception)
			{
			}
		}

		public static void ShowLogWindow(IWin32Window owner)
		{
			LogForm form = Current;
			if (form == null)
			{
				form = new LogForm();
				form.Show(owner);
				lock (Lines)
				{
					foreach (string line in Lines)
						form.AddLine(line);
					Current = form;
				}
			}
			form.Activate();
		}

		private void AddLine(string line)
		{
			int i = lstLog.Items.Add(line);
			lstLog.TopIndex = i;
		}

		private void OnClosed(object sender, EventArgs e)
		{
			lock (Lines)
			{
				if (Current == this)
					Current = null;
			}
		}
	}
}
