/*
 * Flags choosing which default settings to save or load. Each of the thirteen categories owns one
 * bit, None clears them all and All (-1) sets every bit.
 */
using System;

namespace SymeLor.GeoMarketing.Interfaces
{
    [Flags]
    public enum DefaultSaveLoadFlags
    {
        Brushes = 0x01,
        Pens = 0x02,
        Symbols = 0x04,
        Fonts = 0x08,
        LabelVisibility = 0x10,
        LabelPosition = 0x20,
        AttributeFixation = 0x40,
        VisibilityBounds = 0x80,
        Projection = 0x100,
        MapAnchors = 0x200,
        Quickinfo = 0x400,
        Shadow = 0x800,
        ObjectVisibility = 0x1000,
        None = 0,
        All = -1,
    }
}
