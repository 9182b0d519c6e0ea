 
/*
 * Contract by which a grid presentation asks its container for a range partition.
 */
namespace SymeLor.GeoMarketing.Gui.Presentations 
{ 
    internal interface IGridPresentationControlContainer 
    { 
        Api.CreateRangesResult GetPartition(int categoryCount, Api.RangeCalcMode rcMode); 
    } 
} 
