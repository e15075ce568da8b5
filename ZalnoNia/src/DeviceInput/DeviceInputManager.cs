/*
 * Input from every adapter is routed on the application dispatcher: OnInput posts each event
 * there, and Route either hands it to a pending learn callback or looks up the mapping for its
 * ControlId, scales it and sends it to a command, the scrub controller or the shuttle controller.
 * The scrub and shuttle controllers are built once, both on the same TransportArbiter instance.
 * Start rebuilds the adapter list from the settings and keeps DeviceStatuses in step with it, one
 * status per adapter. Mappings can be reloaded or saved at any time; routing then uses the new
 * set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// Runs the enabled device adapters and routes their input through the stored mappings: a
    /// Command binding runs a catalog command when pressed, the transport bindings drive the scrub
    /// and shuttle controllers. BeginLearn hands the next raw event to the binding editor instead.
    /// </summary>
    public class DeviceInputManager : IDisposable
    {
        readonly List<IInputDeviceAdapter> m_Adapters = new List<IInputDeviceAdapter>();
        readonly ScrubController m_Scrub;
        readonly ShuttleController m_Shuttle;
        /// <summary>
        /// Keyed by ControlId, so each control has at most one binding; SetMappings replaces the
        /// whole dictionary rather than editing it.
        /// </summary>
        Dictionary<string, StoredDeviceMapping> m_Mappings = new Dictionary<string, StoredDeviceMapping>();
        /// <summary>
        /// Set by BeginLearn and cleared by Route as soon as one event is handed over, so exactly
        /// one event is learnt per call.
        /// </summary>
        Action<DeviceInputEvent> m_LearnCallback;

        public ObservableCollection<DeviceStatus> DeviceStatuses { get; } = new ObservableCollection<DeviceStatus>();

        public DeviceInputManager(IDeviceTransportTarget target)
        {
            TransportArbiter arbiter = new TransportArbiter();
            m_Scrub = new ScrubController(target, arbiter);
            m_Shuttle = new ShuttleController(target, arbiter);
            // Mappings are loaded here, so they are in place before Start adds any adapter.
            ReloadMappings();
        }

        /// <summary>Starts the adapters the settings enable.</summary>
        public void Start(ApplicationSettings settings)
        {
            // Stopping first means a second Start does not leave the earlier adapters subscribed
            // or their statuses listed twice.
            Stop();
            if (!settings.EnableDeviceInput)
                return;
            if (settings.EnableXInputDevice)
                AddAdapter(new XInputAdapter());
            if (settings.EnableMidiDevice)
                AddAdapter(new MidiAdapter("X-Touch"));
        }

        void AddAdapter(IInputDeviceAdapter adapter)
        {
            DeviceStatus status = new DeviceStatus { DeviceId = adapter.DeviceId, DisplayName = adapter.DisplayName };
            adapter.InputReceived += OnInput;
            // Each adapter's status object is captured here, and its Connected flag is updated on
            // the dispatcher.
            adapter.ConnectionChanged += (s, e) => Dispatch(() => status.Connected = adapter.IsConnected);
            m_Adapters.Add(adapter);
            DeviceStatuses.Add(status);
            adapter.Start();
            // Read after adapter.Start, so the status shows the connection state right after
            // starting.
            status.Connected = adapter.IsConnected;
        }

        public void Stop()
        {
            foreach (IInputDeviceAdapter adapter in m_Adapters)
            {
                adapter.InputReceived -= OnInput;
                adapter.Stop();
                (adapter as IDisposable)?.Dispose();
            }
            m_Adapters.Clear();
            DeviceStatuses.Clear();
        }

        public void Dispose()
        {
            Stop();
        }

        public IEnumerable<StoredDeviceMapping> GetMappings()
        {
            return m_Mappings.Values;
        }

        public void ReloadMappings()
        {
            SetMappings(DeviceMappingStore.LoadOrDefaults());
        }

        public void SaveMappings(List<StoredDeviceMapping> mappings)
        {
            DeviceMappingStore.Save(mappings);
            SetMappings(mappings);
        }

        void SetMappings(IEnumerable<StoredDeviceMapping> mappings)
        {
            Dictionary<string, StoredDeviceMapping> map = new Dictionary<string, StoredDeviceMapping>();
            // When two mappings share a ControlId, the later one wins; for example, two bindings
            // for the same fader leave only the second.
            foreach (StoredDeviceMapping mapping in mappings)
                map[mapping.ControlId] = mapping;
            // The new dictionary is swapped in with a single assignment, and Route reads it only
            // on the dispatcher.
            m_Mappings = map;
        }

        /// <summary>The next event goes to the callback instead of its binding; null cancels.</summary>
        public void BeginLearn(Action<DeviceInputEvent> callback)
        {
            m_LearnCallback = callback;
        }

        static void Dispatch(Action action)
        {
            // With no running Application the action is dropped without error.
            Application.Current?.Dispatcher.BeginInvoke(action);
        }

        void OnInput(object sender, DeviceInputEvent ev)
        {
            // Route is posted rather than called, so mapping lookup, learning and the transport
            // calls all run on the dispatcher thread.
            Dispatch(() => Route(ev));
        }

        void Route(DeviceInputEvent ev)
        {
            if (m_LearnCallback != null)
            {
                // A button is learnt on its press, so its release does not end up bound.
                if (ev.Type == DeviceInputEventType.ButtonUp)
                    return;
                Action<DeviceInputEvent> learn = m_LearnCallback;
                m_LearnCallback = null;
                learn(ev);
                return;
            }

            if (!m_Mappings.TryGetValue(ev.ControlId, out StoredDeviceMapping mapping))
                return;
            // For example, a value of 0.5 with Scale 2 and Invert set becomes -1.0.
            double value = ev.Value * mapping.Scale * (mapping.Invert ? -1.0 : 1.0);
            // Only ButtonDown counts as a press, so Command and ToggleScrubFine bindings ignore
            // releases and axis events.
            bool pressed = ev.Type == DeviceInputEventType.ButtonDown;

            switch (mapping.Kind)
            {
                case DeviceBindingKind.Command:
                    if (pressed)
                    {
                        ICommand command = HotKeyEditor.GetCommandByInvariantName(mapping.Target);
                        if (command != null && command.CanExecute(null))
                            command.Execute(null);
                    }
                    break;
                case DeviceBindingKind.Scrub:
                    // The cast to long truncates toward zero: 3 ticks at Scale 0.5 give 1.5, which
                    // is sent as 1.
                    if (ev.Type == DeviceInputEventType.RelativeTicks)
                        m_Scrub.OnJogTicks((long)value);
                    else if (ev.Type == DeviceInputEventType.AbsoluteValue)
                        m_Scrub.OnScrubAxis(value);
                    break;
                case DeviceBindingKind.ShuttleRate:
                    if (ev.Type == DeviceInputEventType.RelativeTicks)
                        m_Shuttle.OnRateNudge((long)value);
                    else if (ev.Type == DeviceInputEventType.AbsoluteValue)
                        m_Shuttle.OnDeflection(value);
                    break;
                case DeviceBindingKind.TimelinePosition:
                    // Only absolute values move the timeline position; other event types from that
                    // control are ignored.
                    if (ev.Type == DeviceInputEventType.AbsoluteValue)
                        m_Scrub.OnTimelinePosition(value);
                    break;
                case DeviceBindingKind.ToggleScrubFine:
                    if (pressed)
                        m_Scrub.ToggleFineScrub();
                    break;
            }
        }
    }
}
