using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class will hold the name, the key, the index, the type and the length of a column
    /// </summary>
    class ColumnWrapper
    {
        public string ColumnName;   // the name of the column
        public string ColumnKey;    // the key of the column
        public int ColumnIndex;     // the index of the column
        public LayerColumnType ColumnType;  // the type of the column
        public int ColumnLength;    // the length of the column
        

        /// <summary>
        /// Values are copied once when the wrapper is built, so later changes to the column are not
        /// reflected.
        /// </summary>
        public ColumnWrapper(Column c)
        {
            ColumnName = c.Name;
            ColumnKey = c.Key;
            ColumnIndex = c.Index;
            ColumnType = c.Type;
            ColumnLength = c.Length;
        }

        public override string ToString()
        {
            // The index is turned into a code for display, so the text shows the name followed by
            // that code in parentheses.
            return ColumnName + " (" + Tools.ColumnIndexToCode(ColumnIndex) + ")";
        }
    }
}
