namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// What a DataHandler run does with its source rows: import them into the columns of an
    /// existing layer, geocode them into a point or line layer, or replay a recorded import.
    /// </summary>
    public enum DataTransferMode
    {
        Import,
        Geocode,
        Recorded,
        // Other versions' names of these values, which callers in this code use:
        Matching = Import,
        TU_TO_PROJECT = Geocode
    }

    /// <summary>
    /// How the data transfer wizard carries values from the source layer to the target layer;
    /// chosen on ConfigureDataTransferCalculation and run by DataTransferHandler.
    /// </summary>
    internal enum TransferMode
    {
        MatchCol,
        ContainingObjects,
        DistributeData,
        Hierarchy,
        NextLocation,
        ObjectsContained,
        StreetPoints
    }
}
