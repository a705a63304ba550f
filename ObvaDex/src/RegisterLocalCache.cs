/*
 * Keeps a user's product registration in a registry value and decides from it whether the product
 * is registered, on trial or expired. Load reads the scrambled bytes back through a
 * BinaryFormatter limited to five value types. Save writes the same eight values in the same
 * order, so both sequences must change together. ValidateOnline first tries a local product-key
 * check and otherwise asks the remote service. The returned expiry, clock offset and id are copied
 * into the fields through ConvertFrom. State, SpanLeft and DaysLeft then derive the status from
 * id, Expire and TimeOffset, or from the trial settings when id is 0.
 */
using System;
using System.IO;
using GlueW32.Internet;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

//--------------------------------------------------------
namespace ObvaDex {
//--------------------------------------------------------

/// <summary>
/// 製品登録情報のローカルキャッシュ
/// </summary>
[Serializable]
internal class RegisterLocalCache {
	/// <summary>
	/// Value name of the earlier format; it is only tested for presence and deleted, never
	/// deserialized.
	/// </summary>
	const string RegKeyName1 = "Reg";
	const string RegKeyName = "Reg2";

	// **** シリアライズするクラス内容
	public Version LibVersion;
	public string AppName;				// アプリ名
	public Version AppVersion;			// アプリのバージョン

	//--------------------------------------------------------

    public string MailAddress = "";
    public string ProductKey = "";

	// 今回ネットから読み込んだデータ
	public DateTime Expire = DateTime.MinValue;
	/// <summary>
	/// Difference between the server clock and local UTC at the last check; Now adds it back so
	/// expiry is judged against server time.
	/// </summary>
	public TimeSpan TimeOffset = TimeSpan.Zero;
	/// <summary>
	/// Registration id from the server; 0 means no registration, and the offline key path sets it
	/// to 1.
	/// </summary>
	public int id = 0;

	/// <summary>
	/// Always returns an instance: when the value is absent or unreadable, the fields not yet read
	/// keep their defaults, so id stays 0 and only a message box tells the user.
	/// </summary>
	public static RegisterLocalCache Load(RegistryKey key) {
		RegisterLocalCache rlc = new RegisterLocalCache();
		byte[] rgb = (byte[])key.GetValue(RegKeyName);
		if (rgb != null) {
			try {
				rlc.Load(rgb);
			}
			catch (Exception) {
				AskForReRegsiter("製品登録情報を読み込めませんでした。");
			}
		}
		else {
			// 前バージョンの RegKeyName1 が残っていれば、それはバージョン不整合が原因。
			if (key.GetValue(RegKeyName1) != null) {
				AskForReRegsiter("以前のバージョンの製品登録情報を\r\n新しいバージョンに変換できませんでした。");
			}
		}

		return rlc;
	}

	/// <summary>
	/// Reads the values in exactly the order Save wrote them; reordering either side makes a cast
	/// fail, and Load(RegistryKey) falls back to the re-register message.
	/// </summary>
	private void Load(byte[] rgb) {
		rgb = (byte[])rgb.Clone();	// Mono's registry hands out its own array: unscrambling it in place stored it plain
		// Undoes the scrambling Save applied after serializing, working on the private copy.
		Scrambler.ReversibleScramble(rgb);
		BinaryFormatter bf = new BinaryFormatter();
		// The binder limits what the stream may instantiate to the types accepted in CacheBinder.
		bf.Binder = new CacheBinder();
		MemoryStream ms = new MemoryStream(rgb);

		LibVersion = (Version)bf.Deserialize(ms);
		AppName = (string)bf.Deserialize(ms);
		AppVersion = (Version)bf.Deserialize(ms);

		MailAddress = (string)bf.Deserialize(ms);
		ProductKey = (string)bf.Deserialize(ms);
		Expire = (DateTime)bf.Deserialize(ms);
		TimeOffset = (TimeSpan)bf.Deserialize(ms);
		id = (int)bf.Deserialize(ms);
	}

	// 保存した値の型だけを復元する
	private sealed class CacheBinder : SerializationBinder {
		public override Type BindToType(string assemblyName, string typeName) {
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type == typeof(Version) || type == typeof(string) || type == typeof(DateTime) ||
				type == typeof(TimeSpan) || type == typeof(int)) {
				return type;
			}
			throw new SerializationException("許可されていない型です : " + typeName);
		}
	}

