using System;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary> supports search in grids.
    /// Only some of the flags have an effect on the simple find dialog, 
    /// other flags are for the API/Scripting only. </summary>
    [Flags]
    public enum FindFlags
    {
        /// <summary>The cell contents must be exactly same as the text we are
        /// searching for. This flag is default.</summary>
        WholeField = 0,

        /// <summary> the cell contents must start with the text we are searching for. </summary>
        StartOfField = 1,

        /// <summary> the cell contents can contain the text </summary>
        PartOfField = 2,

        /// <summary> distinguish uppercase and lowercase in matching</summary>
        CaseSensitive = 4,

        /// <summary> searches only among selected text</summary>
        OnlySelected = 8,

        /// <summary> the search starts at some cell, moving backwards</summary>
        Backwards = 16
    }
}
