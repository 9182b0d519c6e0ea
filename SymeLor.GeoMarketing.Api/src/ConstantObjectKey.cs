namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Object keys that address more than one object, as the backend renderers read them.
    /// </summary>
    public enum ConstantObjectKey
    {
        /// <summary>The layer-wide setting that objects without their own use.</summary>
        External = -1,
        /// <summary>The selected objects.</summary>
        Selected = -2,
        /// <summary>All objects.</summary>
        All = -3
    }
}
