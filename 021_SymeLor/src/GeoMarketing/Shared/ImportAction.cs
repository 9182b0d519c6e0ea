using System;
using System.Linq;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Action used to create display/analyse value from a number
    /// </summary>
    public enum ImportAction
    {
        /// <summary>The last value overwrites all previous values</summary>
        Overwrite = 0, 
        /// <summary>The value is added to the existing value</summary>
        AddUp = 1, 
        /// <summary>The value is averaged from all other values the entry has</summary>
        Average = 2, 
        /// <summary>The minimum of all other values the entry has, </summary>
        Minimum = 3, 
        /// <summary>The maximum of all other values the entry has,</summary>
        Maximum = 4, 
        /// <summary>The value of the biggest area</summary>
        BiggestArea = 5 
    }

    /// <summary>
    /// Import results type
    /// </summary>
    public enum ImportResultType
    {
        /// <summary>Import was ok</summary>
        Ok=0, 
        /// <summary>Single cell import, value to find not found</summary>
        NotFound = 1, 
        /// <summary>Single cell import, type mismatch</summary>
        FormatError=2, 
        /// <summary>was ok, however object has been previously geocoded and has no Geocode() function, returning old position</summary>
        UpdatedOnGeocode  = 3
    }
}
