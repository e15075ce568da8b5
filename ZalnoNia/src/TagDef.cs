/*
 * Holds a bindable tag made of id, parent id, name and colour, which raises PropertyChanged on
 * each setter. It is filled from a remote catalog Tag or from another CTag. The remote colour is a
 * packed ARGB uint, and a zero alpha byte turns it into white. Two comparers order tag lists, one
 * by colour and then name, the other by name and then colour. Both compare colours through the
 * string form in ColorSortValue.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace ZalnoNia
{
    public class CTag : INotifyPropertyChanged
    {
        long m_TagID;
        long m_TagParentID;
        Color m_Color;
        string m_Name;

        public CTag()
        {
            // Only this constructor sets TagID to -1. The other fields keep their defaults: parent
            // id 0, null name and all-zero colour.
            m_TagID = -1;
        }

        public CTag(RemoteCatalogService.Tag t)
        {
            CopyFrom(t);
        }

        /// <summary>
        /// Takes the id, name and colour from t. TagParentID keeps its default of 0.
        /// </summary>
        public CTag(CTag t)
        {
            CopyFrom(t);
        }

        public long TagID
        {
            get
            {
                return m_TagID;
            }

            set
            {
                m_TagID = value;
                OnPropertyChanged("TagID");
            }
        }

        public long TagParentID
        {
            get
            {
                return m_TagParentID;
            }

            set
            {
                m_TagParentID = value;
                OnPropertyChanged("TagParentID");
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
                OnPropertyChanged("Name");
            }
        }

        public Color Color
        {
            get
            {
                return m_Color;
            }

            set
            {
                m_Color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// WPF Color.ToString gives "#AARRGGBB", so colours sort as hex strings by alpha, then red,
        /// green and blue. For example, #FF0000FF sorts before #FFFF0000.
        /// </summary>
        public string ColorSortValue
        {
            get
            {
                return m_Color.ToString();
            }
        }

        /// <summary>
        /// Re-raises notifications for id, name and colour, but not for the parent id.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("TagID");
            OnPropertyChanged("Name");
            OnPropertyChanged("Color");
        }

        /// <summary>
        /// The id, name and parent id notify only when they change. Color is always assigned, so it
        /// always raises PropertyChanged.
        /// </summary>
        public void CopyFrom(RemoteCatalogService.Tag src)
        {
            if (this.TagID != src.TagID) { this.TagID = src.TagID; }
            if (this.Name != src.Name) { this.Name = src.Name; }
            if (this.TagParentID != src.TagParentID) { this.TagParentID = src.TagParentID; }
            this.Color = ToColor(src.Color);
        }

        public void CopyFrom(CTag src)
        {
            if (this.TagID != src.TagID) { this.TagID = src.TagID; }
            if (this.Name != src.Name) { this.Name = src.Name; }
            if (this.Color != src.Color) { this.Color = src.Color; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String info)
        {
            // Copying the handler to a local keeps it from becoming null between the check and the
            // call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// For example, 0x80FF0000 unpacks to A=0x80, R=0xFF, G=0, B=0. Any value with a zero alpha
        /// byte, such as 0x00123456, becomes opaque white instead of transparent.
        /// </summary>
        private static Color ToColor(uint value)
        {
            if ((value >> 24) == 0)
                return Colors.White;

            return Color.FromArgb((byte)((value >> 24) & 0xFF),
                                         (byte)((value >> 16) & 0xFF),
                                         (byte)((value >> 8) & 0xFF),
                                         (byte)((value >> 0) & 0xFF));
        }
    }

    class ColorTagSorter
        : System.Collections.Generic.IComparer<CTag>
    {
        public int Compare(CTag x, CTag y)
        {
            // A null on either side counts as equal to anything.
            if (x == null || y == null)
                return 0;

            int retval = x.ColorSortValue.CompareTo(y.ColorSortValue);
            if (retval == 0)
            {
                // Within one colour, a tag with a null name sorts before any named tag.
                if (x.Name == null && y.Name == null)
                {
                    return 0;
                }
                else if (x.Name == null)
                {
                    return -1;
                }
                else if (y.Name == null)
                {
                    return 1;
                }

                // string.CompareTo compares by the current culture.
                return x.Name.CompareTo(y.Name);
            }

            return retval;
        }
    }

    class NameTagSorter
        : System.Collections.Generic.IComparer<CTag>
    {
        public int Compare(CTag x, CTag y)
        {
            if (x == null || y == null)
                return 0;

            // When neither tag has a name, colour decides the order. Otherwise a null name sorts
            // first.
            if (x.Name == null && y.Name == null)
            {
                return x.ColorSortValue.CompareTo(y.ColorSortValue);
            }
            else if (x.Name == null)
            {
                return -1;
            }
            else if (y.Name == null)
            {
                return 1;
            }

            int retval = x.Name.CompareTo(y.Name);
            if (retval == 0)
            {
                return x.ColorSortValue.CompareTo(y.ColorSortValue);
            }

            return retval;
        }
    }
}
