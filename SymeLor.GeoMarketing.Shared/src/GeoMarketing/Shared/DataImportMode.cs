namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// What an import or data transfer does with the source rows. The Gui and the Backend name the
    /// same modes differently: an import of values only (AttributesData, DataImport, TargetLayer), of one
    /// position per row (PointPosition, Geocoding, Geometry) and of two positions per row, a line
    /// (LinePosition, MatchMatrix, Line, Both). The aliases stand in the order that keeps the name Mono
    /// prints for each value.
    /// </summary>
    public enum DataImportMode
    {
        Import = 0,
        ImportMerge,
        Update,
        UpdateTable,
        UpdateMapAndTable,
        UpdateOnlyPosition,
        UpdateDataByPostCode,
        AppendNewObjects,
        ReplaceExistingData,
        AttributesData,
        ExportData,
        GeocodingOnly,
        LinePosition,
        PointList,
        PointLocations,
        PointPosition,
        Match,
        MatchAreaLocations,
        MatchPointLocations,
        SourceToTarget,
        StreetMap,
        DataImport = AttributesData,
        TargetLayer = AttributesData,
        Geocoding = PointPosition,
        Geometry = PointPosition,
        Line = LinePosition,
        Both = LinePosition,
        MatchMatrix = LinePosition
    }
}
