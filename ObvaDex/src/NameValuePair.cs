/*
 * Turns list box and combo box items written as "name<TAB>value" into NameValuePair objects that
 * display the name and keep the value, and selects the item matching a given value. If the value
 * is not found, an item for it is appended and selected. Enum variants parse the value text with
 * Enum.Parse and compare the results as int. Radio-button helpers do the same through each
 * button's Tag.
 */
namespace ObvaDex
{
	using System;
	using System.Windows.Forms;

	/// <summary>コンボボックスで使用する文字列と数値のキー・値ペアを保持するクラス。</summary>
	public class NameValuePair
	{
		static char[] Separators = new char[] { '\t' };

		/// <summary>キー文字列</summary>
		public string Name;
		/// <summary>値</summary>
		public object Value;

		/// <summary>テキストから作成する</summary>
		public NameValuePair(string text)
		{
			// At most two parts, so "Label\tA\tB" gives name "Label" and value "A\tB"; text
			// without a tab uses the name as the value.
			string[] parts = text.Split(Separators, 2);
			Name = parts[0];
			Value = (parts.Length == 2) ? parts[1] : Name;
		}

		/// <summary>列挙型から作成する</summary>
		public NameValuePair(string text, Type enumType)
		{
			string[] parts = text.Split(Separators, 2);
			Name = parts[0];
			string valueString = (parts.Length == 2) ? parts[1] : Name;
			Value = Enum.Parse(enumType, valueString);
		}

		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// リストボックスの要素を NameValuePair に変換する。また指定値と一致する項目を選択状態とする。
		/// </summary>
		public static void Create(ListBox list, string selectedValue)
		{
			ListBox.ObjectCollection items = list.Items;
			int count = items.Count;

			for (int i = 0; i < count; i++)
			{
				NameValuePair nv = new NameValuePair(items[i].ToString());
				items[i] = nv;
				// The value is compared as a string, and a null selectedValue never matches, so
				// nothing is selected or appended.
				if (selectedValue == (string)nv.Value)
				{
					list.SelectedIndex = i;
				}
			}

			// Appending puts the new item at the old count index.
			if (selectedValue != null && list.SelectedIndex < 0)
			{
				items.Add(new NameValuePair(selectedValue));
				list.SelectedIndex = count;
			}
		}

		/// <summary>
		/// コンボボックスの要素を NameValuePair に変換する。また指定値と一致する項目を選択状態とする。
		/// </summary>
		public static void Create(ComboBox list, string selectedValue)
		{
			ComboBox.ObjectCollection items = list.Items;
			int count = items.Count;
			bool selected = false;

			for (int i = 0; i < count; i++)
			{
				object item = items[i];
				NameValuePair nv = item as NameValuePair;
				if (nv == null)
				{
					nv = new NameValuePair(items[i].ToString());
					items[i] = nv;
				}

				if (selectedValue == (string)nv.Value)
				{
					selected = true;
					list.SelectedIndex = i;
				}
				else if (i == count - 1 && nv.Name == (string)nv.Value)
				{
					items.Remove(nv);
					count--;
				}
			}

			if (selectedValue != null && !selected)
			{
				items.Add(new NameValuePair(selectedValue));
				list.SelectedIndex = count;
			}
		}

		/// <summary>
		/// コンボボックスの要素を NameValuePair に変換する。また指定列挙型値と一致する項目を選択状態とする。
		/// </summary>
		public static void Create(ComboBox list, object selectedValue)
		{
			Type enumType = selectedValue.GetType();
			ComboBox.ObjectCollection items = list.Items;
			int count = items.Count;
			for (int i = 0; i < count; i++)
			{
				NameValuePair nv = new NameValuePair(items[i].ToString(), enumType);
				items[i] = nv;
				// Both sides are unboxed as int, so the enum's underlying type must be int.
				if ((int)selectedValue == (int)nv.Value)
				{
					list.SelectedIndex = i;
				}
			}

			if (selectedValue != null && list.SelectedIndex < 0)
			{
				items.Add(new NameValuePair(selectedValue.ToString(), enumType));
				list.SelectedIndex = count;
			}
		}

		/// <summary>
		/// ラジオボタンの Tag と指定された列挙型値と一致する項目を選択状態とする。
		/// </summary>
		public static void SelectRadioButton(Control parent, object selectedValue)
		{
			Type type = selectedValue.GetType();
			foreach (Control control in parent.Controls)
			{
				RadioButton rb = control as RadioButton;
				if (rb != null)
				{
					object value = rb.Tag;
					if (value is string)
					{
						// A string Tag is replaced by its parsed enum value, so later calls skip
						// the parse.
						value = Enum.Parse(type, (string)value);
						rb.Tag = value;
					}

					if ((int)value == (int)selectedValue)
					{
						rb.Checked = true;
					}
				}
			}
		}

		/// <summary>
		/// ラジオボタンの中から選択状態となった項目の Tag を返す。
		/// </summary>
		public static object GetSelectedRadioButton(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				RadioButton rb = control as RadioButton;
				if (rb != null && rb.Checked)
				{
					return rb.Tag;
				}
			}

			// Reached when no direct child radio button is checked.
			throw new Exception("No radio buttons are selected");
		}
	}
}
