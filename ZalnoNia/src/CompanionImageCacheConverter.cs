using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ZalnoNia
{
    /// <summary>
    /// Turns a companion image path into its thumbnail, through the main window's thumbnail
    /// cache. Local files are decoded at once at the decode size the panes set; web images are
    /// fetched in the background into the cache and appear when the list is shown again.
    /// </summary>
    public class CompanionImageCacheConverter : IValueConverter
    {
        static int m_DecodeDimension = 128;

        public static void SetDecodeDimension(int decode_dimension)
        {
            m_DecodeDimension = decode_dimension;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;
            if (string.IsNullOrEmpty(path) || MainWindow.m_MainWindow == null)
                return null;

            BitmapSource cached = MainWindow.m_MainWindow.GetCachedCompanionThumbImage(path);
            if (cached != null)
                return cached;

            if (path.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                _ = ImageUtils.LoadPathToSourceAsync(path, m_DecodeDimension);
                return null;
            }

            try
            {
                using (var ms = MainWindow.m_MainWindow.GetMemoryStreamSync(path))
                {
                    if (ms == null)
                        return null;
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.DecodePixelWidth = m_DecodeDimension;
                    image.StreamSource = ms;
                    image.EndInit();
                    image.Freeze();
                    MainWindow.m_MainWindow.CacheCompanionThumbImage(path, image);
                    return image;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
