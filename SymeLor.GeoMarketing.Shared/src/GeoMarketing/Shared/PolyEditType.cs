namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Edit mode for polygon editing
    /// </summary>
    public enum PolyEditType
    {
        /// <summary>Adding a new polygon</summary>
        Add = 0,
        /// <summary>Deleting the selected polygon</summary>
        Delete = 1,
        /// <summary>Shifting the selected polygon's outline</summary>
        Shift = 2,
         /// <summary>The currently selected editing mode was not recognized</summary>
        Unknown = 3,
    };
}
