/*
 * Computes, for each object of a chosen polygon layer, its revenue share divided by its potential
 * share. It writes that value, and optionally a growth percentage and a target revenue, into
 * temporary layer columns, draws a map coloured by the value and shows a PDF report of the map and
 * a table. Start checks the project, asks for parameters and calls go, which runs calcRemax,
 * createRemaxColumns, createRemaxMap and createReport in that order, each using fields set by the
 * step before it. One static instance and the static presenter state are shared across runs.
 * ReportPresenterClosed later undoes the run's changes to the layer and project.
 */
namespace SymeLor.GeoMarketing.QuickStart.TaskCalcGrowthOptions
{
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Gui;
    using SymeLor.GeoMarketing.Gui.ReportPresenter;
    using SymeLor.GeoMarketing.Reporting;
    using SymeLor.GeoMarketing.Shared;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;

    /// <summary>
    /// Acts as the report creator handed to ReportPresenter, which calls back through the
    /// IReportCreator members at the end of the class to rebuild the PDF and to learn that it was
    /// closed.
    /// </summary>
    internal class Task : IReportCreator
    {
        /// <summary>
        /// Set after the presenter is shown and cleared in ReportPresenterClosed; while it is true,
        /// Start does nothing and CloseReportPresenter asks the presenter to close.
        /// </summary>
        private static bool _isReportPresenterVisible;
        private double _growth;
        private Layer _layer;
        private Column _potentialColumn;
        /// <summary>
        /// Passed to the report settings' GetUsableSize in getDefaultLayoutSize to size the virtual
        /// layout.
        /// </summary>
        private readonly Size REPORT_PAGE_SIZE = new Size(210, 0x12b);
        /// <summary>
        /// A one-element array, because the Layouts property hands this array to the presenter;
        /// slot 0 holds the virtual layout that createRemaxMap builds.
        /// </summary>
        private Layout[] _reportLayout = new Layout[1];
        private Column _remaxColumn;
        /// <summary>
        /// View of the layer sorted on the remax column; createReport reads table rows through it
        /// by position, so it must be built after the column values are written.
        /// </summary>
        private SortedLayerView _remaxSortedLayer;
        private Column _revenueColumn;
        private Column _destRevenueColumn;
        private Column _growthColumn;
        private const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";
        private static ReportPresenter _reportPresenter;
        /// <summary>
        /// Created once by the first successful Start; the close-project and quit handlers are
        /// attached at that time only, so later runs do not add them again.
        /// </summary>
        private static Task _instance = null;
        private const bool SET_ONLY_ID_AS_LABEL = true;
        /// <summary>
        /// Owned by this instance: closeReportStream disposes the previous stream before a new
        /// report is rendered and again when the presenter closes.
        /// </summary>
        private MemoryStream _pdfReportStream;
        /// <summary>
        /// Selects the six-column table and the growth and destination revenue columns instead of
        /// the four-column form.
        /// </summary>
        private bool _useGrowth;

        /// <summary>
        /// Returns true when no presenter is open; otherwise returns the result of asking the
        /// presenter to close, so a refused close yields false.
        /// </summary>
        public static bool CloseReportPresenter()
        {
            return (!_isReportPresenterVisible || _reportPresenter.Close());
        }

