/*
 * A ReferTextBox whose browse button opens an OpenFileDialog and puts the chosen path into the
 * text. Values set through DefaultExt, Filter and InitialDirectory take precedence. When a
 * property is null or empty, the matching protected Default field is used instead. Derived classes
 * can adjust the dialog in OnBrowse(OpenFileDialog) just before it shows. Cancelling leaves the
 * text unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex
{
	/// <summary>
	/// 参照ボタン付テキストボックス
	/// EnableControl で指定したチェックボックスの Check によって Enabled が切り替わる
	/// </summary>
	public class FileTextBox : ReferTextBox
	{
		private string _DefaultExt;
		private string _Filter;
		private string _InitialDirectory;

		/// <summary>
		/// Fallbacks used only when the matching property is null or empty; nothing here assigns
		/// them, so a derived class does.
		/// </summary>
		protected string DefaultDefaultExt;
		protected string DefaultFilter;
		protected string DefaultInitialDirectory;
		private System.ComponentModel.Container components = null;

		public FileTextBox()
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

		[DefaultValue(null)]
		public string DefaultExt
		{
			get { return _DefaultExt; } 
			set { _DefaultExt = value; } 
		}
		[DefaultValue(null)]
		public string Filter 
		{ 
			get { return _Filter; } 
			set { _Filter = value; } 
		}
		[DefaultValue(null)]
		public string InitialDirectory 
		{ 
			get { return _InitialDirectory; } 
			set { _InitialDirectory = value; } 
		}

		protected override void OnBrowse(object sender, System.EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.DefaultExt = DefaultExt;
				dlg.Filter = Filter;
				dlg.InitialDirectory = InitialDirectory;
				if (dlg.DefaultExt == null || dlg.DefaultExt.Length == 0)
					dlg.DefaultExt = DefaultDefaultExt;
				if (dlg.Filter == null || dlg.Filter.Length == 0)
					dlg.Filter = DefaultFilter;
				if (dlg.InitialDirectory == null || dlg.InitialDirectory.Length == 0)
					dlg.InitialDirectory = DefaultInitialDirectory;
				// The current text preselects the file name in the dialog.
				dlg.FileName = Text;
				// Runs after every fallback is applied, so an override sees the final settings and
				// can replace them.
				OnBrowse(dlg);
				if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
					return;
				Text = dlg.FileName;
			}
		}
		protected virtual void OnBrowse(OpenFileDialog dlg)
		{
		}
	}
}
