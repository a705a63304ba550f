using System;
using System.Collections;
using System.Drawing;
using System.Runtime;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Resources;

using Microsoft.VisualC;
using Timer=System.Windows.Forms.Timer;

namespace GlueW32
{
	using  System;
	using  System.Runtime;
	using  System.Runtime.InteropServices;
	using  System.Drawing;
	using  System.Drawing.Imaging;
	using  System.Collections;
	using  System.Windows.Forms;

	using Microsoft.VisualC;

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
	public partial class Clipboard
	{
		public static
		unsafe void EmptyClipboard()
		{
			int result = Module.OleSetClipboard(0);
			if(result < 0)
				Marshal.ThrowExceptionForHR(result);
		}

		public static
		void SetDataObject(Object obj)
		{
			SetDataObject(obj, false);
		}
	


		public
		Clipboard()
		{
		}
	};
#endif

	public
	partial class Drive
	{
		protected int	_DriveIndex;

		public
		Drive(string path)
		:
			this(ToDriveIndex(path))
		{
		}

		public
		Drive(int drive)
		{
			if(0 <= drive && drive < 26)
				_DriveIndex = drive;
			else
				throw ( new ArgumentException() );
		}

		public
		static
		unsafe Drive FromDosDevice(string device)
		{
			sbyte* ansi = (sbyte*)Marshal.StringToHGlobalAnsi(device).ToPointer();
			try
			{
				return( FromDosDevice(ansi) );
			}
			finally
			{
				Module.GlobalFree(ansi);
			}
		}

		public override string ToString()
		{
			return DriveName;
		}

		public
		static
		int ToDriveIndex(string path)
		{
			if(path != null &&
				path.Length >= 2 &&
				path[1] == ':')
				return char.ToUpper(path[0]) - 'A';
			return -1;
		}

		public
		static
		Drive[] GetLogicalDrives()
		{
			ArrayList result = new ArrayList();

			uint bits = Module.GetLogicalDrives();

			int i = 0;
			do
			{
				if((bits & 1) != 0)
					result.Add(new Drive(i));
				++i; bits >>= 1;
			}
			while(i < 26);
			return result.ToArray(typeof(Drive)) as Drive[];
		}

		public
		static
		Drive[] FromBitmask(int drivebits)
		{
			ArrayList result = new ArrayList();
			int i = 0;
			do
			{
				if((drivebits & 1) != 0)
					result.Add(new Drive(i));
				++i; drivebits >>= 1;
			}
			while(i < 26);
			return result.ToArray(typeof(Drive)) as Drive[];
		}

		public
		static
		string[] DriveNamesFromBitmask(int drivebits)
		{
			ArrayList result = new ArrayList();
			int i = 0;
			do
			{
				if((drivebits & 1) != 0)
					result.Add(ToDriveName(i));
				++i; drivebits >>= 1;
			}
			while(i < 26);
			return result.ToArray(typeof(string)) as string[];
		}

		public
		int DriveIndex
		{
			get
				{
					return _DriveIndex;
				}
		}

		public
		string DriveName
		{
			get
				{
					return ToDriveName(_DriveIndex);
				}
		}

		public
		string RootPath
		{
			get
				{
					return ToRootPath(_DriveIndex);
				}
		}

		public
		string TypeName
		{
			get
				{
					return TypeNameFromType(Type);
				}
		}

