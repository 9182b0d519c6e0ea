using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description of the version 15 charts. It is a class, so a cache lookup
    /// can answer null when it holds no template for a layer.
    /// </summary>
    [Serializable]
    public class ChartPresentationDescription15
    {
        /// <summary>
        /// Font of the chart labels.
        /// </summary>
        public RgFont LabelFont;
    }
}
