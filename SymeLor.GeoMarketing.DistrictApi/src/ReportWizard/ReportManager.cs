/*
 * Builds a district report for an owner map layer, either as linked HTML pages with PNG maps and
 * charts or as PDF files through DistrictPdfReportManager. Execute is the entry point. In HTML
 * mode createIndexPage must run first, because it computes _DistrictStats, creates _DistrictLayer
 * and fills _VisibleObjectKeys, and every later step reads those. The later steps are the overview
 * image and chart, the stylesheet, one layout per owner, and then each owner's page, map image and
 * charts, all matched by position in _VisibleObjectKeys. Each step returns false with a
 * string-table key in an out parameter, and Execute stops at the first failure. Cancellation comes
 * from the wizard's CancelClicked event through _ProgressCancelled, which the loops poll and which
 * is passed on to the PDF manager.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.DistrictApi;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;
using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;

namespace SymeLor.GeoMarketing.DistrictApi.ReportWizard {
    /// <summary>
    /// Creates the district reports as HTML pages or as PDF files.
    /// </summary>

    internal class ReportManager {

        #region Members 

        //flags
        private bool _ShowLayout = true;
        /// <summary>
        /// When true, pages get the distance or drive-time paragraphs and the second owner chart.
        /// In PDF mode, false adds the drive-time skip flag.
        /// </summary>
        private bool _ShowLocationInfo;
        /// <summary>
        /// Chooses between the HTML branch and the PDF branch in Execute.
        /// </summary>
        private bool _ExportPdf;
        /// <summary>
        /// Set by the wizard's cancel handler and read between owners in Execute, after each layout
        /// in createLayouts, and on every PDF progress step. Nothing in this class resets it to
        /// false.
        /// </summary>
        private bool _ProgressCancelled;
        
        
        //Layouts
        private Layout _StartLayout;
        /// <summary>
        /// Pixel size of every map PNG and the physical rectangle of the display contexts used for
        /// the HTML image maps. Both come from this one value, so the clickable areas line up with
        /// the saved picture.
        /// </summary>
        private Size _LayoutPixelSize = new Size();

        //Layers and tableinformation
        private IDistrictFacade _DistrictBackend;
        /// <summary>
        /// Created in createIndexPage on the member layer, with one objective column per report
        /// column. CreateValueInRadiusChart and InsertLocationInfo use it later, so they depend on
        /// the index page having been written first.
        /// </summary>
        private IDistrictLayer _DistrictLayer;
        /// <summary>
        /// Owner layer of the report. Its Layer.MemberLayer holds the members whose values are
        /// summed per owner, and the property setter rejects layers without one.
        /// </summary>
        private MapLayer _OwnerMapLayer;
        /// <summary>
        /// Per-owner statistics. The arrays are indexed first by the owner's object index from
        /// GetObjectIndex and second by the position of the column in _ReportColumns.
        /// </summary>
        private DistrictStats _DistrictStats;
        private List<MapLayer> _AvailableMapLayers;
        private List<Column> _AvailableColumns;
        /// <summary>
        /// Stays empty until createIndexPage runs. It then holds the owner keys taken from the
        /// index image map, or all owner keys when no layout is shown. The per-owner loop,
        /// createLayouts and the overview chart all follow this order.
        /// </summary>
        private int[] _VisibleObjectKeys = new int[0];
        /// <summary>
        /// Overwritten for each owner page with the member keys whose detail sections that page
        /// lists.
        /// </summary>
        private int[] _VisibleMemberKeys = new int[0];
        /// <summary>
        /// Layouts opened in the project for the owner images, stored in the same order as
        /// _VisibleObjectKeys. They stay open until CleanUpLayouts runs or the next createLayouts
        /// call.
        /// </summary>
        private List<Layout> _CreatedLayouts = new List<Layout>();
        private Map _StartMap;

        //Images, Charts
        private bool _ShowDiagramms = true;
        private bool _ShowOwnerDiagramms = true;
        /// <summary>
        /// Size of the overview chart.png.
        /// </summary>
        private Size _DiagramPixelSize = new Size();
        /// <summary>
        /// Size of each owner's chart1.png and chart2.png. CreateValueInRadiusChart derives its
        /// inner drawing area from it.
        /// </summary>
        private Size _OwnerDiagramPixelSize = new Size();
        /// <summary>
        /// Chart colours are read once from the report settings when the manager is constructed.
        /// The ForeColor and BackColor setters write them back.
        /// </summary>
        private Color _ForeColor = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
        private Color _BackColor = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;

        

        //GUI
        private RegioApplication _Application;
        /// <summary>
        /// Map element of the layout most recently made by GetNewLayout. createLayouts copies the
        /// owner's region into it immediately afterwards.
        /// </summary>
        private Map _TargetMap;
        /// <summary>
        /// Output directory. Execute makes sure it ends in a directory separator, because every
        /// file name is appended to it directly.
        /// </summary>
        private string _SavePath;
        /// <summary>
        /// Column keys on the member layer. createIndexPage adds them as objective columns in this
        /// order, so position i also selects column i of the DistrictStats value arrays.
        /// </summary>
        private string[] _ReportColumns;
        /// <summary>
        /// An empty key turns off the location lookup in createOwnerChart and on the owner page.
        /// </summary>
        private string _LocationLayerKey = "";
        /// <summary>
        /// Both location column keys default to the text of int.MinValue until the wizard sets
        /// them.
        /// </summary>
        private string _LocationColumnKey = int.MinValue.ToString();
        private string _OwnerLocationColumnKey = int.MinValue.ToString();


        /// <summary>
        /// PDF generator for the current export. prm_ProgressStep sets its Cancelled flag when the
        /// user cancels.
        /// </summary>
        private DistrictPdfReportManager _ReportManager;
        #endregion

        #region Properties
        /// <summary>
        /// Besides keeping the value, the setter stores it as ChartColor1 in the application's
        /// report settings.
        /// </summary>
        public Color ForeColor {
            get { return _ForeColor; }
            set {
                _ForeColor = value;
                ReportSettings rs = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                rs.ChartColor1 = value;
                GuiComponentAccessor.Instance.RegioApplication.Settings.SetReportSettings(rs);
            }
        }

        /// <summary>
        /// Besides keeping the value, the setter stores it as ChartColor2 in the application's
        /// report settings.
        /// </summary>
        public Color BackColor {
            get { return _BackColor; }
            set {
                _BackColor = value;
                ReportSettings rs = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings();
                rs.ChartColor2 = value;
                GuiComponentAccessor.Instance.RegioApplication.Settings.SetReportSettings(rs);
            }
        }

        /// <summary>
        /// Key of the project layer that holds the locations. An owner is matched to its location
        /// by comparing formatted column values.
        /// </summary>
        public string LocationLayerKey {
            get { return _LocationLayerKey; }
            set { _LocationLayerKey = value; }
        }

        /// <summary>
        /// Column of the location layer that is compared with the owner's OwnerLocationColumnKey
        /// value.
        /// </summary>
        public string LocationColumnKey {
            get { return _LocationColumnKey; }
            set { _LocationColumnKey = value; }
        }

        /// <summary>
        /// Column of the owner layer whose formatted value is searched for in the location layer.
        /// </summary>
        public string OwnerLocationColumnKey {
            get { return _OwnerLocationColumnKey; }
            set { _OwnerLocationColumnKey = value; }
        }

        public bool ShowLocationInfo {
            get { return _ShowLocationInfo; }
            set { _ShowLocationInfo = value; }
        }

        public string SavePath {
            get { return _SavePath; }
            set { _SavePath = value; }
        }

        public Size OwnerDiagramPixelSize {
            get { return _OwnerDiagramPixelSize; }
            set { _OwnerDiagramPixelSize = value; }
        }

        public Size DiagramPixelSize {
            get { return _DiagramPixelSize; }
            set { _DiagramPixelSize = value; }
        }

        /// <summary>
        /// Also decides where the owner list comes from: the clickable image map when true, or all
        /// owner keys when false.
        /// </summary>
        public bool ShowLayout {
            get { return _ShowLayout; }
            set { _ShowLayout = value; }
        }

        public bool ShowDiagramms {
            get { return _ShowDiagramms; }
            set { _ShowDiagramms = value; }
        }

        public bool ShowOwnerDiagramms {
            get { return _ShowOwnerDiagramms; }
            set { _ShowOwnerDiagramms = value; }
        }

        public RegioApplication Application {
            get {
                return _Application;
            }
        }

        public List<Column> AvailableColumns {
            get { return _AvailableColumns; }
            set { _AvailableColumns = value; }
        }

        public List<MapLayer> AvailableMapLayers {
            get { return _AvailableMapLayers; }
            set { _AvailableMapLayers = value; }
        }

        public Map StartMap {
            get { return _StartMap; }
            set { _StartMap = value; }
        }

        public string[] ReportColumns {
            get { return _ReportColumns; }
            set { _ReportColumns = value; }
        }

        /// <summary>
        /// Source of the overview map image, of the page size for each owner layout and of the
        /// application settings that give the distance display unit.
        /// </summary>
        public Layout StartLayout {
            get { return _StartLayout; }
            set { _StartLayout = value; }
        }

        /// <summary>
        /// The setter throws ArgumentException when the layer has no member layer. A null value
        /// fails earlier, at value.Layer.
        /// </summary>
        public MapLayer OwnerMapLayer {
            get { return _OwnerMapLayer; }
            set {
                if (value.Layer.MemberLayer == null) {
                    throw new ArgumentException("Not an owner layer!");
                } else {
                    _OwnerMapLayer = value;
                }
            }
        }

        /// <summary>
        /// Must be set before Execute, because createIndexPage uses it to create the district
        /// layer.
        /// </summary>
        public IDistrictFacade DistrictBackend {
            get { return _DistrictBackend; }
            set { _DistrictBackend = value; }
        }

        public Size LayoutPixelSize {
            get { return _LayoutPixelSize; }
            set { _LayoutPixelSize = value; }
        }

        public bool ExportPdf {
            get { return _ExportPdf; }
            set { _ExportPdf = value; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised with the current step, the total number of steps and a localised description.
        /// </summary>
        public event ProgressEventHandler ProgressStep;
        #endregion

        #region Constructors

        /// <summary>
        /// The default output directory comes from the application's export path. Execute replaces
        /// it with the path it is given.
        /// </summary>
        public ReportManager(RegioApplication application) {
            _Application = application;
            _SavePath = _Application.Settings.ExportPath;
        }
        #endregion

        #region Methods


        /// <summary>
        /// Runs the whole report into path. A TransactionCancelledException raised anywhere inside
        /// ends the run quietly without rethrowing it.
        /// </summary>
        public void Execute(string path, DistrictReportWizard wizard) {
            try {
                // Characters that are not allowed in the PDF file name are each replaced by an
                // underscore, so a layer named "North/South" gives "North_South.pdf".
                Regex fileNameMask = new Regex(@"[\""\/\\\[\]\:\;\=\,\>\<]");

                _SavePath = path;
                // The handler only sets _ProgressCancelled, which the loops below poll.
                wizard.CancelClicked += new EventHandler(wizard_CancelClicked);

                // Every file name below is appended directly to _SavePath, so it must end in a
                // directory separator.
                if (!_SavePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                    _SavePath += System.IO.Path.DirectorySeparatorChar;
                }

                string ErrorMessage = "";

                // HTML branch. The order of the steps matters because later steps read state that
                // earlier ones set.
                if (!_ExportPdf) {

                    //index-page
                    if (!createIndexPage(out ErrorMessage)) {
                        return;
                    }


                    //index-image
                    if (_ShowLayout) {
                        if (!createIndexImage(out ErrorMessage)) {
                            return;
                        }
                    }


                    //index-chart
                    if (_ShowDiagramms) {
                        // The overview chart reads _VisibleObjectKeys and _DistrictStats, so it
                        // can only follow the index page.
                        if (!createIndexChart(out ErrorMessage)) {
                            return;
                        }
                    }


                    //create css-file
                    if (!createStylesheet(out ErrorMessage)) {
                        return;
                    }


                    //create layouts
                    if (_ShowLayout) {
                        // Creates one layout per visible owner at the same position, so
                        // createOwnerImage and createOwnerReport can look it up by i.
                        if (!createLayouts()) {
                            return;
                        }
                    }


                    // i is a position in _VisibleObjectKeys, not an owner key.
                    for (int i = 0; i < _VisibleObjectKeys.Length; i++) {

                        // Progress is reported before the cancel check, so the dialog still
                        // updates on the pass that stops the loop.
                        fireReportProgress(i, _VisibleObjectKeys.Length, DistrictManager.StringTable.Get("ReportProgressCreateOwnerReports"));
                        if (_ProgressCancelled) {
                            break;
                        }

                        //owner-htm
                        if (!createOwnerReport(i, out ErrorMessage)) {
                            return;
                        }


                        //owner-image
                        if (_ShowLayout) {
                            if (!createOwnerImage(i, out ErrorMessage)) {
                                return;
                            }
                        }


                        //owner-chart
                        if (_ShowOwnerDiagramms) {
                            // Unlike the two calls above, this one takes the owner key rather than
                            // the position.
                            if (!createOwnerChart(_VisibleObjectKeys[i], out ErrorMessage)) {
                                return;
                            }
                        }


                    }
                } else {
                    //Pdf Export

                    DirectoryInfo savePath = new DirectoryInfo(_SavePath);

                    if (!savePath.Exists) {
                        savePath.Create();
                    }

                    // The general report is named after the owner layer, with the characters
                    // matched by fileNameMask replaced.
                    string path2 = _SavePath + fileNameMask.Replace(((ProjectResource)_OwnerMapLayer.Layer).Name, "_") + ".pdf";

                    // A new PDF manager is made for each export and kept in a field so
                    // prm_ProgressStep can cancel it.
                    _ReportManager = new DistrictPdfReportManager(_OwnerMapLayer.Application.InternalApplication.DistrictFacade);

                    // Turns each report column key into its column index on the owner layer, in
                    // the same order as _ReportColumns.
                    int[] tableColumnIndex = new int[_ReportColumns.Length];
                    for (int j = 0; j < _ReportColumns.Length; j++) {
                        tableColumnIndex[j] = _OwnerMapLayer.Layer.Columns[_ReportColumns[j]].Index;
                    }
                    


                    // Each option that is switched off becomes a skip flag for the PDF manager, so
                    // the PDF leaves out the same sections the HTML report would.
                    List<string> toSkip = new List<string>();
                    if (!_ShowOwnerDiagramms)
                        toSkip.Add(DistrictPdfReportManager.ReportSkipOwnerDiagram);
                    if (!_ShowDiagramms)
                        toSkip.Add(DistrictPdfReportManager.ReportSkipAllOwnersDiagram);
                    if (!_ShowLayout)
                        toSkip.Add(DistrictPdfReportManager.ReportSkipMap);
                    if (!_ShowLocationInfo)
                        toSkip.Add(DistrictPdfReportManager.ReportSkipDriveTime);
                    

                    _ReportManager.CreateGeneralDistrictReport(_OwnerMapLayer, path2, tableColumnIndex, _LocationLayerKey, _LocationColumnKey, OwnerLocationColumnKey, toSkip.ToArray());

                    // The same base name without an extension is passed on for the per-owner
                    // reports.
                    path2 = _SavePath + fileNameMask.Replace(((ProjectResource)_OwnerMapLayer.Layer).Name, "_");
                    // Progress is forwarded only while the owner reports are made. Removing a new
                    // delegate instance works because delegates compare equal by target and
                    // method.
                    _ReportManager.ProgressStep += new DistrictPdfReportManager.ProgressEventHandler(prm_ProgressStep);
                    _ReportManager.CreateOwnerDistrictReports(_OwnerMapLayer, path2, tableColumnIndex, _LocationLayerKey, _LocationColumnKey, OwnerLocationColumnKey, toSkip.ToArray());
                    _ReportManager.ProgressStep -= new DistrictPdfReportManager.ProgressEventHandler(prm_ProgressStep);
                }

            } catch (TransactionCancelledException) {
                //just cancelled
            }
        }

        /// <summary>
        /// Passes PDF progress on to this class's listeners. If the user has cancelled in the
        /// meantime, it sets Cancelled on the PDF manager.
        /// </summary>
        void prm_ProgressStep(int Value, int Max, string Desc) {
            fireReportProgress(Value, Max, Desc);
            if (_ProgressCancelled) {
                _ReportManager.Cancelled = true;
            }
        }

        /// <summary>
        /// Execute does not reset this flag, so once true it stays true for later runs until a
        /// caller sets it back.
        /// </summary>
        public bool ProgressCancelled {
            get { return _ProgressCancelled; }
            set { _ProgressCancelled = value; }
        }

        void wizard_CancelClicked(object sender, EventArgs e) {
            _ProgressCancelled = true;
        }


        /// <summary>
        /// Raises ProgressStep only when a listener is attached.
        /// </summary>
        private void fireReportProgress(int i, int p, string s) {
            if (ProgressStep != null) {
                ProgressStep(i, p, s);
            }
        }
               

        /// <summary>
        /// Saves chart1.png for one owner. It also saves chart2.png when a location can be matched
        /// to the owner. Any exception is turned into a false result with an error key.
        /// </summary>
        private bool createOwnerChart(int objectKey, out string error) {
            error = "";
            try {
                double max = 0;


                

                DataTable dt = null;
                Infragistics.Win.UltraWinChart.UltraChart oChart = null;

                // The number of report columns picks the chart type. One, two or more than eight
                // columns give a bar chart. Three to eight columns give a radar chart, so five
                // columns produce a radar chart.
                if ((_ReportColumns.Length < 3) || (_ReportColumns.Length > 8)) {
                    //Balkendiagramm für 1, 2 und mehr als 8 Columns

                    dt = GetOwnerBarTable(objectKey, out max);
                    oChart = ChartBuilder.GetOwnerColumnChart(max, _ForeColor, _BackColor);

                    // A single column gets its own spacing on the 3D column chart.
                    if (_ReportColumns.Length == 1) {
                        ((Infragistics.UltraChart.Resources.Appearance.ColumnChart3DAppearance)oChart.ColumnChart).ColumnSpacing = 1;
                    }

                } else {
                    //ansonsten Radar

                    dt = GetRadarTable(objectKey, out max);
                    oChart = ChartBuilder.GetRadarChart(max, _ForeColor, _BackColor);
                }


                // Size, data binding and refresh are applied before DrawToBitmap, so the bitmap
                // captures the chart with its data.
                oChart.Size = _OwnerDiagramPixelSize;
                oChart.DataSource = dt;
                oChart.DataBind();
                oChart.Refresh();

                Bitmap pic = new Bitmap(_OwnerDiagramPixelSize.Width, _OwnerDiagramPixelSize.Height);
                oChart.DrawToBitmap(pic, new Rectangle(0, 0, _OwnerDiagramPixelSize.Width, _OwnerDiagramPixelSize.Height));

                // Saved into the owner's folder, which createOwnerReport has already created.
                pic.Save(_SavePath + "region_" + objectKey + Path.DirectorySeparatorChar + "chart1.png", ImageFormat.Png);
                oChart.Dispose();
                

                // The drive-time chart needs both a location layer and the location option.
                if ((_LocationLayerKey != "") && (_ShowLocationInfo)) {

                    Layer locationLayer = ((ProjectResource)_OwnerMapLayer.Layer).Project.Layers[_LocationLayerKey];

                    // The location row is the one whose location column has the same formatted
                    // text as the owner's location column. FindValue returns -1 when there is no
                    // match.
                    int locationIndex = locationLayer.FindValue(locationLayer.Columns[_LocationColumnKey].Index, _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(objectKey), _OwnerMapLayer.Layer.Columns[_OwnerLocationColumnKey].Index));
                    if (locationIndex != -1) {

                        Layer ownerLayer = _OwnerMapLayer.Layer.MemberLayer;
                        // The first point of the first part of the location's geometry is taken as
                        // its position.
                        Point point = locationLayer.GetGeoObjectCoordinates(locationIndex)[0][0];
                        // Despite the local name, this is the member layer. The key of the member
                        // polygon at the location point becomes the centre for the distance chart.
                        int locationKey = ownerLayer.GetPolygonKeyAt(point);


                        CreateValueInRadiusChart(objectKey, locationKey);

                    }

                }


                return true;
            } catch {
                error = "ReportWizardOwnerChartException";

            }
            return false;

        }


        /// <summary>
        /// Draws the distance chart from _DistrictLayer into a white bitmap. It adds percentage
        /// labels on both axes, a centred caption and a legend box with the axis texts, and saves
        /// the result as chart2.png in the owner's folder.
        /// </summary>
        private void CreateValueInRadiusChart(int objectKey, int centerObjectKey) {
            Bitmap pic = new Bitmap(_OwnerDiagramPixelSize.Width, _OwnerDiagramPixelSize.Height, PixelFormat.Format24bppRgb);

            // The inner chart is 37 px narrower and 140 px shorter than the whole image, so
            // 400×300 gives a 363×160 chart area.
            Size rendSize = new Size(_OwnerDiagramPixelSize.Width - 37, _OwnerDiagramPixelSize.Height - 140);

            // The fill colour lightens the foreground colour by mapping each channel from 0..255
            // into 105..255. For example, R=0 becomes 105, R=128 becomes 105+75=180, and R=255
            // stays 255.
            Bitmap renderBm = _DistrictLayer.CreateDistanceChart(objectKey, centerObjectKey, rendSize, Color.White, Color.FromArgb(105 + (150 * _ForeColor.R) / 255, 105 + (150 * _ForeColor.G) / 255, 105 + (150 * _ForeColor.B) / 255));
            Graphics g = Graphics.FromImage(pic);

            g.Clear(Color.White);

            // The chart sits 25 px from the left and 40 px from the top. Every label position
            // below is measured from this origin and from the returned bitmap's size.
            g.DrawImage(renderBm, new Point(25, 40));

            // The y-axis labels run from 100% at the top to 0% at the bottom. The middle three are
            // moved up by 7 px, half their 14 px height, so they centre on the quarter lines.
            g.DrawString("100%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(0, 40, renderBm.Width, 14));
            g.DrawString("75%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(0, 40 + (renderBm.Height * 0.25f) - 7, renderBm.Width, 14));
            g.DrawString("50%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(0, 40 + (renderBm.Height * 0.5f) - 7, renderBm.Width, 14));
            g.DrawString("25%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(0, 40 + (renderBm.Height * 0.75f) - 7, renderBm.Width, 14));
            g.DrawString("0%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(0, 40 + renderBm.Height - 14, renderBm.Width, 14));

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            // The caption sits 2 px below the chart and is centred over the chart's width.
            g.DrawString(DistrictManager.StringTable.Get("ReportPotInRad"), new System.Drawing.Font("Microsoft Sans Serif", 7.8f), Brushes.Black, new RectangleF(25, 40 + renderBm.Height + 2, renderBm.Width, 14), sf);


            sf.Alignment = StringAlignment.Near;
            // The x-axis labels share the caption's row: 0% is aligned to the left edge and 100%
            // to the right.
            g.DrawString("0%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(25, 40 + renderBm.Height, renderBm.Width, 14), sf);
            sf.Alignment = StringAlignment.Far;
            g.DrawString("100%", new System.Drawing.Font("Microsoft Sans Serif", 7.0f), Brushes.Black, new RectangleF(25, 40 + renderBm.Height, renderBm.Width, 14), sf);


            Brush b = new SolidBrush(Color.FromArgb(255, 252, 246));
            // The legend box starts 81 px above the bottom edge and is 48 px high. With a 300 px
            // image and a 160 px chart, it spans 219..267, just below the caption.
            g.FillRectangle(b, new Rectangle(25, pic.Height - 81, renderBm.Width, 48));
            g.DrawRectangle(Pens.DarkBlue, new Rectangle(25, pic.Height - 81, renderBm.Width, 48));

            // The two axis texts sit inside the box at 5 px and 25 px below its top edge.
            g.DrawString(DistrictManager.StringTable.Get("ReportXAxisText"), new System.Drawing.Font("Microsoft Sans Serif", 7.8f), Brushes.Black, new RectangleF(30, pic.Height - 76, renderBm.Width - 10, 14));
            g.DrawString(DistrictManager.StringTable.Get("ReportYAxisText"), new System.Drawing.Font("Microsoft Sans Serif", 7.8f), Brushes.Black, new RectangleF(30, pic.Height - 56, renderBm.Width - 10, 14));

            sf.Dispose();
            b.Dispose();
            g.Dispose();
            renderBm.Dispose();

            pic.Save(_SavePath + "region_" + objectKey + Path.DirectorySeparatorChar + "chart2.png", ImageFormat.Png);
            pic.Dispose();
        }

        /// <summary>
        /// Builds the radar table. It has one double column per report column plus a RowName
        /// column, and two rows: the target row, with every value at 100, followed by the current
        /// row, with the owner value as a percentage of its target.
        /// </summary>
        private DataTable GetRadarTable(int objectKey, out double max) {
            DataTable dt = new DataTable();
            // The scale starts at 110 and only grows. An owner at 150 against a target of 100
            // gives 150%, which raises max to 150.
            max = 110;
            List<string> ColumnNames = new List<string>();

            for (int i = 0; i < _ReportColumns.Length; i++) {
                string columnName = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Name;
                string preferredColumnName = columnName;

                //dublette Columnnamen unterbinden
                int j = 0;
                // Repeated column names get a counter, so two columns named "Sales" become "Sales"
                // and "Sales (1)", because DataTable column names must be unique.
                while (ColumnNames.Contains(preferredColumnName)) {
                    j++;
                    preferredColumnName = columnName + " (" + j + ")";
                }

                dt.Columns.Add(new DataColumn(preferredColumnName, typeof(double)));
                ColumnNames.Add(preferredColumnName);
            }
            dt.Columns.Add(new DataColumn("RowName", typeof(string)));
            object[] currentValues = new object[_ReportColumns.Length + 1];
            object[] targetValues = new object[_ReportColumns.Length + 1];

            for (int i = 0; i < _ReportColumns.Length; i++) {

                // Both values are converted to double before dividing, so an owner value of 80
                // against a target of 100 gives 80.
                currentValues[i] = ((double)_DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(objectKey), i] / (double)_DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(objectKey), i]) * 100;
                if (max < (double)currentValues[i]) {
                    max = (double)currentValues[i];
                }
                targetValues[i] = 100;
            }

            currentValues[_ReportColumns.Length] = DistrictManager.StringTable.Get("ReportChartLegendTextCurrentValue");
            targetValues[_ReportColumns.Length] = DistrictManager.StringTable.Get("ReportChartLegendTextTargetValue");

            dt.Rows.Add(targetValues);
            dt.Rows.Add(currentValues);


            return dt;
        }

        /// <summary>
        /// Builds the bar table with one row per report column: the target percentage, which is
        /// always 100, the owner's percentage of target, and the column name. A zero target gives a
        /// current value of zero.
        /// </summary>
        private DataTable GetOwnerBarTable(int objectKey, out double max) {
            DataTable dt = new DataTable();
            max = 110;
            dt.Columns.Add(new DataColumn(DistrictManager.StringTable.Get("ReportChartLegendTextTargetValue"), typeof(double)));
            dt.Columns.Add(new DataColumn(DistrictManager.StringTable.Get("ReportChartLegendTextCurrentValue"), typeof(double)));
            dt.Columns.Add(new DataColumn("RowName", typeof(string)));

            for (int j = 0; j < _ReportColumns.Length; j++) {
                object[] row = new object[3];
                row[0] = 100;
                if (_DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(objectKey), j] != 0) {
                    row[1] = (_DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(objectKey), j] / _DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(objectKey), j]) * 100;
                } else {
                    row[1] = Decimal.Zero;
                }
                // The scale starts at 110 and grows to the largest owner percentage. For example,
                // 90 leaves it at 110 and 130 raises it to 130.
                if (max < (double)(decimal)row[1]) {
                    max = (double)(decimal)row[1];
                }
                row[2] = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[j]].Name;
                dt.Rows.Add(row);
            }

            return dt;
        }

        /// <summary>
        /// Draws the overview composite chart into chart.png. Layer 0 holds each visible owner's
        /// percentages and layer 1 holds the grey 100% reference series.
        /// </summary>
        private bool createIndexChart(out string error) {
            error = "";

            try {

                double max = 0, interval = 0;
                
                Infragistics.UltraChart.Resources.Appearance.NumericSeries[] values = GetAllValues(out max, out interval);
                //Interval auf das nächste 10er-Segment runden

                interval = Math.Ceiling(interval / 10) * 10 + 10;

                Infragistics.Win.UltraWinChart.UltraChart oChart = ChartBuilder.GetOverviewCompositChart(max, interval);

                oChart.Size = _DiagramPixelSize;

                oChart.CompositeChart.ChartLayers[0].Series.AddRange(values);

                values = Get100s();
                oChart.CompositeChart.ChartLayers[1].Series.AddRange(values);

                Bitmap pic = new Bitmap(_DiagramPixelSize.Width, _DiagramPixelSize.Height);
                oChart.DrawToBitmap(pic, new Rectangle(0, 0, _DiagramPixelSize.Width, _DiagramPixelSize.Height));

                pic.Save(_SavePath + "chart.png", ImageFormat.Png);
                oChart.Dispose();
                
                return true;
            } catch {
                error = "ReportWizardIndexChartException";
            }
            return false;
        }



        /// <summary>
        /// Builds one series per visible owner, walking _VisibleObjectKeys backwards just as the
        /// index page lists the owners. Each series has one point per report column, holding the
        /// owner value as a percentage of its target.
        /// </summary>
        private Infragistics.UltraChart.Resources.Appearance.NumericSeries[] GetAllValues(out double max, out double interval) {
            max = 110;
            interval = 0;
            List<Infragistics.UltraChart.Resources.Appearance.NumericSeries> allValues = new List<Infragistics.UltraChart.Resources.Appearance.NumericSeries>();


            for (int i = _VisibleObjectKeys.Length - 1; i >= 0; i--) {

                Infragistics.UltraChart.Resources.Appearance.NumericSeries NS = new Infragistics.UltraChart.Resources.Appearance.NumericSeries();
                NS.Label = _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), _OwnerMapLayer.Layer.IdColumn.Index);
                for (int j = 0; j < _ReportColumns.Length; j++) {
                    double max2 = ((double)_DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j] / (double)_DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j]) * 100;
                    // Only NaN, which 0/0 produces, is replaced by 0.
                    if (Double.IsNaN(max2)) {
                        max2 = 0;
                    }

                    // interval ends up as the largest absolute distance from 100 over all owners
                    // and columns. It feeds the axis rounding in createIndexChart.
                    interval = Math.Max(interval, Math.Abs(100d - max2));

                    Infragistics.UltraChart.Resources.Appearance.NumericDataPoint dp = new Infragistics.UltraChart.Resources.Appearance.NumericDataPoint(max2, "", false);
                    Infragistics.UltraChart.Resources.Appearance.PaintElement pe = new Infragistics.UltraChart.Resources.Appearance.PaintElement();
                    pe.FillOpacity = 175;
                    // The colour depends on d = value − 100. d above 20 gives blue, above 10 light
                    // blue, above −10 green, above −20 orange, and anything lower red. A value of
                    // 115 (d=15) is light blue, and a value of exactly 90 (d=−10) is orange, not
                    // green.
                    if (max2 - 100 > 20) {
                        pe.Fill = Color.Blue;
                    } else if (max2 - 100 > 10) {
                        pe.Fill = Color.LightBlue;
                    } else if (max2 - 100 > -10) {
                        pe.Fill = Color.Green;
                    } else if (max2 - 100 > -20) {
                        pe.Fill = Color.Orange;
                    } else {
                        pe.Fill = Color.Red;
                    }

                    dp.PE = pe;
                    NS.Points.Add(dp);

                    //Max der Abweichung ermitteln
                    if (max < max2) {
                        max = max2;
                    }
                }
                allValues.Add(NS);
            }

            return allValues.ToArray();
        }

        /// <summary>
        /// Returns one single-point grey series at 100 for every owner and column pair. With 4
        /// owners and 3 columns that is 12 series, one for each data point in the value layer.
        /// </summary>
        private Infragistics.UltraChart.Resources.Appearance.NumericSeries[] Get100s() {
            List<Infragistics.UltraChart.Resources.Appearance.NumericSeries> all100s = new List<Infragistics.UltraChart.Resources.Appearance.NumericSeries>();


            for (int i = 0; i < _VisibleObjectKeys.Length * _ReportColumns.Length; i++) {

                Infragistics.UltraChart.Resources.Appearance.NumericSeries NS = new Infragistics.UltraChart.Resources.Appearance.NumericSeries();
                Infragistics.UltraChart.Resources.Appearance.NumericDataPoint dp = new Infragistics.UltraChart.Resources.Appearance.NumericDataPoint(100, "", false);

                Infragistics.UltraChart.Resources.Appearance.PaintElement pe = new Infragistics.UltraChart.Resources.Appearance.PaintElement();
                pe.ElementType = Infragistics.UltraChart.Shared.Styles.PaintElementType.SolidFill;
                pe.Fill = Color.Gray;
                pe.Stroke = Color.Gray;
                pe.StrokeWidth = 2;

                dp.PE = pe;
                NS.Points.Add(dp);

                all100s.Add(NS);
            }


            return all100s.ToArray();
        }

        /// <summary>
        /// Closes every layout that createLayouts opened in the project and empties the list. The
        /// class itself calls it only indirectly, at the start of createLayouts.
        /// </summary>
        public void CleanUpLayouts() {
            if (_CreatedLayouts.Count > 0) {
                foreach (Layout l in _CreatedLayouts) {
                    l.Project.CloseResource(l);
                }
                _CreatedLayouts.Clear();
            }
        }

        /// <summary>
        /// Layouts left over from an earlier run are closed first, so _CreatedLayouts holds only
        /// layouts for the current _VisibleObjectKeys.
        /// </summary>
        private bool createLayouts() {
            if (_CreatedLayouts.Count > 0) {
                foreach (Layout l in _CreatedLayouts) {
                    l.Project.CloseResource(l);
                }
                _CreatedLayouts.Clear();
            }

            try {
                for (int i = 0; i < _VisibleObjectKeys.Length; i++) {
                    fireReportProgress(i, _VisibleObjectKeys.Length, DistrictManager.StringTable.Get("ReportProgressCreateOwnerMaps"));

                    // The layout is placed in the same project folder as the start layout.
                    // GetNewLayout also points _TargetMap at the new map, which the next copy
                    // depends on.
                    Layout ll = GetNewLayout(i, _StartLayout.Folder);
                    if (ll != null) {

                        ((MapElement)_OwnerMapLayer).Map.CopyRegionTo(((MapElement)_OwnerMapLayer).Key, _OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), _TargetMap);
                        _CreatedLayouts.Add(ll);
                    }

                    // On cancel, the layouts made so far stay in the list until CleanUpLayouts or
                    // the next createLayouts closes them.
                    if (_ProgressCancelled) {
                        return false;
                    }

                }
                return true;
            } catch (TransactionCancelledException) {
                return false;
            }
        }

        /// <summary>
        /// The number passed in is the visible position, not an owner key, and the project turns it
        /// into a unique resource name. The new map takes its rectangle on the page, brush, pen,
        /// shadow, rotation and tilt from the owner map, so each owner image is drawn like the
        /// overview.
        /// </summary>
        private Layout GetNewLayout(int objectKey, ProjectFolder pf) {
            // Position 3, for example, asks the project for a layout name based on "3" and gets a
            // variant of it that is not yet in use.
            string name = ((ProjectResource)_OwnerMapLayer.Layer).Project.GetUniqueResourceName(objectKey.ToString(), ProjectResourceType.Layout);
            Layout l = ((ProjectResource)_OwnerMapLayer.Layer).Project.NewLayout(name, pf);
            ((ProjectResource)_OwnerMapLayer.Layer).Project.LoadResource(l);
            // The page size matches the start layout, so each owner map has the overview's
            // proportions.
            l.Size = _StartLayout.Size;

            // The page rectangle: Map.Rectangle of a map shown in map-only mode is the window's.
            _TargetMap = l.AddMap(((MapElement)_OwnerMapLayer).Map.InternalLayoutElement.Rectangle);


            // Brush, pen and shadow are cloned, so later changes to one map do not reach the
            // other.
            _TargetMap.Brush = (RgBrush)((MapElement)_OwnerMapLayer).Map.Brush.Clone();
            _TargetMap.Pen = (RgPen)((MapElement)_OwnerMapLayer).Map.Pen.Clone();
            _TargetMap.Shadow = (RgShadow)((MapElement)_OwnerMapLayer).Map.Shadow.Clone();
            _TargetMap.RotationAngle = ((MapElement)_OwnerMapLayer).Map.RotationAngle;
            _TargetMap.TiltAngle = ((MapElement)_OwnerMapLayer).Map.TiltAngle;
            _TargetMap.TiltAxisAngle = ((MapElement)_OwnerMapLayer).Map.TiltAxisAngle; 

            return l;
        }

        /// <summary>
        /// ownerIndex is a position and selects both the layout and the owner key. The PNG goes
        /// into the folder that createOwnerReport created, at _LayoutPixelSize and 96 dpi.
        /// </summary>
        private bool createOwnerImage(int ownerIndex, out string ErrorMessage) {
            Layout l = _CreatedLayouts[ownerIndex];
            int ownerKey = _VisibleObjectKeys[ownerIndex];
            FileStream writer = null;

            try {
                writer = new FileStream(_SavePath + "region_" + ownerKey + @"\map.png", FileMode.Create, FileAccess.Write);
                l.SaveToPng(writer, _LayoutPixelSize.Width, _LayoutPixelSize.Height, 96f, 96f, false);
                writer.Flush();
                writer.Close();
                writer = null;

            } catch {
                ErrorMessage = "ReportWizardHtmlImageException";
                return false;
            }

            ErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Writes region_&lt;key&gt;/index.html for the owner at this position. The page holds the
        /// title, the owner map with a clickable image map, the charts, the owner statistics, a
        /// table of target against owner values, one detail section per member and a footer.
        /// </summary>
        private bool createOwnerReport(int visibleOwnerIndex, out string ErrorMessage) {
            int ownerKey = _VisibleObjectKeys[visibleOwnerIndex];
            StreamWriter writer = null;
            
            LayoutDisplayContext ldc = null;
            if (_ShowLayout) {
                // Pairs the layout's logical extent with the PNG's pixel extent, so the image map
                // converts layout coordinates into pixel positions on map.png.
                RECTANGLE rcLog = new RECTANGLE(0, _CreatedLayouts[visibleOwnerIndex].Size.Height, _CreatedLayouts[visibleOwnerIndex].Size.Width, 0);
                RECTANGLE rcPhy = new RECTANGLE(0, 0, _LayoutPixelSize.Width, _LayoutPixelSize.Height);
                ldc = new LayoutDisplayContext();
                ldc.Init(rcLog, rcPhy, 1.0f);
            }


            ErrorMessage = "";
            try {
                string path = _SavePath + "region_" + ownerKey + @"\index.html";
                FileInfo f = new FileInfo(path);

                // Creates the owner's folder. The image and chart steps that follow in Execute
                // rely on it existing.
                if (!f.Directory.Exists) {
                    f.Directory.Create();
                }
                f = null;

                writer = new StreamWriter(_SavePath + "region_" + ownerKey + @"\index.html", false, Encoding.UTF8);

                writer.WriteLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN""");
                writer.WriteLine(@"    ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
                writer.WriteLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
                writer.WriteLine(@"  <head>");
                writer.WriteLine(@"    <title>");
                writer.WriteLine(HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportOwner") + " " + _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), _OwnerMapLayer.Layer.IdColumn.Index).Replace(@"€", @"&euro;")));
                writer.WriteLine(@"    </title>");
                writer.WriteLine(@"    <meta name=""Generator"" content=""SymeLor GeoMarketing RegioGraph Report Generator"" />");
                writer.WriteLine(@"    <meta http-equiv=""Content-Type"" content=""text/html; charset=" + Encoding.UTF8.WebName + @""" />");
                writer.WriteLine(@"    <link rel=""stylesheet"" href=""../report.css"" type=""text/css"" />");
                writer.WriteLine(@"  </head>");
                writer.WriteLine(@"  <body>");
                writer.WriteLine(@"    <div id=""hintergrund"">");
                writer.WriteLine(@"      <h1>");
                writer.WriteLine(@"        <a name=""top"">");
                // HtmlEncode escapes the markup characters. The euro sign is then swapped for its
                // named entity.
                writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportCaption", _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), _OwnerMapLayer.Layer.IdColumn.Index)).Replace(@"€", @"&euro;")));
                writer.WriteLine(@"        </a>");
                writer.WriteLine(@"      </h1>");
                writer.WriteLine(@"      <div id=""Graphics"">");

                if (_ShowLayout) {
                    writer.WriteLine(@"        <span id=""map"">");
                    writer.WriteLine(@"          <img src=""map.png"" usemap=""#imgMap"" border=""0"" alt=""map"" />");
                    // The first element of each owner layout is the map that GetNewLayout added.
                    Map tMap = ((Map)_CreatedLayouts[visibleOwnerIndex].Element(0));
                    MapLayer tMLayer = null;
                    // Finds the member layer among the copied map's layers. If several match, the
                    // last one is used.
                    for (int i = 0; i < tMap.MapLayers.Count; i++) {
                        if (tMap.MapLayers[i].Layer.Key == _OwnerMapLayer.Layer.MemberLayer.Key) {
                            tMLayer = tMap.MapLayers[i];
                        }
                    }
                    if (tMLayer != null) {

                        // Writes the image map areas, each linking to "#id_<member key>", and
                        // returns the keys of the members drawn. Only those members get detail
                        // sections further down.
                        _VisibleMemberKeys = tMLayer.CreateHTMLImageMap(writer, "imgMap", ldc, new string[] { _OwnerMapLayer.Layer.MemberLayer.IdColumn.Key }, new string[] { "" }, new string[] { "" }, true, int.MinValue.ToString(), "#id_{KEY}", true, "_self");
                    }
                    writer.WriteLine(@"        </span>");
                    writer.WriteLine(@"      </div>");
                    writer.WriteLine(@"      <br />");
                    writer.WriteLine(@"      <span class=""caption_map"">" + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportCaptionMap")).Replace(@"€", @"&euro;") + "</span>");
                    writer.WriteLine(@"      <br />");
                    writer.WriteLine(@"      <br />");
                    writer.WriteLine(@"      <br />");
                } else {
                    // Without a map, every member assigned to the owner is listed.
                    _VisibleMemberKeys = _OwnerMapLayer.Layer.GetMemberKeys(ownerKey);
                }
                
                if (_ShowOwnerDiagramms) {
                    writer.WriteLine(@"      <div id=""chart_one"">");
                    writer.WriteLine(@"        <img src=""chart1.png"" border=""0"" alt=""chart1"" />");
                    writer.WriteLine(@"      </div>");
                    writer.WriteLine(@"      <br />");
                    writer.WriteLine(@"      <span class=""caption_chart"">" + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportCaptionValues")).Replace(@"€", @"&euro;") + "</span>");

                    

                    // The same location lookup as in createOwnerChart decides whether chart2
                    // exists. The image tag is written only when that lookup succeeds, so it never
                    // points at a missing file.
                    if ((_LocationLayerKey != "") && (_ShowLocationInfo)) {

                        Layer locationLayer = ((ProjectResource)_OwnerMapLayer.Layer).Project.Layers[_LocationLayerKey];

                        int locationIndex = locationLayer.FindValue(locationLayer.Columns[_LocationColumnKey].Index, _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), _OwnerMapLayer.Layer.Columns[_OwnerLocationColumnKey].Index));
                        if (locationIndex != -1) {
                            writer.WriteLine(@"      <div id=""chart_two"">");
                            writer.WriteLine(@"        <img src=""chart2.png"" border=""0"" alt=""chart2"" />");
                            writer.WriteLine(@"      </div>");
                            writer.WriteLine(@"      <br />");
                            writer.WriteLine(@"      <span class=""caption_chart"">" + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportCaptionDriveTime")).Replace(@"€", @"&euro;") + "</span>");
                        } 
                        
                        
                    }
                }

               


                writer.WriteLine(@"      <h2>");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerStatistics")).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </h2>");
                

                // More than one component makes the page say the owner has that many parts, for
                // example 3. Otherwise the owner is described as contiguous.
                int con = _DistrictStats.ComponentCounts[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey)];
                if (con > 1) {
                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerHasParts", con.ToString())).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");
                } else {
                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerIsContiguous")).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");
                }

                writer.WriteLine(@"      <p>");
                // The area comes from the layer's geometry and is followed by the display distance
                // unit and a squared sign.
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerArea", _OwnerMapLayer.Layer.GetGeoArea(_OwnerMapLayer.Layer.GetObjectIndex(ownerKey)).ToString("N2") + " " + DistrictTools.GetDistanceUnitString(_StartLayout.Application.Settings.DistanceDisplayUnits) + "²")).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </p>");

                int ownerIndex = _OwnerMapLayer.Layer.GetObjectIndex(ownerKey);
                // The member count here is taken from the layer, whereas the index page takes it
                // from _DistrictStats.
                int memberCount = _OwnerMapLayer.Layer.GetMemberCount(ownerIndex);

                writer.WriteLine(@"      <p>");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportMemberCount", memberCount).Replace(@"€", @"&euro;")));
                writer.WriteLine(@"      </p>");


                if (_ShowLocationInfo) {
                    InsertLocationInfo(writer, _OwnerMapLayer.Layer.GetObjectIndex(ownerKey));
                }

                writer.WriteLine("      <table>");
                writer.WriteLine("        <tr>");
                writer.WriteLine("          <td>");
                writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionColumnName")).Replace(@"€", @"&euro;"));
                writer.WriteLine("          </td>");
                writer.WriteLine("          <td>");
                writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionTargetValue")).Replace(@"€", @"&euro;"));
                writer.WriteLine("          </td>");
                writer.WriteLine("          <td>");
                writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionOwnerValue")).Replace(@"€", @"&euro;"));
                writer.WriteLine("          </td>");
                writer.WriteLine("          <td>");
                writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionOwnerDev")).Replace(@"€", @"&euro;"));
                writer.WriteLine("          </td>");
                writer.WriteLine("        </tr>");

                for (int i = 0; i < _ReportColumns.Length; i++) {

                    // Fires again with the same owner position, so the progress dialog keeps
                    // updating while long tables are written.
                    fireReportProgress(visibleOwnerIndex, _VisibleObjectKeys.Length, DistrictManager.StringTable.Get("ReportProgressCreateOwnerReports"));


                    string prefix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Prefix;
                    string suffix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Suffix;
                    int decimalplaces = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].DecimalPlaces;
                    writer.WriteLine("        <tr>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Name).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + _DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), i].ToString("N" + decimalplaces) + " " + suffix).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + _DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), i].ToString("N" + decimalplaces) + " " + suffix).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");

                    if (_DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), i] != 0) {
                        // The deviation is the owner value as a percentage of target, minus 100.
                        // Owner 120 against target 100 prints 20.00 % with two decimal places. A
                        // zero target prints "-".
                        writer.WriteLine(@"            " + (((_DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), i] / _DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(ownerKey), i]) * 100) - 100).ToString("N" + decimalplaces) + " %");
                    } else {
                        writer.WriteLine(@"            -");
                    }
                    writer.WriteLine("          </td>");
                    writer.WriteLine("        </tr>");
                }
                writer.WriteLine("      </table>");

                writer.WriteLine(@"      <h2>");
                writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportOwnerDetails")).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </h2>");


                ((ProjectResource)_OwnerMapLayer.Layer.MemberLayer).StartTransaction(null);
                for (int j = 0; j < _VisibleMemberKeys.Length; j++) {
                    writer.WriteLine(@"      <h3>");
                    // These anchor names are the targets of the "#id_{KEY}" links in the owner
                    // page's image map.
                    writer.WriteLine(@"        <a name=""id_" + _VisibleMemberKeys[j] + @""">");
                    writer.WriteLine(HttpUtility.HtmlEncode("          " + _OwnerMapLayer.Layer.MemberLayer.GetFormattedValue(_OwnerMapLayer.Layer.MemberLayer.GetObjectIndex(_VisibleMemberKeys[j]), _OwnerMapLayer.Layer.MemberLayer.IdColumn.Index)));
                    writer.WriteLine(@"        </a>");
                    writer.WriteLine(@"      </h3>");


                    writer.WriteLine("      <table>");
                    writer.WriteLine("        <tr>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionColumnName")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionMemberValue")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          </tr>");
                    for (int i = 0; i < _ReportColumns.Length; i++) {
                        string prefix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Prefix;
                        string suffix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Suffix;
                        writer.WriteLine("        <tr>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]]).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + _OwnerMapLayer.Layer.MemberLayer.GetFormattedValue(_OwnerMapLayer.Layer.MemberLayer.GetObjectIndex(_VisibleMemberKeys[j]), _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Index) + " " + suffix).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("        </tr>");
                    }
                    writer.WriteLine("      </table>");

                    writer.WriteLine(@"      <br />");
                    writer.WriteLine(@"      <div class=""details"">");
                    writer.WriteLine("        <a href=\"#top\">" + DistrictManager.StringTable.Get("ReportTop") + "</a>");
                    writer.WriteLine(@"      </div>");

                }
                ((ProjectResource)_OwnerMapLayer.Layer.MemberLayer).CommitTransaction();

                // The footer shows today's short date and the Windows user name through the
                // ReportCreated text.
                DateTime dt = DateTime.Now;
                string s1 = dt.ToShortDateString();
                string s2 = SystemInformation.UserName;

                writer.WriteLine(@"      <div id=""date"">");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportCreated", s1, s2)).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </div>");
                writer.WriteLine(@"    </div>");
                writer.WriteLine(@"  </body>");
                writer.WriteLine(@"</html>");
                writer.Flush();
                writer.Close();
                writer = null;

            } catch (TransactionCancelledException) {
                ErrorMessage = "Cancelled";
                return false;
            } catch {
                ErrorMessage = "ExportWizardHtmlIndexPageException";
                return false;
            } 
            finally {
                if (writer != null) {
                    try {
                        writer.Close();
                    } catch { }
                    writer = null;
                }
            }
        

            return true;
        }

        private bool createStylesheet(out string ErrorMessage) {
            StreamWriter writer = null;
            ErrorMessage = "";

            try {
                writer = new StreamWriter(_SavePath + "report.css", false, Encoding.UTF8);
                writer.WriteLine(@"#hintergrund {");
                writer.WriteLine(@"	position: absolute;");
                // The page box is centred by shifting its left edge to 50% and then pulling it
                // back with a negative margin.
                writer.WriteLine(@"	left: 50%;");
                writer.WriteLine(@"	width: 600px;");
                writer.WriteLine(@"	margin-left: -328px;");
                writer.WriteLine(@"	border: 1px solid #FF9900;");
                writer.WriteLine(@"	padding-top: 0px;");
                writer.WriteLine(@"	padding-bottom: 0px;");
                writer.WriteLine(@"	padding-left: 0px;");
                writer.WriteLine(@"	padding-right: 0px;");
                writer.WriteLine(@"	background-color:#ffffff;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"body {");
                writer.WriteLine(@"	font-family: Verdana, Arial, Helvetica, sans-serif; ");
                writer.WriteLine(@"	font-size: 11px; ");
                writer.WriteLine(@"	font-style: normal; ");
                writer.WriteLine(@"	font-weight: normal; ");
                writer.WriteLine(@"	text-decoration: none; ");
                writer.WriteLine(@"	color: black;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"p {");
                writer.WriteLine(@"	margin-bottom : 15px;");
                writer.WriteLine(@"	margin-top: 0px;");
                writer.WriteLine(@"	padding-left: 20px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h1 {");
                writer.WriteLine(@"	font-family: Verdana, Arial, Helvetica, sans-serif;");
                writer.WriteLine(@"	font-size: 24px;");
                writer.WriteLine(@"	font-weight: bold;");
                writer.WriteLine(@"	color: rgb(255,153,0);");
                writer.WriteLine(@"	text-align: center;");
                writer.WriteLine(@"	padding-top: 20px;");
                writer.WriteLine(@"	padding-bottom: 20px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h1 a:link {");
                writer.WriteLine(@"	text-decoration: none; ");
                writer.WriteLine(@"	color: rgb(255,153,0);");
                writer.WriteLine(@"}");
                writer.WriteLine(@"h1 a:visited {");
                writer.WriteLine(@"	text-decoration: underline; ");
                writer.WriteLine(@"	color: rgb(255,153,0);");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h1 a:hover {");
                writer.WriteLine(@"	text-decoration: underline; ");
                writer.WriteLine(@"	font-weight: bold;");
                writer.WriteLine(@"	color: #666666;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h2 {  ");
                writer.WriteLine(@"	font-family: Verdana, Arial, Helvetica, sans-serif; ");
                writer.WriteLine(@"	font-size: 20px; ");
                writer.WriteLine(@"	font-weight: bold; ");
                writer.WriteLine(@"	color: rgb(255,153,0);");
                writer.WriteLine(@"	padding-left: 20px;");
                writer.WriteLine(@"	padding-top: 20px;");
                writer.WriteLine(@"	margin-bottom: 10px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h3 {  ");
                writer.WriteLine(@"	font-family: Verdana, Arial, Helvetica, sans-serif; ");
                writer.WriteLine(@"	font-size: 18px; ");
                writer.WriteLine(@"	font-style: normal; ");
                writer.WriteLine(@"	font-weight: bolder; ");
                writer.WriteLine(@"	color: rgb(255,153,0);");
                writer.WriteLine(@"	margin-top: 35px;");
                writer.WriteLine(@"	margin-bottom: 15px;");
                writer.WriteLine(@"	padding-left: 20px;");
                writer.WriteLine(@"");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"table {");
                writer.WriteLine(@" 	width: 550px;");
                writer.WriteLine(@" 	margin-left: 20px;");
                writer.WriteLine(@"	margin-right: 20px;");
                writer.WriteLine(@"	margin-bottom: 10px;");
                writer.WriteLine(@"	border: solid;");
                writer.WriteLine(@"	border-width: 1px;");
                writer.WriteLine(@"	border-color: rgb(255,153,0);");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"td {");
                writer.WriteLine(@"	color: #000000;");
                writer.WriteLine(@"	background-color: rgb(255,243,231);");
                writer.WriteLine(@"	text-align: center;");
                writer.WriteLine(@"	padding: 5px;");
                writer.WriteLine(@"	width: auto;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"td.num {  ");
                writer.WriteLine(@"	text-align: right");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"td.str {");
                writer.WriteLine(@"	text-align: left");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"/* graphics: div around both pictures. map: span around map picture. chart1: span around chart picture 1 : chart1: span around chart picture 2*/");
                writer.WriteLine(@"#graphics { ");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"#map { ");
                writer.WriteLine(@"	border: none;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"#chart_one { ");
                writer.WriteLine(@"	border: none;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"#chart_two { }");
                writer.WriteLine(@"");
                writer.WriteLine(@"#histogram { ");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".caption_map {");
                writer.WriteLine(@"	font-size: 10px;");
                writer.WriteLine(@"	font-style: italic;");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"	padding-top: 20px;");
                writer.WriteLine(@"	padding-bottom: 10px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".caption_chart {");
                writer.WriteLine(@"	font-size: 10px;");
                writer.WriteLine(@"	font-style: italic;");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"	padding-top: 20px;");
                writer.WriteLine(@"	padding-bottom: 10px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".statistic { ");
                writer.WriteLine(@"  float: right;");
                writer.WriteLine(@"  width: 150px;");
                writer.WriteLine(@"  margin-top: 20px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"#date {");
                writer.WriteLine(@"	margin-top: 30px;");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"	padding-bottom: 30px;");
                writer.WriteLine(@"	font-size: 11px;");
                writer.WriteLine(@"	font-style: italic;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".details {");
                writer.WriteLine(@"	font-size: 11px;");
                writer.WriteLine(@"	margin-left: 20px;");
                writer.WriteLine(@"	margin-bottom: 10px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".details a{");
                writer.WriteLine(@" 	color: #000000;");
                writer.WriteLine(@"	text-decoration: underline;	");
                writer.WriteLine(@"	padding: 5px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@".details a:hover{");
                writer.WriteLine(@"	color: #0000FF;");
                writer.WriteLine(@"	font-weight: bold;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"/* Print Styles ");
                writer.WriteLine(@"@media print {");
                writer.WriteLine(@"");
                writer.WriteLine(@"body { ");
                writer.WriteLine(@"	background:white; ");
                writer.WriteLine(@"	color: black; ");
                writer.WriteLine(@"	margin: 5px;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"h1, h2, h3 { ");
                writer.WriteLine(@"	page-break-after:avoid; ");
                writer.WriteLine(@"    page-break-inside:avoid;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"");
                writer.WriteLine(@"p { ");
                writer.WriteLine(@"	page-break-after:avoid; ");
                writer.WriteLine(@"    page-break-inside:avoid;");
                writer.WriteLine(@"}");
                writer.WriteLine(@"img { ");
                writer.WriteLine(@"	page-break-inside:avoid; ");
                writer.WriteLine(@"    page-break-after:avoid; ");
                writer.WriteLine(@"}");
                writer.WriteLine(@"table { ");
                writer.WriteLine(@"	page-break-inside:avoid");
                writer.WriteLine(@" }");
                writer.WriteLine(@"}*/");
                writer.WriteLine(@"");
                writer.Flush();
                writer.Close();
                writer = null;

            } catch (TransactionCancelledException) {
                ErrorMessage = "Cancelled";
                return false;
            } catch {
                ErrorMessage = "ExportWizardHtmlIndexPageException";
                return false;
            } finally {
                if (writer != null) {
                    try {
                        writer.Close();
                    } catch { }
                    writer = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Renders the start layout into map.png at _LayoutPixelSize and 96 dpi. The image map in
        /// index.html is computed for the same size.
        /// </summary>
        private bool createIndexImage(out string ErrorMessage) {
            try {
                
                FileStream writer = new FileStream(_SavePath + "map.png", FileMode.Create, FileAccess.Write);
                _StartLayout.SaveToPng(writer, _LayoutPixelSize.Width, _LayoutPixelSize.Height, 96f, 96f, false);
                writer.Flush();
                writer.Close();
                writer = null;

            } catch {
                ErrorMessage = "ReportWizardHtmlImageException";
                return false;
            }

            ErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Computes the statistics and writes the root index.html. It has the overview map with
        /// links to owner anchors, the overview chart, base-layer totals, a section for unassigned
        /// members and one section per visible owner with a drill-down link.
        /// </summary>
        private bool createIndexPage(out string ErrorMessage) {
            string path = _SavePath + "index.html";
            FileInfo f = new FileInfo(path);

            if (!f.Directory.Exists) {
                f.Directory.Create();
            }
            f = null;

            StreamWriter writer = null;

            // Maps the start layout's logical extent onto the map.png pixel size, so the image map
            // areas fit the saved picture.
            RECTANGLE rcLog = new RECTANGLE(0, _StartLayout.Size.Height, _StartLayout.Size.Width, 0);
            RECTANGLE rcPhy = new RECTANGLE(0, 0, _LayoutPixelSize.Width, _LayoutPixelSize.Height);
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            ldc.Init(rcLog, rcPhy, 1.0f);

            ErrorMessage = "";
            // The district layer is built on the member layer's internal layer, and each report
            // column is added as an objective column in _ReportColumns order.
            _DistrictLayer = _DistrictBackend.CreateDistrictLayer(_OwnerMapLayer.Layer.MemberLayer.InternalLayer);
           
            for (int i = 0; i < _ReportColumns.Length; i++) {
                _DistrictLayer.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(_ReportColumns[i]), 50);
            }

            try {
                // Statistics are computed in the application's distance display unit. A cancel
                // during the calculation ends the method with "Cancelled".
                _DistrictStats = (DistrictStats)_DistrictLayer.CalcDistrictStats(DistrictTools.ToShared(_StartLayout.Application.Settings.DistanceDisplayUnits));
            } catch (TransactionCancelledException) {
                ErrorMessage = "Cancelled";
                return false;
            }

            try {
                writer = new StreamWriter(_SavePath + "index.html", false, Encoding.UTF8);

                writer.WriteLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN""");
                writer.WriteLine(@"    ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
                writer.WriteLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
                writer.WriteLine(@"  <head>");
                writer.WriteLine(@"    <title>");
                writer.WriteLine(HttpUtility.HtmlEncode("      " + DistrictManager.StringTable.Get("ReportCaption", ((ProjectResource)_OwnerMapLayer.Layer).Name)).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"    </title>");
                writer.WriteLine(@"    <meta name=""Generator"" content=""SymeLor GeoMarketing RegioGraph Report Generator"" />");
                writer.WriteLine(@"    <meta http-equiv=""Content-Type"" content=""text/html; charset=" + Encoding.UTF8.WebName + @""" />");
                writer.WriteLine(@"    <link rel=""stylesheet"" href=""./report.css"" type=""text/css"" />");
                writer.WriteLine(@"  </head>");
                writer.WriteLine(@"  <body>");
                writer.WriteLine(@"    <div id=""hintergrund"">");
                writer.WriteLine(@"      <h1>");
                writer.WriteLine(@"        <a name=""top"">");
                writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportCaption", ((ProjectResource)_OwnerMapLayer.Layer).Name)).Replace(@"€", @"&euro;"));
                
                writer.WriteLine(@"        </a>");
                writer.WriteLine(@"      </h1>");
                writer.WriteLine(@"      <div id=""Graphics"">");

                if (_ShowLayout) {
                    writer.WriteLine(@"        <span id=""map"">");
                    writer.WriteLine(@"          <img src=""map.png"" usemap=""#imgMap"" border=""0"" alt=""map"" />");
                    // Sets the owner order for the rest of the run. These are the owners drawn on
                    // the map, each linked to "#id_<key>".
                    _VisibleObjectKeys = _OwnerMapLayer.CreateHTMLImageMap(writer, "imgMap", ldc, new string[] { _OwnerMapLayer.Layer.IdColumn.Key }, new string[] { "" }, new string[] { "" }, true, int.MinValue.ToString(), "#id_{KEY}", true, "_self");
                    writer.WriteLine(@"        </span>");
                    writer.WriteLine(@"        <br />");
                    writer.WriteLine(@"        <span class=""caption_map"">" + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportCaptionMap")).Replace(@"€", @"&euro;") + "</span>");
                    writer.WriteLine(@"        <br />");
                    writer.WriteLine(@"        <br />");
                    writer.WriteLine(@"        <br />");
                } else {
                    // Without a map, every owner is included.
                    _VisibleObjectKeys = _OwnerMapLayer.Layer.GetAllObjectKeys();
                }
                
                if (_ShowDiagramms) {
                    writer.WriteLine(@"        <span id=""chart_one"">");
                    writer.WriteLine(@"          <img src=""chart.png"" alt=""chart"" />");
                    writer.WriteLine(@"        </span>");
                    writer.WriteLine(@"        <br />");
                    writer.WriteLine(@"        <span class=""caption_map"">" + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportCaptionChart")).Replace(@"€", @"&euro;") + "</span>");
                }
                writer.WriteLine(@"      </div>");


                writer.WriteLine(@"      <h2>");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportSubCaptionStatistics")).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </h2>");


                // Gives the largest, smallest and mean member count per owner. The mean uses
                // integer division by OwnerCount, so counts 3, 4 and 6 give 13/3 = 4. With no
                // entries, max and min keep their starting values.
                int maxPerOwner = int.MinValue, minPerOwner = int.MaxValue, numPerOwner = 0, avgPerOwner = 0;

                for (int i = 0; i < _DistrictStats.MemberCountInOwners.Length; i++) {
                    int count = _DistrictStats.MemberCountInOwners[i];
                    if (count > maxPerOwner) {
                        maxPerOwner = count;
                    }
                    if (count < minPerOwner) {
                        minPerOwner = count;
                    }

                    numPerOwner += count;
                }

                avgPerOwner = numPerOwner / _DistrictStats.OwnerCount;


                writer.WriteLine(@"      <p>");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportBaseLayer",
                    ((ProjectResource)_OwnerMapLayer.Layer.MemberLayer).Name,
                    _DistrictStats.TotalMemberCount,
                    _DistrictStats.OwnerCount)).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </p>");

                // The total area is shown only when the members are polygons.
                if (_OwnerMapLayer.Layer.MemberLayer.Type == LayerType.Polygons) {
                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportBaseLayerArea", ((ProjectResource)_OwnerMapLayer.Layer.MemberLayer).Name, _DistrictStats.TotalArea.ToString("N2") + " " + DistrictTools.GetDistanceUnitString(_StartLayout.Application.Settings.DistanceDisplayUnits) + "²")).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");
                }


                writer.WriteLine(@"      <p>");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerStats", maxPerOwner, minPerOwner, avgPerOwner)).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </p>");



                // The unassigned section appears only when some members have no owner.
                if (_DistrictStats.UnassignedMemberCount > 0) {
                    writer.WriteLine(@"      <h3>");
                    writer.WriteLine(@"          " + HttpUtility.HtmlEncode(DistrictManager.StringTable.Get("ReportIndexOwnerCaption", DistrictManager.StringTable.Get("ReportNotAssigned"))).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </h3>");

                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportNotAssignedCount", _DistrictStats.UnassignedMemberCount.ToString())).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");

                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerArea", _DistrictStats.UnassignedArea.ToString("N2") + " " + DistrictTools.GetDistanceUnitString(_StartLayout.Application.Settings.DistanceDisplayUnits) + "²")).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");

                    writer.WriteLine("      <table>");
                    writer.WriteLine("        <tr>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportCaptionColumnName")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionOwnerValue")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionNoOwnerDev")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("        </tr>");

                    for (int i = 0; i < _ReportColumns.Length; i++) {
                        string prefix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Prefix;
                        string suffix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Suffix;
                        int decimalplaces = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].DecimalPlaces;

                        // Despite its name, sumTargetValues adds up the owner values for column i
                        // across all owners.
                        double sumTargetValues = 0;
                        for (int j = 0; j < _DistrictStats.OwnerValues.GetLength(0); j++) {
                            sumTargetValues += (double)_DistrictStats.OwnerValues[j, i];
                        }

                        double sumValues = (double)_DistrictStats.TotalValues[i];
                        writer.WriteLine("        <tr>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[i]].Name).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        // The unassigned value is the column total minus what the owners hold,
                        // shown with its share of the total. For example, 1000 total and 850 held
                        // gives 150 and 15.00 %.
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + (sumValues - sumTargetValues).ToString("N" + decimalplaces) + " " + suffix).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(@"            " + (((sumValues - sumTargetValues) / sumValues) * 100).ToString("N" + decimalplaces) + " %");
                        writer.WriteLine("          </td>");
                        writer.WriteLine("        </tr>");
                    }
                    writer.WriteLine(@"      </table>");

                }

                //Werte pro Standort


                for (int i = _VisibleObjectKeys.Length - 1; i >= 0; i--) {

                    // Owners are written in reverse order of _VisibleObjectKeys, the same order as
                    // the series in the overview chart.
                    writer.WriteLine(@"      <h3>");
                    // This id is the target of the "#id_{KEY}" links in the overview image map.
                    writer.WriteLine(@"        <a id=""id_" + _VisibleObjectKeys[i] + @""">");
                    writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportIndexOwnerCaption", _OwnerMapLayer.Layer.GetFormattedValue(_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), _OwnerMapLayer.Layer.IdColumn.Index))).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"        </a>");
                    writer.WriteLine(@"      </h3>");

                    int con = _DistrictStats.ComponentCounts[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i])];
                    if (con > 1) {
                        writer.WriteLine(@"      <p>");
                        writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerHasParts", con.ToString())).Replace(@"€", @"&euro;"));
                        writer.WriteLine(@"      </p>");
                    } else {
                        writer.WriteLine(@"      <p>");
                        writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerIsContiguous")).Replace(@"€", @"&euro;"));
                        writer.WriteLine(@"      </p>");
                    }


                    writer.WriteLine(@"      <p>");
                    // The owner area here comes from the statistics, not from the layer geometry
                    // as on the owner page.
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportOwnerArea", _DistrictStats.AreaInOwners[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i])].ToString("N2") + " " + DistrictTools.GetDistanceUnitString(_StartLayout.Application.Settings.DistanceDisplayUnits) + "²")).Replace(@"€", @"&euro;"));
                    writer.WriteLine(@"      </p>");

                    int ownerIndex = _OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]);
                    int memberCount = _DistrictStats.MemberCountInOwners[ownerIndex];
                    writer.WriteLine(@"      <p>");
                    writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportMemberCount", memberCount).Replace(@"€", @"&euro;")));
                    writer.WriteLine(@"      </p>");

                    if (_ShowLocationInfo) {
                        InsertLocationInfo(writer, _OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]));
                    }

                    writer.WriteLine("      <table>");
                    writer.WriteLine("        <tr>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("          " + DistrictManager.StringTable.Get("ReportCaptionColumnName")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionTargetValue")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionOwnerValue")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("          <td>");
                    writer.WriteLine(HttpUtility.HtmlEncode("            " + DistrictManager.StringTable.Get("ReportCaptionOwnerDev")).Replace(@"€", @"&euro;"));
                    writer.WriteLine("          </td>");
                    writer.WriteLine("        </tr>");


                    for (int j = 0; j < _ReportColumns.Length; j++) {
                        string prefix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[j]].Prefix;
                        string suffix = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[j]].Suffix;
                        int decimalplaces = _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[j]].DecimalPlaces;

                        writer.WriteLine("        <tr>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + _OwnerMapLayer.Layer.MemberLayer.Columns[_ReportColumns[j]].Name).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + _DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j].ToString("N" + decimalplaces) + " " + suffix).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        writer.WriteLine(HttpUtility.HtmlEncode("            " + prefix + " " + _DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j].ToString("N" + decimalplaces) + " " + suffix).Replace(@"€", @"&euro;"));
                        writer.WriteLine("          </td>");
                        writer.WriteLine("          <td>");
                        if (_DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j] != 0) {
                            writer.WriteLine(@"            " + (((_DistrictStats.OwnerValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j] / _DistrictStats.TargetValues[_OwnerMapLayer.Layer.GetObjectIndex(_VisibleObjectKeys[i]), j]) * 100) - 100).ToString("N" + decimalplaces) + " %");
                        } else {
                            writer.WriteLine(@"            -");
                        }
                        writer.WriteLine("          </td>");
                        writer.WriteLine("        </tr>");
                    }
                    writer.WriteLine("      </table>");

                    writer.WriteLine(@"      <div class=""details"">");
                    writer.WriteLine("        <a href=\"#top\">" + DistrictManager.StringTable.Get("ReportTop") + "</a>");
                    // Links to the page that createOwnerReport writes later for the same key, and
                    // opens it in a window or frame named "region".
                    writer.WriteLine(@"        <a href=""region_" + _VisibleObjectKeys[i] + @"/index.html"" target=""region"">" + DistrictManager.StringTable.Get("ReportDrillDown") + "</a>");
                    writer.WriteLine(@"      </div>");

                }

                writer.WriteLine(@"      <br />");
                writer.WriteLine(@"      <br />");

                DateTime dt = DateTime.Now;
                string s1 = dt.ToShortDateString();
                string s2 = SystemInformation.UserName;

                writer.WriteLine(@"      <div id=""date"">");
                writer.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportCreated", s1, s2)).Replace(@"€", @"&euro;"));
                writer.WriteLine(@"      </div>");
                writer.WriteLine(@"    </div>");
                writer.WriteLine(@"  </body>");
                writer.WriteLine(@"</html>");
                writer.Flush();
                writer.Close();
                writer = null;

            } catch (TransactionCancelledException) {
                ErrorMessage = "Cancelled";
                return false;
            } catch {
                ErrorMessage = "ExportWizardHtmlIndexPageException";
                return false;
            } finally {
                if (writer != null) {
                    try {
                        writer.Close();
                    } catch { }
                    writer = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the average and maximum distance paragraphs for one owner, given its object
        /// index. It expects the location layer key and both location column keys to name an
        /// existing layer and columns. If no location matches, it writes nothing.
        /// </summary>
        private void InsertLocationInfo(StreamWriter sw, int OwnerIndex) {

            int ownerKey = _OwnerMapLayer.Layer.GetObjectKey(OwnerIndex);

            Layer locationLayer = ((ProjectResource)_OwnerMapLayer.Layer).Project.Layers[_LocationLayerKey];

            int locationIndex = locationLayer.FindValue(locationLayer.Columns[_LocationColumnKey].Index, _OwnerMapLayer.Layer.GetFormattedValue(OwnerIndex, _OwnerMapLayer.Layer.Columns[_OwnerLocationColumnKey].Index));
            if (locationIndex != -1) {

                Layer ownerLayer = _OwnerMapLayer.Layer.MemberLayer;
                // As in createOwnerChart, the first point of the location's first part picks the
                // member polygon that serves as the centre.
                Point point = locationLayer.GetGeoObjectCoordinates(locationIndex)[0][0];
                int locationKey = ownerLayer.GetPolygonKeyAt(point);

                bool OnRoad;
                double avg, max;
                GeoLengthUnit distU = _OwnerMapLayer.Application.Settings.DistanceDisplayUnits;
                // CalcDistances reports whether the figures are drive times along roads (OnRoad)
                // and returns the maximum and average values.
                _DistrictLayer.CalcDistances(ownerKey, locationKey, DistrictTools.ToShared(distU), out OnRoad, out max, out avg);

                // Drive times are printed without a unit. Distances get the unit name from the
                // string table entry "DistanceDisplayUnits_" plus the enum's name.
                if (OnRoad) {
                    sw.WriteLine(@"      <p>");
                    sw.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportAvgDriveTime", avg.ToString("N1")).Replace(@"€", @"&euro;")));
                    sw.WriteLine(@"      </p>");
                } else {
                    sw.WriteLine(@"      <p>");
                    sw.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportAvgDistance", avg.ToString("N1") + " " + DistrictManager.StringTable.Get("DistanceDisplayUnits_" + distU.ToString())).Replace(@"€", @"&euro;")));
                    sw.WriteLine(@"      </p>");
                }

                if (OnRoad) {
                    sw.WriteLine(@"      <p>");
                    sw.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportMaxDriveTime", max.ToString("N1")).Replace(@"€", @"&euro;")));
                    sw.WriteLine(@"      </p>");
                } else {
                    sw.WriteLine(@"      <p>");
                    sw.WriteLine(HttpUtility.HtmlEncode("        " + DistrictManager.StringTable.Get("ReportMaxDistance", max.ToString("N1") + " " + DistrictManager.StringTable.Get("DistanceDisplayUnits_" + distU.ToString())).Replace(@"€", @"&euro;")));
                    sw.WriteLine(@"      </p>");
                }
            }
        }
        #endregion


        #region Delegates
        /// <summary>
        /// The same signature is used both for this class's ProgressStep event and for forwarding
        /// the PDF manager's progress.
        /// </summary>
        public delegate void ProgressEventHandler(int Value, int Max, string Desc);
        #endregion
    }
}
