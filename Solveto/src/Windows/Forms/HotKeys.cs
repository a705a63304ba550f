/*
 * Declares the handler signature for hot key events, which carry a HotKeyEventArgs.
 */
using System.Windows.Forms;
using Solveto.Win32;

namespace Solveto.Windows.Forms
{
	public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);
}
