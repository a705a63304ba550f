using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using GlueW32;
using Xunit;

public class ShellTests
{
	// Options.Load: the default copy folder is My Pictures, created when missing.
	[Fact]
	public void MyPicturesIsCreatedUnderHome()
	{
		string home = Environment.GetEnvironmentVariable("HOME");
		string temp = Path.Combine(Path.GetTempPath(), "gluehome" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("HOME", temp);
		try {
			string path = Shell32.GetFolderPath(null, Shell32.CSIDL.MyPictures, true);
			Assert.Equal(Path.Combine(temp, "Pictures"), path);
			Assert.True(Directory.Exists(path));
		} finally {
			Environment.SetEnvironmentVariable("HOME", home);
			if (Directory.Exists(temp))
				Directory.Delete(temp, true);
		}
	}

	// FormStateSaver.EnsureInMonitor: a window placed off every screen is brought into the work area of the nearest one.
	[Fact]
	public void NearestMonitorOfAnOffscreenRectangleIsTheScreen()
	{
		Monitor mon = Monitor.Find(new Rectangle(-5000, -5000, 100, 100), Monitor.FindDefault.Nearest);
		Assert.Equal(Screen.PrimaryScreen.WorkingArea, mon.Work);
		Assert.Null(Monitor.Find(new Rectangle(-5000, -5000, 100, 100), Monitor.FindDefault.Null));
	}

	// OfflineKey.MachineIds (after WMI fails on Mono): the MAC addresses as 12 hex digits.
	[Fact]
	public void NetbiosAdaptersGiveTheMachinesMacAddresses()
	{
		string[] macs = NetworkInterface.GetAllNetworkInterfaces()
			.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
			.Select(n => n.GetPhysicalAddress().ToString()).Where(s => s.Length == 12 && s != "000000000000")
			.OrderBy(s => s).ToArray();
		string[] got = GlueW32.Netbios.Adapter.GetAdapters().Select(a => a.PhysicalAddressString).OrderBy(s => s).ToArray();
		Assert.Equal(macs, got);
	}
}
