using System;
using System.IO;
using System.Runtime.InteropServices;

namespace GlueW32
{
	public
	partial class Drive
	{
		public
		DriveType Type
		{
			get
				{
					return (DriveType)GetDriveTypeA(RootPath);
				}
		}

		public
		static
		string ToDriveName(int drive)
		{
			return (char)('A' + drive) + ":";
		}

		public
		static
		string ToRootPath(int drive)
		{
			return ToDriveName(drive) + Path.DirectorySeparatorChar;
		}

		public
		static
		string TypeNameFromType(DriveType type)
		{
			switch(type)
			{
			case DriveType.Removable:	return "リムーバブル ディスク";
			case DriveType.Fixed:		return "ローカル ディスク";
			case DriveType.Remote:		return "ネットワーク ドライブ";
			case DriveType.CdRom:		return "CD ドライブ";
			case DriveType.RamDisk:		return "RAM ディスク";
			case DriveType.NoRootDir:	return "ルート ディレクトリなし";
			default:					return "不明";
			}
		}

		protected
		static
		unsafe uint GetDriveTypeA(string rootPath)
		{
			sbyte* ansi = (sbyte*)Marshal.StringToHGlobalAnsi(rootPath).ToPointer();
			try
			{
				return( Module.GetDriveTypeA(ansi) );
			}
			finally
			{
				Module.GlobalFree(ansi);
			}
		}

		protected
		static
		unsafe ulong GetDiskFreeSpaceA(sbyte* directoryName, int index)
		{
			_ULARGE_INTEGER* bytes = stackalloc _ULARGE_INTEGER[3];
			if(Module.GetDiskFreeSpaceExA(directoryName, &bytes[0], &bytes[1], &bytes[2]) == 0)
				Module.ThrowWin32Exception("GetDiskFreeSpaceEx");
			return( bytes[index].QuadPart );
		}

		protected
		ulong GetDiskFreeSpaceA(int index)
		{
			return( GetDiskFreeSpaceA(RootPath, index) );
		}

		public
		static
		unsafe Drive FromDosDevice(sbyte* device)
		{
			sbyte* target = stackalloc sbyte[1024];
			sbyte* name = stackalloc sbyte[3];
			uint bits = Module.GetLogicalDrives();
			for(int i = 0; i < 26; ++i, bits >>= 1)
			{
				if((bits & 1) == 0)
					continue;
				name[0] = (sbyte)('A' + i); name[1] = (sbyte)':'; name[2] = 0;
				if(Module.QueryDosDeviceA(name, target, 1024) != 0 &&
					Module.lstrcmpA(target, device) == 0)
					return( new Drive(i) );
			}
			return( null );
		}
	};
}
