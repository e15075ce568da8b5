/*
 * Describes one selectable language by culture code, display name and default flag, all fixed at
 * construction.
 */
namespace ZalnoNia.Localization
{
    /// <summary>
    /// Represents information about an available language
    /// </summary>
    public class LanguageInfo
    {
        public string Code { get; }
        public string DisplayName { get; }
        public bool IsDefault { get; }

        public LanguageInfo(string code, string displayName, bool isDefault = false)
        {
            Code = code;
            DisplayName = displayName;
            IsDefault = isDefault;
        }

        /// <summary>
        /// Returns the display name so controls that render items through ToString show it.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
