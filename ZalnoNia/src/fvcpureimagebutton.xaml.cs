/*
 * A Button subclass whose markup is loaded by InitializeComponent, plus four attached ImageSource
 * properties for the normal, active, disabled and hover images. Each property has a static Get and
 * Set pair. Because the properties are attached, they can be stored on any DependencyObject passed
 * in, not only on this button. Each one defaults to null until it is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for FvcPureImageButton.xaml
    /// </summary>
    public partial class FvcPureImageButton : Button
    {
        public FvcPureImageButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// RegisterAttached keeps the value on whatever object is given, and the static GetX/SetX
        /// naming is what XAML needs to use the "FvcPureImageButton.NormalImage" attribute syntax.
        /// UIPropertyMetadata(null) makes null the default when nothing has been set.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.RegisterAttached(
              "NormalImage", typeof(ImageSource), typeof(FvcPureImageButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Returns null when the property was never set on obj, because the cast of the null
        /// default succeeds.
        /// </summary>
        public static ImageSource GetNormalImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(NormalImageProperty);
        }

        public static void SetNormalImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(NormalImageProperty, value);
        }

        /// <summary>
        /// Same pattern as NormalImage, for the active image.
        /// </summary>
        public static readonly DependencyProperty ActiveImageProperty = DependencyProperty.RegisterAttached(
              "ActiveImage", typeof(ImageSource), typeof(FvcPureImageButton), new UIPropertyMetadata(null));
        public static ImageSource GetActiveImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ActiveImageProperty);
        }

        public static void SetActiveImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ActiveImageProperty, value);
        }

        /// <summary>
        /// Same pattern, for the disabled image.
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.RegisterAttached(
              "DisabledImage", typeof(ImageSource), typeof(FvcPureImageButton), new UIPropertyMetadata(null));
        public static ImageSource GetDisabledImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(DisabledImageProperty);
        }

        public static void SetDisabledImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(DisabledImageProperty, value);
        }

        /// <summary>
        /// Same pattern, for the hover image.
        /// </summary>
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.RegisterAttached(
              "HoverImage", typeof(ImageSource), typeof(FvcPureImageButton), new UIPropertyMetadata(null));
        public static ImageSource GetHoverImage(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(HoverImageProperty);
        }

        public static void SetHoverImage(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(HoverImageProperty, value);
        }
    }
}
