using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Effects;

namespace ZalnoNia
{
    public class ImageUtils
    {

        /// <summary>
        /// Loads a thumbnail from an http/https address or a local path and scales it to fit a
        /// decode_dimension square. Results are cached under path. Errors give null and cache
        /// nothing.
        /// </summary>
        public static async Task<BitmapSource> LoadPathToSourceAsync(string path, int decode_dimension)
        {
            try
            {
                BitmapSource cachedImage = MainWindow.m_MainWindow.GetCachedCompanionThumbImage(path);
                if (cachedImage != null)
                {
                    return cachedImage;
                }

                MainWindow.m_MainWindow.DoNotPrefetch(path);


                BitmapImage image = null;
                // Shorter paths cannot hold the five-character prefix checked below, so they
                // return null uncached.
                if (path.Length < 5)
                {
                    return null;
                }
                string prefix = path.Substring(0, 5).ToLower();
                // The five-character prefix "https" matches "https:" addresses. Anything else is
                // read as a local path.
                if (prefix == "http:" || prefix == "https")
                {
                    Uri imageUrl = new Uri(path);
                    WebClient webClient = new WebClient();
                    byte[] imageData= await webClient.DownloadDataTaskAsync(imageUrl);
                    using (MemoryStream ms = MainWindow.m_MainWindow.GetMemoryStream(imageData))
                    {
                        imageData = null; // doesn't matter how we get ms, just that once we have it, we don't need imageData anymore
                        image = LoadImageFromStream(ms, decode_dimension);
                    }
                }
                else
                {
                    using (MemoryStream ms = await MainWindow.m_MainWindow.GetMemoryStream(path))
                    {
                        if (ms == null)
                        {
                            // The cache is read again after the await, so an entry stored in the
                            // meantime is preferred over the broken-image icon.
                            BitmapSource cachedImage2 = MainWindow.m_MainWindow.GetCachedCompanionThumbImage(path);
                            if (cachedImage2 != null)
                            {
                                return cachedImage2;
                            }
                            // The icon falls through to the scaling below and is cached under path
                            // like a real thumbnail.
                            image = new BitmapImage(new Uri("pack://application:,,,/icons/broken_image.png"));
                            image.Freeze();
                        }
                        else
                        {
                            BitmapImage image2 = new BitmapImage();
                            image2.BeginInit();
                            // OnLoad decodes during EndInit, so the image no longer needs ms once
                            // the using block disposes it.
                            image2.CacheOption = BitmapCacheOption.OnLoad;
                            image2.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            // Only width is capped at decode, with aspect ratio kept. Height is
                            // handled by the scale below.
                            image2.DecodePixelWidth = decode_dimension;
                            image2.StreamSource = ms;
                            image2.EndInit();
                            image2.Freeze();
                            image = image2;
                        }
                    }
                }
                // Now that our decode code is respecting the full aspect ration we actually
                // have to reduce this requested scale by the same amount, or the contact sheet will
                // look awkward. Of course, if the requested series of columns and rows is horribly funky,
                // then necessarily some rectangles will look awkward in the grid. That's ok as long as
                // we block the case where we'd get grids of length 0 in one dimension...
                double scale = 1.0;
                // Fit the longer side into decode_dimension and never enlarge. With
                // decode_dimension 200, a 200x400 image gives horizontal 1.0 and vertical 0.5, so
                // scale 0.5 yields 100x200.
                double horizontal_scale = 1.0;
                if (image.PixelWidth > decode_dimension)
                {
                    horizontal_scale = (double)decode_dimension / (double)(image.PixelWidth);
                }
                double vertical_scale = 1.0;
                if (image.PixelHeight > decode_dimension)
                {
                    vertical_scale = (double)decode_dimension / (double)(image.PixelHeight);
                }
                if (horizontal_scale < vertical_scale)
                {
                    scale = horizontal_scale;
                }
                else
                {
                    scale = vertical_scale;
                }

                // The decode processes seem to normalize things to a default DPI of 96.
                // However, there exist stupid images, like a common Google cached article image, which 
                // have been saved at 72 DPI. In that case the decode process also does an (inferior,
                // and pixelize) resize to a smaller presumably "actual" image size. The goal, really, is
                // to just preserve the original apparent size and resolution, as far as I am concerned
                // for my contact sheets and single grid views.
                // Ugh - why does decoding even try to apply DPI processing to thumb images?
                // Now that I've read about this some on the Web I realize this problem is awww mostly
                // caused by WPF's dumb assumption that a DPI less than 96 probably is a mistake and
                // needs correction. Wrong for thumbs and for some aspects of huge high rez print jobs!
                // As a result I've decided to fight back.

                double defaultDPI = 96.0;
                double imageDPI = image.DpiX;
                // A DpiX of 0 is treated as 96, so the factor below stays 1 instead of zeroing the
                // scale.
                if (imageDPI == 0.0)
                {
                    imageDPI = defaultDPI;
                }

                // For a 72 DPI image the factor is 72/96 = 0.75. At scale 1.0, a 200 px wide image
                // becomes 150 px.
                scale *= imageDPI / defaultDPI;

                TransformedBitmap transformedBitmap = new TransformedBitmap(image, new ScaleTransform(scale, scale));
                // Frozen so the cached bitmap can be shared across threads.
                transformedBitmap.Freeze();
                MainWindow.m_MainWindow.CacheCompanionThumbImage(path, transformedBitmap);
                return transformedBitmap;
            }
            catch (WebException e)
            {
                Console.WriteLine("WebException:" + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Every failure is written to the console and ends here with null.
            return null;
        }

        /// <summary>
        /// Same loading without the cache, rescaling or DPI factor. Local paths use the synchronous
        /// stream read. A path under five characters makes Substring throw, and the general catch
        /// turns that into null.
        /// </summary>
        public static async Task<BitmapImage> LoadPathToSource(string path, int decode_dimension)
        {
            try
            {
                BitmapImage image = null;
                string prefix = path.Substring(0, 5).ToLower();
                if (prefix == "http:" || prefix == "https")
                {
                    Uri imageUrl = new Uri(path);
                    WebClient webClient = new WebClient();
                    byte[] imageData = await webClient.DownloadDataTaskAsync(imageUrl);
                    using (MemoryStream ms = MainWindow.m_MainWindow.GetMemoryStream(imageData))
                    {
                        imageData = null; // doesn't matter how we get ms, just that once we have it, we don't need imageData anymore
                        image = LoadImageFromStream(ms, decode_dimension);
                    }
                }
                else
                {
                    using (MemoryStream ms = MainWindow.m_MainWindow.GetMemoryStreamSync(path))
                    {
                        if (ms == null)
                        {
                            image = new BitmapImage(new Uri("pack://application:,,,/icons/broken_image.png"));
                            image.Freeze();
                            // The icon is returned directly and not cached.
                            return image;
                        }
                        BitmapImage image2 = new BitmapImage();
                        image2.BeginInit();
                        image2.CacheOption = BitmapCacheOption.OnLoad;
                        image2.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                        image2.DecodePixelWidth = decode_dimension;
                        image2.StreamSource = ms;
                        image2.EndInit();
                        image2.Freeze();
                        image = image2;
                    }
                }
                return image;
            }
            catch (WebException e)
            {
                Console.WriteLine("WebException:" + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return null;
        }

        /// <summary>
        /// The stream is fully decoded before returning, so the caller may dispose it afterwards.
        /// </summary>
        private static BitmapImage LoadImageFromStream(Stream stream, int decode_dimension)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad; // not strictly necessary since PresevePixelFormat is a lot faster anyway, but eh, whatcha gonna do.
            image.CreateOptions = BitmapCreateOptions.PreservePixelFormat; // this is the big winner, as it prevents tons of messy format conversions
            image.DecodePixelWidth = decode_dimension;
            image.StreamSource = stream;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
