using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZalnoNia
{
    /// <summary>
    /// Playback surface for the onboarding tutorial clips.
    /// </summary>
    public partial class TutorialVideoPlayer : UserControl
    {
        private readonly DispatcherTimer m_ProgressTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        private ApplicationSettings m_Settings;
        private bool m_IsPlaying;
        private bool m_HasAudio;

        /// <summary>Fires once a clip is open and its audio status is known.</summary>
        public event EventHandler MediaReady;

        public TutorialVideoPlayer()
        {
            InitializeComponent();
            m_ProgressTimer.Tick += (s, e) => UpdateProgress();
        }

        public void Init(ApplicationSettings settings)
        {
            m_Settings = settings;
            ApplySound();
        }

        private bool SoundOn { get { return m_Settings != null && m_Settings.TutorialVideoSound; } }

        /// <summary>
        /// Open a clip; it starts or waits once MediaOpened fires. An already-open clip is left
        /// untouched. A missing file hides the player.
        /// </summary>
        public void Load(string path)
        {
            // A second Load while a clip is open is ignored; call Unload first to switch clips.
            if (media.Source != null)
                return;

            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // Sound state is applied before the source is set, so the clip opens with the right
            // mute state.
            ApplySound();
            media.Source = new Uri(path);
        }

        /// <summary>
        /// Close the clip so it cannot run on behind the page; also the only way to re-fire
        /// MediaOpened should the same file be offered again. Load re-opens on the next visit.
        /// </summary>
        public void Unload()
        {
            m_ProgressTimer.Stop();
            m_IsPlaying = false;
            // Stop may throw when nothing is open; the failure is ignored so the close still
            // completes.
            try { media.Stop(); } catch (Exception) { }
            // Clearing the source is what lets Load accept a path again.
            media.Source = null;
            Visibility = Visibility.Collapsed;
        }

        public void Stop()
        {
            // Stop only pauses and keeps the clip open; Unload is what releases it.
            Pause();
        }

        private void Play()
        {
            // Works only because the MediaElement uses manual LoadedBehavior.
            media.Play();
            m_IsPlaying = true;
            play_btn.Visibility = Visibility.Collapsed;
            pause_btn.Visibility = Visibility.Visible;
            m_ProgressTimer.Start();

            // Hide the controls while playing unless the mouse is over the player; they come
            // back on mouse-enter.
            if (!IsMouseOver)
                controls.Visibility = Visibility.Collapsed;
        }

        private void Pause()
        {
            // With nothing open there is no clip to pause, and the buttons are left as they are.
            if (media.Source == null)
                return;

            media.Pause();
            m_IsPlaying = false;
            play_btn.Visibility = Visibility.Visible;
            pause_btn.Visibility = Visibility.Collapsed;
            m_ProgressTimer.Stop();
            controls.Visibility = Visibility.Visible;
        }

        private void ApplySound()
        {
            bool on = SoundOn;
            media.IsMuted = !on;

            // A volume outside (0, 1] falls back to 0.5, e.g. 0 or 1.2 both become 0.5.
            double volume = (m_Settings != null) ? m_Settings.Volume : 0.5;
            if ((volume <= 0) || (volume > 1))
                volume = 0.5;
            media.Volume = volume;

            const string speakerOnPath = "icons/videoplayer/volum_icon.png";
            const string speakerOffPath = "icons/videoplayer/Mute.png";

            string normalPath = (on) ? speakerOnPath : speakerOffPath;
            // The hover image previews the state a click would switch to.
            string hoverPath = (on) ? speakerOffPath : speakerOnPath;

            var normal = new BitmapImage(new Uri(normalPath, UriKind.Relative));
            var hover = new BitmapImage(new Uri(hoverPath, UriKind.Relative));

            sound_btn.SetValue(FvcPureImageButton.NormalImageProperty, normal);
            sound_btn.SetValue(FvcPureImageButton.DisabledImageProperty, normal);
            sound_btn.SetValue(FvcPureImageButton.HoverImageProperty, hover);
            sound_btn.SetValue(FvcPureImageButton.ActiveImageProperty, hover);

            // A missing resource falls back to the built-in English text.
            sound_btn.ToolTip = Application.Current.TryFindResource(
                (on) ? "Tooltip_TutorialSoundOff" : "Tooltip_TutorialSoundOn") as string ?? ((on) ? "Turn sound off" : "Turn sound on");
        }

        private void UpdateProgress()
        {
            // NaturalDuration has no time span until the clip is open or for some streams.
            if (!media.NaturalDuration.HasTimeSpan)
                return;

            double total = media.NaturalDuration.TimeSpan.TotalSeconds;
            // Progress is a fraction of 0..1, matching the bar's range; e.g. 15 s of 60 s gives
            // 0.25.
            progress.Value = (total > 0) ? (media.Position.TotalSeconds / total) : 0;
        }

        private void OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // HasAudio is only known once the clip has opened, which is why the sound button is
            // set here.
            m_HasAudio = media.HasAudio;

            sound_btn.Visibility = m_HasAudio ? Visibility.Visible : Visibility.Collapsed;
            Visibility = Visibility.Visible;
            MediaReady?.Invoke(this, EventArgs.Empty);

            // A silent or muted clip plays on its own; one with sound on waits on the play button.
            if (!m_HasAudio || !SoundOn)
                Play();
            else
                Pause();
        }

        private void OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding makes the clip loop or wait at its start, under the same rule as on open.
            media.Position = TimeSpan.Zero;
            progress.Value = 0;

            if (!m_HasAudio || !SoundOn)
                Play();
            else
                Pause();
        }

        private void OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Tutorial clip failed to open: " + e.ErrorException?.Message);
            // A failed clip is closed and hidden rather than left as an empty surface.
            Unload();
        }

        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            if (media.Source != null)
                Play();
        }

        private void OnPauseClick(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void OnSoundClick(object sender, RoutedEventArgs e)
        {
            // Without settings from Init the toggle has nowhere to store its state and does
            // nothing.
            if (m_Settings == null)
                return;

            m_Settings.TutorialVideoSound = !m_Settings.TutorialVideoSound;
            ApplySound();

            // Turning sound on counts as onboarding progress; muting again does not.
            if (m_Settings.TutorialVideoSound && MainWindow.m_MainWindow != null)
                MainWindow.m_MainWindow.OnboardingProgress("tutorial_video_unmuted");
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            controls.Visibility = Visibility.Visible;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Controls stay visible while paused so the play button can be reached.
            if (m_IsPlaying)
                controls.Visibility = Visibility.Collapsed;
        }
    }
}
