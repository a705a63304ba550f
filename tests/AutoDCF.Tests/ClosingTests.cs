/*
 * 終了 (File menu) and closing: while AutoStart is on the window only hides and the program stays;
 * otherwise the program ends, and FormStateSaver puts the window where it was on the next start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace AutoDCF.Tests
{
	public class ClosingTests
	{
		[Fact]
		public void ExitHidesWhileAutoStartIsOnElseEndsAndTheNextStartRestoresThePosition()
		{
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => {
				MenuItem exit = ScreensUi.Menu(main, "終了(&X)");
				main.DcfManager.Options.AutoStart = true;
				exit.PerformClick();
				ScreensUi.Set("hidden", !main.Visible && !main.IsDisposed);
				main.Show();
				main.DcfManager.Options.AutoStart = false;
				main.Location = new Point(123, 77);
				exit.PerformClick();
				ScreensUi.Set("closed", main.IsDisposed);
			}), () => {
				Assert.Equal(true, ScreensUi.Data("hidden"));
				Assert.Equal(true, ScreensUi.Data("closed"));
			});
			ScreensUi.RunProgram("", () => ScreensUi.OnMainWindow(main => ScreensUi.Set("location", main.Location)),
				() => Assert.Equal(new Point(123, 77), ScreensUi.Data("location")));
		}
	}
}
