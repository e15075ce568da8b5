/*
 * Lets the user zoom preview_image with the mouse wheel and pan it by dragging with the left
 * button. The constructor builds a TransformGroup with a ScaleTransform followed by a
 * TranslateTransform, and the handlers change those two objects in place. A drag runs from
 * button-down, which records the start position and captures the mouse, through move, which
 * applies the offset only while captured, to button-up, which releases capture. SetCurrentImage
 * swaps the image on the dispatcher thread and clears pan and zoom when the image changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for PreviewImage.xaml
    /// </summary>
    public partial class PreviewImage : UserControl
    {

        /// <summary>
        /// Pan offset of the TranslateTransform when the current drag began.
        /// </summary>
        private Point origin;
        /// <summary>
        /// Pointer position relative to border when the current drag began.
        /// </summary>
        private Point start;

        public PreviewImage()
        {
            InitializeComponent();

            // The ScaleTransform must stay first in the group, because the wheel handler reads
            // Children[0] as a ScaleTransform.
            TransformGroup transformGroup = new TransformGroup();
            ScaleTransform tx = new ScaleTransform();
            transformGroup.Children.Add(tx);
            TranslateTransform ty = new TranslateTransform();
            transformGroup.Children.Add(ty);
            preview_image.RenderTransform = transformGroup;
            preview_image.MouseWheel += image_MouseWheel;

            preview_image.MouseLeftButtonDown += image_MouseLeftButtonDown;
            preview_image.MouseLeftButtonUp += image_MouseLeftButtonUp;
            preview_image.MouseMove += image_MouseMove;
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing capture ends the drag, because the move handler does nothing unless the
            // mouse is captured.
            preview_image.ReleaseMouseCapture();
        }

        private void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (!preview_image.IsMouseCaptured) return;

            var tt = (TranslateTransform)((TransformGroup)preview_image.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            // For a drag that starts at (100,100) and moves to (130,90), v is (-30,10), so the
            // image moves by (+30,-10) from its offset at the start.
            Vector v = start - e.GetPosition(border);
            tt.X = origin.X - v.X;
            tt.Y = origin.Y - v.Y;
        }

        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps move and button-up events arriving even when the pointer leaves the
            // image.
            preview_image.CaptureMouse();

            var tt = (TranslateTransform)((TransformGroup)preview_image.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            start = e.GetPosition(border);
            origin = new Point(tt.X, tt.Y);
        }

        private void image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScaleTransform tx = (ScaleTransform)((TransformGroup)preview_image.RenderTransform).Children[0];
            Point p = e.GetPosition(preview_image);  // Refer to MSDN for more details [ http://msdn.microsoft.com/en-us/library/system.windows.input.mouse.getposition.aspx ]     
            // The origin is a fraction of the image size, so zoom centres on the pointer: a
            // pointer at (50,25) on a 200 by 100 image gives (0.25,0.25).
            preview_image.RenderTransformOrigin = new Point(p.X / preview_image.ActualWidth, p.Y / preview_image.ActualHeight);

            // Each wheel notch changes the scale by 0.1, clamped between 0.1 and the preferences'
            // maximum photo zoom (GetMaxPhotoZoom, 4.0 by default). For example, 1.0 becomes 1.1
            // after one notch up.
            double zoom = e.Delta > 0 ? .1 : -.1;   //Mouse ScrollWheel up or down movement. changing the zoom value.     
            // The new scale is based on ScaleX only, and ScaleY is then set to the same value.
            double zoom_value = tx.ScaleX + zoom;     //actual zoom for transform
            if (zoom_value < 0.1) zoom_value = 0.1;
            if (zoom_value > GetMaxPhotoZoom.MaxZoom) zoom_value = GetMaxPhotoZoom.MaxZoom;

            tx.ScaleX = zoom_value;
            tx.ScaleY = zoom_value;
        }

        private void ResetPanZoom()
        {
            var scale = (ScaleTransform)((TransformGroup)preview_image.RenderTransform)
                .Children.First(tr => tr is ScaleTransform);
            var move = (TranslateTransform)((TransformGroup)preview_image.RenderTransform)
                .Children.First(tr => tr is TranslateTransform);
            scale.ScaleX = scale.ScaleY = 1;
            move.X = move.Y = 0;
            // The origin goes back to the centre, so the next zoom without a wheel origin update
            // scales about the middle.
            preview_image.RenderTransformOrigin = new Point(0.5, 0.5);
        }

        public void SetCurrentImage(ImageSource img)
        {
            // Invoke runs the update on the control's UI thread and waits for it, so this method
            // can be called from any thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
            {
                // Reassigning the same image keeps the user's current pan and zoom.
                if (preview_image.Source != img)
                {
                    ResetPanZoom();
                }
                preview_image.Source = null;
                preview_image.Source = img;
                // The help text is shown only while no image is set.
                if (img == null)
                {
                    this.help_text.Visibility = Visibility.Visible;
                }
                else
                {
                    this.help_text.Visibility = Visibility.Collapsed;
                }
            });
        }
    }


}
