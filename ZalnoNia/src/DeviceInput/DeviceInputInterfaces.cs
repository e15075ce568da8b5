using System;
using System.Collections.Generic;

namespace ZalnoNia.DeviceInput
{
    /// <summary>What a hardware control is bound to.</summary>
    public enum DeviceBindingKind
    {
        /// <summary>Runs the command named by the mapping's Target when pressed.</summary>
        Command,
        Scrub,
        ShuttleRate,
        TimelinePosition,
        ToggleScrubFine
    }

    /// <summary>A device driver (gamepad, MIDI surface) that reports its controls' input.</summary>
    public interface IInputDeviceAdapter
    {
        event EventHandler<DeviceInputEvent> InputReceived;
        event EventHandler ConnectionChanged;
        string DeviceId { get; }
        string DisplayName { get; }
        bool IsConnected { get; }
        IDeviceFeedback Feedback { get; }
        IReadOnlyList<DeviceControlInfo> GetControls();
        void Start();
        void Stop();
    }

    /// <summary>Lights or motors a device can drive; no adapter offers any yet.</summary>
    public interface IDeviceFeedback
    {
    }

    /// <summary>The player the scrub and shuttle controllers drive.</summary>
    public interface IDeviceTransportTarget
    {
        bool IsVideoLoaded { get; }
        bool IsPlaying { get; }
        bool SupportsScrubbing { get; }
        double GetPositionSeconds();
        double GetDurationSeconds();
        void PauseNoToggle();
        void UnPause();
        void Play();
        void SetScrubbing(bool active);
        void ScrubSeek(double seconds, bool coarse);
        void PreciseSeek(double seconds);
        void UpdateScrubUI(double seconds);
        float GetPlaybackRate();
        void SetPlaybackRate(float rate);
    }
}
