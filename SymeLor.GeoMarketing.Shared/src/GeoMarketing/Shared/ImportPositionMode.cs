namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// How an imported or transferred row finds its object or its position. Saved import
    /// settings hold the name, so a value may be appended but not renamed.
    /// </summary>
    public enum ImportPositionMode
    {
        Match = 0,
        ExactMatch,
        Reference,
        Assignables,
        AssignedDataTransfer,
        Transfer,
        SourceGeometry,
        Coordinates,
        LatLon,
        LonLat,
        LatitudeLongitude,
        LongitudeLatitude,
        Spherical,
        WKT_InternalTable,
        Geocode,
        GeocodingResult,
        Address,
        AddressQuality,
        FullAddress,
        PlzCityStreet,
        CityStreet,
        City,
        CityPLZ,
        PCode,
        Post,
        PostCode,
        Community,
        IP,
        IPGeocode,
        ConvexityCenter,
        PointToBestArea,
        ContainingAreaObject,
        EnclosingAreaColumn,
        ParentColumn,
        KeyPointColumn,
        KeyPointCoordinates,
        KeyPointLocation,
        KeyPointObject,
        InitialPositionGeoid,
        InitialPositionName1Name2,
        MatchVersionExactCtxCols,
        // The transfer wizard's ways of matching under the names its result text reads: each
        // is the same value as the name its step sets.
        GeoPointToStreet = KeyPointObject,
        MatchByDistribution = EnclosingAreaColumn,
        MatchEqualClmns = KeyPointColumn,
        MatchHierarchy = ParentColumn,
        MatchNextLocation = KeyPointLocation,
        MatchOverlaps = ContainingAreaObject
    }
}
