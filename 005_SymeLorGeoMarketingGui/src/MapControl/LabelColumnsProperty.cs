namespace SymeLor.GeoMarketing.Gui.MapControl
{
    using SymeLor.GeoMarketing.Api;
    using System.Drawing.Design;
    using System.Resources;

    /// <summary>
    /// Wraps a map layer's label columns so a property grid shows them as one text.
    /// </summary>
    internal class LabelColumnsProperty
    {
        private MapLayer _MapLayer;
        private MapControl _MapControl;

        public LabelColumnsProperty(MapControl mapcontrol, MapLayer maplayer)
        {
            this._MapControl = mapcontrol;
            this._MapLayer = maplayer;
        }

        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < this._MapLayer.LabelColumns.Length; i++)
            {
                string name = this._MapLayer.LabelColumns[i];
                // Column names that no longer exist in the layer are skipped.
                if (this._MapLayer.Layer.Columns.Exist(name))
                {
                    str = str + this._MapLayer.Layer.Columns[name].Name;
                    // The separator check uses the position in LabelColumns, so a skipped last
                    // column leaves a trailing ";", e.g. "Name;" for {"Name","Gone"}.
                    if (i < (this._MapLayer.LabelColumns.Length - 1))
                    {
                        str = str + ";";
                    }
                }
            }
            return str;
        }

        internal MapLayer MapLayer
        {
            get
            {
                return this._MapLayer;
            }
        }

        internal MapControl MapControl
        {
            get
            {
                return this._MapControl;
            }
        }
    }
}
