using System;
using System.Linq;
using FarPoint.Win.Spread;
using Api = SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win.UltraWinChart;
using Microsoft.Win32;
using O2S.Components.PDFView4NET;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// None is the last member, so default(Calculations), such as an unset field or a fresh array
    /// element, is Sum rather than None. Appending new members after None keeps the numeric values
    /// of the existing ones unchanged.
    /// </summary>
    internal enum Calculations { Sum, Min, Max, Avg, Median, Density, PercentageOfGroup, PercentageOfColumn, StandardDeviationAbs, StandardDeviationRel, Quantil25, Quantil75, None }
    /// <summary>
    /// Being a struct, a DisplayColumn is copied on assignment, so changing a copy taken from a
    /// collection leaves the stored entry unchanged.
    /// </summary>
    internal struct DisplayColumn
    {
        /// <summary>
        /// Null in a default-constructed instance.
        /// </summary>
        public string Key;
        public int Index;
        /// <summary>
        /// False by default, so a column left uninitialised is hidden.
        /// </summary>
        public bool Visible;
    }
    /// <summary>
    /// Enumeration of the different column group report types.
    /// </summary>
    public enum ColumnGroupReportType
    {
        /// <summary>No report.</summary>
        None,
        /// <summary>Statistics report.</summary>
        Statistics,
        /// <summary>Ranges report.</summary>
        Ranges,
        /// <summary>Distribution report.</summary>
        Distribution
    }
    /// <summary>
    /// Enumeration of the different chart types that can be created for the column group.
    /// </summary>
    public enum ColumnGroupChartType
    {
        /// <summary>No chart.</summary>
        None,
        /// <summary>Bar Chart showing the individual values of all objects in the list.</summary>
        Bar,
        /// <summary>Pie Chart showing the distribution of the values of all locations in the list.</summary>
        Pie,
        /// <summary>A combined chart based on the Deviation element of the column group, showing the deviation from Avg.</summary>
        Deviation,
        /// <summary>A combined chart based on the Quantile element of the column group, showing the individual Quantile ranges.</summary>
        Quantile,
        /// <summary>A combined chart based on the Distribution element of the column group, showing the distribution within groups.</summary>
        Distribution,
        /// <summary>A combined chart based on the Ranges element of the column group, showing the distribution according to custom ranges.</summary>
        Ranges
    }
}
