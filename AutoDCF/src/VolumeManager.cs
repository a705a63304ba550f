/*
 * Base of DcfManager: ejects a drive without making the caller (a pool thread of a copy job) wait.
 */
using System.Threading;

namespace AutoDCF
{
	public class VolumeManager
	{
		/// <summary>
		/// Starts ejecting the drive (0 = A:) on a pool thread and returns at once; EjectDialog
		/// shows its own message if the eject fails.
		/// </summary>
		public static void EjectDriveNoWait(int driveIndex)
		{
			ThreadPool.QueueUserWorkItem(delegate { EjectDialog.EjectDrive(driveIndex); });
		}
	}
}
