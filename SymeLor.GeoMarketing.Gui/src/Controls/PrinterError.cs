
namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// The DetectedErrorState values of the WMI class Win32_Printer.
    /// </summary>
    internal enum PrinterError
    {
        Unknown = 0,
        Other = 1,
        NoError = 2,
        LowPaper = 3,
        NoPaper = 4,
        LowToner = 5,
        NoToner = 6,
        DoorOpen = 7,
        Jammed = 8,
        Offline = 9,
        ServiceRequest = 10,
        OutputBinFull = 11
    }
}
