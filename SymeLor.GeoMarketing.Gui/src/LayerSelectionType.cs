namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Whether an object list of the info browser is the active selection of its layer or one
    /// kept from before.
    /// </summary>
    public enum LayerSelectionType
    {
        Active,
        Inactive,
    }
}
