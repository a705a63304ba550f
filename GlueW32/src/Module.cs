/*
 * Declares native Win32, shell, networking and runtime entry points for the library, plus helpers
 * that bridge them to managed code. ThrowWin32Exception turns a Win32 error code into a thrown
 * managed exception by way of an HRESULT. The Ccw methods count references and implement part of
 * IStream on a native CustomCCW block: offset 4 holds a GCHandle to a managed Stream and offset 8
 * holds the count. When the count reaches zero, CcwRelease closes the stream, frees the handle and
 * frees the block. The StreamRoot methods keep a Stream reachable from native memory through a
 * GCHandle in its first four bytes; StreamRootInit must run before Assign, Get or Deref, and
 * StreamRootFree releases the handle.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using GlueW32;

#pragma warning disable 626
internal unsafe partial class Module
{
    [DllImport("user32", EntryPoint="MonitorFromWindow")]
    public static extern unsafe HMONITOR__* MonitorFromWindow(HWND__* hwnd, uint dwFlags);
    [DllImport("user32", EntryPoint="MonitorFromRect")]
    public static extern unsafe HMONITOR__* MonitorFromRect(tagRECT* lprc, uint dwFlags);
    [DllImport("user32")] public static extern unsafe int GetMonitorInfoA(HMONITOR__* hMonitor, tagMONITORINFO* lpmi);
    [DllImport("shfolder.dll", EntryPoint="SHGetFolderPathA")] 
    public static extern unsafe int SHGetFolderPathA(HWND__* hwnd, int csidl, void* hToken, uint dwFlags, sbyte* pszPath);
    /// <summary>
    /// These two shell functions are bound by export ordinal ("#4" and "#2") rather than by
    /// exported name.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint="#4")] 
    public static extern unsafe int SHChangeNotifyDeregister(void* hNotify);
    [DllImport("shell32.dll", EntryPoint="#2")] 
    public static extern unsafe void* SHChangeNotifyRegister(HWND__* hWnd, uint dwFlags, int wEventMask, uint uMsg, uint cItems, PIDLSTRUCT* lpItems);
    [DllImport("netapi32")]
    public static extern unsafe byte Netbios(_NCB* pncb);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int lstrlenA(sbyte* lpString);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int OleSetClipboard(IDataObject* pDataObj);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe uint GetWindowModuleFileNameA(HWND__* hwnd, sbyte* pszFileName, uint cchFileNameMax);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int GetWindowTextA(HWND__* hWnd, sbyte* lpString, int nMaxCount);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe HWND__* GetOpenClipboardWindow();
    [DllImport("kernel32")]
    public static extern unsafe int lstrcmpA(sbyte* lpString1, sbyte* lpString2);
    /// <summary>
    /// With SetLastError=true the marshaller records the native error code, so a failure here can
    /// be reported through the one-argument ThrowWin32Exception.
    /// </summary>
    [DllImport("kernel32", SetLastError=true)]
    public static extern unsafe uint QueryDosDeviceA(sbyte* lpDeviceName, sbyte* lpTargetPath, uint ucchMax);
    [DllImport("kernel32", SetLastError=true)]
    public static extern uint GetLogicalDrives();
    [DllImport("kernel32", SetLastError=true)]
    public static extern unsafe void* GlobalFree(void* hMem);
    [DllImport("kernel32")]
    public static extern unsafe uint GetDriveTypeA(sbyte* lpRootPathName);
    [DllImport("kernel32", SetLastError=true)]
    public static extern unsafe int GetDiskFreeSpaceExA(sbyte* lpDirectoryName, _ULARGE_INTEGER* lpFreeBytesAvailableToCaller, _ULARGE_INTEGER* lpTotalNumberOfBytes, _ULARGE_INTEGER* lpTotalNumberOfFreeBytes);
    [DllImport("kernel32")]
    public static extern uint SetErrorMode(uint uMode);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* @new(uint size);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)] 
    public static extern unsafe void delete(void* ptr);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* MapViewOfFile(void* hFileMappingObject, uint dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int UnmapViewOfFile(void* lpBaseAddress);
    [DllImport("kernel32", SetLastError=true)]
    public static extern unsafe int CloseHandle(void* hObject);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* CreateFileMappingA(void* hFile, _SECURITY_ATTRIBUTES* lpFileMappingAttributes, uint flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, sbyte* lpName);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* OpenFileMappingA(uint dwDesiredAccess, int bInheritHandle, sbyte* lpName);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe uint GetFileSize(void* hFile, uint* lpFileSizeHigh);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* CreateFileA(sbyte* lpFileName, uint dwDesiredAccess, uint dwShareMode, _SECURITY_ATTRIBUTES* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);
    [DllImport("shell32.dll")]
    public static extern unsafe int SHGetMalloc(IMalloc** ppMalloc);
    [DllImport("user32", SetLastError=true)]
    public static extern unsafe int SendMessageA(HWND__* hWnd, uint Msg, nuint wParam, nint lParam);
    [DllImport("shell32.dll")]
    public static extern unsafe int SHGetPathFromIDListA(_ITEMIDLIST* pidl, sbyte* pszPath);
    [DllImport("shell32.dll")]
    public static extern unsafe int SHGetDesktopFolder(IShellFolder** ppshf);
    [DllImport("shell32.dll")]
    public static extern unsafe _ITEMIDLIST* SHBrowseForFolderA(_browseinfoA* lpbi);
    [DllImport("user32")]
    public static extern unsafe HWND__* GetActiveWindow();
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int InterlockedIncrement(int* addend);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int memcmp(void* buf1, void* buf2, uint count);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int GetFileTime(void* hFile, _FILETIME* lpCreationTime, _FILETIME* lpLastAccessTime, _FILETIME* lpLastWriteTime);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int InterlockedDecrement(int* addend);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int StrRetToBufA(_STRRET* pstr, _ITEMIDLIST* pidl, sbyte* pszBuf, uint cchBuf);
    [DllImport("wininet", SetLastError=true)]
    public static extern unsafe int InternetGetConnectedState(uint* lpdwFlags, uint dwReserved);
    [DllImport("wininet", SetLastError=true)]
    public static extern unsafe int InternetAutodial(uint dwFlags, HWND__* hwndParent);
    [DllImport("wininet", SetLastError=true)]
    public static extern int InternetAutodialHangup(uint dwReserved);
    [DllImport("user32")]
    public static extern unsafe int IntersectRect(tagRECT* lprcDst, tagRECT* lprcSrc1, tagRECT* lprcSrc2);
    [DllImport("user32")]
    public static extern int GetSystemMetrics(int nIndex);
    [DllImport("user32")]
    public static extern unsafe int SetRect(tagRECT* lprc, int xLeft, int yTop, int xRight, int yBottom);
    [DllImport("user32", SetLastError=true)]
    public static extern unsafe int SystemParametersInfoA(uint uiAction, uint uiParam, void* pvParam, uint fWinIni);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int DestroyIcon(HICON__* hIcon);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe uint SHGetFileInfoA(sbyte* pszPath, uint dwFileAttributes, _SHFILEINFOA* psfi, uint cbFileInfo, uint uFlags);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe sbyte* lstrcpyA(sbyte* lpString1, sbyte* lpString2);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void SHFreeNameMappings(void* hNameMappings);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int SHFileOperationA(_SHFILEOPSTRUCTA* lpFileOp);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int SHGetSpecialFolderLocation(HWND__* hwnd, int csidl, _ITEMIDLIST** ppidl);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe uint dn(HWND__* p0, sbyte* p1, uint p2);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void* dp(sbyte* p0);
    [DllImport("user32", EntryPoint="FindWindowA", SetLastError=true)]
    public static extern unsafe HWND__* FindWindowA(sbyte* lpClassName, sbyte* lpWindowName);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern void Sleep(uint dwMilliseconds);
    [DllImport("winmm")]
    public static extern uint waveOutGetNumDevs();
    [DllImport("winmm")]
    public static extern unsafe int PlaySoundA(sbyte* pszSound, HINSTANCE__* hmod, uint fdwSound);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern int __CxxQueryExceptionSize();
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int __CxxDetectRethrow(void* p0);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [DllImport("kernel32", SetLastError=true)]
    public static extern unsafe uint GetWindowsDirectoryA(sbyte* lpBuffer, uint uSize);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int ImageList_GetImageInfo(_IMAGELIST* himl, int i, _IMAGEINFO* pImageInfo);
    [PreserveSig, SuppressUnmanagedCodeSecurity, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)] 
    public static extern unsafe int dr(void* p0, uint p1, void* p2);

/********************************************************************************/
/***************************** GLOBAL HELPER FUNCTIONS **************************/
/********************************************************************************/
	public static void ThrowWin32Exception(string msg) {
		// This value only reflects the last import declared with SetLastError=true, so it is
		// meaningful only right after such a call fails.
		uint code = (uint) Marshal.GetLastWin32Error();
		// An error code of zero has no specific meaning, so it is reported as the generic failure
		// HRESULT E_FAIL (0x80004005), which ThrowExceptionForHR raises as an exception.
		if (code == 0)
		    Marshal.ThrowExceptionForHR(unchecked((int)0x80004005));
		else if (code == 8) 
			throw new OutOfMemoryException();
		else if ((int)code > 0)
		{
			// A positive Win32 code is wrapped as an HRESULT by keeping its low 16 bits and
			// setting the failure and Win32 facility bits. For example, error 2 becomes
			// 0x80070002, which ThrowExceptionForHR raises as a FileNotFoundException.
			code &= 0xffff;
			code |= 0x80070000;
	 		Marshal.ThrowExceptionForHR((int)code);
		}
		else
			Marshal.ThrowExceptionForHR((int)code);
	}
	/// <summary>
	/// Same mapping as the one-argument overload, but takes the error code from the caller instead
	/// of from the last recorded Win32 error.
	/// </summary>
	public static void ThrowWin32Exception(string msg, uint err) {
		// A code with its top bit set is already a failure HRESULT and goes to ThrowExceptionForHR
		// unchanged; code 8 is thrown directly as OutOfMemoryException.
		uint code = err;
		if (code == 0)
		    Marshal.ThrowExceptionForHR(unchecked((int)0x80004005));
		else if (code == 8) 
			throw new OutOfMemoryException();
		else if ((int)code > 0)
		{
			code &= 0xffff;
			code |= 0x80070000;
	 		Marshal.ThrowExceptionForHR((int)code);
		}
		else
			Marshal.ThrowExceptionForHR((int)code);
	}

