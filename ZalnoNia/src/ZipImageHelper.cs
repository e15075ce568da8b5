using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ZalnoNia
{
    /// <summary>
    /// Helper class for extracting images from ZIP archives.
    /// </summary>
    public static class ZipImageHelper
    {
        /// <summary>
        /// Separator character used in zip entry paths (e.g., "folder/archive.zip#images/photo.jpg")
        /// </summary>
        public const char ZipEntrySeparator = '#';

        /// <summary>
        /// Check if a path represents a zip entry (contains # separator)
        /// </summary>
        public static bool IsZipEntryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            int separatorIndex = path.IndexOf(ZipEntrySeparator);
            // This uses the first '#'. An index of 0 means an empty archive path, which is
            // rejected. For example, "folder/archive.zip#images/photo.jpg" yields
            // "folder/archive.zip", which ends in .zip, so the result is true.
            if (separatorIndex <= 0)
                return false;

            string zipPath = path.Substring(0, separatorIndex);
            return zipPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parse a zip entry path into zip file path and entry path
        /// </summary>
        public static (string zipPath, string entryPath) ParseZipEntryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return (path, null);

            int separatorIndex = path.IndexOf(ZipEntrySeparator);
            // With no '#', the whole path comes back as zipPath and entryPath is null. A null or
            // empty input is returned unchanged, also with a null entry.
            if (separatorIndex < 0)
                return (path, null);

            // "a.zip#img/b.jpg#2" splits into "a.zip" and "img/b.jpg#2", because only the first
            // '#' counts.
            return (path.Substring(0, separatorIndex), path.Substring(separatorIndex + 1));
        }

        /// <summary>
        /// Create a zip entry path from zip file path and entry path
        /// </summary>
        public static string CreateZipEntryPath(string zipPath, string entryPath)
        {
            // Parsing splits at the first '#', so this round-trips only when zipPath itself
            // contains no '#'.
            return zipPath + ZipEntrySeparator + entryPath;
        }

        /// <summary>
        /// Check if a path is a zip file
        /// </summary>
        public static bool IsZipFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            return path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get all image files from a zip archive.
        /// Returns list of entry paths in format "zipPath#entryPath" for direct use.
        /// </summary>
        public static List<string> GetImagesFromZip(string zipPath)
        {
            return GetImagesFromZip(zipPath, 0);
        }

        /// <summary>
        /// Get all image files from a zip archive, skipping entries below a minimum size.
        /// Returns list of entry paths in format "zipPath#entryPath" for direct use.
        /// </summary>
        /// <param name="zipPath">Path to the zip file</param>
        /// <param name="skipBelowSize">Skip images not larger than this size in bytes (0 = no filtering)</param>
        public static List<string> GetImagesFromZip(string zipPath, long skipBelowSize)
        {
            // Any of the caught errors returns what was collected so far, usually an empty list,
            // instead of throwing.
            var result = new List<string>();

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    // Directory entries have an empty Name. The size filter compares the
                    // uncompressed length with <=, so a limit of 1024 also drops a 1024-byte
                    // image.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Skip directories
                        if (string.IsNullOrEmpty(entry.Name) || entry.FullName.EndsWith("/"))
                            continue;

                        // Check if it's an image file
                        if (!FileUtilities.IsImageFile(entry.Name))
                            continue;

                        // Skip entries not larger than the minimum size
                        if (skipBelowSize > 0 && entry.Length <= skipBelowSize)
                            continue;

                        // Create the combined path
                        string zipEntryPath = CreateZipEntryPath(zipPath, entry.FullName);
                        result.Add(zipEntryPath);
                    }
                }
            }
            catch (InvalidDataException)
            {
                // Invalid zip file
            }
            catch (IOException)
            {
                // IO error reading zip
            }
            catch (UnauthorizedAccessException)
            {
                // No permission to read zip
            }

            return result;
        }

        /// <summary>
        /// Extract an image from a zip archive and return it as a MemoryStream.
        /// The caller is responsible for disposing the returned stream.
        /// </summary>
        public static MemoryStream GetImageStreamFromZipEntry(string zipPath, string entryPath)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    ZipArchiveEntry entry = archive.GetEntry(entryPath);
                    // A missing entry returns null, the same as an unreadable archive. GetEntry
                    // compares names exactly, so entryPath must match the stored FullName.
                    if (entry == null)
                        return null;

                    // The buffer is pre-sized to the uncompressed length so that copying does not
                    // have to regrow it.
                    var memoryStream = new MemoryStream((int)entry.Length);
                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.CopyTo(memoryStream);
                    }
                    // The stream is rewound because CopyTo leaves it at the end, and callers read
                    // from the start.
                    memoryStream.Position = 0;
                    // The MemoryStream holds its own copy of the bytes, so it stays usable after
                    // the archive is disposed.
                    return memoryStream;
                }
            }
            catch (InvalidDataException)
            {
                // Invalid zip file
            }
            catch (IOException)
            {
                // IO error reading zip
            }
            catch (UnauthorizedAccessException)
            {
                // No permission to read zip
            }

            return null;
        }
    }
}
