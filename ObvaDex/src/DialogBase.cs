/*
 * Base dialog with OK and Cancel buttons that carry their DialogResult and serve as AcceptButton
 * and CancelButton. Enter or Esc therefore ends a ShowDialog with OK or Cancel. Derived dialogs
 * reach the buttons through the protected fields.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObvaDex
{
	public class DialogBase : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.Button bOK;
		protected System.Windows.Forms.Button bCancel;
		private System.ComponentModel.Container components = null;

		public DialogBase()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(120, 240);
			this.bOK.Name = "bOK";
			this.bOK.TabIndex = 0;
			this.bOK.Text = "OK";
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(208, 240);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 1;
			this.bCancel.Text = "キャンセル";
			// 
			// DialogBase
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(288, 271);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bCancel,
																		  this.bOK});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DialogBase";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DialogBase";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