		public
		bool IsCdRom
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return Type == DriveType.CdRom;
				}
		}

		public
		bool IsRemovable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return Type == DriveType.Removable;
				}
		}

		public
		bool IsFixed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return Type == DriveType.Fixed;
				}
		}

		public
		bool IsNetwork
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return Type == DriveType.Remote;
				}
		}

		public
		bool IsReady
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					const uint SEM_FAILCRITICALERRORS = 0x0001;
					uint prev;

					prev = Module.SetErrorMode(SEM_FAILCRITICALERRORS);
					try
					{
						ulong freebytes = FreeBytesAvailable;
						return(true);
					}
					catch(Exception)
					{
						return(false);
					}
					finally
					{
						Module.SetErrorMode(prev);
					}
				}
		}

		protected
		static
		unsafe ulong GetDiskFreeSpaceA(string directoryName, int index)
		{
			sbyte* ansi = (sbyte*)Marshal.StringToHGlobalAnsi(directoryName).ToPointer();
			try
			{
				return( GetDiskFreeSpaceA(ansi, index) );
			}
			finally
			{
				Module.GlobalFree(ansi);
			}
		}

		public
		static
		ulong GetFreeBytesAvailable(string directoryName)
		{
			return( GetDiskFreeSpaceA(directoryName, 0) );
		}

		public
		static
		ulong GetTotalNumberOfBytes(string directoryName)
		{
			return( GetDiskFreeSpaceA(directoryName, 1) );
		}


		public
		ulong FreeBytesAvailable
		{
			get
				{
					return GetDiskFreeSpaceA( 0 );
				}
		}


		public
		ulong TotalNumberOfBytes
		{
			get
				{
					return GetDiskFreeSpaceA( 1 );
				}
		}
	};

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
	public
	partial class FileMapping
	:
		IDisposable
	{
		protected unsafe void* _hFile;
		protected long _size;
		protected bool _fWrite;

		protected unsafe void* _hMap;// = INVALID_HANDLE_VALUE;
		protected unsafe void* _ptr;// = NULL;

		public
		unsafe FileMapping()
		{
			_hMap = (void*)(-1);
			_hFile = (void*)(-1);
			_ptr = null;
			_fWrite = true;
		}

		public virtual
		void Dispose()
		{
			Close();
			System.GC.SuppressFinalize(this);
		}

		public
		unsafe void Close()
		{
			CloseFileMapping();
			if(_hFile != (void*)(-1))
			{
				Module.CloseHandle(_hFile);
				_hFile = null;
			}
		}

		public
		long Size
		{
			get
				{
					return _size;
				}
		}

		public
		unsafe string ReadString(int offset)
		{
			return( new string((char*)((byte*)_ptr + offset)) );
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public
		unsafe bool Compare(FileMapping file)
		{
			long size;
			if(!(( size = _size)
				==
				file._size))
				return(false);
			if(size == 0)
				return(true);

			return( Module.MemoryEquals(_ptr, file._ptr, size) );
		}

		protected
		unsafe void CloseFileMapping()
		{
			if(_ptr != null)
				Unmap();
			if(_hMap != (void*)(-1))
			{
				Module.CloseHandle(_hMap);
				_hMap = null;
			}
		}
	};
#endif

	public
	partial class FolderDialog
	:
		IDisposable
	{
		public String	Title;
		public ShellItem	RootItem;
		public ShellItem	SelectedItem;

		public
		FolderDialog()
		{
			Title = null;
			RootItem = null;
			SelectedItem = null;
		}

		public virtual
		void Dispose()
		{
			Clear();
			System.GC.SuppressFinalize(this);
		}

		public
		void Clear()
		{
			if(RootItem != null)
			{
				RootItem.Dispose();
				RootItem = null;
			}
			ClearSelectedItem();
		}

		public
		void ClearSelectedItem()
		{
			if(SelectedItem != null)
			{
				SelectedItem.Dispose();
				SelectedItem = null;
			}
		}

		public
		String FolderName
		{
			get
				{
					return (SelectedItem != null) ? SelectedItem.Path : null;
				}

			set
				{
					ClearSelectedItem();
					SelectedItem = value != null ? new ShellItem(value) : null;
				}
		}

		const uint BFFM_INITIALIZED = 1;
		const uint BFFM_SETSELECTIONA = 0x466;

		protected internal
		virtual
		unsafe int OnBrowseCallback(HWND__* hwnd, uint uMsg, nint lp)
		{
			switch(uMsg)
			{
			case BFFM_INITIALIZED:
				if(SelectedItem != null)
					Module.SendMessageA(hwnd, BFFM_SETSELECTIONA, 0, (nint)SelectedItem.Pidl);
				break;
			}
			return 0;
		}
	};

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
	public
	partial class ComStream
	:
		Stream
	,	ICustomAdapter
	{
		object standardRCW;

		public virtual
		object GetUnderlyingObject()
		{
			return( standardRCW );
		}

#if true
		public override long Position
		{
			get
				{
					return Seek(0, SeekOrigin.Current);
				}

			set
				{
					Seek(value, SeekOrigin.Begin);
				}
		}

		public override
		bool CanRead
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return true;
				}
		}

		public override
		bool CanSeek
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return true;
				}
		}

		public override
		bool CanWrite
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return true;
				}
		}
