/*
 * Dialog that explains offline registration, shows this PC's machine ID and offers a registration
 * web address with that ID appended, which can be opened or copied to the clipboard. On load, the
 * machine ID is the first physical adapter address found. WMI adapters are tried first, and
 * NetBIOS adapters are used only when WMI yields none.
 */
namespace ObvaDex
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Text;
	using GlueW32;
	using Netbios = GlueW32.Netbios;
	using Microsoft.Win32;
	using System.Management;

	/// <summary>
	/// オフラインキーの説明ダイアログ。
	/// </summary>
	public class OfflineKey : Form
	{
		public static bool AllowOfflineKey = false;

		private Label label1;
		private Label label2;
		private Label label3;
		private LinkLabel lnkOfflineKey;
		private System.Windows.Forms.Button bCopy;
		private System.Windows.Forms.Button bCancel;
		private TextBox txtMacAddress;

		private System.ComponentModel.Container components = null;

		public OfflineKey()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtMacAddress = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lnkOfflineKey = new System.Windows.Forms.LinkLabel();
			this.bCopy = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(318, 216);
			this.label1.TabIndex = 0;
			this.label1.Text = @"オフラインキーとは、接続しているネットワークの事情などによりインターネット経由での製品登録ができない場合に、製品登録する PC からインターネットへ接続することなく登録を行う機能です。

オフラインキーを利用するには、以下の条件が必要です。
* 製品登録する PC がネットワークに接続されていること
* インターネットへ接続できる PC があること

オフラインキーを利用する場合には、以下の手順で行います。

1. 製品登録する PC のマシン ID を取得する
2. ホームページでそのマシン ID を使ってオフラインキーを取得する
3. 取得したオフラインキーを製品キーとして登録する

上記手順 1 と 3 は、製品登録する同じ PC で行いますが、2 は別の PC でもかまいません。また製品登録する PC のネットワークは、インターネットに接続されている必要はありません。";
			// 
			// label2
			// 
			this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.label2.Location = new System.Drawing.Point(8, 232);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(104, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "この PC のマシン ID:";
			this.label2.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// txtMacAddress
			// 
			this.txtMacAddress.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.txtMacAddress.Location = new System.Drawing.Point(120, 232);
			this.txtMacAddress.Name = "txtMacAddress";
			this.txtMacAddress.ReadOnly = true;
			this.txtMacAddress.Size = new System.Drawing.Size(208, 19);
			this.txtMacAddress.TabIndex = 2;
			this.txtMacAddress.Text = "ネットワークアダプタが見つかりません";
			// 
			// label3
			// 
			this.label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.label3.Location = new System.Drawing.Point(8, 256);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(232, 23);
			this.label3.TabIndex = 3;
			this.label3.Text = "オフラインキーを取得するホームページアドレス :";
			// 
			// lnkOfflineKey
			// 
			this.lnkOfflineKey.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.lnkOfflineKey.Location = new System.Drawing.Point(8, 272);
			this.lnkOfflineKey.Name = "lnkOfflineKey";
			this.lnkOfflineKey.Size = new System.Drawing.Size(320, 32);
			this.lnkOfflineKey.TabIndex = 4;
			this.lnkOfflineKey.TabStop = true;
			this.lnkOfflineKey.Text = "lnkOfflineKey";
			this.lnkOfflineKey.UseMnemonic = false;
			this.lnkOfflineKey.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkOfflineKey_LinkClicked);
			// 
			// bCopy
			// 
			this.bCopy.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.bCopy.DialogResult = DialogResult.OK;
			this.bCopy.Location = new System.Drawing.Point(8, 312);
			this.bCopy.Name = "bCopy";
			this.bCopy.Size = new System.Drawing.Size(240, 23);
			this.bCopy.TabIndex = 5;
			this.bCopy.Text = "ホームページアドレスをクリップボードにコピーする";
			this.bCopy.Click += new EventHandler(this.bCopy_Click);
			// 
			// bCancel
			// 
			this.bCancel.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.bCancel.DialogResult = DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(256, 312);
			this.bCancel.Name = "bCancel";
			this.bCancel.TabIndex = 6;
			this.bCancel.Text = "閉じる";
			// 
			// OfflineKey
			// 
			this.AcceptButton = this.bCopy;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(338, 343);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.bCancel,
																		  this.bCopy,
																		  this.lnkOfflineKey,
																		  this.label3,
																		  this.txtMacAddress,
																		  this.label2,
																		  this.label1});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "OfflineKey";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "オフラインキーについて";
			this.Load += new EventHandler(this.OfflineKey_Load);
			this.ResumeLayout(false);
		}

		private void OfflineKey_Load(object sender, EventArgs e) {
			Uri uri = Register.GetRedirUri(true, "OfflineKey", null);
			string url = uri.AbsoluteUri;
			string mid = MachineId;
			// When no adapter address is found, the link shows the plain address and the text box
			// keeps its default message.
			if (mid == null)
			{
				lnkOfflineKey.Text = url;
				return;
			}

			txtMacAddress.Text = mid;
			// Appends the ID as a query parameter, e.g. ID 00A0C9123456 adds "&mid=00A0C9123456".
			url = url + "&mid=" + mid;
			lnkOfflineKey.Text = url;
		}

		private void lnkOfflineKey_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Register.GoToWeb(lnkOfflineKey.Text);
		}

		private void bCopy_Click(object sender, EventArgs e)
		{
			// Copies the whole link text, including the machine ID when one was found.
			Clipboard.SetDataObject(lnkOfflineKey.Text);
		}

		public static string MachineId
		{
			get 
			{
				string[] ids = MachineIds;
				// Takes the first ID in discovery order, so when several adapters exist the
				// enumeration order decides which one is used.
				if (ids.Length > 0) {
					return ids[0];
				}
				return null;
			}
		}

		/// <summary>
		/// ネットワークアダプタの物理アドレスを返す
		/// </summary>
		public static string[] MachineIds
		{
			get
			{
				ArrayList list = new ArrayList();
				StringBuilder debugLog = new StringBuilder();
				bool useWmi = true;
				// When this flag is set, the user chooses whether WMI is tried, and exceptions are
				// collected into a log instead of being ignored silently.
				bool debugging = Application2.IsHiddenKeyPressed;
				if (debugging)
				{
					useWmi = MessageBox.Show(
						"WMI を使用しますか?",
						"製品登録",
						MessageBoxButtons.YesNo) == DialogResult.Yes;
				}
				if (useWmi)
				{
					// WMI
					try
					{
						GetMachineIdsByWmi(list);
					}
					catch (Exception ex)
					{
						if (debugging)
						{
							AppMessage.GetErrorString(debugLog, ex);
						}
					}
				}
				// NetBIOS is a fallback used when WMI was skipped, threw or found no usable
				// address, and its addresses are not deduplicated.
				if (list.Count == 0)
				{
					// Netbios
					try
					{
						Netbios.Adapter[] adapters = Netbios.Adapter.GetAdapters();
						foreach (Netbios.Adapter adapter in adapters)
						{
							list.Add(adapter.PhysicalAddressString);
						}
					}
					catch (Exception ex)
					{
						if (debugging)
						{
							AppMessage.GetErrorString(debugLog, ex);
						}
					}
				}
				// The log can only be non-empty in debugging mode, and it replaces the current
				// clipboard contents.
				if (debugLog.Length > 0)
				{
					Clipboard.SetDataObject(debugLog.ToString());
				}
				return (string[])list.ToArray(typeof(string));
			}
		}

		private static void GetMachineIdsByWmi(ArrayList list)
		{
			using (ManagementClass net = new ManagementClass("Win32_NetworkAdapter"))
			{
				using (ManagementObjectCollection instances = net.GetInstances())
				{
					foreach (ManagementObject m in instances)
					{
						string mac = (string)m["MACAddress"];
						// Entries without a MAC address are skipped.
						if (mac == null || mac.Length == 0)
						{
							continue;
						}
						string serviceName = (string)m["ServiceName"];
						// Skips adapters with no service name and those whose service name matches
						// one of the listed names or prefixes.
						if (serviceName == null || serviceName.Length == 0 ||
							serviceName == "PSched" ||
							serviceName == "NIC1394" ||
							serviceName.StartsWith("Ras") ||
							serviceName.StartsWith("Pptp") ||
							serviceName == "NdisWan" ||
							serviceName == "wandrv")
						{
							continue;
						}
						// Colons are removed, so "00:A0:C9:12:34:56" becomes "00A0C9123456". The
						// duplicate check runs after this, so the same address reported by several
						// entries is kept once.
						mac = mac.Replace(":", "");
						if (list.IndexOf(mac) < 0)
						{
							list.Add(mac);
						}
					}
				}
			}
		}

	}
}
