using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using VideoCatalogService;
using ZalnoNia.Properties;

namespace ZalnoNia
{
    public partial class MainWindow : Window
    {
        #region Triggers
        async private Task UpdateCatalog(string title_text)
        {
            // Status.
            Task newsTask = DisplayNews(m_ApplicationSettings.LastNewsItem, true);

            // Init all query value converters with catalog.
            MyImageDataQueryConverter.Init(m_VideoCatalog);
            // The converters receive the catalog before any view is repopulated, since bindings
            // may call them as soon as items appear.
            MyThumbImageDataQueryConverter.Init(m_VideoCatalog);
            QueryThumbnailIDToNote.Init(m_VideoCatalog);
            MyStaticVideoAndFrameConverter.Init();

            // Stop playlist.
            StopPlaylist();

            // Clear playlist.
            playlist_view.ItemsSource = null;

            // Reset tagging statistics (session counter).
            m_ImageTaggingService?.ResetStatistics();
            AddVideos.ResetTagStatisticsSession();
            m_TrainedTagService?.Clear();
            SetPreviewImage(null);
            video_player.SetNoVideo();

            // Set references to catalog in helper objects.
            OnCatalogAvailable();

            // Update application
            SetRecentCatalog(m_ApplicationSettings.DatabasePath);
            UpdateRecentCatalogMenu();

            // Save the application settings.
            SaveToStorage();

            // If keyword editor already open, close it now. 
            // It can be reopened and will respect catalog and current sceen selection.
            if (m_KeywordManager != null)
            {
                m_KeywordManager.Close();
            }

            // Close trained tag manager; it will be reopened if data is provided later in process. (see 'PopulateDisplayInfo' (Uses m_VideoCatalog.TrainedTagGroups))
            CloseTrainedTagManager();

            // Clear current video selection.
            if (video_view != null) { video_view.SelectedIndex = -1; }
            if (bins_window != null && bins_window.bins_view != null) { bins_window.bins_view.SelectedIndex = -1; }
            if (video_wall_view != null) { video_wall_view.SelectedIndex = -1; }
            if (attract_video_wall_view != null) { attract_video_wall_view.SelectedIndex = -1; }

            m_VideoCollection?.Clear();
            m_AttractVideoCollection?.Clear();

            // Reset current video search criteria and results.
            if (m_SearchQuerySemaphore != null)
            {
                // Haven't yet done a search, so just clear criteria and results.
                m_SearchQuerySemaphore.WaitOne();
                // Criteria and results are reset under the semaphore so a search running on
                // another thread never sees the old catalog's query mixed with the new one.
                m_CurrentVideoSearchQuery = null;
                m_CurrentSceneSearchQuery = null;
                m_CurrentVideoSearchString = "";
                m_SearchQuerySemaphore.Release();
            }

            // Clear image cache.
            PurgeVideoImageCache();
            PurgeCompanionThumbCache();

            // Prepare keywording window
            if (keywording != null)
            {
                // Keywording is initialized with the new catalog before its suggestions are
                // refreshed, since the suggestions come from that catalog.
                await keywording.InitKeywording(m_VideoCatalog, m_ApplicationSettings);
                await keywording.UpdateTagsSuggestions();
            }

            // Host video playlist categoes into drop-down menu control.
            await PopulatePlaylistDropDown();

            // Clear thumbnail view and scene search results.
            if (scene_view != null) { scene_view.ItemsSource = null; }
            if (scene_view_message != null) { scene_view_message.Visibility = Visibility.Visible; }
            if (m_DocScenesWindow != null) {
                m_DocScenesWindow.Title = Application.Current.TryFindResource("Pane_SceneSearchResults") as string ?? "Scene Search Results";
            }
            

            m_ThumbnailCollection?.Clear();

            // Remove any video cast.
            if (cast != null) { await cast.SetSelectedVideo(m_VideoCatalog, new System.Collections.Generic.List<long>()); }

            // Signal no selection.
            await SetNoVideoSelected();

            // Move to the window after the networking dialog, but only if/when we are not going through app startup, 
            // which does this for us prior to the main initialization.
            if( ! m_IsDoingApplicationStartup)
            {
                // During application startup the startup path runs this itself beforehand, so
                // doing it here would repeat it.
                await InitWindows();
                UpdateDataView();
            }
            
            // UI update.
            if (video_view != null) { video_view.Visibility = Visibility.Visible; }
            UpdateVideoViewMessage();
            if (bins_window != null)
            {
                bins_window.Visibility = Visibility.Visible;
            }
            if (video_wall_view != null) { video_wall_view.Visibility = Visibility.Visible; }
            if (attract_video_wall_view != null) { attract_video_wall_view.Visibility = Visibility.Visible; }
            if (scene_view != null) { scene_view.Visibility = Visibility.Visible; }
            file_addactor.IsEnabled = true;
            file_addvideo.IsEnabled = true;
            file_setpassword.IsEnabled = true;
            file_backup.IsEnabled = true;
            file_keywords.IsEnabled = true;
            import_menu.IsEnabled = true;
            export_menu.IsEnabled = true;
            file_repair.IsEnabled = true; // Repair works in both offline and online modes.
            // If we are connected to a cloud catalog, disable local hosting and sharing.
            if (m_VideoCatalogUpload == null)
            {
                file_hostvideos.IsEnabled = true;
                file_share.IsEnabled = true;
            }
            else
            {
                file_hostvideos.IsEnabled = false;
                file_share.IsEnabled = false;
            }
            menu_preferences.IsEnabled = true;
            menu_archive.IsEnabled = true;     

            // Init video detail block.
            if (video_details != null)
            {
                await video_details.InitChangedCatalog(m_VideoCatalog);
            }

            this.Title = app_resources.app_title + " - " + title_text;

            // Special: init of va-wall helper updates on next server update, but we use this to release old and re-init 
            //          sync with get video data query as it will also init once when query runs.
            if (m_VideoWallHelper != null) { m_VideoWallHelper.Dispose(); }
            m_VideoWallHelper = new VideoWallHelper(
                    m_VideoCatalog,
                    m_ApplicationSettings.VideoWallDisplayTimeMS,
                    m_ApplicationSettings.VideoWallRevealMode,
                    m_ApplicationSettings.AttractVideoWallDisplayTimeS);

            // Wait for the news fetch to complete if it's still running,
            // so the news pane is fully populated before we finish catalog loading.
            await newsTask;
        }

