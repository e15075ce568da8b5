using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for themes/generic.xaml
    /// </summary>
    public partial class SlideShowDictionary : ResourceDictionary
    {
        /// <summary>
        /// The entries come from the paired XAML; this constructor adds none.
        /// </summary>
        public SlideShowDictionary()
        {
        }
    }
}
