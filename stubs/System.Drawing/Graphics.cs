// Stand-in for System.Drawing.Common's Graphics (GDI+), which throws on Linux. Only the members
// the server and catalog call: it draws onto a Bitmap through a SkiaSharp SKCanvas.
using System.Drawing.Drawing2D;
using SkiaSharp;

namespace System.Drawing
{
    public sealed class Graphics : IDisposable
    {
        private readonly SKCanvas _canvas;

        private Graphics(SKCanvas canvas) => _canvas = canvas;

        public static Graphics FromImage(Image image) => new Graphics(new SKCanvas(image.Pixels));

        public InterpolationMode InterpolationMode { get; set; }

        /// <summary>Skia samples at pixel centres, which is what Half asks for.</summary>
        public PixelOffsetMode PixelOffsetMode { get; set; }

        /// <summary>
        /// Scales the whole image into the rectangle. Like GDI+'s high-quality modes, shrinking
        /// filters over the source (mipmaps); enlarging uses bilinear or bicubic sampling.
        /// </summary>
        public void DrawImage(Image image, int x, int y, int width, int height)
        {
            SKSamplingOptions sampling;
            if (width < image.Width || height < image.Height)
                sampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);
            else if (InterpolationMode == InterpolationMode.HighQualityBicubic)
                sampling = new SKSamplingOptions(SKCubicResampler.CatmullRom);
            else
                sampling = new SKSamplingOptions(SKFilterMode.Linear);

            using SKImage source = SKImage.FromBitmap(image.Pixels);
            _canvas.DrawImage(source, SKRect.Create(x, y, width, height), sampling, null);
        }

        public void Dispose()
        {
            _canvas.Flush();
            _canvas.Dispose();
        }
    }
}
