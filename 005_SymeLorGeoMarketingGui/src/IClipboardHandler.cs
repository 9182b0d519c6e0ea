namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A control that handles cut, copy and paste itself; the Edit tools go to the focused one
    /// (GuiTools.GetFocusedClipboardHandler).
    /// </summary>
    internal interface IClipboardHandler
    {
        void ClipboardCut();
        void ClipboardCopy();
        void ClipboardPaste();
    }
}
