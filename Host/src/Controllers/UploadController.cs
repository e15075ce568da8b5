/*
 * Serves HTTP endpoints for a two-step video upload and a one-step image upload. A video is first
 * streamed into a numbered subfolder of the configured upload folder. The returned id is then
 * passed either to the complete endpoint, which moves the file into the video destination folder,
 * adds it to the catalog and starts face-detection indexing in the background, or to the delete
 * endpoint, which removes the subfolder. Image uploads go straight into the photo folder and,
 * given a positive video id, are recorded as a companion image of that video. Every endpoint first
 * checks write permission from the request's session, or from the catalog's authentication setting
 * when there is no session.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ImgCapService;
using VideoCatalogService;
using Host.Models;
using Host.Services;

namespace Host.Controllers
{
    [ApiController]
    [Route("api/v1/upload")]
    public class UploadController : ControllerBase
    {
        /// <summary>
        /// Both come from constructor injection, yet each endpoint reads _serverConfig through ?.,
        /// so a null configuration gets the same 503 as an unset folder.
        /// </summary>
        private readonly ServerConfiguration _serverConfig;
        private readonly VideoIndexingService _indexingService;

        public UploadController(ServerConfiguration serverConfig, VideoIndexingService indexingService)
        {
            _serverConfig = serverConfig;
            _indexingService = indexingService;
        }

        /// <summary>
        /// Ids start at 1 and live only in process memory, so a restart sets them back to 1. An
        /// id whose folder already exists is skipped, so a new upload never lands in a folder left
        /// over from before the restart.
        /// </summary>
        private static long _nextUploadId = 1;
        /// <summary>
        /// Held while an id is taken and its folder checked, so two concurrent uploads can never
        /// reserve the same id.
        /// </summary>
        private static readonly object _uploadLock = new object();

        /// <summary>
        /// Check if a path is at a drive root level (e.g., C:\)
        /// </summary>
        private static bool IsDriveRoot(string path)
        {
            // A null or empty path counts as not a root, so the caller's own empty-path check
            // decides.
            if (string.IsNullOrEmpty(path)) return false;
            
            try
            {
                // Trailing separators are trimmed from both sides so "C:\" and "C:" compare equal;
                // e.g. "C:\" gives "C:" with root "C:" and returns true, while "C:\Uploads" gives
                // root "C:" and returns false.
                var normalizedPath = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                var root = System.IO.Path.GetPathRoot(normalizedPath)?.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
                return string.Equals(normalizedPath, root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // A path that GetFullPath rejects is treated as not a root, and the request goes
                // on with that path.
                return false;
            }
        }

        /// <summary>
        /// Upload video file using HTTP streaming instead of WCF chunks
        /// </summary>
        [HttpPost("video")]
        [RequestSizeLimit(9223372036854775807L)] // 8EB - effectively unlimited
        [DisableRequestSizeLimit]
        public async Task<ActionResult<UploadResponse>> UploadVideo(IFormFile file)
        {
            // Permission is checked before the file and folders, so a caller without write access
            // gets 403 whatever the request holds.
            if (!CanWrite()) return StatusCode(403, new UploadResponse { Success = false, Error = "Editor or Admin role required" });

            if (file == null || file.Length == 0)
                return BadRequest(new UploadResponse { Success = false, Error = "No file provided" });

            // Reading this folder from the configuration on each request means a change to the
            // configuration object applies to the next upload without a restart.
            string uploadFolder = _serverConfig?.ServerUploadFolder;
            if (string.IsNullOrEmpty(uploadFolder))
                return StatusCode(503, new UploadResponse { Success = false, Error = "Upload folder not configured" });

            // Validate that upload folder is not a drive root (e.g., C:\)
            if (IsDriveRoot(uploadFolder))
            {
                return StatusCode(503, new UploadResponse 
                { 
                    Success = false, 
                    Error = $"Upload folder cannot be a drive root (e.g., C:\\). Please configure a proper folder path." 
                });
            }

            try
            {
                long uploadId;
                lock (_uploadLock)
                {
                    // Post-increment hands out the current value and advances the counter; e.g.
                    // after a restart with folders 1 and 2 still present, the first upload gets 3
                    // and the counter ends at 4.
                    uploadId = _nextUploadId++;
                    while (Directory.Exists(System.IO.Path.Combine(uploadFolder, uploadId.ToString())))
                        uploadId = _nextUploadId++;
                }

                // The folder is created outside the lock; the id is already reserved in memory, so
                // no other request is given it meanwhile.
                string uploadDir = System.IO.Path.Combine(uploadFolder, uploadId.ToString());
                Directory.CreateDirectory(uploadDir);

                // Sanitize the filename
                string safeFileName = System.IO.Path.GetFileName(file.FileName);
                // Path.GetFileName keeps only the last segment of the client's name, so the file
                // is written directly inside uploadDir.
                string uploadPath = System.IO.Path.Combine(uploadDir, safeFileName);

                // FileMode.Create replaces any file of that name; the folder is fresh, so it holds
                // just this one file.
                using (var stream = new System.IO.FileStream(uploadPath, System.IO.FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                // The client needs this UploadId for the later complete or cancel call.
                return Ok(new UploadResponse { Success = true, UploadId = uploadId });
            }
            catch (Exception ex)
            {
                // The exception message is sent back in the response's Error field.
                return StatusCode(500, new UploadResponse { Success = false, Error = "Upload failed: " + ex.Message });
            }
        }

        /// <summary>
        /// Complete video upload - move file to destination and add to catalog
        /// </summary>
        [HttpPost("video/{uploadId}/complete")]
        public ActionResult<ApiResponse<VideoFileEntry>> CompleteVideoUpload(long uploadId, [FromBody] CompleteVideoUploadRequest request)
        {
            // Same permission rule as the upload step, applied again since the two calls are
            // separate requests.
            if (!CanWrite())
                return StatusCode(403, ApiResponse<VideoFileEntry>.Fail("Editor or Admin role required"));

            string uploadFolder = _serverConfig?.ServerUploadFolder;
            if (string.IsNullOrEmpty(uploadFolder))
                return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Upload folder not configured"));

            // Get video upload destination from server settings
            string videoUploadDest = _serverConfig?.VideoUploadDestination;
            if (string.IsNullOrEmpty(videoUploadDest))
                return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Video upload destination folder not configured. Please set 'Video Upload Destination' in server settings."));

            // Validate that video upload destination is not a drive root (e.g., C:\)
            if (IsDriveRoot(videoUploadDest))
            {
                return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Video upload destination cannot be a drive root (e.g., C:\\). Please configure a proper folder path in server settings."));
            }

            // The catalog is fetched before any file is touched, so a missing catalog leaves the
            // upload folder as it was.
            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, ApiResponse<VideoFileEntry>.Fail("Catalog not available"));

            try
            {
                // Rebuilds the same folder path the upload step derived from this id.
                string uploadDir = System.IO.Path.Combine(uploadFolder, uploadId.ToString());
                if (!Directory.Exists(uploadDir))
                    return NotFound(ApiResponse<VideoFileEntry>.Fail("Upload not found"));

                // Find the uploaded file
                var files = Directory.GetFiles(uploadDir);
                if (files.Length == 0)
                    return NotFound(ApiResponse<VideoFileEntry>.Fail("No file found in upload"));

                // The first listed file is taken; the upload step writes one file per folder.
                string sourcePath = files[0];
                string fileName = System.IO.Path.GetFileName(sourcePath);

                // Ensure upload destination exists
                if (!Directory.Exists(videoUploadDest))
                    Directory.CreateDirectory(videoUploadDest);

                // Move file to destination
                string destPath = System.IO.Path.Combine(videoUploadDest, fileName);
                // Suffixes count up until a free name is found; e.g. if "clip.mp4" exists the file
                // becomes "clip_1.mp4", and if that exists too, "clip_2.mp4".
                int counter = 1;
                while (System.IO.File.Exists(destPath))
                {
                    string nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    string ext = System.IO.Path.GetExtension(fileName);
                    destPath = System.IO.Path.Combine(videoUploadDest, $"{nameWithoutExt}_{counter++}{ext}");
                }
                // After the move the source is gone, and the folder is removed next, so a repeated
                // complete call for this id gets 404.
                System.IO.File.Move(sourcePath, destPath);

                // Cleanup temp directory
                try
                {
                    // Errors are ignored here because the file has already moved; a leftover
                    // folder must not fail the request.
                    Directory.Delete(uploadDir, true);
                }
                catch { }

                // Add to catalog
                long videoId = catalog.AddVideo(
                    destPath, 
                    request?.Title ?? System.IO.Path.GetFileNameWithoutExtension(destPath),
                    0.0, // Duration
                    request?.Description ?? "",
                    request?.Genre ?? 0,
                    request?.Rating ?? 0,
                    request?.Link ?? "",
                    null,
                    new System.IO.FileInfo(destPath).Length,
                    null,
                    null
                );

                // AddVideo got the request's values or fallbacks (file name without extension as
                // title, empty text, zero genre and rating), a duration of 0.0 and the size read
                // from disk; a positive id means the row was added.
                if (videoId > 0)
                {
                    // Start background indexing task for face detection
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // The task is not awaited, so the response goes out before indexing
                            // finishes; catalog, videoId and destPath are captured for it.
                            await _indexingService.IndexVideoAsync(catalog, videoId, destPath);
                        }
                        catch (Exception)
                        {
                            // Indexing failure must not fail the upload
                        }
                    });
                    
                    // Return the VideoFileEntry
                    var videoEntry = catalog.GetVideoFileEntry(videoId);
                    // Reads the entry back so the response carries the catalog's stored values.
                    return Ok(ApiResponse<VideoFileEntry>.Ok(videoEntry));
                }

                // A non-positive id from AddVideo lands here, with the file already in the
                // destination folder.
                return StatusCode(500, ApiResponse<VideoFileEntry>.Fail("Failed to add video to catalog"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResponse<VideoFileEntry>.Fail("Error completing upload: " + ex.Message));
            }
        }

        /// <summary>
        /// Upload image/thumbnail file using HTTP multipart form data
        /// </summary>
        [HttpPost("image")]
        public async Task<ActionResult<UploadResponse>> UploadImage(
            IFormFile file,
            [FromForm] long? videoId = null)
        {
            if (!CanWrite()) return StatusCode(403, new UploadResponse { Success = false, Error = "Editor or Admin role required" });

            if (file == null || file.Length == 0)
                return BadRequest(new UploadResponse { Success = false, Error = "No file provided" });

            // Images go to a separate folder from videos and need no upload id or completion step.
            string photoFolder = _serverConfig?.PhotoFileLocalRoot;
            if (string.IsNullOrEmpty(photoFolder))
                return StatusCode(503, new UploadResponse { Success = false, Error = "Photo folder not configured" });

            var catalog = GetCatalog();
            if (catalog == null) return StatusCode(503, new UploadResponse { Success = false, Error = "Catalog not available" });

            try
            {
                // Sanitize the filename
                string safeFileName = System.IO.Path.GetFileName(file.FileName);
                // As with videos, only the last segment of the client's name is kept before
                // joining it to the photo folder.
                string destPath = System.IO.Path.Combine(photoFolder, safeFileName);

                // Avoid filename collision
                int counter = 1;
                // Base name and extension are split once from the original name, so suffixes never
                // stack: "a.jpg" becomes "a_1.jpg", then "a_2.jpg", not "a_1_1.jpg".
                string baseName = System.IO.Path.GetFileNameWithoutExtension(safeFileName);
                string extension = System.IO.Path.GetExtension(safeFileName);

                // The existence check and the later create are separate steps, so the name is
                // picked just before writing.
                while (System.IO.File.Exists(destPath))
                {
                    destPath = System.IO.Path.Combine(photoFolder, $"{baseName}_{counter++}{extension}");
                }

                // Save the file
                using (var stream = new System.IO.FileStream(destPath, System.IO.FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                // If videoId is provided, add to companion images catalog
                if (videoId.HasValue && videoId.Value > 0)
                {
                    string serverPath = destPath; // For now, use same as local path
                    // The local path is passed as both the local and the server path of the
                    // companion image.
                    long imageId = catalog.AddCompanionImage(videoId.Value, destPath, serverPath);

                    // Here UploadId carries the companion image id from the catalog, not an upload
                    // folder id.
                    return Ok(new UploadResponse { Success = true, UploadId = imageId });
                }

                // Otherwise just report success without an image id
                return Ok(new UploadResponse { Success = true, UploadId = 0 });
            }
            catch (Exception ex)
            {
                return StatusCode(500, new UploadResponse { Success = false, Error = "Upload failed: " + ex.Message });
            }
        }

        /// <summary>
        /// Cancel an in-progress upload
        /// </summary>
        [HttpDelete("video/{uploadId}")]
        public ActionResult<ApiResult> CancelUpload(long uploadId)
        {
            // Cancelling needs the same write permission as uploading.
            if (!CanWrite())
                return StatusCode(403, ApiResult.Fail("Editor or Admin role required"));

            string uploadFolder = _serverConfig?.ServerUploadFolder;
            if (string.IsNullOrEmpty(uploadFolder))
                return StatusCode(503, ApiResult.Fail("Upload folder not configured"));

            try
            {
                // Same id-to-folder mapping as the upload and complete steps.
                string uploadDir = System.IO.Path.Combine(uploadFolder, uploadId.ToString());
                if (Directory.Exists(uploadDir))
                {
                    // The recursive delete removes the folder together with the file in it.
                    Directory.Delete(uploadDir, true);
                    return Ok(ApiResult.Ok("Upload cancelled"));
                }

                // An id that was already completed or cancelled has no folder and gets 404.
                return NotFound(ApiResult.Fail("Upload not found"));
            }
            catch (Exception ex)
            {
                return StatusCode(500, ApiResult.Fail("Error cancelling upload: " + ex.Message));
            }
        }

        private SQLiteVideoCatalog GetCatalog()
        {
            // An entry under "Catalog" in HttpContext.Items takes precedence; if it is absent or
            // not a SQLiteVideoCatalog, the manager's default instance is used.
            return HttpContext.Items["Catalog"] as SQLiteVideoCatalog ?? GetCatalogFromManager();
        }

        private SQLiteVideoCatalog GetCatalogFromManager()
        {
            try
            {
                // Try to get the catalog from the VideoCatalogInstanceManager
                var catalogId = VideoCatalogInstanceManager.GetOrCreateDefaultInstance();
                // The as-cast gives null for a catalog of another type, and any exception also
                // gives null; callers turn null into a 503 response.
                return VideoCatalogInstanceManager.GetVideoCatalog(catalogId) as SQLiteVideoCatalog;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the request has no "UserSession" item or it holds another type.
        /// </summary>
        private UserSession GetSession() => HttpContext.Items["UserSession"] as UserSession;

        private bool CanWrite()
        {
            // Without a session, writing is allowed only when a catalog is found and it reports
            // that authentication is not required; with no catalog the answer is no.
            var session = GetSession();
            if (session == null)
            {
                // Check if authentication is required
                var catalog = GetCatalog();
                if (catalog != null && !catalog.IsAuthenticationRequired())
                    return true;
                return false;
            }

            // With a session, only the Editor and Admin roles may write.
            return session.Role == UserRole.Editor || session.Role == UserRole.Admin;
        }
    }
}
