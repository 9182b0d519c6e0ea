using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Drawing effect for Texts/Labels
    /// </summary>
    [Serializable]
    public enum FontEffect
    {
        /// <summary> No Effect</summary>
        None = 0,
        // Other versions' names of these values, which callers in this code use:
        Haloing = Halo,
        /// <summary> Draws a halo around text</summary>
        Halo = 1, 
        Outline = Halo,
        /// <summary> draws a rectangle around each text word</summary>
        Rectangle = 2
    }
}
