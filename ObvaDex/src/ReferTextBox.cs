/*
 * User control that pairs a text box with a browse button whose click calls the virtual OnBrowse,
 * which is empty here and overridden by derived controls. Text reads and writes the inner text
 * box. An optional EnableControl, a check box or radio button, drives Enabled: its CheckedChanged
 * events copy its Checked state. On Load it is checked whenever text is present, so a preset value
 * starts enabled. EnabledText gives an empty string while disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex
{
	/// <summary>
	/// 参照ボタン付テキストボックス
	/// EnableControl で指定したチェックボックスの Check によって Enabled が切り替わる
	/// </summary>
	public class ReferTextBox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button bRefer;
		private System.Windows.Forms.TextBox TextBox;
		private System.Windows.Forms.ButtonBase _EnableControl;
		private System.ComponentModel.Container components = null;

		public ReferTextBox()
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
			this.TextBox = new System.Windows.Forms.TextBox();
			this.bRefer = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TextBox
			// 
			this.TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.TextBox.Name = "TextBox";
			this.TextBox.TabIndex = 0;
			this.TextBox.Text = "";
			// 
			// bRefer
			// 
			this.bRefer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.bRefer.Location = new System.Drawing.Point(104, 0);
			this.bRefer.Name = "bRefer";
			this.bRefer.Size = new System.Drawing.Size(48, 23);
			this.bRefer.TabIndex = 1;
			this.bRefer.Text = "参照...";
			this.bRefer.Click += new System.EventHandler(this.OnBrowse);
			// 
			// ReferTextBox
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bRefer,
																		  this.TextBox});
			this.Name = "ReferTextBox";
			this.Size = new System.Drawing.Size(152, 23);
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion

		public override string Text
		{
			get { return TextBox.Text; }
			set { TextBox.Text = value; }
		} 
		/// <summary>Enabled のときは Text、それ以外は空文字列</summary>
		public string EnabledText 
		{
			get { return Enabled ? Text : String.Empty; }
		}

		private void OnLoad(object sender, System.EventArgs e)
		{
			if (EnableControl != null)
			{
				// A non-empty preset value turns the controlling button on.
				bool fOn = Text != null && Text.Length > 0;
				if (EnableControl is CheckBox)
					((CheckBox)EnableControl).Checked = fOn;
				else if (EnableControl is RadioButton)
					((RadioButton)EnableControl).Checked = fOn;
				// Called directly because assigning an unchanged Checked value raises no event,
				// and Enabled must still be synced.
				OnCheckedChanged(EnableControl, null);
			}
		}

		[DefaultValue(null)]
		public ButtonBase EnableControl
		{
			get { return _EnableControl;}
			set 
			{
				// Unhooks the old control before hooking the new one, so only the current control
				// drives Enabled.
				ButtonBase control = _EnableControl;
				if (control != null)
				{
					if (control is CheckBox)
						((CheckBox)control).CheckedChanged -= new EventHandler(OnCheckedChanged);
					else if (control is RadioButton)
						((RadioButton)control).CheckedChanged -= new EventHandler(OnCheckedChanged);
				}
				_EnableControl = control = value;
				if (control != null)
				{
					if (control is CheckBox)
						((CheckBox)control).CheckedChanged += new EventHandler(OnCheckedChanged);
					else if (control is RadioButton)
						((RadioButton)control).CheckedChanged += new EventHandler(OnCheckedChanged);
				}
			}
		}
		/// <summary>
		/// Only check boxes and radio buttons are handled. With any other ButtonBase, the call from
		/// OnLoad throws.
		/// </summary>
		private void OnCheckedChanged(object sender, EventArgs e)
		{
			if (sender is CheckBox)
				Enabled = ((CheckBox)sender).Checked;
			else if (sender is RadioButton)
				Enabled = ((RadioButton)sender).Checked;
			else
				throw new ArgumentException("EnableControl needs to be either CheckBox or RadioButton");
		}

		/// <summary>
		/// Empty hook; derived controls override it to show their browse dialog.
		/// </summary>
		protected virtual void OnBrowse(object sender, System.EventArgs e)
		{
		}
	}
}
