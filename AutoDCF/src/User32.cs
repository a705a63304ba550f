/*
 * Declares the Win32 message constants and user32 functions used for finding and activating
 * windows and for detecting session end.
 */
using System;
using System.Runtime.InteropServices;

namespace AutoDCF {
  public class User32
  {
    public enum ShowCommand {
      SW_SHOWNORMAL = 1,
    }
    public enum WM {
      /// <summary>
      /// CheckSessionEnding compares incoming messages against this value to set the session-ending
      /// flag.
      /// </summary>
      WM_QUERYENDSESSION = 0x0011,
      WM_ENDSESSION      = 0x0016,
    };

    [DllImport("User32")]
    public static extern IntPtr FindWindow(string className,
                                           string windowName);
    [DllImport("User32")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("User32")]
    public static extern bool ShowWindow(IntPtr hWnd,ShowCommand nCmdShow);
  }
}
