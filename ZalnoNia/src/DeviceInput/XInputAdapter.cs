/*
 * Polls Xbox-style controllers on a background thread and turns changes in their state into
 * DeviceInputEvents. Start creates the per-slot state and the thread; PollLoop calls PollOnce
 * about every 16 ms until Stop clears m_Run. PollOnce reads connected slots on every pass and
 * empty slots about once a second, resets a slot's state and raises ConnectionChanged when it
 * connects or disconnects, then passes buttons and six axes through EmitButtonChanges and
 * EmitAxis. Those two compare against the last values kept in SlotState, so events are raised only
 * on change, and always on the polling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace ZalnoNia.DeviceInput
{
  /// <summary>
  /// Input adapter for Xbox-style gamepads via the XInput API (xinput1_4.dll,
  /// ships with Windows 8 and later).
  ///
  /// Polls the four user slots (0-3) roughly every 16 ms on a background
  /// thread. Slots with a connected controller contribute DeviceInputEvents
  /// for button edges and thumb/trigger axis changes (changes only, with a small
  /// dead zone so a resting stick does not churn events).
  /// </summary>
  public sealed class XInputAdapter : IInputDeviceAdapter, IDisposable
  {
    // --- xinput1_4.dll: XInputGetState ---
    // https://learn.microsoft.com/windows/win32/xinput/getting-started-with-xinput
    [StructLayout(LayoutKind.Sequential)]
    private struct XINPUT_GAMEPAD
    {
      /// <summary>
      /// Field order and widths must match the native gamepad layout because the struct is
      /// marshaled sequentially; wButtons carries one bit per button, matching the masks below.
      /// </summary>
      public ushort wButtons;
      public byte bLeftTrigger;
      public byte bRightTrigger;
      public short sThumbLX;
      public short sThumbLY;
      public short sThumbRX;
      public short sThumbRY;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct XINPUT_STATE
    {
      /// <summary>
      /// PollOnce compares this against SlotState.LastPacket to skip input that has not changed.
      /// </summary>
      public uint dwPacketNumber;
      public XINPUT_GAMEPAD Gamepad;
    }

    /// <summary>
    /// Only a return of ERROR_SUCCESS counts as a connected slot; any other code is treated as
    /// disconnected. If the DLL cannot be loaded the call throws, and PollLoop swallows that on
    /// every pass.
    /// </summary>
    [DllImport("xinput1_4.dll")]
    private static extern uint XInputGetState(uint dwUserIndex, out XINPUT_STATE pState);

    private const uint ERROR_SUCCESS = 0;
    /// <summary>
    /// Sizes m_Slots and bounds the slot loop in PollOnce; slot indexes are passed straight to
    /// XInputGetState.
    /// </summary>
    private const int SLOT_COUNT = 4;

    // Values and meanings for all at
    // https://learn.microsoft.com/windows/win32/api/xinput/ns-xinput-xinput_gamepad
    private const int LEFT_THUMB_DEADZONE = 7849;
    /// <summary>
    /// The thumb dead zones feed NormalizeThumb and the trigger threshold feeds NormalizeTrigger;
    /// readings at or under them become exactly 0.
    /// </summary>
    private const int RIGHT_THUMB_DEADZONE = 8689;
    private const int TRIGGER_THRESHOLD = 30;

    // Button bitmask values from XInput API docs
    private const ushort DPAD_UP = 0x0001;
    private const ushort DPAD_DOWN = 0x0002;
    private const ushort DPAD_LEFT = 0x0004;
    private const ushort DPAD_RIGHT = 0x0008;
    private const ushort START = 0x0010;
    private const ushort BACK = 0x0020;
    private const ushort LEFT_THUMB = 0x0040;
    private const ushort RIGHT_THUMB = 0x0080;
    private const ushort LEFT_SHOULDER = 0x0100;
    private const ushort RIGHT_SHOULDER = 0x0200;
    private const ushort BUTTON_A = 0x1000;
    private const ushort BUTTON_B = 0x2000;
    private const ushort BUTTON_X = 0x4000;
    private const ushort BUTTON_Y = 0x8000;

    /// <summary>
    /// Button bitmask to control id, in dispatch-table order.
    /// </summary>
    private static readonly (ushort mask, string control_id, string display_name)[] s_ButtonTable =
    {
      (BUTTON_A, "XInput/Button/A", "A Button"),
      (BUTTON_B, "XInput/Button/B", "B Button"),
      (BUTTON_X, "XInput/Button/X", "X Button"),
      (BUTTON_Y, "XInput/Button/Y", "Y Button"),
      (LEFT_SHOULDER, "XInput/Button/LB", "Left Bumper"),
      (RIGHT_SHOULDER, "XInput/Button/RB", "Right Bumper"),
      (START, "XInput/Button/Start", "Start"),
      (BACK, "XInput/Button/Back", "Back"),
      (DPAD_UP, "XInput/Button/DPadUp", "D-Pad Up"),
      (DPAD_DOWN, "XInput/Button/DPadDown", "D-Pad Down"),
      (DPAD_LEFT, "XInput/Button/DPadLeft", "D-Pad Left"),
      (DPAD_RIGHT, "XInput/Button/DPadRight", "D-Pad Right"),
      (LEFT_THUMB, "XInput/Button/LeftThumb", "Left Stick Click"),
      (RIGHT_THUMB, "XInput/Button/RightThumb", "Right Stick Click")
    };

    private sealed class SlotState
    {
      /// <summary>
      /// Written only by the polling thread, but read from other threads through IsConnected.
      /// </summary>
      public bool Connected;
      public uint LastPacket;
      public ushort LastButtons;
      /// <summary>
      /// A missing key reads as 0 in EmitAxis, so after a reset the first non-zero reading of each
      /// axis is emitted.
      /// </summary>
      public Dictionary<string, double> LastAxis = new Dictionary<string, double>();
    }

    /// <summary>
    /// Entries stay null until Start fills them, which is why IsConnected checks for null.
    /// </summary>
    private readonly SlotState[] m_Slots = new SlotState[SLOT_COUNT];
    private Thread m_Thread;
    /// <summary>
    /// Volatile so the polling thread sees the false written by Stop on another thread.
    /// </summary>
    private volatile bool m_Run;
    /// <summary>
    /// Starts at 0, so the first PollOnce probes every slot.
    /// </summary>
    private long m_LastProbeTimestamp;

    public string DeviceId { get { return "XInput"; } }
    public string DisplayName { get { return "Xbox Controller (XInput)"; } }

    public bool IsConnected
    {
      get
      {
        foreach (var slot in m_Slots)
          if (slot != null && slot.Connected)
            return true;
        return false;
      }
    }

    public event EventHandler<DeviceInputEvent> InputReceived;
    public event EventHandler ConnectionChanged;

    public IDeviceFeedback Feedback { get { return null; } }

    public IReadOnlyList<DeviceControlInfo> GetControls()
    {
      var controls = new List<DeviceControlInfo>();
      foreach (var entry in s_ButtonTable)
        controls.Add(new DeviceControlInfo { ControlId = entry.control_id, DisplayName = entry.display_name, Type = DeviceControlType.Button });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/LeftStickX", DisplayName = "Left Stick X", Type = DeviceControlType.AbsoluteAxis });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/LeftStickY", DisplayName = "Left Stick Y", Type = DeviceControlType.AbsoluteAxis });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/RightStickX", DisplayName = "Right Stick X", Type = DeviceControlType.AbsoluteAxis });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/RightStickY", DisplayName = "Right Stick Y", Type = DeviceControlType.AbsoluteAxis });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/LeftTrigger", DisplayName = "Left Trigger", Type = DeviceControlType.AbsoluteAxis });
      controls.Add(new DeviceControlInfo { ControlId = "XInput/Axis/RightTrigger", DisplayName = "Right Trigger", Type = DeviceControlType.AbsoluteAxis });
      return controls;
    }

    public void Start()
    {
      // A second Start while the thread exists does nothing; Start after Stop builds fresh slot
      // state.
      if (m_Thread != null)
        return;
      for (int i = 0; i < SLOT_COUNT; i++)
        m_Slots[i] = new SlotState();
      m_Run = true;
      m_Thread = new Thread(PollLoop);
      m_Thread.IsBackground = true;
      m_Thread.Name = "XInputAdapter";
      m_Thread.Start();
    }

    public void Stop()
    {
      m_Run = false;
      if (m_Thread != null)
      {
        // Waits at most 500 ms; the thread is a background thread, so it does not keep the process
        // alive if it has not finished.
        m_Thread.Join(500);
        m_Thread = null;
      }
    }

    public void Dispose()
    {
      Stop();
    }

    private void PollLoop()
    {
      while (m_Run)
      {
        try
        {
          PollOnce();
        }
        catch (Exception)
        {
          // Keep the polling thread alive even when the DLL misbehaves.
        }
        // Sets the poll cadence of about 60 passes a second.
        Thread.Sleep(16);
      }
    }

    private void PollOnce()
    {
      long now = Stopwatch.GetTimestamp();

      // At one-second gaps, empty slots are probed to detect new connections.
      bool handle_empty = now - m_LastProbeTimestamp > Stopwatch.Frequency;
      if (handle_empty)
        m_LastProbeTimestamp = now;

      for (uint index = 0; index < SLOT_COUNT; index++)
      {
        SlotState slot = m_Slots[index];
        // Connected slots are read on every pass; empty slots only on probe passes.
        if (!slot.Connected && !handle_empty)
          continue;

        XINPUT_STATE state;
        bool connected = XInputGetState(index, out state) == ERROR_SUCCESS;

        // On a connection edge the slot's history is cleared, so a reconnected pad reports every
        // non-zero button and axis again.
        if (connected != slot.Connected)
        {
          slot.Connected = connected;
          slot.LastPacket = 0;
          slot.LastButtons = 0;
          slot.LastAxis.Clear();
          ConnectionChanged?.Invoke(this, EventArgs.Empty);
          if (!connected)
            continue;
        }

        if (!connected)
          continue;

        // Unchanged packet number means unchanged input since the last
        // call, so steady-state polling costs one integer comparison.
        if (state.dwPacketNumber == slot.LastPacket && slot.LastPacket != 0)
          continue;
        slot.LastPacket = state.dwPacketNumber;

        EmitButtonChanges(slot, state.Gamepad.wButtons, now);
        EmitAxis(slot, "XInput/Axis/LeftStickX", NormalizeThumb(state.Gamepad.sThumbLX, LEFT_THUMB_DEADZONE), now);
        EmitAxis(slot, "XInput/Axis/LeftStickY", NormalizeThumb(state.Gamepad.sThumbLY, LEFT_THUMB_DEADZONE), now);
        EmitAxis(slot, "XInput/Axis/RightStickX", NormalizeThumb(state.Gamepad.sThumbRX, RIGHT_THUMB_DEADZONE), now);
        EmitAxis(slot, "XInput/Axis/RightStickY", NormalizeThumb(state.Gamepad.sThumbRY, RIGHT_THUMB_DEADZONE), now);
        EmitAxis(slot, "XInput/Axis/LeftTrigger", NormalizeTrigger(state.Gamepad.bLeftTrigger), now);
        EmitAxis(slot, "XInput/Axis/RightTrigger", NormalizeTrigger(state.Gamepad.bRightTrigger), now);
      }
    }

    private void EmitButtonChanges(SlotState slot, ushort buttons, long timestamp)
    {
      // XOR leaves only the bits that changed: last 0x1000 (A) and now 0x1010 (A and Start) give
      // 0x0010, so one ButtonDown for Start is raised.
      ushort changed = (ushort)(buttons ^ slot.LastButtons);
      if (changed == 0)
        return;
      // Bits with no table entry are stored but never raise events.
      slot.LastButtons = buttons;

      foreach (var entry in s_ButtonTable)
      {
        if ((changed & entry.mask) == 0)
          continue;
        bool down = (buttons & entry.mask) != 0;
        RaiseEvent(new DeviceInputEvent
        {
          DeviceId = DeviceId,
          ControlId = entry.control_id,
          Type = down ? DeviceInputEventType.ButtonDown : DeviceInputEventType.ButtonUp,
          TimestampTicks = timestamp
        });
      }
    }

    private void EmitAxis(SlotState slot, string control_id, double value, long timestamp)
    {
      double previous;
      slot.LastAxis.TryGetValue(control_id, out previous);

      // Changes of 0.005 or less are dropped, except a move from non-zero to exactly 0, so
      // returning to rest is reported: previous 0.003 and value 0 emits, previous 0 and value
      // 0.004 does not.
      if (Math.Abs(value - previous) <= 0.005 && (value != 0d || previous == 0d))
        return;

      // The stored value is updated only when an event is raised, so slow drift builds up until it
      // passes 0.005.
      slot.LastAxis[control_id] = value;
      RaiseEvent(new DeviceInputEvent
      {
        DeviceId = DeviceId,
        ControlId = control_id,
        Type = DeviceInputEventType.AbsoluteValue,
        Value = value,
        TimestampTicks = timestamp
      });
    }

    private static double NormalizeThumb(short raw, int dead_zone)
    {
      int value = raw;
      int magnitude = Math.Abs(value);
      if (magnitude <= dead_zone)
        return 0d;
      double sign = value < 0 ? -1d : 1d;
      // Rescales the span beyond the dead zone to 0..1: raw 20000 with dead zone 7849 gives 12151
      // / 24918 ≈ 0.488. Raw -32768 scales just above 1, and Math.Min caps it.
      double scaled = (magnitude - dead_zone) / (double)(32767 - dead_zone);
      return sign * Math.Min(scaled, 1d);
    }

    private static double NormalizeTrigger(byte raw)
    {
      if (raw <= TRIGGER_THRESHOLD)
        return 0d;
      // Raw 255 maps to 1.0; raw 31 maps to 1 / 225 ≈ 0.0044.
      return (raw - TRIGGER_THRESHOLD) / (double)(255 - TRIGGER_THRESHOLD);
    }

    private void RaiseEvent(DeviceInputEvent input_event)
    {
      // An exception from a handler ends the current PollOnce pass inside PollLoop's catch; the
      // slot state was already updated, so that event is not raised again.
      InputReceived?.Invoke(this, input_event);
    }
  }
}
