/*
 * A modal dialog that shows the given key pre-selected so it can be copied. The Close button
 * returns DialogResult true.
 */
using System;
using System.Windows;

namespace ZalnoNia
{
    // Modal dialog that displays an API key so it can be copied.
    public partial class ApiKeyShowDialog : Window
    {
        public ApiKeyShowDialog(string key)
        {
            InitializeComponent();
            txt_key.Text = key;
            txt_key.Focus();
            txt_key.SelectAll();
        }

        private void OnCopy(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard errors are only logged to the console, and the dialog stays open.
                Clipboard.SetText(txt_key.Text);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Copy API key: " + ex.Message);
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
