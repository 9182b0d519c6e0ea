/*
 * Whether a polygon's outline pen is drawn inside the polygon or on its edge.
 */
using System;


namespace SymeLor.GeoMarketing.Shared
{
    [Serializable]
    public enum PolygonPenPosition
    {
        InsidePolygon = 0
        , OnPolygon = 1
    }
}
