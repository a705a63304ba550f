/*
 * Wraps a COM object and calls its members by name through Type.InvokeMember. The object is
 * attached from an existing instance or created from a ProgID. Attaching again first releases
 * whatever object was held before. Release lowers the COM reference count through
 * Marshal.ReleaseComObject and clears the field. After that every late-bound call throws
 * NullReferenceException until another object is attached.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ObvaDex
{
	/// <summary>
	/// add some utility functions and uses lange enhancements like PutRefProperty()
	/// </summary>
	public class ComLateBindObject : IDisposable
    {
		/// <summary>
		/// Null means detached; IsAttached and every late-bound call test this field.
		/// </summary>
		protected object _object;
		/// <summary>
		/// Runtime type used to dispatch calls by name; Release leaves it set.
		/// </summary>
		protected Type _type;

		public ComLateBindObject()
		{
		}
		public ComLateBindObject(Object comObject)
		{
			Attach(comObject);
		}
		public ComLateBindObject(string progId)
		{
			AttachFromProgId(progId);
		}

		public virtual void Dispose()
		{
			ReleaseIfAttached();
		}
		public virtual void Attach(Object comObject)
		{
			ReleaseIfAttached();
			// A null argument leaves the wrapper detached, after any previous object has been
			// released.
			if (comObject == null)
				return;
			_object = comObject;
			_type = comObject.GetType();
		}
		public void AttachFromProgId(String progId)
		{
			ReleaseIfAttached();
			// Passing true makes an unknown ProgID throw instead of returning null.
			Type type = Type.GetTypeFromProgID(progId, true);
			Attach(Activator.CreateInstance(type));
		}
		public virtual void Release()
		{
			ReleaseComObject(ref _object);
		}
		public void ReleaseIfAttached()
		{
			if (IsAttached)
				Release();
		}

        #region Properties

        public Object WrappedObject
        {
            get { return _object; }
        }
        public bool IsAttached
        {
            get { return _object != null; }
        }

        #endregion

        /// <summary>
        /// Also sets the caller's reference to null, so a second call does nothing.
        /// </summary>
        public static void ReleaseComObject(ref Object obj)
		{
			if (obj != null)
			{
				Marshal.ReleaseComObject(obj);
				obj = null;
			}
		}

		// Late bound members

		public object InvokeMethod(String name, params object[] args)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			return _type.InvokeMember(name, BindingFlags.InvokeMethod, null, _object, args);
		}
		/// <summary>
		/// Marks the single argument as by-reference and copies back whatever the COM method wrote
		/// into args[0]. For example, a method that sets its argument to 5 leaves arg equal to 5.
		/// </summary>
		public object InvokeMethod(string name, ref object arg)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			object[] args = new object[] {arg};
			ParameterModifier byRef = new ParameterModifier(1);
			byRef[0] = true;
			object result = _type.InvokeMember(name, BindingFlags.InvokeMethod, null, _object, args, new ParameterModifier[] {byRef}, null, null);
			arg = args[0];
			return result;
		}
		public object GetProperty(String name, params object[] args)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			return _type.InvokeMember(name, BindingFlags.GetProperty, null, _object, args);
		}
		public void SetProperty(String name, params object[] args)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			_type.InvokeMember(name, BindingFlags.SetProperty, null, _object, args);
		}
		public void SetPropertyEnum(String name, Type enumType, string valueName)
		{
			// Enum.Parse throws on a name that the enum lacks. The resulting boxed value is passed
			// as the only argument.
			Object val = Enum.Parse(enumType, valueName);
			SetProperty(name, new Object[] {val});
		}
		public void PutProperty(String name, params object[] args)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			// Uses property-put dispatch, which assigns a value.
			_type.InvokeMember(name, BindingFlags.PutDispProperty, null, _object, args);
		}
		public void PutRefProperty(String name, params object[] args)
		{
			if (!IsAttached)
				throw new NullReferenceException("ComLateBindObject is already released");
			// Uses put-by-reference dispatch, which assigns an object reference rather than a
			// value.
			_type.InvokeMember(name, BindingFlags.PutRefDispProperty, null, _object, args);
		}
	}
}
