/*
 * Downloads a URL through a WebLoader and stores the response in the WinInet URL cache. For HTML
 * it then parses the page and, using the same loader, caches the stylesheets, images, scripts and
 * frames it links to, recursing into frames. A Hashtable shared across the whole crawl records
 * every URL that was tried: the value 1 marks an attempt or success and an Exception marks a
 * failure, so each URL is fetched at most once per table. Static helpers read and write WinInet
 * cookies, and UrlCacheEntries fills such a table from the existing cache entries, so
 * already-cached URLs are skipped.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Solveto.Win32;
using Solveto.Xml;
using CacheEntryType = Solveto.Win32.WinInet.CacheEntryType;

namespace Solveto.Net
{
	/// <summary>
	/// Owns one WebLoader, which is reused for every URL of a crawl by calling Open before Cache,
	/// and disposes it in Dispose.
	/// </summary>
	public class UrlCache: IDisposable
	{
		private WebLoader _loader;
		/// <summary>
		/// Path of the cache file created for the current response; Open clears it.
		/// </summary>
		private string _localPath;

		public UrlCache(WebLoader loader)
		{
			_loader = loader;
		}

		public UrlCache(Uri uri)
			: this(new WebLoader(uri))
		{
		}

		public UrlCache(string url)
			: this(new WebLoader(url))
		{
		}

		public void Dispose()
		{
			if (_loader != null)
			{
				_loader.Dispose();
				_loader = null;
			}
		}

		private WebLoader WebLoader
		{
			get {return _loader;}
		}

		private Uri OriginalUri
		{
			get {return WebLoader.Request.RequestUri;}
		}

		/// <summary>
		/// Retargets the shared loader and drops the previous URL's local path so it cannot be
		/// committed under the new URL.
		/// </summary>
		private void Open(Uri uri)
		{
			WebLoader.Open(uri);
			_localPath = null;
		}

		/// <summary>
		/// The response URI can differ from the request URI after redirects; the cache entry is
		/// keyed by it, and the request URI is passed as the last commit argument.
		/// </summary>
		private Uri Uri
		{
			get {return WebLoader.GetResponse().ResponseUri;}
		}

		private string ContentTypeBase
		{
			get {return WebLoader.ContentTypeBase;}
		}

		private string LocalPath
		{
			get {return _localPath;}
		}

		/// <summary>
		/// With a buffer, the response is read into memory first so the caller can parse it
		/// afterwards, and the buffer is then copied to the file; without one, the response streams
		/// straight to the file.
		/// </summary>
		private void Cache(MemoryStream buffer)
		{
			WebLoader loader = WebLoader;
			// leave the response open
			System.Net.WebResponse response = loader.GetResponse();

			if (buffer != null)
				loader.WriteResponseTo(buffer);

			string extension = loader.Extension;
			// the API expects extensions without the dot.
			if (extension != null && extension[0] == '.')
				extension = extension.Substring(1);

			System.Text.StringBuilder path = new System.Text.StringBuilder(WinInet.MAX_PATH);
			if (!WinInet.CreateUrlCacheEntry(Uri.AbsoluteUri, 0, extension, path, 0))
				throw new Win32Exception();
			_localPath = path.ToString();

			// write the file
			FileStream fileStream = new FileStream(LocalPath, FileMode.Create);
			try
			{
				if (buffer != null)
					buffer.WriteTo(fileStream);
				else
					loader.WriteResponseTo(fileStream);
			}
			finally
			{
				fileStream.Close();
			}

			System.Net.HttpWebResponse httpResponse = response as System.Net.HttpWebResponse;

			// get a lock on this type
			lock(typeof(UrlCache))
			{
				// The lock serialises commits across every UrlCache in the process; expiration is
				// 0, and a last-modified time is given only for HTTP responses.
				if (!WinInet.CommitUrlCacheEntry
				(
					Uri.AbsoluteUri,
					LocalPath,
					0,									// expiration time
					httpResponse == null ? 0 : httpResponse.LastModified.ToUniversalTime().ToFileTime(),	// last modified time
					WinInet.CacheEntryType.NORMAL_CACHE_ENTRY,
					response.Headers.ToString(),		// headers
					0,									// do not govern size limit.
					null,								// file extension
					loader.Request.RequestUri.AbsoluteUri
				)) throw new Win32Exception();
			}
		}

		public void Cache(Hashtable hash)
		{
			Cache(hash, FileType.Default);
		}

		/// <summary>
		/// Default is 0x0f, the union of Image, StyleSheet, Frame and Script; None stops any linked
		/// files from being followed.
		/// </summary>
		[Flags]
		public enum FileType
		{
			Image		= 0x01,
			StyleSheet	= 0x02,
			Frame		= 0x04,
			Script		= 0x08,
			None		= 0x00,
			Default		= 0x0f
		}

		/// <summary>
		/// Both the original and the final (redirected) URL are marked, so a redirect target
		/// reached again through another link is not fetched twice. A failure is stored under the
		/// original URL and is not rethrown.
		/// </summary>
		public void Cache(Hashtable hash, FileType type)
		{
			if (hash != null && IsCached(hash, OriginalUri))
				return;

			// アクセス不能なURLも除外しなくてはいけないので、
			// 事前に登録を行っておく。
			lock(hash.SyncRoot)
			{
				if (hash != null && IsCached(hash, OriginalUri))
					return;
				hash[OriginalUri.AbsoluteUri] = 1;
			}

			// Only HTML with some link type requested is buffered; linked resources are cached
			// with None, so they are never parsed. 64 KB is only the initial capacity.
			MemoryStream buffer =
				IsHtml && type != FileType.None
				? new MemoryStream(64*1024)
				: null;

			try
			{
				Cache(buffer);
			}
			catch (Exception exc)
			{
				lock(hash.SyncRoot)
					hash[OriginalUri.AbsoluteUri] = exc;
				return;
			}

			lock(hash.SyncRoot)
				hash[Uri.AbsoluteUri] = 1;

			// handle Html
			if (buffer != null)
				CacheLinkedFilesForHtml(hash, type, buffer.ToArray());
		}

		public static bool IsCached(Hashtable hash, Uri uri)
		{
			return hash.Contains(uri.AbsoluteUri);
		}

		private void CacheLinkedFilesForHtml(Hashtable hash, FileType type, byte[] buffer)
		{
			XmlDocument doc = GetHtmlAsXml(buffer);

			XmlElement docElement = doc.DocumentElement;
			// Captured before the loop below, because each Open retargets the loader and would
			// change Uri; relative links therefore resolve against the page's final location.
			Uri baseUri =  Uri;

			// LINK要素：スタイルシート
			if ((type & FileType.StyleSheet) != 0)
				Cache(hash, baseUri, docElement.SelectNodes("//link[translate(@rel, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='stylesheet']/@href"), FileType.None);
			// IMG要素
			if ((type & FileType.Image) != 0)
				Cache(hash, baseUri, docElement.SelectNodes("//img/@src"), FileType.None);
			// SCRIPT要素
			if ((type & FileType.Script) != 0)
				Cache(hash, baseUri, docElement.SelectNodes("//script/@src"), FileType.None);
			// フレーム
			if ((type & FileType.Frame) != 0)
				// フレーム内にもリンクが貼ってあったりする。
				Cache(hash, baseUri, docElement.SelectNodes("//*[local-name()='frame' or local-name()='iframe']/@src"), type);
		}

		/// <summary>
		/// Any failure for one node, including an unparsable URI, is ignored and the next node is
		/// tried.
		/// </summary>
		private void Cache(Hashtable hash, Uri baseUri, XmlNodeList nodes, FileType type)
		{
			foreach(XmlNode node in nodes)
			{
				string value = node.Value;

				try
				{
					// 相対URLの場合は、相対URLを絶対URL化する。
					Uri uri = new Uri(baseUri, value, true);
					Open(uri);
					Cache(hash, type);
				}
				catch (Exception)
				{
					continue;
				}
			}
		}

		private bool IsHtml
		{
			get {return ContentTypeBase == "text/html";}
		}

		private XmlDocument GetHtmlAsXml(byte[] buffer)
		{
			string html = GetHtml(buffer);
			return HtmlReader.CreateXmlDocumentFromString(html);
		}

		private string GetHtml(byte[] buffer)
		{
			// Detects the charset from the bytes, falling back to the system default encoding.
			Encoding encoding = HtmlReader.GetHtmlEncoding(buffer, Encoding.Default);
			return encoding.GetString(buffer);
		}

		public static void SetCookie(string url, string name, string value)
		{
			if (!WinInet.InternetSetCookie(url, name, value))
				throw new Win32Exception();
		}

		private static Regex RegexCookieSplit = new Regex(@"\s*;\s*", RegexOptions.Compiled);

		public static string GetCookie(string url, string name)
		{
			// Requires an exact name followed by '='. For name "id", the cookie "id=5" gives l=2
			// and cookie[2]=='=', so "5" is returned; "idx=3" fails because cookie[2] is 'x'.
			// Returns null if none matches.
			int l = name.Length;
			foreach(string cookie in GetCookies(url))
				if (cookie.StartsWith(name) && cookie.Length > l && cookie[l] == '=')
					return cookie.Substring(l + 1);
			return null;
		}

		public static string[] GetCookies(string url)
		{
			string cookie = GetCookie(url);
			if (cookie == null)
				return new string[0];
			return RegexCookieSplit.Split(cookie);
		}

		/// <summary>
		/// Returns the whole cookie string for the URL. If the 1024-character buffer is too small,
		/// it retries once with the size reported by the first call. ERROR_NO_MORE_ITEMS yields
		/// null, and other errors throw.
		/// </summary>
		public static string GetCookie(string url)
		{
			StringBuilder sb = new StringBuilder(1024);
			int size = sb.Capacity;

			if (!WinInet.InternetGetCookie(url, null, sb, ref size))
			{
				int error = Marshal.GetLastWin32Error();
				switch((Win32Error.Code)error)
				{
				case Win32Error.Code.ERROR_INSUFFICIENT_BUFFER:
					sb.Capacity = size;
					if (!WinInet.InternetGetCookie(url, null, sb, ref size))
						throw new Win32Exception();
					break;
				case Win32Error.Code.ERROR_NO_MORE_ITEMS:
					// no cookie
					return null;
				default:
					throw new Win32Exception(error);
				}
			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// Maps each source URL to its INTERNET_CACHE_ENTRY_INFO; the keys match UrlCache.IsCached, so
	/// the table works directly as a crawl's visited set.
	/// </summary>
	public class UrlCacheEntries: Hashtable
	{
		public UrlCacheEntries()
		{
		}

		public static UrlCacheEntries GetCurrentEntries()
		{
			UrlCacheEntries entries = new UrlCacheEntries();

			// An include mask of 0 accepts every type; cookie and history entries are excluded.
			entries.AddEntries(
				0,
				CacheEntryType.COOKIE_CACHE_ENTRY
				| CacheEntryType.URLHISTORY_CACHE_ENTRY
			);

			return entries;
		}

		private void AddEntries(CacheEntryType includeMask, CacheEntryType excludeMask)
		{
			int charSize = Marshal.SystemDefaultCharSize;
			uint cbEntryInfo = 0;
			// The first call with no buffer only reports the required size, which is doubled for
			// headroom.
			WinInet.FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cbEntryInfo);
			cbEntryInfo *= 2;

			IntPtr lpCacheEntryInfo = Marshal.AllocHGlobal((int)cbEntryInfo * charSize);

			uint dwSize = cbEntryInfo;
			IntPtr hFind = WinInet.FindFirstUrlCacheEntry(null, lpCacheEntryInfo, ref dwSize);

			try
			{
				if (hFind == IntPtr.Zero)
					throw new Win32Exception();

				do
				{
					WinInet.INTERNET_CACHE_ENTRY_INFO info =
						(WinInet.INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(lpCacheEntryInfo, typeof(WinInet.INTERNET_CACHE_ENTRY_INFO));

					// check the entry type against the masks.
					CacheEntryType type = info.CacheEntryType;
					if ((type & excludeMask) == 0
						&& (includeMask == 0 || (type & includeMask) != 0))
						this[info.lpszSourceUrlName] = info;

					// A probe with a zero-size buffer reports the size of the next entry; if it
					// exceeds the current buffer, the buffer is replaced with one twice that size
					// before the real call.
					dwSize = 0;
					WinInet.FindNextUrlCacheEntry(hFind, IntPtr.Zero, ref dwSize);

					// 大きさが足りない場合
					if (dwSize > cbEntryInfo)
					{
						Marshal.FreeHGlobal(lpCacheEntryInfo);
						cbEntryInfo = dwSize * 2;
						lpCacheEntryInfo = Marshal.AllocHGlobal((int)cbEntryInfo * charSize);
					}

					dwSize = cbEntryInfo;
				}
				while(WinInet.FindNextUrlCacheEntry(hFind, lpCacheEntryInfo, ref dwSize));
			}
			finally
			{
				// Runs even when the first find failed, freeing the buffer and closing the handle.
				Marshal.FreeHGlobal(lpCacheEntryInfo);
				WinInet.FindCloseUrlCache(hFind);
			}
		}

		public void Cache(string url)
		{
			using (UrlCache cache = new UrlCache(url))
				cache.Cache(this);
		}
	}
}
