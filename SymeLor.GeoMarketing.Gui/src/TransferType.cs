namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The kind of data transfer whose failed rows frmCorrectDataTransfer lists; set by
    /// DataTransferHandler from its TransferMode.
    /// </summary>
    internal enum TransferType
    {
        MatchCol,
        Hierarchy,
        PointsContained,
        ContainingObjects,
        StreetPoints
    }
}
