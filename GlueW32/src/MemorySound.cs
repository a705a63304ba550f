using System;

namespace GlueW32
{
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using GlueW32.Win32;
	using Module=GlueW32.Win32.Module;

	public class MemorySound : Sound
	{
		///<summary>
		///Sound data held in memory.
		///</summary>
		protected unsafe sbyte * pszSound;

		public override unsafe void Dispose() {
			if (pszSound != null) {
				if ((fdwSound & (SND_MEMORY | SND_ASYNC)) == (SND_MEMORY | SND_ASYNC))
					// Stops playback of an asynchronous sound if in playback.
					Module.PlaySoundA(null,null,SND_PURGE);

				Module.delete(pszSound);
				pszSound = null;
			}
			base.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
