namespace ZalnoNia
{
    /// <summary>Where an AI model of the catalog stands on this machine.</summary>
    public enum AiModelState
    {
        NotInstalled,
        Available,
        Installed,
        UpdateAvailable
    }
}
