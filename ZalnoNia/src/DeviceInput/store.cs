/*
 * Keeps device control bindings as XML in per-user isolated storage and supplies a built-in
 * default set. LoadOrDefaults builds the defaults, then overlays any saved bindings keyed by
 * control ID, so a saved entry replaces the default for the same control while defaults absent
 * from the file survive. Save writes a whole collection, replacing the previous file. Both use
 * XmlSerializer over Collection<StoredDeviceMapping>, so StoredDeviceMapping's public settable
 * properties and parameterless constructor define the file format.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using ZalnoNia;

namespace ZalnoNia.DeviceInput
{
    /// <summary>
    /// One binding as it sits on disk (Kind is serialized by name, so the file stays valid even
    /// if the enum's underlying ints are ever renumbered).
    /// </summary>
    public class StoredDeviceMapping
    {
        /// <summary>
        /// Merge key: when loading, two entries with the same ControlId count as one binding and
        /// the later one wins.
        /// </summary>
        public string ControlId { get; set; }
        public DeviceBindingKind Kind { get; set; }

        /// <summary>Command name when Kind == Command.</summary>
        public string Target { get; set; }

        /// <summary>
        /// In the defaults only the four jump commands (D-pad left/right, MIDI notes 91/92) set
        /// Repeat.
        /// </summary>
        public bool Repeat { get; set; }
        public double Scale { get; set; }
        public bool Invert { get; set; }

        /// <summary>
        /// Needed by XmlSerializer; Scale starts at 1.0, so a file element without Scale
        /// deserializes as 1.0 rather than 0.
        /// </summary>
        public StoredDeviceMapping()
        {
            Scale = 1.0;
        }

        /// <summary>
        /// Used by the defaults table; Invert stays false and Target defaults to an empty string,
        /// not null.
        /// </summary>
        public StoredDeviceMapping(string control_id, DeviceBindingKind kind,
                                   string target = "", bool repeat = false, double scale = 1.0)
        {
            ControlId = control_id;
            Kind      = kind;
            Target    = target;
            Repeat    = repeat;
            Scale     = scale;
        }
    }

    /// <summary>
    /// A stored binding paired with the command it resolves to.
    /// </summary>
    public class DeviceMappingEntry
    {
        public StoredDeviceMapping Stored;
        public System.Windows.Input.ICommand Command;
    }

    public static class DeviceMappingDefaults
    {
        /// <summary>
        /// Factory bindings; the stored file is merged over them on load.
        /// </summary>
        public static List<StoredDeviceMapping> GetDefaults()
        {
            // A new list on each call, so callers can change it without touching later defaults;
            // no control ID appears twice, so the merge keeps every entry.
            return new List<StoredDeviceMapping>
            {
                // ----- XInput gamepad -----
                new StoredDeviceMapping("XInput/Button/A",      DeviceBindingKind.Command,         "Play"),
                new StoredDeviceMapping("XInput/Button/B",      DeviceBindingKind.Command,         "Pause"),
                new StoredDeviceMapping("XInput/Button/X",      DeviceBindingKind.Command,         "CaptureFrame"),
                new StoredDeviceMapping("XInput/Button/Y",      DeviceBindingKind.Command,         "ToggleFullscreen"),
                new StoredDeviceMapping("XInput/Button/LB",     DeviceBindingKind.Command,         "PrevVideo"),
                new StoredDeviceMapping("XInput/Button/RB",     DeviceBindingKind.Command,         "NextVideo"),
                new StoredDeviceMapping("XInput/Button/Start",  DeviceBindingKind.Command,         "Play"),
                new StoredDeviceMapping("XInput/Button/Back",   DeviceBindingKind.Command,         "Stop"),
                new StoredDeviceMapping("XInput/Button/DPadLeft",  DeviceBindingKind.Command,      "JumpBackward", true),
                new StoredDeviceMapping("XInput/Button/DPadRight", DeviceBindingKind.Command,      "JumpForward",  true),
                new StoredDeviceMapping("XInput/Button/DPadUp",    DeviceBindingKind.Command,      "PrevVideo"),
                new StoredDeviceMapping("XInput/Button/DPadDown",  DeviceBindingKind.Command,      "NextVideo"),
                new StoredDeviceMapping("XInput/Axis/LeftStickX",  DeviceBindingKind.Scrub),
                new StoredDeviceMapping("XInput/Axis/RightStickX", DeviceBindingKind.ShuttleRate),

                // ----- MIDI -----
                new StoredDeviceMapping("Midi/CC/60",      DeviceBindingKind.Scrub),
                new StoredDeviceMapping("Midi/Note/101",   DeviceBindingKind.ToggleScrubFine),
                new StoredDeviceMapping("Midi/Note/94",    DeviceBindingKind.Command,      "Play"),
                new StoredDeviceMapping("Midi/Note/93",    DeviceBindingKind.Command,      "Stop"),
                new StoredDeviceMapping("Midi/Note/95",    DeviceBindingKind.Command,      "CaptureFrame"),
                new StoredDeviceMapping("Midi/Note/91",    DeviceBindingKind.Command,      "JumpBackward", true),
                new StoredDeviceMapping("Midi/Note/92",    DeviceBindingKind.Command,      "JumpForward",  true),
                new StoredDeviceMapping("Midi/Note/24",    DeviceBindingKind.Command,      "SetRating1"),
                new StoredDeviceMapping("Midi/Note/25",    DeviceBindingKind.Command,      "SetRating2"),
                new StoredDeviceMapping("Midi/Note/26",    DeviceBindingKind.Command,      "SetRating3"),
                new StoredDeviceMapping("Midi/Note/27",    DeviceBindingKind.Command,      "SetRating4"),
                new StoredDeviceMapping("Midi/Note/28",    DeviceBindingKind.Command,      "SetRating5"),
                new StoredDeviceMapping("Midi/Note/54",    DeviceBindingKind.Command,      "AssignKeyword1"),
                new StoredDeviceMapping("Midi/Note/55",    DeviceBindingKind.Command,      "AssignKeyword2"),
                new StoredDeviceMapping("Midi/Note/56",    DeviceBindingKind.Command,      "AssignKeyword3"),
                new StoredDeviceMapping("Midi/Note/57",    DeviceBindingKind.Command,      "AssignKeyword4"),
                new StoredDeviceMapping("Midi/Note/58",    DeviceBindingKind.Command,      "AssignKeyword5"),
                new StoredDeviceMapping("Midi/Note/16",    DeviceBindingKind.Command,      "SetClipStart"),
                new StoredDeviceMapping("Midi/Note/17",    DeviceBindingKind.Command,      "SetClipEnd"),
                new StoredDeviceMapping("Midi/PitchBend/0", DeviceBindingKind.TimelinePosition),
                new StoredDeviceMapping("Midi/CC/16",      DeviceBindingKind.ShuttleRate),
            };
        }
    }

    public static class DeviceMappingStore
    {
        /// <summary>
        /// Relative path inside the isolated store; Save creates its directory part before writing.
        /// </summary>
        private const string FileName = @"FastZalnoNia\device_mappings.xml";

        /// <summary>
        /// Merges the stored file (if any) over the factory defaults. Any malformed or missing file just yields the defaults.
        /// </summary>
        public static List<StoredDeviceMapping> LoadOrDefaults()
        {
            // Built before the try so every failure path can return it as is.
            List<StoredDeviceMapping> baseline = DeviceMappingDefaults.GetDefaults();

            try
            {
                // Save opens the same user, domain and assembly scope; the two must match or a
                // saved file is not found here.
                using (IsolatedStorageFile store = IsolatedStorageFile.GetStore(
                           IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly,
                           null, null))
                {
                    // With no saved file the defaults are returned as built.
                    if (!store.FileExists(FileName))
                        return baseline;

                    using (IsolatedStorageFileStream file = new IsolatedStorageFileStream(FileName, FileMode.Open, store))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Collection<StoredDeviceMapping>));
                        // Malformed XML or a read error throws here and lands in the catch, which
                        // returns only the defaults.
                        Collection<StoredDeviceMapping> saved = (Collection<StoredDeviceMapping>)serializer.Deserialize(file);

                        // Defaults go in first, then saved entries overwrite by ControlId.
                        // Example: defaults bind XInput/Button/A to Play; a saved A bound to Stop
                        // replaces it, unsaved B keeps Pause, and a saved control with no default
                        // is added. A saved entry with a null ControlId makes the indexer throw,
                        // so the load falls back to the defaults.
                        Dictionary<string, StoredDeviceMapping> merged = new Dictionary<string, StoredDeviceMapping>();
                        foreach (StoredDeviceMapping baseline_entry in baseline)
                            merged[baseline_entry.ControlId] = baseline_entry;
                        foreach (StoredDeviceMapping saved_entry in saved)
                            merged[saved_entry.ControlId] = saved_entry;

                        // Order follows the dictionary's enumeration, not the defaults list.
                        return new List<StoredDeviceMapping>(merged.Values);
                    }
                }
            }
            catch (Exception)
            {
                return baseline;
            }
        }

        /// <summary>
        /// Writes every given mapping, defaults included; since loading overlays saved entries, a
        /// saved copy of a default merges to the same binding.
        /// </summary>
        public static void Save(IEnumerable<StoredDeviceMapping> mappings)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetStore(
                           IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly,
                           null, null))
                {
                    // Creates the folder part of FileName; an existing folder is not an error.
                    store.CreateDirectory(Path.GetDirectoryName(FileName));
                    // FileMode.Create truncates any existing file, so it holds only this call's
                    // mappings.
                    using (IsolatedStorageFileStream file = new IsolatedStorageFileStream(FileName, FileMode.Create, store))
                    {
                        // Copied into a Collection so the serialized root type matches the one
                        // LoadOrDefaults deserializes.
                        Collection<StoredDeviceMapping> to_write = new Collection<StoredDeviceMapping>();
                        foreach (StoredDeviceMapping mapping in mappings)
                            to_write.Add(mapping);
                        XmlSerializer serializer = new XmlSerializer(typeof(Collection<StoredDeviceMapping>));
                        serializer.Serialize(file, to_write);
                    }
                }
            }
            catch (Exception)
            {
                // Persisting bindings is a convenience; a failure here must not break the app.
            }
        }
    }
}
