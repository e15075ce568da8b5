// Stand-in for System.Drawing.Common's Image and Bitmap (GDI+), which throw on Linux. Only the
// members the server and catalog call; the pixels live in a SkiaSharp SKBitmap (BGRA, 8 bits a
// channel) and every member hands its work on to SkiaSharp.
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace System.Drawing
{
    public abstract class Image : IDisposable
    {
        internal SKBitmap Pixels;

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;
        public PixelFormat PixelFormat { get; internal set; }

        public void Dispose()
        {
            Pixels?.Dispose();
            Pixels = null;
        }
    }

    public sealed class Bitmap : Image
    {
        /// <summary>Decodes a JPEG, PNG, BMP, GIF or WebP stream. An opaque picture reports
        /// Format24bppRgb, one with alpha Format32bppArgb.</summary>
        public Bitmap(Stream stream)
        {
            using var codec = SKCodec.Create(stream) ?? throw new ArgumentException("Parameter is not valid.");
            bool opaque = codec.Info.AlphaType == SKAlphaType.Opaque;
            var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
            Pixels = SKBitmap.Decode(codec, info) ?? throw new ArgumentException("Parameter is not valid.");
            PixelFormat = opaque ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
        }

        /// <summary>A copy of the picture in memory, as Format32bppArgb.</summary>
        public Bitmap(Image original)
        {
            Pixels = original.Pixels.Copy();
            PixelFormat = PixelFormat.Format32bppArgb;
        }

        /// <summary>A black picture (transparent black for Format32bppArgb).</summary>
        public Bitmap(int width, int height, PixelFormat format)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Parameter is not valid.");
            BytesPerPixel(format);
            bool opaque = format != PixelFormat.Format32bppArgb;
            Pixels = new SKBitmap(width, height, SKColorType.Bgra8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
            Pixels.Erase(opaque ? SKColors.Black : SKColors.Transparent);
            PixelFormat = format;
        }

        private Bitmap(SKBitmap pixels, PixelFormat format)
        {
            Pixels = pixels;
            PixelFormat = format;
        }

        /// <summary>A copy of the rectangle as a new picture in the given format.</summary>
        public Bitmap Clone(Rectangle rect, PixelFormat format)
        {
            if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0 || rect.Right > Width || rect.Bottom > Height)
                throw new ArgumentException("Parameter is not valid.");
            BytesPerPixel(format);
            var subset = new SKBitmap();
            if (!Pixels.ExtractSubset(subset, SKRectI.Create(rect.X, rect.Y, rect.Width, rect.Height)))
                throw new ArgumentException("Parameter is not valid.");
            using (subset) return new Bitmap(subset.Copy(), format);
        }

        public Color GetPixel(int x, int y)
        {
            if (x < 0 || x >= Width) throw new ArgumentOutOfRangeException(nameof(x));
            if (y < 0 || y >= Height) throw new ArgumentOutOfRangeException(nameof(y));
            SKColor c = Pixels.GetPixel(x, y);
            return Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
        }

        /// <summary>
        /// Copies the rectangle into a pinned buffer laid out as GDI+ lays it out: rows padded to
        /// 4 bytes, Format24bppRgb as B,G,R and the 32-bpp formats as B,G,R,A (not premultiplied).
        /// The buffer stays pinned until UnlockBits.
        /// </summary>
        public BitmapData LockBits(Rectangle rect, ImageLockMode flags, PixelFormat format)
        {
            if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0 || rect.Right > Width || rect.Bottom > Height)
                throw new ArgumentException("Parameter is not valid.");
            int bytesPerPixel = BytesPerPixel(format);
            int stride = (rect.Width * bytesPerPixel + 3) & ~3;
            var buffer = new byte[stride * rect.Height];
            var bgra = new SKImageInfo(rect.Width, rect.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            using SKPixmap pixmap = Pixels.PeekPixels();

            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            if (bytesPerPixel == 4)
            {
                pixmap.ReadPixels(bgra, handle.AddrOfPinnedObject(), stride, rect.X, rect.Y);
            }
            else
            {
                var row4 = new byte[rect.Width * 4 * rect.Height];
                var rowHandle = GCHandle.Alloc(row4, GCHandleType.Pinned);
                try { pixmap.ReadPixels(bgra, rowHandle.AddrOfPinnedObject(), rect.Width * 4, rect.X, rect.Y); }
                finally { rowHandle.Free(); }
                for (int y = 0; y < rect.Height; y++)
                {
                    int src = y * rect.Width * 4, dst = y * stride;
                    for (int x = 0; x < rect.Width; x++, src += 4, dst += 3)
                    {
                        buffer[dst] = row4[src];
                        buffer[dst + 1] = row4[src + 1];
                        buffer[dst + 2] = row4[src + 2];
                    }
                }
            }
            return new BitmapData(rect.Width, rect.Height, stride, format, handle);
        }

        public void UnlockBits(BitmapData bitmapdata) => bitmapdata.Release();

        internal static int BytesPerPixel(PixelFormat format) => format switch
        {
            PixelFormat.Format24bppRgb => 3,
            PixelFormat.Format32bppRgb or PixelFormat.Format32bppArgb => 4,
            _ => throw new ArgumentException("Parameter is not valid.", nameof(format))
        };
    }
}
