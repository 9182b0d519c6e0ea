using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Size fixation type, to indicate what type of size and how consistent the size is maintained.
    /// </summary>
    [Serializable]
    public enum SizeFixationType
    {
        /// <summary> Indicates that the value remains continuously consistent with the map scale.</summary>
        Geo, 

        /// <summary>Indicates that the value remains consistent with the size of the layout page (size in paper coordinates).</summary>
        Layout,

        /// <summary>Indicates that the value remains roughly consistent with the display device resolution.</summary>
        Pixel
    }
}
