// The native GDI+ (gdiplus.h) types that PropertyItem.cs uses, laid out as the C++ headers lay them out,
// so that pointer fields are pointer-sized on 64-bit builds (x86_64, arm64) as well as on 32-bit.
namespace Gdiplus
{
	internal struct GpImage { }
	internal struct GpBitmap { }
	internal struct GpStringFormat { }
	internal struct GpPath { }

	/// <summary>PropertyItem of the flat API: id, length, type, then the value pointer.</summary>
	internal unsafe struct PropertyItem
	{
		public int id;
		public uint length;
		public ushort type;
		public void* value;
	}

	/// <summary>C++ Gdiplus::Image: vtable, native handle, last status, load status.</summary>
	internal unsafe struct Image
	{
		public void* vtable;
		public GpImage* nativeImage;
		public int lastResult;
		public int loadStatus;
	}

	internal unsafe struct StringFormat
	{
		public GpStringFormat* nativeFormat;
		public int lastError;
	}

	internal unsafe struct GraphicsPath
	{
		public GpPath* nativePath;
		public int lastResult;
	}

	internal struct SizeF { public float Width, Height; }
	internal struct Size { public int Width, Height; }
	internal struct PointF { public float X, Y; }
	internal struct Point { public int X, Y; }

	/// <summary>GdiplusStartupInput / GdiplusStartupOutput.</summary>
	internal unsafe struct GdiplusStartupInput
	{
		public uint GdiplusVersion;
		public void* DebugEventCallback;
		public int SuppressBackgroundThread;
		public int SuppressExternalCodecs;
	}

	internal unsafe struct GdiplusStartupOutput
	{
		public void* NotificationHook;
		public void* NotificationUnhook;
	}
}
