/*
 * Edits a user format string (folder date format or file name format) with its help text and a
 * preview of the result for a sample; OK is enabled only while the format is valid.
 */
using System;
using System.Windows.Forms;

using ObvaDex;

namespace AutoDCF
{
	public class CustomFormatForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lHelp;
		private System.Windows.Forms.TextBox txtFormat;
		private System.Windows.Forms.Label lSample;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;

		private string Prefix;
		private string Suffix;
		private object[] SampleArgs;

		public CustomFormatForm(string fmt, string prefix, string suffix, string help, object[] sampleArgs)
		{
			InitializeComponent();

			Prefix = prefix;
			Suffix = suffix;
			SampleArgs = sampleArgs;
			lHelp.Text = help;
			txtFormat.Text = fmt;
			OnFormatChanged(null, null);
		}

		/// <summary>
		/// 日付の書式を編集する。キャンセルされた場合は fmt を返す
		/// </summary>
		public static string EditFormatString(IWin32Window owner, string fmt, string prefix, string suffix, string help, DateTime sample)
		{
			return EditFormatString(owner, fmt, prefix, suffix, help, new object[] { sample });
		}

		/// <summary>
		/// ファイル名の書式 ({0} が元のファイル名、{1} が日付) を編集する。キャンセルされた場合は fmt を返す
		/// </summary>
		public static string EditFormatString(IWin32Window owner, string fmt, string prefix, string suffix, string help, string sampleName, DateTime sample)
		{
			return EditFormatString(owner, fmt, prefix, suffix, help, new object[] { sampleName, sample });
		}

		private static string EditFormatString(IWin32Window owner, string fmt, string prefix, string suffix, string help, object[] sampleArgs)
		{
			using (CustomFormatForm form = new CustomFormatForm(fmt, prefix, suffix, help, sampleArgs))
			{
				if (form.ShowDialog(owner) != DialogResult.OK)
					return fmt;
				return form.txtFormat.Text;
			}
		}

		private void InitializeComponent()
		{
			this.lHelp = new System.Windows.Forms.Label();
			this.txtFormat = new System.Windows.Forms.TextBox();
			this.lSample = new System.Windows.Forms.Label();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lHelp
			// 
			this.lHelp.Location = new System.Drawing.Point(8, 8);
			this.lHelp.Name = "lHelp";
			this.lHelp.Size = new System.Drawing.Size(376, 120);
			// 
			// txtFormat
			// 
			this.txtFormat.Location = new System.Drawing.Point(8, 136);
			this.txtFormat.Name = "txtFormat";
			this.txtFormat.Size = new System.Drawing.Size(376, 19);
			this.txtFormat.TabIndex = 0;
			this.txtFormat.TextChanged += new System.EventHandler(this.OnFormatChanged);
			// 
			// lSample
			// 
			this.lSample.Location = new System.Drawing.Point(8, 164);
			this.lSample.Name = "lSample";
			this.lSample.Size = new System.Drawing.Size(376, 16);
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(224, 192);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 1;
			this.bOK.Text = "OK";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(304, 192);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 2;
			this.bCancel.Text = "キャンセル";
			// 
			// CustomFormatForm
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(392, 224);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lHelp, this.txtFormat, this.lSample, this.bOK, this.bCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomFormatForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ユーザ設定";
			this.ResumeLayout(false);
		}

		private void OnFormatChanged(object sender, EventArgs e)
		{
			string fmt = txtFormat.Text;
			try
			{
				if (fmt.Length == 0)
					throw new FormatException();
				lSample.Text = "例 : " + string.Format(Prefix + fmt + Suffix, SampleArgs);
				bOK.Enabled = true;
			}
			catch (FormatException)
			{
				lSample.Text = "書式が正しくありません";
				bOK.Enabled = false;
			}
		}
	}
}
