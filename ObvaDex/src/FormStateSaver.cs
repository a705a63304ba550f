/*
 * Saves a form's location, size and window state to a registry value when the form closes, and
 * restores them when it loads. The constructor attaches the two event handlers, so the only step
 * needed is creating an instance before the form loads. The value is a comma-separated string of
 * X, Y, width, height and state name. On restore the bounds are moved and clipped so they fit the
 * work area of the nearest monitor.
 */
namespace ObvaDex
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using GlueW32;

	/// <summary>
	/// Form の位置やサイズ・最大化状態をレジストリから読み書きするクラス。
	/// </summary>
	public class FormStateSaver
	{
		/// <summary>
		/// Name of the registry value under Application2.UserAppDataRegistry; "Position" when the
		/// single-argument Add is used.
		/// </summary>
		private string KeyName;

		/// <summary>ウィンドウ状態を保存するクラスのインスタンスを作成する</summary>
		public FormStateSaver(Form form, string keyName)
		{
			KeyName = keyName;
			// Restoring in Load sets the bounds before the form is first shown.
			form.Load += new EventHandler(OnFormLoad);
			form.Closed += new EventHandler(OnFormClosed);
		}

		public static FormStateSaver Add(Form form, string keyName)
		{
			return new FormStateSaver(form, keyName);
		}

		public static FormStateSaver Add(Form form)
		{
			return Add(form, "Position");
		}

		private void OnFormLoad(object sender, EventArgs e)
		{
			Load((Form)sender);
		}

		private void OnFormClosed(object sender, EventArgs e)
		{
			Save((Form)sender);
		}

		/// <summary>
		/// 保存したウィンドウ情報から、ウィンドウを復元する。
		/// </summary>
		public bool Load(Form form)
		{
			try
			{
				RegistryKey key = Application2.UserAppDataRegistry;
				// A missing value gives null here, and Split then throws; the catch turns that
				// into a false return.
				string stringValue = (string)key.GetValue(KeyName);
				string[] parts = stringValue.Split(',');

				if (parts.Length < 4)
				{
					return false;
				}

				// Any non-numeric part makes int.Parse throw, so Load returns false without
				// adjusting to a monitor.
				form.Location = new Point(int.Parse(parts[0]), int.Parse(parts[1]));
				form.Size = new Size(int.Parse(parts[2]), int.Parse(parts[3]));
				form.StartPosition = FormStartPosition.Manual;

				// A fifth part is optional; only Maximized is applied, so a saved Minimized state
				// opens as Normal.
				if (parts.Length > 4)
				{
					FormWindowState state = (FormWindowState)Enum.Parse(typeof(FormWindowState), parts[4]);
					if (state == FormWindowState.Maximized)
					{
						form.WindowState = state;
					}
				}
			}
			catch
			{
				return false;
			}

			EnsureInMonitor(form);
			return true;
		}

		public static void EnsureInMonitor(Form form)
		{
			// Width and height are clamped first, so the shifts below can never push the other
			// edge out. For example, a work area 0..1920 wide and X=1800, width 400: Right is
			// 2200, d is -280, and X becomes 1520.
			Rectangle rect = new Rectangle(form.Location, form.Size);
			Monitor mon = Monitor.Find(rect, Monitor.FindDefault.Nearest);
			if (mon == null)
			{
				return;
			}

			Rectangle workarea = mon.Work;
			int areaw = workarea.Width;
			if (rect.Width > areaw) {
				rect.Width = areaw;
			}

			int areah = workarea.Height;
			if (rect.Height > areah) {
				rect.Height = areah;
			}

			int d;
			d = workarea.Right - rect.Right;
			if (d < 0) {
				rect.Offset(d, 0);
			}

			d = workarea.Left - rect.Left;
			if (d > 0) {
				rect.Offset(d, 0);
			}

			d = workarea.Bottom - rect.Bottom;
			if (d < 0) {
				rect.Offset(0, d);
			}
			
			d = workarea.Top - rect.Top;
			if (d > 0) {
				rect.Offset(0, d);
			}

			form.Location = rect.Location;
			form.Size = rect.Size;
		}

		/// <summary>
		/// ウィンドウの状態を保存する。
		/// </summary>
		public void Save(Form form)
		{
			FormWindowState state = form.WindowState;
			// State is read before switching to Normal, so the saved coordinates are the normal
			// bounds while the saved state still records Maximized.
			if (state == FormWindowState.Maximized)
			{
				form.WindowState = FormWindowState.Normal;
			}

			Point pos = form.Location;
			Size size = form.Size;
			string stringValue = pos.X + "," + pos.Y + "," + size.Width + "," + size.Height + "," + state.ToString();

			RegistryKey key = Application2.UserAppDataRegistry;
			key.SetValue(KeyName, stringValue);
		}
	}
}
