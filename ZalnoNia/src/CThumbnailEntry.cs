using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZalnoNia
{
    // just hold bitmaps and required codec keywords
    public class CThumbnailEntry : INotifyPropertyChanged
    {
        /// <summary>
        /// The ID is the change key for CopyFrom: image data and stream are only copied when it
        /// differs, so two entries with equal IDs keep their own image.
        /// </summary>
        private long m_ID = 0;                  // unique id (same as frame time asuming  only one frame per sec)
        private bool m_InClipRange;            // true if in clip range
        private long m_VideoFileID = 0;         // id of video for which this thumbnail refers to
        private double m_FrameTimeS = 0.0;      // frame time, in seconds
        private string m_Keyword;               // blur_score or similar
        private bool m_IsVisible;               // only used in fast render mode
        private long m_Width = 0;
        private long m_Height = 0;
        private byte[] m_Image = null;
        private MemoryStream m_ImageStream = null;

        /// <summary>
        /// The finalizer releases a stream that was never replaced; CopyFrom gives each entry its
        /// own copy of the stream.
        /// </summary>
        ~CThumbnailEntry()
        {
            if (m_ImageStream != null)
            {
                m_ImageStream.Dispose();
            }
        }
        public long ID
        {
            get { return m_ID; }
            set { m_ID = value; OnPropertyChanged("ID"); }
        }
        public bool InClipRange
        {
            get { return m_InClipRange; }
            set { m_InClipRange = value; OnPropertyChanged("InClipRange"); }
        }

        private string m_Title = "";

        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; OnPropertyChanged("Title"); }
        }

        public long VideoFileID
        {
            // returns unique video file ID for which this entry refers to
            set { m_VideoFileID = value; OnPropertyChanged("VideoFileID"); }
            get { return m_VideoFileID; }
        }
        public double FrameTimeS
        {
            // returns time in video for which this thumbnail refers to
            set { m_FrameTimeS = value; OnPropertyChanged("FrameTimeS"); }
            get { return m_FrameTimeS; }
        }
        public string Keyword
        {
            // returns keyword that this thumbnail was created to illustrate, e.g. "blur_score"
            set { m_Keyword = value; OnPropertyChanged("Keyword"); }
            get { return m_Keyword; }
        }
        public bool IsVisible
        {
            // returns true if frame is visible  -- used for when rendering clips 
            set { m_IsVisible = value; OnPropertyChanged("IsVisible"); }
            get { return m_IsVisible; }
        }
        public long Width
        {
            // returns width original image
            set { m_Width = value; OnPropertyChanged("Width"); }
            get { return m_Width; }
        }
        public long Height
        {
            // returns height of original image
            set { m_Height = value; OnPropertyChanged("Height"); }
            get { return m_Height; }
        }
        public byte[] Image
        {
            // returns bitmap corresponding to keyword/value pair (if any)
            get { return m_Image; }
            set { m_Image = value; OnPropertyChanged("Image"); }
        }
        public MemoryStream ImageStream
        {
            // returns bitmap corresponding to keyword/value pair (if any)
            get { return m_ImageStream; }
            // Assigning a new stream disposes the old one first, so a caller must not keep using a
            // stream after replacing it here, and assigning the same stream again disposes it.
            set { if (m_ImageStream != null) m_ImageStream.Dispose();  m_ImageStream = value; OnPropertyChanged("ImageStream"); }
        }

        /// <summary>
        /// Each read builds a new BitmapImage from the application's packed placeholder resource,
        /// so bindings never share an instance.
        /// </summary>
        public BitmapImage Result
        {
            // returns the placeholder image shown while loading
            get { return new BitmapImage(new Uri("pack://application:,,,/video_loading.jpg")); }
        }

        public  event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a listener is attached; every setter calls this even if the value is
        /// unchanged, which is why CopyFrom compares before assigning.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Copies a catalog service entry, raising change events only for fields that differ.
        /// IsVisible, InClipRange and Title are left untouched.
        /// </summary>
        public void CopyFrom(ZalnoNia.RemoteCatalogService.ThumbnailEntry src)
        {
            if (this.ID != src.ID)
            {
                Image = src.Image;
                ID = src.ID;
                // The cached stream belongs to the previous image, so it is dropped whenever the
                // ID changes.
                ImageStream = null;
            }
            if (VideoFileID != src.VideoFileID)
            {
                VideoFileID = src.VideoFileID;
            }
            if (this.FrameTimeS != src.FrameTimeS)
            {
                this.FrameTimeS = src.FrameTimeS;
            }
            if (this.Keyword != src.Keyword)
            {
                this.Keyword = src.Keyword;
            }
            if (this.Width != src.Width)
            {
                this.Width = src.Width;
            }
            if (this.Height != src.Height)
            {
                this.Height = src.Height;
            }
        }
        /// <summary>
        /// Copies another record, including IsVisible. The stream is copied, so each entry can
        /// dispose its own stream without affecting the other.
        /// </summary>
        public void CopyFrom(CThumbnailEntry src)
        {
            if (this.ID!=src.ID)
            {
                Image = src.Image;
                // The setter on the next assignment disposes the old stream as well, so the old
                // stream is disposed twice; MemoryStream tolerates repeated Dispose.
                if (ImageStream!=null)
                {
                    m_ImageStream.Dispose();
                }
                ImageStream = CloneStream(src.ImageStream);
                ID = src.ID;
            }
            if (VideoFileID != src.VideoFileID)
            {
                VideoFileID = src.VideoFileID;
            }
            if (this.FrameTimeS != src.FrameTimeS)
            {
                this.FrameTimeS = src.FrameTimeS;
            }
            if (IsVisible != src.IsVisible)
            {
                IsVisible = src.IsVisible;
            }
            if (this.Keyword != src.Keyword)
            {
                this.Keyword = src.Keyword;
            }
            if (this.Width != src.Width)
            {
                this.Width = src.Width;
            }
            if (this.Height != src.Height)
            {
                this.Height = src.Height;
            }
        }

        private static MemoryStream CloneStream(MemoryStream s)
        {
            if (s == null) return null;
            byte[] data = s.ToArray();
            MemoryStream copy = new MemoryStream();
            copy.Write(data, 0, data.Length);
            copy.Position = s.Position;
            return copy;
        }
    }
}
