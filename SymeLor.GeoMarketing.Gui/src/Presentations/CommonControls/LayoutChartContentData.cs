/*
 * Holds the data source, chart descriptions, source modes and filters that make up a layout's
 * chart content, and gives that content a copy and a comparison for use when it is updated or
 * swapped. DeepClone builds new arrays so the copy can be changed without touching the original.
 * MembersEqual tells whether two contents match field by field, with data sources matched by layer
 * key rather than by identity.
 */
using System.Windows.Forms;
using Infragistics.Win;
using Infragistics.Win.UltraWinToolbars;
using O2S.Components.PDFView4NET;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
    // this struct can be used to update or swap the charts layout content.
    internal struct LayoutChartContentData
    {
        /// <summary>
        /// Shared by reference in clones; MembersEqual matches it by layer key when it is a Layer
        /// or a MapLayer.
        /// </summary>
        public object DataSource;
        /// <summary>
        /// The three arrays are compared element by element at the same index, so their order
        /// matters and a null array never equals an empty one.
        /// </summary>
        public ChartDescription[] Descriptions;
        public ChartDataSourceMode[] SourceModes;
        public string[] Filters;

        /// <summary>
        /// The data source is shared, each description is copied through its own DeepClone, and the
        /// mode and filter arrays are copied element by element into new arrays; a null array stays
        /// null. Every description element must be non-null, because DeepClone is called on each
        /// one.
        /// </summary>
        public LayoutChartContentData DeepClone()
        {
            LayoutChartContentData result = new LayoutChartContentData();
            result.DataSource = DataSource;
            if (this.Descriptions != null)
            {
                result.Descriptions = new ChartDescription[this.Descriptions.Length];
                for (int i = 0; i < this.Descriptions.Length; i++)
                {
                    result.Descriptions[i] = this.Descriptions[i].DeepClone();
                }
            }
            if (this.SourceModes != null)
            {
                result.SourceModes = new ChartDataSourceMode[this.SourceModes.Length];
                for (int i = 0; i < this.SourceModes.Length; i++)
                {
                    result.SourceModes[i] = this.SourceModes[i];
                }
            }
            if (this.Filters != null)
            {
                result.Filters = new string[this.Filters.Length];
                for (int i = 0; i < this.Filters.Length; i++)
                {
                    result.Filters[i] = this.Filters[i];
                }
            }
            return result;
        }

        /// <summary>
        /// For each field it first checks that both sides are null or both are set; only then are
        /// lengths read, so the other instance's arrays are never dereferenced while null. Example:
        /// Filters {"a"} against {"a", "b"} fails on the length check, while two null Filters
        /// arrays pass.
        /// </summary>
        public bool MembersEqual(LayoutChartContentData other)
        {
            // DataSource
            if (this.DataSource == null && other.DataSource != null)
                return false;
            if (this.DataSource != null && other.DataSource == null)
                return false;
            // Only this instance's type picks the test: if its data source is neither a Layer nor
            // a MapLayer, any non-null data source on the other side passes.
            if (this.DataSource != null && other.DataSource != null)
            {
                if (this.DataSource is Layer)
                {
                    if (!(other.DataSource is Layer))
                        return false;
                    if (((Layer)this.DataSource).Key != ((Layer)other.DataSource).Key)
                        return false;
                }
                else if (this.DataSource is MapLayer)
                {
                    if (!(other.DataSource is MapLayer))
                        return false;
                    // MapLayers count as equal when the layers they wrap share a key, even if the
                    // MapLayer objects themselves differ.
                    if (((MapLayer)this.DataSource).Layer.Key != ((MapLayer)other.DataSource).Layer.Key)
                        return false;
                }
            }
            // Descriptions
            if (this.Descriptions == null && other.Descriptions != null)
                return false;
            if (this.Descriptions != null && other.Descriptions == null)
                return false;
            if (this.Descriptions != null && this.Descriptions.Length != other.Descriptions.Length)
                return false;
            for (int i = 0; this.Descriptions != null && i < this.Descriptions.Length; i++)
            {
                if (this.Descriptions[i] != other.Descriptions[i])
                {
                    return false;
                }
            }
            // Source modes
            if (this.SourceModes == null && other.SourceModes != null)
                return false;
            if (this.SourceModes != null && other.SourceModes == null)
                return false;
            if (this.SourceModes != null && this.SourceModes.Length != other.SourceModes.Length)
                return false;
            for (int i = 0; this.SourceModes != null && i < this.SourceModes.Length; i++)
            {
                if (this.SourceModes[i] != other.SourceModes[i])
                {
                    return false;
                }
            }
            // Filters
            if (this.Filters == null && other.Filters != null)
                return false;
            if (this.Filters != null && other.Filters == null)
                return false;
            if (this.Filters != null && this.Filters.Length != other.Filters.Length)
                return false;
            for (int i = 0; this.Filters != null && i < this.Filters.Length; i++)
            {
                // Filters compare by string content, so equal text held in different string
                // objects still matches.
                if (this.Filters[i] != other.Filters[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
