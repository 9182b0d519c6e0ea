/*
 * Declares internal bit flags where GeoFixed is zero, so HasFlag(GeoFixed) is true for every
 * value.
 */
using System;

namespace SymeLor.GeoMarketing.Backend
{
    [Flags]
    internal enum FixFlags
    {
        GeoFixed = 0,
        PensLayoutFixed = 1,
        SymbolsLayoutFixed = 2,
        FontsLayoutFixed = 4,
    }
}
