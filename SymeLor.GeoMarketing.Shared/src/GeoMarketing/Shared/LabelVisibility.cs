using System;

namespace SymeLor.GeoMarketing.Shared
{
    ///<summary>Controls how labels are overlapping </summary>
    [Serializable]
    public enum LabelVisibility : byte
    {
        // Other versions' names of these values, which callers in this code use:
        AlwaysHide = Invisible,
        Off = Invisible,
        Never = Invisible,
        Hidden = Invisible,
        /// <summary> The label is not drawn</summary>
        Invisible = 0,
        DONT_DRAW = Invisible,
        Automatic = OverlapControl,
        /// <summary> Only one label may intersect with another label with a higher level of label visibility.</summary>
        OverlapControl = 1,
        DEFAULT = OverlapControl,
        Regular = OverlapControl,
        /// <summary> The label is always drawn</summary>
        AlwaysVisible = 3,
        Always = AlwaysVisible,
        OnAuto = AlwaysVisible,
        Allways = AlwaysVisible,
        ShowAll = AlwaysVisible,
        FORCE_VISIBLE = AlwaysVisible,
        Inverted = AlwaysVisible,
        WhenObjectIsSelected = OnlySelectedObjects,
        /// <summary> Only the labels of selected objects are drawn, with overlap control (bit 1 as OverlapControl, bit 4 marks the selection rule).</summary>
        OnlySelectedObjects = 5,
        WhenSelected = OnlySelectedObjects,
        /// <summary> Labels of points are drawn dynamically, the first points first, with overlap control; when objects are selected, all selected ones are labelled (bit 8 marks the rule).</summary>
        DynamicFirstPointsOrAllSelected = 9
    }
}
