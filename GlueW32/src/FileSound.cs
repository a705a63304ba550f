namespace GlueW32 {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	///	A sound in a file.
	///	</summary>
	public class FileSound : Sound {
		protected const uint SND_FILENAME = 0x00020000;

		protected string path;

		public FileSound(string path) {
			this.path = path;
		}

		public override unsafe void Play() {
			sbyte* psz = (sbyte*)Marshal.StringToHGlobalAnsi(path).ToPointer();
			try {
				Module.PlaySoundA(psz, null, SND_FILENAME | fdwSound);
			}
			finally {
				Module.GlobalFree(psz);
			}
		}

		///<summary>Plays the sound file "path" (looked up by FindSoundFile) without waiting; nothing if the name is empty or no file is found.</summary>
		public static void PlayAsync(string path) {
			if (path == null || path.Length == 0)
				return;
			path = FindSoundFile(path);
			if (path == null)
				return;
			using (FileSound sound = new FileSound(path)) {
				sound.Async = true;
				sound.Play();
			}
		}
	}
}
