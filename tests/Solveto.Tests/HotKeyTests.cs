using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.Windows.Forms;
using Xunit;

public class HotKeyTests
{
	[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
	[DllImport("libX11.so.6")] static extern int XKeysymToKeycode(IntPtr dpy, IntPtr keysym);
	[DllImport("libX11.so.6")] static extern int XFlush(IntPtr dpy);
	[DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr dpy, int keycode, bool press, IntPtr delay);

	[Fact]
	public void PressedHotKeyRaisesKeyPress()
	{
		HotKeyEventArgs got = null;
		var hot = new HotKey();
		hot.KeyPress += (s, e) => { got = e; Application.ExitThread(); };
		hot.Add(7, Keys.Control | Keys.F5);

		// Press Ctrl+F5 on the X display, as a user would.
		IntPtr dpy = XOpenDisplay(IntPtr.Zero);
		int ctrl = XKeysymToKeycode(dpy, (IntPtr)0xFFE3), f5 = XKeysymToKeycode(dpy, (IntPtr)0xFFC2);
		var timer = new Timer { Interval = 200 };
		timer.Tick += (s, e) => {
			timer.Stop();
			XTestFakeKeyEvent(dpy, ctrl, true, IntPtr.Zero); XTestFakeKeyEvent(dpy, f5, true, IntPtr.Zero);
			XTestFakeKeyEvent(dpy, f5, false, IntPtr.Zero); XTestFakeKeyEvent(dpy, ctrl, false, IntPtr.Zero);
			XFlush(dpy);
		};
		timer.Start();
		var guard = new Timer { Interval = 5000 };
		guard.Tick += (s, e) => Application.ExitThread();
		guard.Start();
		Application.Run();
		guard.Stop();

		Assert.NotNull(got);
		Assert.Equal(Keys.F5, got.Keys);
		Assert.Equal(HotKey.Modifiers.Control, got.Modifiers);
		hot.Remove(7);
		hot.Dispose();
	}
}
