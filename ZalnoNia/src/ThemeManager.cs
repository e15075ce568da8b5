using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZalnoNia
{
    /// <summary>
    /// Manages application theme switching between Dark and Light modes.
    /// </summary>
    public class ThemeManager
    {
        /// <summary>
        /// Guards the lazy creation below so that two threads cannot each create an instance.
        /// </summary>
        private static readonly object _lock = new object();
        private static ThemeManager _instance;

        /// <summary>
        /// Gets the singleton instance of the ThemeManager.
        /// </summary>
        public static ThemeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        // Second check inside the lock: another thread may have created the
                        // instance while this one waited.
                        if (_instance == null)
                        {
                            _instance = new ThemeManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private AppTheme _currentTheme;

        /// <summary>
        /// Gets the currently active theme.
        /// </summary>
        public AppTheme CurrentTheme => _currentTheme;

        /// <summary>
        /// Fired when the theme changes.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// Initializes the theme system with the specified theme.
        /// Should be called during application startup.
        /// </summary>
        /// <param name="theme">The theme to initialize with.</param>
        public void Initialize(AppTheme theme)
        {
            // Startup goes through the same path as a later switch, so a missing Application still
            // yields no theme and no exception.
            SetTheme(theme);
        }

        /// <summary>
        /// Switches to the specified theme by updating resource dictionaries.
        /// </summary>
        /// <param name="theme">The theme to switch to.</param>
        /// <returns>True if theme switch was successful; otherwise, false.</returns>
        public bool SetTheme(AppTheme theme)
        {
            try
            {
                var app = Application.Current;
                if (app == null)
                    return false;

                var mergedDictionaries = app.Resources.MergedDictionaries;

                // Any value other than Light selects the dark files.
                string colorDictSource = theme == AppTheme.Light ? "Themes/LightColors.xaml" : "Themes/DarkColors.xaml";
                string avalonBrushesSource = theme == AppTheme.Light ? "Themes/LightAvalonDockBrushes.xaml" : "Themes/DarkAvalonDockBrushes.xaml";
                var colorDictUri = new Uri(colorDictSource, UriKind.Relative);
                var avalonBrushesUri = new Uri(avalonBrushesSource, UriKind.Relative);

                // Find and remove existing theme dictionaries
                ResourceDictionary oldColorDictionary = null;
                ResourceDictionary oldAvalonDockBrushes = null;
                ResourceDictionary oldFvcDictionary = null;
                ResourceDictionary oldFvcAvalonTheme = null;

                // Dictionaries are matched by substring of their Source; ones loaded without a
                // Source are never found or replaced. If several match, the last one wins.
                foreach (var dict in mergedDictionaries)
                {
                    if (dict.Source != null)
                    {
                        string source = dict.Source.ToString();
                        if (source.Contains("DarkColors.xaml") || source.Contains("LightColors.xaml"))
                        {
                            oldColorDictionary = dict;
                        }
                        else if (source.Contains("DarkAvalonDockBrushes.xaml") || source.Contains("LightAvalonDockBrushes.xaml"))
                        {
                            oldAvalonDockBrushes = dict;
                        }
                        else if (source.Contains("FvcDictionary.xaml"))
                        {
                            oldFvcDictionary = dict;
                        }
                        else if (source.Contains("AvalonDock.Themes.FVC") && source.Contains("Theme.xaml"))
                        {
                            oldFvcAvalonTheme = dict;
                        }
                    }
                }

                // Create new dictionaries (not from cache)
                var newColorDictionary = new ResourceDictionary { Source = colorDictUri };
                var newAvalonDockBrushes = new ResourceDictionary { Source = avalonBrushesUri };

                // Remove old theme dictionaries
                if (oldColorDictionary != null) mergedDictionaries.Remove(oldColorDictionary);
                if (oldAvalonDockBrushes != null) mergedDictionaries.Remove(oldAvalonDockBrushes);
                if (oldFvcDictionary != null) mergedDictionaries.Remove(oldFvcDictionary);
                if (oldFvcAvalonTheme != null) mergedDictionaries.Remove(oldFvcAvalonTheme);

                // Insert new theme dictionaries at the beginning (so custom styles can still override)
                int insertIndex = 0;
                // Order after the switch is colours, dock brushes, dock theme, then FVC
                // dictionary, all at the front. Later merged dictionaries win on key clashes, so
                // the dock theme and FVC dictionary can use the new colours, and any dictionary
                // further down still overrides them.
                mergedDictionaries.Insert(insertIndex++, newColorDictionary);
                mergedDictionaries.Insert(insertIndex++, newAvalonDockBrushes);

                // Insert new FVC theme dictionaries
                if (oldFvcAvalonTheme != null)
                {
                    // The dock theme and FVC dictionary are reloaded from their own Source, not
                    // swapped per theme, so their resource lookups are resolved again against the
                    // new colours. They are only re-added if they were present before.
                    var newFvcAvalonTheme = new ResourceDictionary { Source = oldFvcAvalonTheme.Source };
                    mergedDictionaries.Insert(insertIndex++, newFvcAvalonTheme);
                }
                if (oldFvcDictionary != null)
                {
                    var newFvcDictionary = new ResourceDictionary { Source = oldFvcDictionary.Source };
                    mergedDictionaries.Insert(insertIndex, newFvcDictionary);
                }

                // The current theme and the event are only updated after a successful swap. Any
                // exception returns false and may leave the merged list partly rebuilt.
                _currentTheme = theme;

                // Notify subscribers
                ThemeChanged?.Invoke(this, EventArgs.Empty);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
