namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// What an import or data transfer does with the source rows. Saved import settings hold the
    /// name, so a value may be appended but not renamed.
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
        Both,
        DataImport,
        AttributesData,
        ExportData,
        Geocoding,
        GeocodingOnly,
        Geometry,
        Line,
        LinePosition,
        PointList,
        PointLocations,
        PointPosition,
        Match,
        MatchAreaLocations,
        MatchPointLocations,
        MatchMatrix,
        SourceToTarget,
        StreetMap,
        TargetLayer
    }
}
