using System;

namespace GlueW32
{
	using System.Windows.Forms;
	using GlueW32.Win32;

	public delegate void ShellWatcherEventHandler(object sender, ShellWatcherEventArgs e);


	/// <summary>
	/// Event information of ShellWatcher.
	/// </summary>
	public partial class ShellWatcherEventArgs : EventArgs
	{
		public ShellWatcherEventType      EventType;
		public string[]                   FullNames;
	}

	/// <summary>
	/// Types of shell events of ShellWatcher.
	/// </summary>
	public enum ShellWatcherEventType			// From SHCNE_XXXXX.
	{
		Renamed         = 0x00000001,
		Created         = 0x00000002,
		Deleted         = 0x00000004,
		FolderCreated   = 0x00000008,
		FolderDeleted   = 0x00000010,
		MediaInserted   = 0x00000020,
		MediaRemoved    = 0x00000040,
		DriveRemoved    = 0x00000080,
		DriveAdded      = 0x00000100,
		NetShared       = 0x00000200,
		NetUnshared     = 0x00000400,
		AttributesChanged = 0x00000800,
		ContentsChanged = 0x00001000,
		Changed         = 0x00002000,
		ServerDisconnected = 0x00004000,
		ImageChanged    = 0x00008000,
		DriveAddedWithGui  = 0x00010000,
		FolderRenamed   = 0x00020000,
		FreeSpaceChanged = 0x00040000
	}

	/// <summary>
	/// Monitoring file system change.
	/// </summary>
	public partial class ShellWatcher : NativeWindow, IDisposable
	{
		/// <summary>Occurs when any event occurs.</summary>
		public ShellWatcherEventHandler   AnyEventOccurred;
		/// <summary>Occurs when a disk is inserted into a drive.</summary>
		public ShellWatcherEventHandler   MediaInserted;
		/// <summary>Occurs when a drive was added.</summary>
		public ShellWatcherEventHandler   DriveAdded;
		/// <summary>Occurs when a drive was added with the GUI.</summary>
		public ShellWatcherEventHandler   DriveAddedWithGui;
		/// <summary>Occurs when free space of a drive is changed.</summary>
		public ShellWatcherEventHandler   FreeSpaceChanged;

		protected unsafe void* _hNotify;

		/// <summary>Ends monitoring and releases resources.</summary>
		public void Dispose() {
			Stop();
			GC.SuppressFinalize(this);
		}


		/// <summary>Ends monitoring.</summary>
		public unsafe void Stop() {
			if (_hNotify != null) {
				// Stops notifying.
				Module.SHChangeNotifyDeregister(_hNotify);
				_hNotify = null;

				DestroyHandle();
			}
		}

		/// <summary>Whether monitoring is running.</summary>
		public unsafe bool IsRunning {
			get { return (_hNotify != null); }
		}

		/// <summary>Raises the events for a shell change notification.</summary>
		protected override unsafe void WndProc(ref Message m) {
			// Passes on messages other than the notification message (WM_USER + 1).
			if (m.Msg != 0x0401) {
				base.WndProc(ref m);
				return;
			}

			ShellWatcherEventType Event = (ShellWatcherEventType)unchecked((int)(long)m.LParam);
			ShellWatcherEventArgs e = new ShellWatcherEventArgs(Event,(_ITEMIDLIST**)m.WParam.ToPointer());

			if (AnyEventOccurred != null) {
				try {
					AnyEventOccurred(this,e);
				}
				catch(Exception) {
				}
			}

			switch(Event) {											// Fires event of the user by the detected event type.
			case ShellWatcherEventType.DriveAddedWithGui:			// Added a drive with the GUI.
				if (DriveAddedWithGui != null) {
					try {
						DriveAddedWithGui(this,e);
					}
					catch(Exception){
					}
				}
				break;

			case ShellWatcherEventType.MediaInserted:				// Inserted a disk into a drive.
				if (MediaInserted != null) {
					try {
						MediaInserted(this,e);
					}
					catch(Exception){
					}
				}
				break;

			case ShellWatcherEventType.DriveAdded:					// Add a drive.
				if (DriveAdded != null) {
					try {
						DriveAdded(this,e);
					}
					catch(Exception){
					}
				}
				break;

			case ShellWatcherEventType.FreeSpaceChanged:			// Free space of a drive was changed.
				if (FreeSpaceChanged != null) {
					try {
						FreeSpaceChanged(this,e);
					}
					catch(Exception){
					}
				}
				break;
			}
		}
	}
}
