using System;

namespace GlueW32
{
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using GlueW32.Win32;
	using Module=GlueW32.Win32.Module;

	public partial class SingleInstanceEventArgs : EventArgs
	{
		protected unsafe tagCOPYDATASTRUCT * _pcds;

		///<summary>Id of the received message.</summary>
		public unsafe int Id {
			get { return (int)_pcds->dwData; }
		}

		/// <summary>The received data.</summary>
		public unsafe byte[] Data {
			get {
				int size = (int)_pcds->cbData;
				byte[] bytes = new byte[size];
				bytes.Initialize();
				Marshal.Copy(new IntPtr(_pcds->lpData),bytes,0,size);
				return bytes;
			}
		}

		/// <summary>Returns the data as a char* string.</summary>
		public unsafe string StringData {
			get { return new string((sbyte*)_pcds->lpData); }
		}
	}

	public delegate void SingleInstanceEventHandler(object sender, SingleInstanceEventArgs e);

	/// <summary>
	/// A class to determine the prior activation of the single application and monitor it.
	/// </summary>
	public partial class SingleInstance : NativeWindow, IDisposable
	{
		///<summary>Name of Mutex of a single instance</summary>
		protected string  _name;
		protected unsafe void*   _hMutex;
		protected unsafe HWND__* _hWnd;

		///<summary>Same as defined by WINUSER.H.</summary>
		public static uint WM_USER = 0x0400;
		///<summary>Same as defined by WINUSER.H.</summary>
		public static uint WM_COPYDATA = 0x004A;
		public static SingleInstance Default;

		public SingleInstanceEventHandler DataReceived;

		///<summary>
		///When a WM_COPYDATA message from other windows is detected, notifies DataReceived.
		///</summary>
		protected override void WndProc(ref Message m) {
			base.WndProc(ref m);

			if (m.Msg == WM_COPYDATA && DataReceived != null) {
				SingleInstanceEventArgs e = new SingleInstanceEventArgs(m.LParam);
				DataReceived(this,e);
			}
		}

		/// <summary>Releases resources of a single instance.</summary>
		public void Dispose() {
			Close();
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Whether the mutex of the single instance has been created.
		/// </summary>
		public unsafe bool IsCreated
		{
			get { return _hMutex != null; }
		}

		public unsafe void Close() {
			if (_hMutex != null) {
				Module.CloseHandle(_hMutex); 
				_hMutex = null;
			}
			_hWnd = null;
		}

		public unsafe int SendMessage(uint uMsg,uint wParam,int lParam) {
			EnsureWindowHandle();
			return Module.SendMessageA(_hWnd,uMsg,wParam,lParam);
		}

		public int SendMessage(uint wParam,int lParam) {
			return SendMessage(WM_USER,wParam,lParam);
		}

		public unsafe int SendMessage(IntPtr wParam,IntPtr lParam) {
			return SendMessage(WM_USER,wParam.ToPointer(),lParam.ToPointer());
		}

		///<summary>Creates the window of this instance.</summary>
		protected void CreateHandle() {
			CreateParams cp = new CreateParams();
			cp.Caption = _name;
			base.CreateHandle(cp);
		}

		protected unsafe void EnsureWindowHandle() {
			if (_hWnd == null)
				throw new NullReferenceException("No previous window handle found");
		}
	}
}
