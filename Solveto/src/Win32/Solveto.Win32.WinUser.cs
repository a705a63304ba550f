using System;

namespace Solveto.Win32 {
    public class WinUser {
        /// <summary>
        /// <para>Window Messages</para>
        /// </summary>
        public enum WindowMessage : int { HotKey = 786 }

        /// <summary>
        /// <para>Window Styles</para>
        /// </summary>
        [Flags] public enum WindowStyles : uint { 
            Minimize = 0x20000000, 	/// Initially minimized.
            Visible= 0x10000000,	/// Initially visible.
            Disabled = 0x8000000,	/// Initially disabled.
        }
		
        /// <summary>
        /// <para>Window Extended Styles</para>
        /// </summary>
        [Flags] public enum ExtendedWindowStyles : uint {
            NoActivate = 0x08000000, /// The window does not appear on the taskbar by default.
        }
    }
}
