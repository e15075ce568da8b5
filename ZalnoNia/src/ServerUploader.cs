/*
 * Uploads videos and images to the remote catalog upload service and reports status through an
 * import callback. For a video, BeginUploadVideo blocks while UploadVideo streams the file in 256
 * KiB chunks and returns an upload handle; EndUploadVideo then asks the server to accept that
 * handle. For an image, BeginUploadImage queues the running upload task under its path, and
 * EndUploadImage, EndUploadActorImage or CancelUploadAsync later remove and await that entry. A
 * shared cancel flag is set by CancelUpload, checked before and during video streaming, and
 * cleared by ResetCancelUpload or EndUploadVideo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows;
using ZalnoNia.RemoteCatalogUploadService;


namespace ZalnoNia
{
   // Upload files to remote server 
   public class ServerUploader
   {
      ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService m_VideoCatalogUpload = null;
      /// <summary>
      /// Holds pending image uploads keyed by source path. There can be one entry per path, since
      /// Dictionary.Add throws on a duplicate key, and entries leave only through the End or Cancel
      /// methods.
      /// </summary>
      Dictionary<string, System.Threading.Tasks.Task<ResponseStatus>> m_UploadQueue = new Dictionary<string, System.Threading.Tasks.Task<ResponseStatus>>();
      IFvcImportUpdateCallback m_UploadCallback = null;
      /// <summary>
      /// Cancel flag for the video path only. Queued image uploads ignore it and are cancelled per
      /// path through CancelUploadAsync.
      /// </summary>
      bool m_IsCancelled = false;

      public ServerUploader(ZalnoNia.RemoteCatalogUploadService.IVideoCatalogUploadService uploader, IFvcImportUpdateCallback upload_callback)
      {
         m_VideoCatalogUpload = uploader;
         m_UploadCallback = upload_callback;
      }

      ~ServerUploader()
      {
         m_VideoCatalogUpload = null;
      }

      public void CancelUpload()
      {
         m_IsCancelled = true;
      }

      public void ResetCancelUpload()
      {
         m_IsCancelled = false;
      }

      /// <summary>Streams a video file to the remote catalog server in chunks and reports per-chunk progress (0..1000) via the background worker.</summary>
      public async Task<int> UploadVideo(String video_source_path, BackgroundWorker background_worker)
      {
         int ret = -1;
         // 256 KiB per chunk; the same size serves as the FileStream buffer and as the length of
         // every read.
         int chunkSize = 1024 * 256;
         FileStream video_file_stream = null;
         Stream chunck_stream = null;
         try {
            ResponseFile upload_file = new ResponseFile();         
            upload_file.byteStart = 0;
            upload_file.UploadID = 0;
            upload_file.FileByteStream = chunck_stream;
            int bytesRead = 0;
            System.Threading.Tasks.Task<ResponseStatus> UploadTask = null;
            using (video_file_stream = new FileStream(video_source_path, FileMode.Open, FileAccess.Read, FileShare.Read, chunkSize, true)) {
               long total_bytes_read = 0;
               upload_file.Length = video_file_stream.Length;
               var readin_buffer = new byte[chunkSize];

               // The first read starts before the loop. Each pass then awaits the previous upload,
               // awaits the pending read, starts uploading that chunk and immediately starts the
               // next read, so reading and uploading overlap by one chunk.
               var bytesReadTask = video_file_stream.ReadAsync(readin_buffer, 0, chunkSize);
               while (true) {
                  if (m_IsCancelled) {
                     // Cancelled
                     ret = -1;
                     chunck_stream.Dispose();
                     video_file_stream.Close();
                     return ret;
                  }

                  // byteStart advances by the size of the chunk just confirmed, because bytesRead
                  // still holds that chunk's count until the next read replaces it. With a 10 MiB
                  // file, the second chunk is sent with byteStart 262144.
                  if (UploadTask != null) {
                     var status = await UploadTask;
                     upload_file.byteStart += bytesRead;
                     // Only the first chunk's response assigns the upload id, and later chunks are
                     // sent with it. If the server returns no positive id, the loop stops and the
                     // method returns 0, the id still held.
                     if (upload_file.UploadID == 0) {
                        // The first chunk must give an upload id
                        if (status.UploadID <= 0)
                           break;
                        upload_file.UploadID = status.UploadID;
                     }
                  }

                  bytesRead = await bytesReadTask;
                  if (chunck_stream != null) {
                     chunck_stream.Dispose();
                     chunck_stream = null;
                  }

                  // A zero-byte read ends the loop after the last upload was already awaited at
                  // the top of this pass. An empty file therefore makes no upload call and returns
                  // 0.
                  if (bytesRead == 0)
                     break;

                  // The MemoryStream wraps the read buffer, and SetLength trims it to the bytes
                  // actually read, so a short final chunk is sent without leftover buffer
                  // contents.
                  MemoryStream memoryStream = new MemoryStream(readin_buffer, 0, chunkSize);
                  memoryStream.Seek(0, SeekOrigin.Begin);
                  memoryStream.SetLength(bytesRead);
                  chunck_stream = new BufferedStream(memoryStream);

                  total_bytes_read += bytesRead;
                  upload_file.FileByteStream = chunck_stream;
                  UploadTask = m_VideoCatalogUpload.UploadFileAsync(upload_file);

                  // A fresh buffer is needed because the upload just started still reads from the
                  // old one; reusing it would let the next read overwrite data still in flight.
                  readin_buffer = new byte[chunkSize];
                  bytesReadTask = video_file_stream.ReadAsync(readin_buffer, 0, chunkSize);

                  // Progress is in thousandths of the file length: after the first 256 KiB of a 10
                  // MiB file, 1000 × 262144 / 10485760 = 25. It counts bytes read and handed to
                  // the upload, not bytes the server has confirmed.
                  int percentProgress = (int)(1000d * (float)total_bytes_read / upload_file.Length);
                  background_worker.ReportProgress(percentProgress);
               }

               // Success
               ret = (int)upload_file.UploadID;
            }
         }
         catch (Exception ex) {
            // Any exception, such as a missing file or a faulted upload task, makes the method
            // return -1.
            if (video_file_stream != null)
               video_file_stream.Close();
            ret = -1;
         }

         if (chunck_stream != null) {
            chunck_stream.Dispose();
         }

         return ret;
      }

      /// <summary>Synchronous entry point for streaming a video to the server; drives UploadVideo on a background task. Returns the upload handle, or -1 on failure/cancellation.</summary>
      public int BeginUploadVideo(String video_source_path, BackgroundWorker background_worker)
      {
         int ret = -1;
         if (m_IsCancelled == true) {
            return ret;
         }

         if (m_VideoCatalogUpload != null) {
            // Task.Run unwraps the async UploadVideo into a Task<int>, and Wait blocks this thread
            // until streaming finishes, so the caller gets the final handle synchronously. With no
            // upload service, or with the cancel flag already set, the result stays -1.
            var msgTask = Task.Run<int>(() => UploadVideo(video_source_path, background_worker)); msgTask.Wait();
            ret = msgTask.Result;
         }

         return ret;
      }

      // Upload an image file and queue upload task
      public bool BeginUploadImage(String image_source_path)
      {
         // With no upload service, the method does nothing and still returns true; it returns
         // false only from a caught exception.
         bool ret = true;
         if (m_VideoCatalogUpload != null) {
            FileStream upload_file_stream = null;
            try {
               // use non-async file read to allow send to get started
               upload_file_stream = new FileStream(image_source_path, FileMode.Open, FileAccess.Read, FileShare.Read);
               ZalnoNia.RemoteCatalogUploadService.ResponseFile upload_file = new ZalnoNia.RemoteCatalogUploadService.ResponseFile();
               upload_file.FileByteStream = upload_file_stream;
               // The upload task starts immediately and is stored under the path. EndUploadImage
               // or EndUploadActorImage later look it up by that same string, so the paths must
               // match exactly.
               var uploadTask = m_VideoCatalogUpload.UploadFileAsync(upload_file);
               m_UploadQueue.Add(image_source_path, uploadTask);
               string status_uploading = Application.Current.TryFindResource("Status_Uploading") as string ?? "Uploading {0}";
               m_UploadCallback.StatusUpdate(String.Format(status_uploading, image_source_path));
            }
            catch (Exception ex) {
               if (upload_file_stream != null)
                  upload_file_stream.Close();

               string error_uploading = Application.Current.TryFindResource("Error_UploadingToRemoteCatalog") as string ?? "Error uploading {0} to remote Catalog: {1}";
               m_UploadCallback.ErrorUpdate(String.Format(error_uploading, image_source_path, ex.Message));
               ret = false;
            }
         }

         return ret;
      }

      // Number of uploads still in queue to process
      public int GetUploadsLeft()
      {
         // Counts only queued image uploads; video uploads never enter this queue.
         return m_UploadQueue.Count;
      }

      // End the upload process after streaming a video
      public async System.Threading.Tasks.Task EndUploadVideo(int upload_handle, long video_id, String video_path)
      {
         string statusMessage;

         try {            
            // A cancelled upload is reported and the flag cleared without asking the server to
            // accept the handle.
            if (m_IsCancelled == true) {
               string status_cancelled = Application.Current.TryFindResource("Status_UploadCancelled") as string ?? "Upload Cancelled: {0}";
               m_UploadCallback.StatusUpdate(String.Format(status_cancelled, video_path));
               m_IsCancelled = false;
               return;
            }

            string status_adding = Application.Current.TryFindResource("Status_AddingUploadedFile") as string ?? "Adding uploaded file: {0}";
            m_UploadCallback.StatusUpdate(String.Format(status_adding, video_path));
            await m_VideoCatalogUpload.AcceptUploadedVideoAsync(upload_handle, video_id, video_path);            
         }
         catch (Exception ex) {
            System.Console.WriteLine(ex.Message);
            string error_failed = Application.Current.TryFindResource("Error_UploadedFailed") as string ?? "Upload failed: {0}";
            m_UploadCallback.HasFailed(String.Format(error_failed, ex.Message));            
            m_IsCancelled = false;
            return;
         }

         statusMessage = Application.Current.TryFindResource("Status_UploadDone") as string ?? "Upload Done";
         m_UploadCallback.HasSucceeded(statusMessage);
         // As on the cancelled and failed paths, success clears the cancel flag so the next upload
         // starts uncancelled.
         m_IsCancelled = false;
      }

      // This ends the upload process to the server - owner is table type and owner_id is thumbnail or video
      public async System.Threading.Tasks.Task<long> EndUploadImage(long owner_video_id, String image_path)
      {
         long companion_image_id = -1;
         // An empty queue returns -1 with no callback. A path that is not queued makes the indexer
         // throw KeyNotFoundException, which is reported through HasFailed and also yields -1.
         if (GetUploadsLeft() > 0) {
            try {
               var task_to_accept = m_UploadQueue[image_path];
               if (task_to_accept != null) {
                  // The entry is removed before awaiting, so a second End or Cancel call for the
                  // same path no longer finds it.
                  m_UploadQueue.Remove(image_path);
                  ResponseStatus status = await task_to_accept;
                  long upload_id = status.UploadID;
                  task_to_accept.Dispose();

                  string status_adding_image = Application.Current.TryFindResource("Status_AddingUploadedFile") as string ?? "Adding uploaded file: {0}";
                  m_UploadCallback.StatusUpdate(String.Format(status_adding_image, image_path));
                  companion_image_id = await m_VideoCatalogUpload.AcceptUploadedImageAsync(upload_id, owner_video_id, image_path);
                  
                  string statusMessageUploadImageDone = Application.Current.TryFindResource("Status_UploadDone") as string ?? "Upload Done";
                  string statusMessageUploadImageFailed = Application.Current.TryFindResource("Status_UploadFailed") as string ?? "Upload Failed: {0}";
                  if (companion_image_id >= 0)
                     m_UploadCallback.HasSucceeded(statusMessageUploadImageDone);
                  else
                     m_UploadCallback.HasFailed(String.Format(statusMessageUploadImageFailed, image_path));
               }
            }
            catch (Exception ex) {
               System.Console.WriteLine(ex.Message);
               string error_failed = Application.Current.TryFindResource("Error_UploadedFailed") as string ?? "Upload failed: {0}";
               m_UploadCallback.HasFailed(String.Format(error_failed, ex.Message));
            }
         }

         return companion_image_id;
      }

      // This ends the upload process to the server - owner is Actor with owner_actor_id
      public async System.Threading.Tasks.Task<long> EndUploadActorImage(long owner_actor_id, String image_path)
      {
         long actor_companion_image_id = -1;
         if (GetUploadsLeft() > 0) {
            try {
               // Follows the same sequence as EndUploadImage, but the accepted image is attached
               // to an actor, and HasSucceeded is reported whatever id the server returns.
               var task_to_accept = m_UploadQueue[image_path];
               if (task_to_accept != null) {
                  m_UploadQueue.Remove(image_path);
                  ResponseStatus status = await task_to_accept;
                  long upload_id = status.UploadID;
                  task_to_accept.Dispose();

                  string status_adding = Application.Current.TryFindResource("Status_AddingUploadedImageFile") as string ?? "Adding uploaded image file: {0}";
                  m_UploadCallback.StatusUpdate(String.Format(status_adding, image_path));
                  actor_companion_image_id = await m_VideoCatalogUpload.AcceptUploadedActorImageAsync(upload_id, owner_actor_id, image_path);

                  string status_done = Application.Current.TryFindResource("Status_UploadDone") as string ?? "Upload Done";
                  m_UploadCallback.HasSucceeded(status_done);
               }
            }
            catch (Exception ex) {
               System.Console.WriteLine(ex.Message);
               string error_failed = Application.Current.TryFindResource("Error_UploadedFailed") as string ?? "Upload failed: {0}";
               m_UploadCallback.HasFailed(String.Format(error_failed, ex.Message));
            }
         }

         return actor_companion_image_id;
      }

      // Cancel an upload
      public async Task CancelUpload(String path)
      {
         // This overload of CancelUpload waits on a queued image upload instead of setting the
         // video cancel flag.
         await CancelUploadAsync(path);
      }

      // Cancel an upload
      public async Task CancelUploadAsync(String path)
      {
         // The queued task is not aborted: it is removed, awaited to completion and then disposed.
         // Exceptions from the awaited task are written to the console; the loop then checks the
         // queue again and, with the entry gone, ends.
         while (GetUploadsLeft() > 0 && m_UploadQueue.ContainsKey(path)) {
            string status_cancel = Application.Current.TryFindResource("Status_CancelOfUpload") as string ?? "Cancel of upload {0}";
            m_UploadCallback.StatusUpdate(String.Format(status_cancel, path));
            try {
               var task_to_abort = m_UploadQueue[path];
               if (task_to_abort != null) {

                  m_UploadQueue.Remove(path);
                  await task_to_abort;
                  task_to_abort.Dispose();

                  string status_cancelled = Application.Current.TryFindResource("Status_Cancelled") as string ?? "{0} Cancelled";
                  m_UploadCallback.StatusUpdate(String.Format(status_cancelled, path));
               }
            }
            catch (Exception ex) {
               System.Console.WriteLine(ex.Message);
            }
         }
      }
   }
}
