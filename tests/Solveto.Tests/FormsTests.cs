using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Solveto.Net;
using Solveto.Windows.Forms;
using Xunit;

public class FormsTests
{
	static FormsTests()
	{
		Ui.UseTempWininetStore();
	}

	class Dir : DelayedTreeNode
	{
		public static int Fills;
		readonly string path;
		public Dir(string path) : base(Path.GetFileName(path), false) { this.path = path; RefreshChildNodes(); }
		protected override bool MayHaveChildren { get { return Directory.GetDirectories(path).Length > 0; } }
		protected override void FillChildNodes()
		{
			Fills++;
			foreach (string d in Directory.GetDirectories(path).OrderBy(d => d))
				Add(new Dir(d));
		}
	}

	[Fact]
	public void DelayedTreeViewLoadsBranchesWhenNeededAndKeepsSelection()
	{
		string root = Path.Combine(Path.GetTempPath(), "solveto-tree-" + Guid.NewGuid(), "tree");
		Directory.CreateDirectory(Path.Combine(root, "a", "b", "c"));
		Directory.CreateDirectory(Path.Combine(root, "z"));
		using (var form = new Form())
		{
			var tree = new DelayedTreeView { Dock = DockStyle.Fill };
			form.Controls.Add(tree);
			form.Show();
			tree.Nodes.Add(new Dir(root));
			Assert.Equal(0, Dir.Fills);
			tree.SelectedFullPath = new[] { "tree", "a", "b" };
			Assert.Equal(new[] { "tree", "a", "b" }, tree.SelectedFullPath);
			Assert.Equal(3, Dir.Fills);	// tree, a and b, not z

			Directory.CreateDirectory(Path.Combine(root, "a", "new"));
			tree.RefreshTree();
			Assert.Equal(new[] { "tree", "a", "b" }, tree.SelectedFullPath);
			Assert.Equal(new[] { "b", "new" }, tree.SelectedNode.Parent.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.True(tree.SelectedNode.IsExpanded);
			tree.EnsureAllChildNodes();
			Assert.NotNull(tree.FindNode("tree/a/b/c"));
		}
		Directory.Delete(Path.GetDirectoryName(root), true);
	}

	[Fact]
	public void DelayedTreeViewFindsNoNodeForAPathNotInTheTree()
	{
		var tree = new DelayedTreeView();
		tree.Nodes.Add(new TreeNode("tree", new[] { new TreeNode("a", new[] { new TreeNode("b") }), new TreeNode("z") }));
		Assert.Same(tree.Nodes[0].Nodes[0].Nodes[0], tree.FindNode("tree/a/b"));
		Assert.Null(tree.FindNode("tree/a/missing"));
		Assert.Null(tree.FindNode("tree/missing/a"));
		tree.SelectedFullPath = new[] { "tree", "z" };
		tree.SelectedFullPath = new[] { "tree", "a", "missing" };
		Assert.Equal(new[] { "tree", "z" }, tree.SelectedFullPath);
	}

	[Fact]
	public void SafeProgressBarTakesProgressFromAnyThread()
	{
		using (var form = new Form())
		{
			var bar = new SafeProgressBar();
			form.Controls.Add(bar);
			form.Show();
			var progress = (ProgressBar)bar.Controls[0];
			var worker = new Thread(() => { bar.SetProgress(150, 200); bar.PerformStep(); });
			worker.Start();
			worker.Join();
			Ui.RunUntil(() => progress.Value == 160);
			Assert.Equal(new[] { 160, 200 }, new[] { progress.Value, progress.Maximum });
			Assert.True(bar.Visible);
			new Thread(() => bar.SetProgress(0, 0)).Start();
			Ui.RunUntil(() => !bar.Visible);
			Assert.False(bar.Visible);
		}
	}

	[Fact]
	public void CommandManagerDrivesMenusAndToolbars()
	{
		var cm = new CommandManager();
		int hits = 0;
		cm.Add("FileOpen", "開く(&O)", (s, e) => hits++);
		cm.Add(WebConnection.OfflineCommand);
		var file = new MenuItem("ファイル(&F)");
		var toolbar = new ToolBar();
		using (var form = new Form { Menu = new MainMenu(new[] { file }) })
		{
			form.Controls.Add(toolbar);
			cm.AddTo(file, "FileOpen", "-", "WebConnection.Offline");
			cm.AddTo(toolbar, "FileOpen");
			form.Show();
			file.MenuItems[0].PerformClick();
			cm.Execute("FileOpen");
			Assert.Equal(2, hits);
			cm["FileOpen"].Enabled = false;
			Assert.False(file.MenuItems[0].Enabled);
			Assert.False(toolbar.Buttons[0].Enabled);
			Assert.Same(cm["FileOpen"], cm.FromControl(toolbar.Buttons[0]));

			// The offline command toggles wininet's offline flag; idle time shows it as a check.
			WebConnection.IsGlobalOffline = false;
			file.MenuItems[2].PerformClick();
			Assert.True(WebConnection.IsGlobalOffline);
			Ui.RunUntil(() => file.MenuItems[2].Checked);
			Assert.True(file.MenuItems[2].Checked);
			cm.Execute("WebConnection.Offline");
			Assert.False(WebConnection.IsGlobalOffline);
		}
	}

	[Fact]
	public void CommandStateReachesItemsMadeLater()
	{
		var cm = new CommandManager();
		cm.Add("FileSave", "保存(&S)", (s, e) => { }).Enabled = false;
		int hits = 0;
		var free = new Command("Free", "単独(&U)", -1, (s, e) => hits++, null, Shortcut.None) { Checked = true };	// in no manager
		var file = new MenuItem("ファイル(&F)");
		var toolbar = new ToolBar();
		using (var form = new Form { Menu = new MainMenu(new[] { file }) })
		{
			form.Controls.Add(toolbar);
			cm.AddTo(file, "FileSave");
			cm.AddTo(toolbar, "FileSave");
			Assert.False(file.MenuItems[0].Enabled);
			Assert.False(toolbar.Buttons[0].Enabled);
			free.AddTo(file);
			Assert.True(file.MenuItems[1].Checked);
			file.MenuItems[1].PerformClick();
			Assert.Equal(1, hits);
		}
	}
}
