/*
 * Copies a BitmapImage's source stream into a byte array, returning null when the image has no
 * stream or it is empty.
 */
using System.IO;
using System;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;


namespace ZalnoNia
{
    class DataBaseUtils
    {
        public static byte[] BufferFromImage(BitmapImage imageSource)
        {
            Stream stream = imageSource.StreamSource;
            Byte[] buffer = null;
            if (stream != null && stream.Length > 0)
            {
                using (BinaryReader br = new BinaryReader(stream))
                {
                    // Reads from the stream's current position, and disposing the reader also
                    // closes the image's stream.
                    buffer = br.ReadBytes((Int32)stream.Length);
                }
            }

            return buffer;
        }

    }
}
