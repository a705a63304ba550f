/*
 * A tabbed settings dialog that copies an Options object into its controls on Load and writes them
 * back when OK is clicked. In Normal mode all tabs are shown; in DispatchOnly mode only the
 * dispatch tab remains, the OK button reads 実行, and the directories to process are listed
 * read-only. Change handlers keep dependent controls enabled or disabled: the dispatch action
 * governs the tag list, the rename list and the duplicate-name group, and the checked tags govern
 * the date and user-text fields. The constructor must set Options and Mode before Load runs, and
 * ShowOptionDialog saves only after OK.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ObvaDex;

namespace AutoDCF
{
	public class OptionDialog : System.Windows.Forms.Form
	{
		#region コンポーネント デザイナ変数

		private System.Windows.Forms.CheckBox chkCD;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.TabControl tab;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtCopyPath;
		private System.Windows.Forms.CheckBox chkCopyOnStart;
		private System.Windows.Forms.TabPage ModeTab;
		private System.Windows.Forms.TabPage CopyTab;
		private System.Windows.Forms.TabPage DispatchTab;
		private System.Windows.Forms.TextBox txtDispatchPath;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox grpSameFile;
		private System.Windows.Forms.RadioButton chkNoCheckContent;
		private System.Windows.Forms.RadioButton chkCheckContent;
		private System.Windows.Forms.Button bBrowseDispatch;
		private System.Windows.Forms.Button bBrowse;
		private System.Windows.Forms.RadioButton chkModeManual;
		private System.Windows.Forms.RadioButton chkModeEvent;
		private System.Windows.Forms.RadioButton chkModeAuto;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numTimeOffset;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.RadioButton chkViewerNone;
		private System.Windows.Forms.RadioButton chkViewerExplorer;
		private System.Windows.Forms.RadioButton chkViewerApp;
		private System.Windows.Forms.TextBox txtViewer;
		private System.Windows.Forms.Button bBrowseViewer;
		private System.Windows.Forms.TabPage DoneTab;
		private System.Windows.Forms.TabPage SoundTab;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.ComboBox lstDateFormat;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckedListBox lstPropertyTags;
		private System.Windows.Forms.Button bUp;
		private System.Windows.Forms.Button bDown;
		private System.Windows.Forms.TextBox txtUserText;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.ComboBox lstRename;
		private System.Windows.Forms.CheckBox chkEndSound;
		private System.Windows.Forms.CheckBox chkCopyEndSound;
		private System.Windows.Forms.CheckBox chkStartSound;
		private System.Windows.Forms.CheckBox chkCopyFixed;
		private System.Windows.Forms.CheckBox chkAutoEject;
		private System.Windows.Forms.CheckBox chkCopyNonDcfFiles;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.TextBox textBox5;
		private System.Windows.Forms.CheckBox chkViewerPassArg;
		private System.Windows.Forms.CheckBox chkBackupEndSound;
		private ObvaDex.SoundFileTextBox txtBackupEndSound;
		private ObvaDex.SoundFileTextBox txtStartSound;
		private ObvaDex.SoundFileTextBox txtCopyEndSound;
		private ObvaDex.SoundFileTextBox txtEndSound;
		private System.Windows.Forms.TextBox textBox6;
		private System.Windows.Forms.CheckBox chkRemoveSource;
		private System.Windows.Forms.CheckBox chkUseFileDate;
		private System.Windows.Forms.Label lDispatchAction;
		private System.Windows.Forms.ComboBox lstDispatchAction;
		private System.Windows.Forms.CheckBox chkStartNoCopy;
		private System.Windows.Forms.CheckBox chkCopyVerify;

		#endregion

		/// <summary>
		/// The last format taken from each combo, null until its first selection change, so
		/// re-picking the user-setting entry starts the editor from this value instead of the saved
		/// one.
		/// </summary>
		private string LastDateFormat;
		private string LastRenameFormat;

		/// <summary>
		/// 必要なデザイナ変数です。	
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Assigning this field directly skips the tab and visibility changes that the Mode setter
		/// performs.
		/// </summary>
		public OptionMode _mode;

		/// <summary>
		/// Null means the path box is editable and bOK_Click writes CopyPath; non-null means the
		/// list is shown read-only and CopyPath is left unchanged.
		/// </summary>
		public string[] DispatchDirectories;
		private Options Options;


		/// <summary>
		/// The tag list is filled before the mode is applied; selecting index 0 requires
		/// PropertyTags to supply at least one entry, since an empty list rejects that index.
		/// </summary>
		public OptionDialog(Options options, OptionMode mode)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			options.PropertyTags.Fill(lstPropertyTags);
			lstPropertyTags.SelectedIndex = 0;

			Options = options;
			// Set after InitializeComponent because the setter removes tabs and hides controls
			// that must already exist.
			Mode = mode;
			DispatchDirectories = null;
		}

		/// <summary>
		/// The chained constructor runs first, so the tabs are already pruned; OnLoad then shows
		/// these directories through SetDispatchDirectories.
		/// </summary>
		public OptionDialog(Options options, string[] dispatchDirectories)
			: this(options, OptionMode.DispatchOnly)
		{
			DispatchDirectories = dispatchDirectories;
		}

		/// <summary>
		/// Only bOK_Click writes to options, so cancelling leaves them unchanged; Save runs only
		/// when the result is OK.
		/// </summary>
		public static void ShowOptionDialog(IWin32Window owner, Options options)
		{
			using (OptionDialog dlg = new OptionDialog(options, OptionMode.Normal))
			{
				if (dlg.ShowDialog(owner) == DialogResult.OK)
				{
					options.Save();
				}
			}
		}

		public OptionMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
				// The tab pages are copied into an ArrayList before the loop, because removing
				// pages while enumerating the live collection would break the enumeration. The
				// action combo is hidden in DispatchOnly mode, and in Normal mode the dispatch
				// path box is hidden because the copy tab's box holds the path.
				switch (_mode)
				{
					case OptionMode.DispatchOnly:
						Text = DispatchTab.Text;
						bOK.Text = "実行";
						foreach (TabPage tp in new ArrayList(tab.TabPages))
						{
							if (tp != DispatchTab)
							{
								tab.TabPages.Remove(tp);
							}
						}
						lDispatchAction.Visible =
							lstDispatchAction.Visible = false;
						break;
					default:
						txtDispatchPath.Visible = false;
						bBrowseDispatch.Visible = false;
						break;
				}
			}
		}

		/// <summary>
		/// Chooses the visible path box for the current mode, so OnLoad and bOK_Click read and
		/// write the same one.
		/// </summary>
		private TextBox txtPath
		{
			get
			{
				if (_mode == OptionMode.DispatchOnly)
				{
					return txtDispatchPath;
				}
				else
				{
					return txtCopyPath;
				}
			}
		}

		/// <summary> 
		/// 使用されているリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナ生成のコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.chkCD = new System.Windows.Forms.CheckBox();
			this.chkAutoEject = new System.Windows.Forms.CheckBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.tab = new System.Windows.Forms.TabControl();
			this.ModeTab = new System.Windows.Forms.TabPage();
			this.chkStartNoCopy = new System.Windows.Forms.CheckBox();
			this.chkCopyOnStart = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.chkModeManual = new System.Windows.Forms.RadioButton();
			this.chkModeEvent = new System.Windows.Forms.RadioButton();
			this.chkModeAuto = new System.Windows.Forms.RadioButton();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.CopyTab = new System.Windows.Forms.TabPage();
			this.chkCopyVerify = new System.Windows.Forms.CheckBox();
			this.chkRemoveSource = new System.Windows.Forms.CheckBox();
			this.textBox5 = new System.Windows.Forms.TextBox();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.chkCopyNonDcfFiles = new System.Windows.Forms.CheckBox();
			this.chkCopyFixed = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.bBrowse = new System.Windows.Forms.Button();
			this.txtCopyPath = new System.Windows.Forms.TextBox();
			this.DispatchTab = new System.Windows.Forms.TabPage();
			this.lstDispatchAction = new System.Windows.Forms.ComboBox();
			this.lDispatchAction = new System.Windows.Forms.Label();
			this.chkUseFileDate = new System.Windows.Forms.CheckBox();
			this.lstRename = new System.Windows.Forms.ComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.bDown = new System.Windows.Forms.Button();
			this.bUp = new System.Windows.Forms.Button();
			this.lstPropertyTags = new System.Windows.Forms.CheckedListBox();
			this.label9 = new System.Windows.Forms.Label();
			this.lstDateFormat = new System.Windows.Forms.ComboBox();
			this.numTimeOffset = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.bBrowseDispatch = new System.Windows.Forms.Button();
			this.txtUserText = new System.Windows.Forms.TextBox();
			this.grpSameFile = new System.Windows.Forms.GroupBox();
			this.chkNoCheckContent = new System.Windows.Forms.RadioButton();
			this.chkCheckContent = new System.Windows.Forms.RadioButton();
			this.txtDispatchPath = new System.Windows.Forms.TextBox();
			this.DoneTab = new System.Windows.Forms.TabPage();
			this.textBox6 = new System.Windows.Forms.TextBox();
			this.chkViewerPassArg = new System.Windows.Forms.CheckBox();
			this.bBrowseViewer = new System.Windows.Forms.Button();
			this.txtViewer = new System.Windows.Forms.TextBox();
			this.chkViewerApp = new System.Windows.Forms.RadioButton();
			this.chkViewerExplorer = new System.Windows.Forms.RadioButton();
			this.chkViewerNone = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.SoundTab = new System.Windows.Forms.TabPage();
			this.txtEndSound = new ObvaDex.SoundFileTextBox();
			this.chkEndSound = new System.Windows.Forms.CheckBox();
			this.txtCopyEndSound = new ObvaDex.SoundFileTextBox();
			this.chkCopyEndSound = new System.Windows.Forms.CheckBox();
			this.txtStartSound = new ObvaDex.SoundFileTextBox();
			this.chkStartSound = new System.Windows.Forms.CheckBox();
			this.txtBackupEndSound = new ObvaDex.SoundFileTextBox();
			this.chkBackupEndSound = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tab.SuspendLayout();
			this.ModeTab.SuspendLayout();
			this.CopyTab.SuspendLayout();
			this.DispatchTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numTimeOffset)).BeginInit();
			this.grpSameFile.SuspendLayout();
			this.DoneTab.SuspendLayout();
			this.SoundTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// chkCD
			// 
			this.chkCD.Location = new System.Drawing.Point(8, 96);
			this.chkCD.Name = "chkCD";
			this.chkCD.Size = new System.Drawing.Size(184, 24);
			this.chkCD.TabIndex = 5;
			this.chkCD.Text = "CD/DVD からもコピーする(&C)";
			// 
			// chkAutoEject
			// 
			this.chkAutoEject.Location = new System.Drawing.Point(8, 248);
			this.chkAutoEject.Name = "chkAutoEject";
			this.chkAutoEject.Size = new System.Drawing.Size(248, 24);
			this.chkAutoEject.TabIndex = 10;
			this.chkAutoEject.Text = "コピーが終わったら、ハードウェアを取り外す(&E)";
			// 
			// bOK
			// 
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOK.Location = new System.Drawing.Point(198, 351);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 1;
			this.bOK.Text = "OK";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(286, 351);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 2;
			this.bCancel.Text = "キャンセル";
			// 
			// tab
			// 
			this.tab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tab.Controls.Add(this.ModeTab);
			this.tab.Controls.Add(this.CopyTab);
			this.tab.Controls.Add(this.DispatchTab);
			this.tab.Controls.Add(this.DoneTab);
			this.tab.Controls.Add(this.SoundTab);
			this.tab.Location = new System.Drawing.Point(8, 8);
			this.tab.Name = "tab";
			this.tab.SelectedIndex = 0;
			this.tab.Size = new System.Drawing.Size(352, 335);
			this.tab.TabIndex = 0;
			// 
			// ModeTab
			// 
			this.ModeTab.Controls.Add(this.chkStartNoCopy);
			this.ModeTab.Controls.Add(this.chkCopyOnStart);
			this.ModeTab.Controls.Add(this.textBox1);
			this.ModeTab.Controls.Add(this.chkModeManual);
			this.ModeTab.Controls.Add(this.chkModeEvent);
			this.ModeTab.Controls.Add(this.chkModeAuto);
			this.ModeTab.Controls.Add(this.textBox2);
			this.ModeTab.Controls.Add(this.textBox3);
			this.ModeTab.Location = new System.Drawing.Point(4, 21);
			this.ModeTab.Name = "ModeTab";
			this.ModeTab.Size = new System.Drawing.Size(344, 294);
			this.ModeTab.TabIndex = 0;
			this.ModeTab.Text = "監視モード";
			// 
			// chkStartNoCopy
			// 
			this.chkStartNoCopy.Location = new System.Drawing.Point(24, 64);
			this.chkStartNoCopy.Name = "chkStartNoCopy";
			this.chkStartNoCopy.Size = new System.Drawing.Size(216, 24);
			this.chkStartNoCopy.TabIndex = 2;
			this.chkStartNoCopy.Text = "起動だけして、コピーは開始しない(&D)";
			// 
			// chkCopyOnStart
			// 
			this.chkCopyOnStart.Location = new System.Drawing.Point(8, 200);
			this.chkCopyOnStart.Name = "chkCopyOnStart";
			this.chkCopyOnStart.Size = new System.Drawing.Size(296, 16);
			this.chkCopyOnStart.TabIndex = 7;
			this.chkCopyOnStart.Text = "起動時にデジタル フィルムが入っていれば、コピーする(&S)";
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox1.Location = new System.Drawing.Point(24, 32);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(304, 32);
			this.textBox1.TabIndex = 1;
			this.textBox1.TabStop = false;
			this.textBox1.Text = "CF などのデジタル フィルムが挿入されたら、自動的にコピーを開始します。";
			// 
			// chkModeManual
			// 
			this.chkModeManual.Location = new System.Drawing.Point(8, 144);
			this.chkModeManual.Name = "chkModeManual";
			this.chkModeManual.Size = new System.Drawing.Size(128, 24);
			this.chkModeManual.TabIndex = 5;
			this.chkModeManual.Text = "マニュアル モード(&M)";
			// 
			// chkModeEvent
			// 
			this.chkModeEvent.Location = new System.Drawing.Point(8, 88);
			this.chkModeEvent.Name = "chkModeEvent";
			this.chkModeEvent.Size = new System.Drawing.Size(136, 24);
			this.chkModeEvent.TabIndex = 3;
			this.chkModeEvent.Text = "起動中監視モード(&R)";
			// 
			// chkModeAuto
			// 
			this.chkModeAuto.Checked = true;
			this.chkModeAuto.Location = new System.Drawing.Point(8, 8);
			this.chkModeAuto.Name = "chkModeAuto";
			this.chkModeAuto.Size = new System.Drawing.Size(128, 24);
			this.chkModeAuto.TabIndex = 0;
			this.chkModeAuto.TabStop = true;
			this.chkModeAuto.Text = "常時監視モード(&A)";
			this.chkModeAuto.CheckedChanged += new System.EventHandler(this.OnModeChanged);
			// 
			// textBox2
			// 
			this.textBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox2.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox2.Location = new System.Drawing.Point(24, 112);
			this.textBox2.Multiline = true;
			this.textBox2.Name = "textBox2";
			this.textBox2.ReadOnly = true;
			this.textBox2.Size = new System.Drawing.Size(304, 32);
			this.textBox2.TabIndex = 4;
			this.textBox2.TabStop = false;
			this.textBox2.Text = "起動中に CF などのデジタル フィルムが挿入されたら、自動的にコピーを開始します。";
			// 
			// textBox3
			// 
			this.textBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox3.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox3.Location = new System.Drawing.Point(24, 168);
			this.textBox3.Multiline = true;
			this.textBox3.Name = "textBox3";
			this.textBox3.ReadOnly = true;
			this.textBox3.Size = new System.Drawing.Size(304, 16);
			this.textBox3.TabIndex = 6;
			this.textBox3.TabStop = false;
			this.textBox3.Text = "メニューから実行したときだけコピーします。";
			// 
			// CopyTab
			// 
			this.CopyTab.Controls.Add(this.chkCopyVerify);
			this.CopyTab.Controls.Add(this.chkRemoveSource);
			this.CopyTab.Controls.Add(this.textBox5);
			this.CopyTab.Controls.Add(this.textBox4);
			this.CopyTab.Controls.Add(this.chkCopyNonDcfFiles);
			this.CopyTab.Controls.Add(this.chkCopyFixed);
			this.CopyTab.Controls.Add(this.label1);
			this.CopyTab.Controls.Add(this.bBrowse);
			this.CopyTab.Controls.Add(this.txtCopyPath);
			this.CopyTab.Controls.Add(this.chkCD);
			this.CopyTab.Controls.Add(this.chkAutoEject);
			this.CopyTab.Location = new System.Drawing.Point(4, 21);
			this.CopyTab.Name = "CopyTab";
			this.CopyTab.Size = new System.Drawing.Size(344, 294);
			this.CopyTab.TabIndex = 1;
			this.CopyTab.Text = "コピー";
			// 
			// chkCopyVerify
			// 
			this.chkCopyVerify.Location = new System.Drawing.Point(8, 48);
			this.chkCopyVerify.Name = "chkCopyVerify";
			this.chkCopyVerify.Size = new System.Drawing.Size(272, 24);
			this.chkCopyVerify.TabIndex = 3;
			this.chkCopyVerify.Text = "コピー後に正しくコピーできたかどうかを確認する(&V)";
			// 
			// chkRemoveSource
			// 
			this.chkRemoveSource.Location = new System.Drawing.Point(8, 72);
			this.chkRemoveSource.Name = "chkRemoveSource";
			this.chkRemoveSource.Size = new System.Drawing.Size(288, 24);
			this.chkRemoveSource.TabIndex = 4;
			this.chkRemoveSource.Text = "コピー後にデジタル フィルム内の画像を削除する(&R)";
			// 
			// textBox5
			// 
			this.textBox5.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox5.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox5.Location = new System.Drawing.Point(24, 144);
			this.textBox5.Multiline = true;
			this.textBox5.Name = "textBox5";
			this.textBox5.ReadOnly = true;
			this.textBox5.Size = new System.Drawing.Size(304, 48);
			this.textBox5.TabIndex = 7;
			this.textBox5.TabStop = false;
			this.textBox5.Text = "Windows 98/Me などで、デジタル フィルムのドライブが「リムーバブル ディスク」と認識されない場合でも、ファイル メニューからコピーできるようにします。";
			// 
			// textBox4
			// 
			this.textBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox4.Cursor = System.Windows.Forms.Cursors.Default;
			this.textBox4.Location = new System.Drawing.Point(24, 216);
			this.textBox4.Multiline = true;
			this.textBox4.Name = "textBox4";
			this.textBox4.ReadOnly = true;
			this.textBox4.Size = new System.Drawing.Size(304, 32);
			this.textBox4.TabIndex = 9;
			this.textBox4.TabStop = false;
			this.textBox4.Text = "動画などが DCF 規格以外で保存されている場合に、これをチェックするとコピーします。それらのファイルの振り分けはできません。";
			// 
			// chkCopyNonDcfFiles
			// 
			this.chkCopyNonDcfFiles.Location = new System.Drawing.Point(8, 192);
			this.chkCopyNonDcfFiles.Name = "chkCopyNonDcfFiles";
			this.chkCopyNonDcfFiles.Size = new System.Drawing.Size(320, 24);
			this.chkCopyNonDcfFiles.TabIndex = 8;
			this.chkCopyNonDcfFiles.Text = "DCF メディア内の DCF に適合しないファイルもコピーする(&N)";
			// 
			// chkCopyFixed
			// 
			this.chkCopyFixed.Location = new System.Drawing.Point(8, 120);
			this.chkCopyFixed.Name = "chkCopyFixed";
			this.chkCopyFixed.Size = new System.Drawing.Size(312, 24);
			this.chkCopyFixed.TabIndex = 6;
			this.chkCopyFixed.Text = "[ローカル ディスク] と認識されているディスクもコピーする(&F)";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "コピー先のフォルダ(&F) :";
			// 
			// bBrowse
			// 
			this.bBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.bBrowse.Location = new System.Drawing.Point(272, 24);
			this.bBrowse.Name = "bBrowse";
			this.bBrowse.Size = new System.Drawing.Size(64, 23);
			this.bBrowse.TabIndex = 2;
			this.bBrowse.Text = "参照(&B)...";
			this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// txtCopyPath
			// 
			this.txtCopyPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtCopyPath.Location = new System.Drawing.Point(8, 24);
			this.txtCopyPath.Name = "txtCopyPath";
			this.txtCopyPath.Size = new System.Drawing.Size(258, 19);
			this.txtCopyPath.TabIndex = 1;
			this.txtCopyPath.Text = "";
			// 
			// DispatchTab
			// 
			this.DispatchTab.Controls.Add(this.lstDispatchAction);
			this.DispatchTab.Controls.Add(this.lDispatchAction);
			this.DispatchTab.Controls.Add(this.chkUseFileDate);
			this.DispatchTab.Controls.Add(this.lstRename);
			this.DispatchTab.Controls.Add(this.label10);
			this.DispatchTab.Controls.Add(this.bDown);
			this.DispatchTab.Controls.Add(this.bUp);
			this.DispatchTab.Controls.Add(this.lstPropertyTags);
			this.DispatchTab.Controls.Add(this.label9);
			this.DispatchTab.Controls.Add(this.lstDateFormat);
			this.DispatchTab.Controls.Add(this.numTimeOffset);
			this.DispatchTab.Controls.Add(this.label3);
			this.DispatchTab.Controls.Add(this.label2);
			this.DispatchTab.Controls.Add(this.bBrowseDispatch);
			this.DispatchTab.Controls.Add(this.txtUserText);
			this.DispatchTab.Controls.Add(this.grpSameFile);
			this.DispatchTab.Controls.Add(this.txtDispatchPath);
			this.DispatchTab.Location = new System.Drawing.Point(4, 21);
			this.DispatchTab.Name = "DispatchTab";
			this.DispatchTab.Size = new System.Drawing.Size(344, 310);
			this.DispatchTab.TabIndex = 2;
			this.DispatchTab.Text = "振り分け";
			// 
			// lstDispatchAction
			// 
			this.lstDispatchAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstDispatchAction.Items.AddRange(new object[] {
																   "コピーと振り分けを平行して実行する\tCopyAndDispatch",
																   "コピーが終わったら、自動的に振り分けを開始する\tCopyAndThenDispatch",
																   "コピーだけして、後で手動で振り分ける\tCopyOnly",
																   "フォルダー構造をそのままコピーだけする\tCopyStructure"});
			this.lstDispatchAction.Location = new System.Drawing.Point(72, 8);
			this.lstDispatchAction.Name = "lstDispatchAction";
			this.lstDispatchAction.Size = new System.Drawing.Size(264, 20);
			this.lstDispatchAction.TabIndex = 1;
			this.lstDispatchAction.SelectedIndexChanged += new System.EventHandler(this.OnAutoDispatchChanged);
			// 
			// lDispatchAction
			// 
			this.lDispatchAction.Location = new System.Drawing.Point(8, 8);
			this.lDispatchAction.Name = "lDispatchAction";
			this.lDispatchAction.Size = new System.Drawing.Size(56, 23);
			this.lDispatchAction.TabIndex = 0;
			this.lDispatchAction.Text = "動作(&A) :";
			this.lDispatchAction.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chkUseFileDate
			// 
			this.chkUseFileDate.Location = new System.Drawing.Point(8, 152);
			this.chkUseFileDate.Name = "chkUseFileDate";
			this.chkUseFileDate.Size = new System.Drawing.Size(288, 24);
			this.chkUseFileDate.TabIndex = 11;
			this.chkUseFileDate.Text = "EXIF 情報がない場合、ファイルの日付を使用する(&E)";
			// 
			// lstRename
			// 
			this.lstRename.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstRename.Items.AddRange(new object[] {
														   "ファイル名を変更しない\t{0}",
														   "撮影時刻（時分秒）に変更する\t{1:HHmmss}",
														   "撮影日時（日 時分秒）に変更する\t{1:dd HHmmss}",
														   "撮影日時（月日 時分秒）に変更する\t{1:MMdd HHmmss}",
														   "撮影日時（年月日 時分秒）に変更する\t{1:yyyyMMdd HHmmss}",
														   "撮影日時（日_時分秒）に変更する\t{1:dd_HHmmss}",
														   "撮影日時（月日_時分秒）に変更する\t{1:MMdd_HHmmss}",
														   "撮影日時（年月日_時分秒）に変更する\t{1:yyyyMMdd_HHmmss}",
														   "元のファイル名に撮影時刻を付加する\t{0} {1:HHmmss}",
														   "撮影時刻に元のファイル名を付加する\t{1:HHmmss} {0}",
														   "<ユーザ設定...>\t"});
			this.lstRename.Location = new System.Drawing.Point(120, 200);
			this.lstRename.Name = "lstRename";
			this.lstRename.Size = new System.Drawing.Size(216, 20);
			this.lstRename.TabIndex = 15;
			this.lstRename.MaxDropDownItems = 11;
			this.lstRename.SelectedIndexChanged += new System.EventHandler(this.OnRenameFormatChanged);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(8, 200);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(112, 16);
			this.label10.TabIndex = 14;
			this.label10.Text = "ファイル名の変更 (&R) :";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// bDown
			// 
			this.bDown.Location = new System.Drawing.Point(248, 72);
			this.bDown.Name = "bDown";
			this.bDown.Size = new System.Drawing.Size(88, 23);
			this.bDown.TabIndex = 6;
			this.bDown.Text = "ひとつ下へ(&D)";
			this.bDown.Click += new System.EventHandler(this.bDown_Click);
			// 
			// bUp
			// 
			this.bUp.Location = new System.Drawing.Point(248, 32);
			this.bUp.Name = "bUp";
			this.bUp.Size = new System.Drawing.Size(88, 23);
			this.bUp.TabIndex = 5;
			this.bUp.Text = "ひとつ上へ(&U)";
			this.bUp.Click += new System.EventHandler(this.bUp_Click);
			// 
			// lstPropertyTags
			// 
			this.lstPropertyTags.Location = new System.Drawing.Point(8, 32);
			this.lstPropertyTags.Name = "lstPropertyTags";
			this.lstPropertyTags.Size = new System.Drawing.Size(232, 60);
			this.lstPropertyTags.TabIndex = 4;
			this.lstPropertyTags.SelectedIndexChanged += new System.EventHandler(this.OnSelectedPropertyTagChanged);
			this.lstPropertyTags.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheck);
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 104);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(88, 23);
			this.label9.TabIndex = 7;
			this.label9.Text = "日付の書式(&F) :";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lstDateFormat
			// 
			this.lstDateFormat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstDateFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstDateFormat.Items.AddRange(new object[] {
															   "年月日\tyyyyMMdd",
															   "年月日 (年は下二桁)\tyyMMdd",
															   "年-月-日\tyyyy-MM-dd",
															   "年-月\tyyyy-MM",
															   "年, 月, 日 それぞれのフォルダを作る\tyyyy\\\\MM\\\\dd",
															   "年, 月 それぞれのフォルダを作る\tyyyy\\\\MM",
															   "<ユーザ設定...>\t"});
			this.lstDateFormat.Location = new System.Drawing.Point(120, 104);
			this.lstDateFormat.Name = "lstDateFormat";
			this.lstDateFormat.Size = new System.Drawing.Size(216, 20);
			this.lstDateFormat.TabIndex = 8;
			this.lstDateFormat.SelectedIndexChanged += new System.EventHandler(this.OnDateFormatChanged);
			// 
			// numTimeOffset
			// 
			this.numTimeOffset.Location = new System.Drawing.Point(120, 128);
			this.numTimeOffset.Maximum = new System.Decimal(new int[] {
																		  23,
																		  0,
																		  0,
																		  0});
			this.numTimeOffset.Minimum = new System.Decimal(new int[] {
																		  23,
																		  0,
																		  0,
																		  -2147483648});
			this.numTimeOffset.Name = "numTimeOffset";
			this.numTimeOffset.Size = new System.Drawing.Size(40, 19);
			this.numTimeOffset.TabIndex = 10;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 128);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(104, 23);
			this.label3.TabIndex = 9;
			this.label3.Text = "日付変更時刻(&O) :";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 176);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 23);
			this.label2.TabIndex = 12;
			this.label2.Text = "任意の文字列(&T) :";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// bBrowseDispatch
			// 
			this.bBrowseDispatch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bBrowseDispatch.Location = new System.Drawing.Point(272, 8);
			this.bBrowseDispatch.Name = "bBrowseDispatch";
			this.bBrowseDispatch.Size = new System.Drawing.Size(64, 23);
			this.bBrowseDispatch.TabIndex = 3;
			this.bBrowseDispatch.Text = "参照(&B)...";
			this.bBrowseDispatch.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// txtUserText
			// 
			this.txtUserText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserText.Location = new System.Drawing.Point(120, 176);
			this.txtUserText.Name = "txtUserText";
			this.txtUserText.Size = new System.Drawing.Size(216, 19);
			this.txtUserText.TabIndex = 13;
			this.txtUserText.Text = "";
			// 
			// grpSameFile
			// 
			this.grpSameFile.Controls.Add(this.chkNoCheckContent);
			this.grpSameFile.Controls.Add(this.chkCheckContent);
			this.grpSameFile.Location = new System.Drawing.Point(8, 224);
			this.grpSameFile.Name = "grpSameFile";
			this.grpSameFile.Size = new System.Drawing.Size(328, 80);
			this.grpSameFile.TabIndex = 16;
			this.grpSameFile.TabStop = false;
			this.grpSameFile.Text = "同じファイル名があった場合";
			// 
			// chkNoCheckContent
			// 
			this.chkNoCheckContent.Location = new System.Drawing.Point(8, 48);
			this.chkNoCheckContent.Name = "chkNoCheckContent";
			this.chkNoCheckContent.Size = new System.Drawing.Size(208, 24);
			this.chkNoCheckContent.TabIndex = 1;
			this.chkNoCheckContent.Text = "連番でファイル名を付ける(&S)";
			// 
			// chkCheckContent
			// 
			this.chkCheckContent.Location = new System.Drawing.Point(8, 16);
			this.chkCheckContent.Name = "chkCheckContent";
			this.chkCheckContent.Size = new System.Drawing.Size(312, 32);
			this.chkCheckContent.TabIndex = 0;
			this.chkCheckContent.Text = "ファイルの中身を確認して、同じなら削除し、違えば連番でファイル名を付ける(&C)";
			// 
			// txtDispatchPath
			// 
			this.txtDispatchPath.Location = new System.Drawing.Point(8, 8);
			this.txtDispatchPath.Name = "txtDispatchPath";
			this.txtDispatchPath.Size = new System.Drawing.Size(256, 19);
			this.txtDispatchPath.TabIndex = 2;
			this.txtDispatchPath.Text = "";
			// 
			// DoneTab
			// 
			this.DoneTab.Controls.Add(this.textBox6);
			this.DoneTab.Controls.Add(this.chkViewerPassArg);
			this.DoneTab.Controls.Add(this.bBrowseViewer);
			this.DoneTab.Controls.Add(this.txtViewer);
			this.DoneTab.Controls.Add(this.chkViewerApp);
			this.DoneTab.Controls.Add(this.chkViewerExplorer);
			this.DoneTab.Controls.Add(this.chkViewerNone);
			this.DoneTab.Controls.Add(this.label4);
			this.DoneTab.Location = new System.Drawing.Point(4, 21);
			this.DoneTab.Name = "DoneTab";
			this.DoneTab.Size = new System.Drawing.Size(344, 294);
			this.DoneTab.TabIndex = 3;
			this.DoneTab.Text = "アプリ起動";
			// 
			// textBox6
			// 
			this.textBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox6.Location = new System.Drawing.Point(40, 144);
			this.textBox6.Multiline = true;
			this.textBox6.Name = "textBox6";
			this.textBox6.ReadOnly = true;
			this.textBox6.Size = new System.Drawing.Size(288, 32);
			this.textBox6.TabIndex = 7;
			this.textBox6.TabStop = false;
			this.textBox6.Text = "通常チェックしておきます。アプリを正常に起動できない場合、チェックを外すと起動できることがあります。";
			// 
			// chkViewerPassArg
			// 
			this.chkViewerPassArg.Location = new System.Drawing.Point(24, 120);
			this.chkViewerPassArg.Name = "chkViewerPassArg";
			this.chkViewerPassArg.Size = new System.Drawing.Size(192, 24);
			this.chkViewerPassArg.TabIndex = 6;
			this.chkViewerPassArg.Text = "コピー先フォルダを引数で渡す(&P)";
			// 
			// bBrowseViewer
			// 
			this.bBrowseViewer.Location = new System.Drawing.Point(272, 96);
			this.bBrowseViewer.Name = "bBrowseViewer";
			this.bBrowseViewer.Size = new System.Drawing.Size(64, 23);
			this.bBrowseViewer.TabIndex = 5;
			this.bBrowseViewer.Text = "参照(&B)...";
			this.bBrowseViewer.Click += new System.EventHandler(this.bBrowseViewer_Click);
			// 
			// txtViewer
			// 
			this.txtViewer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtViewer.Location = new System.Drawing.Point(24, 96);
			this.txtViewer.Name = "txtViewer";
			this.txtViewer.Size = new System.Drawing.Size(240, 19);
			this.txtViewer.TabIndex = 4;
			this.txtViewer.Text = "";
			// 
			// chkViewerApp
			// 
			this.chkViewerApp.Location = new System.Drawing.Point(8, 72);
			this.chkViewerApp.Name = "chkViewerApp";
			this.chkViewerApp.Size = new System.Drawing.Size(208, 24);
			this.chkViewerApp.TabIndex = 3;
			this.chkViewerApp.Text = "特定のアプリケーションを起動する(&A)";
			this.chkViewerApp.CheckedChanged += new System.EventHandler(this.chkViewer_CheckedChanged);
			// 
			// chkViewerExplorer
			// 
			this.chkViewerExplorer.Location = new System.Drawing.Point(8, 48);
			this.chkViewerExplorer.Name = "chkViewerExplorer";
			this.chkViewerExplorer.Size = new System.Drawing.Size(168, 24);
			this.chkViewerExplorer.TabIndex = 2;
			this.chkViewerExplorer.Text = "エクスプローラで表示する(&E)";
			this.chkViewerExplorer.CheckedChanged += new System.EventHandler(this.chkViewer_CheckedChanged);
			// 
			// chkViewerNone
			// 
			this.chkViewerNone.Checked = true;
			this.chkViewerNone.Location = new System.Drawing.Point(8, 24);
			this.chkViewerNone.Name = "chkViewerNone";
			this.chkViewerNone.TabIndex = 1;
			this.chkViewerNone.TabStop = true;
			this.chkViewerNone.Text = "何もしない(&N)";
			this.chkViewerNone.CheckedChanged += new System.EventHandler(this.chkViewer_CheckedChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 8);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(152, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "コピー/振り分けが完了したら";
			// 
			// SoundTab
			// 
			this.SoundTab.Controls.Add(this.txtEndSound);
			this.SoundTab.Controls.Add(this.txtCopyEndSound);
			this.SoundTab.Controls.Add(this.txtStartSound);
			this.SoundTab.Controls.Add(this.txtBackupEndSound);
			this.SoundTab.Controls.Add(this.chkBackupEndSound);
			this.SoundTab.Controls.Add(this.chkEndSound);
			this.SoundTab.Controls.Add(this.chkCopyEndSound);
			this.SoundTab.Controls.Add(this.chkStartSound);
			this.SoundTab.Controls.Add(this.label7);
			this.SoundTab.Location = new System.Drawing.Point(4, 21);
			this.SoundTab.Name = "SoundTab";
			this.SoundTab.Size = new System.Drawing.Size(344, 294);
			this.SoundTab.TabIndex = 4;
			this.SoundTab.Text = "サウンド";
			// 
			// txtEndSound
			// 
			this.txtEndSound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtEndSound.EnableControl = this.chkEndSound;
			this.txtEndSound.Location = new System.Drawing.Point(152, 96);
			this.txtEndSound.Name = "txtEndSound";
			this.txtEndSound.Size = new System.Drawing.Size(184, 23);
			this.txtEndSound.TabIndex = 6;
			// 
			// chkEndSound
			// 
			this.chkEndSound.Location = new System.Drawing.Point(8, 96);
			this.chkEndSound.Name = "chkEndSound";
			this.chkEndSound.Size = new System.Drawing.Size(96, 16);
			this.chkEndSound.TabIndex = 5;
			this.chkEndSound.Text = "終了時(&E) :";
			// 
			// txtCopyEndSound
			// 
			this.txtCopyEndSound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtCopyEndSound.EnableControl = this.chkCopyEndSound;
			this.txtCopyEndSound.Location = new System.Drawing.Point(152, 64);
			this.txtCopyEndSound.Name = "txtCopyEndSound";
			this.txtCopyEndSound.Size = new System.Drawing.Size(184, 23);
			this.txtCopyEndSound.TabIndex = 4;
			// 
			// chkCopyEndSound
			// 
			this.chkCopyEndSound.Location = new System.Drawing.Point(8, 64);
			this.chkCopyEndSound.Name = "chkCopyEndSound";
			this.chkCopyEndSound.Size = new System.Drawing.Size(120, 16);
			this.chkCopyEndSound.TabIndex = 3;
			this.chkCopyEndSound.Text = "コピー終了時(&C) :";
			// 
			// txtStartSound
			// 
			this.txtStartSound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtStartSound.EnableControl = this.chkStartSound;
			this.txtStartSound.Location = new System.Drawing.Point(152, 32);
			this.txtStartSound.Name = "txtStartSound";
			this.txtStartSound.Size = new System.Drawing.Size(184, 23);
			this.txtStartSound.TabIndex = 2;
			// 
			// chkStartSound
			// 
			this.chkStartSound.Location = new System.Drawing.Point(8, 32);
			this.chkStartSound.Name = "chkStartSound";
			this.chkStartSound.Size = new System.Drawing.Size(96, 16);
			this.chkStartSound.TabIndex = 1;
			this.chkStartSound.Text = "開始時(&S) :";
			// 
			// txtBackupEndSound
			// 
			this.txtBackupEndSound.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtBackupEndSound.EnableControl = this.chkBackupEndSound;
			this.txtBackupEndSound.Location = new System.Drawing.Point(152, 128);
			this.txtBackupEndSound.Name = "txtBackupEndSound";
			this.txtBackupEndSound.Size = new System.Drawing.Size(184, 23);
			this.txtBackupEndSound.TabIndex = 8;
			// 
			// chkBackupEndSound
			// 
			this.chkBackupEndSound.Location = new System.Drawing.Point(8, 128);
			this.chkBackupEndSound.Name = "chkBackupEndSound";
			this.chkBackupEndSound.Size = new System.Drawing.Size(144, 16);
			this.chkBackupEndSound.TabIndex = 7;
			this.chkBackupEndSound.Text = "バックアップ終了時(&B) :";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(232, 16);
			this.label7.TabIndex = 0;
			this.label7.Text = "それぞれのサウンドを指定してください。";
			// 
			// OptionDialog
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(370, 383);
			this.Controls.Add(this.tab);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "設定";
			this.Load += new System.EventHandler(this.OnLoad);
			this.tab.ResumeLayout(false);
			this.ModeTab.ResumeLayout(false);
			this.CopyTab.ResumeLayout(false);
			this.DispatchTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numTimeOffset)).EndInit();
			this.grpSameFile.ResumeLayout(false);
			this.DoneTab.ResumeLayout(false);
			this.SoundTab.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnLoad(object sender, System.EventArgs e)
		{
			Options options = this.Options;

			if (options.AutoStart)
			{
				chkModeAuto.Checked = true;
			}
			else if (options.HandleEvent)
			{
				chkModeEvent.Checked = true;
			}
			else
			{
				chkModeManual.Checked = true;
			}
			// The inverse of bOK_Click's rule. For example, AutoStart true with HandleEvent false
			// checks both auto and start-no-copy, and OK then recomputes HandleEvent as false
			// again.
			chkStartNoCopy.Checked = !options.HandleEvent;
			chkCopyOnStart.Checked = options.CopyOnStart;

			txtPath.Text = options.CopyPath;
			chkCopyVerify.Checked = options.CopyVerify;
			chkRemoveSource.Checked = options.RemoveSource;
			chkCD.Checked = options.CopyCD;
			chkCopyFixed.Checked = options.CopyFixedDrive;
			chkCopyNonDcfFiles.Checked = options.CopyNonDcfFiles;
			chkAutoEject.Checked = options.AutoEject;
			// Win32Windows is the Windows 9x platform family; the eject option is hidden there.
			chkAutoEject.Visible = (Environment.OSVersion.Platform != PlatformID.Win32Windows);

			if (DispatchDirectories != null)
			{
				SetDispatchDirectories();
			}
			PropertyTags tags = options.PropertyTags;

			NameValuePair.Create(lstDispatchAction, options.CopyDispatchMode);
			NameValuePair.Create(lstDateFormat, tags.DateFormat);
			numTimeOffset.Value = tags.TimeOffset;
			chkUseFileDate.Checked = options.UseFileDate;
			txtUserText.Text = tags.UserText;
			NameValuePair.Create(lstRename, tags.FileNameFormat);
			// Run after the combos are filled; with a null argument it reads only the current
			// check states to enable the date and user-text fields.
			OnItemCheck(null, null);

			if (options.CheckContents)
			{
				chkCheckContent.Checked = true;
			}
			else
			{
				chkNoCheckContent.Checked = true;
			}

			// Skipped in DispatchOnly mode, where the action combo is hidden and the tag list
			// keeps the enabled state it had from the designer.
			if (_mode != OptionMode.DispatchOnly)
			{
				OnAutoDispatchChanged(null, null);
			}

			// 写真ビューア
			string viewer = options.Viewer;
			// Null or empty means no viewer, and "explorer" matches in any letter case; bOK_Click
			// writes "" or "Explorer" back, so the choice survives a round trip.
			if (viewer == null || viewer.Length == 0)
			{
				chkViewerNone.Checked = true;
			}
			else if (viewer.ToLower() == "explorer")
			{
				chkViewerExplorer.Checked = true;
			}
			else
			{
				chkViewerApp.Checked = true;
				txtViewer.Text = viewer;
			}
			chkViewerPassArg.Checked = options.ViewerPassArg;
			// Called directly so the viewer path, browse and pass-arg controls match the radio
			// button just checked.
			this.chkViewer_CheckedChanged(null, null);

			// サウンド
			this.txtStartSound.Text = options.StartSound;
			this.txtCopyEndSound.Text = options.CopyEndSound;
			this.txtEndSound.Text = options.EndSound;
			this.txtBackupEndSound.Text = options.BackupEndSound;
		}

		/// <summary>
		/// Valid only in DispatchOnly mode. Merges dirs into the list and skips exact string
		/// duplicates, so {"A"} plus {"A","B"} gives {"A","B"}. The lock is taken on the array held
		/// at entry while the merged copy is built.
		/// </summary>
		public void AddDirectories(string[] dirs)
		{
			if (Mode != OptionMode.DispatchOnly)
			{
				throw new InvalidOperationException("AddDirectories to non-Dispatch dialog");
			}

			if (DispatchDirectories == null)
			{
				DispatchDirectories = new string[0];
			}

			lock (DispatchDirectories)
			{
				ArrayList dirList = new ArrayList(DispatchDirectories);
				foreach (string dir in dirs)
				{
					if (dirList.IndexOf(dir) < 0)
					{
						dirList.Add(dir);
					}
				}
				DispatchDirectories = (string[])dirList.ToArray(typeof(string));
			}

			SetDispatchDirectories();
		}

		private void SetDispatchDirectories()
		{
			if (DispatchDirectories == null)
			{
				throw new ArgumentNullException("DispatchDirectories");
			}
			// Wraps each directory in quotes and separates them with a space, so {C:\a, D:\b}
			// shows as "C:\a" "D:\b". The box is then read-only and browsing is disabled.
			this.txtDispatchPath.Text = "\"" + String.Join("\" \"", DispatchDirectories) + "\"";
			this.txtDispatchPath.ReadOnly = true;
			this.bBrowseDispatch.Enabled = false;
		}

		/// <summary>
		/// bOK has no DialogResult set in the designer, so the assignment at the end is the only
		/// way this dialog closes with OK. Each combo cast requires a selected item.
		/// </summary>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			Options options = this.Options;

			options.AutoStart = chkModeAuto.Checked;
			// Event mode always handles events, and auto mode does so unless start-no-copy is
			// checked; manual mode gives false.
			options.HandleEvent = chkModeEvent.Checked
				|| chkModeAuto.Checked && !chkStartNoCopy.Checked;
			options.CopyOnStart = this.chkCopyOnStart.Checked;

			// Skipped when directories were supplied, because the path box then shows the quoted
			// list and not a copy path.
			if (DispatchDirectories == null)
			{
				options.CopyPath = this.txtPath.Text;
			}

			// コピー
			options.CopyVerify = chkCopyVerify.Checked;
			options.RemoveSource = chkRemoveSource.Checked;
			options.CopyCD = chkCD.Checked;
			options.CopyFixedDrive = chkCopyFixed.Checked;
			options.CopyNonDcfFiles = chkCopyNonDcfFiles.Checked;
			options.AutoEject = chkAutoEject.Checked;

			// 振り分け
			PropertyTags tags = options.PropertyTags;
			tags.Update(lstPropertyTags);

			options.CopyDispatchMode = (CopyDispatchMode)((NameValuePair)lstDispatchAction.SelectedItem).Value;
			tags.DateFormat = (string)((NameValuePair)lstDateFormat.SelectedItem).Value;
			tags.TimeOffset = (int)numTimeOffset.Value;
			options.UseFileDate = chkUseFileDate.Checked;
			tags.UserText = txtUserText.Text;
			tags.FileNameFormat = (string)((NameValuePair)lstRename.SelectedItem).Value;
			options.CheckContents = chkCheckContent.Checked;

			// 写真ビューア
			if (chkViewerNone.Checked)
			{
				options.Viewer = "";
			}
			else if (chkViewerExplorer.Checked)
			{
				options.Viewer = "Explorer";
			}
			else
			{
				options.Viewer = txtViewer.Text;
			}
			options.ViewerPassArg = chkViewerPassArg.Checked;
			options.StartSound = this.txtStartSound.EnabledText;
			options.CopyEndSound = this.txtCopyEndSound.EnabledText;
			options.EndSound = this.txtEndSound.EnabledText;
			options.BackupEndSound = this.txtBackupEndSound.EnabledText;
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Hooked only to chkModeAuto, whose CheckedChanged fires on both checking and unchecking,
		/// so a switch to either of the other modes also updates this.
		/// </summary>
		private void OnModeChanged(object sender, System.EventArgs e)
		{
			this.chkStartNoCopy.Enabled = chkModeAuto.Checked;
		}

		/// <summary>
		/// Both browse buttons share this handler, and the sender picks the box; the text returned
		/// by Options.ChangeCopyPath replaces that box's contents.
		/// </summary>
		private void bBrowse_Click(object sender, EventArgs e)
		{
			bool isCopyPath = (sender == bBrowse);
			TextBox pathBox = (sender == bBrowse ? txtCopyPath : txtDispatchPath);

			pathBox.Text = Options.ChangeCopyPath(this, isCopyPath, pathBox.Text);
		}

		/// <summary>
		/// DispatchOnly mode always enables; otherwise only CopyAndDispatch and CopyAndThenDispatch
		/// do, while CopyOnly and CopyStructure disable. The two handlers are re-run after Enabled
		/// is set because both read lstPropertyTags.Enabled.
		/// </summary>
		private void OnAutoDispatchChanged(object sender, System.EventArgs e)
		{
			bool isEnable = (Mode == OptionMode.DispatchOnly);
			if (!isEnable)
			{
				CopyDispatchMode mode = (CopyDispatchMode)((NameValuePair)lstDispatchAction.SelectedItem).Value;
				switch (mode)
				{
					case CopyDispatchMode.CopyAndDispatch:
					case CopyDispatchMode.CopyAndThenDispatch:
						isEnable = true;
						break;
				}
			}

			lstPropertyTags.Enabled = isEnable;
			OnItemCheck(null, null);
			OnSelectedPropertyTagChanged(null, null);
			lstRename.Enabled = isEnable;
			grpSameFile.Enabled = isEnable;
		}

		private void OnSelectedPropertyTagChanged(object sender, System.EventArgs e)
		{
			CheckedListBox list = lstPropertyTags;
			bool enabled = list.Enabled;
			int index = list.SelectedIndex;
			// With nothing selected (index -1), Up is disabled, and Down is enabled whenever the
			// list has items; OnPropertyTagUpDown ignores that case.
			bUp.Enabled = enabled && index > 0;
			bDown.Enabled = enabled && index < list.Items.Count - 1;
		}

		private void bUp_Click(object sender, System.EventArgs e)
		{
			OnPropertyTagUpDown(-1);
		}

		private void bDown_Click(object sender, System.EventArgs e)
		{
			OnPropertyTagUpDown(1);
		}

		/// <summary>
		/// Moves by inserting a copy and then removing the original. Moving down from index 1 in
		/// [A,B,C]: dst becomes 3, giving [A,B,C,B], and removing at 1 leaves [A,C,B]. Moving up
		/// from index 2: inserting at 1 gives [A,C,B,C], org shifts to 3, and removing there leaves
		/// [A,C,B].
		/// </summary>
		private void OnPropertyTagUpDown(int delta)
		{
			CheckedListBox list = lstPropertyTags;
			int org = list.SelectedIndex;
			int dst = org + delta;
			if (org < 0 || dst < 0 || dst >= list.Items.Count)
			{
				return;
			}

			object item = list.Items[org];
			if (dst > org)
			{
				// Add 1 for the position before dst+1
				++dst;
			}

			// The check state is copied onto the inserted item before the original is removed.
			bool isChecked = list.GetItemChecked(org);
			list.BeginUpdate();
			list.Items.Insert(dst, item);
			list.SetItemChecked(dst, isChecked);
			list.SelectedIndex = dst;
			if (org > dst)
			{
				// Add org by 1 because of insertion.
				++org;
			}
			list.Items.RemoveAt(org);
			list.EndUpdate();
		}

		/// <summary>
		/// ItemCheck fires before the state changes, so for the item being toggled e.NewValue is
		/// used instead of GetItemChecked. With a null argument only the current states are read,
		/// and when the list is disabled both flags stay false.
		/// </summary>
		private void OnItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			bool hasDateTime = false;
			bool hasUser = false;
			CheckedListBox list = lstPropertyTags;
			if (list.Enabled)
			{
				int count = lstPropertyTags.Items.Count;
				for (int index = 0; index < count; ++index)
				{
					PropertyTags.PropertyTagEntry entry =
						(PropertyTags.PropertyTagEntry)list.Items[index];
					if (e != null
						&& e.Index == index)
					{
						if (e.NewValue != CheckState.Checked)
						{
							continue;
						}
					}
					else
					{
						if (!list.GetItemChecked(index))
						{
							continue;
						}
					}
					// Selected
					if (entry.Id == PropertyTags.PropertyTag.UserText)
					{
						hasUser = true;
					}
					else if (entry.Type == typeof(DateTime))
					{
						hasDateTime = true;
					}
				}
			}

			lstDateFormat.Enabled = numTimeOffset.Enabled =
				chkUseFileDate.Enabled = hasDateTime;
			txtUserText.Enabled = hasUser;
		}

		private void OnDateFormatChanged(object sender, System.EventArgs e)
		{
			string fmt = (string)((NameValuePair)lstDateFormat.SelectedItem).Value;
			// An empty value marks the user-setting entry. The editor starts from the last chosen
			// format, or from the saved one if none was chosen, and its result is then selected in
			// the combo.
			if (fmt == "")
			{
				fmt = LastDateFormat;
				if (fmt == null)
				{
					fmt = Options.PropertyTags.DateFormat;
				}

				fmt = CustomFormatForm.EditFormatString(this, fmt,
					"{0:",
					"}",
					"年を表すには y を使います。yyyy で四桁の年になります。\r\n"
					+ "月を表すには M を使います。M で一桁、MM で二桁の月になります。\r\n"
					+ "同様に日は d、時は H、分は m、秒は s を使います。\r\n"
					+ "小文字の h は 12 時間制での時を表し、tt で午前か午後かを表します。\r\n\r\n"
					+ "階層のあるフォルダを作る場合には、\\\\ と \\ を二つ続けます。",
					DateTime.Now);
				NameValuePair.Create(lstDateFormat, fmt);
			}
			this.LastDateFormat = fmt;
		}
		
		private void OnRenameFormatChanged(object sender, System.EventArgs e)
		{
			string fmt = (string)((NameValuePair)lstRename.SelectedItem).Value;
			// Same flow as the date format, but the editor receives an empty prefix, ".JPG" as the
			// suffix, and a sample file name.
			if (fmt == "")
			{
				fmt = LastRenameFormat;
				if (fmt == null)
				{
					fmt = Options.PropertyTags.FileNameFormat;
				}

				fmt = CustomFormatForm.EditFormatString(this, fmt,
					"",
					".JPG",
					"元のファイル名には、{0} を使います。\r\n\r\n"
					+ "撮影日付には、{1:書式} を使います。\r\n"
					+ "書式の部分で年を表すには y を使います。yyyy で四桁の年になります。\r\n"
					+ "月を表すには M を使います。M で一桁、MM で二桁の月になります。\r\n"
					+ "同様に日は d、時は H、分は m、秒は s を使います。\r\n"
					+ "小文字の h は 12 時間制での時を表し、tt で午前か午後かを表します。",
					"IMG_1127",
					DateTime.Now);
				NameValuePair.Create(lstRename, fmt);
			}
			this.LastRenameFormat = fmt;
		}

		/// <summary>
		/// All three viewer radio buttons share this handler; the path, browse and pass-arg
		/// controls are enabled only for the application choice.
		/// </summary>
		private void chkViewer_CheckedChanged(object sender, System.EventArgs e)
		{
			this.txtViewer.Enabled = this.bBrowseViewer.Enabled = 
				this.chkViewerPassArg.Enabled = chkViewerApp.Checked;
		}

		private void bBrowseViewer_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			ofd.DefaultExt = "exe";
			ofd.Filter = "アプリケーション (*.exe)|*.exe|すべてのファイル (*.*)|*.*";
			// The dialog is disposed on both the cancel path and the success path; cancelling
			// leaves txtViewer unchanged.
			if (ofd.ShowDialog() != DialogResult.OK)
			{
				ofd.Dispose();
				return;
			}
			txtViewer.Text = ofd.FileName;
			ofd.Dispose();
		}

		public enum OptionMode
		{
			Normal,
			DispatchOnly	// コピーはしないよ、振り分けするだけ
		}
	}
}
