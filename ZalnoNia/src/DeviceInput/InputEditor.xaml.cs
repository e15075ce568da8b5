using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZalnoNia.DeviceInput
{
    public partial class InputEditor : Window
    {
        /// <summary>
        /// These are set in BuildDeviceToggleRows and read back in OnOK to write the per-device
        /// settings.
        /// </summary>
        private DeviceToggleRow m_GamepadRow;
        private DeviceToggleRow m_MidiRow;

        #region Constants

        //
        // Transport bindings: the ways a hardware control can drive the
        // transport, with the resource keys for their label and description.
        //
        private static readonly (DeviceBindingKind Kind, string LabelRes, string DescRes)[] s_ContinuousKinds =
        {
            ( DeviceBindingKind.Scrub, "DeviceInput_FunctionScrub", "DeviceInput_FunctionScrub_Desc" ),
            ( DeviceBindingKind.ShuttleRate, "DeviceInput_FunctionShuttle", "DeviceInput_FunctionShuttle_Desc" ),
            ( DeviceBindingKind.TimelinePosition, "DeviceInput_FunctionTimeline", "DeviceInput_FunctionTimeline_Desc" ),
            ( DeviceBindingKind.ToggleScrubFine, "DeviceInput_FunctionFineToggle", "DeviceInput_FunctionFineToggle_Desc" ),
        };

        #endregion

        #region Attributes

        private readonly DeviceInputManager m_Manager;
        private readonly ApplicationSettings m_Settings;

        /// True once the operator has OKed the changes. Cancel leaves
        /// this false.
        public bool ApplyRequested { get; private set; }

        /// Working copy of the raw mapping table, keyed by control ID.
        /// Built from the manager on open and handed back by OnOK.
        private readonly Dictionary<string, StoredDeviceMapping> m_DeviceMap = new();

        /// Control ID to display name and type, built from both adapters'
        /// own descriptors.
        private Dictionary<string, string> m_ControlNames;
        /// <summary>
        /// This stays null until BuildControlMaps runs, and IsButtonControl depends on it being
        /// filled.
        /// </summary>
        private Dictionary<string, DeviceControlType> m_ControlTypes;

        /// The command row whose Device cell is armed to learn a control,
        /// or null when no learn is in progress.
        private CommandRow m_CapturingRow;

        /// The command rows, one per hot-key entry, in display order.
        private readonly List<CommandRow> m_CommandRows = new();

        /// Transport function rows, bound to the list control.
        private readonly ObservableCollection<TransportRow> m_TransportRows = new();

        /// True while "Add transport" is waiting for a control to be touched.
        private bool m_TransportLearnArmed;

        /// The transport row whose Device cell is armed to re-learn, or
        /// null when no re-learn is in progress.
        private TransportRow m_CapturingTransport;

        #endregion

        #region Constructors

        public InputEditor( DeviceInputManager manager, ApplicationSettings settings )
        {
            InitializeComponent();

            m_Manager = manager;
            m_Settings = settings;

            // The editor shows the effective bindings, including any user
            // customization.
            HotKeyEditor.InitBindings( );
            HotKeyEditor.LoadBindings( );

            BuildDeviceToggleRows( );

            // If the manager has nothing loaded yet, reload so rows show
            // the user's current mapping rather than an empty grid.
            if( !manager.GetMappings( ).Any( ) )
            {
                // This reloads only when the manager holds no mappings at all. A non-empty set is
                // used as it is.
                manager.ReloadMappings( );
            }

            LoadWorkingMap( );

            // Control maps must be built before any row: DeviceTextFor and the transport rows read
            // the names, and IsButtonControl reads m_ControlTypes without a null check.
            // LoadWorkingMap must come before these too, since every row reads m_DeviceMap.
            BuildControlMaps( );
            BuildCommandRows( );
            BuildTransportRows( );

            commandList.ItemsSource = m_CommandRows;
            transportList.ItemsSource = m_TransportRows;
        }

        #endregion

        #region Initialization

        /// Copies the manager's mappings into the working dictionary (copy,
        /// not reference, so Cancel leaves the engine untouched).
        private void LoadWorkingMap( )
        {
            m_DeviceMap.Clear( );

            foreach( var mapping in m_Manager.GetMappings( ) )
            {
                // Each mapping is a new object, so edits here never reach the manager's instances
                // until OK. Invert is copied separately from the constructor arguments. A repeated
                // ControlId keeps the last mapping seen.
                m_DeviceMap[ mapping.ControlId ] = new StoredDeviceMapping(
                    mapping.ControlId,
                    mapping.Kind,
                    mapping.Target,
                    mapping.Repeat,
                    mapping.Scale
                    )
                {
                    Invert = mapping.Invert
                };
            }
        }

        /// Builds the driver-toggle rows from the host settings.
        private void BuildDeviceToggleRows( )
        {
            m_GamepadRow = new DeviceToggleRow
            {
                DeviceId = "XInput",
                DisplayName = Res( "DeviceInput_EnableGamepad" ),
                Status = FindStatus( "XInput" ),
                Enabled = m_Settings.EnableDeviceInput && m_Settings.EnableXInputDevice
            };

            m_MidiRow = new DeviceToggleRow
            {
                DeviceId = "Midi",
                DisplayName = Res( "DeviceInput_EnableMidi" ),
                ToolTip = Res( "DeviceInput_MidiHint" ),
                Status = FindStatus( "Midi" ),
                Enabled = m_Settings.EnableDeviceInput && m_Settings.EnableMidiDevice
            };

            deviceToggleList.ItemsSource = new[]
            {
                m_GamepadRow,
                m_MidiRow
            };
        }

        private DeviceStatus FindStatus( string device_id )
        {
            // The first status with a matching ID wins. If none matches, the result is null.
            foreach( var status in m_Manager.DeviceStatuses )
            {
                if( status.DeviceId == device_id )
                {
                    return status;
                }
            }

            return null;
        }

        /// Rebuilds the command rows from the hot-key table. The device
        /// column lists every control bound to that command.
        private void BuildCommandRows( )
        {
            m_CommandRows.Clear( );

            var bindings = HotKeyEditor.BindingsCollection;

            if( bindings != null )
            {
                foreach( var entry in bindings )
                {
                    var row = new CommandRow
                    {
                        Name = entry.Name,
                        Description = entry.Description,
                        Entry = entry,
                        InvariantName = InvariantNameOf( entry )
                    };

                    row.DeviceControls = DeviceTextFor( row.InvariantName );

                    m_CommandRows.Add( row );
                }
            }
        }

        private static string InvariantNameOf( HotKeyEntry entry )
        {
            // Device mappings store this name as their Target. The RoutedCommand name is used when
            // there is one, and the entry's Name otherwise.
            return ( entry.command is RoutedCommand routedCommand ) ? routedCommand.Name : entry.Name;
        }

        private string DeviceTextFor( string invariant_name )
        {
            var names = new List<string>( );

            foreach( var mapping in m_DeviceMap.Values )
            {
                if( mapping.Kind == DeviceBindingKind.Command &&
                    mapping.Target == invariant_name )
                {
                    names.Add( DisplayNameFor( mapping.ControlId ) );
                }
            }

            // Returns an empty string when no control is bound to the command.
            return string.Join( ", ", names );
        }

        private string DisplayNameFor( string control_id )
        {
            if( m_ControlNames == null || !m_ControlNames.TryGetValue( control_id, out var name ) )
            {
                // Falls back to the raw control ID when the maps are not built yet or the ID is
                // unknown.
                return control_id;
            }

            return name;
        }

        /// Refreshes every row's device cell from the working mapping and
        /// rebuilds the transport rows, so an edit made in one place shows
        /// everywhere it applies.
        private void RefreshDeviceViews( )
        {
            foreach( var row in m_CommandRows )
            {
                row.DeviceControls = DeviceTextFor( row.InvariantName );
            }

            BuildTransportRows( );
        }

        #endregion

        #region Event Handlers

        /// Arms the Device cell to learn the next control the host sees.
        private void OnDeviceCellGotFocus( object sender, RoutedEventArgs e )
        {
            if( sender is FrameworkElement element &&
                element.DataContext is CommandRow row )
            {
                ArmDeviceCapture( row );
            }
        }

        private void ArmDeviceCapture( CommandRow row )
        {
            // Clearing the transport flag keeps Escape, handled at window level, from cancelling
            // this command learn through CancelTransportLearn.
            m_TransportLearnArmed = false;
            m_CapturingRow = row;
            row.Capturing = true;
            learnStatus.Text = LearnPrompt( );

            // One-shot learn: the first raw event binds that control to
            // this command and the manager drops back to normal routing.
            m_Manager.BeginLearn( ev =>
                {
                    AssignControlToCommand( ev.ControlId, row.InvariantName );

                    // The row comes from the closure. Only clear the shared state if this row is
                    // still the one armed, so a learn armed later on another row is not wiped.
                    if( ReferenceEquals( m_CapturingRow, row ) )
                    {
                        m_CapturingRow = null;
                        learnStatus.Text = "";
                    }

                    row.Capturing = false;
                    RefreshDeviceViews( );
                    // Clearing focus raises LostKeyboardFocus on the cell. m_CapturingRow is
                    // already null by then, so that handler does not cancel a learn.
                    Keyboard.ClearFocus( );
                }
                );
        }

        /// Losing focus (Tab or click away) without learning anything
        /// cancels the pending learn. A learn that already completed
        /// cleared m_CapturingRow first, so this is a no-op then.
        private void OnDeviceCellLostFocus( object sender, RoutedEventArgs e )
        {
            if( sender is not FrameworkElement element ||
                element.DataContext is not CommandRow row )
            {
                return;
            }

            if( ReferenceEquals( m_CapturingRow, row ) )
            {
                m_CapturingRow = null;
                // Passing null to BeginLearn drops the pending one-shot callback.
                m_Manager.BeginLearn( null );
                learnStatus.Text = "";
            }

            row.Capturing = false;
        }

        private void OnDeviceCellKeyDown( object sender, KeyEventArgs e )
        {
            if( sender is not FrameworkElement element ||
                element.DataContext is not CommandRow row )
            {
                return;
            }

            // Delete or Backspace removes the command's device controls.
            if( e.Key == Key.Delete || e.Key == Key.Back )
            {
                ClearCommandDevices( row );
                e.Handled = true;
            }
            //
            // Escape leaves whatever is bound: drop focus and keep the
            // mapping.
            //
            else if( e.Key == Key.Escape )
            {
                Keyboard.ClearFocus( );
                e.Handled = true;
            }
            else
            {
                // Every other key is swallowed. The read-only cell stays armed, and the key never
                // reaches the window's own KeyDown handler.
                e.Handled = true;
            }
        }

        /// Remove this command's bindings from the working mapping: each
        /// control drives exactly one command, so no other command's
        /// assignments are disturbed.
        private void ClearCommandDevices( CommandRow row )
        {
            // ToList takes a snapshot first, because removing from a Dictionary while enumerating
            // its Values throws.
            var stale = m_DeviceMap.Values
                .Where( m => m.Kind == DeviceBindingKind.Command && m.Target == row.InvariantName )
                .Select( m => m.ControlId )
                .ToList( );

            foreach( var controlId in stale )
            {
                m_DeviceMap.Remove( controlId );
            }

            RefreshDeviceViews( );
        }

        /// Points the control at this command, leaving the device's other
        /// controls bound to the same command untouched.
        private void AssignControlToCommand( string control_id, string invariant_name )
        {
            // The mapping is changed in place, so Repeat, Scale and Invert survive. A control that
            // had a transport kind becomes a command and drops out of the transport list.
            if( m_DeviceMap.TryGetValue( control_id, out var mapping ) )
            {
                mapping.Kind = DeviceBindingKind.Command;
                mapping.Target = invariant_name;
            }
            else
            {
                // A new control starts with no repeat and a scale of 1.0.
                m_DeviceMap[ control_id ] = new StoredDeviceMapping(
                    control_id,
                    DeviceBindingKind.Command,
                    invariant_name,
                    false,
                    1.0
                );
            }
        }

        #endregion

        #region Transport Bindings

        /// Creates one transport row per control that has a transport
        /// binding. Also used as a refresh when the command-binding
        /// columns change.
        private void BuildTransportRows( )
        {
            // Every row is recreated, so a Capturing flag set on an old row object does not carry
            // over.
            m_TransportRows.Clear();

            var continuousChoices = new List<string>();
            var edgeChoices = new List<string>();

            foreach (var (kind, labelRes, _) in s_ContinuousKinds)
            {
                if (kind == DeviceBindingKind.ToggleScrubFine)
                {
                    edgeChoices.Add(Res(labelRes));
                }
                else
                {
                    continuousChoices.Add(Res(labelRes));
                }
            }

            // Controls with transport bindings, sorted by control ID for
            // stable ordering. Each reads its own control type to decide
            // which dropdown list it gets, so a button gets button choices
            // while a joystick axis gets continuous ones; the list also
            // carries the current function as an extra entry so a binding
            // that does not match either set still displays.
            foreach (var mapping in m_DeviceMap.Values
                .Where(m => m.Kind != DeviceBindingKind.Command)
                .OrderBy(m => m.ControlId))
            {
                var control_id = mapping.ControlId;

                var choices = IsButtonControl(control_id)
                    ? edgeChoices
                    : continuousChoices;

                var label = LabelForKind(mapping.Kind);

                if (!choices.Contains(label))
                {
                    // Copy rather than add to the shared list, so the extra label shows only in
                    // this row and does not leak into every other row using the same choices.
                    choices = new List<string>(choices) { label };
                }

                var row = new TransportRow
                {
                    ControlId = control_id,
                    DisplayName = DisplayNameFor(control_id),
                    FunctionChoices = choices,
                    DescriptionProvider = DescriptionForLabel,
                    FunctionText = label
                };

                // The lookup is by ControlId, so if the mapping has been removed meanwhile the
                // change is ignored. A label that matches no kind is stored as Scrub.
                row.OnFunctionChanged = r =>
                {
                    if (m_DeviceMap.TryGetValue(r.ControlId, out var stored))
                    {
                        stored.Kind = KindForLabel(r.FunctionText);
                    }
                };

                m_TransportRows.Add(row);
            }
        }

        /// "Add transport" arms a one-shot learn for a hardware control to
        /// become a transport binding. Press Escape to cancel without
        /// touching anything.
        private void OnAddTransport( object sender, RoutedEventArgs e )
        {
            m_TransportLearnArmed = true;
            learnStatus.Text = LearnPrompt( );

            // The learned control becomes a transport binding, defaulting
            // to the kind its input type suggests (buttons get the fine
            // scrub toggle, everything else gets scrubbing).
            m_Manager.BeginLearn( ev =>
                {
                    m_TransportLearnArmed = false;
                    learnStatus.Text = "";

                    // The default follows the event's input type, not the descriptor map. A
                    // digital event gives the fine toggle, and anything else gives Scrub.
                    var kind = ( ev.Type == DeviceInputEventType.ButtonDown )
                        ? DeviceBindingKind.ToggleScrubFine
                        : DeviceBindingKind.Scrub;

                    if (m_DeviceMap.TryGetValue(ev.ControlId, out var mapping))
                    {
                        mapping.Kind = kind;
                        // Transport bindings carry an empty target everywhere in this editor. Only
                        // command bindings use Target.
                        mapping.Target = "";
                    }
                    else
                    {
                        m_DeviceMap[ev.ControlId] = new StoredDeviceMapping(ev.ControlId, kind, "", false, 1.0);
                    }

                    RefreshDeviceViews( );
                }
                );
        }

        private void CancelTransportLearn( )
        {
            // This is a no-op when nothing is armed, so OnClosed can call it unconditionally.
            if( !m_TransportLearnArmed )
            {
                return;
            }

            m_TransportLearnArmed = false;
            m_Manager.BeginLearn( null );
            learnStatus.Text = "";
        }

        /// Escape cancels a pending "Add transport" learn.
        private void OnWindowKeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Escape && m_TransportLearnArmed )
            {
                CancelTransportLearn( );
                e.Handled = true;
            }
        }

        /// The Device cell arms a re-learn; the control row indicates the
        /// wait, and the next input replaces the control. Press Escape to
        /// cancel a wait.
        private void OnTransportCellGotFocus( object sender, RoutedEventArgs e )
        {
            if( sender is not FrameworkElement element ||
                element.DataContext is not TransportRow row )
            {
                return;
            }

            // A re-learn replaces any pending "Add transport" learn, so Escape at window level no
            // longer targets it.
            m_TransportLearnArmed = false;
            m_CapturingTransport = row;
            row.Capturing = true;
            learnStatus.Text = LearnPrompt( );

            m_Manager.BeginLearn( ev =>
                {
                    m_CapturingTransport = null;
                    row.Capturing = false;
                    learnStatus.Text = "";

                    // Capture state is cleared before RepointTransport because that call rebuilds
                    // every transport row, so this row object is no longer in the list afterwards.
                    // The focus clear below then finds nothing to cancel.
                    RepointTransport( row, ev.ControlId );

                    // Drop focus so another control's cell can be clicked
                    // immediately.
                    Keyboard.ClearFocus( );
                }
                );
        }

        /// Losing focus (Tab or click away) without learning anything
        /// cancels the pending learn, leaving the binding unchanged.
        private void OnTransportCellLostFocus( object sender, RoutedEventArgs e )
        {
            if( sender is not FrameworkElement element ||
                element.DataContext is not TransportRow row )
            {
                return;
            }

            if( ReferenceEquals( m_CapturingTransport, row ) )
            {
                m_CapturingTransport = null;
                m_Manager.BeginLearn( null );
                learnStatus.Text = "";
            }

            row.Capturing = false;
        }

        private void OnTransportCellKeyDown( object sender, KeyEventArgs e )
        {
            if( sender is not FrameworkElement element ||
                element.DataContext is not TransportRow row )
            {
                return;
            }

            // Delete or Backspace removes the control's transport binding.
            if( e.Key == Key.Delete || e.Key == Key.Back )
            {
                // Removing the mapping also drops the row, since the rows are rebuilt from the
                // map.
                m_DeviceMap.Remove( row.ControlId );
                RefreshDeviceViews( );
                e.Handled = true;
            }
            //
            // Escape keeps the bound control: drop focus and keep the
            // mapping.
            //
            else if( e.Key == Key.Escape )
            {
                Keyboard.ClearFocus( );
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// Moves the transport binding to another control, replacing the
        /// previous one. The old kind is kept where the new control can
        /// hold it, and the binding's tuning is reset for the new hardware.
        private void RepointTransport( TransportRow row, string new_control_id )
        {
            // Re-learning the same control changes nothing, not even the kind or tuning.
            if( new_control_id == row.ControlId )
            {
                return;
            }

            // Scrub is used when the old control has no stored mapping.
            var kind = DeviceBindingKind.Scrub;

            if( m_DeviceMap.TryGetValue( row.ControlId, out var old ) )
            {
                kind = old.Kind;
            }

            var newIsButton = IsButtonControl( new_control_id );

            //
            // A button control can only hold the fine toggle, and any
            // other control only the continuous kinds, so map the kind
            // onto what the new control supports.
            //
            if (newIsButton && kind != DeviceBindingKind.ToggleScrubFine)
            {
                kind = DeviceBindingKind.ToggleScrubFine;
            }
            else if (!newIsButton && kind == DeviceBindingKind.ToggleScrubFine)
            {
                kind = DeviceBindingKind.Scrub;
            }

            // The old control is removed first. Any mapping already on the new control, including
            // a command binding, is then overwritten, since one control ID holds one mapping.
            m_DeviceMap.Remove( row.ControlId );

            // Tuning starts fresh for the new hardware: no repeat, scale 1.0, Invert left at its
            // default.
            m_DeviceMap[ new_control_id ] = new StoredDeviceMapping(
                new_control_id,
                kind,
                "",
                false,
                1.0
                );

            RefreshDeviceViews( );
        }

        private void OnRemoveTransport( object sender, RoutedEventArgs e )
        {
            if( sender is FrameworkElement element &&
                element.DataContext is TransportRow row )
            {
                m_DeviceMap.Remove( row.ControlId );
                RefreshDeviceViews( );
            }
        }

        #endregion

        #region Helper Methods


        private static string LabelForKind( DeviceBindingKind kind )
        {
            foreach( var (k, labelRes, _) in s_ContinuousKinds )
            {
                if( k == kind )
                {
                    return Res( labelRes );
                }
            }

            // A kind missing from the table displays as the first entry's label (Scrub). If the
            // user leaves it alone, the stored kind stays as it was.
            return Res( s_ContinuousKinds[ 0 ].LabelRes );
        }

        private static DeviceBindingKind KindForLabel( string label )
        {
            foreach( var (kind, labelRes, _) in s_ContinuousKinds )
            {
                // The match is on resolved display text. If two resources resolved to the same
                // text, the first kind in the table would win.
                if( Res( labelRes ) == label )
                {
                    return kind;
                }
            }

            return DeviceBindingKind.Scrub;
        }

        private static string DescriptionForLabel( string label )
        {
            foreach( var (_, labelRes, descRes) in s_ContinuousKinds )
            {
                if( Res( labelRes ) == label )
                {
                    return Res( descRes );
                }
            }

            return "";
        }

        #endregion

        #region Helpers

        /// Resolves a string resource to its display text.
        private static string Res( string key )
        {
            // A missing resource shows its key instead of an empty string.
            return Application.Current.TryFindResource( key ) as string ?? key;
        }

        private static string LearnPrompt( )
        {
            return Application.Current.TryFindResource( "DeviceInput_LearnPrompt" ) as string ?? "Touch a control on your device...";
        }

        #endregion

        #region Control learning


        /// Builds id-to-name and id-to-type maps from both adapters'
        /// descriptors.
        private void BuildControlMaps( )
        {
            m_ControlNames = new Dictionary<string, string>( );
            m_ControlTypes = new Dictionary<string, DeviceControlType>( );

            foreach( var info in DescribeAllControls( ) )
            {
                // If both adapters report the same control ID, the MIDI entry, added last, wins.
                m_ControlNames[ info.ControlId ] = info.DisplayName;
                m_ControlTypes[ info.ControlId ] = info.Type;
            }
        }

        private bool IsButtonControl( string control_id )
        {
            // Controls the adapters describe are decided by their declared type. The name-pattern
            // fallback below only applies to unknown IDs.
            if( m_ControlTypes.TryGetValue( control_id, out var type ) )
            {
                return type == DeviceControlType.Button;
            }

            // Not in the descriptor map: fall back to the control ID's
            // hardware convention, which MIDI and XInput both follow.
            return control_id.Contains("/Note/") || control_id.Contains("/Button/");
        }

        private static IEnumerable<DeviceControlInfo> DescribeAllControls( )
        {
            // These adapters exist only to list their controls and are disposed once the list is
            // copied.
            var xinput = new XInputAdapter( );
            var midi = new MidiAdapter( "X-Touch" );

            var controls = new List<DeviceControlInfo>( );
            controls.AddRange( xinput.GetControls( ) );
            controls.AddRange( midi.GetControls( ) );

            xinput.Dispose( );
            midi.Dispose( );

            return controls;
        }



        #endregion


        private void OnReset( object sender, RoutedEventArgs e )
        {
            // m_CommandRows is a plain List with no change notification, so the list is detached
            // here and re-attached below to make it re-read the rebuilt rows. The transport list
            // is an ObservableCollection and needs no such step.
            commandList.ItemsSource = null;

            // Only InitBindings runs here, without the LoadBindings step the constructor follows
            // it with.
            HotKeyEditor.InitBindings( );

            m_DeviceMap.Clear( );
            // The working map is replaced entirely by the defaults, and nothing reaches the
            // manager until OK.
            foreach (var mapping in DeviceMappingDefaults.GetDefaults())
            {
                m_DeviceMap[mapping.ControlId] = mapping;
            }

            BuildCommandRows( );
            BuildTransportRows( );
            commandList.ItemsSource = m_CommandRows;
        }

        private void OnOK( object sender, RoutedEventArgs e )
        {
            // Hot-key changes are saved before the device settings. Both are written only from OK.
            HotKeyEditor.SaveBindings( );

            if( MainWindow.m_MainWindow != null )
            {
                // Bindings are pushed live only when the main window exists. Otherwise only the
                // saved copy changes.
                HotKeyEditor.ApplyInputBindings( MainWindow.m_MainWindow.InputBindings );
            }

            // Persist the driver toggles into host settings.
            m_Settings.EnableXInputDevice = m_GamepadRow.Enabled;
            m_Settings.EnableMidiDevice = m_MidiRow.Enabled;
            // The master switch follows the two toggles. For example, gamepad off and MIDI on
            // gives true, and both off gives false.
            m_Settings.EnableDeviceInput = m_GamepadRow.Enabled || m_MidiRow.Enabled;

            // Hand the working mapping back to the manager.
            m_Manager.SaveMappings( m_DeviceMap.Values.ToList( ) );

            // This is set before Close, so the flag is already true when OnClosed and the opener
            // run.
            ApplyRequested = true;

            Close( );
        }

        private void OnCancel( object sender, RoutedEventArgs e )
        {
            Close( );
        }

        private void OnClosed( object sender, EventArgs e )
        {
            // Covers every way the window can close, including the title
            // bar X, which bypasses OnCancel.
            CancelTransportLearn( );
            // The main window is told on every close path, OK and Cancel alike.
            MainWindow.m_MainWindow?.CloseInputEditor( );
        }
    }
}
