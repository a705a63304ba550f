/*
 * Copy & sort from a card (File menu → コピー && 振り分け開始): the card X: with a DCIM folder is
 * copied to CopyPath and sorted as CopyDispatchMode says, after the trial gate; the grid, the status
 * bar and the viewer show the end. A drive entry that appears while the program runs starts the same
 * copy, and ejects the card.
 */
using System;
using System.IO;
using Xunit;

namespace AutoDCF.Tests
{
	public class CopyTests
	{
		static void MakeCard(JobRun run, string card)
		{
			run.Jpeg(card + "/DCIM/100TEST/IMG_0001.JPG", "CamA", "2024:05:06 07:08:09");
			run.Jpeg(card + "/DCIM/100TEST/IMG_0002.JPG", "CamA", "2024:05:07 12:00:00");
			run.Jpeg(card + "/DCIM/100TEST/MVI_0003.THM", "CamA", "2024:05:07 13:00:00");
			File.WriteAllText(Path.Combine(run.Dir, card, "DCIM/100TEST/MVI_0003.MOV"), "movie");
		}

		[Theory]
		[InlineData(CopyDispatchMode.CopyAndDispatch, "20240506/IMG_0001.JPG", "20240507/IMG_0002.JPG", "20240507/MVI_0003.MOV", "20240507/MVI_0003.THM")]
		[InlineData(CopyDispatchMode.CopyAndThenDispatch, "20240506/IMG_0001.JPG", "20240507/IMG_0002.JPG", "20240507/MVI_0003.MOV", "20240507/MVI_0003.THM")]
		[InlineData(CopyDispatchMode.CopyOnly, "IMG_0001.JPG", "IMG_0002.JPG", "MVI_0003.MOV", "MVI_0003.THM")]
		[InlineData(CopyDispatchMode.CopyStructure, "DCIM/100TEST/IMG_0001.JPG", "DCIM/100TEST/IMG_0002.JPG", "DCIM/100TEST/MVI_0003.MOV", "DCIM/100TEST/MVI_0003.THM")]
		public void CopyAndSortFromCard(CopyDispatchMode mode, params string[] expected)
		{
			using (JobRun run = new JobRun())
			{
				MakeCard(run, "X:");
				run.Options.CopyDispatchMode = mode;

				run.Click("menuItemStart");
				run.WaitDone();

				Assert.Equal(expected, run.Files("Pictures"));
				Assert.Equal(4, run.Files("X:").Length);
				Assert.Contains("Register", run.Answered);
				Assert.Equal("完了", run.StatusBar);
				Assert.Equal("完了", run.Status(mode == CopyDispatchMode.CopyStructure ? "IMG_0001" : "MVI_0003"));
				Assert.Equal(run.Dest + "\n", File.ReadAllText(Path.Combine(run.Dir, "viewer.log")));
			}
		}

		[Fact]
		public void NewDriveStartsCopyAndEjects()
		{
			using (JobRun run = new JobRun(false))
			{
				run.Options.AutoEject = true;
				run.Options.HandleEvent = true;
				run.Form.Hide();
				MakeCard(run, "card");
				run.Pump(() => false, 300);
				Directory.Move(Path.Combine(run.Dir, "card"), run.Card);

				run.WaitDone();
				run.Pump(() => !Directory.Exists(run.Card), 5000);

				Assert.True(run.Form.Visible);
				Assert.Equal(4, run.Files("Pictures").Length);
				Assert.False(Directory.Exists(run.Card));
				Assert.Equal(4, run.Files("X:.ejected").Length);
			}
		}
	}
}
