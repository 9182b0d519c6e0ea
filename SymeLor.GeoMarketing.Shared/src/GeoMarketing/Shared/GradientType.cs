using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Serializable, so reordering members changes stored values.
    /// </summary>
    [Serializable]
    public enum GradientType
    {
        Linear,
        LinearOut,
        CircleOut,
        RectangleOut,
        BevelLinearFromUpperLeft,
        BevelLinearFromUpperRight,
        BevelLinearFromLowerLeft,
        BevelLinearFromLowerRight,
        BevelOut,
        // Other versions' names of these values, which callers in this code use:
        Pyramid = BevelOut,
        Balloon = BevelOut
    }
}
