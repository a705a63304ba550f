// The native types (setupapi.h, cfgmgr32.h, winioctl.h, windef.h) that Module, Win32File and the
// DeviceManager classes use, laid out as the C headers lay them out (ULONG_PTR is pointer-sized).

public unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    public fixed byte Data4[8];
}

public struct _SP_DEVINFO_DATA
{
    public uint cbSize;
    public _GUID ClassGuid;
    public uint DevInst;
    public nuint Reserved;
}

public struct _SP_DEVICE_INTERFACE_DATA
{
    public uint cbSize;
    public _GUID InterfaceClassGuid;
    public uint Flags;
    public nuint Reserved;
}

public struct _SP_DEVICE_INTERFACE_DETAIL_DATA_A
{
    public uint cbSize;
    public sbyte DevicePath;
}

public struct _DISK_EXTENT
{
    public uint DiskNumber;
    public long StartingOffset;
    public long ExtentLength;
}

public struct _VOLUME_DISK_EXTENTS
{
    public uint NumberOfDiskExtents;
    public _DISK_EXTENT Extents;
}

public struct _STORAGE_DEVICE_NUMBER
{
    public uint DeviceType;
    public uint DeviceNumber;
    public uint PartitionNumber;
}

// Handles and structures that only appear in signatures.
public struct HWND__ { }
public struct HKEY__ { }
public struct _OVERLAPPED { }
public struct _SECURITY_ATTRIBUTES { }
// dskutil.dll's MapFile (its externs in Module are not called).
public struct MapFile { }