#endif
	};

	public
	partial class StreamMarshaler
	:
		ICustomMarshaler
	{
		 static  StreamMarshaler marshaler = null;

		public virtual
		unsafe object MarshalNativeToManaged(IntPtr pNativeData)
		{
			if(pNativeData == IntPtr.Zero)
				return(null);
			return new ComStream( (IStream*)pNativeData.ToPointer() );
		}

		public virtual
		void CleanUpNativeData(IntPtr pNativeData)
		{
			Marshal.Release(pNativeData);
		}

		public virtual
		void CleanUpManagedData(object ManagedObj)
		{
		}

		public virtual
		int GetNativeDataSize()
		{
			return(-1);
		}

		static public // According to the interface rules of ICustomMarshaler
		ICustomMarshaler GetInstance(string cookie) 
		{
			if(marshaler == null)
				marshaler = new StreamMarshaler();
			return(marshaler);
		}
	};
#endif

	public
	partial class ShellItem
	:
		IDisposable
	{
		protected unsafe _ITEMIDLIST* _pidl;
		protected unsafe IShellFolder* _pshf;
		protected ShellItem _parent;
		protected uint _attributes;

		const uint SFGAO_CANCOPY = 0x00000001;
		const uint SFGAO_CANMOVE = 0x00000002;
		const uint SFGAO_CANLINK = 0x00000004;
		const uint SFGAO_STORAGE = 0x00000008;
		const uint SFGAO_CANRENAME = 0x00000010;
		const uint SFGAO_CANDELETE = 0x00000020;
		const uint SFGAO_HASPROPSHEET = 0x00000040;
		const uint SFGAO_CAPABILITYMASK = 0x00000177;
		const uint SFGAO_STREAM = 0x00400000;
		const uint SFGAO_BROWSABLE = 0x08000000;
		const uint SFGAO_FOLDER = 0x20000000;
		const uint SFGAO_FILESYSTEM = 0x40000000;
		const uint SFGAO_HASSUBFOLDER = 0x80000000;

		const uint SHCONTF_FOLDERS = 0x0020;
		const uint SHCONTF_NONFOLDERS = 0x0040;

		public
		unsafe ShellItem(string displayName)
		{
			_pidl = null;
			Attach(displayName);
		}

		public
		unsafe ShellItem(_ITEMIDLIST* pidl)
		{
			_pidl = pidl;
		}

		public
		unsafe ShellItem()
		{
			_pidl = null;
		}

		public virtual
		void Dispose()
		{
			Release();
			System.GC.SuppressFinalize(this);
		}

		public
		unsafe void Attach(_ITEMIDLIST* pidl)
		{
			Release();
			_pidl = pidl;
		}

		public
		unsafe void Release()
		{
			ReleaseCachedObjects();
			if(_pidl != null)
			{
				Free(_pidl);
				_pidl = null;
			}
		}

		public
		unsafe _ITEMIDLIST* Pidl
		{
			get
				{
					return _pidl;
				}
		}

		public
		bool IsFullyQualified
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return (_parent == null);
				}
		}

		public
		String FullDisplayName
		{
			get
				{
					return( GetDisplayName(0) );
				}
		}

		public
		String DisplayName
		{
			get
				{
					return( GetDisplayName(1) );
				}
		}

		public
		String EditName
		{
			get
				{
					return( GetDisplayName(0x1001) );
				}
		}

		public
		String FullParsingName
		{
			get
				{
					return( GetDisplayName(0x8000) );
				}
		}

		public
		String ParsingName
		{
			get
				{
					return( GetDisplayName(0x8001) );
				}
		}

		public
		bool CanCopy
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return ((_attributes & SFGAO_CAPABILITYMASK) & SFGAO_CANCOPY) != 0;
				}
		}

		public
		bool CanMove
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return ((_attributes & SFGAO_CAPABILITYMASK) & SFGAO_CANMOVE) != 0;
				}
		}

		public
		bool CanLink
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return ((_attributes & SFGAO_CAPABILITYMASK) & SFGAO_CANLINK) != 0;
				}
		}

		public
		bool CanRename
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return ((_attributes & SFGAO_CAPABILITYMASK) & SFGAO_CANRENAME) != 0;
				}
		}

		public
		bool CanDelete
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return ((_attributes & SFGAO_CAPABILITYMASK) & SFGAO_CANDELETE) != 0;
				}
		}

		public
		bool IsFolder
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_FOLDER) != 0 );
				}
		}

		public
		bool IsBrowsable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_BROWSABLE) != 0 );
				}
		}

		public
		bool IsFileSystem
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_FILESYSTEM) != 0 );
				}
		}

		public
		bool HasSubFolder
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_HASSUBFOLDER) != 0 );
				}
		}

		public
		bool IsStream
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_STREAM) != 0 );
				}
		}

		public
		bool IsStorage
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_STORAGE) != 0 );
				}
		}

		public
		bool HasPropSheet
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( (_attributes & SFGAO_HASPROPSHEET) != 0 );
				}
		}

		public
		ShellItem[] GetFolders(IWin32Window owner)
		{
			return( GetChildren(owner, SHCONTF_FOLDERS) );
		}

		public
		ShellItem[] GetFiles(IWin32Window owner)
		{
			return( GetChildren(owner, SHCONTF_NONFOLDERS) );
		}

		public
		unsafe ShellItem[] GetChildren(IWin32Window owner, uint grfFlags)
		{
			return
				GetChildren(
						owner != null ?
							/*hWnd*/(HWND__*)owner.Handle.ToPointer() : null
					,	grfFlags
					);
		}

		public
		ShellItem[] GetChildren(IWin32Window owner)
		{
			return( GetChildren(owner, SHCONTF_FOLDERS | SHCONTF_NONFOLDERS) );
		}

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
		public
		unsafe Stream OpenStream()
		{
			return new ComStream( OpenIStream() );
		}

		public
		unsafe UCOMIStream OpenUCOMIStream()
		{
			IStream* pstrm = OpenIStream();
			IntPtr	ptr = new IntPtr(pstrm);
			try
			{
				return Marshal.GetObjectForIUnknown(ptr) as UCOMIStream;
			}
			finally
			{
				Marshal.Release(ptr);
			}
		}
