// CWpfVideoPlayer: drives the player panel (VideoPlayerWindow, Fullscreen) and is the transport the
// folder tree, scripts and DeviceInput/WpfTransportTarget reach. It shipped in the C++/CLI
// VideoPlayer.dll and no source of it is here; it is written from its callers and kept in the
// client because it works on the client's ApplicationSettings and on MyHwndHost (VideoPlayer).
// Playback goes through MyHwndHost to the native player, a stand-in in stubs/VideoPlayer that keeps
// position, length, rate and volume but decodes nothing.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VideoPlayer;

namespace ZalnoNia
{
	public class CWpfVideoPlayer : IVideoPlayer
	{
		private enum PlayState { Stopped, Playing, Paused }

		/// <summary>
		/// The native player counts time in 100-ns units.
		/// </summary>
		private const double UnitsPerSecond = 10000000.0;
		private const double FastBackwardStepSeconds = 1.0;

		private ApplicationSettings m_ApplicationSettings;
		private RangeBase m_SliderBar;
		private TextBlock m_CurrentTime;
		private TextBlock m_TotalTime;
		private Panel m_PanelMovie;
		private RangeBase m_VolumeBar;
		private MyHwndHost m_VideoWindow;
		private Fullscreen m_Fullscreen;
		private DispatcherTimer m_PositionTimer;
		private DispatcherTimer m_FastBackwardTimer;
		private int m_Width = 64;
		private int m_Height = 64;

		private long m_SelectedVideoID = -1;
		private string m_SelectedVideoPath = "";
		private string m_SelectedEncrypted;
		private long m_CurrentVideoID = -1;
		private string m_CurrentVideo = "";
		private string m_Encrypted;

		private PlayState m_State = PlayState.Stopped;
		private double m_Volume;
		private float m_PlaybackRate = 1.0f;
		private bool m_IsClicked;
		private bool m_DraggingSlider;
		private bool m_Scrubbing;
		private bool m_FastPlay;
		private bool m_PlayingBeforeFastPlay;

		public CWpfVideoPlayer ( ref ApplicationSettings settings )
		{
			m_ApplicationSettings = settings;
			m_Volume = settings.Volume;
		}

		public void UpdateSettings ( ref ApplicationSettings settings )
		{
			m_ApplicationSettings = settings;
		}

		/// <summary>
		/// Takes the panel's controls and puts the video window into panel_movie. The buttons keep
		/// their own handlers in the panel.
		/// </summary>
		public void Init ( Button play, Button pause, Button stop, Button forward, Button rewind, Button capture,
			Button fullscreen, RangeBase slider_bar, TextBlock current_time, TextBlock total_time, Panel panel_movie,
			RangeBase volume_bar )
		{
			m_SliderBar = slider_bar;
			m_CurrentTime = current_time;
			m_TotalTime = total_time;
			m_PanelMovie = panel_movie;
			m_VolumeBar = volume_bar;

			m_PositionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds( 200 ) };
			m_PositionTimer.Tick += OnPositionTick;

			CreateVideoWindow();
		}

		/// <summary>
		/// The LAV and BRAW filters belong to the native DirectShow graph, which the stand-in does
		/// not build.
		/// </summary>
		public void SetFilterPaths ( string splitter_path, string video_decoder_path, string audio_decoder_path )
		{
		}

		public void SetBrawFilterPath ( string braw_path )
		{
		}

		public Task OnLoaded ()
		{
			return Task.CompletedTask;
		}

		public void UpdatePlayerWindowSize ( double width, double height )
		{
			m_Width = (int)width;
			m_Height = (int)height;
			if ( m_VideoWindow != null && m_Fullscreen == null )
			{
				m_VideoWindow.Width = width;
				m_VideoWindow.Height = height;
				m_VideoWindow.SetWindowSize( m_Width, m_Height );
			}
		}

		public bool UseMPV ()
		{
			// This player plays through DirectShow only.
			return false;
		}

		/// <summary>
		/// Selects a file that is not in the catalog; PlayMovie opens it.
		/// </summary>
		public void SetSelectedVideo ( string video_path )
		{
			m_SelectedVideoID = -1;
			m_SelectedVideoPath = video_path ?? "";
			m_SelectedEncrypted = null;
		}

