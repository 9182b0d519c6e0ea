using System;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// How values are spread onto grid cells.
    /// </summary>
    [Serializable]
    public enum GridProjectionMode
    {
        ProportionalSum = 0,
        ValueAtCenter = 1,
        AddUpOverlapping = 2,
        CircleBuffer = 3,
        ThinPlateSpline = 4,
        // Other versions' names of these values, which callers in this code use:
        TPS = ThinPlateSpline,
    }
}
