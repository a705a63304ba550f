/*
 * Holds application-wide facts read from the main assembly and reports errors through a dialog
 * that can send them to a SOAP web service. Application2 takes the entry assembly on first use and
 * caches its product, title and configuration attributes. From the product name and version it
 * derives a per-user registry key and a local data folder. Its static constructor hooks the
 * Windows Forms thread exception event, so unhandled UI exceptions open AppMessage, as do
 * exceptions escaping Run. AppMessage shows the error, builds a text report from environment
 * values and the exception chain, and on OK sends it through the RegSvc proxy inside a Connection
 * scope.
 */
namespace ObvaDex {
using System;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using GlueW32.Internet;
using Microsoft.Win32;
using System.Threading;

public class Application2 {

	/// <summary>
	/// The cached attribute fields are all filled together in the MainAssembly setter, so a null
	/// here means none of them is loaded yet.
	/// </summary>
	private static Assembly _assembly = null;
	public static string NeutralCompanyName= "Fabrikam";
	private static Version _ver = null;
	private static AssemblyProductAttribute _product = null;
	private static AssemblyTitleAttribute _title = null;
	private static AssemblyConfigurationAttribute _configuration = null;

	/// <summary>
	/// Runs once, before any static member is first used, so the thread exception handler is
	/// attached as soon as the class is touched; calling the empty InitializeThreadExceptionHandler
	/// does nothing more than trigger this.
	/// </summary>
	static Application2() {
		InitializeThreadExceptionHandlerCore();
	}

