/*
 * Wraps a map layer's label column setting, together with its map control, so it can be shown as
 * one text value. ToString joins, with semicolons, the names of the label columns that still exist
 * among the layer's columns.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl
{
    using SymeLor.GeoMarketing.Api;
    using System.Drawing.Design;
    using System.Resources;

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
            // An empty LabelColumns array, or one whose columns are all absent from the layer,
            // gives an empty string.
            for (int i = 0; i < this._MapLayer.LabelColumns.Length; i++)
            {
                string name = this._MapLayer.LabelColumns[i];
                if (this._MapLayer.Layer.Columns.Exist(name))
                {
                    // A separator is written only between columns that exist in the layer,
                    // e.g. "Name" for {"Name","Gone"}.
                    if (str.Length > 0)
                    {
                        str = str + ";";
                    }
                    // The text comes from the column object's own Name, not from the stored label
                    // entry.
                    str = str + this._MapLayer.Layer.Columns[name].Name;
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
