namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// How the info browser arranges the object lists of several layers.
    /// </summary>
    public enum LayerSelectionArrangement
    {
        Horizontal,
        Vertical,
        Tabs,
    }
}
