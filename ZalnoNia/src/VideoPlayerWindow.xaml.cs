/*
 * Hosts the video player panel as a WPF DockPanel and routes its button, slider, speed list,
 * volume, mouse and capture-menu events to a CWpfVideoPlayer created by Init. Frame captures and
 * the slider preview popup go through a VideoPlayerProxy, and playback and playlist changes are
 * reported to MainWindow.m_MainWindow. Init must run before the player-backed members do anything,
 * because m_VideoPlayer stays null until then. The capture methods write the time at the player
 * position into m_CapturedSingleFrameAt, and the playlist start, end and add handlers read it. A
 * one-second autohide timer fades the slider and buttons out after the mouse stops moving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Windows.Interop;
using System.Runtime.Versioning;

namespace ZalnoNia
{
	/// <summary>
	/// Interaction logic for VideoPlayerWindow.xaml
	/// </summary>
	public partial class VideoPlayerWindow : DockPanel
	{
		/// <summary>
		/// Created on the first InitVideoPlayer call. Most members check it for null and return
		/// early or give a default result until it exists.
		/// </summary>
		private CWpfVideoPlayer m_VideoPlayer = null;
		/// <summary>
		/// Does the frame captures (preview, file, single frame) and the slider hover popup for
		/// this panel. It exists from construction, so it is not null-checked.
		/// </summary>
		VideoPlayerProxy m_PlayerProxy = new VideoPlayerProxy();
		/// <summary>
		/// True after ShowGUI has run the show storyboard and until HideGUI runs. It keeps repeated
		/// mouse moves from restarting the show animation.
		/// </summary>
		private bool m_ShowGui = false;
		/// <summary>
		/// Exists only when Init ran with AutohidePlayButtons set. It is only started by
		/// OnMouseMove, so the controls stay hidden until the mouse first moves over the panel.
		/// </summary>
		private System.Windows.Forms.Timer m_AutohideTimer = null;
		/// <summary>
		/// Suffix counter for the default file name in OnCaptureToFile. It goes up after each
		/// confirmed save and is reset to 0 whenever a new video is selected.
		/// </summary>
		private int m_CaptureSaveNo = 0;
		/// <summary>
		/// Written by CaptureFrame and UpdateCaptureTime from the player's current time and reset
		/// by Play. The playlist start, end and add handlers pass it on as the clip time.
		/// </summary>
		private double m_CapturedSingleFrameAt = -1; // "-1.0" means; not saved
		/// <summary>
		/// Starting folder for the next save dialog. It is set from the folder of the last
		/// confirmed file, so repeated captures open in the same place.
		/// </summary>
		private string m_LastSaveFolder = "";
		/// <summary>
		/// Assigned in the constructor, so it refers to the most recently constructed panel.
		/// </summary>
		public static VideoPlayerWindow m_Instance = null;
		/// <summary>
		/// Shared settings object. OnVolumeChanged writes the new volume back into it.
		/// </summary>
		private ApplicationSettings m_ApplicationSettings = null;

		/// <summary>
		/// Slider value under the pointer at mouse-down. It is used by OnSliderMouseUp for a plain
		/// click.
		/// </summary>
		private double m_SliderBarAtClick = 0.0;
		/// <summary>
		/// True from slider mouse-down until mouse-up. OnDragStarted clears it, so after a thumb
		/// drag the release seeks to the slider value, not to the click point.
		/// </summary>
		private bool m_MouseClicked = false;
		/// <summary>
		/// Set when a drag starts during playback, so OnDragCompleted knows to resume.
		/// </summary>
		private bool m_ResumeAfterDrag = false;
		/// <summary>
		/// Re-entrancy guard for OnSpeedChanged while a rate is being applied.
		/// </summary>
		private bool m_InChangeSpeed = false;
		/// <summary>
		/// Set when hiding the panel paused a playing video, so playback comes back when the panel
		/// shows again.
		/// </summary>
		private bool m_WasPausedOnVisibility = false;

		public VideoPlayerWindow()
		{
			InitializeComponent();

			// Overwrites any earlier instance, so the static field always points at the newest
			// panel.
			m_Instance = this;
		}

		/// <summary>
		/// Shuts the player down if one was ever created. Before Init it does nothing.
		/// </summary>
		public void CloseDown()
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.CloseDown();
			}
		}

		public void HideCapture()
		{
			captureButton.Visibility = System.Windows.Visibility.Collapsed;
		}

		/// <summary>
		/// Can be called again after settings change: the speed labels and autohide mode are
		/// rebuilt, and the player is updated instead of recreated.
		/// </summary>
		public void Init( ref ApplicationSettings settings )
		{
			m_ApplicationSettings = settings;

			// Content is formatted for the display culture. Tag uses the invariant culture so
			// OnSpeedChanged can parse it with InvariantInfo. For example, 1.5 in a comma-decimal
			// culture shows as "1,5x" while Tag holds "1.5".
			speed_custom_fast.Content = m_ApplicationSettings.FastPlaybackSpeed.ToString() + "x";
			speed_custom_fast.Tag     = m_ApplicationSettings.FastPlaybackSpeed.ToString( System.Globalization.CultureInfo.InvariantCulture.NumberFormat );
			speed_custom_slow.Content = m_ApplicationSettings.SlowPlaybackSpeed.ToString() + "x";
			speed_custom_slow.Tag     = m_ApplicationSettings.SlowPlaybackSpeed.ToString( System.Globalization.CultureInfo.InvariantCulture.NumberFormat );

			// In autohide mode the controls are hidden at once. The timer is built here but not
			// started.
			if (settings.AutohidePlayButtons)
			{
				HideGUI();

				m_AutohideTimer = new System.Windows.Forms.Timer
				{
					Interval = 1000 // 1 second
				};
				m_AutohideTimer.Tick += new System.EventHandler( OnTimedEvent );
			}
			else
			{
				// Switching autohide off stops and drops a timer left by an earlier Init, so no
				// further tick can hide the controls.
				if ( m_AutohideTimer != null )
				{
					m_AutohideTimer.Stop();
					m_AutohideTimer = null;
				}
				ShowGUI();
			}

			// The first call creates the player; later calls pass the updated settings to it.
			InitVideoPlayer();

			// Registered with handledEventsToo set to true because the slider marks the press as
			// handled itself. Without this, OnSliderMouseDown would never run for clicks on the
			// track.
			player_slider_bar.AddHandler( PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler( OnSliderMouseDown ), true );
		}

		/// <summary>
		/// On first use, creates the player, sets the volume slider from settings, hands the player
		/// every control it drives, and sets the filter paths. Otherwise it only pushes settings.
		/// </summary>
		private void InitVideoPlayer()
		{
			if ( m_VideoPlayer == null )
			{
				m_VideoPlayer = new CWpfVideoPlayer( ref m_ApplicationSettings );
				volume_slider_bar.Value = m_ApplicationSettings.Volume;

				m_VideoPlayer.Init( playButton, pauseButton, stopButton, forwardButton, rewindButton, captureButton, 
					fullscreenButton, player_slider_bar, player_current_time, player_total_time, panel_movie, volume_slider_bar );

				// The filter paths are built by plain string joining, so the configured paths are
				// read as relative to the application base directory.
				string current_path = AppDomain.CurrentDomain.BaseDirectory;
				m_VideoPlayer.SetFilterPaths( ( current_path + m_ApplicationSettings.LAVSplitterPath ), ( current_path + m_ApplicationSettings.LAVVideoDecoderPath ), ( current_path + m_ApplicationSettings.LAVAudioDecoderPath ) );
				m_VideoPlayer.SetBrawFilterPath( current_path + "BrawSource.ax" );
			}
			else
			{
				m_VideoPlayer.UpdateSettings( ref m_ApplicationSettings );
			}
		}

		/// <summary>
		/// Collapses the time text, position slider, speed list and volume slider when the width is
		/// under 400 units, leaving just the buttons. For example, 399 collapses them and 400 shows
		/// them again.
		/// </summary>
		private void AdjustVisibleButtons( double width )
		{
			const double switch_point = 400;
			if ( width < switch_point )
			{
				time_print.Visibility = Visibility.Collapsed;
				player_slider.Visibility = Visibility.Collapsed;
				speed_column.Visibility = Visibility.Collapsed;
				volume_slider_bar.Visibility = Visibility.Collapsed;
			}
			else
			{
				time_print.Visibility = Visibility.Visible;
				player_slider.Visibility = Visibility.Visible;
				speed_column.Visibility = Visibility.Visible;
				volume_slider_bar.Visibility = Visibility.Visible;
			}
		}

		public void UpdatePlayerWindowSize()
		{
			if ( m_VideoPlayer != null )
			{
				// Uses the panel's current size, so the control layout and the video area match
				// after an outside resize.
				AdjustVisibleButtons( panel.ActualWidth );
				m_VideoPlayer.UpdatePlayerWindowSize( panel.ActualWidth, panel.ActualHeight );
			}
		}

		/// <summary>
		/// Resets the capture file counter and sets the speed list to entry 3. That selection
		/// change raises OnSpeedChanged, which applies that entry's rate.
		/// </summary>
		public void SetSelectedVideo(string video_path)
		{
			if ( m_VideoPlayer != null )
			{
				const int normal_playback_speed_index = 3;
				panel_movie.Visibility = Visibility.Visible;
				m_CaptureSaveNo = 0;
				play_speed.SelectedIndex = normal_playback_speed_index;
				m_VideoPlayer.SetSelectedVideo(video_path);
			}
		}

		/// <summary>
		/// Reloads only when the id differs from the current video or the player reports UseMPV.
		/// Selecting the same video again on the other path keeps the current position. The title
		/// is set to the path with an empty main part.
		/// </summary>
		public void SetSelectedVideo(long video_id, string video_path, double video_length, string encrypted, byte[] IV, string key )
		{
			if ( m_VideoPlayer != null )
			{
                if ( ( video_id != m_VideoPlayer.GetCurrentVideoID() ) || m_VideoPlayer.UseMPV() )
				{
					MainWindow.m_MainWindow.UpdateVideoPlayerTitle( "", video_path );

					const int normal_playback_speed_index = 3;
					panel_movie.Visibility = Visibility.Visible;
					m_CaptureSaveNo = 0;
					play_speed.SelectedIndex = normal_playback_speed_index;
					m_VideoPlayer.SetSelectedVideo( video_id, video_path, video_length, encrypted, IV, key );
				}
			}
		}

		/// <summary>
		/// Seeks only if the id matches the loaded video, so a seek meant for another video is
		/// dropped silently.
		/// </summary>
		public void SetPlaybackPosition( long video_id, double seek_seconds )
		{
			if ( m_VideoPlayer != null )
			{
				if ( video_id == m_VideoPlayer.GetCurrentVideoID() )
				{
					m_VideoPlayer.Seek( seek_seconds );
				}
			}
		}

		/// <summary>
		/// Returns an empty string, not null, when no player exists.
		/// </summary>
		public string GetCurrentVideoPath()
		{
			if ( m_VideoPlayer != null )
			{
				return m_VideoPlayer.GetCurrentVideo();
			}

			return "";
		}

		public string GetSelectedVideoPath()
		{
			if ( m_VideoPlayer != null )
			{
				return m_VideoPlayer.GetSelectedVideoPath();
			}

			return "";
		}

		/// <summary>
		/// Stops playback, clears the selection and sets a localized title, with English text when
		/// a resource is missing. The movie panel is hidden even when no player exists.
		/// </summary>
		public void SetNoVideo()
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.StopMovie();
				m_VideoPlayer.SetNoSelectedVideo();

				string title = System.Windows.Application.Current.TryFindResource( "Pane_VideoPlayer" ) as string ?? "Video Player";
				string subtitle = System.Windows.Application.Current.TryFindResource( "Status_NoVideoSelectedInPlayer" ) as string ?? "No video selected in player";
				MainWindow.m_MainWindow.UpdateVideoPlayerTitle( title, subtitle );
			}
			panel_movie.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Notifies the proxy before awaiting the player's seek-and-play.
		/// </summary>
		public async Task PlayFromTimeMS( double seek_to_ms )
		{
			m_PlayerProxy.NotifyPlayFromTimeMS( seek_to_ms );
			await m_VideoPlayer.PlayFromTimeMS( seek_to_ms );
		}

		/// <summary>
		/// This handler is registered with handledEventsToo set to true, so it also runs when the
		/// slider has already handled the press. It stores the value under the pointer at the click.
		/// </summary>
		private void OnSliderMouseDown( object sender, MouseButtonEventArgs e )
		{
			m_MouseClicked = true;
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.SetIsClicked( m_MouseClicked );
			}
			Point click_pos = e.GetPosition( player_slider_bar );
			// Clamps the click ratio to [0,1] so clicks past either end map to the slider's
			// limits. For example, width 200, x = 50, range 0–120 gives ratio 0.25 and value 30.
			double click_ratio = Math.Max( 0.0, Math.Min( 1.0, click_pos.X / player_slider_bar.ActualWidth ) );
			m_SliderBarAtClick = player_slider_bar.Minimum + click_ratio * ( player_slider_bar.Maximum - player_slider_bar.Minimum );
		}

		/// <summary>
		/// After a plain click, seeks to the value saved at mouse-down and clears the click flag on
		/// the player. After a drag the flag is already false, so it seeks to the slider's current
		/// value.
		/// </summary>
		private void OnSliderMouseUp( object sender, MouseButtonEventArgs e )
		{
			if ( m_MouseClicked )
			{
				m_MouseClicked = false;
				// This seeks to the value under the pointer stored at mouse-down.
				m_VideoPlayer.Seek( m_SliderBarAtClick );
				if ( m_VideoPlayer != null )
				{
					m_VideoPlayer.SetIsClicked( m_MouseClicked );
				}
			}
			else
			{
				double target = player_slider_bar.Value;
				m_VideoPlayer.Seek( target );
			}
		}

		/// <summary>
		/// Sizes the video area to the panel before awaiting the player's own load step.
		/// </summary>
		private async void OnPlayerLoaded( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.UpdatePlayerWindowSize( panel.ActualWidth, panel.ActualHeight );
				await m_VideoPlayer.OnLoaded();
			}
		}

		/// <summary>
		/// Each transport button calls the player first, then reports the click to the main window.
		/// Nothing happens before Init.
		/// </summary>
		private void playButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.PlayMovie();
				MainWindow.m_MainWindow.NotifyVideoPlayerPlayClicked();
			}
		}

		private void pauseButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.PauseMovie();
				MainWindow.m_MainWindow.NotifyVideoPlayerPauseClicked();
			}
		}

		private void stopButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.StopMovie();
				MainWindow.m_MainWindow.NotifyVideoPlayerStoppedClicked();
			}
		}

		/// <summary>
		/// Ignored in fullscreen, where the panel size does not match the video output. Any
		/// exception during resize is swallowed, so a failed resize never leaves this handler.
		/// </summary>
		private void OnVideoAreaSizeChanged( object sender, System.Windows.SizeChangedEventArgs e )
		{
			try
			{
				if ( m_VideoPlayer != null && !m_VideoPlayer.IsFullscreen() )
				{
					AdjustVisibleButtons( e.NewSize.Width );
					m_VideoPlayer.UpdatePlayerWindowSize( e.NewSize.Width, e.NewSize.Height );
				}
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Scales the slider value by 10,000,000 before passing it to the player, so 2.5 becomes
		/// 25,000,000. It then refreshes the main window's frame selection for the current video.
		/// </summary>
		private async void OnPlayerSliderMoved( object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e )
		{
			if ( m_VideoPlayer != null )
			{
				long video_id = m_VideoPlayer.GetCurrentVideoID();
				double seconds_to_ms = e.NewValue * 10000000.0;
				m_VideoPlayer.UpdateCurrentVideoTime( seconds_to_ms );
				await MainWindow.m_MainWindow.UpdateFrameSelection( video_id );
			}
		}

		private async void captureButton_Click( object sender, System.Windows.RoutedEventArgs e )
		{
			await CaptureFrame();
		}

		/// <summary>
		/// Does nothing without a player or with an empty current video. Otherwise it records the
		/// current time in m_CapturedSingleFrameAt before asking the proxy for a capture, with null
		/// as the encrypted argument.
		/// </summary>
		public async Task CaptureFrame()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			string current_video = m_VideoPlayer.GetCurrentVideo();
			if ( current_video == "" )
			{
				return;
			}
			double current_time_ms = await m_VideoPlayer.GetCurrentTimeMSAsync();
			m_CapturedSingleFrameAt = current_time_ms;
			long id = m_VideoPlayer.GetCurrentVideoID();
			string encrypted = null;

			await m_PlayerProxy.CaptureSingleFrame( id, current_video, current_time_ms, encrypted );
		}

		/// <summary>
		/// Records the current time the same way as CaptureFrame but captures nothing. The
		/// Shift-held menu paths and the Cmd methods use it.
		/// </summary>
		public async Task UpdateCaptureTime()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			string current_video = m_VideoPlayer.GetCurrentVideo();
			if ( current_video == "" )
			{
				return;
			}
			double current_time_ms = await m_VideoPlayer.GetCurrentTimeMSAsync();
			m_CapturedSingleFrameAt = current_time_ms;
		}

		/// <summary>
		/// Stops autohide and jumps the hide storyboard to its end state without animating. It then
		/// collapses the slider and buttons before toggling fullscreen.
		/// </summary>
		public async void OnToggleFullscreen( object sender, ExecutedRoutedEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			if ( m_AutohideTimer != null )
			{
				m_AutohideTimer.Stop();
			}
			((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
			((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
			player_slider.Visibility = Visibility.Collapsed;
			movie_buttons.Visibility = Visibility.Collapsed;

			await m_VideoPlayer.ToggleFullscreen();
		}

		/// <summary>
		/// Same sequence as OnToggleFullscreen, for callers outside the command system.
		/// </summary>
		public async Task ToggleFullscreen()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			if ( m_AutohideTimer != null )
			{
				m_AutohideTimer.Stop();
			}
			((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
			((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
			player_slider.Visibility = Visibility.Collapsed;
			movie_buttons.Visibility = Visibility.Collapsed;

			await m_VideoPlayer.ToggleFullscreen();
		}

		private void OnCloseFullscreen( object sender, ExecutedRoutedEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			m_VideoPlayer.CloseFullscreen();
		}

		public void CloseFullscreen()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			m_VideoPlayer.CloseFullscreen();
		}

		/// <summary>
		/// Unlike the toggle methods, it hides the controls only when an autohide timer exists. It
		/// always enters fullscreen and never leaves it.
		/// </summary>
		private async void OnFullscreen( object sender, RoutedEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			if ( m_AutohideTimer != null )
			{
				m_AutohideTimer.Stop();
				((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
				((Storyboard)FindResource( "animate_to_hide" )).SkipToFill();
				player_slider.Visibility = Visibility.Collapsed;
				movie_buttons.Visibility = Visibility.Collapsed;
			}

			await m_VideoPlayer.GoToFullscreen();
		}

		public void PauseMovie()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			// OnVisibilityChanged calls this a second time to bring back playback it paused, while
			// PauseNoToggleMovie is the separate entry point.
			m_VideoPlayer.PauseMovie();
		}

		public void PauseNoToggleMovie()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.PauseNoToggleMovie();
		}

		public void ScrubSeek( double seek_to_seconds, bool coarse = true )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.ScrubSeek( seek_to_seconds, coarse );
		}

		public void SetScrubbing( bool scrubbing )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.SetScrubbing( scrubbing );
		}

		public void UnPauseMovie()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.UnPauseMovie();
		}

		public void Play()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			// Clears the recorded capture time to the -1 "not saved" value before playing.
			m_CapturedSingleFrameAt = -1;
			m_VideoPlayer.PlayMovie();
		}

		public void Stop()
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.StopMovie();
			}
		}

		public void NoSelectedVideo()
		{
			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.SetNoSelectedVideo();
			}
		}

		private void ShowGUI()
		{
			// Runs the show storyboard on both control groups only when they are marked hidden.
			if ( m_ShowGui == false )
			{
				((Storyboard)FindResource( "animate_to_show" )).Begin( player_slider );
				((Storyboard)FindResource( "animate_to_show" )).Begin( movie_buttons );
				m_ShowGui = true;
			}
		}

		/// <summary>
		/// Shows the controls on any mouse movement while a current video path exists. Stopping and
		/// then starting the timer restarts its one-second interval, so the controls hide one
		/// second after the last movement.
		/// </summary>
		protected override void OnMouseMove( System.Windows.Input.MouseEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			// Mouse can be over video with nothing playing
			if ( m_VideoPlayer.GetCurrentVideo() != null )
			{
				ShowGUI();
				if ( m_AutohideTimer != null )
				{
					m_AutohideTimer.Stop();
					m_AutohideTimer.Start();
				}
			}
		}

		/// <summary>
		/// Returns without stopping the timer while the pointer is over the buttons or slider, so
		/// the check repeats every second. It hides only when the pointer's panel coordinates are
		/// below the panel's width and height. For example, on a 640x360 panel a pointer at (700,
		/// 100) keeps the controls shown.
		/// </summary>
		private void OnTimedEvent( Object sender, EventArgs e )
		{
			if ( m_ShowGui == true )
			{
				if ( movie_buttons.IsMouseOver || player_slider.IsMouseOver )
				{
					// Running over buttons or slider. We consider this okay, and don't autohide while
					// the mouse is over the buttons
					return;
				}

				// We need to check again if mouse is over, and only hide if it is not (over slider or buttons)
				double cur_mouse_x = System.Windows.Input.Mouse.GetPosition( panel ).X;
				double cur_mouse_y = System.Windows.Input.Mouse.GetPosition( panel ).Y;

				// We shuld also ignore mouse positions outside the panel
				if ( ( cur_mouse_x < panel.ActualWidth ) && ( cur_mouse_y < panel.ActualHeight ) )
				{
					HideGUI();
				}
			}
		}

		/// <summary>
		/// Stops the timer first, so no tick fires while the controls are hidden; the next
		/// OnMouseMove starts it again.
		/// </summary>
		private void HideGUI()
		{
			if ( m_AutohideTimer != null )
			{
				m_AutohideTimer.Stop();
			}
			m_ShowGui = false;
			((Storyboard)FindResource( "animate_to_hide" )).Begin( player_slider );
			((Storyboard)FindResource( "animate_to_hide" )).Begin( movie_buttons );
		}

		/// <summary>
		/// With no player, the state queries report not playing, stopped and not paused.
		/// </summary>
		public bool IsVideoPlaying()
		{
			if ( m_VideoPlayer == null )
			{
				return false;
			}

			return m_VideoPlayer.IsVideoPlaying();
		}

		public bool IsVideoStopped()
		{
			if ( m_VideoPlayer == null )
			{
				return true;
			}

			return m_VideoPlayer.IsVideoStopped();
		}

		public bool IsVideoPaused()
		{
			if ( m_VideoPlayer == null )
			{
				return false;
			}

			return m_VideoPlayer.IsVideoPaused();
		}

		/// <summary>
		/// Returns 0.0 when no player exists.
		/// </summary>
		public async Task<double> GetCurrentTimeMS()
		{
			if ( m_VideoPlayer == null )
			{
				return 0.0;
			}

			return await m_VideoPlayer.GetCurrentTimeMSAsync();
		}

		public CWpfVideoPlayer GetWpfPlayer()
		{
			return m_VideoPlayer;
		}

		/// <summary>
		/// Pauses a playing video for the drag and remembers to resume. It also clears the click
		/// flag, so the mouse-up that ends the drag seeks to the slider value.
		/// </summary>
		private void OnDragStarted( object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			if ( m_VideoPlayer.IsVideoPlaying() )
			{
				// We need to pause while we gather up the frames from scrubbing.
				m_ResumeAfterDrag = true;
				m_VideoPlayer.PauseMovie();
			}
			m_VideoPlayer.SetDraggingSlider( true );
			m_MouseClicked = false;
			m_VideoPlayer.SetIsClicked( m_MouseClicked );
		}

		/// <summary>
		/// Ends drag mode, resumes only if the drag paused playback, then refreshes the main
		/// window's frame selection.
		/// </summary>
		private async void OnDragCompleted( object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e )
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}

			m_VideoPlayer.SetDraggingSlider( false );
			if ( m_ResumeAfterDrag )
			{
				// Resume playing
				m_VideoPlayer.UnPauseMovie();
				m_ResumeAfterDrag = false;
			}
			await MainWindow.m_MainWindow.UpdateFrameSelection( m_VideoPlayer.GetCurrentVideoID() );
		}

		private void OnVolumeChanged( object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e )
		{
			if ( m_VideoPlayer != null )
			{
				// Written into the shared settings as well as the player, so the volume lasts
				// beyond this panel. Changes before the player exists are ignored.
				m_ApplicationSettings.Volume = e.NewValue;
				m_VideoPlayer.SetVolume( e.NewValue );
			}
		}

		/// <summary>
		/// Unlike CaptureFrame, it passes the player's encrypted value to the proxy and leaves
		/// m_CapturedSingleFrameAt unchanged.
		/// </summary>
		private async void OnCaptureToPreview( object sender, RoutedEventArgs e )
		{
			string current_video = m_VideoPlayer.GetCurrentVideo();
			string encrypted = m_VideoPlayer.GetEncrypted();
			double current_time_ms = await m_VideoPlayer.GetCurrentTimeMSAsync();
			long id = m_VideoPlayer.GetCurrentVideoID();
			await m_PlayerProxy.CaptureSingleFrameToPreview( id, current_video, current_time_ms, encrypted );
		}

		private async void OnCaptureToFile( object sender, RoutedEventArgs e )
		{
			string current_video = m_VideoPlayer.GetCurrentVideo();
			string encrypted = m_VideoPlayer.GetEncrypted();
			// Builds the default name from the text after the last backslash, minus the extension.
			// For example, "C:\v\clip.mp4" gives "clip", and after one save "clip_1". A dot or
			// backslash at index 0 is kept.
			int last_separator_index = current_video.LastIndexOf( '\\' );
			string default_name = current_video;

			if ( last_separator_index > 0 )
			{
				default_name = current_video.Substring( last_separator_index + 1 );
			}
			int last_dot_index = default_name.LastIndexOf( '.' );
			if ( last_dot_index > 0 )
			{
				default_name = default_name.Substring( 0, last_dot_index );
			}

			var dialog = new SaveFileDialog();
			dialog.InitialDirectory = m_LastSaveFolder;
			if ( m_CaptureSaveNo > 0 )
			{
				default_name += "_";
				default_name += (m_CaptureSaveNo).ToString();
			}
			dialog.FileName = default_name;
			dialog.DefaultExt = ".jpg";
			dialog.Filter = "Jpeg file (.jpg)|*.jpg";

			// Show save file dialog box
			var result = dialog.ShowDialog();
			// Process save file dialog box results
			if ( result == true )
			{
				string path = dialog.FileName;
				// GetDirectoryName can return null, for example for a root path, so an empty
				// string is used instead.
				m_LastSaveFolder = System.IO.Path.GetDirectoryName( path ) ?? ""; // Save current for a new insert
				m_CaptureSaveNo++;

				// The time is read after the modal dialog closes, so the capture uses the position
				// when the save was confirmed.
				double current_time_ms = await m_VideoPlayer.GetCurrentTimeMSAsync();
				long id = m_VideoPlayer.GetCurrentVideoID();
				await m_PlayerProxy.CaptureSingleFrameToFile( id, current_video, current_time_ms, path, encrypted );
			}
		}

		public void BeginFastForward()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.BeginFastForward();
		}

		public void BeginFastBackward()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.BeginFastBackward();
		}

		public void EndFastPlay()
		{
			if ( m_VideoPlayer == null )
			{
				return;
			}
			m_VideoPlayer.EndFastPlay();
		}

		/// <summary>
		/// Fast play lasts only while the button is held: mouse-down starts it and mouse-up ends
		/// it, for both directions.
		/// </summary>
		private void OnForwardMouseDown( object sender, MouseButtonEventArgs e )
		{
			BeginFastForward();
		}

		private void OnForwardMouseUp( object sender, MouseButtonEventArgs e )
		{
			EndFastPlay();
		}

		private void OnBackwardMouseDown( object sender, MouseButtonEventArgs e )
		{
			BeginFastBackward();
		}

		private void OnBackwardMouseUp( object sender, MouseButtonEventArgs e )
		{
			EndFastPlay();
		}

		/// <summary>
		/// Moves the speed selection one entry toward index 0 and stops at the first entry.
		/// PlaySlower moves toward the last entry. Both raise OnSpeedChanged.
		/// </summary>
		public void PlayFaster()
		{
			if ( play_speed.SelectedIndex > 0 )
			{
				play_speed.SelectedIndex = play_speed.SelectedIndex - 1;
			}
		}

		public void PlaySlower()
		{
			if ( play_speed.SelectedIndex < play_speed.Items.Count - 1 )
			{
				play_speed.SelectedIndex = play_speed.SelectedIndex + 1;
			}
		}

		/// <summary>
		/// Falls back to rate 1.0 when nothing is selected or the item's container has not been
		/// generated. Otherwise it parses the item's Tag in the invariant culture.
		/// </summary>
		private void OnSpeedChanged( object sender, SelectionChangedEventArgs e )
		{
			if ( m_InChangeSpeed == true )
			{
				return;
			}
			m_InChangeSpeed = true;
			float current_play_speed = 1.0f;
			if ( play_speed.SelectedItem != null )
			{
				ListBoxItem current_item = play_speed.ItemContainerGenerator.ContainerFromItem( play_speed.SelectedItem ) as ListBoxItem;
				if ( current_item != null )
				{
					current_play_speed = float.Parse( current_item.Tag.ToString(), NumberFormatInfo.InvariantInfo );
				}
			}
			SetPlaybackRate( current_play_speed );
			m_InChangeSpeed = false;
		}

		/// <summary>
		/// Rates that CWpfVideoPlayer.IsValidPlaybackRate rejects are dropped, leaving the previous
		/// rate.
		/// </summary>
		private void SetPlaybackRate( float current_play_speed )
		{
			if ( !CWpfVideoPlayer.IsValidPlaybackRate( current_play_speed ) )
			{
				return;
			}

			if ( m_VideoPlayer != null )
			{
				m_VideoPlayer.SetPlaybackRate( current_play_speed );
			}
		}

		private async void SliderMouseMove( object sender, System.Windows.Input.MouseEventArgs e )
		{
			// mouse over the popup shows "x" location
			Point relative_point = e.GetPosition( ( sender as System.Windows.FrameworkElement ) );
			double rx = relative_point.X;
			double ry = 0.0;

			// Maps the pointer x over the grid's Width to a value within the slider range,
			// truncated to long. For example, width 400, x = 100, range 0–120 gives 30. The
			// vertical position is always passed as 0.
			long time = (long)(((float)rx / (float)player_slider_grid.Width) * (player_slider_bar.Maximum - player_slider_bar.Minimum));
			long video_id = GetWpfPlayer().GetSelectedVideoID();
			await m_PlayerProxy.UpdatePlayerPopupAsync( rx, ry, ( sender as System.Windows.FrameworkElement ), video_id, time );
		}

		/// <summary>
		/// Shows the preview popup only when a video with a non-negative id is loaded.
		/// </summary>
		private void SliderMouseEntry( object sender, System.Windows.Input.MouseEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				long video_id = m_VideoPlayer.GetCurrentVideoID();
				if ( video_id >= 0 )
				{
					m_PlayerProxy.SetPopupPlacementTarget( player_slider );
					m_PlayerProxy.ShowPreviewPopup();
				}
			}
		}

		private void SliderMouseLeave( object sender, System.Windows.Input.MouseEventArgs e )
		{
			m_PlayerProxy.HidePreviewPopup();
		}

		/// <summary>
		/// Hiding pauses a playing video and remembers it. Showing the panel again calls PauseMovie
		/// once more only in that case and clears the flag.
		/// </summary>
		private void OnVisibilityChanged( object sender, System.Windows.DependencyPropertyChangedEventArgs e )
		{
			if ( m_VideoPlayer != null )
			{
				if ( this.IsVisible == false )
				{
					if ( m_VideoPlayer.IsVideoPlaying() )
					{
						m_VideoPlayer.PauseMovie();
						m_WasPausedOnVisibility = true;
					}
				}
				else if ( m_WasPausedOnVisibility )
				{
					m_VideoPlayer.PauseMovie();
					m_WasPausedOnVisibility = false;
				}
			}
		}

		static private bool IsShiftDown()
		{
			if ( Keyboard.IsKeyDown( Key.LeftShift ) || Keyboard.IsKeyDown( Key.RightShift ) )
			{
				return true;
			}
			return false;
		}

		static private bool IsCtrlDown()
		{
			if ( Keyboard.IsKeyDown( Key.LeftCtrl ) || Keyboard.IsKeyDown( Key.RightCtrl ) )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stops early with a notification when no clip is selected. Otherwise it pauses, reads the
		/// current time, and rejects a start at or after the clip's end; an end of 5000 rejects
		/// 5000 but accepts 4999. After a valid set, it captures again to refresh the preview.
		/// </summary>
		public async Task SetAsPlaylistClipStartCmd()
		{
			if ( MainWindow.m_MainWindow.IsPlaylistClipSelected() == false )
			{
				// We have a combination that is possible to damage data, so we halt here after notification.
				MainWindow.m_MainWindow.ShowNotificationMessage( System.Windows.Application.Current.TryFindResource( "Notification_SelectPlaylistClip" ) as string ?? "Select a playlist clip" );
				return;
			}

			// Since we will update data and may lead to previews, we should stop video from playing (if it is)
			if ( IsVideoPlaying() )
			{
				PauseMovie();
			}

			await UpdateCaptureTime();

			MainWindow.ExtendedVideoClip current_clip = MainWindow.m_MainWindow.GetSelectedPlaylistClip();
			if ( m_CapturedSingleFrameAt >= current_clip.EndTime )
			{
				MainWindow.m_MainWindow.ShowNotificationMessage( System.Windows.Application.Current.TryFindResource( "Notification_ClipStartBeforeEnd" ) as string ?? "Clip can not have a start before its end" );
				return; // Notify of this problem
			}
			long video_id = m_VideoPlayer.GetCurrentVideoID();
			if ( video_id != -1 )
			{
				await MainWindow.m_MainWindow.SetPlaylistClipStart( video_id, m_CapturedSingleFrameAt );

				// We capture new marker update, to update preview
				await CaptureFrame();
			}
		}
		
		/// <summary>
		/// Context-menu version: it shows a dialog when no clip is selected and does no start/end
		/// order check. With Shift held it only records the time instead of capturing a frame.
		/// </summary>
		private async void OnSetAsPlaylistClipStart( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( MainWindow.m_MainWindow.IsPlaylistClipSelected() == false )
			{
				// We have a combination that is possible to damage data, so we halt here after notification.
				var title = Application.Current.TryFindResource( "Dialog_Playlist_Title" ) as string ?? "Playlist";
				var message = Application.Current.TryFindResource( "Dialog_SelectPlaylistClip_Message" ) as string ?? "Select a playlist clip to update";
				FvcDialog ep = new FvcDialog( title, message );
				ep.ShowDialog();
				return;
			}

			if ( !IsShiftDown() )
			{
				await CaptureFrame();
			}
			else
			{
				await UpdateCaptureTime();
			}
			long video_id = m_VideoPlayer.GetCurrentVideoID();
			if ( video_id != -1 )
			{
				await MainWindow.m_MainWindow.SetPlaylistClipStart( video_id, m_CapturedSingleFrameAt );
			}
		}

		/// <summary>
		/// Mirrors SetAsPlaylistClipStartCmd, but rejects an end at or before the clip's start
		/// time.
		/// </summary>
		public async Task SetAsPlaylistClipEndCmd()
		{
			if ( MainWindow.m_MainWindow.IsPlaylistClipSelected() == false )
			{
				// We have a combination that is possible to damage data, so we halt here after notification.
				MainWindow.m_MainWindow.ShowNotificationMessage( System.Windows.Application.Current.TryFindResource( "Notification_SelectPlaylistClip" ) as string ?? "Select a playlist clip" );
				return;
			}

			// Since we will update data and may lead to previews, we should stop video from playing (if it is)
			if ( IsVideoPlaying() )
			{
				PauseMovie();
			}

			await UpdateCaptureTime();

			MainWindow.ExtendedVideoClip current_clip = MainWindow.m_MainWindow.GetSelectedPlaylistClip();
			if ( m_CapturedSingleFrameAt <= current_clip.StartTime )
			{
				MainWindow.m_MainWindow.ShowNotificationMessage( System.Windows.Application.Current.TryFindResource( "Notification_ClipEndBeforeStart" ) as string ?? "Clip can not end before it starts" );
				return; // Notify of this problem
			}
			long video_id = m_VideoPlayer.GetCurrentVideoID();
			if ( video_id != -1 )
			{
				await MainWindow.m_MainWindow.SetPlaylistClipEnd( video_id, m_CapturedSingleFrameAt );

				// We capture new marker update, to update preview
				await CaptureFrame();
			}
		}

		/// <summary>
		/// Context-menu counterpart of SetAsPlaylistClipEndCmd, with the same dialog and Shift
		/// handling as OnSetAsPlaylistClipStart.
		/// </summary>
		private async void OnSetAsPlaylistClipEnd( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( MainWindow.m_MainWindow.IsPlaylistClipSelected() == false )
			{
				// We have a combination that is possible to damage data, so we halt here after notification.
				var title = Application.Current.TryFindResource( "Dialog_Playlist_Title" ) as string ?? "Playlist";
				var message = Application.Current.TryFindResource( "Dialog_SelectPlaylistClip_Message" ) as string ?? "Select a playlist clip to update";
				FvcDialog ep = new FvcDialog( title, message );
				ep.ShowDialog();
				return;
			}

			if ( !IsShiftDown() )
			{
				await CaptureFrame();
			}
			else
			{
				await UpdateCaptureTime();
			}
			long video_id = m_VideoPlayer.GetCurrentVideoID();
			if ( video_id != -1 )
			{
				await MainWindow.m_MainWindow.SetPlaylistClipEnd( video_id, m_CapturedSingleFrameAt );
			}
		}

		private async void OnAddToPlaylist( object sender, System.Windows.RoutedEventArgs e )
		{
			if ( MainWindow.m_MainWindow.IsPlaylistSelected() == false )
			{
				// We have a combination that is possible to damage data, so we halt here after notification.
				var title = Application.Current.TryFindResource( "Dialog_Playlist_Title" ) as string ?? "Playlist";
				var message = Application.Current.TryFindResource( "Dialog_SelectPlaylistForClip_Message" ) as string ?? "Select a playlist for the clip";
				FvcDialog ep = new FvcDialog( title, message );
				ep.ShowDialog();
				return;
			}

			// With Shift held, nothing refreshes the time, so the stored value is reused; it is -1
			// if Play ran since the last capture. The end time is passed as -1.
			if ( !IsShiftDown() )
			{
				await CaptureFrame();
			}
			long video_id = m_VideoPlayer.GetCurrentVideoID();
			if ( video_id != -1 )
			{
				await MainWindow.m_MainWindow.AddToPlaylist( video_id, m_CapturedSingleFrameAt, -1 );
			}
		}

		public void Recreate()
		{
			m_VideoPlayer.ReCreateVideoWindow();
		}

		/// <summary>
		/// Depth-first search of the logical tree that returns the first element with the given
		/// Uid, or null. A context menu is not a logical child, so for an FvcPureImageButton the
		/// menu attached to it is searched separately.
		/// </summary>
		public static UIElement GetByUid( DependencyObject rootElement, string uid )
		{
			foreach ( UIElement element in LogicalTreeHelper.GetChildren( rootElement ).OfType<UIElement>() )
			{
				if ( element.Uid == uid )
				{
					return element;
				}
				UIElement resultChildren = GetByUid( element, uid );
				if ( resultChildren != null )
				{
					return resultChildren;
				}
			}

			// We had a special problem with capture button needing this, since it was inside an ContentControl
			if ( rootElement is FvcPureImageButton )
			{
				UIElement element = (rootElement as ContentControl).ContextMenu;
				if ( element != null )
				{
					if ( element.Uid == uid )
					{
						return element;
					}
					UIElement resultChildren = GetByUid( element, uid );
					if ( resultChildren != null )
					{
						return resultChildren;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Forces a pause so a frame is on screen, then sets the menu items. With a playlist and a
		/// clip, all three are enabled. With a playlist but no clip, only add is enabled. With no
		/// playlist, none are.
		/// </summary>
		private void OnOpeningCaptureContext( object sender, RoutedEventArgs e )
		{
			if ( m_VideoPlayer != null && !m_VideoPlayer.IsVideoPaused() )
			{
				m_VideoPlayer.PauseMovie(); // Force pause so we can display frame
				MainWindow.m_MainWindow.NotifyVideoPlayerPauseClicked();
			}
			if ( MainWindow.m_MainWindow.IsPlaylistSelected() == true )
			{
				if ( MainWindow.m_MainWindow.IsPlaylistClipSelected() == true )
				{
					var mi_1 = GetByUid( captureButton, "id_set_playlist_start" );
					var mi_2 = GetByUid( captureButton, "id_set_playlist_end" );
					mi_1.IsEnabled = true;
					mi_2.IsEnabled = true;
				}
				else
				{
					var mi_1 = GetByUid( captureButton, "id_set_playlist_start" );
					var mi_2 = GetByUid( captureButton, "id_set_playlist_end" );
					mi_1.IsEnabled = false;
					mi_2.IsEnabled = false;
				}
				var mi_3 = GetByUid( captureButton, "id_add_to_playlist" );
				mi_3.IsEnabled = true;
			}
			else
			{
				var mi_1 = GetByUid( captureButton, "id_set_playlist_start" );
				var mi_2 = GetByUid( captureButton, "id_set_playlist_end" );
				var mi_3 = GetByUid( captureButton, "id_add_to_playlist" );
				mi_1.IsEnabled = false;
				mi_2.IsEnabled = false;
				mi_3.IsEnabled = false;

			}
		}

		/// <summary>
		/// Ctrl-click marking state: MarkedVideo is -1 when no mark is pending, and MarkedTime
		/// holds the first click's time.
		/// </summary>
		private double MarkedTime = 0.0;
		private long MarkedVideo = -1;

		/// <summary>
		/// Adds the clip only when a playlist is selected; otherwise nothing happens.
		/// </summary>
		private async Task AddClip( long video_id, double start_time, double end_time )
		{
			if ( MainWindow.m_MainWindow.IsPlaylistSelected() == false )
			{
				return;
			}
			await MainWindow.m_MainWindow.AddToPlaylist( video_id, start_time, end_time );
		}

		/// <summary>
		/// The first Ctrl-click on a video stores a mark. A second one on the same video adds a
		/// clip from the mark to now and clears the mark. Clicking another video starts a new mark
		/// instead.
		/// </summary>
		private async Task MarkVideo()
		{
			if ( !MainWindow.m_MainWindow.IsPlaylistSelected() )
			{
				string message = Application.Current.TryFindResource( "Status_SelectPlaylistToMarkClips" ) as string ?? "Select a playlist to mark clips";
				MainWindow.m_MainWindow.UpdateVideoPlayerTitle("", message );
				return;
			}
			double current_time_ms = await m_VideoPlayer.GetCurrentTimeMSAsync();
			long video_id = m_VideoPlayer.GetCurrentVideoID();

			if ( MarkedVideo != video_id )
			{
				MarkedVideo = video_id;
				MarkedTime = current_time_ms;
				// The title shows MarkedTime as whole seconds added to DateTime zero; for example,
				// 3725 shows as "01:02:05".
				DateTime date = new DateTime( 0 );
				date = date.AddSeconds( MarkedTime );
				string time_string = string.Format( NumberFormatInfo.InvariantInfo, "{0:HH:mm:ss}", date );
				GetCurrentVideoPath();
				MainWindow.m_MainWindow.UpdateVideoPlayerTitle( "", "[Marked from:]" + time_string + "-" );
			}
			else
			{
				await AddClip( MarkedVideo, MarkedTime, current_time_ms );
				MarkedVideo = -1;
				string path  = GetCurrentVideoPath();
				MainWindow.m_MainWindow.UpdateVideoPlayerTitle( "VideoPlayer", path );
			}
		}

		/// <summary>
		/// Shift captures a frame and Ctrl marks a clip; with both held, both run in that order. A
		/// plain click pauses if playing, resumes if paused, and otherwise starts playback through
		/// Play, which clears the recorded capture time.
		/// </summary>
		private async void OnMouseLeftButtonDownMovieArea( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			// Play/Pause from mouse click
			if ( IsShiftDown() || IsCtrlDown() )
			{
				if ( IsShiftDown() )
				{
					await CaptureFrame();
				}
				if ( IsCtrlDown() )
				{
					await MarkVideo();
				}
			}
			else
			{
				if ( IsVideoPlaying() )
				{
					PauseMovie();
				}
				else if ( IsVideoPaused() )
				{
					UnPauseMovie();
				}
				else
				{
					Play();
				}
			}
		}

		public void TextInput( string text_input )
		{
			m_VideoPlayer.TextInput( text_input );
		}
	}
}
