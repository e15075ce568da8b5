using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for FvcSmallTextButton.xaml
    /// </summary>
    public partial class FvcSmallTextButton : Button
    {
        /// <summary>
        /// Button whose padding and font size come from its XAML.
        /// </summary>
        public FvcSmallTextButton()
        {
            InitializeComponent();
        }
  
    }
}
