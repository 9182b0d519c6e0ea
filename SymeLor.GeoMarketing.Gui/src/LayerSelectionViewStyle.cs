namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// How the info browser shows the objects of one layer: as a table or as a report; Unknown for a list it does not hold.
    /// </summary>
    public enum LayerSelectionViewStyle
    {
        Unknown,
        Table,
        Report,
    }
}
