using System;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using GlueW32;
using ObvaDex;

namespace AutoDCF
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Data.DataView dvJobStatus;
		private System.Windows.Forms.DataGrid _dg;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ProgressBar prgCopy;
		private System.Windows.Forms.ProgressBar prgDone;
		private System.Windows.Forms.MenuItem menuItemDispatch;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.MenuItem menuItemStart;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MainMenu mainMenu;
		private JobStatusDataSet dsJobStatus;
		private System.Windows.Forms.DataGridTableStyle JobStatus;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnStatus;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnFileName;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumnSource;
		private System.Windows.Forms.ToolBar Toolbar;
		private System.Windows.Forms.ImageList ToolbarImageList;
		private System.Windows.Forms.ToolBarButton bFolder;
		private System.Windows.Forms.Label lDiskFree;
		private System.Windows.Forms.ToolBarButton bCopy;
		private System.Windows.Forms.ToolBarButton bDispatch;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton bOptions;
		private System.Windows.Forms.MenuItem menuItemEject;
		private System.Windows.Forms.MenuItem menuItemBackup;
		private System.Windows.Forms.MenuItem menuItemSendError;
		private CopyJob.JobStatusEvent JobStatusChangedDelegate;
		private ScanJob.ProgressChangedEvent ProgressChangedDelegate;
		private DataGridTextBoxColumn dataGridTextBoxColumnError;

		public DcfManager DcfManager
		{
			get{ return dcf;}
		}

		private DcfManager dcf = new DcfManager();
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			ToolbarImageList.Images.AddStrip(new Bitmap(typeof(MainForm), "Icons.Toolbar.bmp"));

			InitializeThreadPool();

			InitializeObvaDex();

			JobStatusChangedDelegate = new CopyJob.JobStatusEvent(UnsafeOnJobStatusChanged);
			ProgressChangedDelegate = new ScanJob.ProgressChangedEvent(UnsafeOnProgressChanged);

			dcf.DeviceArrival += new EventHandler(OnDeviceArrival);
			dcf.ScanStarting += new CancelEventHandler(OnScanStarting);
			dcf.StatusChanged += new CopyJob.JobStatusEvent(OnJobStatusChanged);
			dcf.ProgressChanged += new ScanJob.ProgressChangedEvent(OnProgressChanged);
			dcf.AllDone += new ScanJob.ScanJobEvent(OnAllDone);

			UpdateEnabled();
		}

		void InitializeThreadPool()
		{
			int threads = dcf.Options.MaxWorkerThreads;
			if( threads <= 0)
				return;

			ICorThreadPool threadPool = CLRThreadPool.Controller;
			uint defaultMax = 0, maxIOThreads = 0;
			threadPool.GetMaxThreads(out defaultMax, out maxIOThreads);
			threadPool.SetMaxThreads((uint)threads, maxIOThreads);
		}

		void InitializeObvaDex()
		{
			BusyState.DefaultOwner = this;
			Application2.UserAppDataRegistryFormat = @"\{0}.{1}";
			Register.TrialExpireIn = TimeSpan.FromDays(30);
			Register.AllowTrial(Application2.ProductVersion, TimeSpan.FromDays(14));
			OfflineKey.AllowOfflineKey = true;
			Register.AddHelpMenuItems(this.Menu, false);
			MenuItem mi = (MenuItem)Register.MenuItemHelpSupport.Parent;
			mi.Popup += new EventHandler(OnHelpPopup);

			menuItemSendError = new MenuItem("エラーの内容を送信(&E)...", new EventHandler(OnSendError));
			mi.MenuItems.Add(Register.MenuItemHelpSupport.Index + 1, menuItemSendError);

			MenuItem menuItemShowLog = new MenuItem("動作記録の表示...", new EventHandler(OnHelpShowLog));
			mi.MenuItems.Add(1, menuItemShowLog);

			FormStateSaver.Add(this);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if (this.DcfManager != null)
				{
					this.DcfManager.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.dsJobStatus = new AutoDCF.JobStatusDataSet();
			this.dvJobStatus = new System.Data.DataView();
			this._dg = new System.Windows.Forms.DataGrid();
			this.JobStatus = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumnStatus = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumnFileName = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumnSource = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumnError = new System.Windows.Forms.DataGridTextBoxColumn();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItemStart = new System.Windows.Forms.MenuItem();
			this.menuItemDispatch = new System.Windows.Forms.MenuItem();
			this.menuItemEject = new System.Windows.Forms.MenuItem();
			this.menuItemBackup = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItemOptions = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.prgCopy = new System.Windows.Forms.ProgressBar();
			this.prgDone = new System.Windows.Forms.ProgressBar();
			this.Toolbar = new System.Windows.Forms.ToolBar();
			this.bCopy = new System.Windows.Forms.ToolBarButton();
			this.bDispatch = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.bOptions = new System.Windows.Forms.ToolBarButton();
			this.bFolder = new System.Windows.Forms.ToolBarButton();
			this.ToolbarImageList = new System.Windows.Forms.ImageList(this.components);
			this.lDiskFree = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.dsJobStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dvJobStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._dg)).BeginInit();
			this.SuspendLayout();
			// 
			// dsJobStatus
			// 
			this.dsJobStatus.DataSetName = "JobStatusDataSet";
			this.dsJobStatus.Locale = new System.Globalization.CultureInfo("en-US");
			this.dsJobStatus.Namespace = "http://tempuri.org/JobStatusDataSet.xsd";
			// 
			// dvJobStatus
			// 
			this.dvJobStatus.AllowDelete = false;
			this.dvJobStatus.AllowEdit = false;
			this.dvJobStatus.AllowNew = false;
			this.dvJobStatus.Table = this.dsJobStatus.JobStatus;
			// 
			// _dg
			// 
			this._dg.CaptionVisible = false;
			this._dg.DataMember = "";
			this._dg.DataSource = this.dvJobStatus;
			this._dg.Dock = System.Windows.Forms.DockStyle.Fill;
			this._dg.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this._dg.Location = new System.Drawing.Point(0, 25);
			this._dg.Name = "_dg";
			this._dg.RowHeadersVisible = false;
			this._dg.Size = new System.Drawing.Size(292, 219);
			this._dg.TabIndex = 0;
			this._dg.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
																							this.JobStatus});
			// 
			// JobStatus
			// 
			this.JobStatus.DataGrid = this._dg;
			this.JobStatus.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
																										 this.dataGridTextBoxColumnStatus,
																										 this.dataGridTextBoxColumnFileName,
																										 this.dataGridTextBoxColumnSource,
																										 this.dataGridTextBoxColumnError});
			this.JobStatus.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.JobStatus.MappingName = "JobStatus";
			this.JobStatus.RowHeadersVisible = false;
			// 
			// dataGridTextBoxColumnStatus
			// 
			this.dataGridTextBoxColumnStatus.Format = "";
			this.dataGridTextBoxColumnStatus.FormatInfo = null;
			this.dataGridTextBoxColumnStatus.HeaderText = "状態";
			this.dataGridTextBoxColumnStatus.MappingName = "Status";
			this.dataGridTextBoxColumnStatus.Width = 75;
			// 
			// dataGridTextBoxColumnFileName
			// 
			this.dataGridTextBoxColumnFileName.Format = "";
			this.dataGridTextBoxColumnFileName.FormatInfo = null;
			this.dataGridTextBoxColumnFileName.HeaderText = "ファイル名";
			this.dataGridTextBoxColumnFileName.MappingName = "FileName";
			this.dataGridTextBoxColumnFileName.Width = 80;
			// 
			// dataGridTextBoxColumnSource
			// 
			this.dataGridTextBoxColumnSource.Format = "";
			this.dataGridTextBoxColumnSource.FormatInfo = null;
			this.dataGridTextBoxColumnSource.HeaderText = "コピー元";
			this.dataGridTextBoxColumnSource.MappingName = "Source";
			this.dataGridTextBoxColumnSource.Width = 300;
			// 
			// dataGridTextBoxColumnError
			// 
			this.dataGridTextBoxColumnError.Format = "";
			this.dataGridTextBoxColumnError.FormatInfo = null;
			this.dataGridTextBoxColumnError.HeaderText = "エラー";
			this.dataGridTextBoxColumnError.MappingName = "Error";
			this.dataGridTextBoxColumnError.NullText = "";
			this.dataGridTextBoxColumnError.Width = 300;
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 244);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(292, 22);
			this.statusBar.TabIndex = 1;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItemStart,
																					   this.menuItemDispatch,
																					   this.menuItemEject,
																					   this.menuItemBackup,
																					   this.menuItem2,
																					   this.menuItemOptions,
																					   this.menuItem4,
																					   this.menuItemExit});
			this.menuItem1.Text = "ファイル(&F)";
			// 
			// menuItemStart
			// 
			this.menuItemStart.Index = 0;
			this.menuItemStart.Shortcut = System.Windows.Forms.Shortcut.CtrlG;
			this.menuItemStart.Text = "コピー && 振り分け開始(&S)";
			this.menuItemStart.Click += new System.EventHandler(this.menuItemStart_Click);
			// 
			// menuItemDispatch
			// 
			this.menuItemDispatch.Index = 1;
			this.menuItemDispatch.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.menuItemDispatch.Text = "振り分け開始(&D)...";
			this.menuItemDispatch.Click += new System.EventHandler(this.menuItemDispatch_Click);
			// 
			// menuItemEject
			// 
			this.menuItemEject.Index = 2;
			this.menuItemEject.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuItemEject.Text = "デバイスの取り外し(&E)...";
			this.menuItemEject.Click += new System.EventHandler(this.menuItemEject_Click);
			// 
			// menuItemBackup
			// 
			this.menuItemBackup.Index = 3;
			this.menuItemBackup.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
			this.menuItemBackup.Text = "バックアップ(&B)...";
			this.menuItemBackup.Click += new System.EventHandler(this.menuItemBackup_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// menuItemOptions
			// 
			this.menuItemOptions.Index = 5;
			this.menuItemOptions.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemOptions.Text = "設定(&O)...";
			this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 6;
			this.menuItem4.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 7;
			this.menuItemExit.Text = "終了(&X)";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// prgCopy
			// 
			this.prgCopy.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.prgCopy.Location = new System.Drawing.Point(64, 248);
			this.prgCopy.Name = "prgCopy";
			this.prgCopy.Size = new System.Drawing.Size(216, 8);
			this.prgCopy.TabIndex = 2;
			// 
			// prgDone
			// 
			this.prgDone.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.prgDone.Location = new System.Drawing.Point(64, 256);
			this.prgDone.Name = "prgDone";
			this.prgDone.Size = new System.Drawing.Size(216, 8);
			this.prgDone.TabIndex = 3;
			// 
			// Toolbar
			// 
			this.Toolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.bCopy,
																					   this.bDispatch,
																					   this.toolBarButton1,
																					   this.bOptions,
																					   this.bFolder});
			this.Toolbar.DropDownArrows = true;
			this.Toolbar.ImageList = this.ToolbarImageList;
			this.Toolbar.Name = "Toolbar";
			this.Toolbar.ShowToolTips = true;
			this.Toolbar.Size = new System.Drawing.Size(292, 25);
			this.Toolbar.TabIndex = 4;
			this.Toolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.OnToolbarButtonClick);
			// 
			// bCopy
			// 
			this.bCopy.ImageIndex = 0;
			this.bCopy.ToolTipText = "コピー & 振り分け開始";
			// 
			// bDispatch
			// 
			this.bDispatch.ImageIndex = 1;
			this.bDispatch.ToolTipText = "振り分け開始";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// bOptions
			// 
			this.bOptions.ImageIndex = 3;
			this.bOptions.ToolTipText = "設定";
			// 
			// bFolder
			// 
			this.bFolder.ImageIndex = 2;
			this.bFolder.ToolTipText = "コピー先変更";
			// 
			// ToolbarImageList
			// 
			this.ToolbarImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.ToolbarImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.ToolbarImageList.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// lDiskFree
			// 
			this.lDiskFree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lDiskFree.Location = new System.Drawing.Point(112, 8);
			this.lDiskFree.Name = "lDiskFree";
			this.lDiskFree.Size = new System.Drawing.Size(176, 16);
			this.lDiskFree.TabIndex = 5;
			this.lDiskFree.Text = "空き容量 : {0}";
			this.lDiskFree.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._dg,
																		  this.lDiskFree,
																		  this.Toolbar,
																		  this.prgDone,
																		  this.prgCopy,
																		  this.statusBar});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "デジカメ コピー さすけ!";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.Load += new System.EventHandler(this.OnLoad);
			((System.ComponentModel.ISupportInitialize)(this.dsJobStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dvJobStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._dg)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		string DiskFreeFormatText;

		private void OnLoad(object sender, System.EventArgs e)
		{
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if( StandbyForm.Current == null)
				return;

			if( dcf.Options.AutoStart && StandbyForm.Current.IsSessionEnding == false)
			{
				this.Hide();
				e.Cancel = true;
			}
			else
			{
				// Mono ignores WM_CLOSE for a disabled form, and the standby form is disabled
				StandbyForm.Current.Enabled = true;
				StandbyForm.Current.Close();
			}
		}

		protected override void WndProc (ref Message m)
		{
			StandbyForm.CheckSessionEnding(ref m);

			base.WndProc (ref m);
		}

		void OnDeviceArrival(object sender, EventArgs e)
		{
			this.Show();
			this.Activate();
		}

		void OnScanStarting(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if( dcf.ScanJobCount <= 1)
				dsJobStatus.Clear();

			this.Show();
			this.Activate();

			if( Register.CheckFeature(this, false, true, false) == false)
			{
				MessageBox.Show(this,"体験版のご利用期限を過ぎたため、\n登録するまでご利用できません。\n\n登録についての詳細は、[ヘルプ] メニューの\n[製品登録] をご覧ください。", Application2.Title);
				e.Cancel = true;
				return;
			}


			FileSound.PlayAsync(dcf.Options.StartSound);
		}

		private void UnsafeOnJobStatusChanged(CopyJob job, string statusText)
		{
			if( job.Status == null)
			{
				job.Status = dsJobStatus.JobStatus.AddJobStatusRow(statusText, job.FileNameWithoutExtension, job.SourceDir, null, null);
			}

			JobStatusDataSet.JobStatusRow row = (JobStatusDataSet.JobStatusRow)job.Status;
			row.Status = statusText;
			Exception lastEx = job.LastException;
			if( lastEx != null)
			{
				row.Error = lastEx.Message;
				row.StackTrace = lastEx.StackTrace;
			}
			else
				row.Error = row.StackTrace = "";
		}

		private void OnJobStatusChanged(CopyJob job, string statusText)
		{
			object[] args = new object[]{job, statusText};
			this.Invoke(JobStatusChangedDelegate, args);
		}

		void UnsafeOnProgressChanged(ScanJob job, int cSourceProgress, int cDoneProgress, int cTotal)
		{
			this.prgCopy.Maximum = this.prgDone.Maximum = cTotal;
			this.prgCopy.Value = cSourceProgress;
			this.prgDone.Value = cDoneProgress;
			
			if( cTotal == cSourceProgress)
			{
				if( statusBar.Text != "振り分け中")
				{
					statusBar.Text = "振り分け中";
					FileSound.PlayAsync(dcf.Options.CopyEndSound);
				}
			}
			else
				statusBar.Text = "コピー中";
			
			UpdateEnabled();
		}

		private void OnProgressChanged(ScanJob job, int cSourceProgress, int cDoneProgress, int cTotal)
		{
			object[] args = new object[]{job, cSourceProgress, cDoneProgress, cTotal};
			this.Invoke(ProgressChangedDelegate, args);
		}

		void OnAllDone(ScanJob job)
		{
			// ジョブの完了はスレッド プールから呼ばれる
			if( this.InvokeRequired)
			{
				this.BeginInvoke(new ScanJob.ScanJobEvent(OnAllDone), new object[]{job});
				return;
			}
			this.statusBar.Text = "完了";
			FileSound.PlayAsync(job.EndSound);
			UpdateEnabled();
		}

		private void UpdateDiskFree()
		{
			if( DiskFreeFormatText == null)
				DiskFreeFormatText = lDiskFree.Text;

			string text;
			try
			{
				ulong free = dcf.Options.GetDiskFreeSpace();
				if( free > 1024 * 1024 * 1024 )
					text = string.Format("{0:F1}GB", free / (1024.0 * 1024 * 1024));
				else if( free > 1024 * 1024)
					text = string.Format("{0}MB", free / 1024 / 1024);
				else if( free > 1024)
					text = string.Format("{0}KB", free / 1024);
				else
					text = string.Format("{0}", free);
			}
			catch( Exception)
			{
				text = "不明";
			}

			lDiskFree.Text = string.Format(DiskFreeFormatText, text);
		}

		void UpdateEnabled()
		{
			UpdateDiskFree();
		}

		private void OnToolbarButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch( Toolbar.Buttons.IndexOf(e.Button))
			{
				case 0: // スキャン開始
					menuItemStart_Click(sender, e);
					break;
				case 1: // 仕分け開始
					menuItemDispatch_Click(sender, e);
					break;
				case 3: // オプション
					menuItemOptions_Click(sender, e);
					break;
				case 4: // 振り分け先変更
					dcf.Options.ChangeDispatchPath(this);
					UpdateEnabled();
					break;			
			}
		}

		private void menuItemStart_Click(object sender, System.EventArgs e)
		{
			dcf.ScanAllRemovableMedia();
			UpdateEnabled();
		}

		OptionDialog DispatchDialog;

		private void menuItemDispatch_Click(object sender, System.EventArgs e)
		{
			DispatchFiles(null);
		}

		public void DispatchFiles(string[] dirs)
		{
			if( DispatchDialog != null)
			{
				DispatchDialog.AddDirectories(dirs);
				DispatchDialog.Activate();
				return;
			}
			
			DialogResult ret;
			using( DispatchDialog = new OptionDialog(dcf.Options, dirs))
			{
				ret = DispatchDialog.ShowDialog(this);
				dirs = DispatchDialog.DispatchDirectories;
				DispatchDialog = null;
				if( ret != DialogResult.OK)
					return;
			}
			dcf.Options.Save();
			dcf.DispatchFiles(dirs);

			UpdateEnabled();
		}

		private void menuItemEject_Click(object sender, System.EventArgs e)
		{
			EjectDialog.ShowEjectDialog(this);
		}

		private void menuItemBackup_Click(object sender, System.EventArgs e)
		{
			string dir;
			using( BackupDialog d = new BackupDialog(dcf.Options))
			{
				if( d.ShowDialog(this) != DialogResult.OK)
					return;

				dir = d.Source;
			}
			dcf.BackupFiles(dir, dcf.Options.BackupPath);
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
			dcf.Options.ShowOptionDialog(this);
			UpdateEnabled();
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void OnHelpPopup(object sender, EventArgs e)
		{
			foreach( JobStatusDataSet.JobStatusRow row in dsJobStatus.JobStatus.Rows)
			{
				string s = row.Error;
				if( s != null && s.Length > 0 )
				{
					menuItemSendError.Enabled = true;
					return;
				}
			}

			menuItemSendError.Enabled = false;
		}

		private void OnSendError(object sender, EventArgs e)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			foreach( JobStatusDataSet.JobStatusRow row in dsJobStatus.JobStatus.Rows)
			{
				string s = row.Error;
				if( s != null && s.Length > 0)
				{
					sb.Append(row.Source + @"\" + row.FileName);
					sb.Append(": ");
					sb.Append(row.Error);
					sb.Append('\n');
					sb.Append(row.StackTrace);
					sb.Append("\n-----\n");
				}
			}

			if( sb.Length == 0)
				return;

			if( MessageBox.Show(this,"発生したエラーの内容をサンプルソフトのサポートに\r\n送信してもよろしいですか?\r\n\r\nメールアドレスを含む個人情報は送信されませんので、\r\n返答がほしい場合には、別途サポートへご連絡いただけ\r\nますよう、よろしくお願いいたします。", Application2.Title, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
				return;

			try
			{
				AppMessage.Send(this, sb.ToString());
				MessageBox.Show(this, "送信しました。\r\n\r\nメールアドレスを含む個人情報は送信しませんでしたので、\r\n返答が必要な場合には、別途サポートへご連絡いただけ\r\nますよう、よろしくお願いいたします。", Application2.Title);
			}
			catch( Exception ex)
			{
				MessageBox.Show(this, "送信できませんでした。\r\n\r\n詳細 : " + ex.Message);
			}
		}

		private void OnHelpShowLog(object sender, EventArgs e)
		{
			LogForm.ShowLogWindow(this);
		}
	}
}
