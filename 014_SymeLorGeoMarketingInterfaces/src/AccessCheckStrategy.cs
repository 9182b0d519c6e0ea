namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Controls how thoroughly access is checked. Higher values check more.
    /// </summary>
    public enum AccessCheckStrategy
    {
        DontCheck = 0,
        Fast = 1,
        CompleteOnWrite = 2,
        Complete = 3,
    }
}
