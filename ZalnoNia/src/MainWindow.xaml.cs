/*
 * Defines helper types nested inside the main window. A video clip subclass loads its title,
 * rating and file size from the catalog service the first time one of them is read, and it raises
 * change notifications for playback and thumbnail state so bound views refresh. Small holder
 * classes carry thumbnail size counts, a previous selection, capture parameters and layout
 * settings. A browser tab view model wraps CefSharp browser controls. A COM-visible scripting
 * helper forwards new-project and open-project calls to the window through its static m_MainWindow
 * reference.
 */
using ShellBrowser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalnoNia.RemoteCatalogService;
using VideoCatalogService;
using VideoClip = ZalnoNia.RemoteCatalogService.VideoClip;
using VideoFileEntry = ZalnoNia.RemoteCatalogService.VideoFileEntry;
using IVideoCatalogService = ZalnoNia.RemoteCatalogService.IVideoCatalogService;
using VideoCatalogService.FaceRecognition;
using VideoCatalogService.SceneClassification;
using VideoPlayer;
using DTS = DotNetProjects.Wpf.DataGrid.ToolKit;        
using VCFileInfoService;
using AvalonDock.Layout.Serialization;
using AvalonDock.Layout;
using AvalonDock;
using System.Windows.Threading;
using System.Collections.Concurrent;

using VideoExport;
using MetadataExtractor;

using static ZalnoNia.UtilsNetCore;
using System.Text.Json;
using System.ComponentModel;
using CefSharp.Wpf;
using ShellBrowser.Core;
using StringLabel;
using DiffFileList;

