using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using Solveto;

namespace Solveto.Win32 {
    internal class WinInet {
        public const int MAX_PATH = 260;

        /// <summary>
        /// <Para>InternetConnectedState Flags</Para>
        /// <Para>Version:5.0</Para>
        /// </summary>
        [Flags] public enum ConnectedState : uint {
            Modem = 0x01,		// Local system uses a modem to access the Internet.
            Lan = 0x02,			// Local system uses a local area network to access the Internet.
            Proxy = 0x04,		// Local system uses a proxy server to connect to the Internet.
            ModemBusy = 0x08,	// No longer used.
            RasInstalled = 0x10,// Local system has RAS installed.
            Offline = 0x20,		// Local system is in offline mode.
            Configured = 0x40,	// Local system has a valid Internet connection.
        }

        /// <summary>
        /// <Para>InternetState flag values</Para>
        /// <Para>Version:1.0</Para>
        /// </summary>
        [Flags] public enum InternetState : uint {
            Connected = 0x00000001,				// Connected
            Disconnected = 0x00000002,			// Disconnected
            DisconnectedByUser = 0x00000010,	// Disconnected by user
            Idle = 0x00000100,					// Idle
            Busy = 0x00000200,					// Busy
        }

        [Flags] public enum InternetOption : uint {
            ConnectedState = 50,
        }

        [Flags] public enum CacheEntryType : uint {
            NORMAL_CACHE_ENTRY = 0x00000001,
            STICKY_CACHE_ENTRY = 0x00000004,
            EDITED_CACHE_ENTRY = 0x00000008,
            TRACK_OFFLINE_CACHE_ENTRY = 0x00000010,
            TRACK_ONLINE_CACHE_ENTRY = 0x00000020,
            SPARSE_CACHE_ENTRY = 0x00010000,
            COOKIE_CACHE_ENTRY =  0x00100000,
            URLHISTORY_CACHE_ENTRY = 0x00200000,
        }

        [System.Runtime.InteropServices.StructLayout(LayoutKind.Sequential, Size=0x50)]
        public struct INTERNET_CACHE_ENTRY_INFO {
            public uint dwStructSize;
            public string lpszSourceUrlName;
            public string lpszLocalFileName;
            public CacheEntryType CacheEntryType;
            public uint dwUseCount;
            public uint dwHitRate;
            public uint dwSizeLow;
            public uint dwSizeHigh;
            public ulong LastModifiedTime;
            public ulong ExpireTime;
            public ulong LastAccessTime;
            public ulong LastSyncTime;
            public IntPtr lpHeaderInfo;
            public uint dwHeaderInfoSize;
            public string lpszFileExtension;
            public uint dwExemptDelta;
        }

        /// <summary>
        /// <para>INTERNET_CONNECTED_INFO</para>
        /// <para>Version:5.0</para>
        /// </summary>
        public struct INTERNET_CONNECTED_INFO {
            public InternetState dwConnectedState;	// Connected or disconnected
            public ISO dwFlags;						// Force disconnected
        }

        [Flags] public enum ISO : uint {
            ForceDisconnected = 0x00000001,	// Disconnect
            None = 0x00000000,				// None
        }

        /// <summary>
        /// <para>Connecting with autodial specified flags</para>
        /// </summary>
        [Flags] public enum AutoDial : uint {
            ForceOnline = 0x00000001,		// On-line is requested
            ForceUnattended = 0x00000002,	// Unattended is requested
            FialIfSecurityCheck = 0x00000004,// Failed if security failed
            OverrideNetPresent = 0x00000008,// Connection is forcibly established even if it is already connected
        }

        
        /// <summary>
        /// <para>InternetQueryOption</para>
        /// <para>To retrieve information about an internet connection.</para>
        /// <para>Version :5.0</para>
        /// </summary>
        /// <param name="hInternet">Handle on which to query information. Handle must not be closed.</param>
        /// <param name="dwOption">The Internet option to be queried. For a list of valid values.</param>
        /// <param name="dwState">Pointer to a bufferreceiving a set of bit flags that specify the connection state. For more information, see InternetState.</param>
        /// <param name="lpdwBufferLength">Length of lpBuffer buffer, in bytes. If InternetQueryOption succeeds, lpdwBufferLength contains the number of bytes of data copied to the buffer.</param>
        /// <returns>TRUE if successful, otherwise FALSE. To get extended error information, call GetLastError.</returns>
        [DllImport("wininet.dll", SetLastError=true)] public static extern bool InternetQueryOption(IntPtr hInternet, InternetOption dwOption, out InternetState dwState, ref uint lpdwBufferLength);
        [DllImport("wininet.dll", SetLastError=true)] public static extern bool InternetSetOption(IntPtr hInternet, InternetOption dwOption, ref INTERNET_CONNECTED_INFO pConnectedInfo, uint dwBufferLength);
				
