/*
 * Holds the data kept for one video: its path, title, size, rating, tags, captured images, capture
 * destination and output file. Only OutFile, FullvideoPath and CapturedImages raise
 * PropertyChanged when set. Every other property, and the public m_CaptureTo field, changes
 * without notice, so bound views see only those three. XmlSerializer rebuilds an entry through the
 * parameterless constructor, and it skips CapturedImages and TranscriptionSegments.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
namespace ZalnoNia;

public class VideoEntry : INotifyPropertyChanged
{
    private string m_FullvideoPath;
    private ObservableCollection<VideoScreen.CapturedImage> m_CapturedImages;
    /// <summary>
    /// Destination for frames captured from this video; every constructor except copying starts it
    /// at ECaptureToCatalog.
    /// </summary>
    public enum VE_CAPTURETO
    {
        ECaptureToCatalog,
        ECaptureToFile,
        ECaptureToPreview
    };

    public VideoEntry.VE_CAPTURETO m_CaptureTo;
    private string m_OutFile;

    // Copy constructor
    //
    public VideoEntry(VideoEntry src)
    {
        m_CapturedImages = src.m_CapturedImages;
        this.SaveSingleFrameAt = src.SaveSingleFrameAt;
        m_OutFile = src.m_OutFile;
        this.Title = src.Title;
        this.FileSize = src.FileSize;
        this.VideoID = src.VideoID;
        this.IV = src.IV;
        m_CaptureTo = src.m_CaptureTo;
        m_FullvideoPath = src.m_FullvideoPath;
        this.Rating = src.Rating;
        this.Link = src.Link;
        this.Description = src.Description;
        this.ActorList = src.ActorList;
        this.Genre = src.Genre;
        this.TagList = src.TagList;
        this.Length = src.Length;
        this.Error = src.Error;
        this.Encrypted = src.Encrypted;
        this.Settings = src.Settings; 
        this.TranscriptionSegments = src.TranscriptionSegments;
    }

    // Default constructor.
    //
    public VideoEntry()
    {
        // FullvideoPath, Link, Description, TagList and ActorList stay null here.
        m_CapturedImages = new ObservableCollection<VideoScreen.CapturedImage>();
        this.SaveSingleFrameAt = -1;
        m_OutFile = null;
        this.Title = null;
        this.FileSize = 0;
        this.Rating = -1;
        this.VideoID = -1;
        this.IV = null;
        m_CaptureTo = VE_CAPTURETO.ECaptureToCatalog;
    }

    /// <summary>
    /// Same set-up as the default constructor plus a path and title; VideoID and SaveSingleFrameAt
    /// stay -1.
    /// </summary>
    public VideoEntry(string video_path, string title)
    {
        this.m_FullvideoPath = video_path;
        this.Title = title;
        this.m_CapturedImages = new ObservableCollection< VideoScreen.CapturedImage > ();
        this.SaveSingleFrameAt = -1;
        this.m_OutFile = null;
        this.FileSize = 0;
        this.Rating = -1;
        this.VideoID = -1;
        this.IV = null;
        this.m_CaptureTo = VE_CAPTURETO.ECaptureToCatalog;
    }

    /// <summary>
    /// Same set-up with an id and a frame offset instead of a title, which stays null.
    /// </summary>
    public VideoEntry(long video_id, string video_path, double save_at_offset)
    {
        this.m_FullvideoPath = video_path;
        this.Title = null;
        this.m_CapturedImages = new ObservableCollection<VideoScreen.CapturedImage>();
        this.SaveSingleFrameAt = save_at_offset;
        this.m_OutFile = null;
        this.FileSize = 0;
        this.Rating = -1;
        this.VideoID = video_id;
        this.IV = null;
        this.m_CaptureTo = VE_CAPTURETO.ECaptureToCatalog;
    }

    public string OutFile
    {
        get
        {
            return this.m_OutFile;
        }
        set
        {
            this.m_OutFile = value;
            OnPropertyChanged("OutFile");
        }
    }

    public string FullvideoPath
    {
        get
        {
            return this.m_FullvideoPath;
        }
        set
        {
            this.m_FullvideoPath = value;
            OnPropertyChanged("FullvideoPath");
        }
    }

    /// <summary>
    /// Because XmlSerializer skips this, captured images do not survive a save and reload; a
    /// reloaded entry gets the empty collection made by the parameterless constructor.
    /// </summary>
    [XmlIgnoreAttribute]
    public ObservableCollection< VideoScreen.CapturedImage > CapturedImages
    {
        get
        {
            return this.m_CapturedImages;
        }
        set
        {
            this.m_CapturedImages = value;
            OnPropertyChanged("CapturedImages");
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the event only when a handler is attached; info is the property name that bound views
    /// match against.
    /// </summary>
    private void OnPropertyChanged(string info)
    {
        if (PropertyChanged != null)
        {
           PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

    public long VideoID{ get; set; }

    public int Rating{ get; set; }

    public string Link{ get; set; }

    public string Description{ get; set; }

    public List< int > ActorList{ get; set; }

    public int Genre{ get; set; }

    public List< string > TagList { get; set; }

    /// <summary>
    /// Joins TagList with ", ", e.g. ["a","b"] gives "a, b". Gives "" if TagList is null, which it is
    /// after every constructor except copying. Empty tag strings add no separator, since the check
    /// tests the text built so far.
    /// </summary>
    public string Tags
    {
        get
        {
            string tags = "";
            foreach (string tag in this.TagList ?? new List<string>())
            {
                if (tags != "")
                {
                    tags += ", ";
                }
                tags += tag;
            }
            return tags;
        }
    }

    public double Length{ get; set; }

    public string Error{ get; set; }

    public long FileSize{ get; set; }

    public string Encrypted { get; set; }

    public string Title { get; set; }

    public byte[] IV { get; set; }

    public VideoScreen.IndexSettings Settings { get; set; }
    /// <summary>
    /// Set from save_at_offset by the three-argument constructor and to -1 by the other non-copying
    /// constructors.
    /// </summary>
    public double SaveSingleFrameAt { get; set; }

    [XmlIgnoreAttribute]
    public ZalnoNia.RemoteVideoIndexer.TranscriptionSegment[] TranscriptionSegments { get; set; }
}
