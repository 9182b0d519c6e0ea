namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Called back once the workspace a plug-in window replaced is restored after the window
    /// closed (GuiComponentAccessor.RestoreWorkspaceAfterMdiFormClose).
    /// </summary>
    public delegate void WorkspaceRestoredAfterMdiChildClosedDelegate();
}
