/*
 * Describes one companion, actor or cover image: its catalog ID, path, tooltip and cover flags.
 * The thumbnail size is shared by all instances.
 */
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Shapes;

namespace ZalnoNia
{
  /// <summary>
  /// A class to hold companion image info
  /// </summary>
  public class SImageInfo : INotifyPropertyChanged
  {
    /// <summary>
    /// Both ThumbWidth and ThumbHeight return this value, so thumbnails are square.
    /// </summary>
    public static long m_ThumbnailSize = 128;

    public SImageInfo()
    {
      ActorID = -1;
      IsActorImage = false;
      IsFrontCover = false;
      IsBackCover = false;
    }

    public static long ThumbWidth
    {
      get { return m_ThumbnailSize; }
    }

    public static long ThumbHeight
    {
      get { return m_ThumbnailSize; }
    }
    public int ID { get; set; }
    public int ActorID { get; set; }
    public string Path { get; set; }
    public bool IsActorImage { get; set; }
    public bool IsFrontCover { get; set; }
    public bool IsBackCover { get; set; }
    public bool IsCover()
    {
      return IsFrontCover || IsBackCover;
    }
    public string TooltipText { get; set; }

    /// <summary>
    /// Raises PropertyChanged for Path although the value is unchanged, so bindings on Path read it
    /// again.
    /// </summary>
    public void NotifyImageCached()
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Path"));
    }
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
