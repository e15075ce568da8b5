/*
 * Adapts the main window's WPF video player to the device transport interface, looking the player
 * up again on each member access so it follows whatever player currently exists.
 */
using System.Windows;
using ZalnoNia;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// The production IDeviceTransportTarget: forwards to the WPF video player. Every call
    /// is a silent no-op when no player is available.
    /// </summary>
    public class WpfTransportTarget : IDeviceTransportTarget
    {
        /// <summary>
        /// Null when the main window or its video player is absent; members fall back to defaults
        /// via null propagation.
        /// </summary>
        private CWpfVideoPlayer Player =>
            (MainWindow.m_MainWindow != null && MainWindow.m_MainWindow.video_player != null) ?
            MainWindow.m_MainWindow.video_player.GetWpfPlayer() :
            null;
        /// <summary>
        /// Loaded means a non-negative current video ID and a positive total length.
        /// </summary>
        public bool   IsVideoLoaded => Player is { } p && p.GetCurrentVideoID() >= 0 && p.GetTotalTimeMS() > 0;
        public bool   IsPlaying     => Player is { } p && p.IsVideoPlaying();
        /// <summary>
        /// Checks only the main window, not the player: false when MPV is in use.
        /// </summary>
        public bool   SupportsScrubbing => MainWindow.m_MainWindow != null
                                           && !MainWindow.m_MainWindow.UseMPV();
        public double GetPositionSeconds() => Player?.GetPlayPosition() ?? 0.0;
        /// <summary>
        /// Milliseconds to seconds, e.g. 90500 ms becomes 90.5.
        /// </summary>
        public double GetDurationSeconds() => (Player?.GetTotalTimeMS() ?? 0.0) / 1000.0;
        public void PauseNoToggle()         => Player?.PauseNoToggleMovie();
        public void UnPause()               => Player?.UnPauseMovie();
        public void Play()                  => Player?.PlayMovie();
        public void SetScrubbing(bool active) => Player?.SetScrubbing(active);
        public void ScrubSeek(double seconds, bool coarse) => Player?.ScrubSeek(seconds, coarse);
        public void PreciseSeek(double seconds)           => Player?.Seek(seconds);
        public void UpdateScrubUI(double seconds)         => Player?.UpdateScrubUI(seconds);
        public float GetPlaybackRate() => Player?.GetPlaybackRate() ?? 1.0f;
        public void SetPlaybackRate(float rate) => Player?.SetPlaybackRate(rate);
    }
}