/******************************** string/byte* ********************************/
	[return: MarshalAs(UnmanagedType.U1)]
	public static unsafe bool MemoryEquals(void* p1, void* p2, long size) {
		// The comparison runs in two passes: whole 4-byte words first, then the 0 to 3 trailing
		// bytes. For size 10, the first pass compares two words (8 bytes) and the second compares
		// 2 bytes.
		uint* pp1 = (uint*)p1, pp2 = (uint*)p2;
		// ppp1 marks the end of the whole-word part of the first buffer; the word loop stops there
		// and advances both pointers in step.
		uint* ppp1 = (uint*)((size/sizeof(uint)) * sizeof(uint) + (byte*)p1);
		while (pp1 < ppp1) // compare uints
			if (*pp1++ != *pp2++) return false;
		byte* pb1 = (byte*)pp1;
		// A size of zero or less makes both end pointers lie at or before their starts, so neither
		// loop runs and the result is true.
		byte* pbp1 = (byte*)((size % sizeof(uint)) + (byte*)pp1);
		if (pb1 < pbp1) { // compare remaining bytes
			// d is the fixed distance from the first buffer to the second, so pb1 + d addresses
			// the matching byte of the second buffer while only pb1 advances.
			long d = (byte*)pp2 - (byte*)pp1; // diff between abs pointers
			while (pb1 < pbp1)
				if (*pb1 != *(d + pb1++)) return false;
		}
		return true;
	}
