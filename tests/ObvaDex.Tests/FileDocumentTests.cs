using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class FileDocumentTests
	{
		class TextDocument : FileDocument
		{
			public string Text = "";
			public TextDocument() : base("テキスト (*.txt)|*.txt") { }
			public override void NewFile() { Text = ""; base.NewFile(); }
			public override void OpenFile(string path) { Text = File.ReadAllText(path); base.OpenFile(path); }
			public override void SaveFile(string path) { File.WriteAllText(path, Text); base.SaveFile(path); }
		}

		/// <summary>Types a path into the (Mono) file dialog and presses its Save/Open button.</summary>
		static Ui.Step Choose(string path)
		{
			return Ui.On(f => f.GetType().Name == "DialogForm", f => {
				f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				f.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
			});
		}

		[Fact]
		public void FileMenu_NewSaveSaveAsOpenAndQuit()
		{
			string dir = Path.Combine(Path.GetTempPath(), "filedoc-" + Guid.NewGuid());
			Directory.CreateDirectory(dir);
			try
			{
				TextDocument doc = new TextDocument();
				Form form = new Form();
				form.Menu = new MainMenu();
				MenuItem file = form.Menu.MenuItems.Add("ファイル(&F)");
				doc.AddStandardFileMenuItems(file);
				Menu.MenuItemCollection items = file.MenuItems;
				Assert.Equal(new[] { "新規作成(&N)", "開く(&O)...", "上書き保存(&S)", "名前を付けて保存(&A)...", "-", "終了(&X)" },
					items.Cast<MenuItem>().Select(i => i.Text));
				form.Show();

				items[0].PerformClick();	// 新規作成
				doc.Text = "one";
				doc.IsDirty = true;
				string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt");
				Ui.Run(() => items[2].PerformClick(), Choose(a));	// 上書き保存 of a new document asks for a name
				Assert.Equal("one", File.ReadAllText(a));
				Assert.Equal(a, doc.FileName);
				Assert.False(doc.IsDirty);

				doc.Text = "two";
				doc.IsDirty = true;
				items[2].PerformClick();	// 上書き保存 to the same file
				Assert.Equal("two", File.ReadAllText(a));
				Ui.Run(() => items[3].PerformClick(), Choose(b));	// 名前を付けて保存
				Assert.Equal("two", File.ReadAllText(b));
				Assert.Equal(b, doc.FileName);

				items[0].PerformClick();
				Assert.Equal("", doc.Text);
				File.WriteAllText(a, "three");
				Ui.Run(() => items[1].PerformClick(), Choose(a));	// 開く
				Assert.Equal("three", doc.Text);
				Assert.Equal(a, doc.FileName);

				items[0].PerformClick();	// 新規作成 after 開く: 上書き保存 asks for a name, the opened file stays
				doc.Text = "four";
				doc.IsDirty = true;
				string c = Path.Combine(dir, "c.txt");
				Ui.Run(() => items[2].PerformClick(), Choose(c));
				Assert.Equal("three", File.ReadAllText(a));
				Assert.Equal("four", File.ReadAllText(c));

				items[5].PerformClick();	// 終了
				Assert.True(form.IsDisposed);
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
