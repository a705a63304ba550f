/*
 * Imports the shell32 InetIsOffline check for whether the system is offline.
 */
using System.Runtime.InteropServices;

namespace Solveto.Win32 {
    public class Shell32
    {
        [DllImport("shell32.dll")] public static extern bool InetIsOffline(uint dwFlags);
    }
}
