using System;

namespace SymeLor.GeoMarketing.Shared
{
    ///<summary>Controls how labels are overlapping </summary>
    [Serializable]
    public enum LabelVisibility : byte
    {
        /// <summary> The label is not drawn</summary>
        Invisible = 0,
        /// <summary> Only one label may intersect with another label with a higher level of label visibility.</summary>
        OverlapControl = 1,
        /// <summary> The label is always drawn</summary>
        AlwaysVisible = 3,
        /// <summary> Only the labels of selected objects are drawn, with overlap control (bit 1 as OverlapControl, bit 4 marks the selection rule).</summary>
        OnlySelectedObjects = 5,
        /// <summary> Labels of points are drawn dynamically, the first points first, with overlap control; when objects are selected, all selected ones are labelled (bit 8 marks the rule).</summary>
        DynamicFirstPointsOrAllSelected = 9
    }
}
