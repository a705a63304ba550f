/*
 * The rules the jobs rest on, each path once: the sort folders (checked entries in list order, a
 * nested date format, TimeOffset, a rename format), a name already taken (with and without
 * CheckContents), the file date for a picture without EXIF (a date folder only while 撮影日付 is
 * ticked), RemoveSource removing the emptied card folders, and the refusal when the card holds
 * more than the destination has free.
 */
using System;
using System.IO;
using Xunit;
using Tag = AutoDCF.PropertyTags.PropertyTag;

namespace AutoDCF.Tests
{
	public class RuleTests
	{
		static void Sort(JobRun run, string dir)
		{
			run.Form.DcfManager.DispatchFiles(new string[] { Path.Combine(run.Dir, dir) });
			run.WaitDone();
		}

		[Fact]
		public void FolderLevelsDateFormatOffsetAndRename()
		{
			using (JobRun run = new JobRun(false))
			{
				run.Jpeg("S/IMG_0001.JPG", "CamA", "2024:05:07 02:30:00");
				run.Tags(4, @"yyyy\\MM\\dd", "{1:HHmmss} {0}", Tag.EquipModel, Tag.ExifDTOrig, Tag.UserText, Tag.Date);
				string today = DateTime.Now.AddHours(-4).ToString(@"yyyy\/MM\/dd");

				Sort(run, "S");

				Assert.Equal(new string[] { "CamA/2024/05/06/Trip/" + today + "/023000 IMG_0001.JPG" }, run.Files("S"));
			}
		}

		[Theory]
		[InlineData(true, "20240506/IMG_0001.JPG", "20240506/IMG_0002.JPG", "20240506/IMG_0002_1.JPG")]
		[InlineData(false, "20240506/IMG_0001.JPG", "20240506/IMG_0001_1.JPG")]
		public void SameName(bool checkContents, params string[] expected)
		{
			using (JobRun run = new JobRun(false))
			{
				run.Options.CheckContents = checkContents;
				run.Jpeg("S/IMG_0001.JPG", "CamA", "2024:05:06 12:00:00");
				run.Jpeg("S/20240506/IMG_0001.JPG", "CamA", "2024:05:06 12:00:00");
				if (checkContents)
				{
					run.Jpeg("S/IMG_0002.JPG", "CamA", "2024:05:06 12:00:00");
					run.Jpeg("S/20240506/IMG_0002.JPG", "CamB", "2024:05:06 12:00:00");
				}

				Sort(run, "S");

				Assert.Equal(expected, run.Files("S"));
			}
		}

		[Theory]
		[InlineData(true, "20230102/IMG_0001.JPG")]
		[InlineData(false, "IMG_0001.JPG")]
		public void FileDateForPictureWithoutExif(bool date, string expected)
		{
			using (JobRun run = new JobRun(false))
			{
				run.Options.UseFileDate = true;
				if (!date)
					run.Tags(0, "yyyyMMdd", "{0}");	// 撮影日付 unticked: no date folder
				File.SetLastWriteTime(run.Jpeg("S/IMG_0001.JPG", null, null), new DateTime(2023, 1, 2, 12, 0, 0));

				Sort(run, "S");

				Assert.Equal(new string[] { expected }, run.Files("S"));
			}
		}

		[Fact]
		public void RemoveSourceRemovesEmptiedFolders()
		{
			using (JobRun run = new JobRun())
			{
				run.Options.RemoveSource = true;
				run.Jpeg("X:/DCIM/100TEST/IMG_0001.JPG", "CamA", "2024:05:06 12:00:00");
				run.Jpeg("X:/DCIM/101TEST/IMG_0002.JPG", "CamA", "2024:05:06 12:00:00");
				File.WriteAllText(Path.Combine(run.Card, "DCIM/101TEST/NOTE.TXT"), "note");

				run.Click("menuItemStart");
				run.WaitDone();

				Assert.Equal(new string[] { "20240506/IMG_0001.JPG", "20240506/IMG_0002.JPG" }, run.Files("Pictures"));
				Assert.Equal(new string[] { Path.Combine(run.Card, "DCIM/101TEST") }, Directory.GetDirectories(Path.Combine(run.Card, "DCIM")));
				Assert.Equal(new string[] { "DCIM/101TEST/NOTE.TXT" }, run.Files("X:"));
			}
		}

		[Fact]
		public void CardLargerThanFreeSpaceIsRefused()
		{
			using (JobRun run = new JobRun())
			{
				run.Jpeg("X:/DCIM/100TEST/IMG_0001.JPG", "CamA", "2024:05:06 12:00:00");
				using (FileStream f = File.Create(Path.Combine(run.Card, "DCIM/100TEST/MVI_0002.MOV")))
					f.SetLength((long)run.Options.GetDiskFreeSpace() + 1);

				run.Click("menuItemStart");
				run.Pump(() => false, 500);

				Assert.Contains(run.Messages, m => m.Contains("コピー先の空き容量よりも大きいため"));
				Assert.Empty(run.Files("Pictures"));
				Assert.DoesNotContain("Register", run.Answered);
			}
		}
	}
}
