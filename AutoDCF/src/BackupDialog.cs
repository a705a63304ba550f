/*
 * The backup dialog: the folder to back up (Source, CopyPath at first) and the list of backup
 * folders, which is Options.BackupPath and is saved on OK.
 */
using System;
using System.IO;
using System.Windows.Forms;

using GlueW32;
using ObvaDex;

namespace AutoDCF
{
	public class BackupDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtSource;
		private System.Windows.Forms.Button bBrowse;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lstDestinations;
		private System.Windows.Forms.Button bAdd;
		private System.Windows.Forms.Button bRemove;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;

		private Options Options;

		public BackupDialog(Options options)
		{
			InitializeComponent();

			Options = options;
			txtSource.Text = options.CopyPath;
			if (options.BackupPath != null)
				lstDestinations.Items.AddRange(options.BackupPath);
			OnSelectedDestinationChanged(null, null);
		}

		/// <summary>
		/// バックアップ元のフォルダ
		/// </summary>
		public string Source
		{
			get { return txtSource.Text; }
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtSource = new System.Windows.Forms.TextBox();
			this.bBrowse = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.lstDestinations = new System.Windows.Forms.ListBox();
			this.bAdd = new System.Windows.Forms.Button();
			this.bRemove = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(240, 16);
			this.label1.Text = "バックアップするフォルダ(&S) :";
			// 
			// txtSource
			// 
			this.txtSource.Location = new System.Drawing.Point(8, 24);
			this.txtSource.Name = "txtSource";
			this.txtSource.Size = new System.Drawing.Size(258, 19);
			this.txtSource.TabIndex = 1;
			// 
			// bBrowse
			// 
			this.bBrowse.Location = new System.Drawing.Point(272, 24);
			this.bBrowse.Name = "bBrowse";
			this.bBrowse.Size = new System.Drawing.Size(64, 23);
			this.bBrowse.TabIndex = 2;
			this.bBrowse.Text = "参照(&B)...";
			this.bBrowse.Click += new System.EventHandler(this.bBrowse_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 56);
			this.label2.Size = new System.Drawing.Size(240, 16);
			this.label2.Text = "バックアップ先のフォルダ(&D) :";
			// 
			// lstDestinations
			// 
			this.lstDestinations.IntegralHeight = false;
			this.lstDestinations.Location = new System.Drawing.Point(8, 72);
			this.lstDestinations.Name = "lstDestinations";
			this.lstDestinations.Size = new System.Drawing.Size(258, 96);
			this.lstDestinations.TabIndex = 4;
			this.lstDestinations.SelectedIndexChanged += new System.EventHandler(this.OnSelectedDestinationChanged);
			// 
			// bAdd
			// 
			this.bAdd.Location = new System.Drawing.Point(272, 72);
			this.bAdd.Name = "bAdd";
			this.bAdd.Size = new System.Drawing.Size(64, 23);
			this.bAdd.TabIndex = 5;
			this.bAdd.Text = "追加(&A)...";
			this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
			// 
			// bRemove
			// 
			this.bRemove.Location = new System.Drawing.Point(272, 104);
			this.bRemove.Name = "bRemove";
			this.bRemove.Size = new System.Drawing.Size(64, 23);
			this.bRemove.TabIndex = 6;
			this.bRemove.Text = "削除(&R)";
			this.bRemove.Click += new System.EventHandler(this.bRemove_Click);
			// 
			// bOK
			// 
			this.bOK.Location = new System.Drawing.Point(184, 184);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 7;
			this.bOK.Text = "実行";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(264, 184);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 8;
			this.bCancel.Text = "キャンセル";
			// 
			// BackupDialog
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(344, 216);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.label1, this.txtSource, this.bBrowse,
				this.label2, this.lstDestinations, this.bAdd, this.bRemove,
				this.bOK, this.bCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BackupDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "バックアップ";
			this.ResumeLayout(false);
		}

		private void bBrowse_Click(object sender, EventArgs e)
		{
			txtSource.Text = Options.ChangeCopyPath(this, true, txtSource.Text);
		}

		private void bAdd_Click(object sender, EventArgs e)
		{
			using (FolderDialog folderDlg = new FolderDialog())
			{
				folderDlg.Title = "バックアップ先のフォルダを選択してください";
				if (folderDlg.ShowDialog(this) != DialogResult.OK)
					return;

				string dir = folderDlg.FolderName;
				if (dir != null && lstDestinations.Items.IndexOf(dir) < 0)
					lstDestinations.Items.Add(dir);
			}
		}

		private void bRemove_Click(object sender, EventArgs e)
		{
			if (lstDestinations.SelectedIndex >= 0)
				lstDestinations.Items.RemoveAt(lstDestinations.SelectedIndex);
		}

		private void OnSelectedDestinationChanged(object sender, EventArgs e)
		{
			bRemove.Enabled = lstDestinations.SelectedIndex >= 0;
		}

		private void bOK_Click(object sender, EventArgs e)
		{
			if (!Directory.Exists(txtSource.Text))
			{
				MessageBox.Show(this, string.Format("フォルダ {0} が見つかりませんでした", txtSource.Text), Application2.Title);
				return;
			}
			if (lstDestinations.Items.Count == 0)
			{
				MessageBox.Show(this, "バックアップ先のフォルダを追加してください。", Application2.Title);
				return;
			}

			string[] dests = new string[lstDestinations.Items.Count];
			lstDestinations.Items.CopyTo(dests, 0);
			Options.BackupPath = dests;
			Options.Save();
			this.DialogResult = DialogResult.OK;
		}
	}
}
