namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// What a selection does to the objects shown in the info browser: nothing, replace them, or add to them.
    /// </summary>
    public enum ShowSelectionInBrowserType
    {
        Nothing,
        Replace,
        Add,
    }
}
