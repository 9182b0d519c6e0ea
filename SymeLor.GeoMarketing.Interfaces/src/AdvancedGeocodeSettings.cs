namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// How a geocoding import treats the objects of an existing target layer. Set on the data
    /// importer before matching starts.
    /// </summary>
    public struct AdvancedGeocodeSettings
    {
        /// <summary>
        /// Every geocoded row creates a new object; when false, matched objects are updated.
        /// </summary>
        public bool CreateOnMatch;
        /// <summary>
        /// Rows without an existing object create one.
        /// </summary>
        public bool CreateNewObjects;
        /// <summary>
        /// Objects that no row matched are deleted (only when CreateOnMatch is false).
        /// </summary>
        public bool DeleteUnmatchedObjects;
        /// <summary>
        /// Matched objects take the row's data.
        /// </summary>
        public bool UpdateData;
        /// <summary>
        /// Matched objects move to the row's geocoded position.
        /// </summary>
        public bool UpdatePosition;
        /// <summary>
        /// The target layer is copied before it is changed.
        /// </summary>
        public bool BackupLayer;

        /// <summary>
        /// A plain import: every row creates an object, nothing is deleted.
        /// </summary>
        public static AdvancedGeocodeSettings CreateDefault()
        {
            AdvancedGeocodeSettings result = new AdvancedGeocodeSettings();
            result.CreateOnMatch = true;
            result.CreateNewObjects = true;
            result.DeleteUnmatchedObjects = false;
            result.UpdateData = true;
            result.UpdatePosition = true;
            result.BackupLayer = true;
            return result;
        }
    }
}
