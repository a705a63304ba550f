/*
 * Keeps the application's settings as fields that RegistryAttribute loads from and saves to the
 * registry, and derives per-photo destination paths from them. Options.Load reads the values,
 * fills in a default copy folder, migrates values taken over from an older registry layout and
 * writes them back. Save stores the values and updates the Run key that starts the program at
 * logon. Code that edits settings first takes DispatchLock's writer lock and gives up after 500
 * ms. PropertyTags keeps an ordered, checkable list of photo attributes in the registry value Exif
 * and turns an image's EXIF data into a relative subfolder path plus a renamed file name.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Reflection;

using ObvaDex;
using GlueW32;
using PropItem;

namespace AutoDCF
{
	/// <summary>
	/// 設定オブジェクト
	/// </summary>
	public class Options
	{
		//------------------- 共通設定 -------------------
		/// <summary>
		/// スタンドアロンモードで起動するオプションの名前
		/// </summary>
		public const string StandbyModeOption = "-s";

		/// <summary>
		/// Windows リブート時に自動起動するかどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool AutoStart;

		/// <summary>
		/// メディア/カメラアタッチ時にコピーを処理するかどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool HandleEvent;

		
		//------------------- HandleEvent == true の場合 -------------------

		/// <summary>
		/// メディア/カメラアタッチ時に直ちにコピーを開始するかどうか (デフォルトは false)
		/// </summary>
		[RegistryAttribute(DefaultValue=false)]
		public bool CopyOnStart;

		/// <summary>
		/// デフォルトのコピー先/振り分け先
		/// </summary>
		[RegistryAttribute]
		public string CopyPath;

		/// <summary>
		/// コピー後にデータを確認するかどうか (デフォルトは false)
		/// </summary>
		[RegistryAttribute(DefaultValue=false)]
		public bool CopyVerify;

		/// <summary>
		/// CD-ROM ドライブからコピーを行うかどうか (デフォルトは false)
		/// </summary>
		[RegistryAttribute(DefaultValue=false)]
		public bool CopyCD;

		/// <summary>
		/// 固定ディスク ドライブからコピーを行うかどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool CopyFixedDrive;
		
		/// <summary>
		/// カメラ内に非 DCF フォルダがあった場合、コピーするかどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool CopyNonDcfFiles;

		/// <summary>
		/// コピー完了後に、ソースの内容を削除するかどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool RemoveSource;

		/// <summary>
		/// コピー完了後に、メディアを自動的に停止するかどうか
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool AutoEject;

		//------------------- CopyDispatchMode == 0 (自動振り分けモード) の場合 -------------------

		/// <summary>
		/// 「自動振り分けモード」 (コピー先にフォルダに EXIF などで振り分ける) かどうか (デフォルトは true)
		/// </summary>
		[RegistryAttribute(DefaultValue=true, WriteBack=false)]
		public bool AutoDispatch;

		/// <summary>
		/// フォルダの振り分けモード
		/// </summary>
		[RegistryAttribute(DefaultValue=CopyDispatchMode.CopyAndDispatch)]
		public CopyDispatchMode CopyDispatchMode;
	
		/// <summary>
		/// 撮影日時を取得する際にファイルのタイムスタンプを用いるかどうか
		/// デフォルトは false
		/// </summary>
		[RegistryAttribute(DefaultValue=false)]
		public bool UseFileDate;

		/// <summary>
		/// 撮影日付 (EXIF 情報) の確認を行うかどうか
		/// デフォルトは true
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool CheckContents;
		
		//------------------- AutoDispatch が true, CheckContents が false の場合 -------------------

		/// <summary>
		/// デフォルトの表示アプリケーション
		/// </summary>
		[RegistryAttribute(DefaultValue="Explorer")]
		public string Viewer;

		/// <summary>
		/// Viewer に引数を渡すかどうか
		/// </summary>
		[RegistryAttribute(DefaultValue=true)]
		public bool ViewerPassArg;

		//------------------- サウンド -------------------
		
		/// <summary>
		/// アタッチ時に再生するサウンドファイルのフルパス
		/// </summary>
		[RegistryAttribute]
		public string StartSound;

		/// <summary>
		/// コピー終了時に再生するサウンドファイルのフルパス
		/// </summary>
		[RegistryAttribute]
		public string CopyEndSound;

		/// <summary>
		/// 終了時に再生するサウンドファイルのフルパス
		/// </summary>
		[RegistryAttribute]
		public string EndSound;

		/// <summary>
		/// バックアップ終了時に再生するサウンドファイルのフルパス
		/// </summary>
		[RegistryAttribute]
		public string BackupEndSound;

		//------------------- バックアップ -------------------
		
		[RegistryAttribute]
		public string[] BackupPath;

		/// <summary>
		/// ワーカースレッドの同時起動数 (デフォルトは 5)
		/// </summary>
		[RegistryAttribute(DefaultValue=5, WriteBack=false)]
		public int MaxWorkerThreads;

		//------------------- 撮影情報設定 -------------------

		[RegistryAttribute]
		public PropertyTags PropertyTags = new PropertyTags();

		/// <summary>
		/// Shared lock for these settings: the option dialog and the copy path change hold its
		/// writer lock while they edit, so they only proceed when no other holder has it.
		/// </summary>
		public ReaderWriterLock DispatchLock = new ReaderWriterLock();

		public Options()
		{}

		//------------------------------------------------------------------
		/// <summary>
		/// レジストリから設定を読み込む
		/// </summary>
		public void Load()
		{
			// Fills the attributed fields from the registry; the steps below then patch what is
			// still missing.
			RegistryAttribute.Load(this);
			
			// With no stored copy folder, My Pictures is tried first. If the shell lookup throws
			// or yields null, the user is warned and My Documents is used instead.
			if (CopyPath == null)
			{
				try
				{
					CopyPath = Shell32.GetFolderPath(null, Shell32.CSIDL.MyPictures, true);
				}
				catch (Exception)
				{}

				if (CopyPath == null)
				{
					MessageBox.Show("マイピクチャの場所が見つからないため、マイドキュメントに設定します。" +
						"\n\n[ファイル] メニューの [設定] コマンドで変更してください。",
						Application2.Title);

					CopyPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				}
			}
	
			// A non-null version means the settings were taken over from an older installation.
			// Each threshold applies its own migration, so data from v1 gets both the
			// dispatch-mode and the sound migration.
			Version rv = Application2.RegistryTakeOverVersion;
			if (rv != null)
				// アップデートによる引き継ぎの場合
			{
				if (rv <= RegistryV2)
					// バージョン 2 以前では CopyDispatchMode がない
				{
					// Older data only has the AutoDispatch flag, so the mode is derived from it:
					// true gives CopyAndDispatch and false gives CopyOnly.
					CopyDispatchMode = AutoDispatch ?
						CopyDispatchMode.CopyAndDispatch
						: CopyDispatchMode.CopyOnly;
				}
				if (rv <= RegistryV1)
				{
					CheckUpdateSound();
				}

				// Persists the migrated values at once.
				RegistryAttribute.Save(this);
			}
			else
			{
				// On a normal start, only sounds that were never stored (null) get their defaults;
				// an empty string is kept.
				CheckUpdateSound();
			}
		}
		/// <summary>
		/// Version thresholds compared with the taken-over version. At or below V1 triggers the
		/// sound and Exif-list migration; at or below V2 triggers the dispatch-mode migration.
		/// </summary>
		private static Version RegistryV1 = new Version(1, 1, 505, 1);
		private static Version RegistryV2 = new Version(2, 0, 0, 5);

		private void CheckUpdateSound()
		{
			CheckUpdateSound(ref StartSound, "さすけ 開始.wav");
			CheckUpdateSound(ref CopyEndSound, "さすけ コピー終了.wav");
			CheckUpdateSound(ref EndSound, "さすけ 終了.wav");
			CheckUpdateSound(ref BackupEndSound, "さすけ バックアップ終了.wav");
		}
		
		//---------
		private void CheckUpdateSound(ref string sound, string defaultValue)
		{
			// A null sound always gets the default. An empty one is replaced only when migrating
			// from v1; otherwise it stays empty.
			if (sound == null
				|| (sound.Length == 0) && IsUpdateFromV1)
			{
				sound = defaultValue;
			}
		}

		//------------------------------------------------------------------
		/// <summary>
		/// レジストリに設定を保存する
		/// </summary>
		public void Save()
		{
			// Saving always rewrites the Run registry entry too, so a change of AutoStart takes
			// effect at the next logon.
			RegistryAttribute.Save(this);
			SetAutoRun();
		}

		//------------------------------------------------------------------
		/// <summary>
		/// v1 からのアップデートかどうかを返す
		/// </summary>
		public static bool IsUpdateFromV1
		{
			// True only for a takeover whose version is at or below RegistryV1; false when there
			// was no takeover.
			get { Version rv = Application2.RegistryTakeOverVersion;
				return ( rv != null && rv <= RegistryV1 );
			}
		}

		//------------------------------------------------------------------
		// 設定のロックを獲得する
		private bool AcquireWriterLockForOptions()
		{
			try
			{
				// On timeout AcquireWriterLock throws, and the catch turns that into false.
				// Callers then return instead of blocking.
				DispatchLock.AcquireWriterLock(500); // 500 ms 待つ
				if	(!DispatchLock.IsWriterLockHeld)
					return false;
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		//------------------------------------------------------------------
		/// <summary>
		/// 設定のダイアログを表示する
		/// </summary>
		public void ShowOptionDialog(MainForm owner)
		{
			// If the lock stays busy for 500 ms, the dialog is not shown. The finally releases
			// only a lock that was actually acquired.
			if (!AcquireWriterLockForOptions())
				return;

			try
			{
				OptionDialog.ShowOptionDialog(owner, this);
			}
			finally
			{
				DispatchLock.ReleaseWriterLock();
			}
		}

		//------------------------------------------------------------------
		/// <summary>
		/// コピー先/振り分け先を変更する
		/// </summary>
		public static string ChangeCopyPath(IWin32Window owner, bool fCopy, string path)
		{
			// Returns the incoming path unchanged when the user cancels, so callers can assign the
			// result unconditionally. fCopy only chooses the dialog title.
			using (FolderDialog folderDlg = new FolderDialog())
			{
				folderDlg.Title = fCopy ? "コピーするフォルダを選択してください"
					: "振り分けるフォルダを選択してください";
				folderDlg.FolderName = path;
				if (folderDlg.ShowDialog(owner) != DialogResult.OK)
					return path;
				else
					return folderDlg.FolderName;
			}
		}

		public void ChangeDispatchPath(IWin32Window owner)
		{
			if (!AcquireWriterLockForOptions())
				return;

			try
			{
				// The change and the save both happen under the writer lock, and Save also
				// refreshes the Run entry.
				CopyPath = ChangeCopyPath(owner, false, CopyPath);
				Save();
			}
			finally
			{
				DispatchLock.ReleaseWriterLock();
			}
		}

		//------------------------------------------------------------------
		public ulong GetDiskFreeSpace()
		{
			// Free bytes on the volume holding CopyPath, as reported by Drive.
			return Drive.GetFreeBytesAvailable(CopyPath);
		}

		//-----------
		public void StartViewer()
		{
			StartViewer(CopyPath);
		}

		//-----------
		public void StartViewer(string path)
		{
			// A null or empty Viewer disables viewing without any error.
			string viewer = Viewer;
			if (viewer == null || viewer.Length == 0)
				return;

			try
			{
				ProcessStartInfo info = new ProcessStartInfo(viewer);
				// Without shell execution, Viewer must name an executable. The folder is also made
				// the working directory.
				info.UseShellExecute = false;
				info.WorkingDirectory = path;
				
				// Explorer, in any letter case, always receives the folder; other viewers receive
				// it only when ViewerPassArg is set. A path containing spaces is quoted, e.g.
				// C:\My Photos becomes "C:\My Photos".
				if (viewer.ToLower() == "explorer" || ViewerPassArg)
				{
					if (path.IndexOf(' ') >= 0)
						path = "\"" + path + "\"";
					info.Arguments = path;
				}
					
				Process.Start(info);
			}
			catch (Exception e)
			{
				// Launch failures are reported to the user instead of propagating.
				Application2.ShowError(null,
					string.Format("アプリケーション {0} を起動できませんでした。",
						viewer),
					e);
			}
		}

		//------------------------------------------------------------------
		// Run レジストリの設定
		// fSet が true の場合のみ、rootKey の Run 以下のキーを登録/削除する
		// 戻り値は、以前から値が登録されていたかどうか
		private static bool SetAutoRun(RegistryKey rootKey, bool fSet, bool fAutoStart)
		{
			// CreateSubKey opens the Run key, creating it if absent. The value is named after the
			// entry assembly's file name.
			RegistryKey runKey = rootKey.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
			Assembly asm = Assembly.GetEntryAssembly();
			string path = asm.Location;
			string asmName = Path.GetFileName(path);

			string value = (string)runKey.GetValue(asmName);
			
			// With fSet false the key is only inspected, which lets the caller probe LocalMachine
			// without changing it.
			if (fSet)
			{
				if (fAutoStart)
				{
					// Stored command line: the quoted executable path followed by the -s option.
					runKey.SetValue(asmName, '"' + path + "\" " + StandbyModeOption);
				}
				else
				{
					runKey.DeleteValue(asmName, false);
				}
			}
			
			runKey.Close();
			// Reports whether a value existed before this call made its change.
			return (value != null);
		}
		private void SetAutoRun()
		{
			// If a machine-wide entry already exists, the per-user entry is removed so the program
			// is not started twice. Otherwise the per-user entry follows AutoStart.
			bool hasSetMachine = SetAutoRun(Registry.LocalMachine, false, false);
			SetAutoRun(Registry.CurrentUser, true, !hasSetMachine && AutoStart);
		}
	}

	/// <summary>
	/// 画像に付与する情報を保持するクラス
	/// </summary>
	public class PropertyTags : IRegistrySerializer
	{
		/// <summary>
		/// 日付フォーマット
		/// </summary>
		[RegistryAttribute(DefaultValue="yyyyMMdd")]
		public string DateFormat;

		/// <summary>
		/// 日付を求める際に差し引く時間 (h)
		/// </summary>
		[RegistryAttribute(DefaultValue=4)]
		public int TimeOffset;

		/// <summary>
		/// ユーザー指定の文字列
		/// </summary>
		[RegistryAttribute]
		public string UserText;

		/// <summary>
		/// ファイル名のフォーマット
		/// </summary>
		[RegistryAttribute(DefaultValue="{0}")]
		public string FileNameFormat;

		/// <summary>
		/// Ordered attribute list. Its order is the folder nesting order and also the index order
		/// of the array built by GetPropertyItems.
		/// </summary>
		private PropertyTagEntry[] Entries;

		/// <summary>
		/// このプロパティを使うかどうか (v1 から v2 へのアップデート時のみ使用)
		/// </summary>
		[RegistryAttribute(WriteBack=false)]
		private bool UseEquipModel = false;

		/// <summary>
		/// UseDateFormat and AppendText, like UseEquipModel, are read only by the v1 migration in
		/// IRegistrySerializer.Load and are not written back.
		/// </summary>
		[RegistryAttribute(WriteBack=false)]
		private string UseDateFormat = "yyyyMMdd";

		[RegistryAttribute(WriteBack=false)]
		private string AppendText = null;

		public PropertyTags()
		{
			// Starts from the default list, so a missing or partial Exif value still yields all
			// four entries.
			Entries = CreateDefaultEntries();
		}

		private PropertyTagEntry[] CreateDefaultEntries()
		{
			ArrayList al = new ArrayList();
			// Only the shot date is checked by default, giving one date folder per day.
			al.Add(new PropertyTagEntry(PropertyTag.EquipModel, "機種名", false));
			al.Add(new PropertyTagEntry(PropertyTag.ExifDTOrig, "撮影日付", true, typeof(DateTime)));
			al.Add(new PropertyTagEntry(PropertyTag.UserText, "任意の文字列", false));
			al.Add(new PropertyTagEntry(PropertyTag.Date, "今日の日付", false, typeof(DateTime)));

			return (PropertyTagEntry[])al.ToArray(typeof(PropertyTagEntry));
		}

		/// <summary>
		/// Rebuilds the entry list from the string array in the registry value Exif; when that
		/// value is absent, the default list stays.
		/// </summary>
		bool IRegistrySerializer.Load(RegistryKey key, RegistryAttribute attr)
		{
			if (Options.IsUpdateFromV1)
				// v1 から引き継ぎ
			{
				// The v1 migration builds a two-item Exif list in the stored format: hex tag id
				// plus a trailing '*' when checked. For example, "110*" and "9003" stand for a
				// checked model and an unchecked shot date.
				string[] rgs = new string[2];
				rgs[0] = ((int)PropertyTag.EquipModel).ToString("X");
				rgs[1] = ((int)PropertyTag.ExifDTOrig).ToString("X");

				if (UseEquipModel)
				{
					rgs[0] += '*';
				}
				// A non-null old date format means the date was in use, so the date is checked and
				// its format becomes DateFormat. The field starts as "yyyyMMdd", so it stays
				// non-null unless set to null.
				if (UseDateFormat != null)
				{
					rgs[1] += '*';
					DateFormat = UseDateFormat;
				}
				UserText = AppendText;

				// Old value names are removed and the current fields are saved. The migrated list
				// then overwrites the Exif value that Save wrote, so it is the value read back
				// just below.
				key.DeleteValue("UseEquipModel", false);
				key.DeleteValue("UseDateFormat", false);
				key.DeleteValue("AppendText", false);
				((IRegistrySerializer)this).Save(key, attr);

				key.SetValue("Exif", rgs);
			}

			// 省略されている場合はデフォルトのリストを使う
			object o = key.GetValue("Exif");
			if (o != null)
			{
				LoadExifConfig((string[])o);
			}

			return false;
		}

		//---------
		private void LoadExifConfig(string[] rgs)
		{
			// Reorders Entries to follow the stored list: each found id is moved to position iPos,
			// and iPos advances. Searching from iPos means a repeated id is ignored, and unknown
			// ids are skipped. Entries not named keep their default checked state and follow in
			// default order. E.g. {"9003*","110"} gives shot date (checked), model (unchecked),
			// user text, today's date.
			int ct = Entries.Length;
			ArrayList al = new ArrayList(Entries);
			int iPos = 0;

			foreach (string s in rgs)
			{
				bool fChecked = s.EndsWith("*");
				// Tag ids are stored in hex; a malformed string makes int.Parse throw.
				int pt = int.Parse(
					fChecked ? s.Substring(0, s.Length-1) : s,
					NumberStyles.HexNumber);
				// 定義されていないタグの場合のみ、出力しない (リスト順では最後に付与される)

				for (int i = iPos; i < ct; i++)
				{
					PropertyTagEntry entry = (PropertyTagEntry)al[i];
					if ((int)entry.Id == pt)
					{
						entry.Checked = fChecked;

						al.RemoveAt(i);
						al.Insert(iPos++, entry);
						break;
					}
				}
			}

			Entries = (PropertyTagEntry[])al.ToArray(typeof(PropertyTagEntry));
		}

		/// <summary>
		/// Writes each entry as its hex id, with '*' when checked, in list order; LoadExifConfig
		/// reads this format back.
		/// </summary>
		bool IRegistrySerializer.Save(RegistryKey key, RegistryAttribute attr)
		{
			int ct = Entries.Length;
			string[] rgs = new string[ct];
			for	(int i = 0; i < ct; i++)
			{
				PropertyTagEntry entry = Entries[i];
				string s = ((int)entry.Id).ToString("X");
				if (entry.Checked) s += '*';

				rgs[i] = s;
			}

			key.SetValue("Exif", rgs);
			return false;
		}

		//-------------------
		/// <summary>
		/// リストにアイテムを充填する
		/// </summary>
		public void Fill(CheckedListBox list)
		{
			foreach (PropertyTagEntry entry in Entries)
			{
				// Adds the entries themselves, so the list shows Description via ToString and
				// Update can cast the items back.
				list.Items.Add(entry, entry.Checked);
			}
		}

		/// <summary>
		/// リストアイテムから変更値を取得する
		/// </summary>
		public void Update(CheckedListBox list)
		{
			// Assumes the list still holds the items from Fill in the same order and count.
			// PropertyTagEntry is a struct, so the changed copy must be stored back into Entries.
			int c = Entries.Length;
			for (int i = 0; i < c; i++)
			{
				PropertyTagEntry entry = (PropertyTagEntry)list.Items[i];
				entry.Checked = list.GetItemChecked(i);
				Entries[i] = entry;
			}
		}
		
		//--------------
		private bool IsAnyChecked
		{
			get { foreach (PropertyTagEntry entry in Entries)
				{
					if (entry.Checked)
						return true;
				}
				return false;
			}
		}

		private bool IsRenameNeededExif
		{
			// True when the format uses argument 1 with a format string, such as "{0}_{1:HHmmss}",
			// which needs the shot time from EXIF.
			get { return FileNameFormat != null
				&& FileNameFormat.IndexOf("{1:") >= 0;
			}
		}

		/// <summary>
		/// EXIF 情報に基づいて、出力すべきサブディレクトリ名と、リネーム後のファイル名との連結を取得する。
		/// Exif 情報を用いない場合は、単に引数で与えられたファイル名 (パスなし) を返す (フォーマットも適用する)
		/// </summary>
		public string GetPathWithoutExtension(string path, string fileNameWithoutExtension)
		{
			// Fast path that does not read the image: no attribute is checked and the name format
			// needs no date, so only argument 0 is formatted.
			if (!IsAnyChecked && !IsRenameNeededExif)
			{
				if (FileNameFormat == null || FileNameFormat == "{0}")
					return fileNameWithoutExtension;
				else
					return string.Format(FileNameFormat, fileNameWithoutExtension);
			}

			PropertyItem[] exifEntries;
			try
			{
				// Any failure to read the image gives the bare name, with no folders and no name
				// format.
				exifEntries = GetPropertyItems(path);
			}
			catch (Exception)
			{
				return fileNameWithoutExtension;
			}

			StringBuilder sb = new StringBuilder();

			int c = exifEntries.Length;
			DateTime dtExifDTOrig = DateTime.MinValue;
	
			// exifEntries is index-aligned with Entries, so item i belongs to entry i. Unchecked
			// entries are skipped, except the shot date, which is still parsed for the file name.
			for (int i = 0; i < c; i++)
			{
				PropertyTagEntry entry = Entries[i];
				if (!entry.Checked && entry.Id != PropertyTag.ExifDTOrig)
					continue;

				string s = null;
				switch (entry.Id)
				{
					// User text and today's date come from the settings and the clock, not from
					// the image.
					case PropertyTag.UserText:
						s = UserText;
						break;
					case PropertyTag.Date:
						s = GetDateString(DateTime.Now);
						break;
					default:
						PropertyItem pi = exifEntries[i];
						// Missing tags and non-ASCII values add no folder.
						if (pi == null || pi.Type != (int)PropertyTagType.ASCII)
							continue;

						// Len - 1 leaves out the last byte, the terminating zero of an EXIF ASCII
						// value.
						s = System.Text.Encoding.ASCII.GetString(pi.Value, 0, pi.Len - 1);
						if (entry.Type == typeof(DateTime))
						{
							try
							{
								// Example: "2010:05:03 02:00:00" with TimeOffset 4 and DateFormat
								// yyyyMMdd gives folder 20100502, while dtExifDTOrig keeps the
								// unshifted time for the file name. A date that cannot be parsed
								// adds no folder.
								DateTime dt = DateTime.ParseExact(s, "yyyy:MM:dd HH:mm:ss", CultureInfoForDate);
								if (entry.Id == PropertyTag.ExifDTOrig)
								{
									dtExifDTOrig = dt;
									if (!entry.Checked)
										continue;
								}
	
								s = GetDateString(dt);
							}
							catch (Exception)
							{
								continue;
							}
						}
						else
						{
							// Other text values are cleaned into a single valid folder name.
							s = ToFolderName(s);
						}
						break;
				}

				if (s != null)
				{
					s = s.Trim();
					if (s.Length != 0)
					{
				 		// Each non-empty part is prefixed with a backslash, e.g.
				 		// \ModelA\20100502\IMG_0001; the leading backslash is cut off on return.
				 		sb.Append('\\' + s);
					}
				}
			}

			// ファイル名
			fileNameWithoutExtension = GetFileNameWithoutExtension(fileNameWithoutExtension, dtExifDTOrig);
			// The renamed file name is always the last component. Without a parsed shot date, it
			// is the incoming name unchanged.
			sb.Append('\\' + fileNameWithoutExtension);

			int cTrim = sb.Length;
			// Drops the leading backslash, so the result is a relative path.
			return sb.ToString(1, cTrim-1);
		}

		//------------------
		// 撮影情報の文字列を 1 階層分のフォルダ名として使える形にする
		private static string ToFolderName(string s)
		{
			// Replaces each character not allowed in a file name with '_', then trims and drops
			// trailing dots and spaces, which Windows folder names cannot end in. E.g. "Cam/1. "
			// becomes "Cam_1".
			char[] invalid = Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char ch in s)
				sb.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
			return sb.ToString().Trim().TrimEnd('.', ' ');
		}

		//------------------
		private PropertyItem[] GetPropertyItems(string path)
		{
			// SetPropertyItem を使うと GUI プロセスが大混乱するので、
			// イメージのロックは無し
			using (System.Drawing.Image img = System.Drawing.Image.FromFile(path))
			{
				// Items are read by path while the using block holds the image open; the full list
				// is then reduced to one slot per entry.
				PropertyItem[] rgPI = PropertyItem.GetPropertyItems(path);
				return GetPropertyItems(rgPI);
			}
		}

		private PropertyItem[] GetPropertyItems(PropertyItem[] all)
		{
			// Returns an array parallel to Entries; slots whose tag was not found stay null.
			int ct = Entries.Length;
			PropertyItem[] rgpiResult = new PropertyItem[ct];

			int cGet = 0;
			foreach (PropertyItem pi in all)
			{
				int id = pi.Id;
				for (int i = 0; i < ct; i++)
				{
					PropertyTagEntry entry = Entries[i];
					if ((int)entry.Id == id)
					{
						rgpiResult[i] = pi;
						cGet++;
						break;
					}
				}
				if (cGet == ct-1)
					break;
			}

			return rgpiResult;
		}

		//---------
		/// <summary>
		/// EXIF の撮影日に基づいて、出力すべきサブディレクトリ名と、リネーム後のファイル名との連結を取得する。
		/// 撮影日付の項目が選ばれていない場合はフォルダなしで、リネーム後のファイル名のみを返す
		/// </summary>
		public string GetPathWithoutExtension(string path, string fileNameWithoutExtension, DateTime dt)
		{
			// Used when the shot date is already known. A single date folder is added only when
			// the shot-date entry is checked; other entries are ignored.
			bool fDateChecked = false;
			foreach (PropertyTagEntry entry in Entries)
			{
				if (entry.Id == PropertyTag.ExifDTOrig)
				{
					fDateChecked = entry.Checked;
					break;
				}
			}
			if (!fDateChecked)
				return GetFileNameWithoutExtension(fileNameWithoutExtension, dt);

			return GetDateString(dt) + '\\' + GetFileNameWithoutExtension(fileNameWithoutExtension, dt);
		}

		private string GetDateString(DateTime dt)
		{
			// Subtracts TimeOffset hours before formatting, so with an offset of 4 a shot at 03:00
			// belongs to the previous day. The fixed en-US culture keeps the output independent of
			// the user's locale.
			return dt.AddHours(-TimeOffset).ToString(DateFormat, CultureInfoForDate);
		}

		private string GetFileNameWithoutExtension(string fileNameWithoutExtension, DateTime dt)
		{
			// DateTime.MinValue marks a missing shot date and leaves the name unformatted.
			// Otherwise argument 0 is the name and argument 1 the date, e.g. "{0}_{1:HHmmss}"
			// gives IMG_0001_020000.
			if (dt == DateTime.MinValue)
				return fileNameWithoutExtension;
			return string.Format(FileNameFormat, fileNameWithoutExtension, dt);
		}

		//----------------
		/// <summary>
		/// PropertyTagEntry構造体
		/// </summary>
		public struct PropertyTagEntry : IComparable
		{
			/// <summary>
			/// Id is matched against image tag ids, and Type decides whether a value is parsed as
			/// an EXIF date or used as text.
			/// </summary>
			public PropertyTag Id;
			public string Description;
			/// <summary>
			/// Decides whether the entry adds a folder level.
			/// </summary>
			public bool Checked;
			public Type Type;

			public PropertyTagEntry(PropertyTag id, string description, bool isChecked, Type type)
			{
				Id = id;
				Description = description;
				Checked = isChecked;
				Type = type;
			}

			public PropertyTagEntry(PropertyTag id, string description, bool isChecked)
				: this(id, description, isChecked, typeof(string))
			{}

			/// <summary>
			/// The checked list box shows Description.
			/// </summary>
			public override string ToString()
			{
				return Description;
			}

			/// <summary>
			/// Compares by Id, accepting either another entry or an id value.
			/// </summary>
			public int CompareTo(object obj)
			{
				if (obj is PropertyTagEntry)
				{
					obj = ((PropertyTagEntry)obj).Id;
				}

				return Id.CompareTo(obj);
			}
		}
		/// <summary>
		/// Fixed culture used for both parsing and formatting dates.
		/// </summary>
		private static CultureInfo CultureInfoForDate = new CultureInfo("en-US");

		//-----------
		public enum PropertyTag
		{
			/// <summary>
			/// Ids matched against the image's PropertyItem ids.
			/// </summary>
			EquipMake = 271,
			EquipModel = 272,
	
			ExifDTOrig = 36867,

			/// <summary>
			/// UserText and Date are handled by the switch in GetPathWithoutExtension rather than
			/// read from the image.
			/// </summary>
			UserText = 0,
			Date = 1
		};

		public enum PropertyTagType
		{
			/// <summary>
			/// Only this value type is read; values of other types are skipped.
			/// </summary>
			ASCII = 2
		};
	}
}
