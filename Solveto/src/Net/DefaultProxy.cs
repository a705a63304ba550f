/*
 * Keeps one proxy choice per user in static state. The state is loaded from the current user's
 * registry the first time the class is used, and saved back when the dialog's choice is applied.
 * The dialog copies that state into its controls, and Apply turns the controls back into a mode
 * and an optional WebProxy. Initialize then builds a proxy from the shared state for each web
 * request or web service client and attaches ProxyCredentials.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using Solveto.Net;

namespace Solveto.Net {
	public class DefaultProxy : Solveto.Windows.Forms.DialogBase {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox Address;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox Port;
		private System.Windows.Forms.CheckBox UseDefault;
		private System.Windows.Forms.GroupBox grpProxy;
		private System.Windows.Forms.CheckBox EnableProxy;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Registry path under HKEY_CURRENT_USER that holds the ProxyMode and WebProxy values read
		/// by LoadFromRegistry and written by SaveToRegistry.
		/// </summary>
		private const string ProxySubKey = @"Software\Glue Software";
		private const string IeSubKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

		/// <summary>
		/// Default makes Create ask the system for its proxy, and Own makes it use the proxy chosen
		/// in the dialog. The member name is what gets stored in the registry, so renaming a member
		/// makes older saved values fail to parse, and the mode then falls back to Default.
		/// </summary>
		private enum ProxyMode {
			Default,
			Own,
		}

		public DefaultProxy() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();			

			// The two check boxes mirror the shared state: UseDefault follows Mode, and
			// EnableProxy follows whether a proxy is saved.
			UseDefault.Checked = Mode == ProxyMode.Default;
			EnableProxy.Checked = Default != null;

			// Only a proxy with an address can fill the host and port boxes. Otherwise they keep
			// their resource text.
			if (Default != null && Default.Address != null) {
				Address.Text = Default.Address.Host;
				Port.Text = Default.Address.Port.ToString();
			}
			

			// Setting Checked raises CheckedChanged only when the value changes. This call keeps
			// the group's enabled state in step in every case.
			OnUpdateEnabled(this, EventArgs.Empty);
		}

		static DefaultProxy() {
			// Static field initializers run before this body, so the values loaded here are not
			// reset to their defaults.
			LoadFromRegistry();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DefaultProxy));
			this.grpProxy = new System.Windows.Forms.GroupBox();
			this.label2 = new System.Windows.Forms.Label();
			this.Address = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.EnableProxy = new System.Windows.Forms.CheckBox();
			this.Port = new System.Windows.Forms.TextBox();
			this.UseDefault = new System.Windows.Forms.CheckBox();
			this.grpProxy.SuspendLayout();
			this.SuspendLayout();
			// 
			// bOK
			// 
			this.bOK.Font = ((System.Drawing.Font)(resources.GetObject("bOK.Font")));
			this.bOK.Location = ((System.Drawing.Point)(resources.GetObject("bOK.Location")));
			this.bOK.Size = ((System.Drawing.Size)(resources.GetObject("bOK.Size")));
			this.bOK.Visible = ((bool)(resources.GetObject("bOK.Visible")));
			// 
			// bCancel
			// 
			this.bCancel.Font = ((System.Drawing.Font)(resources.GetObject("bCancel.Font")));
			this.bCancel.Location = ((System.Drawing.Point)(resources.GetObject("bCancel.Location")));
			this.bCancel.Size = ((System.Drawing.Size)(resources.GetObject("bCancel.Size")));
			this.bCancel.Visible = ((bool)(resources.GetObject("bCancel.Visible")));
			// 
			// grpProxy
			// 
			this.grpProxy.AccessibleDescription = ((string)(resources.GetObject("grpProxy.AccessibleDescription")));
			this.grpProxy.AccessibleName = ((string)(resources.GetObject("grpProxy.AccessibleName")));
			this.grpProxy.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("grpProxy.Anchor")));
			this.grpProxy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("grpProxy.BackgroundImage")));
			this.grpProxy.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.label2,
																				   this.Address,
																				   this.label1,
																				   this.EnableProxy,
																				   this.Port});
			this.grpProxy.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("grpProxy.Dock")));
			this.grpProxy.Enabled = ((bool)(resources.GetObject("grpProxy.Enabled")));
			this.grpProxy.Font = ((System.Drawing.Font)(resources.GetObject("grpProxy.Font")));
			this.grpProxy.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("grpProxy.ImeMode")));
			this.grpProxy.Location = ((System.Drawing.Point)(resources.GetObject("grpProxy.Location")));
			this.grpProxy.Name = "grpProxy";
			this.grpProxy.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("grpProxy.RightToLeft")));
			this.grpProxy.Size = ((System.Drawing.Size)(resources.GetObject("grpProxy.Size")));
			this.grpProxy.TabIndex = ((int)(resources.GetObject("grpProxy.TabIndex")));
			this.grpProxy.TabStop = false;
			this.grpProxy.Text = resources.GetString("grpProxy.Text");
			this.grpProxy.Visible = ((bool)(resources.GetObject("grpProxy.Visible")));
			// 
			// label2
			// 
			this.label2.AccessibleDescription = ((string)(resources.GetObject("label2.AccessibleDescription")));
			this.label2.AccessibleName = ((string)(resources.GetObject("label2.AccessibleName")));
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label2.Anchor")));
			this.label2.AutoSize = ((bool)(resources.GetObject("label2.AutoSize")));
			this.label2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label2.Dock")));
			this.label2.Enabled = ((bool)(resources.GetObject("label2.Enabled")));
			this.label2.Font = ((System.Drawing.Font)(resources.GetObject("label2.Font")));
			this.label2.Image = ((System.Drawing.Image)(resources.GetObject("label2.Image")));
			this.label2.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label2.ImageAlign")));
			this.label2.ImageIndex = ((int)(resources.GetObject("label2.ImageIndex")));
			this.label2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label2.ImeMode")));
			this.label2.Location = ((System.Drawing.Point)(resources.GetObject("label2.Location")));
			this.label2.Name = "label2";
			this.label2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label2.RightToLeft")));
			this.label2.Size = ((System.Drawing.Size)(resources.GetObject("label2.Size")));
			this.label2.TabIndex = ((int)(resources.GetObject("label2.TabIndex")));
			this.label2.Text = resources.GetString("label2.Text");
			this.label2.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label2.TextAlign")));
			this.label2.Visible = ((bool)(resources.GetObject("label2.Visible")));
			// 
			// Address
			// 
			this.Address.AccessibleDescription = ((string)(resources.GetObject("Address.AccessibleDescription")));
			this.Address.AccessibleName = ((string)(resources.GetObject("Address.AccessibleName")));
			this.Address.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Address.Anchor")));
			this.Address.AutoSize = ((bool)(resources.GetObject("Address.AutoSize")));
			this.Address.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Address.BackgroundImage")));
			this.Address.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Address.Dock")));
			this.Address.Enabled = ((bool)(resources.GetObject("Address.Enabled")));
			this.Address.Font = ((System.Drawing.Font)(resources.GetObject("Address.Font")));
			this.Address.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Address.ImeMode")));
			this.Address.Location = ((System.Drawing.Point)(resources.GetObject("Address.Location")));
			this.Address.MaxLength = ((int)(resources.GetObject("Address.MaxLength")));
			this.Address.Multiline = ((bool)(resources.GetObject("Address.Multiline")));
			this.Address.Name = "Address";
			this.Address.PasswordChar = ((char)(resources.GetObject("Address.PasswordChar")));
			this.Address.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Address.RightToLeft")));
			this.Address.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("Address.ScrollBars")));
			this.Address.Size = ((System.Drawing.Size)(resources.GetObject("Address.Size")));
			this.Address.TabIndex = ((int)(resources.GetObject("Address.TabIndex")));
			this.Address.Text = resources.GetString("Address.Text");
			this.Address.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("Address.TextAlign")));
			this.Address.Visible = ((bool)(resources.GetObject("Address.Visible")));
			this.Address.WordWrap = ((bool)(resources.GetObject("Address.WordWrap")));
			// 
			// label1
			// 
			this.label1.AccessibleDescription = ((string)(resources.GetObject("label1.AccessibleDescription")));
			this.label1.AccessibleName = ((string)(resources.GetObject("label1.AccessibleName")));
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
			this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
			this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
			this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
			this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
			this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
			this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
			this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
			this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
			this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
			this.label1.Name = "label1";
			this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
			this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
			this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
			this.label1.Text = resources.GetString("label1.Text");
			this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
			this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
			// 
			// EnableProxy
			// 
			this.EnableProxy.AccessibleDescription = ((string)(resources.GetObject("EnableProxy.AccessibleDescription")));
			this.EnableProxy.AccessibleName = ((string)(resources.GetObject("EnableProxy.AccessibleName")));
			this.EnableProxy.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("EnableProxy.Anchor")));
			this.EnableProxy.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("EnableProxy.Appearance")));
			this.EnableProxy.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("EnableProxy.BackgroundImage")));
			this.EnableProxy.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("EnableProxy.CheckAlign")));
			this.EnableProxy.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("EnableProxy.Dock")));
			this.EnableProxy.Enabled = ((bool)(resources.GetObject("EnableProxy.Enabled")));
			this.EnableProxy.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("EnableProxy.FlatStyle")));
			this.EnableProxy.Font = ((System.Drawing.Font)(resources.GetObject("EnableProxy.Font")));
			this.EnableProxy.Image = ((System.Drawing.Image)(resources.GetObject("EnableProxy.Image")));
			this.EnableProxy.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("EnableProxy.ImageAlign")));
			this.EnableProxy.ImageIndex = ((int)(resources.GetObject("EnableProxy.ImageIndex")));
			this.EnableProxy.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("EnableProxy.ImeMode")));
			this.EnableProxy.Location = ((System.Drawing.Point)(resources.GetObject("EnableProxy.Location")));
			this.EnableProxy.Name = "EnableProxy";
			this.EnableProxy.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("EnableProxy.RightToLeft")));
			this.EnableProxy.Size = ((System.Drawing.Size)(resources.GetObject("EnableProxy.Size")));
			this.EnableProxy.TabIndex = ((int)(resources.GetObject("EnableProxy.TabIndex")));
			this.EnableProxy.Text = resources.GetString("EnableProxy.Text");
			this.EnableProxy.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("EnableProxy.TextAlign")));
			this.EnableProxy.Visible = ((bool)(resources.GetObject("EnableProxy.Visible")));
			// 
			// Port
			// 
			this.Port.AccessibleDescription = ((string)(resources.GetObject("Port.AccessibleDescription")));
			this.Port.AccessibleName = ((string)(resources.GetObject("Port.AccessibleName")));
			this.Port.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("Port.Anchor")));
			this.Port.AutoSize = ((bool)(resources.GetObject("Port.AutoSize")));
			this.Port.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Port.BackgroundImage")));
			this.Port.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("Port.Dock")));
			this.Port.Enabled = ((bool)(resources.GetObject("Port.Enabled")));
			this.Port.Font = ((System.Drawing.Font)(resources.GetObject("Port.Font")));
			this.Port.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("Port.ImeMode")));
			this.Port.Location = ((System.Drawing.Point)(resources.GetObject("Port.Location")));
			this.Port.MaxLength = ((int)(resources.GetObject("Port.MaxLength")));
			this.Port.Multiline = ((bool)(resources.GetObject("Port.Multiline")));
			this.Port.Name = "Port";
			this.Port.PasswordChar = ((char)(resources.GetObject("Port.PasswordChar")));
			this.Port.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("Port.RightToLeft")));
			this.Port.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("Port.ScrollBars")));
			this.Port.Size = ((System.Drawing.Size)(resources.GetObject("Port.Size")));
			this.Port.TabIndex = ((int)(resources.GetObject("Port.TabIndex")));
			this.Port.Text = resources.GetString("Port.Text");
			this.Port.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("Port.TextAlign")));
			this.Port.Visible = ((bool)(resources.GetObject("Port.Visible")));
			this.Port.WordWrap = ((bool)(resources.GetObject("Port.WordWrap")));
			// 
			// UseDefault
			// 
			this.UseDefault.AccessibleDescription = ((string)(resources.GetObject("UseDefault.AccessibleDescription")));
			this.UseDefault.AccessibleName = ((string)(resources.GetObject("UseDefault.AccessibleName")));
			this.UseDefault.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("UseDefault.Anchor")));
			this.UseDefault.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("UseDefault.Appearance")));
			this.UseDefault.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("UseDefault.BackgroundImage")));
			this.UseDefault.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UseDefault.CheckAlign")));
			this.UseDefault.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("UseDefault.Dock")));
			this.UseDefault.Enabled = ((bool)(resources.GetObject("UseDefault.Enabled")));
			this.UseDefault.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("UseDefault.FlatStyle")));
			this.UseDefault.Font = ((System.Drawing.Font)(resources.GetObject("UseDefault.Font")));
			this.UseDefault.Image = ((System.Drawing.Image)(resources.GetObject("UseDefault.Image")));
			this.UseDefault.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UseDefault.ImageAlign")));
			this.UseDefault.ImageIndex = ((int)(resources.GetObject("UseDefault.ImageIndex")));
			this.UseDefault.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("UseDefault.ImeMode")));
			this.UseDefault.Location = ((System.Drawing.Point)(resources.GetObject("UseDefault.Location")));
			this.UseDefault.Name = "UseDefault";
			this.UseDefault.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("UseDefault.RightToLeft")));
			this.UseDefault.Size = ((System.Drawing.Size)(resources.GetObject("UseDefault.Size")));
			this.UseDefault.TabIndex = ((int)(resources.GetObject("UseDefault.TabIndex")));
			this.UseDefault.Text = resources.GetString("UseDefault.Text");
			this.UseDefault.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("UseDefault.TextAlign")));
			this.UseDefault.Visible = ((bool)(resources.GetObject("UseDefault.Visible")));
			this.UseDefault.CheckedChanged += new System.EventHandler(this.OnUpdateEnabled);
			// 
			// DefaultProxy
			// 
			this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
			this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
			this.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("$this.Anchor")));
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bCancel,
																		  this.bOK,
																		  this.UseDefault,
																		  this.grpProxy});
			this.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("$this.Dock")));
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "DefaultProxy";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.grpProxy.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public static DialogResult ShowCustomizeDialog(IWin32Window owner) {
			// The using block disposes the dialog after Apply has read its controls, so Apply must
			// run inside it.
			using(DefaultProxy dlg = new DefaultProxy()) {
				DialogResult dr = dlg.ShowDialog(owner);
				// Apply runs only on OK, so Cancel leaves the saved settings untouched.
				if (dr == DialogResult.OK) {
					dlg.Apply();
				}
				return dr;
			}

		}

		/// <summary>
		/// Wired to UseDefault.CheckedChanged, this handler leaves the proxy group usable only
		/// while the system proxy is not chosen.
		/// </summary>
		private void OnUpdateEnabled(object sender, EventArgs e) {
			grpProxy.Enabled = !UseDefault.Checked;
		}

		protected override void OnClosing(CancelEventArgs e) {
			// Apply runs after the dialog has closed and makes no proxy address of a port that is not
			// a number from 0 to 65535, so OK keeps the dialog open on the port box instead.
			string port = Port.Text.Trim();
			ushort number;
			// With the proxy enabled, address "proxy" and port "80a" or "70000", TryParse fails
			// and closing is cancelled. NumberStyles.None also rejects signs and inner spaces. A
			// blank address or blank port lets the dialog close.
			if (DialogResult == DialogResult.OK && EnableProxy.Checked && Address.Text.Trim().Length > 0
				&& port.Length > 0 && !ushort.TryParse(port, System.Globalization.NumberStyles.None, null, out number)) {
				e.Cancel = true;
				Port.Focus();
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// This method is public and can also run without the dialog being shown. It sets both
		/// static fields before SaveToRegistry, which writes what it finds in them.
		/// </summary>
		public void Apply() {
			Mode = UseDefault.Checked ? ProxyMode.Default : ProxyMode.Own;

			string address = Address.Text.Trim();
			string port = Port.Text.Trim();

			// An unchecked box or a blank address clears the saved proxy. With address "proxy" and
			// port "8080", the text "proxy:8080" is passed on.
			if (EnableProxy.Checked && address.Length > 0) {
				if (port.Length > 0) {
					address = address + ":" + port;
				}
				// The text becomes the proxy's Address URI, and SaveToRegistry stores that URI in
				// its absolute form.
				Default = new WebProxy(address);
			} else {
				Default = null;
			}

			SaveToRegistry();
			
		}

		/// <summary>
		/// The static constructor calls this once. Mode is reset first so that any failure below
		/// leaves the system proxy in use. If only the WebProxy value fails to parse, Mode keeps
		/// the value already read and Default stays null.
		/// </summary>
		private static void LoadFromRegistry() {
			Mode = ProxyMode.Default;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(ProxySubKey);
			// A missing key leaves key null, so GetValue throws and Mode stays Default. A missing
			// ProxyMode value also throws, before WebProxy is read. The parse ignores case.
			try {
				Mode = (ProxyMode)Enum.Parse(typeof(ProxyMode), (string)key.GetValue("ProxyMode"), true);
				string state = key.GetValue("WebProxy") as string;
				if (state != null) {
					Default = new WebProxy(state);
				}
			} catch {

			} finally {
				if (key != null) {
					key.Close();
				}
			}
		}

		private static void SaveToRegistry() {
			RegistryKey key = null;
			try {
				// CreateSubKey opens the key, or creates it when it is missing. Unlike in
				// LoadFromRegistry, errors here are not caught and reach the caller of Apply.
				key = Registry.CurrentUser.CreateSubKey(ProxySubKey);
				key.SetValue("ProxyMode", Mode.ToString());
				if (Default != null && Default.Address != null) {
					// The full URI is stored so that LoadFromRegistry can rebuild the proxy from
					// it.
					key.SetValue("WebProxy", Default.Address.AbsoluteUri);
				} else {
					// Passing false means no exception is thrown if the value is absent.
					key.DeleteValue("WebProxy", false);
				}
			} finally {
				if (key != null) {
					key.Close();
				}
			}

		}

		/// <summary>
		/// Each call asks Create for a proxy again, so a choice made through Apply reaches every
		/// request initialized after it.
		/// </summary>
		public static void Initialize(WebRequest req) {
			req.Proxy = Create();
		}

		/// <summary>
		/// This overload does the same for web service client proxies.
		/// </summary>
		public static void Initialize(HttpWebClientProtocol req) {
			req.Proxy = Create();
		}
		

		private static IWebProxy Create() {
			IWebProxy result;
			// Any Mode value other than Own falls through to the system proxy.
			switch (Mode) {
				case ProxyMode.Own:
					// This is the shared Default instance, so setting Credentials below changes it
					// too. With no saved proxy, an empty WebProxy with no address is used.
					result = Default;
					if (result == null) {
						result = new WebProxy();
					}
					break;
				case ProxyMode.Default:
				default:
					result = GetDefaultProxy();
					break;
			}
			if (result != null) {
				result.Credentials = ProxyCredentials;
			}

			return result;
		}

		private static WebProxy GetDefaultProxy() {
			// The framework builds this proxy from the system's settings each time it is called.
			return WebProxy.GetDefaultProxy();
		}


		/// <summary>
		/// Create attaches this value to each proxy it returns, so setting it before Initialize
		/// affects the requests initialized afterwards.
		/// </summary>
		public static ICredentials ProxyCredentials {
			get {
				// Null, including after being set to null, falls back to the default credentials.
				if (_proxyCredentials == null) {
					return CredentialCache.DefaultCredentials;
				}
				return _proxyCredentials;
			}
			set {
				_proxyCredentials = value;
			}
		}
		private static bool HasConfig {
			get {
				return ConfigurationSettings.GetConfig("system.net/defaultProxy") != null;
			}
		}

		/// <summary>
		/// Mode and Default together form the saved choice that the dialog, Create and the registry
		/// methods share. The static constructor fills them after these initializers have run.
		/// </summary>
		private static ProxyMode Mode = ProxyMode.Default;
		private static WebProxy Default;
		private static ICredentials _proxyCredentials = null;

	}
}
