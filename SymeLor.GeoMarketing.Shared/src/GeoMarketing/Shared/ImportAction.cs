using System;
using System.Linq;

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Action used to create display/analyse value from a number
    /// </summary>
    public enum ImportAction
    {
        // Other versions' names of these values, which callers in this code use:
        Change = Overwrite,
        Disregard = Overwrite,
        /// <summary>The last value overwrites all previous values</summary>
        Overwrite = 0, 
        Add = AddUp,
        Append = AddUp,
        /// <summary>The value is added to the existing value</summary>
        AddUp = 1, 
        CalcFromSource = AddUp,
        WeightedMean = Average,
        /// <summary>The value is averaged from all other values the entry has</summary>
        Average = 2, 
        Recalculate = Average,
        CalcFromTarget = Average,
        /// <summary>The minimum of all other values the entry has, </summary>
        Minimum = 3, 
        Min = Minimum,
        SmallestPart = Minimum,
        MinMin = Minimum,
        Max = Maximum,
        LargestPart = Maximum,
        /// <summary>The maximum of all other values the entry has,</summary>
        Maximum = 4, 
        MinMax = Maximum,
        MaxTargetValue = BiggestArea,
        /// <summary>The value of the biggest area</summary>
        BiggestArea = 5,
        MaxGeo = BiggestArea,
        /// <summary>the value is left as it is</summary>
        NoAction = 6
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
        UpdatedOnGeocode  = 3,
        /// <summary>The owner layer that the row refers to does not exist</summary>
        OwnerLayerMissing = 5,
        /// <summary>A grid point received fewer values than it needs</summary>
        UnderfilledGridPoint = 6,
        OK = Ok,
        // the name the import adapter gives a matched object it updated
        MatchedNotChanged = UpdatedOnGeocode,
        Success = Ok,
        SuccessfulImport = Ok,
        MatchNotFound = NotFound,
        InputInWrongFormat = FormatError
    }
}
