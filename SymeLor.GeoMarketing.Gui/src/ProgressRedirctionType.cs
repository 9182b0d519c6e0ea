namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The progress events GuiManager may hand on to another display instead of the status bar.
    /// </summary>
    public enum ProgressRedirctionType
    {
        Start,
        Step,
        Reset,
    }
}
