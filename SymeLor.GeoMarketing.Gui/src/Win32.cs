namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Windows message values the windows of the program check in their WndProc.
    /// </summary>
    internal static class Win32
    {
        internal static class Constants
        {
            /// <summary>A window is about to be shown or hidden.</summary>
            public const int WM_SHOWWINDOW = 0x0018;
        }
    }
}