        /// <summary>
        /// Renders the report into a fresh stream: a header, the map bitmap, a description, then a
        /// table with one row per layer object. Progress runs from 0 to 2, stepping once after the
        /// bitmap and once after the table.
        /// </summary>
        private MemoryStream createReport()
        {
            RegioApplication regioApplication = GuiComponentAccessor.Instance.RegioApplication;
            int bitmapsResolution = regioApplication.Settings.GetReportSettings().BitmapsResolution;
            Bitmap bitmap = null;
            MemoryStream stream;
            // Releases the stream of any earlier render before replacing it, so a re-render from
            // the presenter does not leave the old stream open.
            this.closeReportStream();
            this._pdfReportStream = new MemoryStream();
            Progress state = new Progress("Progress_CreateReport", 0, 2, 0, false) {
                UseText = true,
                Text = QuickStartTools.GetLocalString("ProgressText_CreateReport", new object[0])
            };
            state.Value = 0;
            QuickStartManager.RegioApplication.Raise_ProgressStart(state);
            
            try
            {
                using (ReportContainer container = ReportManager.Instance.CreateReport(QuickStartManager.RegioApplication))
                {
                    bitmap = QuickStartTools.CreateBitmapOfLayout(this._reportLayout[0]);
                    state.Value++;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(state);
                    // New section with page size 210 by 297; the layout bitmap and table are
                    // placed in it.
                    container.CreateNewSection(210f, 297f);
                    container.AddSymeLorHeader("", null);
                    container.AddFooter();
                    if (this._useGrowth)
                    {
                        container.AddHeading2(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportHeader1",
                            this._layer.Name, _growth.ToString()));
                    }
                    else
                    {
                        container.AddHeading2(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportHeader2",
                            this._layer.Name));
                    }
                    container.AddGap(5f);
                    container.AddBitmap(bitmap, bitmapsResolution, "");
                    container.AddGap(5f);
                    container.AddText( QuickStartTools.GetLocalString( "Task_CalcGrowthOptions_ReportDescription1" ) );
                    container.AddPageBreak();
                    if (this._useGrowth)
                    {
                        container.AddHeading2(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportTableHeader_0"));
                    }
                    else
                    {
                        container.AddHeading2(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportTableHeader_1"));
                    }
                    container.AddGap(5f);
                    // Four columns are id, revenue, potential and remax; growth mode adds growth
                    // and destination revenue, giving six. The name, flag and row arrays below all
                    // share this length.
                    int numFields = _useGrowth ? 6 : 4;
                    string[] cellValues = new string[numFields];
                    cellValues[0] = _layer.IdColumn.Name;
                    cellValues[1] = _revenueColumn.Name;
                    cellValues[2] = _potentialColumn.Name;
                    cellValues[3] = _remaxColumn.Name;
                    if (_useGrowth)
                    {
                        cellValues[4] = _growthColumn.Name;
                        cellValues[5] = _destRevenueColumn.Name;
                    }
                    // Marks which columns carry numbers; only the id column is text.
                    bool[] convertToDouble = new bool[numFields];
                    convertToDouble[0] = false;
                    convertToDouble[1] = true;
                    convertToDouble[2] = true;
                    convertToDouble[3] = true;
                    if (_useGrowth)
                    {
                        convertToDouble[4] = true;
                        convertToDouble[5] = true;
                    }
                    container.AddTable(cellValues, convertToDouble, null, 100f);
                    string[] rowValues = new string[numFields];
                    // Walks the sorted view from its last row to its first, so the table lists
                    // rows in the reverse of the view's order. The row array is reused for each
                    // call to AddTableRow.
                    for (int i = _layer.ObjectCount - 1; i >= 0; i--)
                    {
                        rowValues[0] = this._remaxSortedLayer.GetFormattedValue(i, _layer.IdColumn.Index);
                        rowValues[1] = this._remaxSortedLayer.GetFormattedValue(i, _revenueColumn.Index);
                        rowValues[2] = this._remaxSortedLayer.GetFormattedValue(i, _potentialColumn.Index);
                        rowValues[3] = this._remaxSortedLayer.GetFormattedValue(i, _remaxColumn.Index);
                        if (_useGrowth)
                        {
                            rowValues[4] = this._remaxSortedLayer.GetFormattedValue(i, _growthColumn.Index);
                            rowValues[5] = this._remaxSortedLayer.GetFormattedValue(i, _destRevenueColumn.Index);
                        }
                        container.AddTableRow(rowValues, null, false);
                    }
                    container.CloseTable();
                    container.AddGap(5f);
                    container.AddText(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportDescription2"));
                    state.Value++;
                    QuickStartManager.RegioApplication.Raise_ProgressStep(state);
                    container.RenderReport(this._pdfReportStream);
                    // The bitmap is disposed and nulled here so the finally block does not dispose
                    // it a second time.
                    bitmap.Dispose();
                    bitmap = null;
                    stream = this._pdfReportStream;
                }
                return stream;
            }
            catch (Exception exception)
            {
                // On failure the error is reported and whatever the stream holds so far is still
                // returned to the caller instead of throwing.
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
                stream = this._pdfReportStream;
                return stream;
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
                // Runs on success and failure alike, so the progress display started above is
                // always reset.
                QuickStartManager.RegioApplication.Raise_ProgressReset(state);
            }
        }

        /// <summary>
        /// Returns one value per object: (revenue / revenue column sum) divided by (potential /
        /// potential column sum). For example, revenue 200 of a total of 1000 gives 0.2, and
        /// potential 100 of a total of 1000 gives 0.1, so the value is 2.
        /// </summary>
        private double[] calcRemax()
        {
            double[] remax = new double[this._layer.ObjectCount];
            double sum = this._revenueColumn.Sum;
            double potentialSum = this._potentialColumn.Sum;
            for (int i = 0; i < this._layer.ObjectCount; i++)
            {
                object value = this._layer.GetValue(i, this._revenueColumn.Index);
                object potential = this._layer.GetValue(i, this._potentialColumn.Index);
                // A missing revenue or potential value yields NaN, which createRemaxColumns later
                // writes as an empty cell.
                if ((value is DBNull) || (potential is DBNull))
                {
                    remax[i] = double.NaN;
                }
                else
                {
                    double revenueValue = Convert.ToDouble(value);
                    double potentialValue = Convert.ToDouble(potential);
                    // A zero column sum gives a NaN share instead of dividing by zero.
                    double revenueShare = (sum != 0.0) ? (revenueValue / sum) : double.NaN;
                    double potentialShare = (potentialSum != 0.0) ? (potentialValue / potentialSum) : double.NaN;
                    // A zero potential share yields NaN, which keeps the division below from
                    // dividing by zero.
                    if (((revenueShare != double.NaN) && (potentialShare != double.NaN)) && (potentialShare != 0.0))
                    {
                        remax[i] = revenueShare / potentialShare;
                    }
                    else
                    {
                        remax[i] = double.NaN;
                    }
                }
            }
            return remax;
        }

        /// <summary>
        /// Closes and drops the current report stream; it does nothing when there is none, so it
        /// can be called repeatedly.
        /// </summary>
        private void closeReportStream()
        {
            if (this._pdfReportStream != null)
            {
                this._pdfReportStream.Close();
                this._pdfReportStream.Dispose();
                this._pdfReportStream = null;
            }
        }

        /// <summary>
        /// Adds hidden result columns inside one layer transaction and fills them from the remax
        /// array, whose indexes match the layer's object indexes. Any failure rolls the transaction
        /// back and rethrows to go.
        /// </summary>
        private void createRemaxColumns(double[] remax)
        {
            this._layer.StartTransaction("TA_CreateRemaxColumn");
            try
            {
                string uniqueColumnName = this.getUniqueColumnName(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_RemaxColumnName"));
                this._remaxColumn = this._layer.InsertColumn(uniqueColumnName, LayerColumnType.Double, -1, 0);
                this._remaxColumn.DecimalPlaces = 2;
                this._remaxColumn.Prefix = QuickStartTools.GetLocalString("Task_CalcGrowthOptions_RemaxColumnPrefix");
                // The added columns are hidden and are deleted again in ReportPresenterClosed.
                this._remaxColumn.IsVisible = false;

                string growthColumnName;
                string destRevenueColumnName;
                if (this._useGrowth)
                {
                    growthColumnName = this.getUniqueColumnName(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_GrowthColumnName"));
                    this._growthColumn = this._layer.InsertColumn(growthColumnName, LayerColumnType.Double, -1, 0);
                    this._growthColumn.DecimalPlaces = 1;
                    this._growthColumn.Prefix = QuickStartTools.GetLocalString("Task_CalcGrowthOptions_GrowthColumnPrefix");
                    this._growthColumn.Suffix = "%";
                    this._growthColumn.IsVisible = false;
                    destRevenueColumnName = this.getUniqueColumnName(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_DestinationRevenueColumnName"));
                    this._destRevenueColumn = this._layer.InsertColumn(destRevenueColumnName, LayerColumnType.Double, -1, 0);
                    // The destination revenue copies the revenue column's decimal places, prefix
                    // and suffix so both display alike in the table.
                    this._destRevenueColumn.DecimalPlaces = this._revenueColumn.DecimalPlaces;
                    this._destRevenueColumn.Prefix = this._revenueColumn.Prefix;
                    this._destRevenueColumn.Suffix = this._revenueColumn.Suffix;
                    this._destRevenueColumn.IsVisible = false;
                }

                for (int i = 0; i < this._layer.ObjectCount; i++)
                {
                    if (double.IsNaN(remax[i]))
                    {
                        // NaN becomes null, and in growth mode the growth and destination revenue
                        // cells of that row are left unset.
                        this._layer.SetValue(i, this._remaxColumn.Index, null);
                    }
                    else
                    {
                        this._layer.SetValue(i, this._remaxColumn.Index, remax[i]);
                        if (_useGrowth)
                        {
                            // Required growth is the chosen growth divided by the remax value, for
                            // example growth 10 and remax 2 give 5%. A remax of 0 gives 0% instead
                            // of dividing by zero.
                            double growthPercent = (remax[i] == 0.0) ? 0.0 : (_growth/remax[i]);
                            this._layer.SetValue(i, _growthColumn.Index, growthPercent);
                            object revenue = this._layer.GetValue(i, this._revenueColumn.Index);
                            if (revenue is DBNull)
                            {
                                this._layer.SetValue(i, this._destRevenueColumn.Index, null);
                            }
                            else
                            {
                                double revenueValue = Convert.ToDouble(revenue);
                                // The destination revenue is the revenue raised by growthPercent percent.
                                // Revenue 1000 at 5% gives 1000 + 50 = 1050.
                                double destRevenue = revenueValue + ((revenueValue*growthPercent)/100.0);
                                this._layer.SetValue(i, this._destRevenueColumn.Index, destRevenue);
                            }
                        }
                    }
                }
                // The sorted view is taken before commit, after all remax values have been
                // written.
                this._remaxSortedLayer = this._layer.GetSortedView(new Column[] { this._remaxColumn });
                this._layer.CommitTransaction();
            }
            catch (Exception)
            {
                this._layer.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Builds a virtual layout with one map of the layer, labels each object with its id,
        /// colours objects by remax in equal-distance ranges whose colours come from the settings,
        /// and adds a legend beside the map.
        /// </summary>
        private void createRemaxMap()
        {
            RegioApplication regioApplication = QuickStartManager.RegioApplication;
            Project project = regioApplication.Project;
            RgPen pen = new RgPen();
            pen.Color = Color.Transparent;
            RgBrush brush = new RgBrush(Color.Transparent);
            this._reportLayout[0] = project.CreateVirtualLayout();
            // Both getDefaultMapRectangle and getDefaultLegendRectangle read this section size, so
            // it must be set before the map and legend are placed.
            this._reportLayout[0].GetFirstPage().Section.Size = getDefaultLayoutSize();
            Map map = (Map)this._reportLayout[0].GetFirstPage().AddMap(getDefaultMapRectangle(), null);
            map.Pen = pen;
            MapLayer mapLayer = map.ElementRoot.InsertLayer(this._layer, -1);
            mapLayer.LabelColumns = new string[] { this._layer.IdColumn.Key };
            RgFont font = new RgFont();
            font.FontFamily = "Arial";
            font.Size = 10f;
            font.ForeColor = Color.White;
            font.BackColor = Color.Black;
            font.Effect = RegioFontEffect.Halo;
            mapLayer.SetLabelFont(-3, font, AttributeUpdateType.All);
            Column column = this._remaxColumn;
            SimplePresentationDescription description = SimplePresentationDescription.CreateDefault();
            // The number of colour classes equals the number of colours stored in the settings;
            // each range gets a brush of its colour before the ranges are calculated.
            Range[] ranges = new Range[TaskCalcGrowthOptionsSettings.RangeColors.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                ranges[i] = new Range();
                ranges[i].Brush = new RgBrush(TaskCalcGrowthOptionsSettings.RangeColors[i]);
            }
            RangeBoundsMode no = 0;
            mapLayer.CreateRanges(column.Key, RangeCalcMode.EqualDistance, no, ranges);
            description.Ranges = ranges;
            description.RangeBoundsMode = no;
            description.ColumnKey = column.Key;
            description = mapLayer.Presentations.Simple.GetDefaultLegendTexts(description);
            description.UseDefaultLegendText = false;
            description.LegendTitle = QuickStartTools.GetLocalString("Task_CalcGrowthOptions_ReportLegendTitle_Remax");
            
            // The legend texts have the remax column's prefix removed and "<" replaced by a
            // localized word.
            for (int i = 0; i < description.LegendRangeStrings.Length; i++)
            {
                description.LegendRangeStrings[i] = description.LegendRangeStrings[i].Replace(column.Prefix, "");
                description.LegendRangeStrings[i] = description.LegendRangeStrings[i].Replace("<", QuickStartTools.GetLocalString("strKleiner"));
            }

            description.LegendColumns = 2;
            mapLayer.Presentations.Simple.Initialize(description);
            mapLayer.Presentations.Simple.Activate();
            MapLegendElement legend = map.CreateLegend(this.getDefaultLegendRectangle(), map.Page);
            legend.SetShownItemList(new string[] { mapLayer.Key });
            legend.Pen = pen;
            legend.Brush = brush;
            // Zooms the map to show the whole layer once the presentation is active.
            map.FitInMap();
        }

        /// <summary>
        /// Places the legend to the left of the map. With a section of 18000 by 12600, left is 10,
        /// right 18000/3 + 990 = 6990, top 12600/3 = 4200 and bottom 10, which leaves a gap of 10
        /// before the map's left edge at 7000.
        /// </summary>
        private RECTANGLE getDefaultLegendRectangle()
        {
            RECTANGLE rectangle;
            rectangle.Left = 10;
            int legendTop = (int) (this._reportLayout[0].GetFirstPage().Section.Size.Height / 3f);
            rectangle.Right = ((int) (this._reportLayout[0].GetFirstPage().Section.Size.Width / 3f)) + 990;
            rectangle.Top = legendTop;
            rectangle.Bottom = 10;
            return rectangle;
        }

        /// <summary>
        /// The usable page width is multiplied by 100 and the height is 70% of the width; a usable
        /// width of 180 gives 18000 by 12600. A non-positive result falls back to 100 by 70.
        /// </summary>
        private Size getDefaultLayoutSize()
        {
            int layoutWidth = (int) (QuickStartManager.RegioApplication.Settings.GetReportSettings().GetUsableSize(this.REPORT_PAGE_SIZE).Width * 100f);
            int layoutHeight = (int) (layoutWidth * 0.7);
            if ((layoutWidth > 0) && (layoutHeight > 0))
            {
                return new Size(layoutWidth, layoutHeight);
            }
            return new Size(100, 70);
        }

        /// <summary>
        /// The map starts 1000 units right of one third of the width and keeps a margin of 10 on
        /// the other sides; a width of 18000 gives left 7000 and right 17990. Top is the larger
        /// value, so it counts upward from the bottom.
        /// </summary>
        private RECTANGLE getDefaultMapRectangle()
        {
            RECTANGLE rectangle;
            rectangle.Left = (int) (this._reportLayout[0].GetFirstPage().Section.Size.Width / 3f) + 0x3e8;
            rectangle.Right = this._reportLayout[0].GetFirstPage().Section.Size.Width - 10;
            rectangle.Top = this._reportLayout[0].GetFirstPage().Section.Size.Height - 10;
            rectangle.Bottom = 10;
            return rectangle;
        }

        /// <summary>
        /// Returns the first legend element on the layout's first page, or null if there is none.
        /// </summary>
        private MapLegendElement getLegend()
        {
            Page firstPage = this._reportLayout[0].GetFirstPage();
            for (int i = 0; i < firstPage.ElementCount; i++)
            {
                if (firstPage.Element(i) is MapLegendElement)
                {
                    return (firstPage.Element(i) as MapLegendElement);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first map element on the layout's first page, or null; saveSettings relies
        /// on the null case.
        /// </summary>
        private Map getMap()
        {
            Page firstPage = this._reportLayout[0].GetFirstPage();
            for (int i = 0; i < firstPage.ElementCount; i++)
            {
                if (firstPage.Element(i) is Map)
                {
                    return (firstPage.Element(i) as Map);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the wanted name if it is free; otherwise tries "name (1)", "name (2)" and so on,
        /// stopping at suffix 999.
        /// </summary>
        private string getUniqueColumnName(string desiredColumnName)
        {
            string str = desiredColumnName;
            string name = str;
            for (int i = 1; this.columnNameExists(name) && (i < 0x3e8); i++)
            {
                name = str + " (" + i.ToString() + ")";
            }
            return name;
        }

        /// <summary>
        /// Compares names case-sensitively against every column of the current layer.
        /// </summary>
        private bool columnNameExists(string name)
        {
            for (int i = 0; i < this._layer.Columns.Count; i++)
            {
                if (this._layer.Columns[i].Name.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels application quit whenever the open report presenter refuses to close.
        /// </summary>
        private static void Handle_RegioApplication_BeforeApplicationQuit(CancelEventArgs e)
        {
            if (CloseReportPresenter())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Cancels closing the project whenever the open report presenter refuses to close; the
        /// presenter needs the project's layer and layout.
        /// </summary>
        private static void Handle_RegioApplication_BeforeCloseProject(CancelEventArgs e)
        {
            if (CloseReportPresenter())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// While a report is open, refuses any column deletion that includes the remax column and
        /// tells the user why. The growth and destination revenue columns are not checked.
        /// </summary>
        private void Handle_RegioApplication_BeforeDeleteColumns(Column[] columns, CancelEventArgs cea)
        {
            for (int i = 0; i < columns.Length; i++)
            {
                if (columns[i].Key == this._remaxColumn.Key)
                {
                    MessageBox.Show(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_Msg_DeleteRemaxColumnDenied", 
                        new object[] { this._remaxColumn.Name }));
                    cea.Cancel = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Ignored while a presenter is visible. Otherwise it requires an open project with at
        /// least one polygon layer, shows the parameter dialog and runs go only when the user
        /// confirms.
        /// </summary>
        public static void Start()
        {
            if (!_isReportPresenterVisible)
            {
                if (!QuickStartManager.RegioApplication.IsProjectOpen)
                {
                    QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoProjectOpen"));
                }
                else if (!isPolygonLayerInProject() )
                {
                    QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Msg_NoPolygonLayerInProject"));
                }
                else
                {
                    if (_instance == null)
                    {
                        _instance = new Task();
                        QuickStartManager.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(Handle_RegioApplication_BeforeCloseProject);
                        QuickStartManager.RegioApplication.BeforeApplicationQuit += new DefaultCancelHandler(Handle_RegioApplication_BeforeApplicationQuit);
                    }
                    frmGetParameters parameters = new frmGetParameters();
                    parameters.StartPosition = FormStartPosition.CenterParent;
                    if (parameters.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
                    {
                        _instance.go(parameters.Layer, parameters.RevenueColumnKey, parameters.PotentialColumnKey,
                                     parameters.Growth, parameters.UseGrowth );
                    }
                    // The dialog is disposed whether the user confirmed or cancelled.
                    parameters.Dispose();
                }
            }
        }

        /// <summary>
        /// True as soon as any project layer is of polygon type.
        /// </summary>
        private static bool isPolygonLayerInProject()
        {
            foreach (Layer layer in QuickStartManager.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.Polygon)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the layer and runs the whole calculation for it. An empty layer is closed again
        /// after a message, and any exception is handled by the catch block instead of reaching
        /// Start.
        /// </summary>
        private void go(Layer layer, string revenueColumnKey, string potentialColumnKey, double growth, bool useGrowth )
        {
            try
            {
                layer.Project.LoadResource(layer);
                if (layer.ObjectCount == 0)
                {
                    QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CalcGrowthOptions_Msg_NoObjects", new object[] { layer.Name }));
                    layer.Project.CloseResource(layer);
                }
                else
                {
                    // This handler is removed in ReportPresenterClosed, or in the catch below.
                    QuickStartManager.RegioApplication.BeforeDeleteColumns += new BeforeDeleteColumnsHandler(this.Handle_RegioApplication_BeforeDeleteColumns);
                    _layer = layer;
                    // The column keys come from the dialog and are looked up in the chosen layer.
                    _revenueColumn = _layer.Columns[ revenueColumnKey ];
                    _potentialColumn = _layer.Columns[ potentialColumnKey ];
                    _growth = growth;
                    _useGrowth = useGrowth;

                    // The order matters: the columns are filled from the remax values, the map
                    // colours by the remax column, and the report reads the map layout and the
                    // sorted view.
                    double[] remax = this.calcRemax();
                    this.createRemaxColumns(remax);
                    this.createRemaxMap();
                    _reportPresenter = new ReportPresenter(this);
                    _reportPresenter.Show(GuiComponentAccessor.Instance.MdiParent, createReport());
                    // Set only after Show succeeds, so a failure before this point leaves Start
                    // usable again.
                    _isReportPresenterVisible = true;
                }
            }
            catch (Exception exception)
            {
                // On any failure the delete guard is taken off, and the virtual layout and the
                // layer resource are closed before the error is reported.
                QuickStartManager.RegioApplication.BeforeDeleteColumns -= new BeforeDeleteColumnsHandler(this.Handle_RegioApplication_BeforeDeleteColumns);
                if (this._reportLayout[0] != null && this._reportLayout[0].IsLocalOpen)
                {
                    QuickStartManager.RegioApplication.Project.CloseVirtualLayout(this._reportLayout[0]);
                }
                layer.Project.CloseResource(layer);
                GuiComponentAccessor.HandleUnexpectedException(this, exception);
            }
        }

        /// <summary>
        /// Copies the brushes of the map's simple presentation back into the settings, so a later
        /// createRemaxMap builds its ranges from the colours the user last used. Nothing is saved
        /// when the map, the layer's map layer or an active simple presentation is missing.
        /// </summary>
        private void saveSettings()
        {
            Map map = this.getMap();
            if (map != null)
            {
                MapLayer mapLayer = null;
                for (int i = 0; i < map.MapLayers.Count; i++)
                {
                    if (map.MapLayers[i].Layer.Equals(this._layer))
                    {
                        mapLayer = map.MapLayers[i];
                        break;
                    }
                }
                if (mapLayer != null && mapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Simple)
                {
                    SimplePresentationDescription description = mapLayer.Presentations.Simple.GetDescription();
                    RgBrush[] brushArray = new RgBrush[description.Ranges.Length];
                    for (int j = 0; j < brushArray.Length; j++)
                    {
                        brushArray[j] = description.Ranges[j].Brush;
                    }
                    TaskCalcGrowthOptionsSettings.RangeColors = brushArray;
                }
            }
        }
        
        #region for IReportCreator
        /// <summary>
        /// Tells the presenter that the report comes from the layouts returned by Layouts.
        /// </summary>
        ReportMapType IReportCreator.ReportMapType
        {
            get
            {
                return ReportMapType.MultipleLayouts;
            }
        }

        /// <summary>
        /// Must match the progress ID used in createReport so the presenter can follow that
        /// progress.
        /// </summary>
        string IReportCreator.GetCreateReportProgressID()
        {
            return "Progress_CreateReport";
        }

        MapBookmarksContainer IReportCreator.GetMapWithBookmarks()
        {
            return null;
        }

        /// <summary>
        /// Lets the presenter render the report again; each call replaces and disposes the previous
        /// stream.
        /// </summary>
        MemoryStream IReportCreator.CreateReport()
        {
            return this.createReport();
        }

        void IReportCreator.FormatLayoutForBookmark(int index)
        {
        }

        /// <summary>
        /// Undoes one run. The settings are saved first, because saveSettings reads the map from
        /// the layout that is closed below. The delete guard is removed before DeleteColumns, since
        /// otherwise the guard would cancel the deletion of the remax column.
        /// </summary>
        void IReportCreator.ReportPresenterClosed()
        {
            this.saveSettings();
            QuickStartManager.RegioApplication.BeforeDeleteColumns -= new BeforeDeleteColumnsHandler(this.Handle_RegioApplication_BeforeDeleteColumns);
            Column[] columns;
            if ( !_useGrowth )
            {
                columns = new Column[]{ this._remaxColumn };
            }
            else
            {
                columns = new Column[] { this._remaxColumn, _growthColumn, _destRevenueColumn };
            }
            this._layer.DeleteColumns(columns);
            this._layer.Project.CloseResource(this._layer);
            QuickStartManager.RegioApplication.Project.CloseVirtualLayout(this._reportLayout[0]);
            this.closeReportStream();
            // Cleared last, which lets Start open a new run.
            _isReportPresenterVisible = false;
        }

        Layout[] IReportCreator.Layouts
        {
            get
            {
                return this._reportLayout;
            }
        }
        #endregion
    }
}
