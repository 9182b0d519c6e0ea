/*
 * Collects the subset of a DataTable's columns that fits into one table of a given width, then
 * writes that table through ReportContainer. AddColumn accepts columns only while the sum of their
 * split widths stays within AvailableWidth. GetLastColumnFromTable moves the last column of
 * another container to the front of this one and keeps the four parallel lists aligned. Create
 * then maps each kept column back to its source index and emits the header, the rows and the close
 * call, in that order.
 */
using System.Collections.Generic;
using System.Data;

namespace SymeLor.GeoMarketing.Reporting
{
    class TableContainer
    {
        public float AvailableWidth;

        /// <summary>
        /// The four lists are parallel: entry i of each describes the same column, and every method
        /// adds or removes at the same position in all four.
        /// </summary>
        public List<int> ColumnIndices = new List<int>();
        public List<bool> Numeric = new List<bool>();
        public List<float> Widths = new List<float>();
        public List<float> SplitWidths = new List<float>();

        /// <summary>
        /// Sum of the split widths; AddColumn limits this value and Create scales column widths
        /// against it.
        /// </summary>
        public float MinWidth
        {
            get
            {
                float result = 0;
                foreach (float w in SplitWidths)
                    result += w;
                return result;
            }
        }

        /// <summary>
        /// Sum of the full widths, as opposed to the split widths that MinWidth adds up.
        /// </summary>
        public float MaxWidth
        {
            get
            {
                float result = 0;
                foreach (float w in Widths)
                    result += w;
                return result;
            }
        }

        /// <summary>
        /// AddColumn keeps this at zero or above. GetLastColumnFromTable inserts without the width
        /// check, so after it runs the value can be negative.
        /// </summary>
        public float EmptySpace
        {
            get
            {
                return AvailableWidth - MinWidth;
            }
        }

        public TableContainer(float availableWidth)
        {
            AvailableWidth = availableWidth;
        }

        /// <summary>
        /// Example: with AvailableWidth 100 and split widths 40 and 50 already added, MinWidth is
        /// 90. A column of split width 15 would make 105, so it is refused with false and the lists
        /// stay unchanged. A column of 10 makes exactly 100 and is accepted.
        /// </summary>
        public bool AddColumn(int idx, bool numeric, float width, float splitWidth)
        {
            if (MinWidth + splitWidth > AvailableWidth)
                return false;

            ColumnIndices.Add(idx);
            Numeric.Add(numeric);
            Widths.Add(width);
            SplitWidths.Add(splitWidth);
            return true;
        }

        /// <summary>
        /// Throws if the source is empty, since index Count - 1 is then -1.
        /// </summary>
        public void GetLastColumnFromTable(TableContainer sourceContainer)
        {
            ColumnIndices.Insert(0, sourceContainer.ColumnIndices[sourceContainer.ColumnIndices.Count - 1]);
            Widths.Insert(0, sourceContainer.Widths[sourceContainer.Widths.Count - 1]);
            SplitWidths.Insert(0, sourceContainer.SplitWidths[sourceContainer.SplitWidths.Count - 1]);
            Numeric.Insert(0, sourceContainer.Numeric[sourceContainer.Numeric.Count - 1]);
            
            sourceContainer.ColumnIndices.RemoveAt(sourceContainer.ColumnIndices.Count - 1);
            sourceContainer.Widths.RemoveAt(sourceContainer.Widths.Count - 1);
            sourceContainer.SplitWidths.RemoveAt(sourceContainer.SplitWidths.Count - 1);
            sourceContainer.Numeric.RemoveAt(sourceContainer.Numeric.Count - 1);
        }

        /// <summary>
        /// Column widths are passed as percentages of MinWidth: split widths 30 and 90 give 25 and
        /// 75. The width parameter goes straight to AddTable, and AvailableWidth is not used here.
        /// </summary>
        internal void Create(ReportContainer reportContainer, string[] columnNames, DataTable data, System.Drawing.Color[] colors, float width, bool firstColIsHeader)
        {
            string[] names = new string[ColumnIndices.Count];
            float[] widths = new float[ColumnIndices.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = columnNames[ColumnIndices[i]];
                widths[i] = SplitWidths[i] / MinWidth * 100;
            }

            reportContainer.AddTable(names, Numeric.ToArray(), colors, width, widths);

            // A single array is refilled for each row and passed to AddTableRow every time. DBNull
            // entries become empty strings through ToString.
            string[] rows = new string[ColumnIndices.Count];
            for (int i = 0; i < data.Rows.Count; i++)
            {
                object[] row = data.Rows[i].ItemArray;
                for (int n = 0; n < ColumnIndices.Count; n++)
                {
                    rows[n] = row[ColumnIndices[n]].ToString();
                }
                reportContainer.AddTableRow(rows, colors, firstColIsHeader);
            }

            reportContainer.CloseTable();
        }
    }
}
