namespace GlueW32 {
	using System;
	using System.IO;
	using System.Reflection;
	using GlueW32.Win32;

	/// <summary>
	///	Plays sounds.
	///	</summary>
	public abstract partial class Sound : IDisposable {
		protected const uint SND_ASYNC  = 0x0001;
		protected const uint SND_MEMORY = 0x0004;
		protected const uint SND_PURGE  = 0x0040;

		protected uint fdwSound;

#if GLUEW32_UNUSED // not built: MemorySound is left out (see README)
		public static Sound FromManifestResource(Type type,string name) {
			return FromManifestResource(Assembly.GetEntryAssembly(),type,name);
		}

		public static Sound FromManifestResource(Assembly assembly,Type type,string name) {
			Stream stm = assembly.GetManifestResourceStream(type,name);
			
			Sound result;
			try {
		        result = FromStream(stm);
	        }
	        finally {
	        	if (stm != null)
	        		stm.Close();
	        }
	        return result;
		}

		public static Sound FromStream(Stream stm) {
			return new MemorySound(stm);
		}
#endif

		public static Sound FromFile(string path) {
			return new FileSound(path);
		}

		///<summary>Returns the full path of the sound file specified in "path".</summary>
		///<remarks>
		///When the file does not exist, a file of the same name is looked up in the media folder.
		///Returns null if neither exists.
		///</remarks>
		public static string FindSoundFile(string path) {
			if (path == null)
				throw new ArgumentNullException();
			if (path.Length == 0)
				throw new ArgumentException();
			
			path = Path.GetFullPath(path);
			if (File.Exists(path))
				return path;
			
			string name = Path.GetFileName(path);
			path = Path.Combine(MediaFolder,name);
			return File.Exists(path) ? path : null;
		}

		public virtual void Dispose() {
			GC.SuppressFinalize(this);
		}

		public abstract void Play();

		/// <summary>
		///	Whether the sound is played asynchronously.
		///</summary>
		/// <returns>
		/// true: asynchronous playback (playback to return immediately and not to wait for a sound's end)
		/// false: synchronous playback (it waits for a sound's end when it returns)
		/// </returns>
		public bool Async {
			get { return ((fdwSound & SND_ASYNC) != 0); }
			set {
				if (value)
					fdwSound |= SND_ASYNC;
				else
					fdwSound &= ~SND_ASYNC;
			}
		}

		/// <summary>
		///	Number of devices of the sound output which the application can use.
		///</summary>
		public static int OutputDeviceCount {
			get { return (int)Module.waveOutGetNumDevs(); }
		}
	}
}