	/// <summary>
	/// Writes the library and application identity taken from Application2 rather than the loaded
	/// LibVersion, AppName and AppVersion fields. The registration fields follow, and the bytes are
	/// scrambled in place before being stored under the current value name.
	/// </summary>
	public void Save(RegistryKey key) {
		BinaryFormatter bf = new BinaryFormatter();
		MemoryStream ms = new MemoryStream();

		bf.Serialize(ms, Application2.ObvaDexVersion);
		bf.Serialize(ms, Application2.ProductName);
		bf.Serialize(ms, Application2.ProductVersion);

		bf.Serialize(ms, MailAddress);
		bf.Serialize(ms, ProductKey);
		bf.Serialize(ms, Expire);
		bf.Serialize(ms, TimeOffset);
		bf.Serialize(ms, id);

		byte[] rgb = ms.GetBuffer();
		Scrambler.ReversibleScramble(rgb);
		key.SetValue(RegKeyName, rgb);
		// 前バージョンで保存した RegKeyName1 が残っていれば削除しておく
		if (key.GetValue(RegKeyName1) != null) {
			key.DeleteValue(RegKeyName1);
		}
	}

	private static void AskForReRegsiter(string msg) {
		MessageBox.Show(msg +
			"\r\n\r\n" +
			"お手数で大変恐れ入りますが、以前と同じ\r\n" +
			"製品キーで、再度製品登録をしていただけ\r\n" +
			"ますよう、お願いいたします。",
			Application2.Title,
			MessageBoxButtons.OK,
			MessageBoxIcon.Error);
	}

	// *****************************************
	//					状態取得
	// *****************************************

	public Register.StateValues State {
		// Without a registration, the trial is Expired once UTC now passes first run plus the
		// trial length; otherwise the state is NotRegistered, including when the trial cannot
		// expire. A registration is Registered while it has no expiry or at least one day left.
		get {
			// 無登録
			if (id == 0) {
				// 試用期間中かを判定
				if (Register.CanTrialExpire) {
					// 試用期限が過ぎたかを判定
					if (DateTime.UtcNow > Register.FirstRunDate.Add(Register.TrialExpireIn)) {
						return Register.StateValues.Expired;
					}
				}
				return Register.StateValues.NotRegistered;
			}

			// 残り日数判定
			if (!CanExpire || DaysLeft > 0) {
				return Register.StateValues.Registered;
			}
			return Register.StateValues.Expired;
		}
	}

	// 現在時刻
	private DateTime Now {
		// Local UTC corrected by the stored server offset; for example, a server 5 minutes ahead
		// gives UtcNow plus 5 minutes.
		get { return DateTime.UtcNow.Add(TimeOffset); }
	}

	// 有効期限付かを返す
	public bool CanExpire {
		get {
			// Expiry dates in year 9000 or later count as unlimited, which covers the offline
			// key's DateTime.MaxValue minus one day.
			return Expire.Year < 9000;
		}
	}
	// 有効期限までの期間を数える
	internal TimeSpan SpanLeft {
		get {
			// Unregistered with a trial gives the trial length minus time since first run, e.g. a
			// 30-day trial with 12.5 days elapsed leaves 17.5 days; this path uses plain UtcNow,
			// not the corrected Now.
			if (id == 0) {
				if (!Register.CanTrialExpire) {
					return TimeSpan.Zero;
				}
				TimeSpan ts = Register.TrialExpireIn;
				ts = ts.Subtract( DateTime.UtcNow.Subtract(Register.FirstRunDate) );
				return ts;
			}
			return Expire.Subtract(Now);
		}
	}
	// 有効期限の日数（あと１０日、あと１日あれば 1 を返す）を返す（負なら切り捨て）
	public int DaysLeft {
		// Rounds a positive remainder up to whole days: 17.5 days gives 18, 2 hours gives 1, and
		// zero or negative gives 0.
		get {
			TimeSpan ts = SpanLeft;
			if (ts <= TimeSpan.Zero) {
				return 0;
			}
			return ts.Days + 1;
		}
	}

	/// <summary>
	/// Copies the server's expiry and records how far the server clock is from local UTC. A paid
	/// DeleteMac reply clears the id, so the cache reads as unregistered; every other reply stores
	/// the returned id.
	/// </summary>
	private void ConvertFrom(RegSvc.Mode mode, RegSvc.OrderState state) {
		Expire = state.Expire;
		TimeOffset = state.Now.Subtract(DateTime.UtcNow);
		if (mode == RegSvc.Mode.DeleteMac && state.State == RegSvc.StateValues.Paid) {
			// 解除なら ID を破棄
			id = 0;
		}
		else {
			id = state.id;
		}
	}