#endif

		protected
		unsafe IShellFolder* ParentIShellFolder
		{
			get
				{
					CheckHasParent();
					return _parent.IShellFolder;
				}
		}
	};
}

namespace GlueW32.Internet
{
	using  System;
	using  System.Runtime.InteropServices;
	using  System.Windows.Forms;

	using Microsoft.VisualC;

	public
	partial class Autodial
	{
		int		UseCount = 0;
		bool	Dialed = false;

		const uint INTERNET_AUTODIAL_FORCE_ONLINE = 1;

		static
		Autodial _Default = new Autodial();

		Autodial()
		{
		}

		public
		unsafe void Connect(IWin32Window owner)
		{
			HWND__* hwnd = owner != null ?
							/*hWnd*/(HWND__*)owner.Handle.ToPointer() : null;
			if(Module.InternetAutodial(INTERNET_AUTODIAL_FORCE_ONLINE, hwnd) == 0)
				throw new InternetException("インターネットに接続できませんでした。");
			if(!IsConnected && !IsConfigured)
				throw new InternetException("インターネットに接続する既定の設定が見つかりませんでした。");
		}

		public
		void Hangup()
		{
			Module.InternetAutodialHangup(0);
		}

		public
		bool HangupOnLastUnuse = true;

		public
		void UseCountOnly()
		{
			++UseCount;
		}

