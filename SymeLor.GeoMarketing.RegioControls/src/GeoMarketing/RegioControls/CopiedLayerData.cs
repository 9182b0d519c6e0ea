using System;

namespace SymeLor.GeoMarketing.RegioControls
{
    /// <summary>
    /// Names the work layer of a map that was copied from a layout. A paste into the same layout
    /// inserts a table of that map layer.
    /// </summary>
    public class CopiedMapLayerData
    {
        public string LayoutKey;
        public int MapKey;
        public string MapLayerKey;
    }
}

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Objects and columns of a layer copied from a table, put on the clipboard as
    /// "RgCopiedLayerData". A paste into a layout inserts them as a table.
    /// </summary>
    [Serializable]
    public class CopiedLayerData
    {
        public string LayerKey;
        public int[] ObjectKeys;
        public string[] ColumnKeys;
    }
}
