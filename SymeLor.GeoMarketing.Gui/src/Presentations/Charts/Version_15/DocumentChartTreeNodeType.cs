/*
 * Three chart tree enums, each with Undefined first, so a field that was never set reads
 * Undefined.
 */
using System; 
 
namespace SymeLor.GeoMarketing.Gui.Presentations.Charts.Version_15 
{ 
    internal enum DocumentChartObjectMode 
    { 
        Undefined, 
        Single, 
        Combined 
    } 
 
    internal enum TreeNodeType 
    { 
        Undefined, 
        DataSeriesNode, 
        ColumnNode 
    } 
 
    internal enum TreeDisplayMode 
    { 
        Undefined, 
        OnlyColumns, 
        DataSeriesAndColumns 
    } 
} 