	public static Assembly MainAssembly {
		get {
			EnsureLoad();
			return _assembly;
		}
		// The value can be set only once and must not be null; the attributes are read here so the
		// getters need no further reflection, and GetCustomAttribute yields null for any attribute
		// the assembly lacks.
		set {
			if (_assembly != null) {
				throw new InvalidOperationException("MainAssembly can set only once");
			}
			if (value == null) {
				throw new System.ArgumentNullException("value", "MainAssembly cannot be null");
			}
			_assembly = value;
			_product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyProductAttribute));
			_title = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyTitleAttribute));
			_configuration = (AssemblyConfigurationAttribute)Attribute.GetCustomAttribute(_assembly, typeof(AssemblyConfigurationAttribute));
		}
	}
	public static bool HasMainAssembly {
		get {
			return _assembly != null;
		}
	}
	/// <summary>
	/// Falls back to the entry assembly when no caller has set MainAssembly; going through the
	/// setter also fills the attribute cache.
	/// </summary>
	private static void EnsureLoad() {
		if (_assembly == null) {
			MainAssembly = Assembly.GetEntryAssembly();
		}
	}
	public static string ProductName {
		get {
			EnsureLoad();
			return _product.Product;
		}
	}
	/// <summary>
	/// Cached after the first read and taken from the main assembly's name.
	/// </summary>
	public static Version ProductVersion {
		get {
			if (_ver == null) {
				EnsureLoad();
				AssemblyName n = _assembly.GetName();
				_ver = n.Version;
			}
			return _ver;
		}
	}
	private static string GetProductVersion(string format) {
		Version v = ProductVersion;
		return string.Format(format, v.Major, v.Minor, v.Build, v.Revision);
	}
	/// <summary>
	/// Falls back to ProductName when the title attribute is missing or empty.
	/// </summary>
	public static string Title {
		get {
			EnsureLoad();
			if (_title == null || _title.Title.Length <= 0) {
				return ProductName;
			} else {
				return _title.Title;
			}
		}
	}
	/// <summary>
	/// Returns null, not an empty string, when no configuration is given.
	/// </summary>
	public static string Configuration {
		get {
			EnsureLoad();
			if (_configuration == null || _configuration.Configuration.Length <= 0) {
				return null;
			} else {
				return _configuration.Configuration;
			}
		}
	}
	/// <summary>
	/// Version of the assembly holding this class, which can differ from ProductVersion when
	/// another assembly is the main one.
	/// </summary>
	public static Version ObvaDexVersion {
		get {
			Assembly a = Assembly.GetExecutingAssembly();
			AssemblyName n = a.GetName();
			return n.Version;
		}
	}
	/// <summary>
	/// Changing the format drops the cached key, so the next UserAppDataRegistry read resolves the
	/// key again.
	/// </summary>
	public static string UserAppDataRegistryFormat {
		get {
			return _UserAppDataRegistryFormat;
		}
		set {
			_UserAppDataRegistryFormat = value;
			_key = null;
		}
	}
	/// <summary>
	/// Only the first three version parts are used, so every revision of one build shares a key.
	/// </summary>
	public static readonly string DefaultUserAppDataRegistryFormat = "\\{0}.{1}.{2}";
	private static string _UserAppDataRegistryFormat = DefaultUserAppDataRegistryFormat;
	private static RegistryKey _key = null;
	/// <summary>
	/// Resolved once and then cached; resolving may copy values from an older version's key or
	/// create an empty one.
	/// </summary>
	public static RegistryKey UserAppDataRegistry {
		get {
			if (_key != null) {
				return _key;
			}
			_key = GetUserAppDataRegistry(UserAppDataRegistryFormat);
			return _key;
		}
	}
	/// <summary>
	/// Opens the current version's key without creating it and without copying older data; a key
	/// that is found is cached like UserAppDataRegistry's.
	/// </summary>
	public static bool UserAppDataRegistryExists {
		get {
			if (_key != null) { return true; }
			_key = GetUserAppDataRegistry(UserAppDataRegistryFormat, null, false);
			return _key != null;
		}
	}
	private static Version _RegistryTakeOverVersion = null;
	/// <summary>
	/// Reading UserAppDataRegistry forces the lookup, which sets this only when values were copied
	/// from an older key; otherwise it stays null.
	/// </summary>
	public static Version RegistryTakeOverVersion {
		get {
			if (_key != null) {
				return _RegistryTakeOverVersion;
			}
			// Take Over できて初めてセットされる.
			RegistryKey tmp = UserAppDataRegistry;
			return _RegistryTakeOverVersion;
		}
	}
	/// <summary>
	/// Root under HKEY_CURRENT_USER shared by all versions; the format string supplies the
	/// backslash before the version part.
	/// </summary>
	private static string UserAppDataRegistryKeyNameRoot {
		get {
			return @"Software\" + NeutralCompanyName + @"\" + ProductName;
		}
	}
	/// <summary>
	/// With fCreate false the key is opened writable and null is returned if it is absent; with
	/// true it is created or opened.
	/// </summary>
	private static RegistryKey GetUserAppDataRegistry(string format, string subKey, bool fCreate) {
		string key = UserAppDataRegistryKeyNameRoot + GetProductVersion(format);
		if (subKey != null && subKey.Length > 0) {
			key += @"\" + subKey;
		}
		RegistryKey result = 
			fCreate ? 
			Registry.CurrentUser.CreateSubKey(key) :
			Registry.CurrentUser.OpenSubKey(key, true);
		return result;
	}
	private static RegistryKey TakeOverVersionedRegistry(string format) {
		RegistryKey order = Registry.CurrentUser.OpenSubKey(UserAppDataRegistryKeyNameRoot, true);
		if (order == null) {
			// なかった.
			return null;
		}
		try {
			string maxKey = null;
			Version ver = ProductVersion;
			Version maxVer = null;
			// Names that are not version strings make the Version constructor throw and are
			// skipped by the catch below.
			foreach (string key in order.GetSubKeyNames()) {
				try {
					Version keyVer = new Version(key);
					// 今よりも大きければ対象外.
					if (keyVer >= ver) {
						continue;
					} else {
						if (maxVer == null || keyVer > maxVer) {
							maxKey = key;
							maxVer = keyVer;
						}
					}
				} catch (Exception) {
					// 変なキー名はスルー.
				}
			}
			if (maxKey == null) {
				if (order.GetValue("Reg") != null) {
					_RegistryTakeOverVersion = new Version(0, 0, 0, 0);
					return TakeOverVersionedRegistry(format, order);
				} else {
					return null;
				}
			}
			_RegistryTakeOverVersion = maxVer;
			RegistryKey old = order.OpenSubKey(maxKey);
			try {
				return TakeOverVersionedRegistry(format, old);
			} finally {
				old.Close();
			}
		} finally {
			order.Close();
		}
	}
	/// <summary>
	/// Copies only the old key's values, not its subkeys, into the created key for the current
	/// format.
	/// </summary>
	private static RegistryKey TakeOverVersionedRegistry(string format, RegistryKey old) {
		RegistryKey result = GetUserAppDataRegistry(format, null, true);
		foreach (string k in old.GetValueNames()) {
			object o = old.GetValue(k);
			result.SetValue(k, o);
		}
		return result;
	}
	/// <summary>
	/// Order matters: an existing key for this version wins, then a copy from the newest older
	/// version, and only then an empty new key. A null format means the current format.
	/// </summary>
	internal static RegistryKey GetUserAppDataRegistry(string format) {
		if (format == null) {
			format = _UserAppDataRegistryFormat;
		}
		// The specified version.
		RegistryKey key = GetUserAppDataRegistry(format, null, false);
		if (key != null) {
			return key;
		}
		// Try to take over from past versions.
		key = TakeOverVersionedRegistry(format);
		if (key != null) {
			return key;
		}
		// Look like the first time. 
		return GetUserAppDataRegistry(format, null, true);
	}
	public static string LocalUserAppDataPath {
		get {
			DirectoryInfo result = new DirectoryInfo(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
			result = result.CreateSubdirectory(
				NeutralCompanyName + @"\" +
				ProductName + @"\" +
				ProductVersion.ToString(2)
				);
			return result.FullName;
		}
	}
	public static DialogResult ShowError(IWin32Window owner, string message, Exception err) {
		return ShowError(owner, message, err, MessageBoxButtons.OK);
	}
	/// <summary>
	/// A message containing {0} gets the exception text there; otherwise the text is appended after
	/// a blank line. The report dialog follows only when an exception is given and Shift and
	/// Control are held as the box closes.
	/// </summary>
	public static DialogResult ShowError(IWin32Window owner, string message, Exception err, MessageBoxButtons buttons) {
		if (err != null) {
			if (message.IndexOf("{0}") >= 0) {
				message = string.Format(message, err.Message);
			} else {
				message += "\r\n\r\n詳細 : " + err.Message;
			}
		}
		DialogResult result = MessageBox.Show(owner, message, Title, buttons, MessageBoxIcon.Error);
		if (err != null && IsHiddenKeyPressed) {
			AppMessage.TrySend(owner, message, err);
		}
		return result;
	}
	public static DialogResult ShowError(IWin32Window owner, string message) {
		return ShowError(owner, message, null);
	}
	/// <summary>
	/// True only while both Shift and Control are down; other modifiers are masked out.
	/// </summary>
	public static bool IsHiddenKeyPressed {
		get {
			return (((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == (Keys.Shift | Keys.Control)) ? true : false);
		}
	}
	public  static void InitializeThreadExceptionHandler() {
	}
	private static void InitializeThreadExceptionHandlerCore() {
		Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
	}
	/// <summary>
	/// Sends exceptions left unhandled on a UI thread to the report dialog with no owner window.
	/// </summary>
	private static void OnThreadException(object sender, ThreadExceptionEventArgs e) {
		AppMessage.TrySend(null, e.Exception);
	}
    /// <summary>
    /// A disposed main form cannot own the dialog, so the report is then shown without an owner.
    /// </summary>
    public static void Run(System.Windows.Forms.Form mainForm) {
        try {
            Application.Run(mainForm);
        } catch (Exception err) {
			if (mainForm.IsDisposed) {
				mainForm = null;
			}
            AppMessage.TrySend(mainForm, err);
        }
    }

}

/// <summary>
/// Modal dialog that shows an error, takes an optional mail address, and sends a text report when
/// OK is chosen.
/// </summary>
public class AppMessage : System.Windows.Forms.Form {

	private Exception Error;
	private System.Windows.Forms.TextBox txtMailAddress;
	private System.Windows.Forms.Button bOK;
	private System.Windows.Forms.Button bCancel;
	private System.Windows.Forms.CheckBox chkMail;
	private System.Windows.Forms.PictureBox pctIcon;
	private System.Windows.Forms.Label lMessage;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.Button bBreak;
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Private, so instances come only from TrySend; the Break button shows only with a debugger
	/// attached, and the final call syncs the mail box with the checkbox.
	/// </summary>
	private AppMessage(string message, Exception e) {
		InitializeComponent();
		Error = e;
		InitializeMessage(message, e);
		bBreak.Visible = Debugger.IsAttached;
		OnUpdateEnabled(null, null);
	}

	/// <summary>
	/// 使用されているリソースに後処理を実行します。
	/// </summary>
	protected override void Dispose( bool disposing ) {			
		if( disposing ) {
			if(components != null) {
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	#region Windows フォーム デザイナで生成されたコード

	/// <summary>
	/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
	/// コード エディタで変更しないでください。
	/// </summary>
	private void InitializeComponent() {
		this.lMessage = new System.Windows.Forms.Label();
		this.pctIcon = new System.Windows.Forms.PictureBox();
		this.txtMailAddress = new System.Windows.Forms.TextBox();
		this.bOK = new System.Windows.Forms.Button();
		this.bCancel = new System.Windows.Forms.Button();
		this.chkMail = new System.Windows.Forms.CheckBox();
		this.label1 = new System.Windows.Forms.Label();
		this.bBreak = new System.Windows.Forms.Button();
		this.SuspendLayout();
		// 
		// lMessage
		// 
		this.lMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.lMessage.Location = new System.Drawing.Point(64, 16);
		this.lMessage.Name = "lMessage";
		this.lMessage.Size = new System.Drawing.Size(312, 152);
		this.lMessage.TabIndex = 4;
		this.lMessage.Text = "label1";
		this.lMessage.UseMnemonic = false;
		// 
		// pctIcon
		// 
		this.pctIcon.Location = new System.Drawing.Point(16, 16);
		this.pctIcon.Name = "pctIcon";
		this.pctIcon.Size = new System.Drawing.Size(32, 32);
		this.pctIcon.TabIndex = 1;
		this.pctIcon.TabStop = false;
		// 
		// txtMailAddress
		// 
		this.txtMailAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.txtMailAddress.Location = new System.Drawing.Point(128, 184);
		this.txtMailAddress.Name = "txtMailAddress";
		this.txtMailAddress.Size = new System.Drawing.Size(200, 19);
		this.txtMailAddress.TabIndex = 0;
		this.txtMailAddress.Text = "";
		// 
		// bOK
		// 
		this.bOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.bOK.Location = new System.Drawing.Point(216, 264);
		this.bOK.Name = "bOK";
		this.bOK.TabIndex = 2;
		this.bOK.Text = "送る";
		// 
		// bCancel
		// 
		this.bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.bCancel.Location = new System.Drawing.Point(304, 264);
		this.bCancel.Name = "bCancel";
		this.bCancel.TabIndex = 3;
		this.bCancel.Text = "送らない";
		// 
		// chkMail
		// 
		this.chkMail.Checked = true;
		this.chkMail.CheckState = System.Windows.Forms.CheckState.Checked;
		this.chkMail.Location = new System.Drawing.Point(8, 184);
		this.chkMail.Name = "chkMail";
		this.chkMail.Size = new System.Drawing.Size(120, 16);
		this.chkMail.TabIndex = 5;
		this.chkMail.Text = "メールアドレス(&M) :";
		this.chkMail.CheckedChanged += new System.EventHandler(this.OnUpdateEnabled);
		// 
		// label1
		// 
		this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
		this.label1.Location = new System.Drawing.Point(24, 208);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(352, 48);
		this.label1.TabIndex = 1;
		this.label1.Text = "メールアドレスはなくても構いません。入力していただいた場合、エラー発生の状況をお問い合わせさせていただいたり、解決された場合にご連絡させていただくことがあります。いただいたメールアドレスは、問題の解決のためのみに使用され、それ以外の目的に使用されることはありません。";
		// 
		// bBreak
		// 
		this.bBreak.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
		this.bBreak.Location = new System.Drawing.Point(8, 264);
		this.bBreak.Name = "bBreak";
		this.bBreak.TabIndex = 6;
		this.bBreak.Text = "&Break";
		this.bBreak.Click += new System.EventHandler(this.bBreak_Click);
		// 
		// AppMessage
		// 
		this.AcceptButton = this.bOK;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
		this.CancelButton = this.bCancel;
		this.ClientSize = new System.Drawing.Size(394, 295);
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
																	  this.bBreak,
																	  this.label1,
																	  this.chkMail,
																	  this.bCancel,
																	  this.bOK,
																	  this.txtMailAddress,
																	  this.pctIcon,
																	  this.lMessage});
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "AppMessage";
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "エラーが発生しました";
		this.ResumeLayout(false);

	}
	#endregion

	/// <summary>
	/// The address box is editable only while the mail checkbox is checked.
	/// </summary>
	private void OnUpdateEnabled(object sender, EventArgs e) {
		txtMailAddress.Enabled = chkMail.Checked;
	}

	private void bBreak_Click(object sender, EventArgs e) {
		Debugger.Break();
	}

	/// <summary>
	/// The caption gets the application title when one exists; the mail box is prefilled from
	/// Register.MailAddress.
	/// </summary>
	private void InitializeMessage(string message, Exception e) {
		string title = Application2.Title;
		if (title != null) this.Text = title + " : エラーが発生しました";
		pctIcon.Image = SystemIcons.Error.ToBitmap();		
		lMessage.Text = message + 
				"\nご迷惑をおかけし、大変申し訳ありません。\n\n" +
				"エラーの内容: " + e.Message + "\n\n" +
				"エラーの原因を解析するため、このエラーをファブリカム㈱のサポート部門に送信してよろしいですか?\n\n" +				
				"- 上記以外の個人情報は送信されません。\n" +
				"- 送信する時にインターネットへの接続が必要です。";
		txtMailAddress.Text = Register.MailAddress;
	}
	/// <summary>
	/// An unchecked box yields an empty string, so the report leaves out the Mail line even if text
	/// was typed.
	/// </summary>
	private string MailAddress {
		get {
			if (!chkMail.Checked) {
				return "";
			} else {
				return txtMailAddress.Text;
			}
		}
		set {
			txtMailAddress.Text = value;
		}
	}
	/// <summary>
	/// Any failure, such as a missing key or value, yields null, which the report prints as an
	/// empty IE entry.
	/// </summary>
	public static string IeVersion {
		get {
			// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/shell/programmersguide/shell_basics/shell_basics.asp
			try {
				using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer"))
					return key.GetValue("Version").ToString();
			} catch {
				return null;
			}
		}
	}
	/// <summary>
	/// The web call runs inside a Connection scope for the owner window, ended by the using block
	/// even when the call throws.
	/// </summary>
	private static void Send(IWin32Window owner, string prod, string text) {
		using (new Connection(owner)) {
			RegSvc.RegSvc proxy = CreateRemoteObject();
			proxy.AppMessage(prod, text);
		}
	}
	/// <summary>
	/// An application setting named after the proxy type overrides the built-in address; a failure
	/// while reading settings keeps the default.
	/// </summary>
	internal static RegSvc.RegSvc CreateRemoteObject() {
		RegSvc.RegSvc result = new ObvaDex.RegSvc.RegSvc();
		try {
			string url = System.Configuration.ConfigurationSettings.AppSettings["ObvaDex.RegSvc.RegSvc"];
			if (url != null) {
				result.Url = url + "";
			}
		} catch (Exception) {}
		return result;
	}
	public static void Send(IWin32Window owner, string text) {
		Send(owner, Application2.ProductName, text);
	}
	private void Send(IWin32Window owner) {
		Send(owner, ToString(Error));
	}

	/// <summary>
	/// Report layout: an optional Mail line, then the environment lines, then each exception in the
	/// chain.
	/// </summary>
	private string ToString(Exception e) {
		System.Text.StringBuilder msg = new System.Text.StringBuilder();
		string mail = MailAddress;
		if (mail != null && mail.Length > 0) {
			GetErrorString(msg, "Mail", mail);
		}
		GetErrorString(msg, e);
		return msg.ToString();
	}
	/// <summary>
	/// Copies the full report to the clipboard only while Shift and Control are held; otherwise
	/// does nothing.
	/// </summary>
	public static void CopyErrorString(Exception e) {
		if (!Application2.IsHiddenKeyPressed) {
			return;
		}
		string s = GetErrorString(e);
		Clipboard.SetDataObject(s);
	}
	public static string GetErrorString(Exception e) {
		System.Text.StringBuilder msg = new System.Text.StringBuilder();
		GetErrorString(msg, e);
		return msg.ToString();
	}
	/// <summary>
	/// Shared and exposed by Versions, so entries added elsewhere are printed along with the five
	/// refreshed on each report; Hashtable order decides the line order.
	/// </summary>
	private static Hashtable _sysenv = new Hashtable();
	public static Hashtable Versions {
		get { return _sysenv; }
	}
	/// <summary>
	/// Each exception adds its message, type, HRESULT in hex, the native code for a Win32Exception,
	/// a dashed separator and its full ToString text; the loop then follows InnerException so
	/// nested causes come in order.
	/// </summary>
	public static void GetErrorString(System.Text.StringBuilder msg, Exception e) {
		// system/env
		_sysenv["Product"] = Application2.ProductName;
		_sysenv["Version"] = Application2.ProductVersion;
		_sysenv["OS"] = Environment.OSVersion;
		_sysenv["IE"] = IeVersion;
		_sysenv["CLR"] = Environment.Version;
		foreach (string key in _sysenv.Keys) {
			GetErrorString(msg, key, Convert.ToString(_sysenv[key]));
		}
		while (e != null) {
			msg.Append("Message: " + e.Message + "\r\n" +
				"Type: " + e.GetType().ToString() + "\r\n" +
				"HResult: 0x" + System.Runtime.InteropServices.Marshal.GetHRForException(e).ToString("X"));
			System.ComponentModel.Win32Exception w32 = e as System.ComponentModel.Win32Exception;
			if (w32 != null) {
				msg.Append("\r\nWin32: ");
				msg.Append(w32.NativeErrorCode);
			}
			msg.Append("\r\n----------\r\n");
			msg.Append(e.ToString());
			e = e.InnerException;
		}
	}
	/// <summary>
	/// Appends one "key: value" line ending in CRLF.
	/// </summary>
	private static void GetErrorString(System.Text.StringBuilder msg, string key, string value) {
		msg.Append(key);
		msg.Append(": ");
		msg.Append(value);
		msg.Append("\r\n");		
	}
	/// <summary>
	/// The clipboard copy runs for any button, but only OK sends; send failures are shown in a
	/// message box instead of being thrown.
	/// </summary>
	public static void TrySend(IWin32Window owner, string message, Exception e) {
		using (AppMessage dlg = new AppMessage(message, e)) {
			DialogResult result = dlg.ShowDialog(owner);
			CopyErrorString(e);
			if (result != DialogResult.OK) {
				return;
			}
			try {
				dlg.Send(owner);
				MessageBox.Show(owner, "送信しました。", dlg.Text);
			} catch (Exception err) {
				MessageBox.Show(owner, "送信できませんでした。\n\n" + err.Message, dlg.Text);
			}
		}
	}
	/// <summary>
	/// Uses a fixed message for unexpected errors.
	/// </summary>
	public static void TrySend(IWin32Window owner, Exception e) {
		TrySend(owner, "予期しないエラーが発生しました。", e);
	}
}

}
