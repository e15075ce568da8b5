using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace ZalnoNia
{
    /// <summary>
    /// The keyboard shortcuts of the CustomCommands. The table (BindingsCollection) is built from
    /// the commands, the user's shortcuts are kept in hotkeys.xml beside the settings file, and
    /// applied as KeyBindings to the main window. The window edits the table.
    /// </summary>
    public partial class HotKeyEditor : Window
    {
        /// <summary>One saved shortcut, by the command's invariant name.</summary>
        public class StoredHotKey
        {
            public string Command { get; set; }
            public Key Key { get; set; }
            public ModifierKeys Modifiers { get; set; }
        }

        public static ObservableCollection<HotKeyEntry> BindingsCollection { get; private set; }

        static string StorePath => Path.Combine(ApplicationSettings.GetSettingsFolder(), "hotkeys.xml");

        public HotKeyEditor()
        {
            InitializeComponent();
            if (BindingsCollection == null)
                Load();
            hotkey_list.ItemsSource = BindingsCollection;
        }

        static string InvariantNameOf(HotKeyEntry entry)
        {
            return (entry.command is RoutedCommand routed) ? routed.Name : entry.Name;
        }

        /// <summary>Rebuilds the table from the commands (CustomCommands and the playlist's Cut, Copy and Paste), with no shortcuts set.</summary>
        public static void InitBindings()
        {
            ObservableCollection<HotKeyEntry> entries = new ObservableCollection<HotKeyEntry>();
            foreach (Type owner in new[] { typeof(CustomCommands), typeof(PlaylistCommands) })
            foreach (FieldInfo field in owner.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!(field.GetValue(null) is RoutedCommand command))
                    continue;
                entries.Add(new HotKeyEntry
                {
                    Name = Application.Current?.TryFindResource("Command_" + command.Name) as string ?? command.Name,
                    Description = Application.Current?.TryFindResource("Command_" + command.Name + "_Desc") as string ?? "",
                    command = command
                });
            }
            BindingsCollection = entries;
        }

        /// <summary>Puts the saved shortcuts into the table; a missing or bad file leaves it as it is.</summary>
        public static void LoadBindings()
        {
            if (BindingsCollection == null)
                InitBindings();
            try
            {
                if (!File.Exists(StorePath))
                    return;
                StoredHotKey[] saved;
                using (FileStream fs = new FileStream(StorePath, FileMode.Open, FileAccess.Read))
                    saved = (StoredHotKey[])new XmlSerializer(typeof(StoredHotKey[])).Deserialize(fs);
                foreach (StoredHotKey stored in saved)
                {
                    foreach (HotKeyEntry entry in BindingsCollection)
                    {
                        if (InvariantNameOf(entry) == stored.Command)
                            entry.Hotkey = new Hotkey(stored.Key, stored.Modifiers);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to read hotkeys: " + e.Message);
            }
        }

        public static void SaveBindings()
        {
            if (BindingsCollection == null)
                return;
            Collection<StoredHotKey> to_write = new Collection<StoredHotKey>();
            foreach (HotKeyEntry entry in BindingsCollection)
            {
                if (entry.Hotkey.Key != Key.None)
                    to_write.Add(new StoredHotKey { Command = InvariantNameOf(entry), Key = entry.Hotkey.Key, Modifiers = entry.Hotkey.Modifiers });
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                using (FileStream fs = new FileStream(StorePath, FileMode.Create))
                    new XmlSerializer(typeof(StoredHotKey[])).Serialize(fs, new System.Collections.Generic.List<StoredHotKey>(to_write).ToArray());
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to save hotkeys: " + e.Message);
            }
        }

        /// <summary>Replaces the table's KeyBindings in the collection with the current shortcuts.</summary>
        public static void ApplyInputBindings(InputBindingCollection input_bindings)
        {
            if (BindingsCollection == null)
                return;
            for (int i = input_bindings.Count - 1; i >= 0; i--)
            {
                if (input_bindings[i] is KeyBinding kb && kb.Command is RoutedCommand rc && rc.OwnerType == typeof(CustomCommands))
                    input_bindings.RemoveAt(i);
            }
            foreach (HotKeyEntry entry in BindingsCollection)
            {
                if (entry.Hotkey.Key == Key.None || entry.command == null)
                    continue;
                try
                {
                    input_bindings.Add(new KeyBinding(entry.command, entry.Hotkey.Key, entry.Hotkey.Modifiers));
                }
                catch (NotSupportedException)
                {
                    // A key WPF does not take as a gesture without modifiers, e.g. a plain letter.
                }
            }
        }

        /// <summary>The command whose invariant name (RoutedCommand.Name) matches, or null.</summary>
        public static ICommand GetCommandByInvariantName(string name)
        {
            if (BindingsCollection == null)
                InitBindings();
            foreach (HotKeyEntry entry in BindingsCollection)
            {
                if (InvariantNameOf(entry) == name)
                    return entry.command;
            }
            return null;
        }

        /// <summary>Builds the table and reads the saved shortcuts.</summary>
        public void Load()
        {
            InitBindings();
            LoadBindings();
        }

        public void SetInputBindings(InputBindingCollection input_bindings)
        {
            ApplyInputBindings(input_bindings);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            SaveBindings();
            if (MainWindow.m_MainWindow != null)
                ApplyInputBindings(MainWindow.m_MainWindow.InputBindings);
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Drop the edits: the table goes back to the saved shortcuts.
            Load();
            hotkey_list.ItemsSource = BindingsCollection;
            DialogResult = false;
        }
    }
}
