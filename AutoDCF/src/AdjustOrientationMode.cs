/*
 * Defines the three orientation modes: None, AdjustAndRemove and Adjust.
 */
using System.Windows.Forms;
using System.Security.Principal;
using Microsoft.Win32;
using System.Configuration.Install;

namespace AutoDCF {
    public enum AdjustOrientationMode {
        None,
        AdjustAndRemove,
        Adjust
    }
}
