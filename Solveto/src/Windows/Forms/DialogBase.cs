/*
 * Base form for modal dialogs: OK and Cancel carry DialogResult values and serve as AcceptButton
 * and CancelButton, so with ShowDialog, Enter or Esc closes the form with that result. Layout and
 * texts come from the form's resources.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
	public class DialogBase : System.Windows.Forms.Form
	{
		/// <summary>
		/// Protected so that derived dialogs can move, relabel or disable the buttons.
		/// </summary>
		protected System.Windows.Forms.Button bOK;
		protected System.Windows.Forms.Button bCancel;
		private System.ComponentModel.Container components = null;

		public DialogBase()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DialogBase));
			this.bOK = new Button();
			this.bCancel = new Button();
			this.SuspendLayout();
			// 
			// OK
			// 
			this.bOK.AccessibleDescription = ((string)(resources.GetObject("bOK.AccessibleDescription")));
			this.bOK.AccessibleName = ((string)(resources.GetObject("bOK.AccessibleName")));
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bOK.Anchor")));
			this.bOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bOK.BackgroundImage")));
			this.bOK.DialogResult = DialogResult.OK;
			this.bOK.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bOK.Dock")));
			this.bOK.Enabled = ((bool)(resources.GetObject("bOK.Enabled")));
			this.bOK.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bOK.FlatStyle")));
			this.bOK.Font = ((System.Drawing.Font)(resources.GetObject("bOK.Font")));
			this.bOK.Image = ((System.Drawing.Image)(resources.GetObject("bOK.Image")));
			this.bOK.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bOK.ImageAlign")));
			this.bOK.ImageIndex = ((int)(resources.GetObject("bOK.ImageIndex")));
			this.bOK.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bOK.ImeMode")));
			this.bOK.Location = ((System.Drawing.Point)(resources.GetObject("bOK.Location")));
			this.bOK.Name = "bOK";
			this.bOK.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bOK.RightToLeft")));
			this.bOK.Size = ((System.Drawing.Size)(resources.GetObject("bOK.Size")));
			this.bOK.TabIndex = ((int)(resources.GetObject("bOK.TabIndex")));
			this.bOK.Text = resources.GetString("bOK.Text");
			this.bOK.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bOK.TextAlign")));
			this.bOK.Visible = ((bool)(resources.GetObject("bOK.Visible")));
			// 
			// Cancel
			// 
			this.bCancel.AccessibleDescription = ((string)(resources.GetObject("bCancel.AccessibleDescription")));
			this.bCancel.AccessibleName = ((string)(resources.GetObject("bCancel.AccessibleName")));
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bCancel.Anchor")));
			this.bCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bCancel.BackgroundImage")));
			this.bCancel.DialogResult = DialogResult.Cancel;
			this.bCancel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("bCancel.Dock")));
			this.bCancel.Enabled = ((bool)(resources.GetObject("bCancel.Enabled")));
			this.bCancel.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("bCancel.FlatStyle")));
			this.bCancel.Font = ((System.Drawing.Font)(resources.GetObject("bCancel.Font")));
			this.bCancel.Image = ((System.Drawing.Image)(resources.GetObject("bCancel.Image")));
			this.bCancel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bCancel.ImageAlign")));
			this.bCancel.ImageIndex = ((int)(resources.GetObject("bCancel.ImageIndex")));
			this.bCancel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("bCancel.ImeMode")));
			this.bCancel.Location = ((System.Drawing.Point)(resources.GetObject("bCancel.Location")));
			this.bCancel.Name = "bCancel";
			this.bCancel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("bCancel.RightToLeft")));
			this.bCancel.Size = ((System.Drawing.Size)(resources.GetObject("bCancel.Size")));
			this.bCancel.TabIndex = ((int)(resources.GetObject("bCancel.TabIndex")));
			this.bCancel.Text = resources.GetString("bCancel.Text");
			this.bCancel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("bCancel.TextAlign")));
			this.bCancel.Visible = ((bool)(resources.GetObject("bCancel.Visible")));
			// 
			// DialogBase
			// 
			this.AcceptButton = this.bOK;
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = this.bCancel;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.ControlBox = false;
			this.Controls.AddRange(new Control[] {
															this.bCancel,
															this.bOK});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "DialogBase";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.ResumeLayout(false);
		}
		#endregion
	}
}
