// The Windows native types that the code uses from the Windows headers, as they lie in memory
// on 64-bit Windows (pointer-sized members as IntPtr/nint/pointers). Handles and COM interfaces that the
// code only passes on are opaque.
using System.Runtime.InteropServices;

public struct HWND__ { public int unused; }
public struct HICON__ { public int unused; }
public struct HINSTANCE__ { public int unused; }
public struct HMONITOR__ { public int unused; }
public struct _IMAGELIST { }
public struct _IMAGEINFO { }
public struct _ITEMIDLIST { }
public struct IMalloc { }
public struct IShellFolder { }
public struct IStream { }
public struct ISequentialStream { }
public struct IUnknown { }
public struct IDataObject { }
public struct CustomCCW { }
public struct StreamRoot { }
public struct _STRRET { }
public struct _SHFILEINFOA { }
public struct _SHFILEOPSTRUCTA { }
public struct _SECURITY_ATTRIBUTES { }
public struct _FILETIME { public uint dwLowDateTime; public uint dwHighDateTime; }

public struct _ULARGE_INTEGER { public ulong QuadPart; }

public struct tagRECT { public int left; public int top; public int right; public int bottom; }

public struct tagMONITORINFO
{
	public uint cbSize;
	public tagRECT rcMonitor;
	public tagRECT rcWork;
	public uint dwFlags;
}

public unsafe struct tagMONITORINFOEXA
{
	public uint cbSize;
	public tagRECT rcMonitor;
	public tagRECT rcWork;
	public uint dwFlags;
	public fixed sbyte szDevice[32];
}

public unsafe struct tagCOPYDATASTRUCT
{
	public nuint dwData;
	public uint cbData;
	public void* lpData;
}

// SHChangeNotifyEntry
public unsafe struct PIDLSTRUCT
{
	public _ITEMIDLIST* pidl;
	public int fRecursive;
}

public unsafe struct _browseinfoA
{
	public HWND__* hwndOwner;
	public _ITEMIDLIST* pidlRoot;
	public sbyte* pszDisplayName;
	public sbyte* lpszTitle;
	public uint ulFlags;
	public void* lpfn;
	public nint lParam;
	public int iImage;
}

public unsafe struct _NCB
{
	public byte ncb_command;
	public byte ncb_retcode;
	public byte ncb_lsn;
	public byte ncb_num;
	public byte* ncb_buffer;
	public ushort ncb_length;
	public fixed byte ncb_callname[16];
	public fixed byte ncb_name[16];
	public byte ncb_rto;
	public byte ncb_sto;
	public void* ncb_post;
	public byte ncb_lana_num;
	public byte ncb_cmd_cplt;
	public fixed byte ncb_reserve[18];
	public void* ncb_event;
}

namespace GlueW32.Win32
{
	// The name the classes import for the module's Win32 functions.
	internal class Module : global::Module {}
}
