/*
 * Loads the property names of one meta class from the catalog into the list, adds a name typed
 * before Enter and removes the selected one. After each change the whole list is reloaded from the
 * catalog. Init must run after construction; until it has set the catalog, both edit handlers do
 * nothing.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia
{
    /// <summary>
    /// Edits the list of extended video or thumbnail properties (the aspects of the catalog's
    /// "video_property" or "thumbnail_property" meta). Type a name and press Enter to add one.
    /// </summary>
    public partial class EditExtendedProperties : Window
    {
        public enum EditType
        {
            EXTENDED_VIDEO_PROPERTIES,
            EXTENDED_THUMBNAIL_PROPERTIES
        }

        readonly string m_PropertyClass;
        IVideoCatalogService m_VideoCatalog;
        readonly ObservableCollection<string> m_Properties = new ObservableCollection<string>();

        public EditExtendedProperties(EditType type)
        {
            InitializeComponent();
            // Any type other than the video kind maps to the thumbnail class.
            m_PropertyClass = type == EditType.EXTENDED_VIDEO_PROPERTIES ? "video_property" : "thumbnail_property";
            extended_properties.ItemsSource = m_Properties;
        }

        public async Task Init(IVideoCatalogService video_catalog)
        {
            m_VideoCatalog = video_catalog;
            await LoadProperties();
        }

        async Task LoadProperties()
        {
            PropertyMeta[] metas = await m_VideoCatalog.GetPropertyMetaAsync(m_PropertyClass);
            m_Properties.Clear();
            // A null answer leaves the list empty instead of failing.
            if (metas == null)
                return;
            foreach (PropertyMeta meta in metas)
                m_Properties.Add(meta.Aspect);
        }

        private async void OnNameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || m_VideoCatalog == null)
                return;
            string label = new_property.Text.Trim();
            // Input made only of whitespace is ignored, so no empty name is sent.
            if (label == "")
                return;
            await m_VideoCatalog.SetPropertyMetaAsync(m_PropertyClass, label, "edit");
            new_property.Text = "";
            // The list is reloaded instead of appended to, so it matches what the catalog holds.
            await LoadProperties();
        }

        private async void OnDeleteProperty(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected item or before Init has set the catalog.
            if (extended_properties.SelectedItem is string label && m_VideoCatalog != null)
            {
                await m_VideoCatalog.RemovePropertyMetaAsync(m_PropertyClass, label);
                await LoadProperties();
            }
        }
    }
}
