using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;

namespace ZalnoNia.DeviceInput
{
  /// <summary>
  /// Turns device motion (jog encoder ticks, joystick axis, or timeline position) into
  /// decoder seeks, with adaptive step sizes for the jog wheel and a quadratic
  /// response curve plus pacing timer for the joystick.
  ///
  /// For jog, each tick moves the target by a step sized by the recent tick rate:
  /// a slow spin walks about one frame at a time, a fast spin covers seconds.
  /// </summary>
  public class ScrubController
  {
    // Step sizes in seconds.
    private const double FrameStepSeconds = 0.033;
    private const double MidStepSeconds = 0.2;
    private const double CoarseStepSeconds = 1.0;

    private readonly IDeviceTransportTarget m_Target;
    private readonly TransportArbiter m_Arbiter;

    // Joystick-axis pacing.
    private const double AxisFullSpeedSecondsPerSecond = 10.0;
    private const double AxisFineSpeedSecondsPerSecond = 1.0;
    private const int PacingIntervalMs = 40;
    private const int IdleTimeoutMs = 300;
    private DispatcherTimer m_PacingTimer;
    private double m_LastSentSeconds = -1.0;

    private bool m_Scrubbing;
    private bool m_WasPlaying;
    private bool m_FineScrub;
    private double m_TargetSeconds;
    private double m_DurationSeconds;
    private double m_AxisDeflection;
    private long m_LastActivityTimestamp;

    /// <summary>
    /// Recent tick timestamps (Stopwatch ticks) for rate estimation.
    /// </summary>
    private const int VelocityWindowMs = 250;
    private readonly Queue<long> m_TickTimes = new Queue<long>();

    public double Sensitivity { get; set; } = 1.0;

    public ScrubController(IDeviceTransportTarget target, TransportArbiter arbiter)
    {
      m_Target = target;
      m_Arbiter = arbiter;
    }

    /// <summary>
    /// True while the controller owns the transport.
    /// </summary>
    public bool IsScrubbing { get { return m_Scrubbing; } }

    /// <summary>
    /// Toggle coarse/fine scrub speed.
    /// </summary>
    public void ToggleFineScrub()
    {
      m_FineScrub = !m_FineScrub;
    }

    /// <summary>
    /// Jog wheel ticks: each tick is a step sized by the recent spin velocity,
    /// so a slow spin walks about one frame at a time and a fast spin covers
    /// ground quickly. Only the target is updated here; the pacing timer
    /// carries it to the seek.
    /// </summary>
    public void OnJogTicks(long ticks)
    {
      // A zero batch, or a target that cannot scrub, returns before EnterScrub, so it never takes
      // the transport or pauses playback.
      if (ticks == 0 || !CanScrub())
        return;
      if (!EnterScrub())
        return;

      long now = Stopwatch.GetTimestamp();
      // Cap how many timestamps one batch enqueues for rate estimation.
      // Bursts that large read as fast rates either way, and the window
      // trims on time.
      long events = Math.Min(Math.Abs(ticks), 64);
      for (long i = 0; i < events; i++)
        m_TickTimes.Enqueue(now);
      TrimTickWindow(now);

      double step = m_FineScrub ? FrameStepSeconds : StepForVelocity(TicksPerSecond(now));
      // The sign of ticks sets the direction. Example: 2 ticks at a mid rate with Sensitivity 1
      // move 2 * 0.2 = 0.4 s.
      m_TargetSeconds = Clamp(m_TargetSeconds + ticks * step * Sensitivity);
      m_LastActivityTimestamp = now;
    }

    /// <summary>
    /// Joystick axis on the scrub channel: deflection moves the target at a
    /// quadratic rate multiplied by scrub sensitivity, driven by the pacing timer on the
    /// dispatcher. Zero releases the axis.
    /// </summary>
    public void OnScrubAxis(double deflection)
    {
      if (!CanScrub())
        return;
      // A zero deflection never acquires the transport. Releasing the axis while not scrubbing
      // only stores zero.
      if (deflection != 0 && !EnterScrub())
        return;
      m_AxisDeflection = deflection;
      // Zero does not refresh activity, so the idle timeout counts from the last nonzero
      // deflection.
      if (deflection != 0)
      {
        m_LastActivityTimestamp = Stopwatch.GetTimestamp();
      }
    }

    /// <summary>
    /// Absolute seeks from a position channel (timeline control, MIDI fader).
    /// </summary>
    public void OnTimelinePosition(double normalized)
    {
      if (!CanScrub())
        return;
      if (EnterScrub()==false)
        return;
      // The result is clamped, so positions outside 0..1 land on the ends.
      m_TargetSeconds = Clamp(normalized * m_DurationSeconds);
      m_LastActivityTimestamp = Stopwatch.GetTimestamp();
    }

    private bool CanScrub()
    {
      return m_Target.SupportsScrubbing && m_Target.IsVideoLoaded;
    }

