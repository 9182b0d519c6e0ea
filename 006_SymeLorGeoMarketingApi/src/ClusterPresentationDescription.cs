using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description for cluster maps of point layers. It is a class, so a cache
    /// lookup can answer null when it holds no description for a layer.
    /// </summary>
    [Serializable]
    public class ClusterPresentationDescription
    {
        /// <summary>
        /// Key of the numeric column whose values are summed per cluster; "-2147483648" sizes
        /// the clusters by their element count.
        /// </summary>
        public String ClusterColumnKey = "-2147483648";
        public String LegendTitle = "";
        public String LegendSubTitle = "";
        public String LegendSinglePointSymbolLabel = "";
        public String LegendClusterSymbolLabel = "";
        public bool UseDefaultLegendText = true;

        /// <summary>
        /// The members are strings and flags, so a member-wise copy is a deep copy.
        /// </summary>
        public ClusterPresentationDescription DeepClone()
        {
            return (ClusterPresentationDescription)MemberwiseClone();
        }

        /// <summary>
        /// Compares by content; null is never equal.
        /// </summary>
        public bool MembersEqual(ClusterPresentationDescription other)
        {
            return other != null && ClusterColumnKey == other.ClusterColumnKey
                && LegendTitle == other.LegendTitle && LegendSubTitle == other.LegendSubTitle
                && LegendSinglePointSymbolLabel == other.LegendSinglePointSymbolLabel
                && LegendClusterSymbolLabel == other.LegendClusterSymbolLabel
                && UseDefaultLegendText == other.UseDefaultLegendText;
        }
    }
}
