/*
 * Turns drive arrivals, media insertions and power resume into ScanJob runs on the .NET thread
 * pool. Shell events reach OnDeviceArrival, which filters by Options and drive type and raises
 * DeviceArrival. ScanDrive then builds a job, lets ScanStarting subscribers veto it, and Run
 * records the job in ScanJobs before queuing it. Running jobs call back into OnStatusChanged,
 * OnProgressChanged and OnAllDone, which relay to this class's events; OnAllDone also drops the
 * finished job from the list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.Win32;
using ObvaDex;
using GlueW32;        // for Drive & ShellWatcher

namespace AutoDCF {
 public class DcfManager : VolumeManager, IDisposable {

  public Options Options = new Options();

  /// <summary>
  /// Jobs queued and not yet reported done; adds and removes lock the list itself because jobs run
  /// on thread-pool threads.
  /// </summary>
  private ArrayList ScanJobs = new ArrayList();

  public event EventHandler DeviceArrival;
  public event CancelEventHandler ScanStarting;

  public event CopyJob.JobStatusEvent StatusChanged;
  public event ScanJob.ProgressChangedEvent ProgressChanged;
  public event ScanJob.ScanJobEvent AllDone;

  private ShellWatcher Watcher = new ShellWatcher();

  public DcfManager()
  {
	// Options are loaded before any handler is attached, so the first event already sees saved
	// settings.
	this.Options.Load();

	// SystemEvents is static and keeps this instance reachable until Dispose removes the handler;
	// removal with a new delegate works because delegates compare by target and method.
	SystemEvents.PowerModeChanged += 
				new PowerModeChangedEventHandler(OnPowerModeChanged);

	this.Watcher.DriveAdded     += new ShellWatcherEventHandler(OnShellDriveEvents);
	this.Watcher.MediaInserted  += new ShellWatcherEventHandler(OnShellMediaEvents);

	// Started only after both handlers are attached, so no early drive event goes unhandled.
	this.Watcher.Start();
  }

  public void Dispose()
  {
	SystemEvents.PowerModeChanged -=
				new PowerModeChangedEventHandler(OnPowerModeChanged);

	this.Watcher.Dispose();
  }

  public int ScanJobCount {
	get { return this.ScanJobs.Count; }
  }

  public void OnStatusChanged(CopyJob job, string statusText)
  {
	this.StatusChanged(job, statusText);
  }

  public void OnProgressChanged(ScanJob job, 
						int cSourceReleased, int cDone, int cTotal)
  {
	this.ProgressChanged(job, cSourceReleased, cDone, cTotal);
  }

  public void OnAllDone(ScanJob job)
  {
	// AllDone fires before the removal, so its handlers still count this job in ScanJobCount.
	this.AllDone(job);

	lock (this.ScanJobs) {
		this.ScanJobs.Remove(job);
	}
  }

  /// <summary>
  /// All ScanStarting handlers share one CancelEventArgs, and Cancel is read only after every
  /// handler has run; with no subscribers the scan always proceeds.
  /// </summary>
  private bool CanStart()
  {
	if (this.ScanStarting != null) {
		CancelEventArgs e = new CancelEventArgs();
		this.ScanStarting(this, e);

		if (e.Cancel) return false;
	}

	return true;
  }

  /// <summary>
  /// The job is listed before it is queued; otherwise a fast job could call OnAllDone and Remove
  /// before the Add, leaving a finished job counted.
  /// </summary>
  private void Run(ScanJob job)
  {
	lock (this.ScanJobs) {
		this.ScanJobs.Add(job);
	}

	System.Threading.ThreadPool.QueueUserWorkItem(
						new System.Threading.WaitCallback(job.Run));
  }

  private void ScanDrive(Drive drive, bool fEjectDevice)
  {
	LogForm.Add("ドライブ {0} ({1}) の読み取りを開始します",
							drive.DriveName, drive.TypeName);

	// The job is built before the veto check, so ScanStarting is not raised when there is nothing
	// to copy (null job).
	ScanJob job = ScanJob.CreateCopyAndDispatch(this, drive, fEjectDevice);

	if (job == null) return;

	if (!this.CanStart()) return;

	this.Run(job);
  }

  private void OnDeviceArrival(Drive drive, bool fEjectDevice)
  {
	// With AutoStart alone, DeviceArrival is still raised below but no scan starts.
	if (!this.Options.AutoStart && !this.Options.HandleEvent) return;

	if (!drive.IsReady) {
		LogForm.Add("ドライブ {0} ({1}) の準備ができていないため、スキップします",
							drive.DriveName, drive.TypeName);
		return;
	}

	switch (drive.Type) {
		case DriveType.Removable:
		case DriveType.Fixed:
			this.DeviceArrival(this, new EventArgs());

			if (!this.Options.HandleEvent) return;

			this.ScanDrive(drive, fEjectDevice);

			break;

		case DriveType.CdRom:
			if (!this.Options.CopyCD) {
				LogForm.Add("ドライブ {0} は CD/DVD ドライブであるため、スキップします",
										drive.DriveName);
				return;
			}

			// A CD/DVD drive, once CopyCD allows it, follows the removable-drive path.
			goto case DriveType.Removable;

		case DriveType.Remote:
			break;

		default:
			break;
	}
  }

  private void OnShellMediaEvents(object sender, ShellWatcherEventArgs e)
  {
	Drive drive = new Drive(e.FullNames[0]);

	LogForm.Add("ドライブ {1} ({2}) にメディアが挿入されました [{0}]",
			e.EventType, drive.DriveName, drive.TypeName);

	// Media insertion passes false for fEjectDevice, unlike a newly added drive; only the first
	// path in the event is used.
	this.OnDeviceArrival(drive, false);
  }

  private void OnShellDriveEvents(object sender, ShellWatcherEventArgs e)
  {
	Drive drive = new Drive(e.FullNames[0]);

	LogForm.Add("ドライブ {1} ({2}) が追加されました [{0}]",
			e.EventType, drive.DriveName, drive.TypeName);

	this.OnDeviceArrival(drive, true);
  }

  private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
  {
	if (e.Mode == PowerModes.Resume && this.Options.CopyOnStart) {
		this.ScanAllRemovableMedia();
	}
  }

  /// <summary>
  /// Removable drives are always scanned; CD/DVD drives only with CopyCD; fixed drives only with
  /// CopyFixedDrive and only if they hold neither CopyPath, the system directory nor the personal
  /// folder. Example: CopyPath "D:\Photos" starts with root "D:\", so drive D: is skipped.
  /// </summary>
  public void ScanAllRemovableMedia()
  {
	Drive[] drives = Drive.GetLogicalDrives();

	for (int i = 0; i < drives.Length; i++) {
		Drive drive = drives[i];

		if (!drive.IsReady) {
			// デバイス表示と実際の状態が異なるような場合
			LogForm.Add("ドライブ {0} ({1}) の準備ができていないため、スキップします",
							drive.DriveName, drive.TypeName);
			continue;
		}

		switch (drive.Type) {
			case DriveType.Removable:
				this.ScanDrive(drive, true);
				break;

			case DriveType.CdRom:
				if (!this.Options.CopyCD) {
					continue;
				}

				this.ScanDrive(drive, true);
				break;

			case DriveType.Fixed:
				if (!this.Options.CopyFixedDrive) {
					continue;
				}

				string path = drive.RootPath;

				if (!this.Options.CopyPath.StartsWith(path)) {
					string systemRoot = System.IO.Directory.GetDirectoryRoot(
						System.Environment.SystemDirectory);

					if (path != systemRoot) {
						string personalRoot = System.IO.Directory.GetDirectoryRoot(
							System.Environment.GetFolderPath(
							System.Environment.SpecialFolder.Personal));

						if (path != personalRoot) {
							this.ScanDrive(drive, true);
						}
					}
				}
				break;

			default:
				// ignore network and ramdisk.
				break;
		}
	}
  }

  /// <summary>
  /// One veto check covers the whole batch; null dirs queue a single dispatch job with a null
  /// directory, while an empty array queues nothing.
  /// </summary>
  public void DispatchFiles(string[] dirs)
  {
	if (!this.CanStart()) return;

	if (dirs == null) {
		this.Run(ScanJob.CreateDispatch(this, null));
		return;
	}

	for (int i = 0; i < dirs.Length; i++) {
		this.Run(ScanJob.CreateDispatch(this, dirs[i]));
	}
  }

  public void BackupFiles(string source, string[] dest)
  {
	if (!this.CanStart()) return;

	this.Run(ScanJob.CreateBackup(this, source, dest));
  }
 }
}
