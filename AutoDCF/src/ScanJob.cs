/*
 * Builds and drives scan jobs that walk a source folder tree, group files sharing a base name, and
 * hand each group to a CopyJob that runs on the thread pool. Static factories pick the variant:
 * copy from a removable drive, dispatch an existing folder, back up, or copy a whole drive's
 * structure. Run(object) sets a scanning flag while the subclass's Run enumerates files through
 * ScanFiles, which calls QueueFile for each group. Add wires each job's SourceReleased and Done
 * events to shared counters. Status and progress come from those counters against the job count,
 * and the last completion notifies the DcfManager.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using ObvaDex;
using GlueW32;

namespace AutoDCF {
  //-----------------------------------------------------------------
  public enum Status {
    None,
    Copying,
    Dispatching,
  }

  public enum CopyDispatchMode {
    CopyAndDispatch,
    CopyAndThenDispatch,
    CopyOnly,
    CopyStructure,
  }

  public enum JobMode {
    CopyAndDispatch,
    Dispatch,
    Backup,
  }

  //-----------------------------------------------------------------
  public abstract class ScanJob {
    /// <summary>
    /// The counts are jobs whose source has been released, jobs fully done, and the total; before
    /// any job exists, Run reports 0, 0, 1.
    /// </summary>
    public delegate void ProgressChangedEvent(ScanJob job, int cSourceReleased, int cDone, int cTotal);
    public delegate void ScanJobEvent(ScanJob job);

    private DcfManager _dcf;
    /// <summary>
    /// When non-null, every directory that ScanFiles finishes reading without error is appended
    /// here; a null value means directories are not tracked at all.
    /// </summary>
    private ArrayList _Directories;
    /// <summary>
    /// Every CopyJob registered through Add; its Count is the total that both counters are compared
    /// against.
    /// </summary>
    private ArrayList _jobs;
    /// <summary>
    /// True only while the subclass Run is enumerating; it keeps Status at Copying and stops
    /// OnSourceReleased from finishing while more jobs may still be added.
    /// </summary>
    private bool _isScanning;
    /// <summary>
    /// Changed with Interlocked because CopyJob events are raised on thread-pool threads.
    /// </summary>
    private int _cSourceReleased;
    private int _cDone;

    protected abstract void QueueFile(string path, string name,
                                      string[] extensions,
                                      string[] destinations);
    protected abstract void Run();

    public Options Options {get {return _dcf.Options;}}

    //-------------------------------------------------------------
    protected ScanJob(DcfManager dcf) {
      _dcf = dcf;
      _jobs = new ArrayList();
      _cSourceReleased = _cDone = 0;
    }

    protected static void ShowError(string msg) {
      System.Windows.Forms.MessageBox.Show(msg, Application2.Title,
                          System.Windows.Forms.MessageBoxButtons.OK,
                          System.Windows.Forms.MessageBoxIcon.Error);
    }

    //-------------------------------------------------------------
    public static ScanJob CreateCopyAndDispatch(DcfManager dcf, Drive drive,
                                                bool fEjectDevice)
    {
      string path = drive.RootPath;
      string dcimPath = Path.Combine(path, "DCIM");
      bool fDcf;
      // A DCIM folder at the root marks a DCF card; otherwise CheckOldFolder looks for older
      // layouts, and a card matching neither yields no job.
      if (Directory.Exists(dcimPath)) {
        path = dcimPath;
        fDcf = true;
      }
      else if ((path = CheckOldFolder(path)) != null)
        fDcf = false;
      else
        return null;

      if (path == null)
        return null;

      try {
        // Bytes in use on the card stand for the amount to copy: a card with 8 GB total and 3 GB
        // free gives 5 GB, which is refused if the destination has 5 GB or less free. Any
        // exception while reading the drive sizes also yields no job.
        ulong usedBytes = drive.TotalNumberOfBytes - drive.FreeBytesAvailable;
        if (usedBytes >= dcf.Options.GetDiskFreeSpace()) {
          ShowError(string.Format("ドライブ {0} のファイル容量が、コピー先の空き容量よりも大きいためコピーできません。",drive.DriveName));
          return null;
        }
      } catch (Exception) {
        return null;
      }

      // CopyStructure copies from the drive root rather than from the DCIM or older folder, and it
      // goes through the backup job.
      if (dcf.Options.CopyDispatchMode == CopyDispatchMode.CopyStructure) {
        return new ScanJobForCopyStructure(dcf, drive.RootPath,
                          dcf.Options.CopyPath);
      } else
        return new ScanJobForCopyAndDispatch(dcf, drive, path, fDcf, fEjectDevice);
    }
    /// <summary>
    /// Returns the folder to scan on an older card layout: either of two fixed folder names under
    /// the root, or the root itself when it holds a FOLDERnn subfolder containing at least one .DCR
    /// file. Returns null otherwise, including when listing the root fails.
    /// </summary>
    static string CheckOldFolder(string path) {
      string s = Path.Combine(path, "IM01E900");
      if (Directory.Exists(s))
        return s;

      s = Path.Combine(path, "IMFIDX10");
      if (Directory.Exists(s))
        return s;

      try {
        DirectoryInfo dir = new DirectoryInfo(path);
        foreach (DirectoryInfo di in dir.GetDirectories("FOLDER*")) {
          string subdir = di.Name;
          // "FOLDERnn".Length is 8, so names such as FOLDER1 or FOLDER123 are skipped before the
          // characters at positions 6 and 7 are checked for digits.
          if (subdir.Length != "FOLDERnn".Length)
            continue;
          if (!char.IsDigit(subdir, 6)) continue;
          if (!char.IsDigit(subdir, 7)) continue;
          if (di.GetFiles("*.DCR").Length == 0) continue;
          return path;
        }
      } catch {
      }

      return null;
    }

    //-------------------------------------------------------------
    public static ScanJob CreateDispatch(DcfManager dcf, string dir) {
      return new ScanJobForDispatch(dcf, dir);
    }

    //-------------------------------------------------------------
    public static ScanJob CreateBackup(DcfManager dcf, string source, string[] dest)
    {
      return new ScanJobForBackup(dcf, source, dest);
    }

    //-------------------------------------------------------------
    public Status Status {
      // Copying lasts while scanning or until every job has released its source, Dispatching lasts
      // until every job is done, and None covers no jobs and all done. With 10 jobs, 10 released
      // and 7 done, the result is Dispatching.
      get {
        if (_isScanning) return Status.Copying;
        int count = _jobs.Count;
        if (count == 0) return Status.None;
        if (_cSourceReleased < count) return Status.Copying;
        if (_cDone < count) return Status.Dispatching;
        return Status.None;
      }
    }

    //-------------------------------------------------------------
    protected void Add(CopyJob job) {
      // The events are attached before the caller queues the job, so none can fire unobserved;
      // status changes go straight to the DcfManager.
      job.StatusChanged +=
        new CopyJob.JobStatusEvent(_dcf.OnStatusChanged);
      job.SourceReleased += new CopyJob.JobEvent(OnSourceReleased);
      job.Done += new CopyJob.JobEvent(OnDone);
      _jobs.Add(job);

    }

    protected void OnProgressChanged(int cSourceReleased, int cDone,
                                     int cTotal)
    {
      _dcf.OnProgressChanged(this, cSourceReleased,cDone,cTotal);
    }

    //-------------------------------------------------------------
    protected virtual void OnSourceReleased(CopyJob job) {
      // The value returned by the increment is used instead of the field, so only the thread that
      // brings the count to the total goes on to OnAllSourcesReleased.
      // The count and the scanning flag are taken together with Run's end of scanning (lock), so
      // exactly one of them sees the last release after the scan.
      int count, total;
      bool fScanning;
      lock (_jobs) {
        count = Interlocked.Increment(ref _cSourceReleased);
        total = _jobs.Count;
        fScanning = _isScanning;
      }
      OnProgressChanged(count,_cDone,total);
      if (count != total) return;
      if (fScanning) return;
      OnAllSourcesReleased();
    }
    protected virtual void OnAllSourcesReleased() {
    }
    //-------------------------------------------------------------
    protected void OnDone(CopyJob job) {
      // As with release, only the single call whose increment equals the total runs OnAllDone.
      int count, total, released;
      bool fScanning;
      lock (_jobs) {
        released = _cSourceReleased;
        count = Interlocked.Increment(ref _cDone);
        total = _jobs.Count;
        fScanning = _isScanning;
      }
      OnProgressChanged(released,count,total);
      if (count != total) return;
      if (fScanning) return;
      OnAllDone();
    }

    protected virtual void OnAllDone() {
      _dcf.OnAllDone(this);
    }

    //-------------------------------------------------------------
    protected void ScanFiles(DirectoryInfo dir, string[] destinations,
                             bool fHandleNonDcfFiles)
    {
      try {
        // Subfolders are recursed only when non-DCF files are handled, and they are scanned before
        // this folder's own files, so deeper folders enter _Directories ahead of their parents.
        // Each destination gets the subfolder name appended: {"D:\Backup"} under subfolder "A"
        // becomes {"D:\Backup\A"}.
        if (fHandleNonDcfFiles) {
          DirectoryInfo[] dirs = dir.GetDirectories();
          foreach (DirectoryInfo di in dirs) {
            string[] subDestinations = destinations;
            if (destinations != null) {
              subDestinations = new string[destinations.Length];
              for (int i = 0; i < destinations.Length; i++)
                subDestinations[i] = Path.Combine(destinations[i], di.Name);
            }
            ScanFiles(di, subDestinations, true);
          }
        }

        FileInfo[] infos = dir.GetFiles();

        // ファイル名(拡張子を除く)が重複しているファイルを
        // まとめて扱う
        Hashtable group = new Hashtable(infos.Length,
                 CaseInsensitiveHashCodeProvider.Default,
                 CaseInsensitiveComparer.Default);
        foreach (FileInfo fi in infos) {
          string s = Path.GetFileNameWithoutExtension(fi.Name);
          ArrayList a = (ArrayList)group[s];
          if (a == null) {
            a = new ArrayList();
            group[s] = a;
          }
          a.Add(fi.Extension.ToUpper());
        }

        foreach (string s in group.Keys) {
          ArrayList a = (ArrayList)group[s];
          // Without non-DCF handling, a group is queued only if it has a .JPG, or a .THM together
          // with at least one other file. {".CRW", ".THM"} is kept, while {".THM"} alone or
          // {".AVI"} alone is skipped.
          if (!fHandleNonDcfFiles) {
            int i = a.IndexOf(".JPG");
            if (i < 0 && (a.Count <= 1 || a.IndexOf(".THM") < 0))
              continue;
          }
          QueueFile(dir.FullName,s, (string[])a.ToArray(typeof(string)),
                    destinations);
        }

        // Reached only when the whole folder was read, so folders that failed are never recorded.
        if (_Directories != null)
          _Directories.Add(dir);
      } catch (DirectoryNotFoundException) {
        ShowError(string.Format("フォルダ {0} が見つかりませんでした", dir.FullName));
      } catch (Exception exp) {
        ShowReadError(dir.FullName, exp);
      }
    }

    static void ShowReadError(string path, Exception exp) {
      ShowError(string.Format("フォルダ {0} を読み取り中にエラーが発生しました\n\nエラーの内容 : {1}", path, exp.Message));
    }

    protected void ScanFiles(string path, string[] destinations,
                             bool fHandleNonDcfFiles)
    {
      DirectoryInfo dir;
      try {
        dir = new DirectoryInfo(path);
      } catch (Exception exp) {
        ShowReadError(path, exp);
        return;
      }
      ScanFiles(dir, destinations, fHandleNonDcfFiles);
    }

    //-------------------------------------------------------------
    public void Run(object state) {
      // Matches WaitCallback and ignores its argument. When nothing was queued, no job event will
      // ever fire, so progress is set to complete and OnAllDone is called directly.
      OnProgressChanged(0,0,1);
      _isScanning = true;
      Run();
      // Jobs that ended while scanning did not finish the scan job: the last ones are looked at
      // here, once the scan is over.
      bool fReleased, fDone;
      lock (_jobs) {
        _isScanning = false;
        fReleased = _jobs.Count > 0 && _cSourceReleased == _jobs.Count;
        fDone = _jobs.Count > 0 && _cDone == _jobs.Count;
      }
      LogForm.Add("{0} 個のファイルが見つかりました",_jobs.Count);
      if (_jobs.Count == 0) {
        OnProgressChanged(1,1,1);
        OnAllDone();
      }
      if (fReleased) OnAllSourcesReleased();
      if (fDone) OnAllDone();
    }

    public virtual string EndSound {
      get {
        return Options.EndSound;
      }
    }
    //=============================================================
    // CopyAndDispatch をするためのジョブ
    //-------------------------------------------------------------
    private class ScanJobForCopyAndDispatch : ScanJob {
      private string Source;
      private Drive Drive;
      private bool IsDcf;
      private bool _fEjectDevice;
      //---------------------------------------------------------
      public ScanJobForCopyAndDispatch(DcfManager dcf, Drive drive,
                                       string path, bool fDcf, bool fEjectDevice
                                       ) : base(dcf)
      {
        Source = path;
        this.Drive = drive;
        this.IsDcf = fDcf;
        this._fEjectDevice = fEjectDevice;
      }
      //---------------------------------------------------------
      protected override void Run() {
        // With RemoveSource on, scanned directories are collected for deletion once every source
        // has been released.
        if (Options.RemoveSource)
          _Directories = new ArrayList();

        bool fHandleNonDcfFiles = Options.CopyNonDcfFiles;

        DirectoryInfo dir = new DirectoryInfo(Source);

        // On a DCF card, only the subfolders of DCIM are scanned and never files lying directly in
        // DCIM.
        if (IsDcf) {
          DirectoryInfo[] dirs = dir.GetDirectories();
          foreach (DirectoryInfo di in dirs) {
            ScanFiles(di,null,fHandleNonDcfFiles);
          }
        } else {
          ScanFiles(dir ,null, fHandleNonDcfFiles);
        }

        // The MSSONY folder at the drive root is scanned with every file kept, but only when
        // non-DCF files are copied.
        if (fHandleNonDcfFiles) {
          string mssony = Path.Combine(Drive.RootPath,"MSSONY");
          if (Directory.Exists(mssony))
            ScanFiles(mssony, null, true);
        }
      }
      //---------------------------------------------------------
      protected override void QueueFile(string path,
                                        string name, string[] extensions,
                                        string[] destinations)
      {
        // The flag passed to CopyJob is true exactly when directories are not being collected.
        bool fKeepSource = this._Directories == null;
        CopyJob job = new CopyJob(this,path,name,extensions,fKeepSource);
        Add(job);
        // The copy starts at once on the thread pool, so its events can arrive while Run is still
        // scanning.
        ThreadPool.QueueUserWorkItem(new WaitCallback(job.Copy));
      }
      protected override void OnSourceReleased(CopyJob job) {
        base.OnSourceReleased(job);
        // Nothing extra happens in CopyAndDispatch mode. In the other modes the job's dispatch is
        // queued after the source is released, with IsDispatchable true only for
        // CopyAndThenDispatch.
        if (Options.CopyDispatchMode != CopyDispatchMode.CopyAndDispatch){
          job.IsDispatchable = Options.CopyDispatchMode ==
                        CopyDispatchMode.CopyAndThenDispatch;
          job.QueueDispatch();
        }
      }
      protected override void OnAllSourcesReleased() {
        // This runs once, after scanning, when the last source is released. The emptied source
        // folders are removed first, and the card is ejected only if both the caller and the
        // options ask for it.
        RemoveDirectories();
        if (_fEjectDevice && Drive != null && Options.AutoEject) {
          VolumeManager.EjectDriveNoWait(Drive.DriveIndex);
        }
      }
      protected override void OnAllDone() {
        // Under the dispatch reader lock, each job may queue a final check. If any do, _cDone is
        // lowered by that number so that OnDone reaches the total again only after those checks
        // report done. For example, with 10 jobs and 2 checks, _cDone drops from 10 to 8 and
        // finishing is postponed.
        Options.DispatchLock.AcquireReaderLock(Timeout.Infinite);
        try {
          int count = 0;
          foreach (CopyJob job in _jobs) {
            if (job.QueueFinalCheck()) ++count;
          }
          if (count > 0) {
            Interlocked.Add(ref _cDone, -count);
            return;
          }
        }
        finally { Options.DispatchLock.ReleaseReaderLock(); }

        // The viewer is started only when at least one file was found.
        if (_jobs.Count > 0)
          Options.StartViewer();

        base.OnAllDone();
      }

      private void RemoveDirectories() {
        if (_Directories == null) return;
        foreach (DirectoryInfo di in _Directories) {
          try {
            // A non-recursive delete fails on any folder still holding files or subfolders, and
            // those failures are ignored. Children were recorded before their parents, so emptied
            // trees are removed from the bottom up.
            di.Delete(false);
          } catch (Exception) {
          }
        }
      }
    } // ScanJobForCopyAndDispatch
    //=============================================================
    // Dispatch をするためのジョブ
    //-------------------------------------------------------------
    private class ScanJobForDispatch : ScanJob {
      private string Source;
      public ScanJobForDispatch(DcfManager dcf, string dir)
        : base(dcf)
      {
        // A null folder means the copy destination itself is dispatched.
        if (dir == null)
          dir = Options.CopyPath;
        this.Source = dir;
        // There is no copy phase, so progress starts with the single source already released.
        OnProgressChanged(1,0,1);
      }

      protected override void Run() {
        string src = Source;
        // The source folder serves as its own destination, the DCF filter applies, and subfolders
        // are not scanned.
        ScanFiles(src,new string[] {src}, false);
      }

      protected override void QueueFile(string path, string name,
                                        string[] extensions,
                                        string[] destinations)
      {
        CopyJob job = new CopyJob(this, path,name,extensions, false);
        Add(job);
        job.IsDispatchable = true;
        // No copy step will raise SourceReleased, so the count is raised here to let Status move
        // on to Dispatching.
        Interlocked.Increment(ref _cSourceReleased);
        ThreadPool.QueueUserWorkItem(new WaitCallback(job.Dispatch));
      }
      protected override void OnAllDone() {
        Options.StartViewer(Source);
        base.OnAllDone();
      }
    }
    //=============================================================
    // Backup をするためのジョブ
    //-------------------------------------------------------------
    private class ScanJobForBackup : ScanJob {
      private string Source;
      private string[] Destinations;
      public ScanJobForBackup(DcfManager dcf, string source,
                              string[] dest)
        : base(dcf)
      {
        Source = source;
        Destinations = dest;
      }
      public ScanJobForBackup(DcfManager dcf, string source,
                              string dest)
        : this(dcf, source, new string[] { dest })
      {}

      protected override void Run() {
        ScanFiles(Source, Destinations, true);
      }
      protected override void QueueFile(string path, string name,
                                        string[] extensions,
                                        string[] destinations)
      {
        CopyJob job = new CopyJob(this, path, name, extensions, true);
        Add(job);
        // The destination list travels as the work item's state argument to Backup.
        ThreadPool.QueueUserWorkItem(new WaitCallback(job.Backup), destinations);
      }

      protected override void OnSourceReleased(CopyJob job) {
        base.OnSourceReleased(job);
        // A backup has no separate dispatch step, so a released source also counts as done.
        OnDone(job);
      }
      public override string EndSound {
        get {
          return Options.BackupEndSound;
        }
      }
    } // ScanJobForBackup
    /// <summary>
    /// Keeps backup behaviour with a single destination, but starts the viewer before the usual
    /// completion.
    /// </summary>
    private class ScanJobForCopyStructure : ScanJobForBackup {
      public ScanJobForCopyStructure(DcfManager dcf, string source, string dest) : base(dcf, source, new string[] {dest}) {
      }

      protected override void OnAllDone() {
        Options.StartViewer();
        base.OnAllDone();
      }
    }
  } // ScanJob
} // namespace AutoDCF