        /// <summary>
        /// <para>Introduction: InternetGetConnectedState function.</para>
        /// <para>To retrieve information about a local system's current local area network (LAN), modem, or Internet connection status.</para>
        /// <para>Version :1.0</para>
        /// </summary>
        /// <param name="dwFlags">IN ConnectedState</param>
        /// <param name="dwReserved">Reserved. Must 0</param>
        /// <returns>TRUE if successful, otherwise FALSE. To get extended error information, call GetLastError.</returns>
        [DllImport("wininet.dll", EntryPoint="InternetGetConnectedState", SetLastError=true)] 
        public static extern bool InternetGetConnectedState(out ConnectedState dwFlags, uint dwReserved);
		
        /// <summary>
        /// <para>Introduction: InternetAutoDial function.</para>
        /// <para>Attempts to make a connection to the Internet using a remote access connection.</para>
        /// </summary>
        /// <param name="dwFlags">AutoDial flags</param>
        /// <param name="hwndParent">The handle to the parent window. This parameter can be NULL.</param>
        /// <returns>TRUE if an automatic dialer is not enabled or a connection already exists; Otherwise, it returns FALSE.</returns>
        [DllImport("wininet.dll", EntryPoint="InternetAutodial", SetLastError=true)]
        public static extern bool InternetAutodial(AutoDial dwFlags, IntPtr hwndParent);
		
        /// <summary>
        /// <para>Introduction: InternetAutodialHangup function.</para>
        /// <para>Terminates a remote access connection if the connection is currently established.</para>
        /// </summary>
        /// <param name="dwReserved">Reserved. Must 0. </param>
        /// <returns>TRUE if a call is currently established; Otherwise, it returns FALSE.</returns>
        [DllImport("wininet.dll", EntryPoint="InternetAutodialHangup", SetLastError=true)]
        public static extern bool InternetAutodialHangup(uint dwReserved);

        [DllImport("wininet.dll", SetLastError=true)]
        public static extern bool CreateUrlCacheEntry(
            string lpszUrlName,		// [in] URL name with which to associate local file name
            uint dwExpectedFileSize,// [in] Size of the file in bytes
            string lpszFileExtension,// [in] Type of file
            System.Text.StringBuilder lpszFileName, // [out] On success, contains a pointer to a buffer containing a generated file name
            uint dwReserved);		// [in, reserved] Reserved.
		
        [DllImport("wininet.dll", SetLastError=true)] public static extern bool CommitUrlCacheEntry(
            string lpszUrlName,		// [in] Null-terminated string containing the name of the source URL corresponding to the cache entry.
            string lpszLocalFileName,// [in] Null-terminated string containing the name of the cached local file. 
            long ExpireTime,    // [in] File expiration time, in Greenwich mean time. If this parameter is zero, the file is immediately expired
            long LastModifiedTime,// [in] Date and time that is the last modification time of the file being cached. 
            CacheEntryType CacheEntryType,// [in] Type of cache entry. The type can be a combination of the NORMAL_CACHE_ENTRY, STICKY_CACHE_ENTRY, EDITED_CACHE_ENTRY, TRACK_OFFLINE_CACHE_ENTRY, and TRACK_ONLINE_CACHE_ENTRY values; however, only one instance of the NORMAL_CACHE_ENTRY value can be combined with a TRACK_ONLINE_CACHE_ENTRY or TRACK_OFFLINE_CACHE_ENTRY value. 
            string lpHeaderInfo,// [in] Pointer to a null-terminated string containing any header information for the resource obtained from the original server. 
            uint dwHeaderSize,// [in] Size of the optional header information, in characters. 
            string lpszFileExtension,// [in] Unused... should be NULL
            string lpszOriginalUrl // [in] Original URL of the cache entry.   
            );

        [DllImport("wininet.dll", SetLastError=true)] public static extern bool DeleteUrlCacheEntry(string lpszUrlName);
        [DllImport("wininet.dll", SetLastError=true)] public static extern IntPtr/*HANDLE*/ FindFirstUrlCacheEntry(string lpszUrlSearchPattern, /*LPINTERNET_CACHE_ENTRY_INFO*/IntPtr lpFirstCacheEntryInfo, ref uint lpdwFirstCacheEntryInfoBufferSize);
        [DllImport("wininet.dll", SetLastError=true)] public static extern bool FindNextUrlCacheEntry(IntPtr /*HANDLE*/ hEnumHandle, IntPtr /*LPINTERNET_CACHE_ENTRY_INFO*/ lpNextCacheEntryInfo, ref uint lpdwNextCacheEntryInfoBufferSize);
        [DllImport("wininet.dll", SetLastError=true)] public static extern bool FindCloseUrlCache(IntPtr/*HANDLE*/ hEnumHandle);

        [DllImport("wininet.dll", SetLastError=true)] public extern static bool InternetGetCookie(string lpszUrlName, string lpszCookieName, System.Text.StringBuilder lpszCookieData, ref int lpdwSize);
        [DllImport("wininet.dll", SetLastError=true)] public extern static bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);
    }
}
