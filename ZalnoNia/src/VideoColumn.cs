/*
 * Holds one grid column's settings: width, header, position, visibility and displayed property.
 * Only Visible starts at a non-default value, true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    public class VideoColumn
    {
        public VideoColumn()
        {
            this.Visible = true;
        }

        public double Width { get; set; }
        public string Header { get; set; }
        public int DisplayIndex { get; set; }
        public bool Visible { get; set; }
        public string ExtendedProperty { get; set; }
        public string PropertyName { get; set; }
    }
}
