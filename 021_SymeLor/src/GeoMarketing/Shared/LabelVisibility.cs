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
        AlwaysVisible = 3
    }
}
