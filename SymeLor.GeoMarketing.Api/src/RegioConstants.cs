namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Constant keys and limits shared by the API and the Gui.
    /// </summary>
    public static class RegioConstants
    {
        /// <summary>The backend key of "no column" (what ApiTools.ToBackendColumnKey gives for an unknown key).</summary>
        public const int NoColumnKey = int.MinValue;

        /// <summary>The object key that addresses all objects of a layer.</summary>
        public const int AllObjects = (int)ConstantObjectKey.All;

        /// <summary>The object key that addresses no object.</summary>
        public const int NoObject = -1;

        /// <summary>Number of colours of a simple colour theming (the Huff coverage: one per unit of its 0 to 10 scale).</summary>
        public const int SimpleColorTheming_MaxColors = 10;
    }
}
