/*
 * A modal dialog that collects a user name and password and returns them as a NetworkCredential.
 * OK stays disabled until both boxes have text. Clicking it copies them into the credential and
 * closes the dialog. A credential assigned before showing fills the boxes and is updated in place.
 * The form also implements ICredentials, giving the same credential for any URI and authentication
 * type.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace Solveto.Windows.Forms
{
	/// <summary>
	/// Summary description for LoginDialog.
	/// </summary>
	public class LoginDialog : System.Windows.Forms.Form, ICredentials
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label UserLabel;
        private System.Windows.Forms.TextBox UserName;
        private System.Windows.Forms.TextBox Password;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bOK;
        /// <summary>
        /// Null until set through Credential or created by OnOK; Cancel leaves it as it was.
        /// </summary>
        NetworkCredential _credential;

		public LoginDialog()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
			_credential = null;

			// Sets the OK button's starting state, since TextChanged has not fired yet.
			OnTextChanged(this, EventArgs.Empty);
		}
		protected override void Dispose( bool disposing )
		{
			if(disposing)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(LoginDialog));
			this.UserLabel = new System.Windows.Forms.Label();
			this.UserName = new System.Windows.Forms.TextBox();
			this.Password = new System.Windows.Forms.TextBox();
			this.PasswordLabel = new System.Windows.Forms.Label();
			this.bCancel = new System.Windows.Forms.Button();
			this.bOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// UserLabel
			// 
			this.UserLabel.AccessibleDescription = ((string)(resources.GetObject("UserLabel.AccessibleDescription")));
			this.UserLabel.AccessibleName = ((string)(resources.GetObject("UserLabel.AccessibleName")));
			this.UserLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("UserLabel.Anchor")));
			this.UserLabel.AutoSize = ((bool)(resources.GetObject("UserLabel.AutoSize")));
			this.UserLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("UserLabel.Dock")));
			this.UserLabel.Enabled = ((bool)(resources.GetObject("UserLabel.Enabled")));
			this.UserLabel.Font = ((System.Drawing.Font)(resources.GetObject("UserLabel.Font")));
			this.UserLabel.Image = ((System.Drawing.Image)(resources.GetObject("UserLabel.Image")));
			this.UserLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UserLabel.ImageAlign")));
			this.UserLabel.ImageIndex = ((int)(resources.GetObject("UserLabel.ImageIndex")));
			this.UserLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("UserLabel.ImeMode")));
			this.UserLabel.Location = ((System.Drawing.Point)(resources.GetObject("UserLabel.Location")));
			this.UserLabel.Name = "UserLabel";
			this.UserLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UserLabel.RightToLeft")));
			this.UserLabel.Size = ((System.Drawing.Size)(resources.GetObject("UserLabel.Size")));
			this.UserLabel.TabIndex = ((int)(resources.GetObject("UserLabel.TabIndex")));
			this.UserLabel.Text = resources.GetString("UserLabel.Text");
			this.UserLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UserLabel.TextAlign")));
			this.UserLabel.Visible = ((bool)(resources.GetObject("UserLabel.Visible")));
			// 
			// UserName
			// 
			this.UserName.AccessibleDescription = ((string)(resources.GetObject("UserName.AccessibleDescription")));
			this.UserName.AccessibleName = ((string)(resources.GetObject("UserName.AccessibleName")));
			this.UserName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("UserName.Anchor")));
			this.UserName.AutoSize = ((bool)(resources.GetObject("UserName.AutoSize")));
			this.UserName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("UserName.BackgroundImage")));
			this.UserName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("UserName.Dock")));
			this.UserName.Enabled = ((bool)(resources.GetObject("UserName.Enabled")));
			this.UserName.Font = ((System.Drawing.Font)(resources.GetObject("UserName.Font")));
			this.UserName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("UserName.ImeMode")));
			this.UserName.Location = ((System.Drawing.Point)(resources.GetObject("UserName.Location")));
			this.UserName.MaxLength = ((int)(resources.GetObject("UserName.MaxLength")));
			this.UserName.Multiline = ((bool)(resources.GetObject("UserName.Multiline")));
			this.UserName.Name = "UserName";
			this.UserName.PasswordChar = ((char)(resources.GetObject("UserName.PasswordChar")));
			this.UserName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UserName.RightToLeft")));
			this.UserName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("UserName.ScrollBars")));
			this.UserName.Size = ((System.Drawing.Size)(resources.GetObject("UserName.Size")));
			this.UserName.TabIndex = ((int)(resources.GetObject("UserName.TabIndex")));
			this.UserName.Text = resources.GetString("UserName.Text");
			this.UserName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("UserName.TextAlign")));
			this.UserName.Visible = ((bool)(resources.GetObject("UserName.Visible")));
			this.UserName.WordWrap = ((bool)(resources.GetObject("UserName.WordWrap")));
			this.UserName.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// Password
			// 
			this.Password.AccessibleDescription = ((string)(resources.GetObject("Password.AccessibleDescription")));
			this.Password.AccessibleName = ((string)(resources.GetObject("Password.AccessibleName")));
			this.Password.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Password.Anchor")));
			this.Password.AutoSize = ((bool)(resources.GetObject("Password.AutoSize")));
			this.Password.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Password.BackgroundImage")));
			this.Password.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Password.Dock")));
			this.Password.Enabled = ((bool)(resources.GetObject("Password.Enabled")));
			this.Password.Font = ((System.Drawing.Font)(resources.GetObject("Password.Font")));
			this.Password.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Password.ImeMode")));
			this.Password.Location = ((System.Drawing.Point)(resources.GetObject("Password.Location")));
			this.Password.MaxLength = ((int)(resources.GetObject("Password.MaxLength")));
			this.Password.Multiline = ((bool)(resources.GetObject("Password.Multiline")));
			this.Password.Name = "Password";
			this.Password.PasswordChar = ((char)(resources.GetObject("Password.PasswordChar")));
			this.Password.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Password.RightToLeft")));
			this.Password.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("Password.ScrollBars")));
			this.Password.Size = ((System.Drawing.Size)(resources.GetObject("Password.Size")));
			this.Password.TabIndex = ((int)(resources.GetObject("Password.TabIndex")));
			this.Password.Text = resources.GetString("Password.Text");
			this.Password.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("Password.TextAlign")));
			this.Password.Visible = ((bool)(resources.GetObject("Password.Visible")));
			this.Password.WordWrap = ((bool)(resources.GetObject("Password.WordWrap")));
			this.Password.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// PasswordLabel
			// 
			this.PasswordLabel.AccessibleDescription = ((string)(resources.GetObject("PasswordLabel.AccessibleDescription")));
			this.PasswordLabel.AccessibleName = ((string)(resources.GetObject("PasswordLabel.AccessibleName")));
			this.PasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("PasswordLabel.Anchor")));
			this.PasswordLabel.AutoSize = ((bool)(resources.GetObject("PasswordLabel.AutoSize")));
			this.PasswordLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("PasswordLabel.Dock")));
			this.PasswordLabel.Enabled = ((bool)(resources.GetObject("PasswordLabel.Enabled")));
			this.PasswordLabel.Font = ((System.Drawing.Font)(resources.GetObject("PasswordLabel.Font")));
			this.PasswordLabel.Image = ((System.Drawing.Image)(resources.GetObject("PasswordLabel.Image")));
			this.PasswordLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("PasswordLabel.ImageAlign")));
			this.PasswordLabel.ImageIndex = ((int)(resources.GetObject("PasswordLabel.ImageIndex")));
			this.PasswordLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("PasswordLabel.ImeMode")));
			this.PasswordLabel.Location = ((System.Drawing.Point)(resources.GetObject("PasswordLabel.Location")));
			this.PasswordLabel.Name = "PasswordLabel";
			this.PasswordLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("PasswordLabel.RightToLeft")));
			this.PasswordLabel.Size = ((System.Drawing.Size)(resources.GetObject("PasswordLabel.Size")));
			this.PasswordLabel.TabIndex = ((int)(resources.GetObject("PasswordLabel.TabIndex")));
			this.PasswordLabel.Text = resources.GetString("PasswordLabel.Text");
			this.PasswordLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("PasswordLabel.TextAlign")));
			this.PasswordLabel.Visible = ((bool)(resources.GetObject("PasswordLabel.Visible")));
			// 
			// bCancel
			// 
			this.bCancel.AccessibleDescription = ((string)(resources.GetObject("bCancel.AccessibleDescription")));
			this.bCancel.AccessibleName = ((string)(resources.GetObject("bCancel.AccessibleName")));
			this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bCancel.Anchor")));
			this.bCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bCancel.BackgroundImage")));
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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
			// bOK
			// 
			this.bOK.AccessibleDescription = ((string)(resources.GetObject("bOK.AccessibleDescription")));
			this.bOK.AccessibleName = ((string)(resources.GetObject("bOK.AccessibleName")));
			this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("bOK.Anchor")));
			this.bOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bOK.BackgroundImage")));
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
			this.bOK.Click += new System.EventHandler(this.OnOK);
			// 
			// LoginDialog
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
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																			  this.bCancel,
																			  this.Password,
																			  this.PasswordLabel,
																			  this.UserName,
																			  this.UserLabel,
																			  this.bOK});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "LoginDialog";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.ResumeLayout(false);

		}
		#endregion

        void OnTextChanged(object sender, System.EventArgs e)
        {
            // Both boxes must be non-empty; for example a name with an empty password keeps OK
            // disabled.
            bOK.Enabled = UserName.Text.Length > 0 && Password.Text.Length > 0;
        }

        private void OnOK(object sender, System.EventArgs e)
        {
            if(_credential == null)
            {
                // When a credential was assigned, its object is updated in place, so the caller's
                // instance changes too.
                _credential = new NetworkCredential();
            }
            _credential.UserName = UserName.Text;
            _credential.Password = Password.Text;
            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }
        public NetworkCredential Credential
        {
            get
            {
                return _credential;
            }
            set
            {
                _credential = value;
                // Assigning null leaves the text boxes as they are.
                if(_credential != null)
                {
                    UserName.Text = _credential.UserName;
                    Password.Text = _credential.Password;
                }
            }
        }

        public static DialogResult ShowLoginDialog(IWin32Window owner)
        {
            // Returns only the result; the dialog and what was typed are disposed when the using
            // block ends.
            using(LoginDialog login = new LoginDialog())
            {
                return login.ShowDialog(owner);
            }
        }
        public static NetworkCredential GetCredential(IWin32Window owner, NetworkCredential original)
        {
            using(LoginDialog login = new LoginDialog())
            {
                login.Credential = original;
                login.ShowDialog(owner);
                // Read before disposal. After Cancel this is the credential passed in, which may
                // be null.
                return login.Credential;
            }
        }

        #region ICredentials Members

        /// <summary>
        /// The uri and authType arguments are not used.
        /// </summary>
        public NetworkCredential GetCredential(System.Uri uri, string authType)
        {
            return Credential;
        }

        #endregion

    }
}
