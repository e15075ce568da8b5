/*
 * Shows a title between a left and a right icon, and both icons use the same Icon image. Title is
 * a dependency property whose change callback writes each new value into TitleText. Icon is a
 * plain property that is read only in the constructor and in GetLatest_Loaded, so later changes to
 * Icon do not appear until that handler runs again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for PreferencesTitle.xaml
    /// </summary>
    public partial class PreferencesTitle : UserControl
    {
        /// <summary>
        /// Registered with an empty-string default and a callback that keeps TitleText in sync
        /// whenever Title changes.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",  // Property name
                typeof(string),                  // Property type
                typeof(PreferencesTitle),        // Owner type
                new PropertyMetadata(string.Empty, OnTitleChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Access the control and property change
            var control = (PreferencesTitle)d;
            // A null or non-string new value leaves TitleText.Text null.
            control.TitleText.Text = e.NewValue as string;
        }

        public BitmapSource Icon { get; set; }
        public PreferencesTitle()
        {
            InitializeComponent();
            // Property values set after construction are not yet present here, so these lines
            // apply the defaults: the Title default and a null Icon.
            TitleText.Text = Title;
            LeftIcon.Source = Icon;
            RightIcon.Source = Icon;
        }

        private void GetLatest_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies Title and Icon again, so values assigned after the constructor reach the
            // displayed parts.
            TitleText.Text = Title;
            LeftIcon.Source = Icon;
            RightIcon.Source = Icon;
        }
    }
}
