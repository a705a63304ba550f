/*
 * Registers system-wide keyboard shortcuts against a hidden native window and raises KeyPress when
 * one is pressed. Add creates the window on first use, then calls RegisterHotKey with the caller's
 * id; Windows then sends a hotkey message to that window. WndProc turns that message into
 * HotKeyEventArgs and the event. Dispose destroys the window.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Solveto.Win32;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// Summary description for HotKey.
	/// </summary>
	public class HotKey : NativeWindow, IDisposable 
	{
		//  Define the API functions.
		[DllImport("user32", SetLastError=true)] 
		private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk); 

		[DllImport("user32", SetLastError=true)] 
		private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

		/// <summary>
		/// Bit flags passed to RegisterHotKey and combined with bitwise OR.
		/// </summary>
		public enum Modifiers
		{
			Alt = 1,
			Control = 2,
			Shift = 4,
			Win = 8,
			None = 0
		}
		// This event has to be Public.
		public event HotKeyEventHandler KeyPress
		{
			// Synchronized makes add and remove lock on this instance, so threads do not lose each
			// other's handler changes.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				keyPressHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				keyPressHandler -= value;
			}
		}
		HotKeyEventHandler keyPressHandler;
		public HotKey()
		{
		}

		public void Dispose()
		{
			// Registered ids are tied to this window, so destroying it stops their messages
			// reaching KeyPress.
			try {
				DestroyHandle();
			}
			catch (InvalidCastException) {
				// Mono's X11 driver takes every window for a control's and throws before destroying
				// this one; letting go of the handle still stops its messages reaching KeyPress.
				ReleaseHandle();
			}
		}

		// This procedure creates the handle that is used for the hotkey.
		private void EnsureHandle()
		{
			if (Handle != System.IntPtr.Zero)
				return;

			// This creates the handle.
			CreateParams cp = new CreateParams();
			cp.Caption = "";
			cp.ClassName = "STATIC";
			cp.X = cp.Y = cp.Width = cp.Height = 0;
			cp.Style = (int)WinUser.WindowStyles.Minimize;
			cp.ExStyle = (int)WinUser.ExtendedWindowStyles.NoActivate;
			CreateHandle(cp);
		}
		public void Add(int id, Keys keys)
		{
			Add(id, keys, Modifiers.None);
		}
		public void Add(int id, Keys keys, Modifiers modifiers)
		{
			// Modifier bits in keys are moved into modifiers. Example: Keys.Control | Keys.F5 with
			// no modifiers gives Modifiers.Control and key code F5.
			if ((keys & Keys.Shift) != 0)
				modifiers |= Modifiers.Shift;

			if ((keys & Keys.Control) != 0)
				modifiers |= Modifiers.Control;

			if ((keys & Keys.Alt) != 0)
				modifiers |= Modifiers.Alt;

			keys &= Keys.KeyCode;

			// RegisterHotKey needs a window handle to send messages to.
			EnsureHandle();

			// ... and registers the hotkey.
			if (!RegisterHotKey(Handle, id, (int)modifiers, (int)keys)) 
				throw new Win32Exception();
		}
		public void Remove(int id)
		{
			if (!UnregisterHotKey(Handle, id))
				throw new Win32Exception();
		}

		protected void OnHotKey(int lParam)
		{
			// Read once: another thread may remove the last handler after the check.
			HotKeyEventHandler handler = keyPressHandler;
			if (handler == null)
				return;

			HotKeyEventArgs e = new HotKeyEventArgs(lParam);

			handler(this, e); // Raise event
		}

		protected override void WndProc(ref Message m)
		{
			WinUser.WindowMessage msg = (WinUser.WindowMessage)m.Msg;

			if (msg == WinUser.WindowMessage.HotKey)
			{
                // Hotkey messages are handled here and not passed on to the default window
                // procedure.
                OnHotKey(m.LParam.ToInt32());
				return; 
			}

			base.WndProc (ref m);
		}
	} 
} 

namespace Solveto.Windows.Forms
{
	public class HotKeyEventArgs : EventArgs 
	{ 
		public Keys Keys; 
		public HotKey.Modifiers Modifiers; 

		/// <summary>
		/// The high 16 bits of lParam hold the key and the low 16 bits the modifiers. Example:
		/// 0x00410002 gives Keys.A (0x41) with Modifiers.Control (2).
		/// </summary>
		public HotKeyEventArgs(int lParam) 
		{ 
			Keys = (Keys) (lParam >> 16 & 0xFFFF); 
			Modifiers = (HotKey.Modifiers)(lParam & 0xFFFF); 
		} 
	} 
} 
