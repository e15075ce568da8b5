using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace ZalnoNia
{
    /// <summary>One user-editable setting of a plugin.</summary>
    public class PluginSetting
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string Default { get; set; }
    }

    /// <summary>
    /// A plugin: a folder in the plugins folder holding extension.xml (this class as XML), its
    /// actions, an optional script and the user's settings (settings.xml).
    /// </summary>
    [XmlRoot("extension")]
    public class Extension
    {
        public const string ManifestFile = "extension.xml";
        public const string SettingsFile = "settings.xml";

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>When set, the actions get their own expander named after the extension.</summary>
        public string Group { get; set; }
        public string Help { get; set; }
        /// <summary>Script file (relative to the plugin folder) run by Run.</summary>
        public string Script { get; set; }
        public List<CCustomAction> Action { get; set; }
        public PluginSetting[] Settings { get; set; } = new PluginSetting[0];

        [XmlIgnore] public string WorkFolder { get; set; }

        public void Run()
        {
            if (String.IsNullOrEmpty(Script))
                return;
            MainWindow.m_MainWindow?.GetScriptConsole()?.RunScript(Path.Combine(WorkFolder, Script), "");
        }

        public void SaveSettings()
        {
            using (FileStream fs = new FileStream(Path.Combine(WorkFolder, SettingsFile), FileMode.Create))
                new XmlSerializer(typeof(PluginSetting[])).Serialize(fs, Settings);
        }

        /// <summary>Reads one plugin folder; saved user settings replace the manifest's values.</summary>
        public static Extension Load(string folder)
        {
            Extension ext;
            using (FileStream fs = new FileStream(Path.Combine(folder, ManifestFile), FileMode.Open, FileAccess.Read))
                ext = (Extension)new XmlSerializer(typeof(Extension)).Deserialize(fs);
            ext.WorkFolder = folder;
            string settings_path = Path.Combine(folder, SettingsFile);
            if (File.Exists(settings_path))
            {
                using (FileStream fs = new FileStream(settings_path, FileMode.Open, FileAccess.Read))
                    ext.Settings = (PluginSetting[])new XmlSerializer(typeof(PluginSetting[])).Deserialize(fs);
            }
            return ext;
        }
    }

    /// <summary>The plugins loaded from the plugins folder.</summary>
    public class Extensions
    {
        static List<Extension> s_Loaded = new List<Extension>();

        public static List<Extension> GetLoadedExtensions()
        {
            return s_Loaded;
        }

        /// <summary>
        /// Loads every subfolder of the plugins folder that holds a manifest; a folder that fails
        /// to load is skipped.
        /// </summary>
        public static void LoadExtensions(string plugins_folder)
        {
            List<Extension> loaded = new List<Extension>();
            if (Directory.Exists(plugins_folder))
            {
                foreach (string folder in Directory.GetDirectories(plugins_folder))
                {
                    if (!File.Exists(Path.Combine(folder, Extension.ManifestFile)))
                        continue;
                    try
                    {
                        loaded.Add(Extension.Load(folder));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Failed to load plugin " + folder + ": " + e.Message);
                    }
                }
            }
            s_Loaded = loaded;
        }
    }
}
