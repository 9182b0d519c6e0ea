namespace SymeLor.GeoMarketing.Projections
{
    /// <summary>
    /// Geographic coordinates are held as integer millionths of a degree, so 180 degrees is
    /// 180 * MicroDegree.C = 180000000.
    /// </summary>
    public static class MicroDegree
    {
        /// <summary>
        /// Micro-degrees per degree.
        /// </summary>
        public const int C = 1000000;
    }
}
