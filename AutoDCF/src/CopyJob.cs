/*
 * One group of files sharing a base name (IMG_0001.JPG, IMG_0001.THM ...) that a ScanJob found.
 * Copy copies it flat into Options.CopyPath, Dispatch moves it into the sub-folders and the name
 * that Options.PropertyTags gives, Backup copies it into each backup folder. Each runs on the
 * thread pool under the DispatchLock reader lock (the options dialog takes the writer lock) and
 * raises its events as ScanJob counts them: SourceReleased once the source is no longer needed,
 * then Done; errors go into LastException and never leave the work item.
 * A name already taken is handled as the options say (CheckContents: the same contents are dropped,
 * otherwise a number is added). A name taken by a file that another job is still writing cannot be
 * compared then: the file is numbered and QueueFinalCheck compares the two once all jobs are done.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using PropItem;

namespace AutoDCF
{
	public class CopyJob
	{
		public delegate void JobStatusEvent(CopyJob job, string statusText);
		public delegate void JobEvent(CopyJob job);

		public event JobStatusEvent StatusChanged;
		public event JobEvent SourceReleased;
		public event JobEvent Done;

		private ScanJob _owner;
		private string _sourceDir;
		private string _name;
		private string[] _extensions;
		private bool _keepSource;
		private bool _isDispatchable;
		private object _status;
		private Exception _lastException;

		/// <summary>
		/// The group's files where they are now; null until a step finds them in SourceDir. A file
		/// dropped because the same contents were already there becomes null.
		/// </summary>
		private string[] _files;

		/// <summary>
		/// For QueueFinalCheck: {index into _files, the other job} for each file numbered because its
		/// name was taken by a file that the other job was still writing.
		/// </summary>
		private ArrayList _deferred;

		/// <summary>
		/// The files being copied now, with the job copying each. Names are chosen under its lock, so
		/// two jobs never choose the same one.
		/// </summary>
		private static Hashtable Writing = new Hashtable();

		public CopyJob(ScanJob owner, string sourceDir, string fileNameWithoutExtension,
			string[] extensions, bool keepSource)
		{
			_owner = owner;
			_sourceDir = sourceDir;
			_name = fileNameWithoutExtension;
			_extensions = extensions;
			_keepSource = keepSource;
		}

		public Options Options
		{
			get { return _owner.Options; }
		}

		/// <summary>
		/// The row that MainForm keeps for this job.
		/// </summary>
		public object Status
		{
			get { return _status; }
			set { _status = value; }
		}

		public Exception LastException
		{
			get { return _lastException; }
		}

		public string FileNameWithoutExtension
		{
			get { return _name; }
		}

		public string SourceDir
		{
			get { return _sourceDir; }
		}

		public bool IsDispatchable
		{
			get { return _isDispatchable; }
			set { _isDispatchable = value; }
		}

		//------------------------------------------------------------------
		/// <summary>
		/// Work item: copies the group into CopyPath. In CopyAndDispatch mode it dispatches at once;
		/// in the other modes the owner calls QueueDispatch when SourceReleased is raised.
		/// </summary>
		public void Copy(object state)
		{
			Options options = Options;
			options.DispatchLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				bool fCopied = CopyFiles("コピー中", new string[] { options.CopyPath }, !_keepSource);
				OnSourceReleased();
				if (options.CopyDispatchMode == CopyDispatchMode.CopyAndDispatch)
				{
					if (fCopied)
						DispatchFiles();
					OnDone();
				}
			}
			finally
			{
				options.DispatchLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Work item: moves the group into its sub-folder, after a copy or in the folder being
		/// dispatched. Raises Done only: the source was released before.
		/// </summary>
		public void Dispatch(object state)
		{
			Options options = Options;
			options.DispatchLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				DispatchFiles();
				OnDone();
			}
			finally
			{
				options.DispatchLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Work item: copies the group into each of the folders given as state (string[]); the
		/// source stays. Raises SourceReleased only: the backup job counts it as done.
		/// </summary>
		public void Backup(object state)
		{
			Options options = Options;
			options.DispatchLock.AcquireReaderLock(Timeout.Infinite);
			try
			{
				if (CopyFiles("バックアップ中", (string[])state, false))
					OnStatusChanged("完了");
				OnSourceReleased();
			}
			finally
			{
				options.DispatchLock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Called once the source is released: queues Dispatch if the job is dispatchable and its
		/// copy succeeded; otherwise the job is done as it is.
		/// </summary>
		public void QueueDispatch()
		{
			if (_isDispatchable && _lastException == null)
			{
				ThreadPool.QueueUserWorkItem(new WaitCallback(Dispatch));
				return;
			}

			if (_lastException == null)
				OnStatusChanged("完了");
			OnDone();
		}

		/// <summary>
		/// Called by the owner under the DispatchLock reader lock once every job is done. If files of
		/// this job wait for a comparison, queues it and returns true: it raises Done once more. The
		/// work item takes the writer lock, so it runs after the owner has released its reader lock
		/// and while no other job moves files. Returns false otherwise, and on every later call.
		/// </summary>
		public bool QueueFinalCheck()
		{
			ArrayList deferred = _deferred;
			_deferred = null;
			if (deferred == null)
				return false;

			ThreadPool.QueueUserWorkItem(new WaitCallback(FinalCheck), deferred);
			return true;
		}

		private void FinalCheck(object state)
		{
			Options options = Options;
			options.DispatchLock.AcquireWriterLock(Timeout.Infinite);
			try
			{
				OnStatusChanged("確認中");
				foreach (object[] d in (ArrayList)state)
				{
					string file = _files[(int)d[0]];
					string other = ((CopyJob)d[1]).FindFile(Path.GetExtension(file));
					if (other != null && other != file && File.Exists(file)
						&& File.Exists(other) && SameContents(file, other))
					{
						File.Delete(file);
					}
				}
				OnStatusChanged("完了");
			}
			catch (Exception e)
			{
				Fail(e);
			}
			finally
			{
				options.DispatchLock.ReleaseWriterLock();
			}
			OnDone();
		}

		//------------------------------------------------------------------
		// 各フォルダにコピーし、fRemoveSource なら元のファイルを削除する
		private bool CopyFiles(string statusText, string[] dirs, bool fRemoveSource)
		{
			try
			{
				OnStatusChanged(statusText);
				if (dirs == null)
					throw new ArgumentNullException("dirs", "コピー先のフォルダが設定されていません");
				if (_files == null)
					_files = FindFiles(_sourceDir);

				string[] copies = null;
				foreach (string dir in dirs)
					copies = Place(dir, _name, false);

				if (fRemoveSource)
				{
					foreach (string file in _files)
					{
						if (Array.IndexOf(copies, file) < 0)
							File.Delete(file);
					}
				}
				_files = copies;
				return true;
			}
			catch (Exception e)
			{
				Fail(e);
				return false;
			}
		}

		// サブフォルダに振り分ける
		private void DispatchFiles()
		{
			try
			{
				OnStatusChanged("振り分け中");
				if (_files == null)
					_files = FindFiles(_sourceDir);

				string path = GetDispatchPath();
				string dir = null;
				foreach (string file in _files)
				{
					if (file != null)
						dir = Path.GetDirectoryName(file);
				}

				if (path != null && dir != null)
				{
					// PropertyTags は "2004\03\15\IMG_0001" のように \ でフォルダの階層を区切る
					string[] levels = path.Split('\\', '/');
					for (int i = 0; i < levels.Length - 1; i++)
					{
						if (levels[i].Length > 0)
							dir = Path.Combine(dir, levels[i]);
					}
					_files = Place(dir, levels[levels.Length - 1], true);
				}
				OnStatusChanged("完了");
			}
			catch (Exception e)
			{
				Fail(e);
			}
		}

		/// <summary>
		/// Gives the sub-folders and the new name, joined with '\', from the EXIF of the group's JPG
		/// (or THM, which carries it for RAW and movies), or from the file's date when UseFileDate is
		/// on and there is no EXIF date; null when the group cannot be dispatched.
		/// </summary>
		private string GetDispatchPath()
		{
			Options options = Options;
			string exif = FindFile(".JPG");
			if (exif == null)
				exif = FindFile(".THM");

			if (exif != null && !(options.UseFileDate && !HasExifDate(exif)))
				return options.PropertyTags.GetPathWithoutExtension(exif, _name);

			if (!options.UseFileDate)
				return null;

			string file = exif;
			if (file == null)
				file = FindFile(null);
			if (file == null)
				return null;
			return options.PropertyTags.GetPathWithoutExtension(file, _name, File.GetLastWriteTime(file));
		}

		private static bool HasExifDate(string path)
		{
			try
			{
				foreach (PropertyItem pi in PropertyItem.GetPropertyItems(path))
				{
					if (pi.Id == (int)PropertyTags.PropertyTag.ExifDTOrig)
						return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		//------------------------------------------------------------------
		/// <summary>
		/// Copies (fMove false) or moves the group's files into dir under one base name: name, or
		/// name_1, name_2 ... when a file of that name is there (see the class comment). Returns
		/// where the files are now.
		/// </summary>
		private string[] Place(string dir, string name, bool fMove)
		{
			Directory.CreateDirectory(dir);
			bool fCheck = Options.CheckContents;
			int c = _files.Length;
			string[] dests = new string[c];
			bool[] fDrop = new bool[c];
			ArrayList deferred = new ArrayList();

			lock (Writing)
			{
				for (int n = 0; ; n++)
				{
					string s = (n == 0) ? name : string.Format("{0}_{1}", name, n);
					bool fFree = true;
					for (int i = 0; i < c && fFree; i++)
					{
						string file = _files[i];
						if (file == null)
							continue;
						// 大文字小文字だけが違う場合は、元のファイル名のまま
						string b = Path.GetFileNameWithoutExtension(file);
						dests[i] = Path.Combine(dir, (string.Compare(b, s, true) == 0 ? b : s) + Path.GetExtension(file));
						fDrop[i] = false;
						CopyJob writer = (CopyJob)Writing[dests[i]];
						if (dests[i] == file)
							continue;
						else if (writer != null && writer != this)
						{
							if (fCheck)
								deferred.Add(new object[] { i, writer });
							fFree = false;
						}
						else if (File.Exists(dests[i]) && fCheck && SameContents(file, dests[i]))
							fDrop[i] = true;
						else if (File.Exists(dests[i]) || Directory.Exists(dests[i]))
							fFree = false;
					}
					if (fFree)
						break;
				}

				for (int i = 0; i < c; i++)
				{
					if (_files[i] == null || dests[i] == _files[i])
						continue;
					if (fDrop[i])
					{
						if (fMove)
							File.Delete(_files[i]);
						dests[i] = null;
					}
					else if (fMove)
						File.Move(_files[i], dests[i]);
					else
						Writing[dests[i]] = this;
				}

				foreach (object[] d in deferred)
				{
					if (dests[(int)d[0]] == null)
						continue;
					if (_deferred == null)
						_deferred = new ArrayList();
					_deferred.Add(d);
				}
			}

			if (!fMove)
			{
				try
				{
					for (int i = 0; i < c; i++)
					{
						if (_files[i] != null && dests[i] != null && dests[i] != _files[i])
							CopyFile(_files[i], dests[i]);
					}
				}
				finally
				{
					lock (Writing)
					{
						foreach (string dest in dests)
						{
							if (dest != null && Writing[dest] == this)
								Writing.Remove(dest);
						}
					}
				}
			}
			return dests;
		}

		private void CopyFile(string src, string dest)
		{
			try
			{
				File.Copy(src, dest, false);
				File.SetLastWriteTime(dest, File.GetLastWriteTime(src));
				if (Options.CopyVerify && !SameContents(src, dest))
					throw new IOException(string.Format("ファイル {0} を正しくコピーできませんでした", src));
			}
			catch (Exception)
			{
				try
				{
					File.Delete(dest);
				}
				catch (Exception)
				{
				}
				throw;
			}
		}

		private static bool SameContents(string path1, string path2)
		{
			using (FileStream f1 = File.OpenRead(path1))
			using (FileStream f2 = File.OpenRead(path2))
			{
				if (f1.Length != f2.Length)
					return false;

				byte[] b1 = new byte[65536];
				byte[] b2 = new byte[65536];
				int n;
				while ((n = f1.Read(b1, 0, b1.Length)) > 0)
				{
					for (int m = 0, r; m < n; m += r)
					{
						if ((r = f2.Read(b2, m, n - m)) <= 0)
							return false;
					}
					for (int i = 0; i < n; i++)
					{
						if (b1[i] != b2[i])
							return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// The group's files in dir. ScanJob upper-cases the extensions, and names are matched
		/// without regard to case, as on the card's file system.
		/// </summary>
		private string[] FindFiles(string dir)
		{
			ArrayList a = new ArrayList();
			foreach (string path in Directory.GetFiles(dir))
			{
				string name = Path.GetFileName(path);
				if (string.Compare(Path.GetFileNameWithoutExtension(name), _name, true) == 0
					&& Array.IndexOf(_extensions, Path.GetExtension(name).ToUpper()) >= 0)
				{
					a.Add(path);
				}
			}
			if (a.Count == 0)
				throw new FileNotFoundException(string.Format("ファイル {0} が見つかりませんでした",
					Path.Combine(dir, _name)));
			return (string[])a.ToArray(typeof(string));
		}

		// 指定した拡張子 (null ならどれでも) の、このジョブのファイル
		private string FindFile(string extension)
		{
			string[] files = _files;
			if (files == null)
				return null;
			foreach (string file in files)
			{
				if (file != null && (extension == null
					|| string.Compare(Path.GetExtension(file), extension, true) == 0))
				{
					return file;
				}
			}
			return null;
		}

		//------------------------------------------------------------------
		private void Fail(Exception e)
		{
			if (_lastException == null)
				_lastException = e;
			OnStatusChanged("エラー");
		}

		private void OnStatusChanged(string statusText)
		{
			try
			{
				if (StatusChanged != null)
					StatusChanged(this, statusText);
			}
			catch (Exception e)
			{
				if (_lastException == null)
					_lastException = e;
			}
		}

		private void OnSourceReleased()
		{
			Raise(SourceReleased);
		}

		private void OnDone()
		{
			Raise(Done);
		}

		private void Raise(JobEvent e)
		{
			try
			{
				if (e != null)
					e(this);
			}
			catch (Exception ex)
			{
				if (_lastException == null)
					_lastException = ex;
			}
		}
	}
}
