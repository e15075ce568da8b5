using System;
using System.Collections.Generic;
using NAudio.Midi;
using System.Threading;

namespace ZalnoNia.DeviceInput
{
  /// <summary>
  /// Input adapter for generic MIDI control surfaces (e.g., Behringer X-Touch). Uses
  /// NAudio's MidiIn and opens the first input port whose name contains the filter.
  ///
  /// The adapter sits on a poll timer: if the port is not yet available (nothing
  /// connected at startup), it keeps searching, and if the port goes away it silently
  /// returns to searching and reconnects when one reappears.
  ///
  /// Hardware controls map to generic MIDI-style controller "identities":
  ///   "Midi/Note/{n}"        -- NoteOn/NoteOff for transport, select, mute, solo, rec and
  ///                            function buttons; NoteOn with velocity 0 counts as release.
  ///   "Midi/CC/{cc}"         -- relative spin encoders (jog wheel, V-Pots); value is
  ///                            binary-signed (1..63 = CW, 65..127 = CCW, -(value-64) = ticks).
  ///                            Other controllers are absolute, normalized 0-1.
  ///   "Midi/PitchBend/{ch}"  -- absolute fader position; value is normalized 0-1.
  /// </summary>
  public sealed class MidiAdapter : IInputDeviceAdapter, IDisposable
  {
    public MidiAdapter(string port_name_filter)
    {
      m_PortNameFilter = string.IsNullOrWhiteSpace(port_name_filter) ? "X-Touch" : port_name_filter;
    }

    public event EventHandler<DeviceInputEvent> InputReceived;
    public event EventHandler ConnectionChanged;

    public string DeviceId { get { return "Midi"; } }
    public string DisplayName { get { return "MIDI Control Surface (" + m_PortNameFilter + ")"; } }
    public bool IsConnected { get { return m_Connected; } }
    public IDeviceFeedback Feedback { get { return null; } }

