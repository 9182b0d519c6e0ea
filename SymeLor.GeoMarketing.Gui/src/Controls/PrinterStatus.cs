 
/*
 * Names printer states with explicit values from 1 to 7, so a default zero value matches no named
 * member.
 */
namespace SymeLor.GeoMarketing.Gui.Controls 
{ 
    internal enum PrinterStatus 
    { 
        Other = 1, 
        Unknown = 2, 
        Idle = 3, 
        Printing = 4, 
        WarmingUp = 5, 
        Stopped = 6, 
        Offline = 7 
    } 
} 
