using System;
using System.IO;
using System.Linq;
using GlueW32;
using Xunit;
using DriveType = GlueW32.DriveType;

// Drives are the "X:" entries of the working directory (kernel32 stand-in), as DcfManager and ScanJob read them.
public class DriveTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "gluedrives" + Guid.NewGuid().ToString("N"));
	readonly string cwd = Directory.GetCurrentDirectory();

	public DriveTests()
	{
		Directory.CreateDirectory(dir);
		Directory.SetCurrentDirectory(dir);
		Environment.SetEnvironmentVariable("W32STUB_DRIVETYPES", "F=cdrom;N=remote");
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("W32STUB_DRIVETYPES", null);
		Directory.SetCurrentDirectory(cwd);
		Directory.Delete(dir, true);
	}

	// ScanAllRemovableMedia: every drive, its name, type, and (ScanJob) the bytes to copy = total - free.
	[Fact]
	public void DrivesAreListedAndTypedWithTheirBytes()
	{
		Directory.CreateDirectory("E:/DCIM");
		File.WriteAllBytes("E:/DCIM/a.jpg", new byte[12345]);
		Directory.CreateDirectory("F:");
		Directory.CreateDirectory("N:");

		Drive[] drives = Drive.GetLogicalDrives();

		Assert.Equal(new[] { "E:", "F:", "N:" }, drives.Select(d => d.DriveName));
		Assert.Equal(new[] { DriveType.Removable, DriveType.CdRom, DriveType.Remote }, drives.Select(d => d.Type).ToArray());
		Drive e = drives[0];
		Assert.True(e.IsReady);
		Assert.Equal(4, e.DriveIndex);
		Assert.Equal("E:" + Path.DirectorySeparatorChar, e.RootPath);
		Assert.True(Directory.Exists(Path.Combine(e.RootPath, "DCIM")));
		Assert.Equal(12345UL, e.TotalNumberOfBytes - e.FreeBytesAvailable);
		Assert.Equal("リムーバブル ディスク", e.TypeName);
	}

	// A drive named by a shell event whose entry is gone is not ready (DcfManager skips it).
	[Fact]
	public void MissingDriveIsNotReady()
	{
		Drive g = new Drive("G:\\");
		Assert.False(g.IsReady);
	}

	// Options: free bytes of the copy destination's root.
	[Fact]
	public void FreeBytesOfAFolder()
	{
		Assert.True(Drive.GetFreeBytesAvailable(Directory.GetDirectoryRoot(dir)) > 0);
	}
}
