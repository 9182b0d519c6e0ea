namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// How a click in the map picks the objects the info browser shows (the MapInfos tools); None while no info tool is active.
    /// </summary>
    public enum InfoBrowserClickType
    {
        None,
        InfosByClick,
        InfosByCircle,
        InfosByPolygon,
        InfosInsideRadius,
        InfosInsideRegion,
        InfosInsideBuffer,
        InfosWithinDriveDistance,
        InfosWithinDriveTime,
    }
}
