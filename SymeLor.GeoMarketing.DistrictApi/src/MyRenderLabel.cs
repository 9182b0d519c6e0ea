/*
 * Supplies label text for an Infragistics chart. The data row picks a column name by cycling
 * through the given names, and items labelled Column2 get an extra localized word before the
 * trailing colon and space.
 */
using Infragistics.UltraChart.Resources;
using System.Collections;

namespace SymeLor.GeoMarketing.DistrictApi
{
    class MyRenderLabel : IRenderLabel
    {
        private string[] _ColumnNames;

        public MyRenderLabel(string[] ColumnNames)
        {
            _ColumnNames = ColumnNames;
        }

        #region IRenderLabel Members

        string IRenderLabel.ToString(System.Collections.Hashtable Context)
        {
            if (_ColumnNames == null)
            {
                // Without column names, every label is empty.
                return "";
            }
            int iDataRow = (int)Context["DATA_ROW"];
            // Rows wrap around the names: with three names, row 4 maps to index 1.
            int iDataSeries = iDataRow % _ColumnNames.Length;

            if (iDataSeries < _ColumnNames.Length)
            {
                string s = _ColumnNames[iDataSeries];
                if ((string)Context["ITEM_LABEL"] == "Column2")
                {
                    s += " " + DistrictManager.StringTable.Get("SuggestionsLabelChange");
                }

                s += ": ";

                return s;
            }

            return "";
        }

        #endregion
    }
}
