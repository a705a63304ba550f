/*
 * Shows a dialog that lists drive letters whose disk device has a hot-plug parent and lets the
 * user request ejection of that parent. GetDiskDevicesForAllDrives maps the 26 drive indexes to
 * their disk devices, and RefreshDeviceTree turns each unambiguous one into a node tagged with its
 * hot-plug parent. AfterSelect enables Eject only for a hot-plug tag, and bEject_Click requests
 * the eject and closes the dialog. Holding Shift and Ctrl during a refresh adds a detail view of
 * each device with its children, relations and parent chain. EjectDrive performs the same eject
 * for one drive index without the dialog.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using ObvaDex;		// for Application2
using GlueW32;

namespace AutoDCF {
 public class EjectDialog : System.Windows.Forms.Form {
	private System.Windows.Forms.TreeView DeviceTree;
	private System.Windows.Forms.Button bEject;
	private System.Windows.Forms.Button bCancel;
	private System.Windows.Forms.Button bRefresh;

	private System.ComponentModel.Container components = null;

	public EjectDialog()
	{
		this.InitializeComponent();
		// Filling the tree in the constructor also sets the Eject button state before the dialog
		// appears.
		this.RefreshDeviceTree();
	}

	protected override void Dispose( bool disposing )
	{
		if (disposing) {
			if (this.components != null) this.components.Dispose();
		}

		base.Dispose( disposing );
	}

	/// <summary>
	/// Enter triggers Eject through AcceptButton; Escape or Close returns Cancel, and with no
	/// control box these are the only ways out besides a successful eject.
	/// </summary>
	private void InitializeComponent()
	{
		this.DeviceTree = new System.Windows.Forms.TreeView();
		this.bEject = new System.Windows.Forms.Button();
		this.bCancel = new System.Windows.Forms.Button();
		this.bRefresh = new System.Windows.Forms.Button();
		this.SuspendLayout();

		this.DeviceTree.Anchor = AnchorStyles.Left | AnchorStyles.Right
										| AnchorStyles.Top | AnchorStyles.Bottom;
		this.DeviceTree.HideSelection = false;
		this.DeviceTree.ImageIndex = -1;
		this.DeviceTree.Name = "DeviceTree";
		this.DeviceTree.SelectedImageIndex = -1;
		this.DeviceTree.Size = new System.Drawing.Size(292, 232);
		this.DeviceTree.TabIndex = 0;
		this.DeviceTree.AfterSelect += new TreeViewEventHandler(this.DeviceTree_AfterSelect);
		this.bEject.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
		this.bEject.Location = new System.Drawing.Point(120, 240);
		this.bEject.Name = "bEject";
		this.bEject.TabIndex = 2;
		this.bEject.Text = "取り外し(&E)";
		this.bEject.Click += new EventHandler(this.bEject_Click);
		this.bCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
		this.bCancel.DialogResult = DialogResult.Cancel;
		this.bCancel.Location = new System.Drawing.Point(208, 240);
		this.bCancel.Name = "bCancel";
		this.bCancel.TabIndex = 3;
		this.bCancel.Text = "閉じる";
		this.bRefresh.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
		this.bRefresh.Location = new System.Drawing.Point(32, 240);
		this.bRefresh.Name = "bRefresh";
		this.bRefresh.TabIndex = 1;
		this.bRefresh.Text = "更新(&R)";
		this.bRefresh.Click += new EventHandler(this.bRefresh_Click);
		this.AcceptButton = this.bEject;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
		this.CancelButton = this.bCancel;
		this.ClientSize = new System.Drawing.Size(292, 273);
		this.ControlBox = false;
		this.Controls.AddRange(new System.Windows.Forms.Control[] {
			 this.bRefresh,
			 this.bCancel,
			 this.bEject,
			 this.DeviceTree});
		this.MinimizeBox = false;
		this.Name = "EjectDialog";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "デバイスの取り外し";
		this.ResumeLayout(false);
	}

	public static void ShowEjectDialog(IWin32Window owner)
	{
		// Win32Windows is the Windows 98/Me family; the dialog is never created there.
		if (Environment.OSVersion.Platform == PlatformID.Win32Windows) {
			MessageBox.Show(owner, "この機能は Windows 98/Me では使用できません",
								Application2.Title);
			return;
		}

		using (EjectDialog dlg = new EjectDialog()) {
			dlg.ShowDialog(owner);
		}
	}

	/// <summary>
	/// Each property read is guarded on its own. Example: FriendlyName "USB Disk" and
	/// DeviceDescription "Disk drive" give "USB Disk (Disk drive)"; if FriendlyName throws, the
	/// null name yields " (Disk drive)".
	/// </summary>
	private static string NameFromDeviceInstance(DeviceManager.DeviceInstance dev)
	{
		string name = null;

		try {
			name = dev.FriendlyName;
		} catch {
			;
		}

		try {
			name = name + " (" + dev.DeviceDescription + ")";
		} catch {
			;
		}

		return name;
	}

	/// <summary>
	/// Builds a node titled with bracketed flag letters (H hot-plug, R removable, E eject
	/// supported, S surprise removal), the name, and the drive letter when DriveIndex is not
	/// negative; a null prefix adds nothing. The node's Tag holds the device.
	/// </summary>
	private static TreeNode TreeNodeFromDeviceInstance(
					 DeviceManager.DeviceInstance dev, string prefix)
	{
		string title = NameFromDeviceInstance(dev);

		string attrs = "";

		if (dev.IsHotPlug)			attrs += "H";
		if (dev.IsRemovable)		attrs += "R";
		if (dev.IsEjectSupported)	attrs += "E";
		if (dev.IsSurpriseRemovalOk) attrs += "S";

		if (attrs.Length > 0) title = "[" + attrs + "] " + title;

		int iDrive = dev.DriveIndex;

		if (iDrive >= 0) {
			title = title + " - (" + Drive.ToDriveName(iDrive) + ")";
		}

		TreeNode node = new TreeNode(prefix + title);
		node.Tag = dev;

		return node;
	}

	/// <summary>
	/// Wraps the node in one parent node per level of the Parent chain and returns the topmost; if
	/// a lookup throws, the chain built so far goes under an error node instead.
	/// </summary>
	private static TreeNode AddParents(TreeNode node)
	{
		for (;;) {
			DeviceManager.DeviceInstance cur = (DeviceManager.DeviceInstance)
							node.Tag;
			DeviceManager.DeviceInstance parent;

			try {
				parent = cur.Parent;

				if (parent == null) break;

				TreeNode parentNode = TreeNodeFromDeviceInstance(parent, null);
				parentNode.Nodes.Add(node);

				node = parentNode;
			} catch (Exception e) {
				TreeNode errorNode = new TreeNode("エラー : " + e.Message);
				errorNode.Nodes.Add(node);
				return errorNode;
			}
		}

		return node;
	}

	/// <summary>
	/// Each level's prefix marks its relation kind (none for children, "E+" eject relations, "R+"
	/// removal relations); the recursive call goes through the one-argument overload, so
	/// grandchildren get their own prefixes.
	/// </summary>
	private static void AddChildren(TreeNode node, string prefix, 
					DeviceManager.DeviceInstance[] devices)
	{
		foreach (DeviceManager.DeviceInstance dev in devices) {
			TreeNode child = TreeNodeFromDeviceInstance(dev, prefix);

			node.Nodes.Add(child);

			AddChildren(child);			// recursive call
		}
	}

	private static void AddChildren(TreeNode node)
	{
		DeviceManager.DeviceInstance cur = (DeviceManager.DeviceInstance)
						node.Tag;

		AddChildren(node, null, cur.Children);
		AddChildren(node, "E+", cur.EjectRelations);
		AddChildren(node, "R+", cur.RemovalRelations);
	}

	/// <summary>
	/// Slot i is null, a single DeviceInstance, or an ArrayList when several devices claim drive
	/// index i; bit i of DriveIndexList marks index i. Example: mask 5 (binary 101) fills slots 0
	/// and 2.
	/// </summary>
	private static object[] GetDiskDevicesForAllDrives()
	{
		object[] drives = new object[26];

		foreach (DeviceManager.DeviceInstance dev in DeviceManager.DeviceInstance
							.DiskDevicesByDeviceName.Values) {
			int mask = dev.DriveIndexList;

			for (int i = 0; i < 26; i++, mask >>= 1) {
				if ((mask & 1) == 0) continue;

				if (drives[i] == null) {
					drives[i] = dev;
				} else if (drives[i] is DeviceManager.DeviceInstance) {
					ArrayList devices = new ArrayList();
					devices.Add(drives[i]);
					devices.Add(dev);
					drives[i] = devices;
				} else {
					((ArrayList)drives[i]).Add(dev);
				}
			}
		}

		return drives;
	}

	/// <summary>
	/// Returns false on Windows 98/Me, for an index outside 0–25, for no device or several devices
	/// on that index, and for a missing or non-hot-plug parent; an exception shows a message and
	/// returns false.
	/// </summary>
	public static bool EjectDrive(int drive)
	{
		OperatingSystem os = Environment.OSVersion;

		if (os.Platform == PlatformID.Win32Windows) {
			return false;
		}

		try {
			object[] drives = GetDiskDevicesForAllDrives();

			if (drive < 0 || drive >= drives.Length) return false;
			if (drives[drive] == null) return false;
			if (! (drives[drive] is DeviceManager.DeviceInstance)) return false;

			DeviceManager.DeviceInstance device = 
								(DeviceManager.DeviceInstance)drives[drive];

			DeviceManager.DeviceInstance hotdev = device.HotPlugParent;

			if (hotdev == null || !hotdev.IsHotPlug) return false;

			hotdev.RequestEject();
		} catch (Exception e) {
			MessageBox.Show("取り外しができませんでした。\n\nエラー : "
						+ e.Message, Application2.Title);
			return false;
		}

		return true;
	}

	private void RefreshDeviceTree()
	{
		// Detail mode is chosen from the keys held at the moment of each refresh, including a
		// Refresh click.
		bool fDetail = (Control.ModifierKeys & (Keys.Shift | Keys.Control))
								== (Keys.Shift | Keys.Control);

		TreeView view = this.DeviceTree;
		view.Nodes.Clear();

		object[] drives = GetDiskDevicesForAllDrives();

		for (int iDrive = 0; iDrive < 26; iDrive++) {
			if (drives[iDrive] == null) continue;
			// Drive letters shared by several devices are left out.
			if (! (drives[iDrive] is DeviceManager.DeviceInstance)) continue;

			DeviceManager.DeviceInstance device = 
								(DeviceManager.DeviceInstance)drives[iDrive];

			string title = Drive.ToDriveName(iDrive) + " "
								+ NameFromDeviceInstance(device);

			TreeNode topNode = null;

			try {
				DeviceManager.DeviceInstance hotdev = device.HotPlugParent;
				// Without detail, drives lacking a hot-plug parent are omitted; in detail mode
				// they appear with a null Tag, which keeps Eject disabled.
				if (hotdev == null && !fDetail) continue;

				topNode = new TreeNode(title);
				topNode.Tag = hotdev;

				if (fDetail) {
					TreeNode curNode = TreeNodeFromDeviceInstance(device, "*");
					AddChildren(curNode);			// recursive call

					topNode.Nodes.Add(AddParents(curNode));
				}
			} catch (Exception e) {
				// An error before the node exists drops the drive; afterwards the node is kept
				// and, in detail mode, shows the message as a child.
				if (topNode == null) continue;

				if (fDetail) {
					topNode.Nodes.Add(e.Message);
				}
			}

			view.Nodes.Add(topNode);

			// Each ejectable drive takes the selection in turn, so the last one in drive order
			// ends selected.
			if (topNode.Tag != null) view.SelectedNode = topNode;
		}

		view.ExpandAll();

		// The handler reads SelectedNode itself, so null arguments suffice to resync the Eject
		// button after the rebuild.
		this.DeviceTree_AfterSelect(null, null);
	}

	private void DeviceTree_AfterSelect(object sender,
							System.Windows.Forms.TreeViewEventArgs e)
	{
		TreeNode node = this.DeviceTree.SelectedNode;

		if (node == null) {
			this.bEject.Enabled = false;
			return;
		}

		object tag = node.Tag;

		if (tag == null) {
			this.bEject.Enabled = false;
			return;
		}

		if (tag is DeviceManager.DeviceInstance) {
			DeviceManager.DeviceInstance dev = (DeviceManager.DeviceInstance)tag;

			this.bEject.Enabled = dev.IsHotPlug;

			return;
		}
	}

	/// <summary>
	/// Setting DialogResult to OK closes the modal dialog; after a failed eject the tree is rebuilt
	/// because the device state may have changed.
	/// </summary>
	private void bEject_Click(object sender, System.EventArgs e)
	{
		TreeNode node = this.DeviceTree.SelectedNode;
		object tag = node.Tag;

		if (! (tag is DeviceManager.DeviceInstance)) return;

		try {
			DeviceManager.DeviceInstance dev = (DeviceManager.DeviceInstance)tag;

			dev.RequestEject();

			this.DialogResult = DialogResult.OK;
		} catch (Exception exc) {
			MessageBox.Show("取り外しができませんでした。\n\nエラー : "
						+ exc.Message, Application2.Title);
			this.RefreshDeviceTree();
		}
	}

	private void bRefresh_Click(object sender, System.EventArgs e)
	{
		this.RefreshDeviceTree();
	}

 }
}
