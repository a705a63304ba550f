/// <summary>
/// Wraps GDI+ flat-API calls behind helpers that read and write fields of native Gdiplus objects at
/// fixed byte offsets, and turns native property items into managed objects. An image keeps its
/// native handle at offset 4 (8 on 64-bit) and its last status at offset 8 (16 on 64-bit). Each image helper passes that handle
/// to GDI+; on any nonzero status it stores the code there and returns it, so the image keeps its
/// most recent failure, while a success leaves the earlier value alone. Reading metadata takes two
/// calls in order: the size query yields the total buffer size and item count that the bulk read
/// needs. Each filled item can then be copied into a managed PropertyItem, and its Check turns a
/// nonzero status into an ExternalException.
/// </summary>
internal partial class Module
{
    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipGetPropertySize(Gdiplus.GpImage* image, uint* totalBufferSize, uint* numProperties);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipGetAllPropertyItems(Gdiplus.GpImage* image, uint totalBufferSize, uint numProperties, Gdiplus.PropertyItem* allItems);

    public static unsafe int ImageGetAllPropertyItems(Gdiplus.Image* self, uint totalBufferSize, uint numProperties, Gdiplus.PropertyItem* allItems)
    {
        // A null destination buffer is rejected before any native call: status 2, which is
        // InvalidParameter in GDI+, is recorded on the image and returned.
        if (allItems == null)
        {
            *(int*)((long)self + 2 * sizeof(void*)) = 2;
            return 2;
        }
        else
        {
            // GDI+ fills allItems with numProperties item headers followed by their value bytes,
            // so totalBufferSize and numProperties must be the pair that ImageGetPropertySize
            // reported for this same image.
            int status = GdipGetAllPropertyItems(*(Gdiplus.GpImage**)((long)self + sizeof(void*)), totalBufferSize, numProperties, allItems);
            if (status != 0)
            {
                *(int*)((long)self + 2 * sizeof(void*)) = status;
                return status;
            }
            else
            {
                return 0;
            }
        }
    }

    public static unsafe int ImageSetStatus(Gdiplus.Image* self, int status)
    {
        // Zero means success and returns without touching the image, so an earlier failure stays
        // recorded; any other code overwrites the status at offset 8 (16 on 64-bit).
        if (status != 0)
        {
            *(int*)((long)self + 2 * sizeof(void*)) = status;
            return status;
        }
        else
        {
            return 0;
        }
    }

    public static unsafe int ImageGetPropertySize(Gdiplus.Image* self, uint* totalBufferSize, uint* numProperties)
    {
        // On success the two out pointers hold the byte count and item count for the bulk read; on
        // failure the code is stored on the image, following the rule in ImageSetStatus.
        int status = GdipGetPropertySize(*(Gdiplus.GpImage**)((long)self + sizeof(void*)), totalBufferSize, numProperties);
        if (status != 0)
        {
            *(int*)((long)self + 2 * sizeof(void*)) = status;
            return status;
        }
        else
        {
            return 0;
        }
    }

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe void GdipFree(void* ptr);

    public static unsafe void GdiplusFree(void* ptr)
    {
        GdipFree(ptr);
    }

    /// <summary>
    /// This only overwrites the handle at offset 4 (8 on 64-bit) and never disposes the one it replaces, so
    /// releasing the old handle with GdipDisposeImage stays with the caller.
    /// </summary>
    public static unsafe void ImageSetNativeImage(Gdiplus.Image* self, Gdiplus.GpImage* nativeImage)
    {
        *(Gdiplus.GpImage**)((long)self + sizeof(void*)) = nativeImage;
    }

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipDisposeImage(Gdiplus.GpImage* image);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipCreateBitmapFromFile(ushort* filename, Gdiplus.GpBitmap** bitmap);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipCreateBitmapFromFileICM(ushort* filename, Gdiplus.GpBitmap** bitmap);