		/// <summary>
		/// Selects a catalog video; PlayMovie opens it. The native player reads the length from
		/// the file itself.
		/// </summary>
		public void SetSelectedVideo ( long video_id, string video_path, double video_length, string encrypted, byte[] IV, string key )
		{
			m_SelectedVideoID = video_id;
			m_SelectedVideoPath = video_path ?? "";
			m_SelectedEncrypted = encrypted;
		}

		public void SetNoSelectedVideo ()
		{
			EndFastPlay();
			m_SelectedVideoID = -1;
			m_SelectedVideoPath = "";
			m_SelectedEncrypted = null;
			m_CurrentVideoID = -1;
			m_CurrentVideo = "";
			m_Encrypted = null;
			m_State = PlayState.Stopped;
			m_PositionTimer?.Stop();
			m_VideoWindow?.Destroy();
			UpdateTotalTime();
			UpdatePositionUI( 0.0 );
		}

		public long GetCurrentVideoID () { return m_CurrentVideoID; }
		public long GetSelectedVideoID () { return m_SelectedVideoID; }
		public string GetCurrentVideo () { return m_CurrentVideo; }
		public string GetSelectedVideoPath () { return m_SelectedVideoPath; }
		public string GetEncrypted () { return m_Encrypted; }

		public bool IsVideoPlaying () { return m_State == PlayState.Playing; }
		public bool IsVideoPaused () { return m_State == PlayState.Paused; }
		public bool IsVideoStopped () { return m_State == PlayState.Stopped; }

		/// <summary>
		/// Opens the selected video when it is not the one in the player, else starts the one in
		/// the player from where it stands.
		/// </summary>
		public void PlayMovie ()
		{
			if ( m_VideoWindow == null )
			{
				return;
			}
			if ( m_SelectedVideoPath != "" && ( m_SelectedVideoID != m_CurrentVideoID || m_SelectedVideoPath != m_CurrentVideo ) )
			{
				if ( !m_VideoWindow.Play( m_SelectedVideoPath, 0, 0 ) )
				{
					return;
				}
				m_CurrentVideoID = m_SelectedVideoID;
				m_CurrentVideo = m_SelectedVideoPath;
				m_Encrypted = m_SelectedEncrypted;
				ApplyVolume();
				m_VideoWindow.SetPlaybackRate( m_PlaybackRate );
				UpdateTotalTime();
			}
			else if ( m_CurrentVideo != "" )
			{
				m_VideoWindow.Start();
			}
			else
			{
				return;
			}
			m_State = PlayState.Playing;
			m_PositionTimer.Start();
		}

		public Task PlayFromTimeMS ( double time_ms )
		{
			PlayMovie();
			Seek( time_ms / 1000.0 );
			return Task.CompletedTask;
		}

		/// <summary>
		/// Toggles: pauses a playing video and resumes a paused one.
		/// </summary>
		public void PauseMovie ()
		{
			if ( m_State == PlayState.Playing )
			{
				PauseNoToggleMovie();
			}
			else if ( m_State == PlayState.Paused )
			{
				UnPauseMovie();
			}
		}

		public void PauseNoToggleMovie ()
		{
			if ( m_State != PlayState.Playing )
			{
				return;
			}
			m_VideoWindow.Pause();
			m_State = PlayState.Paused;
			UpdatePositionUI( GetPlayPosition() );
		}

		public void UnPauseMovie ()
		{
			if ( m_State != PlayState.Paused )
			{
				return;
			}
			m_VideoWindow.Start();
			m_State = PlayState.Playing;
			m_PositionTimer.Start();
		}

		/// <summary>
		/// Stops and rewinds; the video stays in the player.
		/// </summary>
		public void StopMovie ()
		{
			EndFastPlay();
			if ( m_CurrentVideo != "" )
			{
				m_VideoWindow.Stop();
			}
			m_State = PlayState.Stopped;
			m_PositionTimer?.Stop();
			UpdatePositionUI( 0.0 );
		}

		public void Seek ( double seconds )
		{
			if ( m_CurrentVideo == "" )
			{
				return;
			}
			m_VideoWindow.Seek( (long)( seconds * UnitsPerSecond ) );
			UpdatePositionUI( GetPlayPosition() );
		}

		/// <summary>
		/// Coarse seeks may land on a key frame; fine ones are merged when they come faster than
		/// the player can follow.
		/// </summary>
		public void ScrubSeek ( double seconds, bool coarse )
		{
			if ( m_CurrentVideo == "" )
			{
				return;
			}
			long offset_time = (long)( seconds * UnitsPerSecond );
			if ( coarse )
			{
				m_VideoWindow.SeekScrub( offset_time );
			}
			else
			{
				m_VideoWindow.SeekCoalesced( offset_time );
			}
		}

