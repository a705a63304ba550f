/*
 * A ReferTextBox whose browse button opens a FolderDialog starting at the folder named in the
 * text. The chosen folder is written back only when the dialog returns OK. Cancelling leaves the
 * text unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GlueW32;

namespace ObvaDex
{
	/// <summary>
	/// 参照ボタン付テキストボックス
	/// EnableControl で指定したチェックボックスの Check によって Enabled が切り替わる
	/// </summary>
	public class FolderTextBox : ReferTextBox
	{
		private System.ComponentModel.IContainer components = null;

		public FolderTextBox()
		{
			InitializeComponent();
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
			}
			base.Dispose( disposing );
		}

		#region Web フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		protected override void OnBrowse(object sender, System.EventArgs e)
		{
			using (FolderDialog dlg = new FolderDialog())
			{
				// Passes the current text as the starting folder, so the browse opens where the
				// typed value points.
				dlg.FolderName = Text;
				if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
					return;
				Text = dlg.FolderName;
			}
		}
	}
}
