/*
 * Abstract base that gives a document the handlers of a standard File menu.
 * AddStandardFileMenuItems puts New, Open, Save, Save As and a separator at the top of a menu and
 * Quit at its end. Each menu handler finds the owning form from its sender and calls an owner
 * overload, which shows a file dialog using the filter and passes the chosen path to a virtual
 * overload. Derived classes override NewFile(), OpenFile(string) and SaveFile(string) to do the
 * work. The base versions only reset IsDirty and FileName.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ObvaDex
{
	/// <summary>
	/// make standard File menu with New, Open, Save, SaveAs and Quit
	/// </summary>
	public abstract class FileDocument
	{
		protected string _filter;
		protected string _fileName;
		protected bool _isDirty = false;

		public FileDocument(string filter)
		{
			_filter = filter;
		}

		#region Properties
		public String FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}
		public virtual bool IsDirty
		{
			get { return _isDirty; }
			set { _isDirty = value; }
		}
		#endregion

		//
		// (1) File menu
		//

		public void AddStandardFileMenuItems(MenuItem menu)
		{
			menu.Popup += new EventHandler(this.OnFilePopup);
			Menu.MenuItemCollection items = menu.MenuItems;
			items.Add(0, new MenuItem("新規作成(&N)", new EventHandler(this.NewFile), Shortcut.CtrlN));
			items.Add(1, new MenuItem("開く(&O)...", new EventHandler(this.OpenFile), Shortcut.CtrlO));
			items.Add(2, new MenuItem("上書き保存(&S)", new EventHandler(this.SaveFile), Shortcut.CtrlS));
			items.Add(3, new MenuItem("名前を付けて保存(&A)...", new EventHandler(this.SaveFileAs)));
			items.Add(4, new MenuItem("-"));
			// Items that were already in the menu now start at index 5, so a second separator sets
			// them apart from Quit. An empty menu ends with 5 items and gets no extra separator.
			if (items.Count > 5)
				items.Add(new MenuItem("-"));
			items.Add(new MenuItem("終了(&X)", new EventHandler(this.Quit)));
		}
		void OnFilePopup(object sender, EventArgs e)
		{
			Menu menu = (Menu)sender;
			Menu.MenuItemCollection items = menu.MenuItems;
			// Depends on Save and Save As staying at indexes 2 and 3, as inserted above.
			items[2].Enabled = items[3].Enabled = IsDirty;
		}

		//
		// (1) File.(1) New File
		//

		public void NewFile(object sender, EventArgs e)
		{
			NewFile(FindForm(sender));
		}
		public virtual void NewFile(IWin32Window owner) {NewFile();}
		public virtual void NewFile() { IsDirty = false; FileName = null; }

		//
		// (1) File.(2) Open File
		//

		public void OpenFile(object sender, EventArgs e)
		{
			OpenFile(FindForm(sender));
		}
		public void OpenFile(IWin32Window owner)
		{
			using (OpenFileDialog dlg = CreateOpenFileDialog())
			{
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return;
				OpenFile(dlg.FileName);
			}
		}
		public virtual void OpenFile(string path) { IsDirty = false; FileName = path; }

		//
		// (1) File.(3) Save File
		//

		public void SaveFile(object sender, EventArgs e)
		{
			// Does nothing without changes. A known file name is saved directly, and otherwise the
			// Save As dialog is shown.
			if (!IsDirty)
				return;
			if (FileName != null)
			{
				SaveFile(FileName);
				return;
			}
			SaveFile(FindForm(sender));
		}
		// (1) File.(4) Save File As
		public void SaveFileAs(object sender, EventArgs e)
		{
			SaveFile(FindForm(sender));
		}
		public void SaveFile(IWin32Window owner)
		{
			using (SaveFileDialog dlg = CreateSaveFileDialog())
			{
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return;
				SaveFile(dlg.FileName);
				// Records the chosen name even when an override of SaveFile(string) does not set
				// it.
				FileName = dlg.FileName;
			}
		}
		public virtual void SaveFile(string path) { IsDirty = false; FileName = path; }

		protected virtual OpenFileDialog CreateOpenFileDialog()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = _filter;
			return dialog;
		}
		protected virtual SaveFileDialog CreateSaveFileDialog()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = _filter;
			return dialog;
		}

		//
		// (1) File.(6) Quit
		//

		public void Quit(object sender, EventArgs e)
		{
			FindForm(sender).Close();
		}

		protected static Form FindForm(object sender)
		{
			// A control reports its own form, and a menu item walks up to its main menu's form.
			// Any other sender gives null.
			Control control = sender as Control;
			if (control != null)
				return control.FindForm();
			Menu menu = sender as Menu;
			if (menu != null)
				return menu.GetMainMenu().GetForm();
			return null;
		}
	}
}
