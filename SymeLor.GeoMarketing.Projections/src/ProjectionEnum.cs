namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    /// Type tags written as the first short of a projection code; Backend picks the factory whose
    /// ProjectionType equals it. A tag is its family plus its class bits plus a running number,
    /// and the values are the ones stored in project files (and written by Regio5Projection).
    /// </summary>
    public enum ProjectionEnum
    {
        TRANSVERSE_MERCATOR = 192,
        CONIC_EQUIDISTANT = 528,
        ORTHOGRAPHIC = 1408,
        GNOMONIC = 1409,
        AZIMUTHAL_EQUIDISTANT = 1424,
        STEREOGRAPHIC = 1472,
        ECKERT_III = 1552,
        ECKERT_V = 1553,
        MOLLWEIDE = 1568,
        ECKERT_VI = 1570,
        SINUSOIDAL = 1584
    }

    /// <summary>
    /// Family part of a projection type tag.
    /// </summary>
    public enum ProjectionFamilies
    {
        Cylindrical = 0x000,
        Azimuthal = 0x580,
        Pseudocylindrical = 0x600
    }

    /// <summary>
    /// Class bits of a projection type tag, combined with a family.
    /// </summary>
    public enum ProjectionClasses
    {
        Equidistant = 0x10,
        EqualArea = 0x20
    }
}
