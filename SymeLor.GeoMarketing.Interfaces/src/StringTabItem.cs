namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// One personal string of the backend: the text shown for a string key.
    /// </summary>
    public struct StringTabItem
    {
        public string Key;
        public string Value;
    }
}
