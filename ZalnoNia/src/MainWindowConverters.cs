/*
 * Turns bound values into images, note text, time strings and a zoom limit for one-way WPF
 * bindings, and every ConvertBack throws NotSupportedException. Each catalog-backed converter
 * keeps its own static catalog, set through its Init, and returns null or "" until that has run.
 * Image bytes fetched from the catalog are decoded by CatalogImage.FromBytes. Exceptions from id
 * conversion or the remote call are swallowed, so a failed lookup shows as no image or an empty
 * note.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    // Value converters the main window's bindings use; UpdateCatalog hands them the open catalog.

    static class CatalogImage
    {
        public static BitmapImage FromBytes(byte[] data)
        {
            // Missing or empty bytes give null, so the binding shows no image instead of failing
            // in the decoder.
            if (data == null || data.Length == 0)
                return null;
            var image = new BitmapImage();
            using (var ms = new MemoryStream(data))
            {
                image.BeginInit();
                // OnLoad decodes the whole stream inside EndInit, which is why the MemoryStream
                // can be disposed when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
            }
            // A frozen image is read-only and can be used from threads other than the one that
            // created it.
            image.Freeze();
            return image;
        }
    }

    /// <summary>Video id to the video's thumbnail image.</summary>
    public class MyImageDataQueryConverter : IValueConverter
    {
        /// <summary>
        /// Static, so every instance XAML creates shares the catalog passed to Init; it is null
        /// until then.
        /// </summary>
        static IVideoCatalogService s_Catalog;
        public static void Init(IVideoCatalogService catalog) { s_Catalog = catalog; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt64 accepts int, long or numeric-string ids; a value it cannot convert
            // throws, and the catch turns that into null.
            try { return s_Catalog != null && value != null ? CatalogImage.FromBytes(s_Catalog.GetVideoFileImage(System.Convert.ToInt64(value))) : null; }
            catch (Exception) { return null; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }

    /// <summary>Thumbnail id to the scene thumbnail image.</summary>
    public class MyThumbImageDataQueryConverter : IValueConverter
    {
        static IVideoCatalogService s_Catalog;
        public static void Init(IVideoCatalogService catalog) { s_Catalog = catalog; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try { return s_Catalog != null && value != null ? CatalogImage.FromBytes(s_Catalog.GetThumbnailImageFromID(System.Convert.ToInt64(value))) : null; }
            catch (Exception) { return null; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }

    /// <summary>Thumbnail id to its note (the "@note" extended property).</summary>
    public class QueryThumbnailIDToNote : IValueConverter
    {
        static IVideoCatalogService s_Catalog;
        public static void Init(IVideoCatalogService catalog) { s_Catalog = catalog; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (s_Catalog == null || value == null)
                    return "";
                // A null array from the service counts as empty; the first "@note" entry wins, and
                // with none the method falls through to "".
                foreach (ExtendedProperty p in s_Catalog.GetThumbnailExtendedProperty(System.Convert.ToInt64(value)) ?? new ExtendedProperty[0])
                    if (p.Property == "@note")
                        return p.Value;
            }
            catch (Exception) { }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }

    /// <summary>Video/frame time in seconds to "m:ss" (or "h:mm:ss").</summary>
    public class MyStaticVideoAndFrameConverter : IValueConverter
    {
        /// <summary>
        /// Does nothing, because formatting a time needs no catalog or other state.
        /// </summary>
        public static void Init() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : FormattedSlider.FormatTime(System.Convert.ToDouble(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }

    /// <summary>The largest zoom the photo views allow (from the preferences).</summary>
    public class GetMaxPhotoZoom : IValueConverter
    {
        public static double MaxZoom { get; private set; } = 4.0;
        /// <summary>
        /// Zero, negative or NaN falls back to 4.0, e.g. 0 gives 4.0 and 2.5 stays 2.5.
        /// </summary>
        public static void SetMaxZoom(double max_zoom) { MaxZoom = max_zoom > 0 ? max_zoom : 4.0; }

        /// <summary>
        /// Ignores the bound value. A later SetMaxZoom shows up only when a binding converts again,
        /// since nothing notifies it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return MaxZoom; }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
    }
}