    /// <summary>
    /// Acquire the transport for scrubbing. Returns false when another owner
    /// currently holds it.
    /// </summary>
    private bool EnterScrub()
    {
      if (m_Scrubbing)
        return true;
      if (!m_Arbiter.TryAcquire(TransportArbiter.OwnerKind.Scrub))
        return false;

      m_Scrubbing = true;
      // Captured before pausing, so ExitScrub resumes only what was playing when the scrub began.
      m_WasPlaying = m_Target.IsPlaying;
      if (m_WasPlaying)
        m_Target.PauseNoToggle();
      m_Target.SetScrubbing(true);

      // The target starts at the current position, so relative jog and axis steps continue from
      // where playback stood.
      m_TargetSeconds = m_Target.GetPositionSeconds();
      m_DurationSeconds = m_Target.GetDurationSeconds();
      // Clamped targets are never negative, so -1 forces the first pacing tick to send a seek.
      m_LastSentSeconds = -1.0;
      m_LastActivityTimestamp = Stopwatch.GetTimestamp();

      // The timer and its handler are created once, so re-entering a scrub never adds a second
      // Tick handler.
      if (m_PacingTimer == null)
      {
        m_PacingTimer = new DispatcherTimer();
        m_PacingTimer.Interval = TimeSpan.FromMilliseconds(PacingIntervalMs);
        m_PacingTimer.Tick += OnPacingTick;
      }
      m_PacingTimer.Start();
      return true;
    }

    /// <summary>
    /// GUI thread pacing loop: integrates axis deflection into target time,
    /// seeks while the target changes, and releases the transport after a
    /// short idle period with the axis centered. Jog ticks update the target
    /// directly and the loop carries them to the seek.
    /// </summary>
    private void OnPacingTick(object sender, EventArgs e)
    {
      // A tick can still arrive after ExitScrub stopped the timer.
      if (!m_Scrubbing)
      {
        m_PacingTimer.Stop();
        return;
      }

      // Another owner took the transport.
      if (m_Arbiter.Owner != TransportArbiter.OwnerKind.Scrub)
      {
        // Ownership was lost, so no precise final seek is made.
        ExitScrub(false);
        return;
      }

      long now = Stopwatch.GetTimestamp();

      if (m_AxisDeflection != 0)
      {
        // Scrub speed curve: signed defl^2 * full-scale seconds/s * sensitivity.
        double full_scale = m_FineScrub ? AxisFineSpeedSecondsPerSecond : AxisFullSpeedSecondsPerSecond;
        double speed = full_scale * Sensitivity;
        // Squaring drops the sign, so Sign restores the direction. At full deflection, coarse,
        // sensitivity 1: 10 * 0.04 = 0.4 s per tick; half deflection gives 0.1 s; fine gives 0.04
        // s.
        double delta = Math.Sign(m_AxisDeflection) * m_AxisDeflection * m_AxisDeflection * speed * (PacingIntervalMs / 1000.0);
        m_TargetSeconds = Clamp(m_TargetSeconds + delta);
        m_LastActivityTimestamp = now;
      }

      // The exact comparison is sound because the target only changes by assignment, so an unmoved
      // target sends no seek.
      if (m_TargetSeconds != m_LastSentSeconds)
      {
        m_LastSentSeconds = m_TargetSeconds;
        m_Target.UpdateScrubUI(m_TargetSeconds);
        m_Target.ScrubSeek(m_TargetSeconds, !m_FineScrub);
      }

      double idle_ms = (now - m_LastActivityTimestamp) * 1000.0 / Stopwatch.Frequency;
      // 300 ms is about eight 40 ms ticks with the axis centered and no jog or position input.
      if (m_AxisDeflection == 0 && idle_ms > IdleTimeoutMs)
        ExitScrub(true);
    }

    /// <summary>
    /// Release the transport: stop the pacing timer, optionally land precisely on the
    /// final target, clear the sliding window, and hand control back to the
    /// pre-scrub state.
    /// </summary>
    private void ExitScrub(bool seek_final)
    {
      m_PacingTimer.Stop();
      m_Scrubbing = false;
      m_AxisDeflection = 0;
      m_TickTimes.Clear();

      if (seek_final)
        m_Target.PreciseSeek(m_TargetSeconds);
      m_Target.SetScrubbing(false);
      if (m_WasPlaying)
        m_Target.UnPause();

      m_Arbiter.Release(TransportArbiter.OwnerKind.Scrub);
    }

    private void TrimTickWindow(long now)
    {
      // Multiplying before dividing keeps the window exact in Stopwatch ticks.
      long window_ticks = Stopwatch.Frequency * VelocityWindowMs / 1000;
      while (m_TickTimes.Count > 0 && now - m_TickTimes.Peek() > window_ticks)
        m_TickTimes.Dequeue();
    }

    /// <summary>
    /// Recent tick rate in ticks per second over the sliding window.
    /// </summary>
    private double TicksPerSecond(long now)
    {
      TrimTickWindow(now);
      // Each timestamp in the 250 ms window counts as 4 ticks/s.
      return m_TickTimes.Count * 1000.0 / VelocityWindowMs;
    }

    /// <summary>
    /// Step size for a tick rate.
    /// </summary>
    private static double StepForVelocity(double ticks_per_second)
    {
      // The count includes the current batch. One timestamp gives 4 ticks/s (frame step), 2 to 4
      // give 8 to 16 (mid step), and 5 or more give 20+ (coarse step).
      if (ticks_per_second < 5) return FrameStepSeconds;
      if (ticks_per_second < 20) return MidStepSeconds;
      return CoarseStepSeconds;
    }

    private double Clamp(double seconds)
    {
      if (seconds < 0) return 0;
      // A duration of zero or less leaves the upper end unbounded.
      if (m_DurationSeconds > 0 && seconds > m_DurationSeconds) return m_DurationSeconds;
      return seconds;
    }
  }
}
