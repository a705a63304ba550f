/*
 * Reference-counts use of a dial-up connection through static state shared by all instances.
 * Constructing an instance while offline autodials, and the last Dispose hangs up only if this
 * class did the dialing. The class also exposes the WinInet global offline mode as a property and
 * as a toggle command. Ping fetches a URL to test reachability, retrying whenever
 * WebLoader.HandleError asks to.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Solveto.Win32;
using ConnectedState = Solveto.Win32.WinInet.ConnectedState;
using InternetState = Solveto.Win32.WinInet.InternetState;
using ISO = Solveto.Win32.WinInet.ISO;

namespace Solveto.Net
{
	/// <summary>
	/// Each instance holds one use; fDisposed ensures Dispose releases it only once.
	/// </summary>
	public class WebConnection: IDisposable
	{
		private const string DefaultPingUrl = "http://www.google.com/c.gif";

		private bool fDisposed = false;
		private static Solveto.Windows.Forms.Command cmdOffline;

		public WebConnection(IWin32Window owner)
		{
			Use(owner);
		}

		public void Dispose()
		{
			if (fDisposed)
				return;
			fDisposed = true;

			Unuse(null);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Set only when this class dialed, so a connection that already existed is never hung up.
		/// </summary>
		private static bool Dialed = false;
		private static int UseCount = 0;
		private static bool HangupOnLastUnuse = true;

		private static void Use(IWin32Window owner)
		{
			if (!IsConnected)
			{
				AutoDial(owner);
				Dialed = true;
			}

			++UseCount;
		}

		/// <summary>
		/// Never lets the count go below zero; hangs up when the count reaches zero after this
		/// class dialed.
		/// </summary>
		private static void Unuse(IWin32Window owner)
		{
			if (UseCount <= 0)
				return;
			--UseCount;

			if (HangupOnLastUnuse && Dialed && UseCount == 0)
			{
				AutoDialHangup();
				Dialed = false;
			}
		}

		private static void UnuseAll(IWin32Window owner)
		{
			if (UseCount <= 0)
				return;
			// Setting the count to 1 lets the following Unuse drop it to zero and trigger the
			// hangup.
			UseCount = 1;
			Unuse(owner);
		}

		private static bool IsConnected
		{
			get
			{
				WinInet.ConnectedState flags;
				// Uses the call's return value, whereas IsConfigured tests only the Configured
				// flag.
				return WinInet.InternetGetConnectedState(out flags, 0);
			}
		}

		private static bool IsConfigured
		{
			get {return InternetGetConnectedState(ConnectedState.Configured);}
		}

		private static bool InternetGetConnectedState(ConnectedState state)
		{
			ConnectedState flags;
			WinInet.InternetGetConnectedState(out flags, 0);
			return (flags & state) != 0;
		}

		private static void AutoDial(IWin32Window parent)
		{
			Trace.WriteLine("Solveto.Web.WebConnection.AutoDial: Connecting...");
			if (!WinInet.InternetAutodial(WinInet.AutoDial.ForceOnline, parent == null ? IntPtr.Zero : parent.Handle))
				throw new Win32Exception();
			// After dialing, having neither a connection nor a configured one throws a
			// WebException with the resource message.
			if (!IsConnected && !IsConfigured)
				throw new WebException(Resources.GetString("InternetNoDefaultDial"), WebExceptionStatus.ConnectFailure);
		}

		private static void AutoDialHangup()
		{
			if (!WinInet.InternetAutodialHangup(0))
				throw new Win32Exception();
		}

		public static bool IsGlobalOffline
		{
			get
			{
				WinInet.InternetState flags;
				uint size = (uint)Marshal.SizeOf(typeof(uint));
				// A failed query reads as online.
				if (!WinInet.InternetQueryOption(IntPtr.Zero, WinInet.InternetOption.ConnectedState, out flags, ref size))
					return false;
				return (flags & WinInet.InternetState.DisconnectedByUser) != 0;
			}
			set
			{
				WinInet.INTERNET_CONNECTED_INFO info = new WinInet.INTERNET_CONNECTED_INFO();

				if (value)
				{
					info.dwConnectedState = WinInet.InternetState.DisconnectedByUser;
					info.dwFlags = WinInet.ISO.ForceDisconnected;
				}
				else
				{
					info.dwConnectedState = WinInet.InternetState.Connected;
					info.dwFlags = WinInet.ISO.None;
				}

				if (!WinInet.InternetSetOption(IntPtr.Zero, WinInet.InternetOption.ConnectedState, ref info, (uint)Marshal.SizeOf(typeof(WinInet.INTERNET_CONNECTED_INFO))))
					throw new Win32Exception();
			}
		}

		public static Solveto.Windows.Forms.Command OfflineCommand
		{
			get
			{
				// Created once and shared; its update handler keeps Checked equal to the current
				// offline state.
				if (cmdOffline != null)
					return cmdOffline;

				cmdOffline = new Solveto.Windows.Forms.Command(
					"WebConnection.Offline",
					"オフライン作業(&W)",
					-1,
					new EventHandler(OnToggleOffline),
					new EventHandler(OnUpdateOffline),
					Shortcut.None
				);

				return cmdOffline;
			}
		}

		private static void OnToggleOffline(object sender, EventArgs e)
		{
			IsGlobalOffline = !IsGlobalOffline;
		}

		private static void OnUpdateOffline(object sender, EventArgs e)
		{
			cmdOffline.Checked = IsGlobalOffline;
		}
		
		public static void Ping(IWin32Window owner)
		{
			Ping(owner, DefaultPingUrl, true);
		}

		/// <summary>
		/// HandleError returning true restarts the attempt. A 304 counts as success, and a 404
		/// counts only when fIgnore404 is set, as in the default overload; anything else is
		/// rethrown.
		/// </summary>
		public static void Ping(IWin32Window owner, string url, bool fIgnore404)
		{
			for(;;)
			{
				try
				{
					using (WebLoader loader = new WebLoader(url))
					{
						WebResponse webResponse = loader.GetResponse();
						webResponse.Close();
					}
				}
				catch (Exception e)
				{
					if (WebLoader.HandleError(owner, e))
						continue;

					HttpStatusCode status = WebLoader.GetHttpStatusCode(e);

					if (status == HttpStatusCode.NotModified)
						break;

					if (status == HttpStatusCode.NotFound && fIgnore404)
						break;

					throw;
				}

				break;
			}
		}
	}
}
