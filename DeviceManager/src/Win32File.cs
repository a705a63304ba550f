/*
 * Holds a Win32 file or device handle opened through CreateFileA, where -1 means closed, and sends
 * DeviceIoControl requests through it. GetDeviceName opens a path only long enough to read its
 * DeviceName.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

public partial class Win32File : IDisposable
{
    protected unsafe void* _Handle;

    public unsafe Win32File(string deviceName)
    {
        _Handle = (void*)-1;
        Open(deviceName);
    }

    public unsafe Win32File(sbyte* szDeviceName)
    {
        _Handle = (void*)-1;
        Open(szDeviceName);
    }

    public unsafe Win32File()
    {
        _Handle = (void*)-1;
    }

    public unsafe void Open(string deviceName)
    {
        // Copies the name into unmanaged ANSI memory for the pointer overload, and the finally
        // frees that memory even when CreateFile fails.
        nint hGlobal = Marshal.StringToHGlobalAnsi(deviceName);
        sbyte* szDeviceName = (sbyte*)hGlobal;
        try
        {
            Open(szDeviceName);
        }
        finally
        {
            Module.GlobalFree(szDeviceName);
        }
    }

    public unsafe void Open(sbyte* szDeviceName)
    {
        // On failure this throws and leaves _Handle at -1, so IsOpen stays false and Close does
        // nothing.
        _Handle = Module.CreateFileA(szDeviceName, 0xC0000000, 3, null, 3, 0, null);
        if (_Handle == (void*)-1)
            Module.ThrowWin32Exception("CreateFile");
    }

    public unsafe bool IsOpen
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get {
            return _Handle != (void*)-1;
        }
    }

    public unsafe void Close()
    {
        if (_Handle != (void*)-1) {
            Module.CloseHandle(_Handle);
            _Handle = (void*)-1;
        }
    }

    public virtual void Dispose()
    {
        Close();
        GC.SuppressFinalize(this);
    }

    public unsafe void DeviceIoControl(uint dwIoControlCode)
    {
        DeviceIoControl(dwIoControlCode, null, 0, null, 0);
    }

    public unsafe void DeviceIoControl(uint dwIoControlCode, void* lpInBuffer, uint nInBufferSize)
    {
        DeviceIoControl(dwIoControlCode, lpInBuffer, nInBufferSize, null, 0);
    }

    public static string GetDeviceName(string devicePath)
    {
        // If the constructor throws, no handle exists and nothing needs closing. Otherwise the
        // finally closes the handle once DeviceName has been read.
        Win32File file = new Win32File(devicePath);
        try
        {
            return file.DeviceName;
        }
        finally
        {
            file.Close();
        }
    }

    protected unsafe void GetVolumeDiskExtents(_VOLUME_DISK_EXTENTS* extents, int cb)
    {
        // The caller owns the output buffer and passes its byte size in cb.
        DeviceIoControl(0x560000, null, 0, extents, (uint)cb);
    }
}