using file_info_service = VCFileInfoService.FileInfoService;
using System.Net.Http.Json;
using CefSharp;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Process = System.Diagnostics.Process;
using ShellBrowser.Web;
using static System.Math;
using GalleryBox;
using TabControl = AvalonDock.Controls.TabControlEx;
using System.Windows.Automation.Peers;
using System.Net.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Win32;
using System.Windows.Markup;
using FvcLicensing;
using System.Windows.Media.TextFormatting;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public partial class ExtendedVideoClip : VideoClip
        {
           /// <summary>
           /// Computed from the cut mark: 0.5 when the clip is marked for cut, 1.0 otherwise. It
           /// has no backing field, so SetMarkedForCut must raise the change notification for it.
           /// </summary>
           public double Opacity 
            { 
                get 
                { 
                    if (m_IsMarkedForCut) 
                        return 0.5; 
                    else 
                        return 1.0; 
                } 
            }

            public void SetMarkedForCut(bool marked)
            {
                m_IsMarkedForCut = marked;
                // Raises the notification under the name "Opacity", not the flag's name, because
                // bindings read the derived Opacity value and would otherwise keep the old
                // transparency.
                RaisePropertyChanged("Opacity");
            }

            /// <summary>
            /// Reads the catalog entry for VideoFileID and fills all three cached fields in one
            /// call, so whichever getter triggers it also loads the other two. If GetVideoCatalog
            /// returns null, the fields keep their sentinel values and the next getter read tries
            /// again.
            /// </summary>
            void InitFromCatalog()
            {
                IVideoCatalogService catalog = m_MainWindow.GetVideoCatalog();
                if (catalog != null)
                {
                    VideoFileEntry entry = catalog.GetVideoFileEntry(VideoFileID);
                    m_Filename = entry.Title;
                    m_Rating = entry.Rating;
                    m_FileSize = entry.FileSize;
                }
            }

            public int Rating
            {
                get
                {
                    // -2 is the "not yet loaded" marker for the rating. Any other value, including
                    // -1, is returned as it stands without asking the catalog.
                    if (m_Rating == -2)
                        InitFromCatalog();
                    return m_Rating;
                }
            }

            public string Filename 
            { 
                get 
                { 
                    // A null name means not yet loaded. If the catalog's Title is itself null,
                    // every read queries the catalog again.
                    if (m_Filename == null)
                        InitFromCatalog();
                    return m_Filename; 
                } 
            } 

            public long FileSize
            {
                get
                {
                    // -1 is the "not yet loaded" marker for the size. Each of the three fields
                    // uses its own sentinel, so the checks are independent.
                    if (m_FileSize == -1)
                        InitFromCatalog();
                    return m_FileSize;
                }
            }

            /// <summary>
            /// Converts a playback position into a whole percentage of the clip's span between
            /// StartTime and EndTime.
            /// </summary>
            public void SetProgress(double time_ms)
            {
                double duration = EndTime - StartTime;                
                // For example, StartTime 1000, EndTime 5000 and time_ms 3000 give 100 * (2000 /
                // 4000) = 50. The int cast truncates toward zero, so 49.9 becomes 49. Positions
                // before StartTime or after EndTime produce values below 0 or above 100, since
                // nothing clamps the result.
                Progress = (int)(100.0 * ((time_ms - StartTime)/duration));
            }

            public int Progress
            {
                get { return m_Progress;  }
                set { 
                    m_Progress = value;
                    // Notifies on every assignment, even when the value is unchanged, so a
                    // progress bar re-reads the value at each playback update.
                    RaisePropertyChanged("Progress");
                }
            }

            /// <summary>
            /// Duration, Timecode, Playing, the two thumbnail IDs and TimecodeStart all follow the
            /// same pattern: store the value, then notify under the property's own name so bound
            /// controls update.
            /// </summary>
            public double Duration
            {
                get { return m_Duration; }
                set
                {
                    m_Duration = value;
                    RaisePropertyChanged("Duration");
                }
            }

            public double Timecode
            {
                get { return m_Timecode; }
                set
                {
                    m_Timecode = value;
                    RaisePropertyChanged("Timecode");
                }
            }

            public bool Playing
            {
                get { return m_Playing; }
                set
                {
                    m_Playing = value;
                    RaisePropertyChanged("Playing");
                }
            }

            public long StartThumbID
            {
                get { return m_StartThumbID; }
                set
                {
                    m_StartThumbID = value;
                    RaisePropertyChanged("StartThumbID");
                }
            }

            public long EndThumbID
            {
                get { return m_EndThumbID; }
                set
                {
                    m_EndThumbID = value;
                    RaisePropertyChanged("EndThumbID");
                }
            }

            public string TimecodeStart
            {
                get { return m_TimecodeStart; }
                set
                {
                    m_TimecodeStart = value;
                    RaisePropertyChanged("TimecodeStart");
                }
            }

        }

        /// <summary>
        /// Plain counters for a thumbnail's pixel width and height and an item count. All three
        /// start at zero.
        /// </summary>
        public class CThumbImageSize
        {
            public long Width = 0;
            public long Height = 0;
            public long NofItems = 0;
        }

        /// <summary>
        /// Holds what was selected before thumbnail bindings are rebuilt. A previous index of -1
        /// follows the WPF convention for no selection.
        /// </summary>
        private class SUpdateThumbnailBindingsContext
        {
            public List<long> m_PrevSelectedItems;
            public int m_PrevSelectedIndex = -1;
        }

        /// <summary>
        /// Groups the video ID, the playback position and the target file path for a single frame
        /// capture.
        /// </summary>
        public class CaptureContext
        {
            public long video_id;
            public double current_video_play_pos;
            public string output_file;
        }

        /// <summary>
        /// A bag of public get/set properties with a parameterless constructor. Values not set in
        /// the constructor take the type defaults: null strings and collections, 0 numbers, false
        /// flags, and the first enum member (Ascending, Normal).
        /// </summary>
        public class LayoutSettings
        {
            public string CatalogFile { get; set; }
            public long SelectedVideoID { get; set; }
            public int SelectedVideoIndex { get; set; }
            public string SearchText { get; set; }

            public string SceneSearchQuery { get; set; }

            public Collection<SortDescription> VideoSortOrder { get; set; }
            public string VideoSortColumn { get; set; }
            public string BinsSortColumn { get; set; }
            public ListSortDirection VideoSortDirection { get; set; }
            public ListSortDirection BinsSortDirection { get; set; }

            public Collection<VideoColumn> Columns { get; set; }
            public Collection<VideoColumn> BinsColumns { get; set; }


            public string VideoViewType { get; set; }
            public string VideoWallViewType { get; set; }
            public double NewActorDlgPosLeft { get; set; }
            public double NewActorDlgPosTop { get; set; }

            public double MainWindowWidth { get; set; }
            public double MainWindowHeight { get; set; }
            public double MainWindowLeft { get; set; }
            public double MainWindowTop { get; set; }

            public WindowState MainWindowState { get; set; }
            public string MainWindowDeviceName { get; set; }


            public bool IsActorFilterExpanded { get; set; }
            public bool ActionCommonExpanded { get; set; }
            public bool ActionCustomExpanded { get; set; }

            public bool IsSearchContentExpanded { get; set; }
            public bool IsSearchVideoKeywordsExpanded { get; set; }
            public bool IsSearchVideoExcludeKeywordsExpanded { get; set; }
            public bool IsTranscriptExpanded { get; set; }
            public bool IsSearchCastExpanded { get; set; }
            public bool IsSearchArchiveExpanded { get; set; }
            public bool IsSearchSceneExpanded { get; set; }
            public bool IsExtendedPropertiesExpanded { get; set; }

            public bool IsSearchContentVisible { get; set; }
            public bool IsSearchVideoKeywordsVisible { get; set; }
            public bool IsSearchVideoExcludeKeywordsVisible { get; set; }
            public bool IsTranscriptVisible { get; set; }
            public bool IsSearchCastVisible { get; set; }
            public bool IsSearchArchiveVisible { get; set; }
            public bool IsSearchSceneVisible { get; set; }
            public bool IsExtendedPropertiesVisible { get; set; }

            public bool IsKeywordSearchListChecked { get; set; }
            public bool IsKeywordSearchTreeChecked { get; set; }

            public string CurrentPlaylistView { get; set; }
            public double ThumbScale { get; set; }

            public bool DetailExtendedPropertiesExpanded { get; set; }
            public bool DetailExtendedThumbPropertiesExpanded { get; set; }

            /// <summary>
            /// Sets defaults that differ from the type defaults. Every search panel and the
            /// extended properties section start visible. List mode is checked and tree mode is
            /// not. Thumbnails start at a scale of 1.0, and both detail sections start expanded.
            /// </summary>
            public LayoutSettings()
            {
                this.IsSearchContentVisible = true;
                this.IsSearchVideoKeywordsVisible = true;
                this.IsSearchVideoExcludeKeywordsVisible = true;
                this.IsTranscriptVisible = true;
                this.IsSearchCastVisible = true;
                this.IsSearchArchiveVisible = true;
                this.IsSearchSceneVisible = true;
                this.IsExtendedPropertiesVisible = true;

                this.IsKeywordSearchListChecked = true;
                this.IsKeywordSearchTreeChecked = false;

                this.ThumbScale = 1.0;
                this.DetailExtendedPropertiesExpanded = true;
                this.DetailExtendedThumbPropertiesExpanded = true;
            }
        };

        /// <summary>
        /// View model for a single browser tab. Each property setter raises PropertyChanged so the
        /// tab header's title, loading indicator, icon and tooltip follow the browser.
        /// </summary>
        public class WebBrowserTab : INotifyPropertyChanged
        {
            public string Title
            {
                get { return m_Title; }
                set
                {
                    m_Title = value;
                    OnPropertyChanged("Title");
                }
            }

            public bool IsLoading
            {
                get { return m_IsLoading; }
                set
                {
                    m_IsLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }

            public object FavIcon
            {
                get { return m_FavIcon; }
                set
                {
                    m_FavIcon = value;
                    OnPropertyChanged("FavIcon");
                }
            }

            public string ToolTip
            {
                get { return m_ToolTip; }
                set
                {
                    m_ToolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }

            public BrowserControls Browser { get; set; }

            /// <summary>
            /// m_Title, m_IsLoading and m_ToolTip are public fields, and writing them directly
            /// skips the change notification that the matching property raises. m_FavIcon is
            /// private.
            /// </summary>
            public string m_Title;
            public bool m_IsLoading;
            object m_FavIcon;
            public string m_ToolTip;

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string info)
            {
                // The null-conditional call makes this a no-op when no handler is attached.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            }

            /// <summary>
            /// Lets a caller match a CefSharp IBrowser to its tab by comparing it with the browser
            /// behind this tab's control using ==.
            /// </summary>
            public bool IsBrowser(IBrowser browser)
            {
                if (Browser.GetBrowserControl().GetBrowser() == browser)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// ComVisible exposes this class to COM so a script host can call its public methods. Each
        /// method forwards to the window instance held in MainWindow.m_MainWindow.
        /// </summary>
        [ComVisible(true)]
        public class ScriptingHelper
        {
            public void NewProject()
            {
                // Does nothing when the window reference has not been set.
                if (MainWindow.m_MainWindow != null)
                    MainWindow.m_MainWindow.OnNewProject();
            }

            /// <summary>
            /// Being async void, it returns to the COM caller at the first incomplete await. An
            /// exception from OnOpenProject surfaces on the captured context instead of reaching
            /// the caller.
            /// </summary>
            public async void OpenProject()
            {
                await MainWindow.m_MainWindow.OnOpenProject();
            }
        }

    }
}