		/// <summary>
		/// While scrubbing, the slider shows the scrub target instead of the playing position.
		/// </summary>
		public void SetScrubbing ( bool scrubbing )
		{
			m_Scrubbing = scrubbing;
		}

		public void UpdateScrubUI ( double seconds )
		{
			UpdatePositionUI( seconds );
		}

		public void SetIsClicked ( bool clicked )
		{
			m_IsClicked = clicked;
		}

		public void SetDraggingSlider ( bool dragging )
		{
			m_DraggingSlider = dragging;
		}

		/// <summary>
		/// Called on every slider value change with the time in 100-ns units. While the thumb is
		/// dragged the player follows it; the time text always does.
		/// </summary>
		public void UpdateCurrentVideoTime ( double time )
		{
			if ( m_DraggingSlider && m_CurrentVideo != "" )
			{
				m_VideoWindow.SeekScrub( (long)time );
			}
			if ( m_CurrentTime != null )
			{
				m_CurrentTime.Text = FormatTime( time / UnitsPerSecond );
			}
		}

		/// <summary>
		/// In seconds.
		/// </summary>
		public double GetPlayPosition ()
		{
			if ( m_CurrentVideo == "" )
			{
				return 0.0;
			}
			return m_VideoWindow.GetPosition() / UnitsPerSecond;
		}

		public double GetTotalTimeMS ()
		{
			if ( m_CurrentVideo == "" )
			{
				return 0.0;
			}
			return m_VideoWindow.GetDuration() / ( UnitsPerSecond / 1000.0 );
		}

		public Task<double> GetCurrentTimeMSAsync ()
		{
			return Task.FromResult( GetPlayPosition() * 1000.0 );
		}

		/// <summary>
		/// The slider's value relative to its maximum, as the native volume in percent.
		/// </summary>
		public void SetVolume ( double volume )
		{
			m_Volume = volume;
			ApplyVolume();
		}

		public static bool IsValidPlaybackRate ( float rate )
		{
			return rate > 0.0f && rate <= 16.0f;
		}

		public void SetPlaybackRate ( float rate )
		{
			if ( !IsValidPlaybackRate( rate ) )
			{
				return;
			}
			m_PlaybackRate = rate;
			if ( m_CurrentVideo != "" && !m_FastPlay )
			{
				m_VideoWindow.SetPlaybackRate( rate );
			}
		}

		public float GetPlaybackRate ()
		{
			if ( m_CurrentVideo == "" )
			{
				return m_PlaybackRate;
			}
			return m_VideoWindow.GetPlaybackRate();
		}

		/// <summary>
		/// While the forward button is held the video plays at the settings' fast speed.
		/// </summary>
		public void BeginFastForward ()
		{
			if ( m_FastPlay || m_CurrentVideo == "" )
			{
				return;
			}
			m_FastPlay = true;
			m_PlayingBeforeFastPlay = IsVideoPlaying();
			if ( !m_PlayingBeforeFastPlay )
			{
				PlayMovie();
			}
			m_VideoWindow.SetPlaybackRate( (float)m_ApplicationSettings.FastPlaybackSpeed );
		}

