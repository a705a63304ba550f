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
	// A JPEG with EXIF Model and DateTimeOriginal (tests/Shared/ExifJpeg.cs).
	static string MakeJpeg(string model, string date)
	{
		return ExifJpeg.Write(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg"), model, date);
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
