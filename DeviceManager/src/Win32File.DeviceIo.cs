using System;

// Win32File's other half: DeviceIoControl, and the name of the disk that the handle opens.
public partial class Win32File
{
    public unsafe void DeviceIoControl(uint dwIoControlCode, void* lpInBuffer, uint nInBufferSize, void* lpOutBuffer, uint nOutBufferSize)
    {
        uint cbReturned;
        if (Module.DeviceIoControl(_Handle, dwIoControlCode, lpInBuffer, nInBufferSize, lpOutBuffer, nOutBufferSize, &cbReturned, null) == 0)
            Module.ThrowWin32Exception("DeviceIoControl");
    }

    // IOCTL_STORAGE_GET_DEVICE_NUMBER: the disk's number, as "\\.\PhysicalDriveN" names it.
    public unsafe string DeviceName
    {
        get {
            _STORAGE_DEVICE_NUMBER number;
            DeviceIoControl(0x2D1080, null, 0, &number, (uint)sizeof(_STORAGE_DEVICE_NUMBER));
            return "\\\\.\\PhysicalDrive" + number.DeviceNumber;
        }
    }
}