    [System.Runtime.InteropServices.DllImport("kernel32")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe void* GlobalFree(void* hMem);

    [System.Runtime.InteropServices.DllImport("kernel32")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe void* GlobalAlloc(uint uFlags, nuint dwBytes);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe void* GdipAlloc(nuint size);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipCloneImage(Gdiplus.GpImage* image, Gdiplus.GpImage** cloneImage);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipCloneStringFormat(Gdiplus.GpStringFormat* format, Gdiplus.GpStringFormat** newFormat);

    [System.Runtime.InteropServices.DllImport("gdiplus")] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int GdipClonePath(Gdiplus.GpPath* path, Gdiplus.GpPath** clonePath);

    [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged|System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)] public static extern unsafe int NativeFunction(void* p0, uint p1, void* p2);

    /// <summary>
    /// Copies width and then height, the floats at offsets 0 and 4, and returns self so that
    /// assignments can chain; the other assign helpers below do the same for ints and points.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName] public static unsafe Gdiplus.SizeF* SizeFAssign(Gdiplus.SizeF* self, Gdiplus.SizeF* size)
    {
        *(float*)self = *(float*)size;
        *(float*)((long)self + 4) = *(float*)((long)size + 4);
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName] public static unsafe Gdiplus.Size* SizeAssign(Gdiplus.Size* self, Gdiplus.Size* size)
    {
        *(int*)self = *(int*)size;
        *(int*)((long)self + 4) = *(int*)((long)size + 4);
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName] public static unsafe Gdiplus.PointF* PointFAssign(Gdiplus.PointF* self, Gdiplus.PointF* point)
    {
        *(float*)self = *(float*)point;
        *(float*)((long)self + 4) = *(float*)((long)point + 4);
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName] public static unsafe Gdiplus.Point* PointAssign(Gdiplus.Point* self, Gdiplus.Point* point)
    {
        *(int*)self = *(int*)point;
        *(int*)((long)self + 4) = *(int*)((long)point + 4);
        return self;
    }

    /// <summary>
    /// The handle slot at offset 0 is zeroed first, so a failed clone leaves no copied pointer.
    /// GDI+ then writes the new handle into that slot, and the clone's status lands in the field at
    /// offset 4 (8 on 64-bit), even when it is zero.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName] public static unsafe Gdiplus.StringFormat* CopyStringFormat(Gdiplus.StringFormat* self, Gdiplus.StringFormat* source)
    {
        *(Gdiplus.GpStringFormat**)self = default;
        *(int*)((long)self + sizeof(void*)) = GdipCloneStringFormat(*(Gdiplus.GpStringFormat**)source, (Gdiplus.GpStringFormat**)self);
        return self;
    }

    public static unsafe void GraphicsPathSetNativePath(Gdiplus.GraphicsPath* self, Gdiplus.GpPath* nativePath)
    {
        *(Gdiplus.GpPath**)self = nativePath;
    }

    /// <summary>
    /// Same status rule as ImageSetStatus, but a path keeps its handle at offset 0 and its status
    /// at offset 4 (8 on 64-bit).
    /// </summary>
    public static unsafe int GraphicsPathSetStatus(Gdiplus.GraphicsPath* self, int status)
    {
        if (status != 0)
        {
            *(int*)((long)self + sizeof(void*)) = status;
            return status;
        }
        else
        {
            return 0;
        }
    }

}

namespace PropItem
{
    /// <summary>
    /// Managed copy of one native property item. Value holds exactly Len bytes, and Type is kept as
    /// the raw GDI+ type code without being interpreted here.
    /// </summary>
    public partial class PropertyItem
    {
        public int Id;
        public int Len;
        public ushort Type;
        public byte[] Value;

        private unsafe PropertyItem(Gdiplus.PropertyItem* pprop)
        {
            Id = *(int*)pprop;

            // The length at offset 4 sets both Len and the array size. A length of 0 gives an
            // empty Value, and the value pointer is then never read.
            uint length = *(uint*)((long)pprop + 4);
            Len = (int)length;
            Type = *(ushort*)((long)pprop + 8);

            byte[] array = new byte[length];
            array.Initialize();
            if (length > 0) {
                // The value pointer is read from offset 12 (16 on 64-bit), and length bytes are copied from it into
                // the managed array. After that, Value no longer depends on the native buffer,
                // which can be freed.
                System.Runtime.InteropServices.Marshal.Copy(new System.IntPtr(pprop->value), array, 0, (int)length);
            }

            Value = array;
        }

        private static void Check(int status)
        {
            // Zero is success and returns quietly; any other GDI+ status is thrown, and the
            // numeric code becomes part of the exception message.
            if (status != 0) {
                throw StatusException(status);
            }
        }

        private static System.Exception StatusException(int status)
        {
            return new System.Runtime.InteropServices.ExternalException($"GDI+ エラー {status}");
        }
    }
}
