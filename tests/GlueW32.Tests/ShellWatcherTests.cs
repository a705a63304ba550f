using System.IO;
using GlueW32;
using Xunit;

public class ShellWatcherTests
{
	// DcfManager: a card reader's drive appears -> DriveAdded with FullNames[0] = "X:\".
	[Fact]
	public void NewDriveEntryRaisesDriveAdded()
	{
		ShellWatcherEventArgs got = null;
		ShellWatcher watcher = new ShellWatcher();
		watcher.DriveAdded += (s, e) => got = e;
		try {
			watcher.Start();
			Directory.CreateDirectory("W:");
			SingleInstanceTests.Pump(() => got != null, 5000);
		} finally {
			watcher.Dispose();
			Directory.Delete("W:", true);
		}
		Assert.NotNull(got);
		Assert.Equal(ShellWatcherEventType.DriveAdded, got.EventType);
		Assert.Equal(new[] { "W:\\" }, got.FullNames);
	}

	// A card put into an empty removable drive -> MediaInserted.
	[Fact]
	public void ContentInAnEmptyRemovableDriveRaisesMediaInserted()
	{
		ShellWatcherEventArgs got = null;
		ShellWatcher watcher = new ShellWatcher();
		watcher.MediaInserted += (s, e) => got = e;
		try {
			Directory.CreateDirectory("W:");
			watcher.Start();
			Directory.CreateDirectory("W:/DCIM");
			SingleInstanceTests.Pump(() => got != null, 5000);
		} finally {
			watcher.Dispose();
			Directory.Delete("W:", true);
		}
		Assert.NotNull(got);
		Assert.Equal(ShellWatcherEventType.MediaInserted, got.EventType);
		Assert.Equal("W:\\", got.FullNames[0]);
	}
}
