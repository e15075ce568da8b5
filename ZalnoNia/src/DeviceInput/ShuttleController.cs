using System;
using System.Windows.Threading;

namespace ZalnoNia.DeviceInput
{
  /// <summary>
  /// Turns a variable-speed shuttle knob into transport work:
  ///
  ///  * Forward: the player plays at a rate selected from the deflection
  ///    band (0.25/0.5/1/2/4/8). Returning near the center releases the knob
  ///    and restores the pre-shuttle play/pause state at 1x.
  ///  * Reverse: the player is paused and a timer paces discrete seeks
  ///    backwards; the step per interval grows quadratically with deflection,
  ///    so small nudges give slow motion.
  ///
  /// The controller does nothing when the target lacks video.
  /// </summary>
  public class ShuttleController
  {
    private readonly IDeviceTransportTarget m_Target;
    private readonly TransportArbiter m_Arbiter;

    // Deflection magnitude below this thrreshold is dead-band (knob at rest).
    private const double EngageThreshold = 0.05;

    // Supported playback rates.
    private static readonly float[] RateTable = { 0.25f, 0.5f, 1f, 2f, 4f, 8f };

    // Reverse pacing: timer interval and maximum position step per interval.
    private const int ReverseIntervalMs = 150;
    private const double ReverseMaxStepSeconds = 4.0;

    private DispatcherTimer m_ReverseTimer;
    private bool m_Engaged;
    private bool m_Reverse;
    private bool m_WasPlaying;
    private float m_CurrentRate = 1f;
    private double m_ReversePositionSeconds;
    private double m_ReverseDeflection;

    public ShuttleController(IDeviceTransportTarget target, TransportArbiter arbiter)
    {
      m_Target = target;
      m_Arbiter = arbiter;
    }

    /// <summary>
    /// Deflection in [-1, 1]; positive is forward. Values inside the dead-band
    /// release the knob. Magnitude selects rate (forward) or step speed (reverse).
    /// </summary>
    public void OnDeflection(double deflection)
    {
      if (!m_Target.SupportsScrubbing || !m_Target.IsVideoLoaded)
        return;

      if (Math.Abs(deflection) < EngageThreshold)
      {
        Release();
        return;
      }

      if (!m_Arbiter.TryAcquire(TransportArbiter.OwnerKind.Shuttle))
        return;

      if (!m_Engaged)
      {
        m_Engaged = true;
        m_WasPlaying = m_Target.IsPlaying;
      }

      if (deflection > 0)
        EngageForward(QuantizeRate(deflection));
      else
        EngageReverse(deflection);
    }

    /// <summary>
    /// Nudge the active playback rate one step in the rate table
    /// (positive ticks to faster, negative to slower). No-op unless the
    /// target is playing.
    /// </summary>
    public void OnRateNudge(long ticks)
    {
      if (ticks == 0 || !m_Target.SupportsScrubbing || !m_Target.IsVideoLoaded)
        return;
      if (!m_Target.IsPlaying)
        return;
      int index = NearestRateIndex(m_Target.GetPlaybackRate());
      index = Math.Max(0, Math.Min(RateTable.Length - 1, index + Math.Sign(ticks)));
      m_Target.SetPlaybackRate(RateTable[index]);
      m_CurrentRate = m_Target.GetPlaybackRate();
    }

    private void EngageForward(float rate)
    {
      if (m_Reverse)
        StopReverse(true);

      if (!m_Target.IsPlaying)
        m_Target.Play();

      if (rate != m_CurrentRate)
      {
        m_Target.SetPlaybackRate(rate);
        m_CurrentRate = m_Target.GetPlaybackRate();
      }
    }

    private void EngageReverse(double deflection)
    {
      m_ReverseDeflection = deflection;
      if (m_Reverse)
        return;

      m_Reverse = true;
      if (m_CurrentRate != 1f)
      {
        m_Target.SetPlaybackRate(1f);
        m_CurrentRate = 1f;
      }
      m_Target.PauseNoToggle();
      m_Target.SetScrubbing(true);
      m_ReversePositionSeconds = m_Target.GetPositionSeconds();

      if (m_ReverseTimer == null)
      {
        m_ReverseTimer = new DispatcherTimer();
        m_ReverseTimer.Interval = TimeSpan.FromMilliseconds(ReverseIntervalMs);
        m_ReverseTimer.Tick += OnReverseTick;
      }
      m_ReverseTimer.Start();
    }

    private void OnReverseTick(object sender, EventArgs e)
    {
      if (m_Arbiter.Owner != TransportArbiter.OwnerKind.Shuttle)
      {
        m_ReverseTimer.Stop();
        m_Reverse = false;
        m_Engaged = false;
        return;
      }

      double speed = m_ReverseDeflection * m_ReverseDeflection * ReverseMaxStepSeconds;
      m_ReversePositionSeconds = Math.Max(0.0, m_ReversePositionSeconds - speed);
      m_Target.UpdateScrubUI(m_ReversePositionSeconds);
      m_Target.ScrubSeek(m_ReversePositionSeconds, true);

      if (m_ReversePositionSeconds <= 0.0)
        Release();
    }

    private void StopReverse(bool seek_final)
    {
      if (m_ReverseTimer != null)
        m_ReverseTimer.Stop();
      if (!m_Reverse)
        return;
      m_Reverse = false;
      if (seek_final)
        m_Target.PreciseSeek(m_ReversePositionSeconds);
      m_Target.SetScrubbing(false);
    }

    private void Release()
    {
      if (!m_Engaged)
        return;
      m_Engaged = false;

      bool was_reverse = m_Reverse;
      StopReverse(true);

      if (m_CurrentRate != 1f)
      {
        m_Target.SetPlaybackRate(1f);
        m_CurrentRate = 1f;
      }
      if (was_reverse)
      {
        if (m_WasPlaying)
          m_Target.UnPause();
      }
      else if (!m_WasPlaying)
      {
        m_Target.PauseNoToggle();
      }

      m_Arbiter.Release(TransportArbiter.OwnerKind.Shuttle);
    }

    private static float QuantizeRate(double deflection)
    {
      double mag = Math.Min(1.0, Math.Abs(deflection));
      if (mag < 0.20) return 0.25f;
      if (mag < 0.40) return 0.5f;
      if (mag < 0.60) return 1f;
      if (mag < 0.80) return 2f;
      if (mag < 0.95) return 4f;
      return 8f;
    }

    private static int NearestRateIndex(float rate)
    {
      int best = 0;
      float best_error = float.MaxValue;
      for (int i = 0; i < RateTable.Length; i++)
      {
        float error = Math.Abs(RateTable[i] - rate);
        if (error < best_error)
        {
          best_error = error;
          best = i;
        }
      }
      return best;
    }
  }
}
