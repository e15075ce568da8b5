/*
 * Shows a loading window that loads its image from the executable's directory when built, and lets
 * callers update its status text through SetStatus.
 */
using System.Windows;
using System.Windows.Controls;
using System;

namespace ZalnoNia
{
    public partial class LoadScreen : Window
    {
        public LoadScreen()
        {
            InitializeComponent();
            
            // Set image source programmatically to ensure path is correct relative to executable
            try 
            {
               // Any exception while building the image is written to the console, and the window
               // still opens without it.
               load_image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "\\loadimage.png"));
            }
            catch(Exception ex) {
                System.Console.WriteLine("Failed to load loadiage." + ex.Message);
            }
        }
        
        public void SetStatus(string msg)
        {
             status.Text = msg;
             this.InvalidateVisual();
        }
    }
}
