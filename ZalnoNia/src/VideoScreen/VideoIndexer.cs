/*
 * Runs a native frame-capture library over one video file and passes the captured frames to the
 * main window. CaptureFrames registers three native callbacks, configures CVideoFrameCapture and
 * starts capture. MyFrameCallback copies each frame into a managed buffer with its rows reversed
 * and queues it in m_CapturedImages. If callback_thread_running is not set, it also starts a
 * background task that delivers queued frames to the window in order. Errors and progress go
 * through the window's _delegateMarshaller. Init must run before any callback fires, because every
 * callback uses the static m_MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using ZalnoNia;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Threading.Tasks;

namespace VideoScreen
{
    class VideoIndexer
    {
        [DllImport("imgcap2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SetErrorCallback(ErrorCallback error_callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void ErrorCallback(
          [MarshalAs(UnmanagedType.LPStr)] string error);

        [DllImport("imgcap2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SetFrameCallback(FrameCallback frame_callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void FrameCallback(
          [MarshalAs(UnmanagedType.I4)] int frame,
          [MarshalAs(UnmanagedType.R8)] double sample_time,
          IntPtr bitmap_data,
          [MarshalAs(UnmanagedType.I4)] int bitmap_size,
          [MarshalAs(UnmanagedType.I4)] int width,
          [MarshalAs(UnmanagedType.I4)] int height,
          [MarshalAs(UnmanagedType.I4)] int bits,
          [MarshalAs(UnmanagedType.I4)] int progress,
          [MarshalAs(UnmanagedType.I4)] int max_progress
        );

        [DllImport("imgcap2.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SetProgressCallback(ProgressCallback progress_callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void ProgressCallback(
          [MarshalAs(UnmanagedType.I4)] int progress,
          [MarshalAs(UnmanagedType.I4)] int max_progress
        );

        /// <summary>
        /// Static, so Init sets one window that every instance and callback shares.
        /// </summary>
        static MainWindow m_MainWindow;
        static public void Init(MainWindow window)
        {
            m_MainWindow = window;
        }
        static Task ImageCallbackTask;
        /// <summary>
        /// Keeps the delivery task looping while true; set by MyFrameCallback and cleared by
        /// CancelCallbacks or WaitForCallbacks.
        /// </summary>
        private bool callback_thread_running;

        /// <summary>
        /// First-in, first-out frame queue; every access locks on the list itself.
        /// </summary>
        List<CapturedImage> m_CapturedImages = new List<CapturedImage>();

        /// <summary>
        /// These delegates are stored in static fields so the garbage collector cannot collect them
        /// while native code still holds their function pointers.
        /// </summary>
        static FrameCallback m_FrameCallback;
        static ErrorCallback m_ErrorCallback;
        static ProgressCallback m_ProgressCallback;
        /// <summary>
        /// Counter that gives each virtual file its own path.
        /// </summary>
        static long m_CaptureFileNo = 0;

        CVideoFrameCapture m_VideoFrameCapture = new CVideoFrameCapture();

        public VideoIndexer(int target_width)
        {

            // The output width is set statically on CapturedImage, so it applies to all images,
            // not just this indexer's.
            CapturedImage.SetOutputWidth(target_width);
        }

        public void MyErrorCallback(string error)
        {
            // Called from the native library; the error is routed through the window's
            // _delegateMarshaller rather than handled on the calling thread.
            m_MainWindow._delegateMarshaller.Invoke<string>(OnCaptureError, error);
        }

        public void MyProgressCallback(int progress, int max_progress)
        {
            m_MainWindow._delegateMarshaller.Invoke<int, int>(OnUpdateProgress, progress, max_progress);
        }

        public async void MyFrameCallback(int frame, double sample_time,
           IntPtr bitmap_data, int bitmap_size, int width,
           int height, int bits, int progress, int max_progress)
        {
            try
            {
                // Pads each row to a multiple of 4 bytes; + binds tighter than &. For example,
                // width 641 at 24 bits gives 15384+31 = 15415, masked to 15392 bits, which is 1924
                // bytes (1923 rounded up).
                int stride = (width * bits + 31 & ~31) >> 3;
                // The buffer length comes from bitmap_size, and the loop below writes
                // height*stride bytes into it.
                var bitmap = new byte[bitmap_size];

                for (int y = 0; y < height; y++)
                {
                    // Source row y goes to row height-1-y, so the row order is reversed. With
                    // height 480, row 0 lands at offset 479*stride.
                    Marshal.Copy(bitmap_data + y * stride, bitmap, (height - (y + 1)) * stride, stride);
                }

                var x = new CapturedImage(frame, sample_time, width, height, bitmap, bitmap_size, stride, bits);

                int count = 0;
                lock (m_CapturedImages)
                {
                    m_CapturedImages.Add(x);
                    // The count is read inside the lock, so the size sent to the window includes
                    // this frame.
                    count = m_CapturedImages.Count;
                }
                m_MainWindow._delegateMarshaller.Invoke<int>(UpdateQueuedListSize, count);

                // Starts the delivery task only when no task is marked as running, so at most one
                // task is started through this path.
                if (!callback_thread_running)
                {
                    callback_thread_running = true;
                    ImageCallbackTask = Task.Run(() => ImageCallbacks());
                }
            }
            catch (OutOfMemoryException e)
            {
                m_MainWindow._delegateMarshaller.Invoke<string>(OnCaptureError, "Out of memory " + e.Message);
            }
            catch (Exception e)
            {
                m_MainWindow._delegateMarshaller.Invoke<string>(OnCaptureError, "Capture Error " + e.Message);
            }
        }

        /// <summary>
        /// Runs on a pool thread. The inner loop takes the head of the queue until the queue is
        /// empty, then the outer loop yields and polls again until callback_thread_running is
        /// cleared. OnCaptureUpdateImage is called on this thread, not through the marshaller.
        /// </summary>
        public void ImageCallbacks()
        {
            int count = 0;
            CapturedImage x = null;
            while (callback_thread_running)
            {
                while (true)
                {
                    lock (m_CapturedImages)
                    {
                        x = null;
                        if (m_CapturedImages.Count > 0)
                        {
                            x = m_CapturedImages[0];
                            // Removing index 0 keeps frames in arrival order.
                            m_CapturedImages.RemoveAt(0);
                            count = m_CapturedImages.Count;
                        }
                    }

                    if (x != null)
                    {
                        m_MainWindow._delegateMarshaller.Invoke<int>(UpdateQueuedListSize, count);
                        // Called outside the lock, so MyFrameCallback can keep queuing while the
                        // window handles this image.
                        OnCaptureUpdateImage(x);
                    }

                    if (x == null)
                        break;
                }

                Thread.Yield();
            }
            // After the loop ends, the final queue size is reported. This is zero after
            // CancelCallbacks, unless frames arrived in the meantime.
            lock (m_CapturedImages)
            {
                count = m_CapturedImages.Count;
            }
            m_MainWindow._delegateMarshaller.Invoke<int>(UpdateQueuedListSize, count);
        }

        /// <summary>
        /// Clears the queue before clearing the flag, so pending frames are dropped rather than
        /// delivered. It then awaits the delivery task so it has finished before the caller
        /// continues.
        /// </summary>
        public async Task CancelCallbacks()
        {
            lock (m_CapturedImages)
            {
                m_CapturedImages.Clear();
            }
            callback_thread_running = false;
            if (ImageCallbackTask != null)
            {
                await ImageCallbackTask;
                ImageCallbackTask = null;
            }
        }

        /// <summary>
        /// Polls every 100 ms until the queue is empty, then clears the flag, which ends the
        /// delivery loop. It does not wait for the task itself.
        /// </summary>
        public void WaitForCallbacks()
        {
            while (callback_thread_running)
            {
                int size = 0;
                lock (m_CapturedImages)
                {
                    size = m_CapturedImages.Count;
                }
                if(size > 0)
                    Thread.Sleep(100);
                else
                    callback_thread_running = false;
            }
            ImageCallbackTask = null;
        }

        public void OnUpdateProgress(int frame, int last)
        {
            m_MainWindow.UpdateProgress(frame, last, null);
        }

        public async void OnCaptureError(string message)
        {
            // Pending frames are discarded and the delivery task awaited before the window is told
            // about the error.
            await CancelCallbacks();
            m_MainWindow.OnCaptureError(message);
        }

        public void UpdateQueuedListSize(int queue_length)
        {
            m_MainWindow.SetCurrentCaptureQueueList(queue_length);
        }

        public void OnCaptureUpdateImage(CapturedImage captured_image)
        {
            m_MainWindow.OnCaptureUpdateImage(captured_image);
        }

        private void capture_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string error_msg = "An unhandled exception in the video capture";
            m_MainWindow.OnCaptureError(error_msg);
        }

        public void CaptureFrames(string movie_file, IndexSettings index_settings, double save_single_image_offset, 
            string encrypted, byte[] IV, string pw)
        {
            // A non-empty encrypted value that differs from movie_file means the movie is exposed
            // through a BoxedAppSDK virtual file. That file is backed by a VirtualFileStream built
            // from movie_file, IV and pw, so the native capture can open it by path.
            if (encrypted != null && encrypted != "" && encrypted != movie_file)
            {
                try
                {
                    MainWindow.m_MainWindow.InitBoxedApp();
                    string virtual_file = "c:\\vf\\capture\\";
                    m_CaptureFileNo++;
                    // Gives a path such as c:\vf\capture\3 for the third encrypted capture.
                    virtual_file += m_CaptureFileNo.ToString();
                    // The returned handle is wrapped in a SafeFileHandle and closed when the empty
                    // using block ends. After that, the capture refers to the file only by its
                    // path.
                    using (var hFile = new SafeFileHandle(
                        BoxedAppSDK.NativeMethods.BoxedAppSDK_CreateVirtualFileBasedOnIStream(
                        virtual_file,
                        BoxedAppSDK.NativeMethods.EFileAccess.GenericRead,
                        BoxedAppSDK.NativeMethods.EFileShare.Read,
                        IntPtr.Zero,
                        BoxedAppSDK.NativeMethods.ECreationDisposition.New,
                        BoxedAppSDK.NativeMethods.EFileAttributes.Normal,
                        IntPtr.Zero,
                        new VirtualFileStream(movie_file, IV, pw)), 
                        true))
                    {
                    }

                    movie_file = virtual_file;

                }
                catch (Exception e)
                {
                    // On failure, movie_file keeps its original path and capture continues with
                    // it.
                    Console.WriteLine("Failed to open file: " + e.Message);

                }
            }

            // The callbacks are registered before AddVideo and BeginCapture.
            m_FrameCallback = new FrameCallback(this.MyFrameCallback);
            SetFrameCallback(m_FrameCallback);
            m_ErrorCallback = new ErrorCallback(this.MyErrorCallback);
            SetErrorCallback(m_ErrorCallback);
            m_ProgressCallback = new ProgressCallback(this.MyProgressCallback);
            SetProgressCallback(m_ProgressCallback);
            m_VideoFrameCapture.AddVideo(movie_file);
            // A non-negative offset uses fixed sampling arguments starting at that offset; a
            // negative one uses the interval from index_settings.
            if (save_single_image_offset >= 0)
            {
                m_VideoFrameCapture.SetSampleInterval(save_single_image_offset, double.NegativeInfinity, 1, 0);
            }
            else
            { 
                m_VideoFrameCapture.SetSampleInterval(index_settings.SampleStart, index_settings.SampleTime, index_settings.Least, index_settings.Most);
            }
            m_VideoFrameCapture.SetDebugFolder(index_settings.IndexDebugFolder);
            m_VideoFrameCapture.UseDefaultDirectShow(index_settings.UseDirectshowMerit);

            string AppPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // The paths in index_settings are appended directly to the application base directory.
            m_VideoFrameCapture.SetLAVCodecPath(AppPath + index_settings.LAVSplitterPath, AppPath + index_settings.LAVDecoderPath);
            m_VideoFrameCapture.BeginCapture();
        }

        /// <summary>
        /// Reads the movie length, then blocks until the frame queue has drained.
        /// </summary>
        public double GetLength()
        {
            double length = m_VideoFrameCapture.GetMovieLength();
            WaitForCallbacks(); 

            return length;
        }

        /// <summary>
        /// Aborts the native capture, then starts CancelCallbacks without awaiting it, so Stop can
        /// return while the delivery task is still finishing.
        /// </summary>
        public void Stop()
        {
            m_VideoFrameCapture.Abort();
            CancelCallbacks();
        }
    }
}
