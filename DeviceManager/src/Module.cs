/*
 * Declares the native entry points the program calls through P/Invoke, and adds a helper that
 * turns a Win32 error code into a managed exception. The SetupAPI and Configuration Manager calls
 * enumerate and query device nodes. The kernel32 calls cover handles, drives, strings and device
 * I/O, and the registry calls read values. Strings and structures are passed as raw pointers, so
 * callers work in unsafe code, supply their own buffers and release what the native side hands
 * back. Failures arrive as native return values rather than exceptions; callers test them and then
 * call ThrowWin32Exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;

/// <summary>
/// Has no fields, so nothing is shared between calls except the per-thread last-error value that
/// the runtime saves after each import.
/// </summary>
internal class Module
{
    /// <summary>
    /// SetLastError = true makes the runtime capture the thread's last error right after each call,
    /// for Marshal.GetLastWin32Error to read. SuppressUnmanagedCodeSecurity skips the per-call
    /// permission stack walk, and PreserveSig keeps the raw native return value. Each device
    /// information set from SetupDiGetClassDevsA must be destroyed once, after the last call that
    /// uses it.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetupDiDestroyDeviceInfoList(void* hDevInfo);
    /// <summary>
    /// Enumerated with MemberIndex 0, 1, 2 and so on until it returns 0, at which point
    /// ERROR_NO_MORE_ITEMS marks the normal end. The Windows API requires the cbSize field of
    /// DeviceInfoData to be set before the call.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetupDiEnumDeviceInfo(void* hDevInfo, uint MemberIndex, _SP_DEVINFO_DATA* DeviceInfoData);
    /// <summary>
    /// Called through P/Invoke, this can see a code the runtime has overwritten between calls. The
    /// helpers below therefore read Marshal.GetLastWin32Error instead.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint GetLastError();
    /// <summary>
    /// On failure this returns INVALID_HANDLE_VALUE, which is -1 as a pointer, rather than null, so
    /// that is the value to test.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* SetupDiGetClassDevsA(_GUID* ClassGuid, sbyte* Enumerator, HWND__* hwndParent, uint Flags);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern MapFile* MapFileCreate(MapFile* pThis);
    /// <summary>
    /// The native function returns a one-byte bool, which is why the return is marshaled as U1
    /// rather than as a four-byte BOOL.
    /// </summary>
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe static extern bool MapFileOpen(MapFile* pThis, sbyte* szFile);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern long MapFileGetSize(MapFile* pThis);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint MapFileGetSize(MapFile* pThis, int hFile);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern byte* MapFileGetData(MapFile* pThis);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void MapFileClose(MapFile* pThis);
    [DllImport("dskutil", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void MapFileDestroy(MapFile* pThis);
    [DllImport("cimage", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int CompareFile(sbyte* pszFileName, sbyte* pszFullFileName);
    /// <summary>
    /// Configuration Manager calls return a CONFIGRET, where 0 (CR_SUCCESS) means success. They
    /// report failure through that value, not through the last error.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Device_IDA(uint dnDevInst, sbyte* Buffer, uint BufferLen, uint ulFlags);
    /// <summary>
    /// pulLength works in both directions: it holds the bytes available in Buffer on entry and the
    /// bytes written or needed on return. A first call with a null Buffer and length 0 therefore
    /// yields the size to allocate.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_DevNode_Registry_PropertyA(uint dnDevInst, uint ulProperty, uint* pulRegDataType, void* Buffer, uint* pulLength, uint ulFlags);
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int lstrlenA(sbyte* lpString);
    /// <summary>
    /// Writes a multi-string: each symbolic link path ends in a null, and an extra empty string
    /// ends the list.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Device_Interface_ListA(_GUID* InterfaceClassGuid, sbyte*
        DeviceInstanceId, sbyte* Buffer, uint BufferLen, uint ulFlags);
    /// <summary>
    /// Reports the list length in characters, including the final extra null. If a device arrives
    /// between this call and the list call, the list call can return CR_BUFFER_SMALL, so the pair
    /// is repeated.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Device_Interface_List_SizeA(uint* pulLen, _GUID* InterfaceClassGuid,
        sbyte* DeviceInstanceId, uint ulFlags);
    /// <summary>
    /// Uses the same double-null-terminated list format as the interface list, filled with device
    /// instance IDs.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Device_ID_ListA(sbyte* pszFilter, sbyte* Buffer, uint BufferLen,
        uint ulFlags);
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Device_ID_List_SizeA(uint* pulLen, sbyte* pszFilter, uint ulFlags);
    /// <summary>
    /// Returns 0 for equal strings, compared by locale rules rather than byte order.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int lstrcmpA(sbyte* lpString1, sbyte* lpString2);
    /// <summary>
    /// Given a name such as "C:" without a trailing backslash, it writes a target such as
    /// \Device\HarddiskVolume1. It returns the number of characters stored, or 0 on failure.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint QueryDosDeviceA(sbyte* pDosDeviceName, sbyte* pTargetPath, uint cchTargetPath);
    /// <summary>
    /// Returns a bit mask where bit 0 is A:, bit 1 is B: and so on. A mask of 0x0C, for example,
    /// means C: and D: exist.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint GetLogicalDrives();
    /// <summary>
    /// When removal is vetoed, pVetoType and pszVetoName (ulNameLength characters) say what blocked
    /// it. A null pVetoType makes the system show its own message instead.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Request_Device_EjectA(uint dnDevInst,
        int* pVetoType, sbyte* pszVetoName, uint ulNameLength, uint ulFlags);
    /// <summary>
    /// pulStatus receives DN_ flag bits. pulProblemNumber holds a CM_PROB code, meaningful only
    /// when DN_HAS_PROBLEM is set.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_DevNode_Status(uint* pulStatus, uint* pulProblemNumber,
        uint dnDevInst, uint ulFlags);
    /// <summary>
    /// If PropertyBuffer is too small, this returns 0 with ERROR_INSUFFICIENT_BUFFER and fills
    /// RequiredSize. The usual pattern is a sizing call, an allocation and then a second call.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetupDiGetDeviceRegistryPropertyA(void* hDevInfo,
        _SP_DEVINFO_DATA* DeviceInfoData, uint Property, uint* PropertyRegDataType, byte* PropertyBuffer, uint
        PropertyBufferSize, uint* RequiredSize);
    /// <summary>
    /// Enumerated by increasing MemberIndex until 0 is returned. A null DeviceInfoData walks the
    /// interfaces of every device in the set.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetupDiEnumDeviceInterfaces(void* hDevInfo, _SP_DEVINFO_DATA*
        DeviceInfoData, _GUID* InterfaceClassGuid, uint MemberIndex, _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData);
    /// <summary>
    /// Turns a device instance ID string into the dnDevInst handle that the CM_Get_Parent,
    /// CM_Get_Child, CM_Get_Sibling, status and eject calls take.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Locate_DevNodeA(uint* pdnDevInst, sbyte* pDeviceID, uint ulFlags);
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* GlobalFree(void* hMem);
    [DllImport("Advapi32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int RegCloseKey(HKEY__* hKey);
    /// <summary>
    /// lpcbData is an in-out byte count, and string data read this way need not be null-terminated.
    /// Allocating one byte more than the reported size leaves room to add the terminator.
    /// </summary>
    [DllImport("Advapi32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int RegQueryValueExA(HKEY__* hKey, sbyte* lpValueName, uint* lpReserved, uint* lpType, byte* lpData, uint* lpcbData);
    /// <summary>
    /// Registry calls return their Win32 error code directly, 0 on success, instead of setting the
    /// last error. Each key opened here is closed with RegCloseKey.
    /// </summary>
    [DllImport("Advapi32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int RegOpenKeyA(HKEY__* hKey, sbyte* lpSubKey, HKEY__** phkResult);
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Parent(uint* pdnDevInst, uint dnDevInst, uint ulFlags);
    /// <summary>
    /// CM_Get_Child yields the first child and CM_Get_Sibling each following one at that level. A
    /// level is finished when CM_Get_Sibling returns CR_NO_SUCH_DEVNODE.
    /// </summary>
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Child(uint* pdnDevInst, uint dnDevInst, uint ulFlags);
    [DllImport("cfgmgr32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint CM_Get_Sibling(uint* pdnDevInst, uint dnDevInst, uint ulFlags);
    /// <summary>
    /// Failure yields INVALID_HANDLE_VALUE rather than null. Each handle opened must be released
    /// once with CloseHandle.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* CreateFileA(sbyte* lpFileName, uint dwDesiredAccess, uint dwShareMode,
        _SECURITY_ATTRIBUTES* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int CloseHandle(void* hObject);
    /// <summary>
    /// Returns nonzero on success. With a null lpOverlapped the call blocks until the driver
    /// completes, and lpBytesReturned receives the number of bytes written to lpOutBuffer.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int DeviceIoControl(void* hDevice, uint dwIoControlCode, void* lpInBuffer,
        uint nInBufferSize, void* lpOutBuffer, uint nOutBufferSize, uint* lpBytesReturned, _OVERLAPPED* lpOverlapped);
    /// <summary>
    /// First called with a null detail pointer to learn RequiredSize. The detail structure's cbSize
    /// must then hold the fixed header size rather than the allocated size: 5 on 32-bit and 8 on
    /// 64-bit for the ANSI form.
    /// </summary>
    [DllImport("setupapi", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetupDiGetDeviceInterfaceDetailA(void* hDevInfo,
        _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData, _SP_DEVICE_INTERFACE_DETAIL_DATA_A*
        DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, uint* RequiredSize , _SP_DEVINFO_DATA*
        DeviceInfoData);
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint dwMilliseconds);
    /// <summary>
    /// Takes a root path with a trailing backslash such as "E:\". It returns a DRIVE_ value, for
    /// instance 2 for removable and 3 for fixed.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern uint GetDriveTypeA(sbyte* lpRootPathName);
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int lstrcmpW(ushort* lpString1, ushort* lpString2);
    /// <summary>
    /// A cbMultiByte of -1 converts up to and including the terminating null. A cchWideChar of 0
    /// returns the needed length in wide characters, and because the parameters are ushort*
    /// pointers, CharSet.Ansi does not affect them.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int MultiByteToWideChar(uint CodePage, uint dwFlags, sbyte* lpMultiByteStr, int
        cbMultiByte, ushort* lpWideCharStr, int cchWideChar);
    [DllImport("GDI32", CharSet = CharSet.Ansi, SetLastError = true)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern int SetDeviceLineWidth(void* hDC, uint uLineWidth, void* pvDriverData);
    
    //  Helper
    
    public static void ThrowWin32Exception(string msg)
    {
        // Reads the code the runtime saved after the most recent SetLastError import on this
        // thread. It must therefore be read before any other such import runs.
        uint error = (uint) Marshal.GetLastWin32Error();
        // 8 is ERROR_NOT_ENOUGH_MEMORY, which is thrown as OutOfMemoryException directly rather
        // than through the HRESULT path.
        if (error == 8)
            throw new OutOfMemoryException();
        int hr = (int) error;
        // A positive code is wrapped the way HRESULT_FROM_WIN32 does it: the low 16 bits go under
        // facility 7 with the failure bit set. Error 5 thus becomes 0x80070005, an
        // UnauthorizedAccessException, and error 2 becomes 0x80070002, a FileNotFoundException. A
        // negative value already has its top bit set and passes through unchanged as an HRESULT.
        if (hr > 0)
            hr = unchecked((int) ((hr & 0xffff | 0x80070000)));
        else if (hr == 0)
            hr = unchecked((int) 0x80004005);	// E_FAIL: the call failed without a last error
        // ThrowExceptionForHR picks the exception type that matches the HRESULT and falls back to
        // COMException for codes it does not map.
        Marshal.ThrowExceptionForHR(hr);
    }

    /// <summary>
    /// Takes the code from the caller instead of the thread's last error. That suits values such as
    /// the registry functions' return codes, which are never stored as the last error.
    /// </summary>
    public static void ThrowWin32Exception(string msg, uint err)
    {
        if (err == 8)
            throw new OutOfMemoryException();
        int hr = (int) err;
        // Uses the same mapping as the overload above, so err 3 becomes 0x80070003, a
        // DirectoryNotFoundException.
        if (hr > 0)
            hr = unchecked((int) ((hr & 0xffff | 0x80070000)));
        Marshal.ThrowExceptionForHR(hr);
    }
}
