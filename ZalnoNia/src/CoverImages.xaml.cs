/*
 * A WPF control that shows the selected video's front and back cover images and adds dropped image
 * files to that video as companion images. SetVideoDetails stores the catalog service, the
 * optional upload service and the selection, then loads both covers; ClearImages drops all three
 * and blanks the images. OnDropFile only adds images, while a drop on the front or back cover area
 * also makes the first added image that cover. A null upload service makes the catalog take file
 * paths directly; otherwise each file is streamed up and then accepted. The companion window is
 * refreshed after each batch.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.ComponentModel;
using ZalnoNia.RemoteCatalogService;
using ZalnoNia.RemoteCatalogUploadService;
using System.Windows.Controls.Primitives;

namespace ZalnoNia
{
    public partial class CoverImages : UserControl
    {
        /// <summary>
        /// Picks which cover, if any, the first image of a dropped batch becomes; NO_COVER adds
        /// images without touching the covers.
        /// </summary>
        private enum CoverType
        {
            FRONT_COVER = 0,
            BACK_COVER,
            NO_COVER
        }

        private class SImageInfo
        {
            public int ID { get; set; }
            public int ActorID { get; set; }
            public string Path { get; set; }
            public bool IsActorImage { get; set; }
            public string TooltipText { get; set; }
            public SImageInfo()
            {
                // Defaults mark the image as not tied to an actor: ActorID -1 and IsActorImage
                // false.
                ActorID = -1;
                IsActorImage = false;
            }
        }

        /// <summary>
        /// Null until SetVideoDetails runs or after ClearImages; the drag handlers refuse drops
        /// while it is null.
        /// </summary>
        IVideoCatalogService m_VideoCatalog;
        /// <summary>
        /// Null means the catalog is local and is given file paths; non-null means each file is
        /// streamed to the remote catalog first.
        /// </summary>
        IVideoCatalogUploadService m_VideoCatalogUpload;
        CVideoSelection m_SelectedVideo;

        public CoverImages()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static, so the decode dimension applies to every image the converter loads, not just
        /// this control's.
        /// </summary>
        public static void Init(int decode_dimension)
        {
            CompanionImageCacheConverter.SetDecodeDimension(decode_dimension);
        }

        public void ClearImages()
        {
            m_SelectedVideo = null;
            m_VideoCatalog = null;
            m_VideoCatalogUpload = null;
            front_cover.Source = null;
            back_cover.Source = null;
        }

        /// <summary>
        /// Stores the services and selection before loading covers, because UpdateCoverWindow and
        /// every drop handler read these fields.
        /// </summary>
        public async Task SetVideoDetails(IVideoCatalogService video_catalog, IVideoCatalogUploadService video_catalog_upload, CVideoSelection selected_video)
        {
            this.m_VideoCatalog = video_catalog;
            this.m_VideoCatalogUpload = video_catalog_upload;
            this.m_SelectedVideo = selected_video;
            await UpdateCoverWindow();
        }

        public async Task UpdateCoverWindow()
        {
            // Blanked first so the previous video's covers never stay on screen while the new ones
            // load, or when nothing is selected.
            front_cover.Source = null;
            back_cover.Source = null;
            if (m_SelectedVideo != null)
            {
                ImageSource front_cover_image = await m_SelectedVideo.GetFrontCoverImage();
                // The assignment goes through the dispatcher so it runs on the UI thread, and the
                // front cover shows before the back cover is fetched.
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    front_cover.Source = front_cover_image;
                }));
                ImageSource back_cover_image = await m_SelectedVideo.GetBackCoverImage();
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    back_cover.Source = back_cover_image;
                }));
            }
        }

        private async void OnDropFile(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                if (m_VideoCatalog != null)
                {
                    // Nothing is added unless a video is selected.
                    if (!m_SelectedVideo.IsNoSelection())
                    {
                        List<string> file_paths = new List<string>();
                        GetDroppedImages(e.Data, out file_paths);
                        // NO_COVER: the images become companion images only and the cover ids stay
                        // as they are.
                        await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.NO_COVER);
                    }
                }
            }
        }

        // File is added to the database of companion images
        async Task AddCompanionImages(long video_id, string[] file_paths, CoverType cover_type)
        {
            await AddCompanionImagesAsync(video_id, file_paths, cover_type);
        }

        async Task AddCompanionImagesAsync(long video_id, string[] file_paths, CoverType cover_type)
        {
            if (m_VideoCatalogUpload == null)  // localhost, no need to upload file stream, pass file path
            {
                try
                {
                    // Only the first file can become a cover; dropping a.jpg, b.jpg and c.jpg on
                    // the front cover makes a.jpg the front cover and all three companion images.
                    bool first_image = true;
                    foreach (string image_path in file_paths)
                    {
                        // The catalog stores the image by path and returns its new id, which is
                        // used to set the cover.
                        long id = await m_VideoCatalog.AddCompanionImageAsync(m_SelectedVideo.VideoID, image_path, "");
                        if (first_image)
                        {
                            if (cover_type == CoverType.FRONT_COVER)
                                await SetFrontCover((int)id);
                            else if (cover_type == CoverType.BACK_COVER)
                                await SetBackCover((int)id);
                        }
                        first_image = false;
                    }
                }
                catch (Exception ex)
                {
                    // One try wraps the whole loop, so the first failure skips the remaining files
                    // and shows a single message built from the resource text or the fallback.
                    MessageBox.Show(String.Format((Application.Current.TryFindResource("Dialog_FailedAddCompanionImages_Message") as string) ?? "Failed to add companion images\n{0}", ex.Message));
                }
            }
            else   // upload to remote server to save to remote server
            {
                // Each file gets its own try so its stream can be closed on failure; the break
                // then skips the remaining files.
                bool first_image = true;
                foreach (string image_path in file_paths)
                {
                    FileStream? video_file_stream = null;
                    try
                    {
                        video_file_stream = new FileStream(image_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                        ResponseFile file_upload_request = new ResponseFile();
                        // The upload starts at byte 0 with UploadID 0; the service returns the id
                        // it assigned in the response.
                        file_upload_request.byteStart = 0L;
                        file_upload_request.FileByteStream = video_file_stream;
                        file_upload_request.UploadID = 0L;
                        // upload file stream
                        Task<ResponseStatus> upload_image_task = m_VideoCatalogUpload.UploadFileAsync(file_upload_request);
                        await upload_image_task;
                        // Result does not block here because the task has already been awaited.
                        long image_upload_id = upload_image_task.Result.UploadID;
                        upload_image_task.Dispose();
                        // finished uploading must close file so it is deleted after accept upload
                        if (video_file_stream != null)
                            video_file_stream.Close();
                        video_file_stream = null;

                        // Accepting ties the uploaded file to the video and yields the catalog
                        // image id used for the cover.
                        long catalog_image_id = await m_VideoCatalogUpload.AcceptUploadedImageAsync(image_upload_id, video_id, image_path);

                        if (first_image)
                        {
                            if (cover_type == CoverType.FRONT_COVER)
                                await SetFrontCover((int)catalog_image_id);
                            else if (cover_type == CoverType.BACK_COVER)
                                await SetBackCover((int)catalog_image_id);
                            // Only cleared once a file succeeds, but any failure breaks out of the
                            // loop, so no later file can become the cover.
                            first_image = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (video_file_stream != null)
                            video_file_stream.Close();
                        MessageBox.Show(String.Format((Application.Current.TryFindResource("Dialog_ErrorUploadingImage_Message") as string) ?? "Error uploading image to remote Catalog: {0}", ex.Message));
                        break;
                    }
                    video_file_stream = null;

                }
            }
            // Runs after both paths, including after a failed add, so the companion window shows
            // whatever was added.
            await MainWindow.m_MainWindow.RefreshCompanionWindow();
        }


        /// <summary>
        /// Keeps dropped image files and expands dropped folders one level deep, since
        /// Directory.GetFiles does not recurse. Dropping a.jpg plus a folder holding b.png and
        /// sub\c.png yields a.jpg and b.png; other files are ignored.
        /// </summary>
        void GetDroppedImages(IDataObject data, out List<string> file_paths)
        {
            file_paths = new List<string>();
            string[] file_names = data.GetData(DataFormats.FileDrop, true) as string[];
            foreach (string file_name in file_names)
            {
                if (FileUtilities.IsImageFile(file_name))
                    file_paths.Add(file_name);
                else if (Directory.Exists(file_name))
                {
                    string[] files = Directory.GetFiles(file_name);
                    foreach (string sub_file_name in files)
                    {
                        if (FileUtilities.IsImageFile(sub_file_name))
                        {
                            file_paths.Add(sub_file_name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The catalog call sets both covers at once, so the current back cover id is passed
        /// unchanged. The local id is updated only after the call succeeds; failures go to the
        /// console only.
        /// </summary>
        async Task SetFrontCover(int front_cover_id)
        {
            try
            {
                await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, front_cover_id, (int)m_SelectedVideo.BackCoverID);
                m_SelectedVideo.FrontCoverID = front_cover_id;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors SetFrontCover, passing the current front cover id unchanged.
        /// </summary>
        async Task SetBackCover(int back_cover_id)
        {
            try
            {
                await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, (int)m_SelectedVideo.FrontCoverID, back_cover_id);
                m_SelectedVideo.BackCoverID = back_cover_id;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        async private void OnRemoveFrontCover(object sender, RoutedEventArgs e)
        {
            // All editing handlers return early unless the main window allows edits.
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            // -1 means no cover. It is set locally only after the call succeeds, so local state
            // keeps matching the catalog if the call throws.
            try
            {
                await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, -1, (int)m_SelectedVideo.BackCoverID);
                m_SelectedVideo.FrontCoverID = -1;
                await MainWindow.m_MainWindow.RefreshCompanionWindow();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        async private void OnSetFrontCoverAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            try
            {
                // Hands the front cover's file path to the main window to use as the video
                // thumbnail; failures are only logged.
                await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(m_SelectedVideo.FrontCoverPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }
        }

        async private void OnRemoveBackCover(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            // -1 means no cover; the pair with the current front cover id is then sent to the
            // catalog.
            m_SelectedVideo.BackCoverID = -1;
            try
            {
                await m_VideoCatalog.SetCoverImagesAsync(m_SelectedVideo.VideoID, (int)m_SelectedVideo.FrontCoverID, (int)m_SelectedVideo.BackCoverID);
                await MainWindow.m_MainWindow.RefreshCompanionWindow();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        async private void OnSetBackCoverAsVideoThumbnail(object sender, RoutedEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            try
            {
                await MainWindow.m_MainWindow.SetImageAsVideoThumbnail(m_SelectedVideo.BackCoverPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to set video thumbnail:" + ex.Message);
            }
        }

        private async void OnFrontCoverDrop(object sender, DragEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            HideFrontCoverText();
            // Marked handled so drop handlers on parent elements do not also add the same files.
            e.Handled = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                List<string> file_paths;
                GetDroppedImages(e.Data, out file_paths);
                // Nothing happens when the drop holds no image files.
                if (file_paths.Count > 0 && m_VideoCatalog != null)
                {
                    await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.FRONT_COVER);
                }
            }
        }

        private async void OnBackCoverDrop(object sender, DragEventArgs e)
        {
            if (!MainWindow.m_MainWindow.CanEdit())
                return;
            HideBackCoverText();
            e.Handled = true;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                List<string> file_paths;
                GetDroppedImages(e.Data, out file_paths);
                if (file_paths.Count > 0 && m_VideoCatalog != null)
                {
                    await AddCompanionImages(m_SelectedVideo.VideoID, file_paths.ToArray(), CoverType.BACK_COVER);
                }
            }
        }
        void HideFrontCoverText()
        {
            // Alpha 0 makes the hint text invisible while keeping its layout space.
            front_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        }
        void HideBackCoverText()
        {
            back_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        }
        private void OnFrontCoverDragEnter(object sender, DragEventArgs e)
        {
            // Fully opaque white shows the hint while a drag is over the area; with no catalog the
            // drag is refused.
            front_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            if (m_VideoCatalog == null)
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void OnFrontCoverDragLeave(object sender, DragEventArgs e)
        {
            HideFrontCoverText();
        }

        private void OnBackCoverDragEnter(object sender, DragEventArgs e)
        {
            back_cover_text.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            if (m_VideoCatalog == null)
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void OnBackCoverDragLeave(object sender, DragEventArgs e)
        {
            HideBackCoverText();
        }

        /// <summary>
        /// Starts from None and allows Copy or Move only when a catalog is set, a video is selected
        /// and the data holds at least one image. The dropped folders are scanned again on each
        /// call.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            e.Effects = DragDropEffects.None;
            if (m_VideoCatalog != null)
            {
                if (m_SelectedVideo.IsSelection())
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                    {
                        List<string> file_paths;
                        GetDroppedImages(e.Data, out file_paths);
                        if (file_paths.Count >= 1)
                            e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                    }
                }
            }
        }

        private void OpenImageFolder(string path)
        {
            if (path != "")
            {
                try
                {
                    // Cuts at the last backslash: C:\pics\a.jpg opens C:\pics through the shell.
                    // With no backslash, or only one at index 0, path_end is at most 0 and nothing
                    // opens.
                    int path_end = path.LastIndexOf('\\');
                    if (path_end > 0)
                    {
                        Process.Start(new ProcessStartInfo(path.Substring(0, path_end)) { UseShellExecute = true });
                    }
                }
                catch (Win32Exception ex)
                {
                    // A failing shell launch is shown in a dialog using the resource texts or
                    // their fallbacks.
                    new FvcDialog((Application.Current.TryFindResource("Dialog_OpenFolder_Title") as string) ?? "Open Folder",
                                            String.Format((Application.Current.TryFindResource("Dialog_OpenFolderError_Message") as string) ?? "Command: {0}", ex.Message)).ShowDialog();
                }
            }
        }
    }
}
