namespace GlueW32 {
	using System;
	using System.IO;

	public abstract partial class Sound {
		// The module's Win32 functions (System.Reflection.Module is imported too).
		internal class Module : global::Module {}

		///<summary>The "Media" folder of Windows, where its sounds are.</summary>
		public static unsafe string MediaFolder {
			get {
				sbyte* dir = stackalloc sbyte[260];
				Module.GetWindowsDirectoryA(dir, 260);
				return Path.Combine(new string(dir), "Media");
			}
		}
	}
}
