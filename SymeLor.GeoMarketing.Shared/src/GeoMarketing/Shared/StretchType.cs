namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Unknown is -1 so that 0 to 7 are the eight handles, clockwise from UpperLeft.
    /// </summary>
    public enum StretchType
    {
        Unknown = -1,
        UpperLeft = 0,
        Upper = 1,
        UpperRight = 2,
        Right = 3,
        BottomRight = 4,
        Bottom = 5,
        BottomLeft = 6,
        Left = 7,
        TopLeft = UpperLeft,
        Top = Upper,
        TopRight = UpperRight,
        /// <summary>
        /// No handle: the element itself, which is moved rather than stretched.
        /// </summary>
        None = Unknown,
        Undefined = Unknown
    }
}
