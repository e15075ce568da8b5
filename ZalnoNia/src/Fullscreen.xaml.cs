/*
 * Shows an already created native video window inside a topmost full-screen WPF window and routes
 * the on-screen controls to the shared CWpfVideoPlayer. The constructor receives the window host
 * and the player, and Window_Loaded adds the host to panel_movie and starts a one-second auto-hide
 * timer for the buttons and slider. Each resize of the video area is converted to physical pixels
 * for the native window. Slider clicks, drags and hover previews are coordinated through flags
 * shared between the mouse and drag handlers. Every close path detaches the host first, so that
 * OnClosed can hand it back to the player; keyboard shortcuts and jumps are delegated to
 * MainWindow.m_MainWindow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using VideoPlayer;
using VideoPreviewPlayer;
using CefSharp.DevTools.CacheStorage;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using System.Windows.Input;
using System.Threading;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Thread = System.Threading.Thread;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;
using System.Windows.Controls.Primitives;
using ZalnoNia;
using SpecialPurposeVideoControls;

namespace ZalnoNia
{
    /// <summary>
    /// Interaction logic for Fullscreen.xaml
    /// </summary>

    public partial class Fullscreen : Window
    {
        private VideoPlayerProxy m_PlayerProxy = new VideoPlayerProxy();
        private CWpfVideoPlayer m_VideoPlayer;
        private VideoPlayer.MyHwndHost m_VideoWindow;
        private int m_VideoWidth;
        private int m_VideoHeight;
        /// <summary>
        /// Size in device-independent units from the last resize; until the first resize it stays
        /// at 64 x 64.
        /// </summary>
        private int m_NotScaledVideoWidth = 64;
        private int m_NotScaledVideoHeight = 64;
        private bool m_ShowGui;
        private System.Windows.Forms.Timer m_Timer;
        /// <summary>
        /// Set only when a drag paused a playing video, so OnDragCompleted resumes playback only in
        /// that case.
        /// </summary>
        private bool m_ResumeAfterDrag;
        /// <summary>
        /// Slider value under the pointer at the last press, used by OnSliderMouseUp when the press
        /// did not turn into a drag.
        /// </summary>
        private double m_SliderBarAtClick;
        /// <summary>
        /// True from a slider press until a drag starts or the button is released; it chooses
        /// between jump-to-click and thumb-value seeking.
        /// </summary>
        private bool m_MouseClicked;
        /// <summary>
        /// Stays false until the first timer tick, so mouse moves during roughly the first second
        /// after loading don't show the controls.
        /// </summary>
        private bool m_Initialized = false;
        /// <summary>
        /// Re-entrancy guard for OnSpeedChanged.
        /// </summary>
        private bool m_InChangeSpeed = false;

        public Fullscreen(VideoPlayer.MyHwndHost video_window, CWpfVideoPlayer player)
        {
            Topmost = true; // as soon as possible!!!
            InitializeComponent();
            m_VideoWindow = video_window;
            m_VideoPlayer = player;
          
            Focus();
            // A Windows Forms timer raises Tick on the thread that created it, so OnTimedEvent can
            // touch WPF controls directly.
            m_Timer = new System.Windows.Forms.Timer();
            m_Timer.Interval = 1000;
            m_Timer.Tick += new EventHandler(OnTimedEvent);
        }

        private void OnVideoAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePlayerWindowSize(e.NewSize.Width, e.NewSize.Height);
        }

        private void UpdatePlayerWindowSize(double width, double height)
        {
            // multiply by primary screen scaling factor to get actual pixel values 
            // so that aspect ratio is correct.
            double scale_x = m_PlayerProxy.GetScaleX();
            double scale_y = m_PlayerProxy.GetScaleY();
            
            m_NotScaledVideoWidth = (int)width;
            m_NotScaledVideoHeight = (int)height;
            
            // The host window needs physical pixels. For example, width 800 at a scale of 1.5
            // gives 1200.
            m_VideoWidth = (int)((width) * scale_x);
            m_VideoHeight = (int)((height) * scale_y);
           
            if (m_VideoWindow != null)
            {
                // The WPF size in device-independent units is set first, then the position, then
                // the native window size in pixels.
                m_VideoWindow.Width = width;
                m_VideoWindow.Height = height;
                m_VideoWindow.UpdateWindowPos();
                m_VideoWindow.SetWindowSize(m_VideoWidth, m_VideoHeight);
            }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (!m_Initialized)
            {
                return;
            }

            if (!m_ShowGui)
            {
                ShowGUI();
            }

            // Restarting the timer resets the countdown, so the controls hide about one second
            // after the last movement.
            m_Timer.Stop();
            m_Timer.Start();
        }

        private void ShowGUI()
        {
            movie_buttons.Visibility = System.Windows.Visibility.Visible;
            player_slider.Visibility = System.Windows.Visibility.Visible;

            m_ShowGui = true;
        }

        private void OnTimedEvent(object sender, EventArgs e)
        {
            m_Initialized = true;

            if (m_ShowGui)
            {
                // While the pointer is over the controls, they stay visible and the running timer
                // checks again on the next tick.
                if (movie_buttons.IsMouseOver)
                {
                    return;
                }

                if (player_slider.IsMouseOver)
                {
                    return;
                }

                HideGUI();
            }
        }

        private void HideGUI()
        {
            movie_buttons.Visibility = System.Windows.Visibility.Hidden;
            player_slider.Visibility = System.Windows.Visibility.Hidden;

            m_ShowGui = false;
            // The timer stays stopped until the next mouse move restarts it.
            m_Timer.Stop();
        }

        private void OnPlay(object sender, RoutedEventArgs e)
        {
            m_VideoPlayer.PlayMovie();
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            m_VideoPlayer.StopMovie();
        }

        private void OnPause(object sender, RoutedEventArgs e)
        {
            m_VideoPlayer.PauseMovie();
        }

        private void OnBackwardMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_VideoPlayer.BeginFastBackward();
        }

        private void OnBackwardMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_VideoPlayer.EndFastPlay();
        }

        private void OnForwardMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_VideoPlayer.BeginFastForward();
        }

        private void OnForwardMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_VideoPlayer.EndFastPlay();
        }

        private void OnRestore(object sender, RoutedEventArgs e)
        {
            // A WPF element can have only one parent, so the host is detached before closing so
            // that it can be re-parented in the normal window.
            panel_movie.Children.Remove(m_VideoWindow);
            Close();
        }

        private async void OnCapture(object sender, RoutedEventArgs e)
        {
            if(m_VideoPlayer == null )
            {
                return;
            }

            // An empty name means no video is loaded, so there is nothing to capture.
            string filename = m_VideoPlayer.GetCurrentVideo();
            if (filename == "")
            {
                return;
            }

            double time = await m_VideoPlayer.GetCurrentTimeMSAsync();
            long video_id = m_VideoPlayer.GetCurrentVideoID();
            await m_PlayerProxy.CaptureSingleFrame(video_id, filename, time, null);
        }

        private void OnPlayerSliderMoved(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Scales the slider value by 10,000,000. For example, 2.5 becomes 25,000,000.
            double value = e.NewValue * 10000000.0f;

            m_VideoPlayer.UpdateCurrentVideoTime(value);
        }

        private void OnDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if(m_VideoPlayer == null )
            {
                return;
            }

            // Only a video that was actually playing is paused and marked for resuming, so a
            // paused video stays paused after the drag.
            if(m_VideoPlayer.IsVideoPlaying())
            {
                m_ResumeAfterDrag = true;
                m_VideoPlayer.PauseMovie();
            }

            m_VideoPlayer.SetDraggingSlider(true);

            // A drag cancels the pending click-to-jump, so OnSliderMouseUp seeks to the thumb's
            // value instead.
            m_MouseClicked = false;
            m_VideoPlayer.SetIsClicked(m_MouseClicked);
        }

        private void OnDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (m_VideoPlayer == null)
            {
                return;
            }

            m_VideoPlayer.SetDraggingSlider(false);

            if (m_ResumeAfterDrag)
            {
                m_ResumeAfterDrag = false;
                m_VideoPlayer.UnPauseMovie();
            }
        }

        private void OnSliderMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_MouseClicked = true;
            if (m_VideoPlayer != null)
            {
                m_VideoPlayer.SetIsClicked(m_MouseClicked);
            }

            // Records the slider value under the pointer at the moment of the press.
            Point click_pos = e.GetPosition(player_slider_bar);
            // The ratio is clamped to 0..1. For example, a click at x = 50 on a 200-wide bar with
            // range 0..600 gives 0.25, which records 150.
            double click_ratio = Math.Max(0.0, Math.Min(1.0, click_pos.X / player_slider_bar.ActualWidth));
            m_SliderBarAtClick = player_slider_bar.Minimum + click_ratio * (player_slider_bar.Maximum - player_slider_bar.Minimum);
        }

        private void OnSliderMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (m_MouseClicked)
            {
                // Lets mimic standard Windows behavior where sliders allow you to jump to a position
                // by clicking somewhere in the slider. We need to compensate for offset so slider
                // thumb is centered on the click.
                m_MouseClicked = false;
                // Seeks to the value recorded at the press, not to the thumb's current value.
                m_VideoPlayer.Seek(m_SliderBarAtClick);
                if (m_VideoPlayer != null)
                {
                    m_VideoPlayer.SetIsClicked(m_MouseClicked);
                }
            }
            else
            {
                // The thumb has been dragged so just use the thumb's value
                double value = (double)player_slider_bar.Value;
                m_VideoPlayer.Seek(value);
            }
        }

        private void OnCanvasMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Detaches the host before closing, just as OnRestore does.
            panel_movie.Children.Remove(m_VideoWindow);
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();

            m_Timer.Start();
            panel_movie.Children.Add(m_VideoWindow);

            // Passing true as the last argument makes the handler run even when the slider has
            // already marked the press as handled, so the click position is always recorded.
            player_slider_bar.AddHandler(Slider.PreviewMouseLeftButtonDownEvent,
               new System.Windows.Input.MouseButtonEventHandler(OnSliderMouseDown), true);
        }

        private void OnCloseFullscreen(object sender, ExecutedRoutedEventArgs e)
        {
            panel_movie.Children.Remove(m_VideoWindow);
            Close();
        }
        private async void SliderMouseMove ( object sender, MouseEventArgs e )  
        {
            Point pos = e.GetPosition((sender as FrameworkElement));
            double mouse_x_pos = pos.X;
            double mouse_y_pos = 0;
            // Maps the pointer to a point in the slider's range without adding Minimum. For
            // example, x = 100 over a grid 400 wide with a range of 1200 gives 300.
            long time_ms = (long)((float)(mouse_x_pos / (float)player_slider_grid.Width) * ((player_slider_bar.Maximum - player_slider_bar.Minimum)));
            long db_id = m_VideoPlayer.GetSelectedVideoID();
            await m_PlayerProxy.UpdatePlayerPopupAsync(mouse_x_pos, mouse_y_pos, (sender as FrameworkElement), db_id, time_ms);
        }
      
        private void SliderMouseEntry(object sender, MouseEventArgs e)
        {
            // The popup is anchored to the slider before it is shown, so hover previews appear
            // relative to it.
            m_PlayerProxy.SetPopupPlacementTarget(player_slider);
            m_PlayerProxy.ShowPreviewPopup();
        }
        private void SliderMouseLeave(object sender, MouseEventArgs e)
        {
            m_PlayerProxy.HidePreviewPopup();
        }

        private async void OnClosed(object sender, EventArgs e)
        {
            m_Timer.Stop();
            // The timer is dropped before the video host is handed back to the player.
            m_Timer = null;
            
            await m_VideoPlayer.OnRestoreFromFullscreen(m_VideoWindow);
        }

        private async void OnJumpForward(object sender, ExecutedRoutedEventArgs e)
        {
            // Relative jumps of ±10 and ±20 are applied through the main window.
            await MainWindow.m_MainWindow.PlayFromOffset(10.0);
        }

        private async void OnJumpDoubleForward(object sender, ExecutedRoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.PlayFromOffset(20.0);
        }

        private async void OnJumpBackward(object sender, ExecutedRoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.PlayFromOffset(-10.0);
        }

        private async void OnJumpDoubleBackward(object sender, ExecutedRoutedEventArgs e)
        {
            await MainWindow.m_MainWindow.PlayFromOffset(-20.0);
        }

        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so the
            // same shortcuts work with or without Alt.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            MainWindow? main_window = MainWindow.m_MainWindow;
            if (main_window != null && main_window.TryExecuteWindowShortcut(key, Keyboard.Modifiers))
            {
                // The event is marked handled only when the main window actually ran a shortcut,
                // so unmatched keys keep routing.
                e.Handled = true;
            }
        }
        private void OnMouseLeftButtonDownMovieArea(object sender, MouseButtonEventArgs e)
        {
            // A click toggles pause and resume, and starts playback when the video is neither
            // playing nor paused.
            if( m_VideoPlayer.IsVideoPlaying())
            {
                m_VideoPlayer.PauseMovie();
            }
            else if(m_VideoPlayer.IsVideoPaused())
            {
                m_VideoPlayer.UnPauseMovie();
            }
            else
            {
                m_VideoPlayer.PlayMovie();
            }

           
        }

        private void OnVolumeChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The new volume is stored in the settings even when no player is attached.
            MainWindow.m_MainWindow.GetApplicationSettingsRef().Volume = e.NewValue;

            if (m_VideoPlayer != null)
            {
                m_VideoPlayer.SetVolume(e.NewValue);
            }
        }

        private void SetPlaybackRate(float current_play_speed)
        {
            // Rates the player rejects are ignored, and the current rate stays in effect.
            if (!CWpfVideoPlayer.IsValidPlaybackRate(current_play_speed))
            {
                return;
            }

            if (m_VideoPlayer != null)
            {
                m_VideoPlayer.SetPlaybackRate(current_play_speed);
            }
        }

        private void OnSpeedChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stops a nested SelectionChanged, raised while a change is being handled, from
            // applying the rate again.
            if (m_InChangeSpeed)
            {
                return;
            }

            m_InChangeSpeed = true;

            // Falls back to normal speed when nothing is selected or the item has no generated
            // container.
            float current_play_speed = 1.0f;

            if (play_speed.SelectedItem != null)
            {
                ListBoxItem item = play_speed.ItemContainerGenerator.ContainerFromItem(play_speed.SelectedItem) as ListBoxItem;
                if (item != null)
                {
                    // Parsing with the invariant culture reads a decimal point in the Tag the same
                    // way under every locale.
                    current_play_speed = float.Parse(item.Tag.ToString(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
            }

            SetPlaybackRate(current_play_speed);

            m_InChangeSpeed = false;
        }

    }

}
