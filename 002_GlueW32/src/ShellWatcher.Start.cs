using System;

namespace GlueW32
{
	public partial class ShellWatcherEventArgs
	{
		public unsafe ShellWatcherEventArgs(ShellWatcherEventType type, _ITEMIDLIST** pidls) {
			throw new NotImplementedException();
		}
	}

	public partial class ShellWatcher
	{
		/// <summary>Starts monitoring.</summary>
		public void Start() {
			throw new NotImplementedException();
		}
	}
}
