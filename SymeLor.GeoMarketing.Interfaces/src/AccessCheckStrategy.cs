namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Controls how thoroughly access is checked. Higher values check more.
    /// </summary>
    public enum AccessCheckStrategy
    {
        // Other versions' names of these values, which callers in this code use:
        Never = DontCheck,
        DontCheck = 0,
        ConfigFile = Fast,
        Fast = 1,
        QuickMode = Fast,
        CompleteOnWrite = 2,
        QuickModeWrite = CompleteOnWrite,
        Complete = 3,
    }
}
