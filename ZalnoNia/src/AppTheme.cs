namespace ZalnoNia
{
    /// <summary>The colour themes ThemeManager can load.</summary>
    public enum AppTheme
    {
        Light,
        Dark
    }
}