/************************ CustomCCW BaseClass Methods ************************/

  public static unsafe uint CcwAddRef(CustomCCW* pThis) 
  {
	// The reference count lives at byte offset 8 of the CustomCCW block; the increment is
	// interlocked so concurrent AddRef and Release calls cannot lose updates.
	int* pRef = (int*)((byte*)pThis + 8);
	return (uint)InterlockedIncrement(pRef);
  }

  /// <summary>
  /// Returns the decremented count. The call that brings it to zero destroys the object, and the
  /// pointer must not be used after that.
  /// </summary>
  public static unsafe uint CcwRelease(CustomCCW* pThis)
  {
	int* pRef = (int*)((byte*)pThis + 8);
	int count = InterlockedDecrement(pRef);
	// The order matters: the stream is closed while its GCHandle is still valid, then the handle
	// is freed, and only then is the block itself released with delete, since both earlier steps
	// read from it.
	if (count == 0) { // If there are no remaining references, this object should be freed
		CcwCloseStream(pThis);
		CcwFreeStreamHandle(pThis);
		delete(pThis);
		return 0;
	}
	return (uint)count;	
  }



/********************* CustomCCW IStream bridge methods  ********************/

   public static unsafe int CcwCommit(CustomCCW* pThis, uint grfCommitFlags) { 
  		// Byte offset 4 of the block holds the GCHandle of the wrapped managed Stream, stored as a
  		// 32-bit value.
  		GCHandle streamHandle = (GCHandle)(IntPtr)(*(int*)((byte*)pThis + 4));
  		// A null target means CcwCloseStream already ran, so the commit fails with the HRESULT of
  		// an ObjectDisposedException instead of touching the stream.
  		if (streamHandle.Target == null)
  			return Marshal.GetHRForException(new ObjectDisposedException("originalStream"));
		try	{
	     	  ((Stream)streamHandle.Target).Flush();
  		}
  		catch (Exception e) { 
				// Managed exceptions must not cross the COM boundary, so each failure is returned
				// as the equivalent HRESULT; 0 is S_OK.
				return Marshal.GetHRForException(e);
  		}
  		return 0;
  }

 	/// <summary>
 	/// Revert and Clone both return E_NOTIMPL (0x80004001) without doing anything.
 	/// </summary>
 	public static unsafe int CcwRevert(CustomCCW* pThis)     {   return unchecked((int)0x80004001);    	}
	public static unsafe int CcwClone(CustomCCW* pThis, IStream** ppstm) {  return unchecked((int)0x80004001); }

 	/// <summary>
 	/// Closes the wrapped stream and clears the handle's target but leaves the handle allocated;
 	/// CcwFreeStreamHandle releases it. A second call finds a null target and returns S_OK.
 	/// </summary>
 	public static unsafe int CcwCloseStream(CustomCCW* pThis) {
  		try { 
			GCHandle streamHandle = (GCHandle)(IntPtr)(*(int*)((byte*)pThis + 4));
  			if (streamHandle.Target != null) {
				((Stream)streamHandle.Target).Close();
				// Setting Target on this copy changes the shared handle slot, so later Commit
				// calls see null and report a disposed stream.
				streamHandle.Target = null;
  			}
		}
  		catch (Exception e) { 
    			return Marshal.GetHRForException(e); 
		}
		return 0;
    }

      /// <summary>
      /// ToStream, ToSequentialStream and ToUnknown are identity conversions that return the same
      /// pointer they receive.
      /// </summary>
      [SpecialName] public static unsafe IStream* ToStream(IStream* pThis) {
     	return  pThis; 
      }
      [SpecialName] public static unsafe ISequentialStream* ToSequentialStream(ISequentialStream* pThis)  {
     	return pThis;
      }

	/// <summary>
	/// Frees the stream's GCHandle and zeroes its slot at offset 4. The zeroed slot no longer holds
	/// a usable handle, so this must run only once per object, as CcwRelease does.
	/// </summary>
	public static unsafe void CcwFreeStreamHandle(CustomCCW* pThis)
	{
		byte* pStream = (byte*)pThis + 4;
		GCHandle ch = ((GCHandle)(IntPtr)(*(int*)pStream));
		ch.Free();
		*(int*)pStream = 0;
	}
 
     [SpecialName] public static unsafe IUnknown* ToUnknown(IUnknown* pThis) {
      	return pThis;
      }


	/// <summary>
	/// pData carries a GCHandle whose target must be a FolderDialog; otherwise the as cast yields
	/// null and the call throws. The handle is only read here, never freed.
	/// </summary>
	public static unsafe int BrowseCallbackProc(HWND__* hwnd, uint uMsg, nint lp, nint pData) 
	{ 
		GCHandle h = (GCHandle)(IntPtr)pData; 
		return (h.Target as FolderDialog).OnBrowseCallback(hwnd, uMsg, lp);
	}

  /// <summary>
  /// Allocates a GCHandle with a null target and stores it in the first four bytes of root; root is
  /// returned so the call can be chained.
  /// </summary>
  [SpecialName] public static unsafe StreamRoot* StreamRootInit(StreamRoot* root)
  {
	IntPtr t = (IntPtr)GCHandle.Alloc(null);
    *(int*)root = t.ToInt32();
    return root;
  }

  /// <summary>
  /// Releases the handle created by StreamRootInit and zeroes the slot; after this the other
  /// StreamRoot calls have no handle to read.
  /// </summary>
  public static unsafe void StreamRootFree(StreamRoot* root) 
  {
  	IntPtr pRelease = new IntPtr(*(int*)root);
  	GCHandle gcRelease = (GCHandle)pRelease; // the handle itself is a value type
  	gcRelease.Free();
  	*(int*)root = 0;
  	return;
  }

  /// <summary>
  /// Replacing the target keeps s reachable through the handle until it is reassigned or
  /// StreamRootFree runs; passing null drops the reference.
  /// </summary>
  public static unsafe StreamRoot* StreamRootAssign(StreamRoot* root, Stream s) {
  	IntPtr p = new IntPtr(*(int*)root);
  	GCHandle h = (GCHandle)p; // the handle itself is a value type
  	h.Target = s;
  	return root;
  }

  /// <summary>
  /// Returns the current target, which is null until StreamRootAssign has stored a stream.
  /// StreamRootDeref reads the same handle the same way.
  /// </summary>
  public static unsafe Stream StreamRootGet(StreamRoot* root) {
  	IntPtr p = new IntPtr(*(int*)root);
  	GCHandle h = (GCHandle)p; // the handle itself is a value type
  	return (Stream)h.Target;
  }
  public static unsafe Stream StreamRootDeref(StreamRoot* root) {
  	IntPtr p = new IntPtr(*(int*)root);
  	GCHandle h = (GCHandle)p; // the handle itself is a value type
  	return (Stream)h.Target;
  }


    public static unsafe sbyte* StringToHeap(string s)  {
		void* orig = (void*)Marshal.StringToHGlobalAnsi(s); // header pointer
		// The extra byte holds the terminator: for "abc", lstrlenA returns 3 and 4 bytes are
		// allocated, which lstrcpyA fills including the trailing zero.
		sbyte* csOut = (sbyte*)@new((uint)(lstrlenA((sbyte*)orig) + 1));
		lstrcpyA(csOut, (sbyte*)orig);
		GlobalFree(orig);
		return csOut;
    }

}
#pragma warning restore 626
