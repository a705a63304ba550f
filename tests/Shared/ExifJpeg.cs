/*
 * Test pictures: a small JPEG from System.Drawing, with an EXIF APP1 block spliced in after SOI
 * (libgdiplus cannot set property items itself): IFD0 holds Model and the Exif IFD pointer, the
 * Exif IFD holds DateTimeOriginal ("yyyy:MM:dd HH:mm:ss"). With model null the JPEG has no EXIF.
 * Included in the test projects that need pictures (<Compile Include="..\Shared\ExifJpeg.cs" />).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

static class ExifJpeg
{
	public static byte[] Make(string model, string date)
	{
		var jpeg = new MemoryStream();
		using (var bmp = new Bitmap(8, 8))
			bmp.Save(jpeg, ImageFormat.Jpeg);
		byte[] body = jpeg.ToArray();
		if (model == null)
			return body;
		byte[] m = Encoding.ASCII.GetBytes(model + "\0"), d = Encoding.ASCII.GetBytes(date + "\0");

		var tiff = new MemoryStream();
		var w = new BinaryWriter(tiff);
		Action<ushort, ushort, uint, uint> entry = (tag, type, count, value) => { w.Write(tag); w.Write(type); w.Write(count); w.Write(value); };
		w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 }); w.Write(8u);
		w.Write((ushort)2); entry(0x0110, 2, (uint)m.Length, 56); entry(0x8769, 4, 1, 38); w.Write(0u);
		w.Write((ushort)1); entry(0x9003, 2, (uint)d.Length, (uint)(56 + m.Length)); w.Write(0u);
		w.Write(m); w.Write(d);

		int len = 2 + 6 + (int)tiff.Length;
		var file = new MemoryStream();
		file.Write(body, 0, 2);
		file.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }, 0, 4);
		file.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
		tiff.WriteTo(file);
		file.Write(body, 2, body.Length - 2);
		return file.ToArray();
	}

	// Writes the picture to path (its folder is created) and returns path.
	public static string Write(string path, string model, string date)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
		File.WriteAllBytes(path, Make(model, date));
		return path;
	}
}