		public
		void Use(IWin32Window owner)
		{
			if(!IsConnected)
			{
				Connect(owner);
				Dialed = true;
			}
			++UseCount;
		}

		public
		void Unuse(IWin32Window owner)
		{
			if(UseCount > 0)
			{
				--UseCount;
				if(HangupOnLastUnuse && Dialed && UseCount == 0)
				{
					Hangup();
					Dialed = false;
				}
			}
		}

		public
		void UnuseAll(IWin32Window owner)
		{
			if(UseCount > 0)
			{
				UseCount = 1;
				Unuse(owner);
			}
		}

		public
		static
		Autodial Default
		{
			get
				{
					return _Default;
				}
		}
	};

	public
	class Connection
	:
		IDisposable
	{
		bool	fDisposed = false;

		public
		Connection(IWin32Window owner)
		{
			Autodial.Default.Use(owner);
		}

		public virtual
		void Dispose()
		{
			if(!fDisposed)
			{
				fDisposed = true;
				System.GC.SuppressFinalize(this);
				Autodial.Default.Unuse(null);
			}
		}
	};
}

namespace GlueW32
{
	using  System;
	using  System.Runtime.InteropServices;
	using  System.Drawing;
	using  System.Collections;

	public
	class RectUtil
	{
		public
		static
		unsafe void CopyRect(tagRECT* prc, ref Rectangle rc)
		{
			prc->left = rc.Left;
			prc->top = rc.Top;
			prc->right = rc.Right;
			prc->bottom = rc.Bottom;
		}

		public
		static
		unsafe void CopyToRect(tagRECT* prc, ref Rectangle rc)
		{
			prc->left = rc.Left;
			prc->top = rc.Top;
			prc->right = rc.Right;
			prc->bottom = rc.Bottom;
		}

		public
		static
		unsafe Rectangle ConvertRect(tagRECT* prc)
		{
			return Rectangle.FromLTRB(prc->left, prc->top, prc->right, prc->bottom);
		}

		public
		static
		unsafe Rectangle ToRectangle(tagRECT* prc)
		{
			return Rectangle.FromLTRB(prc->left, prc->top, prc->right, prc->bottom);
		}
	}

	public
	partial class Monitor
	{
		unsafe HMONITOR__* _hMonitor;
		tagMONITORINFOEXA	_info;

		static
		Monitor _last = null;

		static
		unsafe Monitor FromHMonitor(HMONITOR__* hMonitor)
		{
			if(hMonitor == null)
				return(null);
			if(_last == null || _last._hMonitor != hMonitor)
				_last = new Monitor(hMonitor);
			return(_last);
		}

		static
		unsafe Monitor Primary
		{
			get
				{
					if(_last == null || _last._hMonitor != null)
						_last = new Monitor();
					return( _last );
				}
		}

		public
		static
		void Refresh()
		{
			_last = null;
		}

		public
		enum FindDefault
		{
			Primary = 1
		,	Null = 0
		,	Nearest = 2
		};

		public
		static
		unsafe Monitor Find(HWND__* hWnd, FindDefault findDefault)
		{
			try
			{
				return( FromHMonitor(Module.MonitorFromWindow(hWnd, (uint)findDefault)) );
			}
			catch(EntryPointNotFoundException)
			{
				return( Primary );
			}
		}

		public
		static
		unsafe Monitor Find(tagRECT* prc, FindDefault findDefault)
		{
			try
			{
				return( FromHMonitor(Module.MonitorFromRect(prc, (uint)findDefault)) );
			}
			catch(EntryPointNotFoundException)
			{
				return( Primary );
			}
		}
	};

