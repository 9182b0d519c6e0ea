namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// What the map section is fitted to (the MapSectionFit tools, GuiManager.mcMapSectionFit).
    /// </summary>
    public enum MapFitType
    {
        All,
        SelectedMapElements,
        SelectedObjects,
    }
}
