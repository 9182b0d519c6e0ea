/*
 * Builds PDF district reports from an owner layer. The general report holds member counts, a map,
 * a bar chart of the first report column across all owners and a table of owner values. Each owner
 * gets its own file with its values against targets, a chart, its member table and an optional
 * location section. Both entry points first compute statistics through the district facade and
 * keep the district layer that AddLocation reuses for distances. The owner loop raises
 * ProgressStep and stops once a handler sets Cancelled; sections whose token is in the skip array
 * are left out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard
{
    /// <summary>
    /// Writes the district report as PDF files: the general report of the owner layer (its
    /// statistics, map, chart of all owners and the table of the report columns) and one report
    /// per owner. The sections named by the skip tokens are left out.
    /// </summary>
    internal class DistrictPdfReportManager
    {
        /// <summary>
        /// Tokens are looked up in the skip array with Array.IndexOf, so matching is exact and
        /// case-sensitive. Map and AllOwnersDiagram affect only the general report; OwnerDiagram
        /// and DriveTime affect only the owner reports.
        /// </summary>
        public const string ReportSkipOwnerDiagram = "OwnerDiagram";
        public const string ReportSkipAllOwnersDiagram = "AllOwnersDiagram";
        public const string ReportSkipMap = "Map";
        public const string ReportSkipDriveTime = "DriveTime";

        /// <summary>
        /// Value is the index just processed, Max the total count, and Desc a localized
        /// description.
        /// </summary>
        public delegate void ProgressEventHandler(int Value, int Max, string Desc);

        /// <summary>
        /// Raised once per owner, before that owner's file is written, with the zero-based owner
        /// index; for 5 owners Value runs from 0 to 4 and never reaches Max.
        /// </summary>
        public event ProgressEventHandler ProgressStep;

        private IDistrictFacade _DistrictFacade;
        // The district layer of the last statistics, with the report columns as objective columns.
        private IDistrictLayer _DistrictLayer;
        /// <summary>
        /// Never reset here, so once it is set, later calls to CreateOwnerDistrictReports on this
        /// instance write no files.
        /// </summary>
        private bool _Cancelled;

        public DistrictPdfReportManager(IDistrictFacade districtFacade)
        {
            _DistrictFacade = districtFacade;
        }

        /// <summary>
        /// Set by a progress handler to stop the owner reports after the one in progress.
        /// </summary>
        public bool Cancelled
        {
            get { return _Cancelled; }
            set { _Cancelled = value; }
        }

        /// <summary>
        /// Writes the general report of the owner layer into fileName.
        /// </summary>
        public void CreateGeneralDistrictReport(MapLayer ownerMapLayer, string fileName, int[] tableColumnIndex,
            string locationLayerKey, string locationColumnKey, string ownerLocationColumnKey, string[] skip)
        {
            Layer ownerLayer = ownerMapLayer.Layer;
            DistrictStats stats = CalcStats(ownerLayer, tableColumnIndex);
            using (ReportContainer report = Reporting.ReportManager.Instance.CreateReport(ownerMapLayer.Application))
            {
                report.CreateNewSection(210f, 297f);
                report.AddSymeLorHeader("", null);
                report.AddFooter();
                report.AddHeading2(DistrictManager.StringTable.Get("ReportCaption", ownerLayer.Name));
                report.AddHeading3(DistrictManager.StringTable.Get("ReportSubCaptionStatistics"));
                report.AddText(DistrictManager.StringTable.Get("ReportMemberCount", stats.TotalMemberCount));
                report.AddText(DistrictManager.StringTable.Get("ReportNotAssignedCount", stats.UnassignedMemberCount));
                // skip must be non-null, because Array.IndexOf throws ArgumentNullException for a
                // null array; pass an empty array to keep every section.
                if (Array.IndexOf(skip, ReportSkipMap) < 0)
                    AddMap(report, ownerMapLayer.Map.Layout);
                // Needs at least one report column, since only column 0 of the statistics is
                // charted.
                if (Array.IndexOf(skip, ReportSkipAllOwnersDiagram) < 0 && tableColumnIndex.Length > 0)
                {
                    // The first report column of every owner, as a bar beside its target value.
                    decimal[] values = new decimal[stats.OwnerCount];
                    decimal[] targets = new decimal[stats.OwnerCount];
                    for (int i = 0; i < stats.OwnerCount; i++)
                    {
                        values[i] = stats.OwnerValues[i, 0];
                        targets[i] = stats.TargetValues[i, 0];
                    }
                    AddChart(report, values, targets, DistrictManager.StringTable.Get("ReportCaptionChart"));
                }

                // Column 0 holds the owner's id, so each report column moves one place to the
                // right.
                string[] colNames = new string[tableColumnIndex.Length + 1];
                bool[] numeric = new bool[colNames.Length];
                float[] widths = new float[colNames.Length];
                colNames[0] = DistrictManager.StringTable.Get("ReportOwner");
                widths[0] = -1;
                for (int j = 0; j < tableColumnIndex.Length; j++)
                {
                    colNames[j + 1] = ownerLayer.Columns[tableColumnIndex[j]].Name;
                    numeric[j + 1] = ownerLayer.Columns[tableColumnIndex[j]].Type != LayerColumnType.String;
                    widths[j + 1] = -1;
                }
                report.AddTable(colNames, numeric, null, 100f, widths, false);
                // Rows come straight from the owner layer's formatted values, one per owner
                // object, not from the statistics.
                for (int i = 0; i < ownerLayer.ObjectCount; i++)
                {
                    string[] row = new string[colNames.Length];
                    row[0] = ownerLayer.GetFormattedValue(i, ownerLayer.IdColumn.Index);
                    for (int j = 0; j < tableColumnIndex.Length; j++)
                        row[j + 1] = ownerLayer.GetFormattedValue(i, tableColumnIndex[j]);
                    report.AddTableRow(row, null, false);
                }
                report.CloseTable();
                // fileName is used exactly as given, unlike the owner reports, which append a
                // suffix.
                report.RenderReport(fileName);
            }
        }

        /// <summary>
        /// Writes one report per owner into fileName + "_" + the owner's key + ".pdf": the owner's
        /// values beside their targets, its members with the report columns and, when a location
        /// layer is matched, the owner's location.
        /// </summary>
        public void CreateOwnerDistrictReports(MapLayer ownerMapLayer, string fileName, int[] tableColumnIndex,
            string locationLayerKey, string locationColumnKey, string ownerLocationColumnKey, string[] skip)
        {
            Layer ownerLayer = ownerMapLayer.Layer;
            Layer memberLayer = ownerLayer.MemberLayer;
            // Statistics are computed once, and the loop reads them by owner index i.
            DistrictStats stats = CalcStats(ownerLayer, tableColumnIndex);
            Layer locationLayer = null;
            // The location section needs DriveTime to be absent from skip and a non-empty location
            // layer key; otherwise locationLayer stays null and the section is left out.
            if (Array.IndexOf(skip, ReportSkipDriveTime) < 0 && !String.IsNullOrEmpty(locationLayerKey))
                locationLayer = ownerMapLayer.Application.Project.Layers[locationLayerKey];

            for (int i = 0; i < ownerLayer.ObjectCount && !_Cancelled; i++)
            {
                if (ProgressStep != null)
                    ProgressStep(i, ownerLayer.ObjectCount, DistrictManager.StringTable.Get("ReportProgressCreateOwnerReports"));
                // Checked again because the progress handler may have just set Cancelled; in that
                // case the owner it was told about is not written.
                if (_Cancelled)
                    break;
                // The key names the output file and selects the owner's members.
                int ownerKey = ownerLayer.GetObjectKey(i);
                string ownerName = ownerLayer.GetFormattedValue(i, ownerLayer.IdColumn.Index);
                using (ReportContainer report = Reporting.ReportManager.Instance.CreateReport(ownerMapLayer.Application))
                {
                    report.CreateNewSection(210f, 297f);
                    report.AddSymeLorHeader("", null);
                    report.AddFooter();
                    report.AddHeading2(DistrictManager.StringTable.Get("ReportCaption", ownerName));
                    report.AddText(DistrictManager.StringTable.Get("ReportMemberCount", stats.MemberCountInOwners[i]));
                    if (locationLayer != null)
                        AddLocation(report, ownerLayer, i, locationLayer, locationColumnKey, ownerLocationColumnKey);

                    report.AddHeading3(DistrictManager.StringTable.Get("ReportCaptionValues"));
                    report.AddTable(new string[] { DistrictManager.StringTable.Get("ReportCaptionColumnName"), DistrictManager.StringTable.Get("ReportCaptionTargetValue"),
                        DistrictManager.StringTable.Get("ReportCaptionOwnerValue"), DistrictManager.StringTable.Get("ReportCaptionOwnerDev") },
                        new bool[] { false, true, true, true }, null, 100f);
                    decimal[] values = new decimal[tableColumnIndex.Length];
                    decimal[] targets = new decimal[tableColumnIndex.Length];
                    for (int j = 0; j < tableColumnIndex.Length; j++)
                    {
                        values[j] = stats.OwnerValues[i, j];
                        targets[j] = stats.TargetValues[i, j];
                        // Percent deviation from the target; e.g. value 120 against target 100
                        // gives (120 − 100) / 100 * 100 = "20.0 %". A zero target gives an empty
                        // cell, since decimal division by zero would throw.
                        string deviation = targets[j] == 0 ? "" : ((values[j] - targets[j]) / targets[j] * 100).ToString("N1") + " %";
                        // Targets and values are shown with two decimals in the current culture's
                        // format.
                        report.AddTableRow(new string[] { ownerLayer.Columns[tableColumnIndex[j]].Name, targets[j].ToString("N2"), values[j].ToString("N2"), deviation }, null, false);
                    }
                    report.CloseTable();
                    // Skipped when there are no report columns, which would only give a blank
                    // chart.
                    if (Array.IndexOf(skip, ReportSkipOwnerDiagram) < 0 && tableColumnIndex.Length > 0)
                        AddChart(report, values, targets, DistrictManager.StringTable.Get("ReportCaptionChart"));

                    report.AddHeading3(DistrictManager.StringTable.Get("ReportOwnerDetails"));
                    string[] colNames = new string[tableColumnIndex.Length + 1];
                    bool[] numeric = new bool[colNames.Length];
                    colNames[0] = memberLayer.IdColumn.Name;
                    for (int j = 0; j < tableColumnIndex.Length; j++)
                    {
                        colNames[j + 1] = ownerLayer.Columns[tableColumnIndex[j]].Name;
                        // Every report column is flagged numeric here, unlike the general table,
                        // which checks the column type.
                        numeric[j + 1] = true;
                    }
                    report.AddTable(colNames, numeric, null, 100f);
                    foreach (int memberKey in ownerLayer.GetMemberKeys(ownerKey))
                    {
                        // Member keys are mapped to row indexes of the member layer before values
                        // are read.
                        int index = memberLayer.GetObjectIndex(memberKey);
                        string[] row = new string[colNames.Length];
                        row[0] = memberLayer.GetFormattedValue(index, memberLayer.IdColumn.Index);
                        for (int j = 0; j < tableColumnIndex.Length; j++)
                            row[j + 1] = memberLayer.GetFormattedValue(index, memberLayer.Columns[ownerLayer.Columns[tableColumnIndex[j]].Key].Index);
                        report.AddTableRow(row, null, false);
                    }
                    report.CloseTable();
                    // E.g. fileName "report" and owner key 17 give "report_17.pdf"; a fileName
                    // that already ends in .pdf gives "report.pdf_17.pdf".
                    report.RenderReport(fileName + "_" + ownerKey + ".pdf");
                }
            }
        }

        /// <summary>
        /// The statistics of the owners, with the report columns as objective columns in their
        /// order (column j of OwnerValues belongs to tableColumnIndex[j]).
        /// </summary>
        private DistrictStats CalcStats(Layer ownerLayer, int[] tableColumnIndex)
        {
            // Creates a fresh district layer on every call; storing it lets AddLocation compute
            // distances against these same statistics.
            IDistrictLayer districtLayer = _DistrictLayer = _DistrictFacade.CreateDistrictLayer(ownerLayer.MemberLayer.InternalLayer);
            foreach (int index in tableColumnIndex)
                districtLayer.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(ownerLayer.Columns[index].Key), 50);
            return districtLayer.CalcDistrictStats(DistrictTools.ToShared(ownerLayer.Application.Settings.DistanceDisplayUnits));
        }

        private static void AddMap(ReportContainer report, Layout layout)
        {
            // As large as fits the report settings' map size (mm), in the layout's proportions.
            Size box = layout.Application.Settings.GetReportSettings().MapSize;
            // Uses the smaller of the box width and the width that the box height allows at the
            // layout's proportions. E.g. a 180 × 120 mm box with a 1000 × 500 layout gives
            // min(180, 120 * 1000 / 500 = 240) = 180 mm, which is then converted to pixels at 96
            // dpi.
            int width = (int)UnitConverter.MmToPixel(Math.Min(box.Width, (double)box.Height * layout.Size.Width / Math.Max(1, layout.Size.Height)), 96);
            MemoryStream ms = new MemoryStream();
            // The height keeps the layout's proportions (half the width in that example), and
            // Math.Max guards against a zero-sized layout.
            layout.SaveToPng(ms, width, (int)((long)width * layout.Size.Height / Math.Max(1, layout.Size.Width)), 96f, 96f, false);
            // Rewound so that the Bitmap reads the PNG from its start.
            ms.Position = 0;
            using (Bitmap bitmap = new Bitmap(ms))
                report.AddBitmap(bitmap, 96, DistrictManager.StringTable.Get("ReportCaptionMap"));
        }

        /// <summary>
        /// A bar chart: each value as a bar, its target as a line across it.
        /// </summary>
        private static void AddChart(ReportContainer report, decimal[] values, decimal[] targets, string caption)
        {
            // max starts at 0, so negative values never raise the scale.
            decimal max = 0;
            for (int i = 0; i < values.Length; i++)
                max = Math.Max(max, Math.Max(values[i], targets[i]));
            using (Bitmap bitmap = new Bitmap(600, 300))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    // Each value gets an equal slot of the 600-pixel width; Math.Max keeps an
                    // empty array from giving a zero divisor.
                    float width = 600f / Math.Max(1, values.Length);
                    // When max is 0 (no values, or none above zero), no bars are drawn and the
                    // chart stays white.
                    for (int i = 0; i < values.Length && max > 0; i++)
                    {
                        // The largest value or target maps to 280 pixels, leaving 20 at the top.
                        // E.g. with 4 values and max 200, a value of 100 gives a bar 140 pixels
                        // high and 105 wide, starting 22.5 pixels into its 150-pixel slot.
                        float height = (float)(values[i] / max) * 280f;
                        // Y grows downwards, so the target line sits 300 minus its scaled height
                        // from the top and spans the whole slot.
                        float target = 300f - (float)(targets[i] / max) * 280f;
                        g.FillRectangle(Brushes.SteelBlue, i * width + width * 0.15f, 300f - height, width * 0.7f, height);
                        g.DrawLine(Pens.Red, i * width, target, (i + 1) * width, target);
                    }
                }
                report.AddBitmap(bitmap, 96, caption);
            }
        }

        /// <summary>
        /// The location of the owner: the object of the location layer whose value in the location
        /// column equals the owner's value in its location column, and the average and largest
        /// distance (or drive time) of the owner's members from it, as the HTML report gives them.
        /// </summary>
        private void AddLocation(ReportContainer report, Layer ownerLayer, int ownerIndex, Layer locationLayer, string locationColumnKey, string ownerLocationColumnKey)
        {
            // Both columns are looked up by key; if either lookup gives null, the section is left
            // out.
            Column ownerColumn = ownerLayer.Columns[ownerLocationColumnKey];
            Column locationColumn = locationLayer.Columns[locationColumnKey];
            if (ownerColumn == null || locationColumn == null)
                return;
            string ownerValue = ownerLayer.GetFormattedValue(ownerIndex, ownerColumn.Index);
            // Without a match, nothing is added to the report.
            for (int i = 0; i < locationLayer.ObjectCount; i++)
            {
                // Values are compared as formatted strings, and only the first matching location
                // object is used.
                if (locationLayer.GetFormattedValue(i, locationColumn.Index) == ownerValue)
                {
                    report.AddText(DistrictManager.StringTable.Get("ReportCaptionDriveTime") + ": " + locationLayer.GetFormattedValue(i, locationLayer.IdColumn.Index));
                    // The member-layer polygon under the first point of the location's first
                    // coordinate list identifies the location for the distance calculation.
                    int locationKey = ownerLayer.MemberLayer.GetPolygonKeyAt(locationLayer.GetGeoObjectCoordinates(i)[0][0]);
                    bool onRoad;
                    double max, avg;
                    var unit = ownerLayer.Application.Settings.DistanceDisplayUnits;
                    // Uses the district layer stored by CalcStats, so this works only after
                    // statistics have been computed.
                    _DistrictLayer.CalcDistances(ownerLayer.GetObjectKey(ownerIndex), locationKey, DistrictTools.ToShared(unit), out onRoad, out max, out avg);
                    // When onRoad is true, the figures are labelled as drive times and get no unit
                    // suffix; otherwise the unit's name comes from the string table.
                    string units = onRoad ? "" : " " + DistrictManager.StringTable.Get("DistanceDisplayUnits_" + unit);
                    report.AddText(DistrictManager.StringTable.Get(onRoad ? "ReportAvgDriveTime" : "ReportAvgDistance", avg.ToString("N1") + units));
                    report.AddText(DistrictManager.StringTable.Get(onRoad ? "ReportMaxDriveTime" : "ReportMaxDistance", max.ToString("N1") + units));
                    return;
                }
            }
        }
    }
}
