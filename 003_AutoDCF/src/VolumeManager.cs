/*
 * Base of DcfManager: ejects a drive without making the caller (a pool thread of a copy job) wait.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using DeviceManager;
using ObvaDex;

namespace AutoDCF
{
	public class VolumeManager
	{
		public VolumeManager()
		{
		}

		/// <summary>
		/// Starts ejecting the drive (0 = A:) on a pool thread and returns at once: the hot-plug
		/// device that holds the drive's disk is ejected, as EjectDialog does (whose own EjectDrive
		/// is for Windows NT only); a failure is shown in a message box.
		/// </summary>
		public static void EjectDriveNoWait(int driveIndex)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(EjectDrive), driveIndex);
		}

		private static void EjectDrive(object state)
		{
			try
			{
				foreach (DeviceInstance dev in DeviceInstance.DiskDevicesByDeviceName.Values)
				{
					if ((dev.DriveIndexList & (1 << (int)state)) == 0)
						continue;
					DeviceInstance hotdev = dev.HotPlugParent;
					if (hotdev != null && hotdev.IsHotPlug)
						hotdev.RequestEject();
					return;
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("取り外しができませんでした。\n\nエラー : " + e.Message, Application2.Title);
			}
		}
	}
}
