namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Source of layer
    /// </summary>
    public enum LayerSource
    {
        /// <summary>
        /// Explicit values; Other is 99, as in LayerDomain.
        /// </summary>
        SymeLor = 1,
        /// <summary>Tele Atlas</summary>
        TA = 2,
        /// <summary>Other</summary>
        Other = 99
    }
}
