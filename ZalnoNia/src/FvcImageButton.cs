/*
 * Defines a WPF button type with four optional image slots (normal, active, disabled, hover),
 * stored as attached dependency properties that each default to null. The static Get/Set pairs
 * read and write those slots on any DependencyObject. The constructor loads the class's markup
 * half through InitializeComponent. Nothing in this code picks which image is shown.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    public partial class FvcImageButton : Button
    {
        /// <summary>
        /// Registered with RegisterAttached rather than Register, so the value can be stored on any
        /// DependencyObject and set from XAML as FvcImageButton.NormalImage. The null default means
        /// an unset slot reads back as null.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.RegisterAttached("NormalImage", typeof(System.Windows.Media.ImageSource),
                typeof(FvcImageButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ActiveImageProperty =
            DependencyProperty.RegisterAttached("ActiveImage", typeof(System.Windows.Media.ImageSource),
                typeof(FvcImageButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.RegisterAttached("DisabledImage", typeof(System.Windows.Media.ImageSource),
                typeof(FvcImageButton), new UIPropertyMetadata(null));
        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.RegisterAttached("HoverImage", typeof(System.Windows.Media.ImageSource),
                typeof(FvcImageButton), new UIPropertyMetadata(null));

        /// <summary>
        /// The cast holds because SetValue accepts only an ImageSource or null for this property,
        /// so an unset slot returns null rather than throwing.
        /// </summary>
        public static System.Windows.Media.ImageSource GetNormalImage(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(NormalImageProperty);
        }

        public static void SetNormalImage(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(NormalImageProperty, value);
        }

        public static System.Windows.Media.ImageSource GetActiveImage(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(ActiveImageProperty);
        }

        public static void SetActiveImage(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(ActiveImageProperty, value);
        }

        public static System.Windows.Media.ImageSource GetDisabledImage(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(DisabledImageProperty);
        }

        public static void SetDisabledImage(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(DisabledImageProperty, value);
        }

        public static System.Windows.Media.ImageSource GetHoverImage(DependencyObject obj)
        {
            return (System.Windows.Media.ImageSource)obj.GetValue(HoverImageProperty);
        }

        public static void SetHoverImage(DependencyObject obj, System.Windows.Media.ImageSource value)
        {
            obj.SetValue(HoverImageProperty, value);
        }

        public FvcImageButton()
        {
            // Loads the markup half of this partial class; without it, the XAML-defined content of
            // the button is never built.
            InitializeComponent();
        }
    }
}
