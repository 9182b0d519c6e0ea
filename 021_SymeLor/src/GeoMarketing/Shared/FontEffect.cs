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
        /// <summary> Draws a halo around text</summary>
        Halo = 1, 
        /// <summary> draws a rectangle around each text word</summary>
        Rectangle = 2
    }
}
