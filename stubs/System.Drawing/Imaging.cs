// Stand-in for System.Drawing.Common's System.Drawing.Imaging types (GDI+), which throw on Linux.
// Only the members the server and catalog call.
using System.Runtime.InteropServices;

namespace System.Drawing.Imaging
{
    public enum PixelFormat
    {
        Format24bppRgb = 1,
        Format32bppRgb,
        Format32bppArgb
    }

    public enum ImageLockMode
    {
        ReadOnly = 1
    }

    /// <summary>A locked rectangle of a Bitmap: Scan0 points at a pinned copy of its pixels.</summary>
    public sealed class BitmapData
    {
        private GCHandle _handle;

        internal BitmapData(int width, int height, int stride, PixelFormat format, GCHandle handle)
        {
            Width = width;
            Height = height;
            Stride = stride;
            PixelFormat = format;
            _handle = handle;
            Scan0 = handle.AddrOfPinnedObject();
        }

        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormat PixelFormat { get; }
        public IntPtr Scan0 { get; private set; }

        internal void Release()
        {
            if (_handle.IsAllocated) _handle.Free();
            Scan0 = IntPtr.Zero;
        }
    }
}
