namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// Describes the returncode of LayoutControl.CanGroup
    /// </summary>
    public enum CanGroupResult
    {
        /// <summary>
        /// Indicating that the requested method can be executed
        /// </summary>
        OK,
        
        /// <summary>
        /// Indicating that the method can be executed but the request will not applied to tables
        /// </summary>
        OkButTableSkipped,
        /// <summary>
        /// Indicating that no elements is left after skipping all tables
        /// </summary>
        TableSkipped,
        /// <summary>
        /// Indicating that the control actions not initialized
        /// </summary>
        NotInitialized,

        /// <summary>
        /// Indicating that the maplayer has no objects in the active maps layer
        /// </summary>
        NoObjectsOnMapLayer,

        /// <summary>
        /// Indicating that the Maplayer does not match the clickmode (only if a explicit maplayer specified)
        /// </summary>
        WrongMapLayerType,
        // Other versions' names of these values, which callers in this code use:
        NoObjectCanBeGrouped = TableSkipped,
        PartialGroupCapability = OkButTableSkipped,
        CanNotGroupTables = TableSkipped,
        CanGroupButTableSkipped = OkButTableSkipped
    }
}
