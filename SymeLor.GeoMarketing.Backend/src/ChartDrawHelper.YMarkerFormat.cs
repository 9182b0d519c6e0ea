using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Infragistics.Documents.Report.Text;
using Infragistics.Documents.Report.Document;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Compatibility;
using Infragistics.Documents.Report;

namespace SymeLor.GeoMarketing.Backend {
    internal partial class ChartDrawHelper {
        /// <summary>
        /// Formats the y marker.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="chartCompareType">Type of the chart compare.</param>
        /// <returns></returns>
        private string FormatYMarker(float number, Column[] columns, ChartCompareType chartCompareType) {
            // In InRow compare mode the value is shown as a percentage, ignoring any column
            // format. The number is appended as is, not scaled, so 12.5 becomes "12.5 %" with the
            // current culture's decimal separator.
            if (chartCompareType == ChartCompareType.InRow) {
                return number + " %";
            }
            // Only the first column's format is used for the whole axis, so all plotted columns
            // are assumed to share one number format. A null array, an empty array or a null first
            // entry falls through to the plain number.
            if (columns != null && columns.Length > 0 && columns[0] != null) {
                return columns[0].Format(number);
            }
            // The "n" format gives group separators and two decimals, for example 1234.5 becomes
            // "1,234.50" in an English culture.
            return number.ToString("n");
        }
    }
}
