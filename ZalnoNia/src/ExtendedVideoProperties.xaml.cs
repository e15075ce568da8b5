/*
 * Lets the user view, add and remove the labels the remote catalog keeps under the
 * "video_property" meta name. Init must run first: it stores the catalog service that every
 * handler uses, fills an observable collection from the service and binds the list to it. Adding
 * or deleting calls the service and then rebuilds the collection from a fresh read.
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
	/// Holds one meta entry's Aspect value as the text shown in the list.
	/// </summary>
	public class ExtraVideoProperty
	{
		public string Label { get; set; }
	}

	/// <summary>
	/// Interaction logic for ExtendedVideoProperties.xaml
	/// </summary>
	public partial class ExtendedVideoProperties : Window
	{
		IVideoCatalogService m_VideoCatalog;
		ObservableCollection<ExtraVideoProperty> m_ExtendedProperty = new ObservableCollection<ExtraVideoProperty>();

		public ExtendedVideoProperties()
		{
			InitializeComponent();
		}

		public async Task Init(IVideoCatalogService video_catalog)
		{
			m_VideoCatalog = video_catalog;
			await LoadMetaProperties();

			// Hook up to the observable collection

			this.extended_video_properties.ItemsSource = m_ExtendedProperty;
		}

		const string sVideoPropertyName = "video_property";

		async Task LoadMetaProperties()
		{
			var pms = await m_VideoCatalog.GetPropertyMetaAsync(sVideoPropertyName);

			// The old entries are removed only once the service has answered.
			m_ExtendedProperty.Clear();

			foreach (var pm in pms)
			{
				ExtraVideoProperty etp = new ExtraVideoProperty { Label = pm.Aspect };
				m_ExtendedProperty.Add(etp);
			}
		}

		private async void OnAddVideoProperty(object sender, RoutedEventArgs e)
		{
			await AddNewVideoProperty();
		}

		async Task AddNewVideoProperty()
		{
			string sLabel = video_property.Text.Trim();

			// After trimming, a blank entry returns before any service call.
			if (sLabel == "")
				return;

			if (m_VideoCatalog == null)
				return;

			// The label is stored with "edit" as the third argument, then the reload makes it
			// appear in the list.
			await m_VideoCatalog.SetPropertyMetaAsync(sVideoPropertyName, sLabel, "edit");

			await LoadMetaProperties();


			// Clean up entry box.
			video_property.Text = "";
			video_property.Focus();
		}

		private void OnClose(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
		private async void OnDeleteExtendedProperty(object sender, RoutedEventArgs e)
		{
			// With no selection this is null and the handler does nothing.
			var epd = (ExtraVideoProperty)extended_video_properties.SelectedItem;

			if (epd != null)
			{
				string sLabel = epd.Label;
				await m_VideoCatalog.RemovePropertyMetaAsync(sVideoPropertyName, sLabel);

				await LoadMetaProperties();
			}
		}

		private async void OnNameKeyDown(object sender, KeyEventArgs e)
		{
			// Return triggers the same add path as the button.
			if (e.Key == Key.Return)
			{
				await AddNewVideoProperty();
			}
		}
	}
}
