namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The items of the context menu of a document tab, handed to the document window
    /// (frmPluginMdiChild.TabContextMenuItemClicked) or handled by GuiManager.
    /// </summary>
    public enum ResourceFormTabContextMenuItem
    {
        Save,
        SaveResourceAs,
        Close,
    }
}
