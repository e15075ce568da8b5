using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Drawing;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using VideoCatalogService.SceneClassification;
using VideoCatalogService.FaceRecognition;
using VideoCatalogService;
using ZalnoNia.RemoteCatalogService;
using VideoCatalogService.ImageTagging;
using VideoCatalogService.TrainedTags;
using ZalnoNia.RemoteVideoIndexer;

namespace ZalnoNia
{
    public partial class AddVideos : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One file waiting to be added, with its catalog details and optional tags.
        /// </summary>
        private struct PendingVideoEntry
        {
            public string FullVideoPath
            {
                get;
                set;
            }

            public bool IsInCatalog
            {
                get;
                set;
            }

            public long Size
            {
                get;
                set;
            }

            public DateTime DateModified
            {
                get;
                set;
            }

            public string Title
            {
                get;
                set;
            }

            public string Url
            {
                get;
                set;
            }

            public string Desc
            {
                get;
                set;
            }

            public string Encrypted
            {
                get;
                set;
            }

            public List<string> TagList
            {
                get;
                set;
            }

            public byte[] IV
            {
                get;
                set;
            }
        }

        private class CIndexCallbacks : IVideoIndexerCallback
        {
            /// <summary>
            /// Frames waiting to be handed to the main window, oldest first; all access goes
            /// through a lock on this list.
            /// </summary>
            private List<VideoScreen.CapturedImage> m_CapturedImages = new List<VideoScreen.CapturedImage>();

            private static Task ImageCallbackTask;

            /// <summary>
            /// Auto-reset signal used to wake the worker when frames arrive or when it is told to
            /// stop.
            /// </summary>
            private static EventWaitHandle m_CapturedImagesThreadDoWork;

            /// <summary>
            /// True while a worker task is active; OnFrameData starts a new worker only when this
            /// is false.
            /// </summary>
            private bool callback_thread_running;

