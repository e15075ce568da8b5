using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for FvcTextButton.xaml
    /// </summary>
    public partial class FvcTextButton : Button
    {
        /// <summary>
        /// Button with a minimum width and padding set in its XAML.
        /// </summary>
        public FvcTextButton()
        {
            InitializeComponent();
        }
  
    }
}
