using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public class GetPropertyItemsTests
{
	// A JPEG from System.Drawing, with an EXIF APP1 block spliced in after SOI (libgdiplus cannot
	// set property items itself): IFD0 holds Model and the Exif IFD pointer, the Exif IFD holds
	// DateTimeOriginal.
	static string MakeJpeg(string model, string date)
	{
		var jpeg = new MemoryStream();
		using (var bmp = new Bitmap(8, 8))
			bmp.Save(jpeg, ImageFormat.Jpeg);
		byte[] m = Encoding.ASCII.GetBytes(model + "\0"), d = Encoding.ASCII.GetBytes(date + "\0");

		var tiff = new MemoryStream();
		var w = new BinaryWriter(tiff);
		Action<ushort, ushort, uint, uint> entry = (tag, type, count, value) => { w.Write(tag); w.Write(type); w.Write(count); w.Write(value); };
		w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 }); w.Write(8u);
		w.Write((ushort)2); entry(0x0110, 2, (uint)m.Length, 56); entry(0x8769, 4, 1, 38); w.Write(0u);
		w.Write((ushort)1); entry(0x9003, 2, (uint)d.Length, (uint)(56 + m.Length)); w.Write(0u);
		w.Write(m); w.Write(d);

		byte[] body = jpeg.ToArray();
		int len = 2 + 6 + (int)tiff.Length;
		var file = new MemoryStream();
		file.Write(body, 0, 2);
		file.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }, 0, 4);
		file.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
		tiff.WriteTo(file);
		file.Write(body, 2, body.Length - 2);

		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
		File.WriteAllBytes(path, file.ToArray());
		return path;
	}

	[Fact]
	public void ReadsCameraModelAndDateTimeOriginal()
	{
		string path = MakeJpeg("PropCam 1", "2024:05:06 07:08:09");
		try
		{
			PropItem.PropertyItem[] items = PropItem.PropertyItem.GetPropertyItems(path);

			PropItem.PropertyItem model = items.Single(pi => pi.Id == 0x0110);
			PropItem.PropertyItem date = items.Single(pi => pi.Id == 0x9003);
			Assert.Equal(2, model.Type);
			Assert.Equal("PropCam 1\0", Encoding.ASCII.GetString(model.Value, 0, model.Len));
			Assert.Equal(2, date.Type);
			Assert.Equal("2024:05:06 07:08:09\0", Encoding.ASCII.GetString(date.Value, 0, date.Len));
		}
		finally { File.Delete(path); }
	}

	[Fact]
	public void FileThatIsNoPictureThrowsExternalException()
	{
		string path = Path.GetTempFileName();
		try
		{
			File.WriteAllText(path, "not a picture");
			Assert.Throws<ExternalException>(() => PropItem.PropertyItem.GetPropertyItems(path));
		}
		finally { File.Delete(path); }
	}
}