            /// <summary>
            /// Progress exceptions are swallowed so that a failing UI update never breaks the
            /// indexer callback.
            /// </summary>
            public void OnProgressCallback(int current, int max)
            {
                try
                {
                    MainWindow.m_MainWindow?.UpdateProgress(current, max, null);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Queued frames are dropped and the worker is stopped before the error reaches the
            /// main window, so no stale frames arrive after the error is shown. Any exception is
            /// swallowed because nothing can catch one from an async void callback.
            /// </summary>
            public async void OnErrorCallback(string message)
            {
                try
                {
                    await CancelCallbacks();
                    MainWindow.m_MainWindow?.OnCaptureError(message);
                }
                catch (Exception)
                {
                }
            }

            public void OnFrameData(int frame_no, double sample_time, byte[] pixels, int width, int height,
                                    int size_bytes, int stride, int bits, int progress, int max_progress)
            {
                try
                {
                    var captured_image = new VideoScreen.CapturedImage(frame_no, sample_time, width, height,
                                                                        pixels, size_bytes, stride, bits);

                    int queue_size = 0;
                    lock (m_CapturedImages)
                    {
                        m_CapturedImages.Add(captured_image);
                        queue_size = m_CapturedImages.Count;
                    }

                    // The queue size is taken inside the lock and then sent to the UI through the
                    // main window's marshaller, because this callback does not run on the UI
                    // thread.
                    MainWindow.m_MainWindow?._delegateMarshaller.Invoke<System.Int32>(UpdateQueuedListSize, queue_size);

                    // The first frame creates the auto-reset event unsignalled; later restarts
                    // signal it so a worker left waiting is released. Every later frame signals it
                    // to wake the worker after adding to the queue.
                    if (!callback_thread_running)
                    {
                        callback_thread_running = true;

                        if (m_CapturedImagesThreadDoWork == null)
                            m_CapturedImagesThreadDoWork = new EventWaitHandle(false, EventResetMode.AutoReset);
                        else
                            m_CapturedImagesThreadDoWork.Set();

                        // run thread to process images
                        ImageCallbackTask = Task.Run(() => ImageCallbacks());
                    }
                    else
                        m_CapturedImagesThreadDoWork.Set();
                }
                catch (OutOfMemoryException e)
                {
                    // The resource string is used as a format pattern with one placeholder; a
                    // built-in English text is used when the resource is missing.
                    string error = Application.Current.TryFindResource("Error_OutOfMemory") as string ?? "Out of memory {0}";
                    MainWindow.m_MainWindow?._delegateMarshaller.Invoke<string>(OnCaptureError, string.Format(error, e.Message));
                }
                catch (Exception e)
                {
                    // The message includes the frame geometry, so a buffer whose size, stride or
                    // bit depth do not match is shown with its numbers, for example w=1920 h=1080
                    // bits=32 stride=7680 size=8294400.
                    string details = e.GetType().Name + ": " + e.Message +
                        " [w=" + width + " h=" + height + " bits=" + bits +
                        " size=" + size_bytes + " stride=" + stride +
                        " frame=" + frame_no + "]\n" + e.StackTrace;
                    string error = Application.Current.TryFindResource("Error_CaptureError") as string ?? "Capture Error {0}";
                    MainWindow.m_MainWindow?._delegateMarshaller.Invoke<string>(OnCaptureError, string.Format(error, details));
                }
            }

            /// <summary>
            /// Thumbnails are added straight to the video being captured and are not queued, so
            /// they skip the worker thread.
            /// </summary>
            public void OnThumbnail(int frame_no, double sample_time, byte[] image_data, int width, int height)
            {
                try
                {
                    VideoScreen.CapturedImage img = new VideoScreen.CapturedImage(frame_no, sample_time, image_data, width, height);
                    m_VideoBeingCaptured.CapturedImages.Add(img);
                }
                catch (Exception e)
                {
                    string details = e.GetType().Name + ": " + e.Message +
                        " [frame=" + frame_no + " w=" + width + " h=" + height +
                        " data=" + (image_data != null ? image_data.Length.ToString() : "null") + "]\n" + e.StackTrace;
                    string error = Application.Current.TryFindResource("Error_CaptureError") as string ?? "Capture Error {0}";
                    MainWindow.m_MainWindow?._delegateMarshaller.Invoke<string>(OnCaptureError, string.Format(error, details));
                }
            }

            /// <summary>
            /// Same order as OnErrorCallback: cancel first, then report.
            /// </summary>
            public async void OnCaptureError(string message)
            {
                try
                {
                    await CancelCallbacks();
                    MainWindow.m_MainWindow?.OnCaptureError(message);
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Update the queue list size
            /// </summary>
            /// <param name="queue_length"></param>
            public void UpdateQueuedListSize(int queue_length)
            {
                MainWindow.m_MainWindow?.SetCurrentCaptureQueueList(queue_length);
            }

            /// <summary>
            /// Thread for processing images
            /// </summary>
            public void ImageCallbacks()
            {
                int queue_size = 0;
                VideoScreen.CapturedImage captured_image = null;
                // Frames are handed on strictly in arrival order, one at a time; the lock is held
                // only to take the head of the queue, so OnFrameData can keep adding while a frame
                // is being passed to the main window.
                while (callback_thread_running)
                {
                    lock (m_CapturedImages)
                    {
                        captured_image = null;
                        if (m_CapturedImages.Count > 0)
                        {
                            captured_image = m_CapturedImages[0];
                            m_CapturedImages.RemoveAt(0);
                            queue_size = m_CapturedImages.Count;
                        }
                    }

                    if (captured_image != null)
                    {
                        // If the main window has gone away, the loop stops and any frames still
                        // queued are left in place.
                        if (MainWindow.m_MainWindow == null)
                            break;

                        MainWindow.m_MainWindow._delegateMarshaller.Invoke<System.Int32>(UpdateQueuedListSize, queue_size);
                        MainWindow.m_MainWindow.OnCaptureUpdateImage(captured_image);
                    }
                    else
                        m_CapturedImagesThreadDoWork.WaitOne();
                }

                // The final count is reported after the loop, so the display shows what was left
                // behind when the worker stopped.
                lock (m_CapturedImages)
                    queue_size = m_CapturedImages.Count;
                MainWindow.m_MainWindow?._delegateMarshaller.Invoke<System.Int32>(UpdateQueuedListSize, queue_size);
            }

            /// <summary>
            /// Cancel callbacks
            /// </summary>
            public async Task CancelCallbacks()
            {
                // The queue is emptied before the running flag is cleared, so a worker that wakes
                // finds nothing left to hand on.
                lock (m_CapturedImages)
                {
                    m_CapturedImages.Clear();
                }
                if (callback_thread_running)
                {
                    callback_thread_running = false;
                    m_CapturedImagesThreadDoWork.Set();
                }

                // Awaiting the worker makes sure it has finished before the caller reports an
                // error or starts again; the task field is shared by all instances because it is
                // static.
                if (ImageCallbackTask != null)
                {
                    await ImageCallbackTask;
                    ImageCallbackTask = null;
                }
            }

            /// <summary>
            /// Wait for all of the capture image images to be processed
            /// </summary>
            public void WaitForCallbacks()
            {
                // Polls every 100 ms until the worker has drained the queue, then clears the
                // running flag and wakes the worker so it can leave its wait. This method blocks
                // the calling thread and does not await the task.
                while (callback_thread_running)
                {
                    int queue_size = 0;
                    lock (m_CapturedImages)
                    {
                        queue_size = m_CapturedImages.Count;
                    }

                    if (queue_size > 0)
                    {
                        Thread.Sleep(100);
                    }
                    else if (callback_thread_running)
                    {
                        callback_thread_running = false;
                        m_CapturedImagesThreadDoWork.Set();
                    }
                }
                ImageCallbackTask = null;
            }
        }

        /// <summary>
        /// Frame progress out of the last frame, with the tooltip text shown for it.
        /// </summary>
        private struct Progress
        {
            public Progress(int frame, int last, string tooltip)
            {
                m_Frame = frame;
                m_Last = last;
                m_TooltipText = tooltip;
            }

            public int m_Frame = 0;

            public int m_Last = 0;

            public string m_TooltipText = null;
        }

        /// <summary>
        /// Object used to connect to the catalog server for Insert and Single Add operations.
        /// Set to null if no connection or operation has ended
        /// </summary>
        private static RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;

        /// <summary>
        /// Handles Uploads of Videos to the server for batch Add and Reader add operations
        /// 
        /// Set to null if no connection or operation has ended
        /// </summary>
        private static ServerUploader m_ServiceUploader = null;

        /// <summary>
        /// Object that maintains and handles callbacks from the Indexing service
        /// </summary>
        public static IVideoIndexerCallback m_IndexingCallbacks = null;

        /// <summary>
        /// Whether the indexer is currently running
        /// </summary>
        private static bool m_Indexing = false;

        /// <summary>
        /// Whether indexing is skipped
        /// </summary>
        private static bool m_SkipIndexing = false;

        /// <summary>
        /// Whether AI tags have already been added during indexing (to skip the separate AI tagging tab)
        /// </summary>
        private static bool m_AiTagsAddedDuringIndexing = false;

        /// <summary>
        /// Whether tag statistics have been loaded
        /// </summary>
        private static bool m_TagStatisticsLoaded = false;

        /// <summary>
        /// Whether trained tags have been loaded
        /// </summary>
        private static bool m_TrainedTagsLoaded = false;

        /// <summary>
        /// Whether to show the reader dialog during batch add (set to false by
        /// video import capability)
        /// </summary>
        private static bool m_ShowReaderDlg = true;

        /// <summary>
        /// True during batch ADD reading
        /// </summary>
        private static bool m_IsUploading = false;

        /// <summary>
        /// True while indexing 1 or more videos
        /// </summary>
        private static bool m_IsIndexing = false;

        /// <summary>
        /// Count of active pipeline workers.
        /// </summary>
        private static int m_ActiveWorkers = 0;

        /// <summary>
        /// The set of registered property names known to the server's DB.
        /// </summary>
        private static readonly HashSet<string> m_RegisteredPropertyNames = new HashSet<string>();

        /// <summary>
        /// True once m_RegisteredPropertyNames has been seeded.
        /// </summary>
        private static bool m_RegisteredNamesSeeded = false;

        /// <summary>
        /// An array of tags that will be applied to every video being added
        /// </summary>
        private static string[] m_CurrentTags = null;

        /// <summary>
        /// Port number for incoming image captures
        /// </summary>
        private static string m_ImgCapPort = "8734";

        /// <summary>
        /// Guard flag: prevents concurrent transcription calls.
        /// </summary>
        private static volatile bool m_TranscriptionInProgress = false;

        /// <summary>
        /// Whether audio capture falls back to DirectShow
        /// </summary>
        private static volatile bool m_AudioFallbackToDirectShow = false;

        /// <summary>
        /// Current displayed value of the transcription sub-progress animation.
        /// </summary>
        private static int m_TranscriptionAnimProgress = 0;

        /// <summary>
        /// Ticks elapsed in the current transcription pass.
        /// </summary>
        private static int m_TranscriptionAnimTick = 0;

        /// <summary>
        /// Set to true once a real transcription progress event has been seen.
        /// </summary>
        private static bool m_TranscriptionRealSeen = false;

        private static int m_TranscriptionHandoffBase = 0;

        /// <summary>
        /// Whether the local CatalogServer is running
        /// </summary>
        private static bool m_LocalServerIsRunning = false;

        /// <summary>
        /// The file basename written to verify that the local service is running
        /// </summary>
        private static string m_LocalServiceGuid = null;

        /// <summary>
        /// The file basename used to communicate to the separate local service to shutdown
        /// </summary>
        private static string m_SeparateServiceGuid = "9E8AB5FE-5DA4-44A4-94C8-9FD9E63672A2";
 
        /// <summary>
        /// The cross-process event object used to close the server
        /// </summary>
        private static EventWaitHandle m_CloseHostEvent = null;

        /// <summary>
        /// The process hosting the catalog server process
        /// </summary>
        private static Process m_HostProcess = null;

        /// <summary>
        /// the indexer server connection
        /// </summary>
        private static ChannelFactory<RemoteVideoIndexer.IVideoIndexer> m_ChannelFactory = null;

    }
}
