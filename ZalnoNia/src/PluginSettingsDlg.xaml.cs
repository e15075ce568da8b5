/*
 * Modal window that lists plugin settings for editing and reports through WasOK whether the user
 * confirmed. The constructor copies the incoming array into one the dialog owns and binds the list
 * to it. After ShowDialog returns, the caller reads the results through GetSettings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZalnoNia
{
	/// <summary>
	/// Interaction logic for PluginSettingsDlg.xaml
	/// </summary>
	public partial class PluginSettingsDlg : System.Windows.Window
	{
		/// <summary>
		/// Set only by OnOK, so closing with Cancel or the window frame leaves it false.
		/// </summary>
		public bool WasOK = false;
            private PluginSetting[] m_Settings;
        public PluginSettingsDlg(PluginSetting []settings)
		{
			this.InitializeComponent();
                m_Settings = new PluginSetting[settings.Length];
                settings.CopyTo( m_Settings, 0 );
                settings_list.ItemsSource = m_Settings;
        }
 
            public PluginSetting[] GetSettings()
            {
                return m_Settings;
            }
        private void OnOK(object sender, RoutedEventArgs e)
        {
            WasOK = true;
            Close();
                
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {


        }
        /// <summary>
        /// Each reset button sits in a DockPanel whose DataContext is that row's setting. The list
        /// source is cleared and reassigned around the change so the rows are rebuilt and show the
        /// restored default.
        /// </summary>
        private void OnReset(object sender, RoutedEventArgs e)
        {
            PluginSetting setting = (PluginSetting)((System.Windows.Controls.DockPanel)(((System.Windows.Controls.Button)sender).Parent)).DataContext;
            settings_list.ItemsSource = null;
            setting.Value = setting.Default;
            settings_list.ItemsSource = m_Settings;

        }
	}

}