	/// <summary>
	/// An offline key is settled locally without the network. Otherwise the server call runs inside
	/// a Connection scope, and only a non-ServerError reply updates the fields. Failures inside the
	/// try, including a null reply, become a ServerError state with a message. Only the in-memory
	/// fields change here; persisting them needs a separate Save call.
	/// </summary>
	public RegSvc.OrderState ValidateOnline(IWin32Window owner, RegSvc.Mode mode, string productName) {
		RegSvc.OrderState state = CheckOfflineKey(mode, productName);
		if (state != null) {
			return state;
		}

		try {
			using (new Connection(owner)) {
				RegSvc.RegSvc remoteObj = AppMessage.CreateRemoteObject();
				state = remoteObj.ValidateUser2(
						mode,
						productName,
						MailAddress,
						ProductKey,
						id,
						OfflineKey.MachineId,
						Environment.OSVersion.Version.ToString(),
						AppMessage.IeVersion,
						Application2.ProductVersion.ToString(),
						Register.AppSettingsVersion);
            }

			if (state.State != RegSvc.StateValues.ServerError) {
				// ネットから結果が返ってきた
				ConvertFrom(mode, state);
			}
		}
		catch (InternetException e) {
			AppMessage.CopyErrorString(e);
			state = new RegSvc.OrderState();
			state.State = RegSvc.StateValues.ServerError;
			state.StateDetail = "インターネットに接続できませんでした。\n" +
				"詳細 : " + e.Message + "\n\n" + 
				"インターネットに手動で接続する設定をご利用の場合には、\n" +
				"インターネットに接続してから再度実行してください。";
		}
		catch (Exception e) {
			AppMessage.CopyErrorString(e);
			state = new RegSvc.OrderState();
			state.State = RegSvc.StateValues.ServerError;
			state.StateDetail = "サーバーとの通信が正常に終了しませんでした。\n" +
				"詳細 : " + e.Message + "\n\n" + 
				"現在混んでいる可能性があります。しばらくたってから再度実行してみてください。";
		}
		return state;
	}

	// オフラインの場合は、製品キーの診断をここで完了させる。
	private RegSvc.OrderState CheckOfflineKey(RegSvc.Mode mode, string productName) {
		// Null tells the caller to go online: offline keys are disabled, or the key has no hyphen
		// after its first character.
		if (!OfflineKey.AllowOfflineKey) {
			return null;
		}
		if (!IsOfflineKey) {
			return null;
		}
		if (mode != RegSvc.Mode.Buy) {
			// 有効期限延長、解除は、ここでビルドされているのでモードは Buy 以外あり得ない。
			// もし、いた場合には、何らかの構成ミス
			throw new ApplicationException("構成エラーです");
		}
		RegSvc.OrderState state = new RegSvc.OrderState();
		// A match records a paid licence whose expiry lies far past year 9000, so CanExpire is
		// false, with id 1.
		if (CheckOfflineKey(productName)) {
			state.State = RegSvc.StateValues.Paid;
			state.Expire = DateTime.MaxValue.AddDays(-1);
			state.id = 1;
			state.Now = DateTime.Now;
			ConvertFrom(mode, state);
		}
		else {
			// A mismatch returns None and leaves the cached fields untouched.
			state.State = RegSvc.StateValues.None;
		}
		return state;
	}

	/// <summary>
	/// Accepts the key if it equals the code generated for any of this machine's ids; Scramble
	/// returns null for unusable ids, and that never equals a key that IsOfflineKey has already
	/// shown to contain a hyphen.
	/// </summary>
	private bool CheckOfflineKey(string productName) {
		foreach (string macAddr in OfflineKey.MachineIds) {
			string key = Scrambler.Scramble(productName, MailAddress, macAddr);
			if (key == ProductKey) {
				return true;
			}
		}
		return false;
	}

	internal bool IsOfflineKey {
		get {
			// A hyphen at index 1 or later marks an offline key; a leading hyphen or none means an
			// online key.
			return ProductKey.IndexOf('-') > 0;
		}
	}
}

//--------------------------------------------------------
}
//--------------------------------------------------------
