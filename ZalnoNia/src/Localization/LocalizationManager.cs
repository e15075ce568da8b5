using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace ZalnoNia.Localization
{
    /// <summary>
    /// Manages application localization with user language selection
    /// </summary>
    public class LocalizationManager
    {
        /// <summary>
        /// Double-checked lock. The outer check skips the lock once the instance exists. The inner
        /// check stops two threads that both saw null from each building an instance.
        /// </summary>
        private static LocalizationManager _instance;
        private static readonly object _lock = new object();

        private ResourceDictionary _currentLanguageDictionary;
        private string _currentLanguage = "en-US";

        /// <summary>
        /// Singleton instance of the LocalizationManager
        /// </summary>
        public static LocalizationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new LocalizationManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Event raised when the language is changed
        /// </summary>
        public event EventHandler LanguageChanged;

        /// <summary>
        /// Gets the current language code (e.g., "en-US")
        /// </summary>
        public string CurrentLanguage => _currentLanguage;

        /// <summary>
        /// Gets the list of available languages
        /// </summary>
        public List<LanguageInfo> AvailableLanguages { get; private set; }

        /// <summary>
        /// Construction scans for languages, so the first access to Instance pays that cost.
        /// AvailableLanguages is filled only here.
        /// </summary>
        private LocalizationManager()
        {
            AvailableLanguages = new List<LanguageInfo>();
            
            // Discover available languages by scanning embedded resources
            DiscoverAvailableLanguages();
        }

        /// <summary>
        /// Discovers available language files and adds them to the list
        /// </summary>
        private void DiscoverAvailableLanguages()
        {
            // Always add English as the default language
            AvailableLanguages.Add(new LanguageInfo("en-US", "English", isDefault: true));

            // Check for embedded language resources
            var cultureCodes = new[] { "sv-SE", "de-DE", "fr-FR", "es-ES", "ja-JP", "zh-CN" };

            // Only these codes are probed as embedded resources. Each probe loads and discards a
            // full dictionary. Their order sets the list order after English.
            foreach (var cultureCode in cultureCodes)
            {
                if (TryLoadEmbeddedLanguage(cultureCode))
                {
                    // Get the native name from the culture info
                    try
                    {
                        var ci = new CultureInfo(cultureCode);
                        AvailableLanguages.Add(new LanguageInfo(cultureCode, ci.NativeName, false));
                    }
                    catch (CultureNotFoundException)
                    {
                        // Skip if culture code is invalid
                    }
                }
            }
            
            // Also check Localization/Languages folder for additional runtime-loadable languages
            try
            {
                // Any failure during this scan leaves the list with English plus whatever embedded
                // languages were found.
                var languagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                    "Localization", "Languages");
                
                if (Directory.Exists(languagesFolder))
                {
                    var xamlFiles = Directory.GetFiles(languagesFolder, "Strings.*.xaml");
                    foreach (var file in xamlFiles)
                    {
                        // For example, "Strings.fr-FR.xaml" gives the code "fr-FR". Codes already
                        // found embedded are skipped, so each code appears once.
                        var fileName = Path.GetFileNameWithoutExtension(file);
                        var cultureCode = fileName.Replace("Strings.", "");
                        
                        // Check if already added (from embedded resources)
                        if (!AvailableLanguages.Exists(l => l.Code == cultureCode))
                        {
                            try
                            {
                                // A name that CultureInfo rejects is left out of the list.
                                var ci = new CultureInfo(cultureCode);
                                AvailableLanguages.Add(new LanguageInfo(cultureCode, ci.NativeName, false));
                            }
                            catch (CultureNotFoundException)
                            {
                                // Skip if culture code is invalid
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // If scanning fails, continue with embedded resources and English
            }
        }

        /// <summary>
        /// Tries to load an embedded language resource
        /// </summary>
        private bool TryLoadEmbeddedLanguage(string cultureCode)
        {
            try
            {
                var uriString = $"pack://application:,,,/ZalnoNia;component/Localization/Languages/Strings.{cultureCode}.xaml";
                var uri = new Uri(uriString, UriKind.Absolute);
                
                // Try to load the ResourceDictionary - if it doesn't exist, this will throw
                var testDict = new ResourceDictionary();
                // Setting Source loads and parses the dictionary and throws if it is missing. True
                // therefore means the resource exists and loads.
                testDict.Source = uri;
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes the localization system with the specified language or English
        /// </summary>
        public void Initialize(string languageCode = null)
        {
            // If no language specified, default to English
            var language = languageCode ?? "en-US";
            // Goes through SetLanguage, so an unknown code falls back to English the same way.
            SetLanguage(language);
        }

        /// <summary>
        /// Detects the OS language and returns the appropriate language code.
        /// Falls back to English if no matching language is found.
        /// </summary>
        public static string DetectOSLanguage()
        {
            try
            {
                // Only German and Spanish map to a code. Every other OS language, and any failure
                // reading the culture, yields en-US.
                var osLang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                switch (osLang)
                {
                    case "de": return "de-DE";
                    case "es": return "es-ES";
                    default: return "en-US";
                }
            }
            catch
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Sets the application language
        /// </summary>
        public bool SetLanguage(string languageCode)
        {
            // The dictionary is loaded before app resources are touched, so a failed load leaves
            // the current dictionary merged.
            try
            {
                // Always try to load from embedded resources first (primary method)
                var uriString = $"pack://application:,,,/ZalnoNia;component/Localization/Languages/Strings.{languageCode}.xaml";
                var uri = new Uri(uriString, UriKind.Absolute);

                ResourceDictionary dict;
                
                // Load from embedded resources using pack URI
                try
                {
                    // The embedded resource is tried first. A local file is used only when this
                    // throws, so it cannot replace an embedded language with the same code.
                    dict = new ResourceDictionary { Source = uri };
                }
                catch
                {
                    // If embedded resource not found, try file system as fallback
                    var fileName = $"Strings.{languageCode}.xaml";
                    var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, 
                        "Localization", "Languages", fileName);
                    
                    if (File.Exists(filePath))
                    {
                        uri = new Uri(filePath, UriKind.Absolute);
                        dict = new ResourceDictionary { Source = uri };
                    }
                    else
                    {
                        throw new FileNotFoundException($"Language file not found: {languageCode}");
                    }
                }

                var app = Application.Current;
                // With no running Application there is nowhere to merge. This returns false
                // directly, without the English fallback.
                if (app == null)
                {
                    return false;
                }

                var mergedDictionaries = app.Resources.MergedDictionaries;

                // Remove the old language dictionary if it exists
                if (_currentLanguageDictionary != null)
                {
                    // Only the dictionary this manager added is removed; other merged dictionaries
                    // stay. Removing before adding keeps one language dictionary merged.
                    mergedDictionaries.Remove(_currentLanguageDictionary);
                }

                // Add the new language dictionary
                mergedDictionaries.Add(dict);
                // Kept so the next switch removes exactly this instance.
                _currentLanguageDictionary = dict;
                _currentLanguage = languageCode;

                // Update culture info
                try
                {
                    // A code CultureInfo rejects still keeps the new dictionary and still raises
                    // LanguageChanged.
                    var culture = new CultureInfo(languageCode);
                    CultureInfo.CurrentCulture = culture;
                    CultureInfo.CurrentUICulture = culture;
                }
                catch (CultureNotFoundException)
                {
                    // If culture not found, ignore - app will use default culture
                }

                // Raise language changed event
                LanguageChanged?.Invoke(this, EventArgs.Empty);

                return true;
            }
            catch (Exception)
            {
                // If loading fails, try to load English as fallback
                if (languageCode != "en-US")
                {
                    // Any failure, including one thrown by a LanguageChanged handler, retries with
                    // English. Recursion stops at one level because a failing en-US returns false.
                    return SetLanguage("en-US");
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a localized string by key
        /// </summary>
        public string GetString(string key)
        {
            // Try to find in current language resources
            var resource = Application.Current?.TryFindResource(key);
            // Non-string resources under the key are ignored. A missing key returns the key
            // itself, so untranslated text shows its key name.
            if (resource is string str)
            {
                return str;
            }

            // Return key if not found (useful for debugging)
            return key;
        }

        /// <summary>
        /// Gets a formatted localized string
        /// </summary>
        public string GetString(string key, params object[] args)
        {
            var format = GetString(key);
            try
            {
                // For example, "{0} of {1}" with one argument throws FormatException. The text is
                // then returned unformatted rather than failing.
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format; // Return unformatted if args don't match
            }
        }
    }
}
