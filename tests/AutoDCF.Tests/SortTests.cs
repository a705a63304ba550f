/*
 * Sorting a folder in place (File menu → 振り分け開始..., `AutoDCF.exe -d DIR`): MainForm.DispatchFiles
 * opens the options dialog in its sort-only mode, and on 実行 each folder's pictures move into their
 * sub-folders; other files stay.
 * Backing up (File menu → バックアップ...): the backup dialog, then the source tree is copied to each
 * backup folder and kept.
 */
using System;
using System.IO;
using Xunit;

namespace AutoDCF.Tests
{
	public class SortTests
	{
		[Fact]
		public void SortFoldersFromCommandLine()
		{
			using (JobRun run = new JobRun(false))
			{
				run.Jpeg("A/IMG_0001.JPG", "CamA", "2024:05:06 07:08:09");
				run.Jpeg("A/IMG_0002.JPG", "CamA", "2024:05:07 12:00:00");
				File.WriteAllText(Path.Combine(run.Dir, "A/NOTE.TXT"), "note");
				run.Jpeg("B/IMG_0003.JPG", "CamB", "2024:06:01 12:00:00");

				run.Form.DispatchFiles(new string[] { Path.Combine(run.Dir, "A"), Path.Combine(run.Dir, "B") });
				run.WaitDone(2);

				Assert.Equal(new string[] { "20240506/IMG_0001.JPG", "20240507/IMG_0002.JPG", "NOTE.TXT" }, run.Files("A"));
				Assert.Equal(new string[] { "20240601/IMG_0003.JPG" }, run.Files("B"));
				Assert.Equal(new string[] { "OptionDialog", "Register" }, run.Answered.ToArray());
			}
		}

		[Fact]
		public void SortWithAnEmptyFolderFieldShowsTheReadError()
		{
			using (JobRun run = new JobRun(false))
			{
				run.Options.CopyPath = "";	// the sort dialog's folder field emptied
				// The scan tells its error from a pool thread; Mono's message box there looks at the main window.
				System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
				run.Click("menuItemDispatch");
				run.WaitDone();

				Assert.Contains(run.Messages, m => m.StartsWith("フォルダ  を読み取り中にエラーが発生しました"));
			}
		}

		[Fact]
		public void BackupToTwoFolders()
		{
			using (JobRun run = new JobRun(false))
			{
				run.Jpeg("Pictures/20240506/IMG_0001.JPG", "CamA", "2024:05:06 07:08:09");
				File.WriteAllText(Path.Combine(run.Dest, "NOTE.TXT"), "note");
				run.Options.BackupPath = new string[] { Path.Combine(run.Dir, "B1"), Path.Combine(run.Dir, "B2") };

				run.Click("menuItemBackup");
				run.WaitDone();

				string[] tree = { "20240506/IMG_0001.JPG", "NOTE.TXT" };
				Assert.Equal(tree, run.Files("B1"));
				Assert.Equal(tree, run.Files("B2"));
				Assert.Equal(tree, run.Files("Pictures"));
				Assert.Equal(new string[] { "BackupDialog", "Register" }, run.Answered.ToArray());
			}
		}
	}
}
