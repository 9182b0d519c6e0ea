namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The table calculation a presentation asks the calculations dialog to open with
    /// (CalculationSettings, GuiComponentAccessor.ShowCalculationsDialog).
    /// </summary>
    public enum CalculationType
    {
        Radial,
        DistanceToAssigned,
    }
}
