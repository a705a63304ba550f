using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Solveto.Drawing.Imaging;
using Solveto.IO;
using Xunit;

public class ImageIoTests : IDisposable
{
	readonly string Dir = Path.Combine(Path.GetTempPath(), "solveto-io-" + Guid.NewGuid());

	public void Dispose()
	{
		Directory.Delete(Dir, true);
	}

	// A 40x20 JPEG; with an orientation, an EXIF APP1 block holding only that tag is spliced in
	// after SOI (libgdiplus cannot set property items itself).
	string Jpeg(string name, ushort orientation)
	{
		Directory.CreateDirectory(Dir);
		var jpeg = new MemoryStream();
		using (var bmp = new Bitmap(40, 20))
			bmp.Save(jpeg, ImageFormat.Jpeg);
		byte[] body = jpeg.ToArray();
		if (orientation != 0)
		{
			byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
				(byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
			body = body.Take(2).Concat(exif).Concat(body.Skip(2)).ToArray();
		}
		string path = Path.Combine(Dir, name);
		File.WriteAllBytes(path, body);
		return path;
	}

	[Fact]
	public void ImageEditorTurnsImageUprightFromExifOrientation()
	{
		using (var editor = new ImageEditor())
		{
			int changed = 0;
			editor.ImageChanged += (s, e) => changed++;
			editor.Open(Jpeg("rot6.jpg", 6));
			Assert.Equal(6, Exif.GetIntValue(editor.Image, Exif.Tag.Orientation));
			Assert.Equal(RotateFlipType.Rotate90FlipNone, Exif.GetRotateFlipType(editor.Image));
			editor.AdjustExifOrientation();
			Assert.Equal(new Size(20, 40), editor.Image.Size);
			// Upright now and without the tag, so a second call leaves it as it is.
			editor.AdjustExifOrientation();
			Assert.Equal(new Size(20, 40), editor.Image.Size);
			Assert.Equal(2, changed);

			// Saved upright, without the tag.
			editor.Open(Jpeg("rot6.jpg", 6));
			string upright = Path.Combine(Dir, "upright.jpg");
			editor.SaveAdjustExifOrientation(upright);
			using (var saved = Image.FromFile(upright))
				Assert.Equal(new Size(20, 40), saved.Size);

			// Without the tag the image stays as it is.
			editor.Open(Jpeg("plain.jpg", 0));
			editor.AdjustExifOrientation();
			Assert.Equal(new Size(40, 20), editor.Image.Size);
			Assert.Null(Exif.GetPropertyItemOrNull(editor.Image, Exif.Tag.Orientation));
			Assert.Equal(4, changed);
		}
	}

	[Fact]
	public void IOUtilitiesMakesNamesThatDoNotClash()
	{
		Directory.CreateDirectory(Dir);
		string photo = Path.Combine(Dir, "photo.jpg");
		var names = Enumerable.Range(0, 3).Select(i => { using (var s = IOUtilities.CreateTemporaryFileStream(photo)) return Path.GetFileName(s.Name); });
		Assert.Equal(new[] { "photo.jpg.0.jpg", "photo.jpg.1.jpg", "photo.jpg.2.jpg" }, names.ToArray());

		string a = IOUtilities.GetTempFileName(Dir), b = IOUtilities.GetTempFileName(Dir);
		Assert.NotEqual(a, b);
		Assert.True(File.Exists(a) && File.Exists(b));
		Assert.Matches(@"^tmp[0-9A-F]{1,4}\.tmp$", Path.GetFileName(a));
		var e = Assert.Throws<IOException>(() => IOUtilities.GetTempFileName(Path.Combine(Dir, "missing")));
		Assert.Equal("The directory name is invalid.\r\n", e.Message);

		Assert.Equal("a_b_c_d", IOUtilities.ReplaceInvalidPathChars("a/b?c*d"));
	}
}
