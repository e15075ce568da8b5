using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VideoScreen
{
    /// <summary>
    /// One frame delivered by the indexer: either raw pixels (a bottom-up-corrected DIB of the
    /// given stride and bit depth) or an already encoded image (a thumbnail). id is the frame's
    /// catalog id once it is stored, 0 before.
    /// </summary>
    public class CapturedImage
    {
        static int s_OutputWidth = 0;

        public int frame_no;
        public double sample_time;
        public int width;
        public int height;
        public long id;
        readonly byte[] m_Pixels;
        readonly int m_Stride;
        readonly int m_Bits;
        byte[] m_ImageData;

        /// <summary>Width encoded frames are scaled to; 0 keeps the captured width.</summary>
        public static void SetOutputWidth(int width)
        {
            s_OutputWidth = width;
        }

        public CapturedImage(int frame_no, double sample_time, int width, int height, byte[] pixels, int size_bytes, int stride, int bits)
        {
            this.frame_no = frame_no;
            this.sample_time = sample_time;
            this.width = width;
            this.height = height;
            m_Pixels = pixels;
            m_Stride = stride;
            m_Bits = bits;
        }

        public CapturedImage(int frame_no, double sample_time, byte[] image_data, int width, int height)
        {
            this.frame_no = frame_no;
            this.sample_time = sample_time;
            this.width = width;
            this.height = height;
            m_ImageData = image_data;
        }

        /// <summary>The frame as JPEG bytes (encoded once, on first use).</summary>
        public byte[] GetImageData()
        {
            if (m_ImageData == null && m_Pixels != null)
            {
                PixelFormat format = m_Bits == 32 ? PixelFormats.Bgr32 : PixelFormats.Bgr24;
                BitmapSource source = BitmapSource.Create(width, height, 96, 96, format, null, m_Pixels, m_Stride);
                if (s_OutputWidth > 0 && s_OutputWidth != width)
                {
                    double scale = (double)s_OutputWidth / width;
                    source = new TransformedBitmap(source, new ScaleTransform(scale, scale));
                }
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                using (MemoryStream ms = new MemoryStream())
                {
                    encoder.Save(ms);
                    m_ImageData = ms.ToArray();
                }
            }
            return m_ImageData;
        }
    }
}
