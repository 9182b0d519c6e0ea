namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// Low byte of a projection type code (the high byte follows in the code's second byte):
    /// 0x10 with 0x00 is the equidistant cylindrical projection, 0x90 with 0x05 the azimuthal
    /// equidistant one.
    /// </summary>
    internal enum CoordinateSystemIds : byte
    {
        HighResolutionEquidistantCylindrical = 0x10,
        NormalResolutionNotEquidistantCylindrical = 0x90
    }
}
