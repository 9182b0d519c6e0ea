namespace SymeLor.GeoMarketing.Gui.Import
{
    /// <summary>
    /// How an import was started: from the visible import wizard, or on an existing layer (the default).
    /// </summary>
    internal enum ImportUserAction
    {
        ExistingFilterSingle,
        VisibleImport
    }
}