	abstract public
	partial class Shell32
	:
		IDisposable
	{
		public abstract void Dispose();

		public
		enum CSIDL
		{
			MyPictures = 0x27
		,	Windows = 0x024
		};

		public
		static
		string GetFolderPath(CSIDL csidl)
		{
			return GetFolderPath(null, csidl, false);
		}

		public
		static
		string GetFolderPath(Form owner, CSIDL csidl)
		{
			return GetFolderPath(owner, csidl, false);
		}
	};

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
	public
	partial class ShellFileInfo
	:
		IDisposable
	{
		protected unsafe sbyte* _szPath;
		protected uint _dwFileAttributes;
		protected uint _uFlags;
		protected ImageList _hicons;

		[Flags]
		public
		enum IconType
		{
			Large = 0
		,	Small = 1
		,	Open = 2
		,	Shell = 4
		};

		public
		unsafe Icon CreateIcon(IconType type)
		{
			IntPtr hIcon = new IntPtr(GetHicon(type));
			return Icon.FromHandle(hIcon);
		}

		public
		unsafe Bitmap CreateBitmap(IconType type)
		{
			IntPtr hIcon = new IntPtr(GetHicon(type));
			return Bitmap.FromHicon(hIcon);
		}

		private
		unsafe uint SHGetFileInfoA(_SHFILEINFOA *psfi, IconType type, uint uFlags)
		{
			return
				Module.SHGetFileInfoA(
						_szPath
					,	_dwFileAttributes
					,	psfi
					,	(uint)sizeof(_SHFILEINFOA)
					,	_uFlags | (uint)type | uFlags
					);
		}

		public
		static
		void AddToImageList(TreeNode node, FileSystemInfo file)
		{
			ShellFileInfo info = new ShellFileInfo(file);
			node.ImageIndex = info.GetSystemImageListIndex(IconType.Small);
			node.SelectedImageIndex = info.GetSystemImageListIndex(IconType.Small | IconType.Open);
			info.Dispose();
		}

		public
		static
		int AddToImageList(ListView list, FileSystemInfo file)
		{
			ShellFileInfo info = new ShellFileInfo(file);
			int index = info.GetSystemImageListIndex(IconType.Small);
			info.Dispose();
			return index;
		}
	};
#endif
}

#if GLUEW32_UNUSED // not built: nothing calls it (see README)
namespace GlueW32
{
	using  System;
	using  System.Collections;
	using  System.Runtime.InteropServices;

	using  Microsoft.VisualC;

