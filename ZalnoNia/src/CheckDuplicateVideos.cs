/*
 * Finds duplicate videos in a remote catalog, merges each duplicate into the copy the user keeps,
 * then moves or deletes the leftover files, all inside a wizard window. ScanDuplicateVideos
 * fetches the catalog entries and hands them to a BackgroundWorker. The worker narrows them down
 * in stages: it groups by duration and size, hashes the first block of each candidate, then
 * computes full SHA-256 only for pairs whose first blocks agree. Results collect in the static
 * m_AllDupeVideoFiles list, shown once the worker completes. OnMergeDupeVideosVideos fills
 * m_FileToBeRemoved, which OnPostMergeDeleteVideos then consumes, so the merge must run before the
 * move or delete step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using CheckBox = System.Windows.Controls.CheckBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using MessageBox = System.Windows.MessageBox;
using FAlphaFS = Alphaleonis.Win32.Filesystem;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Threading;
using QuantumBitDesigns.Threading;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ZalnoNia
{
    public partial class CheckDuplicateVideos : Window
    {
        /// <summary>
        /// Static so that the static worker and checksum helpers can reach the catalog; each new
        /// window overwrites it in its constructor.
        /// </summary>
        static RemoteCatalogService.IVideoCatalogService m_VideoCatalog = null;
        static RemoteCatalogAdminService.IVideoCatalogAdminService m_VideoCatalogAdmin = null;
        /// <summary>
        /// Used by the static worker to run the progress callbacks on the window through
        /// m_Instance.
        /// </summary>
        public DelegateMarshaler _delegateMarshaller;
        /// <summary>
        /// The window the static worker reports to; set in the constructor, so only the most
        /// recently created window receives progress updates.
        /// </summary>
        static CheckDuplicateVideos m_Instance = null;


        /// <summary>
        /// Kept statically so CancelScanner can reach it; set back to null once cancelled, and
        /// replaced on each new scan.
        /// </summary>
        static BackgroundWorker BackgroundVideoDupeScanner = null;
        /// <summary>
        /// Shared by the two parallel hashing phases and GetChecksum, so one Cancel stops every
        /// file still being hashed. It is created just before the worker starts, because the worker
        /// reads its Token.
        /// </summary>
        static CancellationTokenSource m_CancelSource = null;

        /// <summary>
        /// One row of the result list: a group of catalog files with the same full checksum. Path
        /// and VideoFileID describe the copy currently chosen to keep, and DupeEntries lists every
        /// member of the group, this copy included.
        /// </summary>
        class VideoDupeFileInfo : INotifyPropertyChanged
        {
            /// <summary>
            /// Path is assigned before m_DupeEntries exists, so the Path setter skips its reselect
            /// loop here. The first entry is this file itself, created selected, which makes it the
            /// initial copy to keep.
            /// </summary>
            public VideoDupeFileInfo(long id, string path, double length, long file_size, string checksum, string message)
            {
                Selected = true;
                VideoFileID = id;
                Path = path;
                Length = length;
                FileSize = file_size;
                Checksum = checksum;
                Message = message;
                m_DupeEntries = new Collection<CDupeEntry>();
                m_DupeEntries.Add(new CDupeEntry(this, path, id, true));
            }
            /// <summary>
            /// Only the dupe's path and ID are kept; its other fields are discarded. A new entry
            /// starts unselected unless the Path switch below reselects it.
            /// </summary>
            public void AddDupe(VideoDupeFileInfo dupe)
            {
                string p = dupe.Path;
                long id = dupe.VideoFileID;
                CDupeEntry entry = new CDupeEntry(this, p, id, false);
                m_DupeEntries.Add(entry);
                // Set Path to the non-copy
                if (!p.Contains(" Copy") && Path.Contains(" Copy"))
                {
                    // Going through the Path setter reselects entries, so the non-" Copy" file
                    // becomes the kept one. For example, with "a Copy.mp4" kept and "a.mp4" added,
                    // Path becomes "a.mp4" and only that entry stays selected.
                    Path = p;
                }
            }

            /// <summary>
            /// One member of a duplicate group as shown in the inner selection list; choosing it
            /// makes it the copy to keep.
            /// </summary>
            public class CDupeEntry : INotifyPropertyChanged
            {
                VideoDupeFileInfo m_Parent;
                bool m_Selected;
                /// <summary>
                /// The constructor assigns the field-backed Selected, so no parent update runs
                /// while a group is first built unless in_selected is true.
                /// </summary>
                public CDupeEntry(VideoDupeFileInfo parent, string in_path, long in_id, bool in_selected)
                {
                    m_Parent = parent;
                    Path = in_path;
                    Id = in_id;
                    Selected = in_selected;
                }
                public string Path { get; set; }

                public long Id { get; set; }

                public bool Selected
                {
                    get { return m_Selected; }
                    // Only a change to true pushes this entry's path up to the parent. That also
                    // selects the whole group for merging. Deselecting never changes the parent's
                    // Path.
                    set
                    {
                        if (m_Selected != value)
                        {
                            m_Selected = value;
                            if (m_Selected)
                            {
                                // The parent's Path setter then deselects every other entry. Its
                                // own equality check stops the recursion when the setter runs
                                // again for this entry.
                                m_Parent.Path = Path;
                                m_Parent.Selected = true;
                            }
                            OnPropertyChanged("Selected");
                        }
                    }
                }
                public event PropertyChangedEventHandler PropertyChanged;
                private void OnPropertyChanged(string info)
                {
                    PropertyChangedEventHandler eh = PropertyChanged;
                    if (eh != null)
                    {
                        eh(this, new PropertyChangedEventArgs(info));
                    }
                }
            }
            /// <summary>
            /// Public so the scanner and the merge step can read group members directly, without
            /// the property notification.
            /// </summary>
            public Collection<CDupeEntry> m_DupeEntries;
            bool m_Selected;
            long m_VideoFileID;
            string m_Path;
            string m_Message;
            double m_Length;
            /// <summary>
            /// Stored as double even though the constructor takes a long; UpdateDupeLabel casts it
            /// back to long when summing.
            /// </summary>
            double m_FileSize;
            string m_Checksum;
            public Collection<CDupeEntry> DupeEntries
            {
                get { return m_DupeEntries; }
                // Replacing the collection does not reapply Path selection to the new entries.
                set
                {
                    m_DupeEntries = value;
                    OnPropertyChanged("DupeEntries");
                }
            }
            /// <summary>
            /// Marks whether this group will be merged. UpdateDupeLabel counts only selected groups
            /// toward the space estimate.
            /// </summary>
            public bool Selected
            {
                get { return m_Selected; }
                set
                {
                    m_Selected = value;
                    OnPropertyChanged("Selected");
                }
            }
            public long VideoFileID
            {
                get { return m_VideoFileID; }
                set
                {
                    m_VideoFileID = value;
                    OnPropertyChanged("VideoFileID");
                }
            }
            public string Path
            {
                get { return m_Path; }
                set
                {
                    // The inequality check keeps the loop below from rerunning when an entry's
                    // Selected setter assigns the same path back.
                    if (m_Path != value)
                    {
                        m_Path = value;
                        OnPropertyChanged("Path");

                        // Make sure only the path has been selected
                        if (m_DupeEntries != null)
                        {
                            // Entries are matched by path, not by ID, so two entries with the same
                            // path would both end up selected.
                            foreach (CDupeEntry entry in m_DupeEntries)
                            {
                                if (entry.Path == m_Path)
                                {
                                    entry.Selected = true;
                                }
                                else
                                {
                                    entry.Selected = false;
                                }
                            }
                        }
                    }
                }
            }
            public string Message
            {
                get { return m_Message; }
                set
                {
                    m_Message = value;
                    OnPropertyChanged("Message");
                }
            }
            public double Length
            {
                get { return m_Length; }
                set
                {
                    m_Length = value;
                    OnPropertyChanged("Length");
                }
            }
            public double FileSize
            {
                get { return m_FileSize; }
                set
                {
                    m_FileSize = value;
                    OnPropertyChanged("FileSize");
                }
            }
            public string Checksum
            {
                get { return m_Checksum; }
                set
                {
                    m_Checksum = value;
                    OnPropertyChanged("Checksum");
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string info)
            {
                PropertyChangedEventHandler eh = PropertyChanged;
                if (eh != null)
                {
                    eh(this, new PropertyChangedEventArgs(info));
                }
            }
        }
        /// <summary>
        /// Static, so the static worker can add to it. The view, the size label and the merge step
        /// all read this same list.
        /// </summary>
        static List<VideoDupeFileInfo> m_AllDupeVideoFiles = new List<VideoDupeFileInfo>();
        static List<VideoFileInfo> m_AllVideoFiles = new List<VideoFileInfo>();
        VideoDupeFileInfo m_SelectedDupeFileInfo;
        /// <summary>
        /// Filled by the merge step and read by the move/delete step. It holds the paths of every
        /// entry that was merged into a kept copy.
        /// </summary>
        static List<string> m_FileToBeRemoved = new List<string>();

        /// <summary>
        /// Both service references and m_Instance are static, so creating the window rebinds the
        /// shared scanner state to this instance.
        /// </summary>
        public CheckDuplicateVideos(RemoteCatalogService.IVideoCatalogService video_catalog, RemoteCatalogAdminService.IVideoCatalogAdminService video_catalog_admin)
        {
            m_VideoCatalog = video_catalog;
            m_VideoCatalogAdmin = video_catalog_admin;

            // Remove all old paths 
            m_AllVideoFiles.Clear();

            InitializeComponent();
            m_Instance = this;

            _delegateMarshaller = DelegateMarshaler.Create();
        }

        /// <summary>
        /// The path must contain a backslash, because the folder is taken as everything before the
        /// last one. With none, LastIndexOf returns -1 and Substring(0, -1) throws.
        /// </summary>
        public static List<string> GetCompanionImages(string video_path)
        {
            // Find the companion images
            int last = video_path.LastIndexOf("\\");
            FAlphaFS.DirectoryInfo dir = new FAlphaFS.DirectoryInfo(video_path.Substring(0, last));
            bool first = true;
            var result = AddVideos.GetCompanionImagesFromFolder(dir, video_path, first, 0, false);
            return result;
        }
        /// <summary>
        /// Returns the stored paths of the catalog's companion images for a video, in the order the
        /// service returned them.
        /// </summary>
        static List<string> GetCatalogedCompanionImages(int video_id)
        {
            Collection<RemoteCatalogService.VideoCompanionImage> local_images = new Collection<RemoteCatalogService.VideoCompanionImage>(m_VideoCatalog.GetVideoCompanionImages(video_id));
            List<string> image_paths = new List<string>();
            foreach (RemoteCatalogService.VideoCompanionImage local_image in local_images)
            {
                image_paths.Add(local_image.Path);
            }
            return image_paths;
        }

        /// <summary>
        /// Cancels the token first, so parallel hashing stops, then asks the worker to stop. Errors
        /// are swallowed, so closing the window or finishing the wizard always continues.
        /// </summary>
        private void CancelScanner()
        {
            try
            {
                m_CancelSource?.Cancel();
                if (BackgroundVideoDupeScanner != null)
                {
                    BackgroundVideoDupeScanner.CancelAsync();
                    // Dropping the reference means a second call only cancels the token again.
                    BackgroundVideoDupeScanner = null;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Clearing Owner detaches the window from its owner before the scan is cancelled.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Owner = null;
            CancelScanner();
        }
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            CancelScanner();
        }
        private void OnFinish(object sender, RoutedEventArgs e)
        {
            CancelScanner();
        }

        private void OnSelectAllDupeVideos(object sender, RoutedEventArgs e)
        {
            // Detaching and reattaching ItemsSource makes the view rebuild its rows from the list
            // after the flags change.
            video_dupe_view.ItemsSource = null;
            foreach (VideoDupeFileInfo info in m_AllDupeVideoFiles)
            {
                info.Selected = true;
            }
            video_dupe_view.ItemsSource = m_AllDupeVideoFiles;
            UpdateDupeLabel();
        }

        private void OnSelectNoDupeVideos(object sender, RoutedEventArgs e)
        {
            video_dupe_view.ItemsSource = null;
            foreach (VideoDupeFileInfo info in m_AllDupeVideoFiles)
            {
                info.Selected = false;
            }
            video_dupe_view.ItemsSource = m_AllDupeVideoFiles;
            UpdateDupeLabel();
        }

        /// <summary>
        /// Doubles every single quote, for example "it's" becomes "it''s".
        /// </summary>
        private static string EscapeQuotes(string str)
        {
            return str.Replace("'", "''");
        }

        /// <summary>
        /// Wires up a fresh worker on each click, then awaits the catalog search on the UI thread
        /// before any scanning starts.
        /// </summary>
        private async void ScanDuplicateVideos(object sender, RoutedEventArgs e)
        {
            BackgroundVideoDupeScanner = new BackgroundWorker();
            BackgroundVideoDupeScanner.DoWork += bw_VideoDupeScannerUpdate;
            BackgroundVideoDupeScanner.RunWorkerCompleted += bw_VideoDupeScannerComplete;

            check_dupe_busy.IsBusy = true;

            // Retrieve all video files which are not deleted
            var query = new RemoteCatalogService.VideoQuery();

            RemoteCatalogService.VideoFileEntry[] local_videos = null;
            try
            {
                local_videos = await m_VideoCatalog.SearchVideosAsync(query);
            }
            catch (Exception exc)
            {
                // On an exception local_videos stays null, so the check below ends the scan.
                MessageBox.Show(exc.Message);
            }

            // If the search fails or returns nothing, the page is unlocked so the user can move on
            // without a scan.
            if(local_videos == null)
            {
                check_dupe_busy.IsBusy = false;
                Page1.NextButtonVisibility = WizardPageButtonVisibility.Visible;
                return;
            }

            video_dupe_progress.Minimum = 0;
            // The extra step keeps the bar below full while the first pass runs; the completion
            // handler sets it to Maximum.
            video_dupe_progress.Maximum = local_videos.Length + 1;
            video_dupe_progress.Value = 0;

            scan_duple_videos_label.Content = Application.Current.TryFindResource("Status_Scanning") as string ?? "Scanning...";

            // Remove all old paths 
            m_AllDupeVideoFiles.Clear();

            // A new source on every scan, so a cancel from an earlier run does not carry over.
            m_CancelSource = new CancellationTokenSource();
            BackgroundVideoDupeScanner.WorkerSupportsCancellation = true;
            // The entry array is passed as the worker argument; the worker reads it from
            // e.Argument.
            BackgroundVideoDupeScanner.RunWorkerAsync(local_videos);
        }
        /// <summary>
        /// Uses the SHA256 stored in the catalog when present. Otherwise it hashes the file, if it
        /// exists, and writes the result back to the catalog so later scans can skip the hash. A
        /// failed write is ignored, and the computed value is still returned. The result is null
        /// when hashing was cancelled, and the original null or empty value when the file is
        /// missing.
        /// </summary>
        static string EnsureChecksum(RemoteCatalogService.VideoFileEntry video, string path, CancellationToken token)
        {
            string checksum = video.SHA256;
            if (string.IsNullOrEmpty(checksum) && new FileInfo(path).Exists)
            {
                checksum = GetChecksum(path, token);
                if (checksum != null)
                {
                    try { m_VideoCatalog.SetVideoProperty(video.ID, "SHA256", checksum); } catch (Exception) { }
                }
            }
            return checksum;
        }
        /// <summary>
        /// Runs on the worker thread and does all matching there, adding results straight to
        /// m_AllDupeVideoFiles. Each stage shrinks the set the next, costlier stage has to read.
        /// The stages are size grouping, a first-block hash, a full hash for the remaining pairs,
        /// and then grouping by checksum. Cancellation is checked between stages and inside the
        /// parallel loops; a stop sets e.Cancel so the completion handler discards results.
        /// </summary>
        static void bw_VideoDupeScannerUpdate(object sender, DoWorkEventArgs e)
        {
            var videos = (RemoteCatalogService.VideoFileEntry[])e.Argument;
            var worker = sender as BackgroundWorker;

            // Quick-reject phase: group by (duration, file size)
            var sizeGroups = new Dictionary<(double, long), List<RemoteCatalogService.VideoFileEntry>>();
            var noInfoVideos = new List<RemoteCatalogService.VideoFileEntry>();

            foreach (var video in videos)
            {
                if (worker.CancellationPending) { e.Cancel = true; return; }
                // This progress tick runs once per catalog entry, which matches the bar's Maximum
                // set before the worker started.
                m_Instance._delegateMarshaller.Invoke<RemoteCatalogService.VideoFileEntry>(m_Instance.OnIncrementDupeVideoProgress, video);

                long file_size = 0;
                // A failure reading the size leaves it at zero, which sends the video to the
                // no-info list.
                try { file_size = video.FileSize; } catch (Exception) { }

                // Files with no recorded duration or size cannot be grouped safely, so they are
                // compared against everything later.
                if (video.LengthSeconds == 0.0 || file_size == 0)
                {
                    noInfoVideos.Add(video);
                    continue;
                }

                // Duration and size must both match exactly. For example, two entries at 120.0 s
                // and 524288000 bytes share a key, but 120.0 s with 524288001 bytes does not.
                var key = (video.LengthSeconds, file_size);
                if (!sizeGroups.ContainsKey(key))
                    sizeGroups[key] = new List<RemoteCatalogService.VideoFileEntry>();
                sizeGroups[key].Add(video);
            }

            // Identify candidates: size-groups with 2+ files, plus all no-info files
            var candidates = new List<List<RemoteCatalogService.VideoFileEntry>>();
            foreach (var group in sizeGroups.Values)
            {
                // A group with one member has no partner of equal duration and size, so it is
                // skipped unless no-info files force a wider probe below.
                if (group.Count >= 2)
                    candidates.Add(group);
            }

            // Build candidate file list for quick-probe
            var probeCandidates = new List<RemoteCatalogService.VideoFileEntry>();
            var seenIds = new HashSet<long>();
            foreach (var group in candidates)
            {
                foreach (var v in group)
                {
                    // seenIds keeps each video to a single probe even if it is reached from more
                    // than one list.
                    if (seenIds.Add(v.ID))
                        probeCandidates.Add(v);
                }
            }
            foreach (var v in noInfoVideos)
            {
                if (seenIds.Add(v.ID))
                    probeCandidates.Add(v);
            }

            // If no-info videos exist, they could match any group — probe everything to be safe
            if (noInfoVideos.Count > 0)
            {
                foreach (var kvp in sizeGroups)
                {
                    foreach (var v in kvp.Value)
                    {
                        if (seenIds.Add(v.ID))
                            probeCandidates.Add(v);
                    }
                }
            }

            // Quick-probe phase: read first 1MB of candidates to reject quickly
            string probeLabel = Application.Current.TryFindResource("Status_QuickReject") as string ?? "Quick comparison...";
            // Resets the bar to count the probe candidates, so the second stage shows its own 0..N
            // progress.
            m_Instance._delegateMarshaller.Invoke<int, string>(m_Instance.OnResetProgressForChecksums, probeCandidates.Count, probeLabel);

            var cancelToken = m_CancelSource.Token;
            var firstBlockChecksums = new ConcurrentDictionary<long, string>();

            // Hashes the first block of one file. A null result (unreadable or empty file) is
            // simply not stored, so that file can never match in later stages.
            void ComputeFirstBlockChecksum(RemoteCatalogService.VideoFileEntry video)
            {
                cancelToken.ThrowIfCancellationRequested();
                string path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false);
                string probe = GetFirstBlockChecksum(path);
                if (probe != null)
                    firstBlockChecksums[video.ID] = probe;
                // BeginInvoke is used for the per-file tick, so hashing threads need not wait on
                // the window.
                m_Instance._delegateMarshaller.BeginInvoke<string>(m_Instance.OnIncrementChecksumProgress, path);
            }

            string LookupFirstBlockChecksum(RemoteCatalogService.VideoFileEntry v)
            {
                // Missing IDs come back as null, which the comparisons below treat as no match.
                firstBlockChecksums.TryGetValue(v.ID, out string probe);
                return probe;
            }

            try
            {
                // Limits hashing to two files at a time, which bounds concurrent disk reads; the
                // token lets a cancel stop the loop.
                var probeOptions = new ParallelOptions { MaxDegreeOfParallelism = 2, CancellationToken = cancelToken };
                Parallel.ForEach(probeCandidates, probeOptions, ComputeFirstBlockChecksum);
            }
            catch (OperationCanceledException)
            {
                e.Cancel = true;
                return;
            }

            if (worker.CancellationPending) { e.Cancel = true; return; }

            // Within each size-group, find probe matches (potential dupes)
            var probeMatches = new List<(RemoteCatalogService.VideoFileEntry, RemoteCatalogService.VideoFileEntry)>();
            foreach (var group in candidates)
            {
                // Compares each unordered pair once: j starts at i + 1. A group of 4 gives 6
                // comparisons.
                for (int i = 0; i < group.Count; i++)
                {
                    string probeI = LookupFirstBlockChecksum(group[i]);
                    // Skipping a null probeI means a file without a probe never pairs. When probeJ
                    // is null it cannot equal a non-null probeI.
                    if (probeI == null) continue;
                    for (int j = i + 1; j < group.Count; j++)
                    {
                        string probeJ = LookupFirstBlockChecksum(group[j]);
                        if (probeI == probeJ)
                            probeMatches.Add((group[i], group[j]));
                    }
                }
            }

            // Check no-info videos against all size groups too
            foreach (var noInfo in noInfoVideos)
            {
                string noInfoProbe = LookupFirstBlockChecksum(noInfo);
                if (noInfoProbe == null) continue;
                // A no-info file is compared with every sized file, not just one group, because
                // its real duration and size are unknown.
                foreach (var kvp in sizeGroups)
                {
                    foreach (var other in kvp.Value)
                    {
                        string otherProbe = LookupFirstBlockChecksum(other);
                        if (noInfoProbe == otherProbe)
                            probeMatches.Add((noInfo, other));
                    }
                }
                // Also compare against other no-info videos
                foreach (var other in noInfoVideos)
                {
                    // Ordering by ID compares each no-info pair once and skips comparing a file
                    // with itself.
                    if (other.ID <= noInfo.ID) continue;
                    string otherProbe = LookupFirstBlockChecksum(other);
                    if (noInfoProbe == otherProbe)
                        probeMatches.Add((noInfo, other));
                }
            }

            // Only files in probe matches need full checksums
            var needFullChecksum = new HashSet<long>();
            // Files with a stored SHA256 are left out, because LookupChecksum reads that value
            // instead of rehashing.
            foreach (var (v1, v2) in probeMatches)
            {
                if (string.IsNullOrEmpty(v1.SHA256)) needFullChecksum.Add(v1.ID);
                if (string.IsNullOrEmpty(v2.SHA256)) needFullChecksum.Add(v2.ID);
            }

            // Build the list of files that actually need full hashing
            var filesToHash = new List<RemoteCatalogService.VideoFileEntry>();
            // Iterating probeCandidates rather than the set gives a list of entries with no
            // repeated IDs, ready for the parallel loop.
            foreach (var video in probeCandidates)
            {
                if (needFullChecksum.Contains(video.ID))
                    filesToHash.Add(video);
            }

            string hashLabel = Application.Current.TryFindResource("Status_ComputingChecksums") as string ?? "Computing checksums...";
            // Resets the bar a second time, now counting only the files that need a full hash.
            m_Instance._delegateMarshaller.Invoke<int, string>(m_Instance.OnResetProgressForChecksums, filesToHash.Count, hashLabel);

            var computedChecksums = new ConcurrentDictionary<long, string>();

            // An empty or null checksum, which happens when the file is missing or the hash was
            // cancelled, is not stored. That leaves the file unmatched.
            void ComputeFullChecksum(RemoteCatalogService.VideoFileEntry video)
            {
                cancelToken.ThrowIfCancellationRequested();
                string path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(video.FilePath, false);
                string checksum = EnsureChecksum(video, path, cancelToken);
                if (!string.IsNullOrEmpty(checksum))
                    computedChecksums[video.ID] = checksum;
                m_Instance._delegateMarshaller.BeginInvoke<string>(m_Instance.OnIncrementChecksumProgress, path);
            }

            // Prefers the catalog's stored SHA256 and falls back to the hash computed in this run.
            // The result is null when neither exists.
            string LookupChecksum(RemoteCatalogService.VideoFileEntry v)
            {
                if (!string.IsNullOrEmpty(v.SHA256))
                    return v.SHA256;
                computedChecksums.TryGetValue(v.ID, out string computed);
                return computed;
            }

            try
            {
                var hashOptions = new ParallelOptions { MaxDegreeOfParallelism = 2, CancellationToken = cancelToken };
                Parallel.ForEach(filesToHash, hashOptions, ComputeFullChecksum);
            }
            catch (OperationCanceledException)
            {
                e.Cancel = true;
                return;
            }

            if (worker.CancellationPending) { e.Cancel = true; return; }

            // Final matching using full checksums
            var checksumToDupe = new Dictionary<string, VideoDupeFileInfo>();

            // Adds a confirmed pair to the group for its checksum, creating the group on first
            // sight. The first file of the first pair becomes the group row, and later pairs only
            // add members whose IDs are not yet present. For example, pairs (A,B) then (A,C) with
            // one checksum give one row for A with entries A, B and C. A is only added once,
            // because its ID is already there.
            void RecordDuplicatePair(RemoteCatalogService.VideoFileEntry v1, RemoteCatalogService.VideoFileEntry v2, string checksum)
            {
                string video1_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(v1.FilePath, false);
                string video2_path = CloudStorage.m_GlobalCloudStorage.ConvertFromCloudPath(v2.FilePath, false);

                long v1FileSize = 0;
                try { v1FileSize = v1.FileSize; } catch (Exception) { }

                long v2FileSize = 0;
                try { v2FileSize = v2.FileSize; } catch (Exception) { }

                if (checksumToDupe.TryGetValue(checksum, out VideoDupeFileInfo info))
                {
                    VideoDupeFileInfo dupe_info1 = new VideoDupeFileInfo(v1.ID, video1_path, v1.LengthSeconds, v1FileSize, checksum, "");
                    VideoDupeFileInfo dupe_info2 = new VideoDupeFileInfo(v2.ID, video2_path, v2.LengthSeconds, v2FileSize, checksum, "");

                    bool found1 = false, found2 = false;
                    foreach (VideoDupeFileInfo.CDupeEntry existing_dupe in info.m_DupeEntries)
                    {
                        if (existing_dupe.Id == v1.ID) found1 = true;
                        if (existing_dupe.Id == v2.ID) found2 = true;
                    }
                    if (!found1)
                    {
                        // The row's message grows with each new member path appended after a
                        // comma.
                        info.Message += ", " + video1_path;
                        info.AddDupe(dupe_info1);
                    }
                    if (!found2)
                    {
                        info.Message += ", " + video2_path;
                        info.AddDupe(dupe_info2);
                    }
                }
                else
                {
                    VideoDupeFileInfo dupe_info1 = new VideoDupeFileInfo(v1.ID, video1_path, v1.LengthSeconds, v1FileSize, checksum, "");
                    VideoDupeFileInfo dupe_info2 = new VideoDupeFileInfo(v2.ID, video2_path, v2.LengthSeconds, v2FileSize, checksum, "");

                    // The localized format takes the second file's path as {0}; the text in the
                    // code is used when the resource is missing.
                    string dupe_with_message = Application.Current.TryFindResource("Message_DupeWith") as string ?? "Dupe with:{0}";
                    dupe_info1.Message = string.Format(dupe_with_message, video2_path);
                    dupe_info1.AddDupe(dupe_info2);

                    m_AllDupeVideoFiles.Add(dupe_info1);
                    checksumToDupe[checksum] = dupe_info1;
                }
            }

            foreach (var (v1, v2) in probeMatches)
            {
                string cs1 = LookupChecksum(v1);
                string cs2 = LookupChecksum(v2);
                // A null or empty checksum never counts as a match, even if both sides are empty.
                if (!string.IsNullOrEmpty(cs1) && cs1 == cs2)
                {
                    RecordDuplicatePair(v1, v2, cs1);
                }
            }
        }

        /// <summary>
        /// Hashes the whole file in 1 MB reads. The result is 64 uppercase hex characters, the
        /// SHA-256 hash with the dashes from BitConverter removed. It returns null as soon as
        /// cancellation is seen after a read. Errors opening or reading the file are not caught
        /// here, so they fail the worker and reach the completion handler as e.Error.
        /// </summary>
        static string GetChecksum(string file, CancellationToken token)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024))
            {
                var sha = SHA256.Create();
                byte[] buffer = new byte[1024 * 1024];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (token.IsCancellationRequested)
                        return null;
                    sha.TransformBlock(buffer, 0, read, null, 0);
                }
                // TransformFinalBlock with zero bytes closes the hash so sha.Hash can be read.
                sha.TransformFinalBlock(buffer, 0, 0);
                return BitConverter.ToString(sha.Hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Hashes whatever a single Read call returns, up to 1 MB. Any exception yields null, as
        /// does an empty file, so this helper never fails the scan.
        /// </summary>
        static string GetFirstBlockChecksum(string file)
        {
            try
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] buffer = new byte[1024 * 1024];
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0) return null;

                    var sha = SHA256.Create();
                    byte[] hash = sha.ComputeHash(buffer, 0, bytesRead);
                    return BitConverter.ToString(hash).Replace("-", string.Empty);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on the UI thread through the marshaler; shows the catalog path of the entry just
        /// grouped.
        /// </summary>
        public void OnIncrementDupeVideoProgress(RemoteCatalogService.VideoFileEntry video)
        {
            video_dupe_progress.Value += 1;
            scan_duple_videos_label.Content = video.FilePath;
        }
        /// <summary>
        /// Starts a new stage on the bar; the count is the number of files the coming parallel loop
        /// will tick.
        /// </summary>
        public void OnResetProgressForChecksums(int count, string label)
        {
            video_dupe_progress.Minimum = 0;
            video_dupe_progress.Maximum = count;
            video_dupe_progress.Value = 0;
            scan_duple_videos_label.Content = label;
        }
        /// <summary>
        /// Shows the local path of the file whose hash just finished; ticks can arrive in any order
        /// because two files hash at once.
        /// </summary>
        public void OnIncrementChecksumProgress(string path)
        {
            video_dupe_progress.Value += 1;
            scan_duple_videos_label.Content = path;
        }

        /// <summary>
        /// Chooses the wizard state from the results. With no groups, or no selected groups, only
        /// Finish is offered. Otherwise Next is shown with the selected size in whole megabytes.
        /// For example, two selected groups of 734003200 bytes each give 1468006400 / 1048576 =
        /// 1400. Only each group row's size counts, not one per extra copy.
        /// </summary>
        private void UpdateDupeLabel()
        {
            if (m_AllDupeVideoFiles.Count == 0)
            {
                scan_duple_videos_label.Content = (string)FindResource("DupeVideos_NoDupesFound");
                Page1.NextButtonVisibility = WizardPageButtonVisibility.Collapsed;
                Page1.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
                Page1.CanFinish = true;
            }
            else
            {
                long total_size = 0;
                foreach (VideoDupeFileInfo info in m_AllDupeVideoFiles)
                {
                    if (info.Selected)
                    {
                        total_size += (long)info.FileSize;
                    }
                }
                if (total_size == 0)
                {
                    scan_duple_videos_label.Content = (string)FindResource("DupeVideos_SelectRecords");
                    Page1.NextButtonVisibility = WizardPageButtonVisibility.Collapsed;
                    Page1.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
                    Page1.CanFinish = true;
                }
                else
                {
                    scan_duple_videos_label.Content = string.Format((string)FindResource("DupeVideos_ClickNextToClean"), total_size / 1048576);
                    Page1.NextButtonVisibility = WizardPageButtonVisibility.Visible;
                }
            }
        }

        private void bw_VideoDupeScannerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // Fills the bar whatever the outcome, since the worker's stage counts may not reach
            // Maximum.
            video_dupe_progress.Value = video_dupe_progress.Maximum;

            if (e.Error != null || e.Cancelled)
            {
                // A cancelled or failed scan may have left partial groups in the list, so the list
                // is emptied and nothing is shown.
                m_AllDupeVideoFiles.Clear();
                check_dupe_busy.IsBusy = false;
                if (e.Error != null)
                {
                    // GetBaseException shows the innermost error, for example an IOException from
                    // hashing rather than the exception that wraps it.
                    MessageBox.Show(e.Error.GetBaseException().Message);
                }
                Page1.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
                Page1.CanFinish = true;
                return;
            }

            // Results are bound only after a successful run, which means the worker had finished
            // adding to the list.
            video_dupe_view.ItemsSource = m_AllDupeVideoFiles;

            check_dupe_busy.IsBusy = false;
            Page1.Description = (string)FindResource("DupeVideos_ClickNextToMerge");
            Page1.Title = (string)FindResource("DupeVideos_ListOfDuplicates");
            UpdateDupeLabel();
        }

        /// <summary>
        /// For each selected group, asks the catalog to merge every non-kept entry into the kept
        /// one, one call at a time. Each merged entry's path is recorded for removal. An exception
        /// stops the loop, but the paths merged so far are still listed and Next is still shown.
        /// </summary>
        private async void OnMergeDupeVideosVideos(object sender, RoutedEventArgs e)
        {
            try
            {
                merge_dupe_files_busy.IsBusy = true;
                m_FileToBeRemoved.Clear();
                foreach (VideoDupeFileInfo dupe_keep_file in m_AllDupeVideoFiles)
                {
                    if (dupe_keep_file.Selected)
                    {
                        // The group's VideoFileID is the fallback; the loop below replaces it with
                        // the ID of the entry whose path matches the chosen Path.
                        long keep_id = dupe_keep_file.VideoFileID;
                        foreach (VideoDupeFileInfo.CDupeEntry keep_entry in dupe_keep_file.m_DupeEntries)
                        {
                            if (keep_entry.Path == dupe_keep_file.Path)
                            {
                                keep_id = keep_entry.Id;
                                break;
                            }
                        }
                        foreach (VideoDupeFileInfo.CDupeEntry entry in dupe_keep_file.m_DupeEntries)
                        {
                            // Entries are compared by path, so the kept file itself is never
                            // merged or listed for removal.
                            if (dupe_keep_file.Path != entry.Path)
                            {
                                long id = entry.Id;
                                await m_VideoCatalog.MergeVideoAsync(id, keep_id);
                                m_FileToBeRemoved.Add(entry.Path);
                            }
                        }
                    }
                }
                merge_status.Content = (string)FindResource("DupeVideos_MergedClickNext");
            }
            catch (Exception exc)
            {
                string caption = Application.Current.TryFindResource("Dialog_VideoMerge_Title") as string ?? "Video Merge";
                MessageBox.Show(exc.Message, caption);
            }
            files_to_be_removed.ItemsSource = m_FileToBeRemoved;
            merge_dupe_files_busy.IsBusy = false;
            Merge.NextButtonVisibility = WizardPageButtonVisibility.Visible;

        }

        private void OnPostMergeDeleteVideos(object sender, RoutedEventArgs e)
        {
            remove_dupe_files_busy.IsBusy = true;
            // Moves each merged file into the chosen folder when "move" is checked, otherwise
            // deletes it. On a per-file failure the user can continue or cancel. Cancel returns at
            // once and leaves the remaining files untouched.
            if (process_move.IsChecked == true)
            {
                try
                {
                    foreach (string remove_file_path in m_FileToBeRemoved)
                    {
                        string move_to_path = "";
                        try
                        {
                            // The substring keeps the leading backslash, so "D:\v\a.mp4" gives
                            // "\a.mp4", and with target folder "E:\dupes" the target is
                            // "E:\dupes\a.mp4".
                            string file_name = remove_file_path.Substring(remove_file_path.LastIndexOf("\\"));
                            move_to_path = target_folder.Text.Trim() + file_name;
                            FAlphaFS.File.Move(remove_file_path, move_to_path);
                        }
                        catch (Exception exc)
                        {
                            string move_caption = Application.Current.TryFindResource("Dialog_FailedMove_Title") as string ?? "Failed to Move";
                            // The localized format takes the source path, the target path and the
                            // error text as {0}, {1} and {2}.
                            if (MessageBox.Show(string.Format(Application.Current.TryFindResource("Dialog_FailedMoveFile_Message") as string ?? "Failed to move {0} to {1}\n{2}\nSelect cancel to stop moving files",
                                remove_file_path, move_to_path, exc.Message), move_caption, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                            {
                                remove_dupe_files_busy.IsBusy = false;
                                LastPage.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
                                Page1.CanFinish = true;
                                return;
                            }
                        }
                    }
                    merge_post_status.Content = (string)FindResource("DupeVideos_FilesMoved");
                }
                catch (Exception exc)
                {
                    string move_caption = Application.Current.TryFindResource("Dialog_VideoMove_Title") as string ?? "Video move";
                    MessageBox.Show(exc.Message, move_caption);
                }
            }
            else
            {
                try
                {
                    foreach (string remove_file_path in m_FileToBeRemoved)
                    {
                        try
                        {
                            FAlphaFS.File.Delete(remove_file_path);
                        }
                        catch (Exception exc)
                        {
                            string delete_caption = Application.Current.TryFindResource("Dialog_FailedDelete_Title") as string ?? "Failed to delete";
                            // The localized format takes the file path as {0} and the error text
                            // as {1}.
                            if (MessageBox.Show(string.Format(Application.Current.TryFindResource("Dialog_FailedDeleteFile_Message") as string ?? "Failed to delete {0}\n{1}\nSelect cancel to stop deleting", remove_file_path, exc.Message), delete_caption,
                                MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                            {
                                remove_dupe_files_busy.IsBusy = false;
                                LastPage.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
                                Page1.CanFinish = true;
                                return;
                            }
                        }
                    }
                    merge_post_status.Content = (string)FindResource("DupeVideos_FilesDeleted");
                }
                catch (Exception exc)
                {
                    string delete_caption = Application.Current.TryFindResource("Dialog_VideoDelete_Title") as string ?? "Video delete";
                    MessageBox.Show(exc.Message, delete_caption);
                }

            }
            // Reached after all files were processed or after an outer error; either way the
            // wizard can now finish.
            remove_dupe_files_busy.IsBusy = false;
            LastPage.FinishButtonVisibility = WizardPageButtonVisibility.Visible;
            Page1.CanFinish = true;
        }

        /// <summary>
        /// Choosing an entry in a group's inner list sets it Selected, which makes it the kept copy
        /// and deselects the others in that group.
        /// </summary>
        private void DupeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (VideoDupeFileInfo.CDupeEntry added_item in e.AddedItems)
            {
                if (added_item != null)
                { 
                    added_item.Selected = true;
                }
            }
        }
        private void OnVideoDupeViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox cb = (ListBox)sender;
            // SelectedItem is null when the selection is cleared, so the field can be null.
            m_SelectedDupeFileInfo = (VideoDupeFileInfo)cb.SelectedItem;
        }

        /// <summary>
        /// Rechecks the selected size whenever a group's check box changes, so the label and Next
        /// button stay in step.
        /// </summary>
        private void OnCheckChange(object sender, RoutedEventArgs e)
        {
            UpdateDupeLabel();
        }

        /// <summary>
        /// A catalog video with its companion image paths; Selected starts true, and NofCompanions
        /// is read live from the list.
        /// </summary>
        class VideoFileInfo : INotifyPropertyChanged
        {
            public VideoFileInfo(int video_file_id, string video_path)
            {
                Selected = true;
                VideoFileID = video_file_id;
                m_VideoPath = video_path;
                // The list is created here and never replaced by this class, so NofCompanions
                // never reads a null list.
                m_CompanionImages = new List<string>();
            }
            bool m_Selected;
            public bool Selected
            {
                get { return m_Selected; }
                set
                {
                    m_Selected = value;
                    OnPropertyChanged("Selected");
                }
            }
            public int VideoFileID { get; set; }
            string m_VideoPath;
            public string Path
            {
                get { return m_VideoPath; }
                set
                {
                    m_VideoPath = value;
                    OnPropertyChanged("Path");
                }
            }
            string m_Message;
            public string Message
            {
                get { return m_Message; }
                set
                {
                    m_Message = value;
                    OnPropertyChanged("Message");
                }
            }
            public List<string> m_CompanionImages;
            public int NofCompanions
            {
                get { return m_CompanionImages.Count; }
            }
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string info)
            {
                PropertyChangedEventHandler eh = PropertyChanged;
                if (eh != null)
                {
                    eh(this, new PropertyChangedEventArgs(info));
                }
            }
        }

        private void OnPickFolder(object sender, RoutedEventArgs e)
        {
            // A single-folder picker; the chosen path goes into target_folder, which the move step
            // uses as the destination.
            var dlg = new CommonOpenFileDialog();
            dlg.Title = (string)FindResource("DupeVideos_SelectFolder");
            dlg.IsFolderPicker = true;
            dlg.RestoreDirectory = false;
            dlg.AddToMostRecentlyUsedList = false;
            dlg.AllowNonFileSystemItems = false;
            dlg.EnsureFileExists = true;
            dlg.EnsurePathExists = true;
            dlg.EnsureReadOnly = true;
            dlg.EnsureValidNames = true;
            dlg.Multiselect = false;
            dlg.ShowPlacesList = true;

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                target_folder.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// With move selected and no target folder entered, the wizard is sent back to Page1 so a
        /// folder can be chosen before any file is moved.
        /// </summary>
        private void LeaveScanPage(object sender, RoutedEventArgs e)
        {
            if (process_move.IsChecked == true)
            {
                if (target_folder.Text.Trim() == "")
                {
                    wizard.CurrentPage = Page1;
                    return;
                }
            }
        }
    }
}
