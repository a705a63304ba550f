using System;
using System.IO;
using DeviceManager;
using Xunit;

// The stand-in's drives are X: entries in the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceManager.Tests
{
    // The eject dialog's job through DeviceInstance as 003 EjectDialog uses it: the disks by device
    // name, the drives under each (DriveIndexList), the hot-plug parent, and its eject request.
    public class EjectTests : IDisposable
    {
        const int X = 'X' - 'A';
        readonly string _dir = Path.Combine(Path.GetTempPath(), "devmgr-" + Guid.NewGuid().ToString("N"));
        readonly string _cwd = Directory.GetCurrentDirectory();

        public EjectTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "X:", "DCIM"));
            File.WriteAllText(Path.Combine(_dir, "X:", "DCIM", "IMG_0001.JPG"), "jpeg");
            Directory.SetCurrentDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_cwd);
            Directory.Delete(_dir, true);
        }

        // GetDiskDevicesForAllDrives: the disk device whose DriveIndexList holds the drive.
        static DeviceInstance DiskOfDrive(int drive)
        {
            foreach (DeviceInstance dev in DeviceInstance.DiskDevicesByDeviceName.Values)
                if ((dev.DriveIndexList >> drive & 1) != 0)
                    return dev;
            return null;
        }

        [Fact]
        public void RemovableDriveIsListedUnderItsHotPlugParentAndEjected()
        {
            DeviceInstance disk = DiskOfDrive(X);
            Assert.NotNull(disk);
            DeviceInstance hotdev = disk.HotPlugParent;
            Assert.NotNull(hotdev);
            Assert.True(hotdev.IsHotPlug && hotdev.IsEjectSupported);

            hotdev.RequestEject();

            Assert.False(Directory.Exists("X:"));
            Assert.True(File.Exists(Path.Combine("X:.ejected", "DCIM", "IMG_0001.JPG")));
            Assert.Null(DiskOfDrive(X));
        }

        [Fact]
        public void EjectIsVetoedWhileAFileOnTheDriveIsOpen()
        {
            DeviceInstance hotdev = DiskOfDrive(X).HotPlugParent;
            using (File.OpenRead(Path.Combine("X:", "DCIM", "IMG_0001.JPG"))) {
                Exception e = Assert.ThrowsAny<Exception>(() => hotdev.RequestEject());
                Assert.Contains("0x17", e.Message);	// CR_REMOVE_VETOED
            }
            Assert.True(Directory.Exists("X:"));
            Assert.NotNull(DiskOfDrive(X));
        }
    }
}
