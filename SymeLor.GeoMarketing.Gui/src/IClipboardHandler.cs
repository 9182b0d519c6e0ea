namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A control that handles cut, copy and paste itself; the Edit tools go to the focused one
    /// (GuiTools.GetFocusedClipboardHandler).
    /// </summary>
    public interface IClipboardHandler
    {
        void ClipboardCut();
        void ClipboardCopy();
        void ClipboardPaste();
    }
}
