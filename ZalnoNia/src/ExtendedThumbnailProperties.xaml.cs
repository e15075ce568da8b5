/*
 * Lets the user view, add and remove the labels the remote catalog keeps under the
 * "thumbnail_property" meta name. Init stores the catalog service, loads the labels into an
 * observable collection and then binds the list to it. Each add or delete writes to the service
 * and then reloads the whole collection, so the list always shows what the service returns rather
 * than local edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ZalnoNia.RemoteCatalogService;

namespace ZalnoNia {
	/// <summary>
	/// Wraps one meta entry's Aspect value so the list can display it.
	/// </summary>
	public class ExtraThumbnailProperty
	{
		public string Label { get; set; }
	}

	/// <summary>
	/// Interaction logic for ExtendedThumbnailProperties.xaml
	/// </summary>
	public partial class ExtendedThumbnailProperties : Window
	{
		IVideoCatalogService m_VideoCatalog;
		/// <summary>
		/// Cleared and refilled on every reload, so no entry is kept across a reload.
		/// </summary>
		ObservableCollection<ExtraThumbnailProperty> m_ExtendedProperty = new ObservableCollection<ExtraThumbnailProperty>();

		const string sThumbnailPropertyName = "thumbnail_property";

		public ExtendedThumbnailProperties()
		{
			InitializeComponent();
		}

		public async Task Init(IVideoCatalogService video_catalog)
		{
			m_VideoCatalog = video_catalog;
			await LoadMetaProperties();

			// Hook up to the observable collection

			this.extended_thumbnail_properties.ItemsSource = m_ExtendedProperty;
		}

		async Task LoadMetaProperties()
		{
			var pms = await m_VideoCatalog.GetPropertyMetaAsync(sThumbnailPropertyName);

			// Clearing after the await keeps the old entries on screen until the new set has
			// arrived.
			m_ExtendedProperty.Clear();

			foreach (var pm in pms)
			{
				ExtraThumbnailProperty etp = new ExtraThumbnailProperty { Label = pm.Aspect };
				m_ExtendedProperty.Add(etp);
			}
		}

		private async void OnAddThumbnailProperty(object sender, RoutedEventArgs e)
		{
			await AddNewThumbnailProperty();
		}

		async Task AddNewThumbnailProperty()
		{
			string sLabel = thumbnail_property.Text.Trim();

			// The text is trimmed first, so input made only of spaces counts as empty and nothing
			// is sent.
			if (sLabel == "")
				return;

			if (m_VideoCatalog == null)
				return;

			await m_VideoCatalog.SetPropertyMetaAsync(sThumbnailPropertyName, sLabel, "edit");

			await LoadMetaProperties();


			// Clean up entry box.
			thumbnail_property.Text = "";
			// Reached only if both awaited calls complete; if either throws, the typed text stays
			// in the box.
			thumbnail_property.Focus();
		}

		private void OnClose(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private async void OnDeleteExtendedProperty(object sender, RoutedEventArgs e)
		{
			// SelectedItem is null when nothing is selected, so the cast gives null and nothing is
			// removed.
			var epd = (ExtraThumbnailProperty)extended_thumbnail_properties.SelectedItem;

			if (epd != null)
			{
				string sLabel = epd.Label;
				await m_VideoCatalog.RemovePropertyMetaAsync(sThumbnailPropertyName, sLabel);

				await LoadMetaProperties();
			}
		}

		private async void OnNameKeyDown(object sender, KeyEventArgs e)
		{
			// Pressing Enter in the text box adds the label the same way the add button does.
			if (e.Key == Key.Return)
			{
				await AddNewThumbnailProperty();
			}
		}
	}
}