    public IReadOnlyList<DeviceControlInfo> GetControls()
    {
      var controls = new List<DeviceControlInfo>
      {
        new DeviceControlInfo { ControlId = "Midi/CC/60", DisplayName = "Jog Wheel", Type = DeviceControlType.RelativeEncoder },
        new DeviceControlInfo { ControlId = "Midi/Note/94", DisplayName = "Play", Type = DeviceControlType.Button },
        new DeviceControlInfo { ControlId = "Midi/Note/93", DisplayName = "Stop", Type = DeviceControlType.Button },
        new DeviceControlInfo { ControlId = "Midi/Note/95", DisplayName = "Record", Type = DeviceControlType.Button },
        new DeviceControlInfo { ControlId = "Midi/Note/91", DisplayName = "Rewind", Type = DeviceControlType.Button },
        new DeviceControlInfo { ControlId = "Midi/Note/92", DisplayName = "Fast Forward", Type = DeviceControlType.Button },
        new DeviceControlInfo { ControlId = "Midi/Note/101", DisplayName = "Scrub", Type = DeviceControlType.Button }
      };

      for (int i = 0; i < 8; i++)
      {
        controls.Add(new DeviceControlInfo { ControlId = "Midi/Note/" + (24 + i), DisplayName = "Select " + (i + 1), Type = DeviceControlType.Button });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/Note/" + (16 + i), DisplayName = "Mute " + (i + 1), Type = DeviceControlType.Button });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/Note/" + (8 + i), DisplayName = "Solo " + (i + 1), Type = DeviceControlType.Button });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/Note/" + i, DisplayName = "Rec " + (i + 1), Type = DeviceControlType.Button });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/Note/" + (54 + i), DisplayName = "F" + (i + 1), Type = DeviceControlType.Button });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/CC/" + (VPotFirstCC + i), DisplayName = "V-Pot " + (i + 1), Type = DeviceControlType.RelativeEncoder });
        controls.Add(new DeviceControlInfo { ControlId = "Midi/PitchBend/" + i, DisplayName = "Fader " + (i + 1), Type = DeviceControlType.AbsoluteAxis });
      }

      controls.Add(new DeviceControlInfo { ControlId = "Midi/PitchBend/8", DisplayName = "Master Fader", Type = DeviceControlType.AbsoluteAxis });
      return controls;
    }

    public void Start()
    {
      if (m_Started)
        return;
      m_Started = true;
      TryConnect();
      m_ReconnectTimer = new Timer(OnReconnectTimer, null, 3000, 3000);
    }

    public void Stop()
    {
      m_Started = false;
      if (m_ReconnectTimer != null)
      {
        m_ReconnectTimer.Dispose();
        m_ReconnectTimer = null;
      }
      Disconnect();
    }

    public void Dispose()
    {
      Stop();
    }

    private void OnReconnectTimer(object state)
    {
      if (!m_Started)
        return;
      if (m_Connected)
      {
        if (FindPort() < 0)
          Disconnect(); // Port went away -- return to searching.
        return;
      }
      TryConnect();
    }

    /// <summary>
    /// Attempt to open the configured port. Any failure is swallowed: the control
    /// surface may not be running yet, and the adapter simply retries on its next pass.
    /// </summary>
    private void TryConnect()
    {
      lock (m_Lock)
      {
        if (m_MidiIn != null)
          return;
        try
        {
          int device_number = FindPort();
          if (device_number < 0)
            return; // Not available yet -- keep searching.

          m_MidiIn = new MidiIn(device_number);
          m_MidiIn.MessageReceived += OnMidiMessage;
          m_MidiIn.ErrorReceived += OnMidiError;
          m_MidiIn.Start();
          m_Connected = true;
          ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception)
        {
          // Port in use, driver hiccup, etc. -- return to searching on the next pass.
          DisconnectNoLock();
        }
      }
    }

    private int FindPort()
    {
      for (int i = 0; i < MidiIn.NumberOfDevices; i++)
      {
        string name = MidiIn.DeviceInfo(i).ProductName ?? "";
        if (name.IndexOf(m_PortNameFilter, StringComparison.OrdinalIgnoreCase) >= 0)
          return i;
      }
      return -1;
    }

    private void Disconnect()
    {
      lock (m_Lock)
      {
        DisconnectNoLock();
      }
    }

    private void DisconnectNoLock()
    {
      bool was_connected = m_Connected;
      m_Connected = false;
      if (m_MidiIn != null)
      {
        try { m_MidiIn.Stop(); } catch { }
        try { m_MidiIn.Dispose(); } catch { }
        m_MidiIn = null;
      }
      if (was_connected)
        ConnectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnMidiError(object sender, MidiInMessageEventArgs e)
    {
      // MIDI parsing errors are ignored.
    }

    private void OnMidiMessage(object sender, MidiInMessageEventArgs e)
    {
      try
      {
        var msg = e.MidiEvent;
        if (msg == null)
          return;

        var ts = System.Diagnostics.Stopwatch.GetTimestamp();

        switch (msg.CommandCode)
        {
          case MidiCommandCode.NoteOn:
          {
            var n = (NoteEvent)msg;
            bool is_on = n.Velocity > 0;
            Raise("Midi/Note/" + n.NoteNumber,
              is_on ? DeviceInputEventType.ButtonDown : DeviceInputEventType.ButtonUp,
              0, ts);
            break;
          }
          case MidiCommandCode.NoteOff:
          {
            var n = (NoteEvent)msg;
            Raise("Midi/Note/" + n.NoteNumber, DeviceInputEventType.ButtonUp, 0, ts);
            break;
          }
          case MidiCommandCode.ControlChange:
          {
            var cc = (ControlChangeEvent)msg;
            int controller = (int)cc.Controller;
            if (controller == JogWheelCC || (controller >= VPotFirstCC && controller <= VPotLastCC))
            {
              // Binary sign encoding: 1..63 = clockwise (+value), 65..127 = counter-
              // clockwise (-(value - 64)).
              int raw = cc.ControllerValue;
              long ticks = raw < 64 ? raw : -(raw - 64);
              if (ticks != 0)
                Raise("Midi/CC/" + controller, DeviceInputEventType.RelativeTicks, ticks, ts);
            }
            else
            {
              Raise("Midi/CC/" + controller,
                DeviceInputEventType.AbsoluteValue, cc.ControllerValue / 127.0, ts);
            }
            break;
          }
          case MidiCommandCode.PitchWheelChange:
          {
            var pw = (PitchWheelChangeEvent)msg;
            Raise("Midi/PitchBend/" + (pw.Channel - 1),
              DeviceInputEventType.AbsoluteValue, pw.Pitch / 16383.0, ts);
            break;
          }
        }
      }
      catch (Exception)
      {
        // Swallow -- an exception on a MIDI callback thread would crash the app.
      }
    }

    private void Raise(string control_id, DeviceInputEventType type, double value, long timestamp)
    {
      InputReceived?.Invoke(this, new DeviceInputEvent
      {
        DeviceId = DeviceId,
        ControlId = control_id,
        Type = type,
        Value = value,
        TimestampTicks = timestamp
      });
    }

    // ---- Behringer X-Touch (MCU mode) CC assignments ----
    private const int JogWheelCC = 60;
    private const int VPotFirstCC = 16;
    private const int VPotLastCC = 23;
    private readonly object m_Lock = new object();
    private readonly string m_PortNameFilter;
    private MidiIn m_MidiIn;
    private Timer m_ReconnectTimer;
    private bool m_Started;
    private bool m_Connected;
  }
}