		/// <summary>
		/// DirectShow plays forward only: while the rewind button is held the video is paused and
		/// stepped back a second at a time.
		/// </summary>
		public void BeginFastBackward ()
		{
			if ( m_FastPlay || m_CurrentVideo == "" )
			{
				return;
			}
			m_FastPlay = true;
			m_PlayingBeforeFastPlay = IsVideoPlaying();
			PauseNoToggleMovie();
			if ( m_FastBackwardTimer == null )
			{
				m_FastBackwardTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds( 200 ) };
				m_FastBackwardTimer.Tick += ( sender, e ) => Seek( GetPlayPosition() - FastBackwardStepSeconds );
			}
			m_FastBackwardTimer.Start();
		}

		public void EndFastPlay ()
		{
			if ( !m_FastPlay )
			{
				return;
			}
			m_FastPlay = false;
			m_FastBackwardTimer?.Stop();
			m_VideoWindow.SetPlaybackRate( m_PlaybackRate );
			if ( m_PlayingBeforeFastPlay )
			{
				UnPauseMovie();
			}
			else
			{
				PauseNoToggleMovie();
			}
		}

		public Fullscreen GetFullscreenWindow ()
		{
			return m_Fullscreen;
		}

		public bool IsFullscreen ()
		{
			return m_Fullscreen != null;
		}

		public Task GoToFullscreen ()
		{
			if ( m_Fullscreen != null || m_VideoWindow == null )
			{
				return Task.CompletedTask;
			}
			// Fullscreen puts the video window into its own panel when it has loaded.
			m_PanelMovie.Children.Remove( m_VideoWindow );
			m_Fullscreen = new Fullscreen( m_VideoWindow, this );
			m_VideoWindow.SetFullscreen();
			m_Fullscreen.Show();
			return Task.CompletedTask;
		}

		public async Task ToggleFullscreen ()
		{
			if ( m_Fullscreen != null )
			{
				CloseFullscreen();
			}
			else
			{
				await GoToFullscreen();
			}
		}

		/// <summary>
		/// Closing the window hands the video window back through OnRestoreFromFullscreen.
		/// </summary>
		public void CloseFullscreen ()
		{
			m_Fullscreen?.Close();
		}

		public Task OnRestoreFromFullscreen ( MyHwndHost video_window )
		{
			m_Fullscreen = null;
			( video_window.Parent as Panel )?.Children.Remove( video_window );
			m_PanelMovie.Children.Add( video_window );
			UpdatePlayerWindowSize( m_Width, m_Height );
			return Task.CompletedTask;
		}

		/// <summary>
		/// Replaces the video window with a new one; the video in the player is closed.
		/// </summary>
		public void ReCreateVideoWindow ()
		{
			StopMovie();
			m_CurrentVideoID = -1;
			m_CurrentVideo = "";
			m_Encrypted = null;
			DestroyVideoWindow();
			CreateVideoWindow();
		}

		/// <summary>
		/// The native player draws text over the video; the stand-in draws nothing.
		/// </summary>
		public void TextInput ( string text_input )
		{
		}

		public void CloseDown ()
		{
			m_PositionTimer?.Stop();
			m_FastBackwardTimer?.Stop();
			CloseFullscreen();
			DestroyVideoWindow();
			m_State = PlayState.Stopped;
		}

		private void CreateVideoWindow ()
		{
			m_VideoWindow = new MyHwndHost( m_Width, m_Height );
			m_PanelMovie.Children.Add( m_VideoWindow );
		}

		private void DestroyVideoWindow ()
		{
			if ( m_VideoWindow == null )
			{
				return;
			}
			m_PanelMovie.Children.Remove( m_VideoWindow );
			m_VideoWindow.Shutdown();
			m_VideoWindow.Dispose();
			m_VideoWindow = null;
		}

		private void ApplyVolume ()
		{
			if ( m_CurrentVideo == "" )
			{
				return;
			}
			double maximum = ( m_VolumeBar != null && m_VolumeBar.Maximum > 0 ) ? m_VolumeBar.Maximum : 1.0;
			m_VideoWindow.SetVolume( (int)Math.Round( m_Volume / maximum * 100.0 ) );
		}

		/// <summary>
		/// Moves the slider along with playback, except while the user holds, drags or scrubs it.
		/// </summary>
		private void OnPositionTick ( object sender, EventArgs e )
		{
			if ( m_State != PlayState.Playing )
			{
				m_PositionTimer.Stop();
				return;
			}
			if ( m_IsClicked || m_DraggingSlider || m_Scrubbing )
			{
				return;
			}
			UpdatePositionUI( GetPlayPosition() );
		}

		private void UpdatePositionUI ( double seconds )
		{
			if ( m_SliderBar != null )
			{
				m_SliderBar.Value = seconds;
			}
			if ( m_CurrentTime != null )
			{
				m_CurrentTime.Text = FormatTime( seconds );
			}
		}

		private void UpdateTotalTime ()
		{
			double total_seconds = GetTotalTimeMS() / 1000.0;
			if ( m_SliderBar != null )
			{
				m_SliderBar.Maximum = total_seconds;
			}
			if ( m_TotalTime != null )
			{
				m_TotalTime.Text = FormatTime( total_seconds );
			}
		}

		private static string FormatTime ( double seconds )
		{
			return TimeSpan.FromSeconds( Math.Max( 0.0, seconds ) ).ToString( @"h\:mm\:ss" );
		}
	}
}
