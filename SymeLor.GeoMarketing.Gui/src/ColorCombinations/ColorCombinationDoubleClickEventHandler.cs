namespace SymeLor.GeoMarketing.Gui.ColorCombinations
{
    /// <summary>
    /// Raised by ColorCombinationListBox when a cell of the selected combination is double
    /// clicked.
    /// </summary>
    internal delegate void ColorCombinationDoubleClickEventHandler(ColorCombinationDoubleClickEventArgs e);
}
