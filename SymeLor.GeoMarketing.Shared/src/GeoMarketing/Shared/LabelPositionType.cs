using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// How labels are positioned relative to their text reference.
    /// </summary>
    [Serializable]
    public enum LabelPositionType
    {
        /// <summary> Label is positioned in relation with text reference, with predefined aligned positions</summary>
        Aligned,
        /// <summary> Label is saved with an absolute position in map coordinates, as an anchor point</summary>
        Free,
        /// <summary> Label is positioned with a given anchor point, relative to its reference</summary>
        FreeWithAnchor,
        /// <summary> Label is positioned along a line.</summary>
        OnLine = 4,
    }
}
