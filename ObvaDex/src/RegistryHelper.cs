/*
 * Copies fields marked with RegistryAttribute between an object and a registry key by reflection.
 * The static Load and Save walk the fields declared by the object's own class and pass each marked
 * field to its attribute instance. The attribute converts ArrayList, bool and enum values,
 * recurses into other class-typed fields and stores everything else as is. A field value
 * implementing IRegistrySerializer can take over its own reading or writing by returning true.
 * Exchange picks the direction from a flag, and the overloads without a key use
 * Application2.UserAppDataRegistry.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Reflection;

//--------------------------------------------------------
namespace ObvaDex {
//--------------------------------------------------------

/// <summary>
/// フィールドをレジストリに読み書きするための属性
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RegistryAttribute : Attribute
{
	// レジストリに保存する名前
	public string Name = null;

	// 既定値
	public object DefaultValue = null;

	// レジストリに書き戻すかどうか
	public bool WriteBack = true;

	//--------------------------------------------------------

	private void Load(object obj, RegistryKey key, FieldInfo fld) {
		// The current value is read first, so that a preloaded IRegistrySerializer can handle
		// itself and nested objects load into the existing instance.
		object val = fld.GetValue(obj);
		IRegistrySerializer irs = val as IRegistrySerializer;
		if (irs != null && irs.Load(key, this)) {
			// 特別にロードされた
			return;
		}
		Type type = fld.FieldType;
		// A missing value yields DefaultValue. A bool expects a number, so 1 gives true, and enums
		// are parsed case-sensitively from the stored text.
		object valGet = key.GetValue(Name, DefaultValue);
		if (type == typeof(ArrayList)) {
			fld.SetValue(obj, new ArrayList((string[])valGet));
		}
		else if (type == typeof(bool)) {
			fld.SetValue(obj, Convert.ToInt32(valGet)!=0);
		}
		else if (type.IsEnum) {
			fld.SetValue(obj, Enum.Parse(type, valGet.ToString(), false));
		}
		else if (type.IsClass && type != typeof(string) && type != typeof(string[])) {
			// Nested objects read their own marked fields from the same key, not a subkey, so
			// their names must not clash with the outer ones.
			Load(val, key);
		}
		else {
			fld.SetValue(obj, valGet);
		}
	}

	private void Save(RegistryKey key, object val, Type type) {
		IRegistrySerializer irs = val as IRegistrySerializer;
		if (irs != null && irs.Save(key, this)) {
			// 特別に保存された
			return;
		}
		// A null value removes the registry value, and no error is raised if it is absent.
		if (val == null) {
			key.DeleteValue(Name, false);
			return;
		}
		if (type == typeof(ArrayList)) {
			key.SetValue(Name, ((ArrayList)val).ToArray(typeof(string)));
		}
		else if (type == typeof(bool)) {
			// A bool is stored as 1 or 0.
			key.SetValue(Name, (bool)val ? 1 : 0);
		}
		else if (type.IsClass && type != typeof(string) && type != typeof(string[])) {
			Save(val, key);
		}
		else {
			key.SetValue(Name, val);
		}
	}

	/// <summary>
	/// An attribute without Name uses the field's own name as the registry value name.
	/// </summary>
	private static RegistryAttribute GetAttribute(FieldInfo fld) {
		RegistryAttribute attr = (RegistryAttribute)Attribute.GetCustomAttribute(fld, typeof(RegistryAttribute));
		if (attr==null) {
			return null;
		}
		if (attr.Name==null) {
			attr.Name = fld.Name;
		}
		return attr;
	}

	public static void Load(object obj, RegistryKey key) {
		Type type = obj.GetType();
		// DeclaredOnly skips inherited fields, so marked fields of a base class are neither loaded
		// nor saved.
		FieldInfo[] aflds = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		foreach (FieldInfo fld in aflds) {
			RegistryAttribute attr = GetAttribute(fld);
			if (attr != null) {
				attr.Load(obj, key, fld);
			}
		}
	}

	public static void Save(object obj, RegistryKey key) {
		Type type = obj.GetType();
		FieldInfo[] aflds = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		foreach (FieldInfo fld in aflds) {
			RegistryAttribute attr = GetAttribute(fld);
			// Fields with WriteBack false are loaded but never written.
			if (attr != null && attr.WriteBack) {
				attr.Save(key, fld.GetValue(obj), fld.FieldType);
			}
		}
	}

	// *****************************************
	//					HKCU\<Company>\<ProductName>
	// *****************************************
	public static void Load(object obj) {
		Load(obj, Application2.UserAppDataRegistry);
	}

	// *****************************************
	//					HKCU\<Company>\<ProductName>
	// *****************************************
	public static void Save(object obj) {
		Save(obj, Application2.UserAppDataRegistry);
	}

	public static void Exchange(object obj, RegistryKey key, bool fSave) {
		if (fSave) {
			Save(obj, key);
		}
		else {
			Load(obj, key);
		}
	}

	public static void Exchange(object obj, bool fSave) {
		if (fSave) {
			Save(obj);
		}
		else {
			Load(obj);
		}
	}

} // class RegistryAttribute

/// <summary>
/// レジストリへのシリアライズ可能なことを表現。<BR/>
/// Load, Save メソッド中では、そのクラスが持つメンバ変数をレジストリ属性を予見させながら、直接読み書きを行って良い。
/// </summary>
public interface IRegistrySerializer {
	/// <summary>
	/// レジストリから読み取り、自分のメンバに値を設定する
	/// </summary>
	/// <param name="key">読み込むキー</param>
	/// <param name="attr">属性が記述されている場合には、その属性値。</param>
	/// <returns>true: 呼び出しもとは読み込み作業中止。false: 呼び出しもとはさらに読み込んで良い</returns>
	bool Load(RegistryKey key, RegistryAttribute attr);
	/// <summary>
	/// Returning true means the value was written and the attribute's own conversion is skipped;
	/// false lets the default handling run.
	/// </summary>
	bool Save(RegistryKey key, RegistryAttribute attr);
}

//--------------------------------------------------------
}
//--------------------------------------------------------
