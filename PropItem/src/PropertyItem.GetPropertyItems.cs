// The entry point that AutoDCF's Options.GetPropertyItems calls, on the helpers of PropertyItem.cs, and the
// GDI+ start that the flat API needs before its first call (libgdiplus answers 18,
// GdiplusNotInitialized, until then).
internal partial class Module
{
    [System.Runtime.InteropServices.DllImport("gdiplus")] public static extern unsafe int GdiplusStartup(System.UIntPtr* token, Gdiplus.GdiplusStartupInput* input, Gdiplus.GdiplusStartupOutput* output);
}

namespace PropItem
{
    public partial class PropertyItem
    {
        private static System.UIntPtr gdiplusToken;

        /// <summary>
        /// Reads every property item of the picture at path: the size query, the bulk read into one
        /// buffer, then a managed copy of each item. Any nonzero GDI+ status is thrown by Check.
        /// GDI+ is started here once (and left running), whoever else may have started it.
        /// </summary>
        public static unsafe PropertyItem[] GetPropertyItems(string path)
        {
            if (gdiplusToken == System.UIntPtr.Zero)
            {
                Gdiplus.GdiplusStartupInput input = default;
                Gdiplus.GdiplusStartupOutput output = default;
                System.UIntPtr token;
                input.GdiplusVersion = 1;
                Check(Module.GdiplusStartup(&token, &input, &output));
                gdiplusToken = token;
            }

            Gdiplus.GpBitmap* bitmap = null;
            fixed (char* p = path)
            {
                Check(Module.GdipCreateBitmapFromFile((ushort*)p, &bitmap));
            }

            Gdiplus.Image image = default;
            Module.ImageSetNativeImage(&image, (Gdiplus.GpImage*)bitmap);
            Gdiplus.PropertyItem* allItems = null;
            try
            {
                uint totalBufferSize, numProperties;
                Check(Module.ImageGetPropertySize(&image, &totalBufferSize, &numProperties));
                allItems = (Gdiplus.PropertyItem*)Module.GdipAlloc(totalBufferSize);
                Check(Module.ImageGetAllPropertyItems(&image, totalBufferSize, numProperties, allItems));

                PropertyItem[] items = new PropertyItem[numProperties];
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = new PropertyItem(&allItems[i]);
                }
                return items;
            }
            finally
            {
                if (allItems != null)
                {
                    Module.GdiplusFree(allItems);
                }
                Module.GdipDisposeImage((Gdiplus.GpImage*)bitmap);
            }
        }
    }
}
