using System;
using System.IO;
using GlueW32;
using Xunit;

// MainForm plays the option's sound (maybe empty) at start and end of a job.
public class SoundTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "gluesound" + Guid.NewGuid().ToString("N"));

	public SoundTests()
	{
		Directory.CreateDirectory(Path.Combine(dir, "Media"));
		Environment.SetEnvironmentVariable("W32STUB_WINDIR", dir);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("W32STUB_WINDIR", null);
		Directory.Delete(dir, true);
	}

	static void WriteWave(string path)
	{
		byte[] wav = new byte[44];
		System.Text.Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
		System.Text.Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
		File.WriteAllBytes(path, wav);
	}

	[Fact]
	public void EmptySoundNameIsNoSound()
	{
		FileSound.PlayAsync("");
		FileSound.PlayAsync(null);
	}

	[Fact]
	public void WaveFileIsPlayed()
	{
		string wav = Path.Combine(dir, "start.wav");
		WriteWave(wav);
		FileSound.PlayAsync(wav);
		File.WriteAllText(Path.Combine(dir, "text.wav"), "not a wave");
		new FileSound(Path.Combine(dir, "text.wav")).Play();
	}

	// A bare default name ("さすけ 開始.wav") is found in the Media folder.
	[Fact]
	public void SoundNameIsFoundInTheMediaFolder()
	{
		Assert.Equal(Path.Combine(dir, "Media"), Sound.MediaFolder);
		string wav = Path.Combine(dir, "Media", "さすけ 開始.wav");
		WriteWave(wav);
		Assert.Equal(wav, Sound.FindSoundFile("さすけ 開始.wav"));
		FileSound.PlayAsync("さすけ 開始.wav");
	}
}
