using System;
using System.IO;
using DeviceManager;
using Xunit;

// The stand-in's drives are X: entries in the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceManager.Tests
{
    // The eject dialog's job through DeviceInstance as EjectDialog uses it: the disks by device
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

        // One ClassDevices opened for the disk interfaces, then for the disk drive class.
        [Fact]
        public unsafe void ClassDevicesReopenedForAClassListsThatClass()
        {
            Guid diskInterface = new Guid("53f56307-b6bf-11d0-94f2-00a0c91efb8b");	// GUID_DEVINTERFACE_DISK
            Guid diskDrive = new Guid("4d36e967-e325-11ce-bfc1-08002be10318");	// GUID_DEVCLASS_DISKDRIVE
            using (ClassDevices devices = new ClassDevices()) {
                devices.OpenInterfaceDevices((_GUID*)&diskInterface);
                Assert.Single(devices.Devices);
                devices.Open((_GUID*)&diskDrive);
                Assert.Single(devices.Devices);	// the disk of X:, as a member of its class
            }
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