	public
	partial class ShellFileOperation
	:
		IDisposable
	{
		protected _SHFILEOPSTRUCTA _op;
		protected string[] _from;
		protected string[] _to;
		protected IDictionary _nameMapping;

		public virtual
		void Dispose()
		{
			Clear();
			System.GC.SuppressFinalize(this);
		}

		// FileFlags
		const int FOF_MULTIDESTFILES = 0x0001;
		const int FOF_CONFIRMMOUSE = 0x0002;
		const int FOF_SILENT = 0x0004;
		const int FOF_RENAMEONCOLLISION = 0x0008;
		const int FOF_NOCONFIRMATION = 0x0010;
		const int FOF_WANTMAPPINGHANDLE = 0x0020;
		const int FOF_ALLOWUNDO = 0x0040;
		const int FOF_FILESONLY = 0x0080;
		const int FOF_SIMPLEPROGRESS = 0x0100;
		const int FOF_NOCONFIRMMKDIR = 0x0200;
		const int FOF_NOERRORUI = 0x0400;
		const int FOF_NOCOPYSECURITYATTRIBS = 0x0800;
		const int FOF_NORECURSION = 0x1000;
		const int FOF_NO_CONNECTED_ELEMENTS = 0x2000;
		const int FOF_WANTNUKEWARNING = 0x4000;
		const int FOF_NORECURSEREPARSE = 0x8000;
		const int FOF_NO_UI = FOF_SILENT | FOF_NOCONFIRMATION | FOF_NOERRORUI | FOF_NOCONFIRMMKDIR;

		const uint FO_MOVE = 0x0001;
		const uint FO_COPY = 0x0002;
		const uint FO_DELETE = 0x0003;
		const uint FO_RENAME = 0x0004;

		public
		void Rename(string file, string to)
		{
			Run(FO_RENAME, file, to);
		}

		public
		void Delete(string[] files)
		{
			Run(FO_DELETE, files);
		}

		public
		void Delete(string file)
		{
			Run(FO_DELETE, file);
		}


		public
		void Copy(string[] files, string to)
		{
			Move(files, to, true);
		}


		public
		void Copy(string file, string to)
		{
			Move(file, to, true);
		}

		public
		void Move(string file, string to, [MarshalAs(UnmanagedType.U1)] bool fCopy)
		{
			Run(fCopy ? FO_COPY : FO_MOVE, file, to);
		}

		public
		void Move(string[] files, string to, [MarshalAs(UnmanagedType.U1)] bool fCopy)
		{
			Run(fCopy ? FO_COPY : FO_MOVE, files, to);
		}

		public
		void Move(string[] files, string to)
		{
			Move(files, to, false);
		}

		public
		void Move(string file, string to)
		{
			Move(file, to, false);
		}

		public
		string[] Files
		{
			get
				{
					return _from;
				}
		}

		public
		string[] ToFiles
		{
			get
				{
					return _to;
				}
		}

		public
		IDictionary NameMappingTable
		{
			get
				{
					if(_nameMapping == null)
					{
						_nameMapping = GetNameMappingTable();
 
						if(_nameMapping == null)
							_nameMapping = new SortedList(1);
					}
					return _nameMapping;
				}
		}

		public
		string GetRenamedFileName(string path)
		{
			if(NameMappingCount == 0)
				return path;

			Object to = NameMappingTable[path];
			return (string)( to != null ? to : path );
		}

		// FileFlags

		public
		bool IsMultipleDestination
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( GetFlag(FOF_MULTIDESTFILES) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_MULTIDESTFILES, value);
				}
		}

		public
		bool ShowConfirm
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_NOCONFIRMATION) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_NOCONFIRMATION, !value);
				}
		}

		public
		bool ShowConfirmCreateDirectory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_NOCONFIRMMKDIR) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_NOCONFIRMMKDIR, !value);
				}
		}

		public
		bool ShowError
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_NOERRORUI) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_NOERRORUI, !value);
				}
		}

		public
		bool Recursion
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_NORECURSION) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_NORECURSION, !value);
				}
		}

		public
		bool RenameOnCollision
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( GetFlag(FOF_RENAMEONCOLLISION) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_WANTMAPPINGHANDLE | FOF_RENAMEONCOLLISION, value);
				}
		}

		public
		bool ShowProgress
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_SILENT) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_SILENT, !value);
				}
		}

		public
		bool ShowFileNameInProgress
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
				{
					return( !GetFlag(FOF_SIMPLEPROGRESS) );
				}

			[param: MarshalAs(UnmanagedType.U1)]
			set
				{
					SetFlag(FOF_SIMPLEPROGRESS, !value);
				}
		}

		protected
		void Run(uint wFunc, string file)
		{
			File = file;
			_to = null;
			Run(wFunc);
		}

		protected
		void Run(uint wFunc, string[] files)
		{
			_from = files;
			_to = null;
			Run(wFunc);
		}

		protected
		void Run(uint wFunc, string file, string to)
		{
			File = file;
			ToFile = to;
			Run(wFunc);
		}

		protected
		void Run(uint wFunc, string[] files, string to)
		{
			_from = files;
			ToFile = to;
			Run(wFunc);
		}

		protected
		unsafe sbyte* ConvertToMultiSz(string[] str)
		{
			if(str != null && str.Length != 0)
			{
				int len = str.Length;
				int total = 0;
				sbyte** strings = (sbyte**)Module.@new((uint)(len * sizeof(sbyte*)));
				int i = 0;
				do
				{
					sbyte* s = Module.StringToHeap(str[i]);
					strings[i] = s;
					total += Module.lstrlenA(s) + 1;
					++i;
				}
				while(i < len);
				sbyte *buffer = (sbyte*)Module.@new((uint)total + 1);
				sbyte *p = buffer;
				i = 0;
				do
				{
					Module.lstrcpyA(p, strings[i]);
					Module.delete(strings[i]);
					p = p + Module.lstrlenA(p) + 1;
					++i;
				}
				while(i < len);
				Module.delete(strings);
				// Endmark
				*p = 0;
				return buffer;
			}
			else
				return( null );
		}
	};
};
#endif