        private static System.Drawing.Bitmap BitmapSourceToDrawingBitmap(System.Windows.Media.Imaging.BitmapSource bitmapSource)
        {
            using MemoryStream memoryStream = new MemoryStream();
            System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
            encoder.Save(memoryStream);
            memoryStream.Position = 0;

            // The stream is a PNG copy that the decoded Bitmap keeps reading from, so an
            // independent copy is returned before the using disposes the stream.
            using System.Drawing.Bitmap streamBitmap = new System.Drawing.Bitmap(memoryStream);
            return new System.Drawing.Bitmap(streamBitmap);
        }

        async private Task UpdateScreenClipboardThumbnail()
        {
            System.Drawing.Bitmap file_image = null;
            try
            {
                System.Windows.Forms.IDataObject data_object = System.Windows.Forms.Clipboard.GetDataObject();
                if (data_object != null && data_object.GetDataPresent(System.Windows.Forms.DataFormats.Bitmap))
                {
                    // The Windows Forms clipboard is tried first; the WPF clipboard is the
                    // fallback when no System.Drawing.Bitmap comes back from it.
                    file_image = data_object.GetData(System.Windows.Forms.DataFormats.Bitmap) as System.Drawing.Bitmap;
                }
                if (file_image == null && System.Windows.Clipboard.ContainsImage())
                {
                    System.Windows.Media.Imaging.BitmapSource clipboard_image = System.Windows.Clipboard.GetImage();
                    if (clipboard_image != null)
                    {
                        // The WPF image is converted by a PNG round trip so the rest of the method
                        // handles one bitmap type.
                        file_image = BitmapSourceToDrawingBitmap(clipboard_image);
                    }
                }

                if (file_image == null) {
                    return;
                }

                double image_aspect = (double)file_image.Height / (double)file_image.Width;
                int image_width = m_IndexSettings.Width;


                // Supersampled output buffer at 96 DPI. All 8-bit data, so no 16bpp worries here.
                byte[] thumb_data = null;
                // Height follows the source aspect ratio at the index width, truncated. Example: a
                // 1920x1080 image with a width of 320 gives aspect 0.5625 and a 320x180 thumbnail.
                // A height that truncates to 0 makes the Bitmap constructor throw.
                using (System.Drawing.Bitmap thumb = new System.Drawing.Bitmap( image_width, (int)(image_width * image_aspect)))
                {
                    thumb.SetResolution(96, 96);
                    using (System.Drawing.Graphics newImage = System.Drawing.Graphics.FromImage(thumb))
                    {
                        newImage.DrawImage(file_image,
                            new System.Drawing.Rectangle(0, 0, thumb.Width, thumb.Height),
                            0, 0, file_image.Width, file_image.Height,
                            System.Drawing.GraphicsUnit.Pixel);
                    }

                    using (System.IO.MemoryStream jpg_stream = new System.IO.MemoryStream())
                    {
                        thumb.Save(jpg_stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        jpg_stream.Close();
                        // ToArray still returns the contents after Close, so the bytes are taken
                        // after the stream is closed.
                        thumb_data = jpg_stream.ToArray();
                        thumb_data.GetLength(0);
                    }
                }

                // Replace in catalog.
                if (m_SelectedVideo != null)
                {
                    // With no selected video the thumbnail is built and discarded, but the data
                    // view is still refreshed.
                    await SetVideoThumbnailAsync(m_SelectedVideo.VideoID, thumb_data);
                }
                UpdateDataView();
            }
            finally
            {
                // Disposes whichever source bitmap was obtained, including on the early return
                // when the clipboard holds no image.
                file_image?.Dispose();
            }
        }
        async private Task UpdateWebUIInfo()
        {
            try
            {
                string localUrl = null;
                string ipUrl = null;
                
                // Check if we're connected to a remote server
                if (!string.IsNullOrEmpty(m_ConnectedTo))
                {
                    // Parse the connection string (e.g., "192.168.1.100:8754")
                    string[] parts = m_ConnectedTo.Split(':');
                    // Split always returns at least one element, so this branch is taken for any
                    // non-empty m_ConnectedTo; a value without a colon uses the whole string as
                    // host.
                    if (parts.Length >= 1)
                    {
                        string host = parts[0];
                        int port = 8754; // Default port
                        
                        if (parts.Length >= 2 && int.TryParse(parts[1], out int parsedPort))
                        {
                            port = parsedPort;
                        }
                        
                        // Build URL for the connected server
                        localUrl = $"http://{host}:{port}/";
                    }
                }
                else if (ServiceUtils.IsServiceRunning())
                {
                    // Server is running locally
                    // Try to get port from config
                    int port = 8754; // Default port
                    // Remote access stays off unless the configuration loads and enables it, so
                    // the IP address is shown only when configured.
                    bool allowRemote = false;
                    try
                    {
                        var config = Host.ServerConfiguration.LoadConfig(Host.ServerConfiguration.GetConfigPath());
                        // A port of zero or less in the configuration is ignored in favour of the
                        // default.
                        if (config != null && config.NetworkPort > 0)
                        {
                            port = config.NetworkPort;
                        }
                        if (config != null)
                        {
                            allowRemote = config.AllowRemoteConnections;
                        }
                    }
                    catch
                    {
                        // Use default port if config can't be loaded
                    }
                    
                    localUrl = $"http://localhost:{port}/";
                    
                    // If remote connections are allowed, get the IP address
                    if (allowRemote)
                    {
                        // An empty or null address hides the second link rather than showing a
                        // broken one.
                        string localIP = GetLocalIPAddress();
                        if (!string.IsNullOrEmpty(localIP))
                        {
                            ipUrl = $"http://{localIP}:{port}/";
                        }
                    }
                }

                // Update the UI if we have a URL
                if (!string.IsNullOrEmpty(localUrl))
                {
                    info_webui_url.Text = localUrl;
                    info_webui_url.Tag = localUrl;
                    info_webui_panel.Visibility = Visibility.Visible;
                    
                    // Show IP address if available
                    if (!string.IsNullOrEmpty(ipUrl))
                    {
                        info_webui_url_ip.Text = ipUrl;
                        info_webui_url_ip.Tag = ipUrl;
                        info_webui_url_ip.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        info_webui_url_ip.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    info_webui_panel.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Silently fail - don't show error to user
                System.Diagnostics.Debug.WriteLine($"Error updating Web UI info: {ex.Message}");
                // Any failure hides the whole panel so no stale address stays on screen.
                info_webui_panel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
