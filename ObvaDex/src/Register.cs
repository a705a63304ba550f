/*
 * Gates product features on a registration state and shows the registration dialog. The state
 * lives in a RegisterLocalCache that is loaded lazily from the per-user registry key named by
 * UserAppDataRegistryFormat, so that field must be set before any state query. The trial start
 * date and version are kept separately under HKCU. Online validation passes through the cache to
 * the server, saves the cache, shows result messages, takes the returned AppSettings XML and
 * raises the static StateChanged event. Every dialog instance subscribes to that event to refresh
 * its labels. Static helpers build redirect URLs and a shared Help menu whose items open those
 * pages, the dialog or a validation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Web.Services;
using System.IO;
using System.Resources;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using GlueW32;

namespace ObvaDex
{
	public class Register : System.Windows.Forms.Form
	{
		/// <summary>
		/// Base for registration failures; ShowError turns any of these into a prompt that offers
		/// the registration dialog.
		/// </summary>
		public class NotRegisteredException : ApplicationException
		{
			public NotRegisteredException(string message)
				: base(message)
			{
			}
		}
		public class ExpiredException : NotRegisteredException
		{
			public ExpiredException(string message)
				: base(message)
			{
			}
		}
		/// <summary>
		/// Thrown by CheckRegisteredOrTrial when the state is Expired, with a fixed message that
		/// points the user at the Help menu's registration item.
		/// </summary>
		public class TrialExpriredException : ExpiredException
		{
			public TrialExpriredException()
				: base("体験版のご利用期限を過ぎました。\r\n\r\n詳細は、[ヘルプ] メニューの [製品登録] をご参照ください。")
			{
			}
		}

		/// <summary>
		/// Limits deserialization of the stored first-run blob to Version and DateTime and ignores
		/// the assembly name. Any other type name throws SerializationException, which reaches the
		/// caller of PersistFirstRunDate.
		/// </summary>
		sealed class FirstRunBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(Version).FullName)
				{
					return typeof(Version);
				}
				if (typeName == typeof(DateTime).FullName)
				{
					return typeof(DateTime);
				}
				throw new SerializationException(typeName);
			}
		}

		/// <summary>
		/// Shown in the key box once registered, in place of the real key.
		/// </summary>
		private const string RegisteredKeyDisplay = "********";
		/// <summary>
		/// Format strings for the top label; null values fall back to the texts set here or in
		/// CheckDefaultMessage. NotRegisteredMessage takes {0} days left and {1} trial length in
		/// days, and RegisteredMessage takes {0} local expiry and {1} days left. A null
		/// RegisteredMessage makes a registered dialog offer unregistration instead of renewal.
		/// </summary>
		public static string NotRegisteredMessage = null;
		public static string RegisteredMessage = null;
		public static string ExpiredMessage = null;

		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tMail;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button bOK;
		private System.Windows.Forms.Button bCancel;
		private System.Windows.Forms.TextBox tKey;
		private System.Windows.Forms.Label lTop;
		private System.Windows.Forms.LinkLabel bWeb;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.Label lBuy1;
		private System.Windows.Forms.Label lBuy2;
		/// <summary>
		/// Set once bOK_Click has run an online validation, whatever its outcome;
		/// ShowRegisterDialog returns it.
		/// </summary>
		private bool OnlineValidated = false;
		private LinkLabel lnkOfflineKey;

		/// <summary>
		/// Static, so one call to FireStateChanged refreshes every dialog constructed so far.
		/// </summary>
		public static EventHandler StateChanged;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Register()
		{

			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			StateChanged += new EventHandler(OnStateChanged);
		}

		static void FireStateChanged()
		{
			if (StateChanged != null)
			{
				StateChanged(typeof(Register), new EventArgs());
			}
		}
		/// <summary>
		/// The registry is read only on first use; later calls reuse the in-memory cache, so
		/// outside changes to the key are not seen until restart.
		/// </summary>
		static void EnsureLoadState()
		{
			if (_cache != null)
			{
				return;
			}
			RegistryKey key = Application2.GetUserAppDataRegistry(UserAppDataRegistryFormat);
			_cache = RegisterLocalCache.Load(key);
		}
		/// <summary>
		/// No-op until something has loaded the cache.
		/// </summary>
		static void SaveState()
		{
			if (_cache == null)
			{
				return;
			}
			RegistryKey key = Application2.GetUserAppDataRegistry(UserAppDataRegistryFormat);
			_cache.Save(key);
		}

		static RegisterLocalCache _cache = null;
		/// <summary>
		/// Trial length. Zero makes CanTrialExpire false, and CheckDefaultMessage then leaves the
		/// NotRegistered and Expired messages null.
		/// </summary>
		static public TimeSpan TrialExpireIn = TimeSpan.Zero;
		public enum StateValues
		{
			NotRegistered,
			Registered,
			Expired,
		}

		/// <summary>
		/// Each state query passes through here, so the first one loads the cache.
		/// </summary>
		static public StateValues State
		{
			get
			{
				EnsureLoadState();
				return _cache.State;
			}
		}

		static public bool CanTrialExpire
		{
			get
			{
				return TrialExpireIn != TimeSpan.Zero;
			}
		}
		static public bool CanExpire
		{
			get
			{
				EnsureLoadState();
				return _cache.CanExpire;
			}
		}
		static public int DaysLeft
		{
			get
			{
				EnsureLoadState();
				return _cache.DaysLeft;
			}
		}

		static internal string MailAddress
		{
			get
			{
				EnsureLoadState();
				return _cache.MailAddress;
			}
		}

		/// <summary>
		/// The registry value name comes from the product name: its UTF-7 bytes are reread as
		/// ASCII, and each char is moved up by one, with z wrapping to a and Z to A. For example
		/// "Az9" becomes "Ba:". The stored value is either absent (write now), a legacy string
		/// holding a FILETIME number, or a blob of a serialized Version followed by a DateTime.
		/// </summary>
		static private void PersistFirstRunDate(bool fForceWrite)
		{
			string t = Application2.ProductName;
			byte[] byteString = System.Text.Encoding.UTF7.GetBytes(t);
			t = System.Text.Encoding.ASCII.GetString(byteString);
			string productName = "";
			foreach (char c in t)
			{
				if (c == 'z')
				{
					productName += 'a';
				}
				else if (c == 'Z')
				{
					productName += 'A';
				}
				else
				{
					productName += (char)(c + 1);
				}
			}
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\GSFR");
			object o = key.GetValue(productName);
			// Forced writes come from AllowTrial after it has already set the new version and
			// date.
			if (fForceWrite || o == null)
			{
				// もとから未書き込みの場合は、まず、遡りで影響をうけないように現在の日時を入れる
				if (_FirstRunVersion == null)
				{
					// First write ever: the trial starts now with the current version, and these
					// are persisted right away.
					_FirstRunVersion = Application2.ProductVersion;
					_FirstRunDate = DateTime.UtcNow;
				}
				MemoryStream ms = new MemoryStream();
				BinaryFormatter f = new BinaryFormatter();
				f.Serialize(ms, _FirstRunVersion);
				f.Serialize(ms, _FirstRunDate);
				// GetBuffer may include unused trailing capacity; the reader only deserializes the
				// two objects and ignores what follows.
				key.SetValue(productName, ms.GetBuffer());
				ms.Close();
			}
			else if (o is string)
			{
				_FirstRunDate = System.DateTime.FromFileTime(long.Parse((string)o));
				_FirstRunVersion = new Version(0, 0, 0, 0);
			}
			else
			{
				MemoryStream ms = new MemoryStream((byte[])o);
				BinaryFormatter f = new BinaryFormatter();
				f.Binder = new FirstRunBinder();
				// Must read in the same order Serialize wrote: Version first, then DateTime.
				_FirstRunVersion = (Version)f.Deserialize(ms);
				_FirstRunDate = (DateTime)f.Deserialize(ms);
				ms.Close();
			}
			key.Close();
		}

		/// <summary>
		/// Extends the trial for a newer version, and only for users who are not registered. It
		/// applies when the remaining span is below span and the stored first-run version is older
		/// than ver. The date is set to now + span − TrialExpireIn, so FirstRunDate + TrialExpireIn
		/// lands span from now: with a 30-day trial and a 14-day span, the first run is moved to 16
		/// days ago.
		/// </summary>
		static public void AllowTrial(Version ver, TimeSpan span)
		{
			EnsureLoadState();
			// Null means the first-run record has not been read in this process yet.
			if (_FirstRunVersion == null)
			{
				PersistFirstRunDate(false);
			}
			if (IsRegistered())
			{
				return;
			}
			if (_cache.SpanLeft < span && _FirstRunVersion < ver)
			{
				_FirstRunVersion = Application2.ProductVersion;
				DateTime t = DateTime.UtcNow;
				t = t.Add(span);
				_FirstRunDate = t.Subtract(TrialExpireIn);
				PersistFirstRunDate(true);
			}
		}
		static public void AllowTrial(TimeSpan span)
		{
			AllowTrial(Application2.ProductVersion, span);
		}

		static public DateTime FirstRunDate
		{
			get
			{
				if (_FirstRunVersion == null)
				{
					PersistFirstRunDate(false);
				}
				return _FirstRunDate;
			}
		}

		/// <summary>
		/// Settings XML from the last validation response; each validation replaces it, possibly
		/// with null.
		/// </summary>
		static public XmlNode AppSettings = null;
		static public string AppSettingsVersion = null;

		public static string UserAppDataRegistryFormat = null;


		/// <summary>
		/// Returns false only on ServerError; None and Expired outcomes still count as a successful
		/// contact.
		/// </summary>
		public static bool ValidateOnline(IWin32Window owner)
		{
			RegSvc.OrderState s = ValidateOnline(owner, RegSvc.Mode.Verify, false);
			return s.State != RegSvc.StateValues.ServerError;
		}
		/// <summary>
		/// The old state is captured before the server call so messages appear only on transitions.
		/// The cache is saved before any message box, so the result is already stored while the
		/// user reads it.
		/// </summary>
		private static RegSvc.OrderState ValidateOnline(IWin32Window owner, RegSvc.Mode mode, bool IsFromRegDlg)
		{
			BusyState.Begin(IsFromRegDlg ? "登録内容を確認中です..." : "最新の構成ファイルを確認中です...");
			EnsureLoadState();
			StateValues oldstate = State;
			RegSvc.OrderState s = _cache.ValidateOnline(owner, mode, Application2.ProductName);
			SaveState();
			BusyState.End();
			switch (s.State)
			{
			case RegSvc.StateValues.ServerError:
				// Fallback detail text when the server sent none.
				if (s.StateDetail == null || s.StateDetail.Length == 0)
				{
					s.StateDetail = "現在混んでいる可能性があります。しばらくたってから再度実行してみてください。";
				}
				ShowMessage(owner, s, IsFromRegDlg ? "登録を確認できませんでした。" : "最新の構成ファイルを取得できませんでした。", null);
				break;
			case RegSvc.StateValues.Paid:
				if (oldstate != Register.StateValues.Registered)
				{
					// ダイアログから呼ばれている場合は、View からの呼び出しなのでダイアログを出す。
					if (IsFromRegDlg)
					{
						ShowMessage(owner, s, mode == RegSvc.Mode.DeleteMac ? "登録を削除しました。" : "登録完了しました。", null);
					}
				}
				break;
			case RegSvc.StateValues.Expired:
				if (oldstate != Register.StateValues.Expired)
				{
					if (IsFromRegDlg)
					{
						ShowMessage(owner, s, "ご利用期限を過ぎました。", null);
					}
					else
					{
						// Outside the dialog, the user is asked whether to open the registration
						// dialog.
						NotRegisteredError("ご利用期限を過ぎました。");
					}
				}
				break;
			case RegSvc.StateValues.None:
				// このマシンではこのキーでは誰も使用していない。
				if (mode != RegSvc.Mode.DeleteMac)
				{
					// DeleteMac が成功した場合でもリロールしない。削除ボタンでダイアログを消しても inmem 的には登録状態に見える。再起動で処理される。
					if (_cache.id != 0)
					{
						// 本業務サーバ利用中の場合はクリアする
						_cache.id = 0;
						SaveState();
					}
				}
				if (IsFromRegDlg)
				{
					ShowMessage(owner, s, mode == RegSvc.Mode.DeleteMac ? "この入力内容でこのパソコンでのご登録が確認できませんでした。" : "この入力内容でのお支払いが確認できませんでした。", "入力内容を再度確認してください。");
				}
				break;
			}
			// Set on every outcome, ServerError included, so a failed call can clear earlier
			// settings.
			AppSettings = s.appSettings;
			if (AppSettings != null)
			{
				// The result is ignored here; a too-old application version ends the application
				// inside that call.
				CheckAppSettingsVersion(owner);
			}
			FireStateChanged();
			return s;
		}
		/// <summary>
		/// Returns true when there are no settings, no attributes, no appversionmin, or the current
		/// version meets it; the version attribute is recorded along the way. For example,
		/// appversionmin "2.1" with a current version of 2.0.5 shows the notice, opens the update
		/// page and calls Exit. DoEvents lets the exit messages run. A malformed appversionmin
		/// makes the Version constructor throw.
		/// </summary>
		static private bool CheckAppSettingsVersion(IWin32Window owner)
		{
			if (AppSettings == null)
			{
				return true;
			}
			XmlAttributeCollection c = AppSettings.Attributes;
			if (c == null)
			{
				return true;
			}
			XmlAttribute a = c["version"];
			if (a != null)
			{
				AppSettingsVersion = a.Value;
			}
			a = c["appversionmin"];
			if (a == null)
			{
				return true;
			}
			Version VersionCurrent = Application2.ProductVersion;
			Version VersionRequired = new Version(a.Value);
			if (VersionCurrent >= VersionRequired)
			{
				return true;
			}
			MessageBox.Show(
				owner,
				"新しい構成ファイルに更新しましたが、この構成ファイルは\n"+
					"現在お使いのものよりも新しいバージョンが必要です。\n\n"+
					"お手数ですが、新しいバージョンに更新してください。\n\n"+
					"[OK] をクリックすると、現在の作業を終了し、\n"+
					"新しいバージョンのご案内を表示します。",
				Application2.Title);
			OnHelpMenuSoftwareUpdate(null, null);
			System.Windows.Forms.Application.Exit();
			System.Windows.Forms.Application.DoEvents();
			return false;
		}

		/// <summary>
		/// Server detail takes precedence over msg2; msg2 is appended only when no detail came
		/// back.
		/// </summary>
		static private DialogResult ShowMessage(IWin32Window owner, RegSvc.OrderState state, string msg, string msg2)
		{
			if (state.StateDetail != null && state.StateDetail.Length > 0)
			{
				msg += "\n\n" + state.StateDetail;
			}
			else if (msg2 != null)
			{
				msg += "\n\n" + msg2;
			}
			return MessageBox.Show(owner, msg, Application2.Title);
		}

		static DateTime _FirstRunDate;
		static Version _FirstRunVersion = null;

		static public bool IsNotRegistered()
		{
			return State == StateValues.NotRegistered;
		}
		static public bool IsRegistered()
		{
			return State == StateValues.Registered;
		}
		/// <summary>
		/// NotRegistered is the trial state, so this is true for both registered and trial users.
		/// </summary>
		static public bool IsRegisteredOrTrial()
		{
			return State != StateValues.Expired;
		}
		/// <summary>
		/// The owner overloads open the dialog when the check fails, then query the state again.
		/// </summary>
		static public bool IsRegistered(IWin32Window owner)
		{
			if (State == StateValues.Registered)
			{
				return true;
			}
			ShowRegisterDialog(owner);
			return IsRegistered();
		}
		static public bool IsRegisteredOrTrial(IWin32Window owner)
		{
			if (State == StateValues.Registered)
			{
				return true;
			}
			ShowRegisterDialog(owner);
			return IsRegisteredOrTrial();
		}
		static public bool IsExpired()
		{
			return State == StateValues.Expired;
		}
		static public bool IsNotRegistered(IWin32Window owner)
		{
			if (! IsNotRegistered())
			{
				return false;
			}
			ShowRegisterDialog(owner);
			return IsNotRegistered();
		}
		static public bool IsExpired(IWin32Window owner)
		{
			if (State != StateValues.Expired)
			{
				return false;
			}
			ShowRegisterDialog(owner);
			return State == StateValues.Expired;
		}
		/// <summary>
		/// Answering Yes opens the registration dialog; the result reports whether the state is
		/// Registered afterwards.
		/// </summary>
		static public bool NotRegisteredError(IWin32Window owner, string msg)
		{
			msg += "\n\n製品登録に関する情報を表示しますか?";
			if (MessageBox.Show(owner, msg, Application2.Title,
				MessageBoxButtons.YesNo, MessageBoxIcon.Information)==DialogResult.Yes)
			{
				ShowRegisterDialog(null);
			}
			return State == StateValues.Registered;
		}
		static public bool NotRegisteredError(string msg)
		{
			return NotRegisteredError(null, msg);
		}
		/// <summary>
		/// When registered and not forced, returns true at once. A forced check validates online: a
		/// server failure denies, and a user who is still registered passes. Otherwise the dialog
		/// opens. If the dialog ran no validation and a forced check is still pending, it validates
		/// here. The resulting state is then mapped to ifNotRegistered, ifExpired or true.
		/// </summary>
		static public bool CheckFeature(IWin32Window owner, bool forceValidateOnline, bool ifNotRegistered, bool ifExpired)
		{
			if (IsRegistered())
			{
				if (! forceValidateOnline)
				{
					return true;
				}
				else
				{
					if (! ValidateOnline(owner))
					{
						return false; // deny if server failed
					}
					forceValidateOnline = false;
					if (IsRegistered())
					{
						return true;
					}
				}
			}
			bool opened = ShowRegisterDialog(owner);
			if (!opened)
			{
				if (forceValidateOnline)
				{
					// Lets pending window messages from the closed dialog run before the blocking
					// online call.
					Application.DoEvents();
					if (! ValidateOnline(owner))
					{
						return false;
					}
				}
			}
			switch (State)
			{
			case StateValues.NotRegistered:
				return ifNotRegistered;
			case StateValues.Expired:
				return ifExpired;
			case StateValues.Registered:
				return true;
			}
			return false;
		}
		static public bool ShowError(IWin32Window owner, NotRegisteredException err)
		{
			return NotRegisteredError(owner, err.Message);
		}
		/// <summary>
		/// The dialog appears only with a non-null owner; the exception is thrown only if the state
		/// ends up Expired.
		/// </summary>
		static public void CheckRegisteredOrTrial(IWin32Window owner)
		{
			if (State == StateValues.Registered)
			{
				return;
			}
			if (owner != null)
			{
				ShowRegisterDialog(owner);
			}
			if (! IsRegisteredOrTrial())
			{
				throw new TrialExpriredException();
			}
		}
		static public void CheckRegisteredOrTrial()
		{
			CheckRegisteredOrTrial(null);
		}
		/// <summary>
		/// Modal. The result tells whether an online validation ran, not whether the user is
		/// registered.
		/// </summary>
		static public bool ShowRegisterDialog(IWin32Window owner)
		{
			Register dlg = new Register();
			dlg.ShowDialog(owner);
			return dlg.OnlineValidated;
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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.lTop = new System.Windows.Forms.Label();
			this.bCancel = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lBuy1 = new System.Windows.Forms.Label();
			this.lBuy2 = new System.Windows.Forms.Label();
			this.tMail = new System.Windows.Forms.TextBox();
			this.tKey = new System.Windows.Forms.TextBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bWeb = new System.Windows.Forms.LinkLabel();
			this.lVersion = new System.Windows.Forms.Label();
			this.lnkOfflineKey = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lTop
			// 
			this.lTop.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lTop.Location = new System.Drawing.Point(8, 48);
			this.lTop.Name = "lTop";
			this.lTop.Size = new System.Drawing.Size(304, 64);
			this.lTop.TabIndex = 0;
			this.lTop.Text = "本製品は未登録のため、以下の制限事項があります。5 行分のスペースが必要です。5 行分のスペースが必要です。5 行分のスペースが必要です。5 行分のスペースが必要です。5 行分のスペースが必要です。5 行分のスペースが必要です。";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bCancel.Location = new System.Drawing.Point(216, 272);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(96, 23);
			this.bCancel.TabIndex = 8;
			this.bCancel.Text = "試用を続ける";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 216);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "メールアドレス(&M) :";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 240);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 16);
			this.label5.TabIndex = 5;
			this.label5.Text = "製品キー(&P) :";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lBuy1
			// 
			this.lBuy1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lBuy1.Location = new System.Drawing.Point(8, 120);
			this.lBuy1.Name = "lBuy1";
			this.lBuy1.Size = new System.Drawing.Size(304, 16);
			this.lBuy1.TabIndex = 1;
			this.lBuy1.Text = "購入すると、製品キーがメールで送られます。";
			// 
			// lBuy2
			// 
			this.lBuy2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lBuy2.Location = new System.Drawing.Point(8, 160);
			this.lBuy2.Name = "lBuy2";
			this.lBuy2.Size = new System.Drawing.Size(304, 48);
			this.lBuy2.TabIndex = 2;
			this.lBuy2.Text = "購入済みの方は、メールアドレスと製品キーを入力して、[登録] ボタンをクリックしてください。インターネットに接続され、確認が行われると登録完了です。";
			// 
			// tMail
			// 
			this.tMail.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.tMail.Location = new System.Drawing.Point(112, 216);
			this.tMail.Name = "tMail";
			this.tMail.Size = new System.Drawing.Size(200, 19);
			this.tMail.TabIndex = 4;
			this.tMail.Text = "";
			this.tMail.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// tKey
			// 
			this.tKey.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.tKey.Location = new System.Drawing.Point(112, 240);
			this.tKey.Name = "tKey";
			this.tKey.Size = new System.Drawing.Size(200, 19);
			this.tKey.TabIndex = 6;
			this.tKey.Text = "";
			this.tKey.TextChanged += new System.EventHandler(this.OnTextChanged);
			// 
			// bOK
			// 
			this.bOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.bOK.Location = new System.Drawing.Point(128, 272);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(80, 23);
			this.bOK.TabIndex = 7;
			this.bOK.Text = "登録";
			this.bOK.Click += new System.EventHandler(this.bOK_Click);
			// 
			// bWeb
			// 
			this.bWeb.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.bWeb.Location = new System.Drawing.Point(8, 136);
			this.bWeb.Name = "bWeb";
			this.bWeb.Size = new System.Drawing.Size(304, 16);
			this.bWeb.TabIndex = 9;
			this.bWeb.TabStop = true;
			this.bWeb.Text = "購入方法や価格などについてはここをクリックしてください";
			this.bWeb.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.GoToWeb);
			// 
			// lVersion
			// 
			this.lVersion.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lVersion.Location = new System.Drawing.Point(8, 8);
			this.lVersion.Name = "lVersion";
			this.lVersion.Size = new System.Drawing.Size(304, 32);
			this.lVersion.TabIndex = 10;
			// 
			// lnkOfflineKey
			// 
			this.lnkOfflineKey.Location = new System.Drawing.Point(8, 272);
			this.lnkOfflineKey.Name = "lnkOfflineKey";
			this.lnkOfflineKey.Size = new System.Drawing.Size(112, 23);
			this.lnkOfflineKey.TabIndex = 11;
			this.lnkOfflineKey.TabStop = true;
			this.lnkOfflineKey.Text = "オフラインキーについて";
			this.lnkOfflineKey.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkOfflineKey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnOfflineKey);
			// 
			// Register
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(322, 303);
			this.Controls.Add(this.lnkOfflineKey);
			this.Controls.Add(this.lVersion);
			this.Controls.Add(this.bWeb);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.tKey);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.tMail);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.lBuy2);
			this.Controls.Add(this.lBuy1);
			this.Controls.Add(this.lTop);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Register";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "製品登録";
			this.Load += new System.EventHandler(this.OnLoad);
			this.ResumeLayout(false);

		}
		#endregion

		private void OnLoad(object sender, System.EventArgs e)
		{
			OnStateChanged(typeof(Register), new EventArgs());
			// The offline key link is visible only when OfflineKey.AllowOfflineKey allows it.
			lnkOfflineKey.Visible = OfflineKey.AllowOfflineKey;
		}
		void CheckDefaultMessage()
		{
			if (CanTrialExpire)
			{
				if (NotRegisteredMessage == null)
				{
					NotRegisteredMessage = "本製品は未登録のため、{1} 日間だけすべての機能をご利用いただけます。\n\n"+
						"あと {0} 日間利用することができます。利用期限が近づいたら、購入して登録してください。";
				}
				if (ExpiredMessage == null)
				{
					ExpiredMessage = "体験版のご利用期限を過ぎました。\n\n";
				}
			}
		}
		private void OnStateChanged(object sender, EventArgs e)
		{
			Version VersionCurrent = Application2.ProductVersion;
			string ver = VersionCurrent.ToString();
			if (AppSettingsVersion != null && AppSettingsVersion.Length > 0)
			{
				ver += "/" + AppSettingsVersion;
			}
			string conf = Application2.Configuration;
			if (conf != null && conf.Length > 0)
			{
				ver += "/" + conf;
			}
			lVersion.Text = string.Format("{0} Version {1} ({2})",
				Application2.Title,
				VersionCurrent.ToString(VersionCurrent.Build != 0 ? 3 : 2),
				ver);

			CheckDefaultMessage();
			switch (State)
			{
			case StateValues.NotRegistered:
				lTop.Text = string.Format(
					NotRegisteredMessage,
					_cache.DaysLeft,
					TrialExpireIn.Days);
				this.tMail.Enabled = true;
				this.bOK.Text = "登録";
				this.bCancel.Text = "試用を続ける";
				break;
			case StateValues.Registered:
				this.tMail.Enabled = false;
				if (RegisteredMessage == null)
				{
					this.lTop.Text = "登録が完了していますので、すべての機能をお使いいただけます。";
					this.lBuy1.Visible = bWeb.Visible = lBuy2.Visible = false;
					this.tKey.Text = RegisteredKeyDisplay;
					tKey.Enabled = false;
					this.bOK.Text = "登録解除";
					this.bCancel.Text = "キャンセル";
				}
				else
				{
					lTop.Text = string.Format(
						RegisteredMessage,
						_cache.Expire.ToLocalTime(),
						_cache.DaysLeft);
					this.bOK.Text = "更新";
					this.bCancel.Text = "今は更新しない";
				}
				break;
			case StateValues.Expired:
				this.lTop.Text = ExpiredMessage;
				// In the Expired state the mail box stays editable only when there is no id or no
				// stored address.
				this.tMail.Enabled = (_cache.id == 0 || _cache.MailAddress.Length == 0);
				this.bOK.Text = "登録";
				this.bCancel.Text = "キャンセル";
				break;
			}
			// Reset from the cache on every state change, overwriting anything typed into the box.
			this.tMail.Text = _cache.MailAddress;
			OnTextChanged(null, null);
		}

		/// <summary>
		/// Uppercases the key while keeping the caret and selection. The assignment fires this
		/// handler once more, which then stops because the text is already uppercase. OK is enabled
		/// only when both boxes are non-empty; the asterisk placeholder counts as non-empty.
		/// </summary>
		private void OnTextChanged(object sender, System.EventArgs e)
		{
			string t = this.tKey.Text;
			string v = t.ToUpper();
			if (t != v)
			{
				int i = this.tKey.SelectionStart;
				int len = this.tKey.SelectionLength;
				this.tKey.Text = v;
				this.tKey.SelectionStart = i;
				this.tKey.SelectionLength = len;
			}
			this.bOK.Enabled = this.tMail.Text.Length > 0 && this.tKey.Text.Length > 0;
		}

		/// <summary>
		/// The mode is chosen from the cache: an id of 0 sends Buy with the typed key. An existing
		/// id with no RegisteredMessage sends DeleteMac, which leaves ProductKey untouched, so the
		/// asterisk placeholder is never sent. Otherwise it sends Renew with the typed key.
		/// </summary>
		private void bOK_Click(object sender, System.EventArgs e)
		{
			Button b = (Button)sender;
			string o = b.Text;
			b.Text = "確認中...";
			b.Enabled = false;
			try
			{
				// Stored before the call, so the address stays in the cache even if validation
				// fails.
				_cache.MailAddress = this.tMail.Text.Trim();
				string key = this.tKey.Text.Trim();
				RegSvc.Mode mode;
				if (_cache.id == 0)
				{
					mode = RegSvc.Mode.Buy;
					_cache.ProductKey = key;
				}
				else
				{
					if (RegisteredMessage == null)
					{
						if (Application2.IsHiddenKeyPressed)
						{
							// Swaps in a fresh cache in memory only; no SaveState call follows
							// here.
							_cache = new RegisterLocalCache();
							FireStateChanged();
							this.DialogResult = DialogResult.OK;
							return;
						}
						if (_cache.IsOfflineKey)
						{
							MessageBox.Show(this, "オフラインキーで登録した場合には、登録解除することはできません。", Application2.Title);
							DialogResult = DialogResult.OK;
							return;
						}
						mode = RegSvc.Mode.DeleteMac;
					}
					else
					{
						mode = RegSvc.Mode.Renew;
						_cache.ProductKey = key;
					}
				}
				ValidateOnline(this, mode, true);
				this.OnlineValidated = true;
				// Closes the dialog only when the requested change took effect; otherwise it stays
				// open for another try.
				if ((mode == RegSvc.Mode.DeleteMac && State == StateValues.NotRegistered)
					|| (mode != RegSvc.Mode.DeleteMac && State == StateValues.Registered))
				{
					DialogResult = DialogResult.OK;
				}
			}
			finally
			{
				// The finally block runs on the early returns as well, so the button is always
				// restored.
				b.Text = o;
				b.Enabled = true;
			}
		}

		private void bCancel_Click(object sender, System.EventArgs e)
		{
			// The button's DialogResult closes the dialog whether or not this branch runs.
			if (Application2.IsHiddenKeyPressed)
			{
				_cache = new RegisterLocalCache();
				FireStateChanged();
			}
		}

		private void GoToWeb(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// "Buy" while a trial can expire or the user is unregistered, otherwise "Renew".
			GoToRedir(CanTrialExpire || IsNotRegistered() ? "Buy" : "Renew",
				"appver=" + Application2.ProductVersion.ToString());
		}

		static private string GetRedirUrl()
		{
			string url = null;
			try
			{
				// Errors reading the configuration are recorded through
				// AppMessage.CopyErrorString, and the built-in address is used instead.
				url = System.Configuration.ConfigurationSettings.AppSettings["ObvaDex.Register.Redir"];
			}
			catch (Exception ex)
			{
				AppMessage.CopyErrorString(ex);
			}
			if (url != null)
			{
				url += "";
			}
			else
			{
				url = "http://www.vendor.example/Redir.aspx";
			}
			return url;
		}
		static public Uri GetRedirUri(bool fApp, string key, string query)
		{
			if (fApp)
			{
				key = key == null ? Application2.ProductName : Application2.ProductName + "/" + key;
			}
			if (query != null && query.Length > 0)
			{
				key = key + "&" + query;
			}
			Uri u = new Uri(GetRedirUrl() + "?p=" + key);
			return u;
		}

		static public void GoToWeb(string url)
		{
			try
			{
				// Opens the URL with the shell's default handler; any failure is swallowed.
				Process.Start(url);
			}
			catch (Exception)
			{
			}
		}

		static private void GoToRedir(bool fApp, string key, string query)
		{
			GoToWeb(GetRedirUri(fApp, key, query).AbsoluteUri);
		}
		static public void GoToRedir(string key, string query)
		{
			GoToRedir(true, key, query);
		}
		static public void GoToRedir(string key)
		{
			GoToRedir(true, key, "");
		}
		static public void GoToRedir()
		{
			GoToRedir(true, null, "");
		}

		/// <summary>
		/// Finds an owner window for menu and control senders; any other sender yields null, and
		/// dialogs then open unowned.
		/// </summary>
		static private System.Windows.Forms.Form GetForm(object sender)
		{
			Type t = sender.GetType();
			if (typeof(Menu).IsAssignableFrom(t))
			{
				return ((Menu)sender).GetMainMenu().GetForm();
			}
			else if (typeof(Control).IsAssignableFrom(t))
			{
				return ((Control)sender).FindForm();
			}
			return null;
		}

		static public void OnHelpMenuHelp(object sender, EventArgs e)
		{
			GoToRedir("Help");
		}
		static public void OnHelpMenuProductWeb(object sender, EventArgs e)
		{
			GoToRedir();
		}
		static public void OnHelpMenuSoftwareUpdate(object sender, EventArgs e)
		{
			GoToRedir("Update", "appver=" + Application2.ProductVersion.ToString());
		}
		static public void OnValidateOnline(object sender, EventArgs e)
		{
			ValidateOnline(GetForm(sender));
		}
		static public void OnHelpMenuSupport(object sender, EventArgs e)
		{
			GoToRedir("Support");
		}
		static public void OnHelpMenuRegister(object sender, EventArgs e)
		{
			ShowRegisterDialog(GetForm(sender));
		}
		/// <summary>
		/// Shared items built once by CreateHelpMenuItems and reused by each AddHelpMenuItems call.
		/// </summary>
		static public MenuItem MenuItemHelpHelp = null;
		static public MenuItem MenuItemHelpProductWeb = null;
		static public MenuItem MenuItemHelpSoftwareUpdate = null;
		static public MenuItem MenuItemHelpValidateOnline = null;
		static public MenuItem MenuItemHelpSupport = null;
		static public MenuItem MenuItemHelpRegister = null;
		static private void CreateHelpMenuItems()
		{
			MenuItemHelpHelp = new MenuItem("ヘルプ(&H)...", new System.EventHandler(Register.OnHelpMenuHelp), Shortcut.F1);
			MenuItemHelpProductWeb = new MenuItem("ホームページ(&G)...", new System.EventHandler(Register.OnHelpMenuProductWeb));
			MenuItemHelpSoftwareUpdate = new MenuItem("ソフトウェアの更新(&U)...", new System.EventHandler(Register.OnHelpMenuSoftwareUpdate));
			MenuItemHelpValidateOnline = new MenuItem("構成ファイルの更新(&C)...", new System.EventHandler(Register.OnValidateOnline));
			MenuItemHelpSupport = new MenuItem("オンライン サポート(&S)...", new System.EventHandler(Register.OnHelpMenuSupport));
			MenuItemHelpRegister = new MenuItem("製品登録(&R)...", new System.EventHandler(Register.OnHelpMenuRegister));
		}

		static public Menu MenuHelp = null;

		/// <summary>
		/// A MainMenu gets a new top-level Help item to hold the entries; any other menu receives
		/// them directly. The order is Help, separator, web page, update, an optional validation
		/// item, support, separator, registration. MenuHelp records the menu that was filled.
		/// </summary>
		static public Menu AddHelpMenuItems(Menu menu, bool fIncludeValidateOnline)
		{
			if (menu.GetType() == typeof(MainMenu))
			{
				MenuItem top = new MenuItem("ヘルプ(&H)");
				menu.MenuItems.Add(top);
				menu = top;
			}
			MenuHelp = menu;
			if (Register.MenuItemHelpHelp == null)
			{
				Register.CreateHelpMenuItems();
			}
			{
				Menu t = menu;
				Menu.MenuItemCollection c = t.MenuItems;
				c.AddRange(new MenuItem[]{
					Register.MenuItemHelpHelp,
					new MenuItem("-"),
					Register.MenuItemHelpProductWeb,
					Register.MenuItemHelpSoftwareUpdate});
				if (fIncludeValidateOnline)
				{
					c.Add(Register.MenuItemHelpValidateOnline);
				}
				c.AddRange(new MenuItem[]{
					Register.MenuItemHelpSupport,
					new MenuItem("-"),
					Register.MenuItemHelpRegister});
			}
			return menu;
		}

		void OnOfflineKey(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The offline key dialog is modal and disposed when it closes.
			using (OfflineKey dlg = new OfflineKey())
			{
				dlg.ShowDialog(this);
			}
		}
	}
}
