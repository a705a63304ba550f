/*
 * Gets the localized text for an accessibility role through the oleacc GetRoleText call.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Solveto.Win32 {
    public class Accessible {
        [DllImport("oleacc.dll", SetLastError=true)]
        static extern uint GetRoleText(uint dwRole, System.Text.StringBuilder lpszRole, uint cchRoleText);
    	
        public static string GetRoleText(AccessibleRole role) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            // A zero return means failure, so null is returned instead of an empty string.
            if (0 == GetRoleText((uint)role, sb, (uint)sb.Capacity)) {
                return null;
            }
            return sb.ToString();
        }
    }
}
