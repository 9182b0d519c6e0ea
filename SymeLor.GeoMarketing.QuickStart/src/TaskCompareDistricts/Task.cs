/*
 * Builds a report that compares two district layers, and shows it in a report presenter next to a
 * map with one bookmark per district. Start checks the project and the dialog input, then calls go
 * on a single shared instance. go stores the chosen layers in fields, then runs createMap, which
 * builds a virtual layout and its styled map, and createBookmarks, which pairs districts by name
 * and records one map view for each. Only after that does it open the presenter with the stream
 * from createReport. The presenter then calls back through the IReportCreator members, which read
 * the same fields, so those fields must be set before the presenter is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui.ReportPresenter;
using SymeLor.GeoMarketing.RegioControls;
using MapBookmark = SymeLor.GeoMarketing.Api.MapBookmark;
using Infragistics.Win.UltraWinChart;
using Infragistics.UltraChart.Core.Layers;
using Infragistics.UltraChart.Core.Primitives;
using Infragistics.UltraChart.Data.Series;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;
using Infragistics.UltraChart.Shared.Settings;
using Infragistics.UltraChart.Resources.Presenters;
using Infragistics.UltraChart.Shared.GraphicsCore;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using LayoutDisplayContext = SymeLor.GeoMarketing.Shared.LayoutDisplayContext;
using ChartType = Infragistics.UltraChart.Shared.Styles.ChartType;

namespace SymeLor.GeoMarketing.QuickStart.TaskCompareDistricts {
    internal partial class Task : IReportCreator {
        #region Member Variables

        /// <summary>
        /// Multiplies the scale that FitInByKeys leaves on the map, for bookmarks and for report
        /// maps alike; for example, a fitted scale of 50000 becomes 55000.
        /// </summary>
        const float BOOKMARK_SCALE_FACTOR = 1.1f;
        // singleton instance
        static Task _instance;
        /// <summary>
        /// Holds one virtual layout once createMap has run; getMap, the bookmark code and
        /// IReportCreator.Layouts all read element 0 and its first map.
        /// </summary>
        Layout[] _testLayouts = null;
        /// <summary>
        /// These are the layers picked in the dialog and stored by go; the two location layers may
        /// be null, and createMap checks for that before using them.
        /// </summary>
        Layer _district1 = null, _district2 = null, _location1, _location2;
        /// <summary>
        /// When set, createMap adds city background maps to the overview map.
        /// </summary>
        bool _useCityPoints;
        /// <summary>
        /// This instance owns the report stream: createReport replaces it each time it runs, and
        /// closeReportStream disposes it.
        /// </summary>
        MemoryStream _pdfReportStream;
        /// <summary>
        /// Starts as an empty array so that GetMapWithBookmarks has something to return before any
        /// bookmarks exist; after createBookmarks, element 0 is the overview view.
        /// </summary>
        MapBookmark[] _bookmarks = new MapBookmark[0];
        /// <summary>
        /// Static so that the static event handlers and CloseReportPresenter can reach the
        /// presenter without going through the instance.
        /// </summary>
        static ReportPresenter _reportPresenter;
        /// <summary>
        /// Blocks a second Start while a presenter is open; go sets it only after Show returns, and
        /// ReportPresenterClosed clears it.
        /// </summary>
        static bool _isReportPresenterVisible = false;
        #endregion

        #region Constructor
        #endregion

        #region Public static members
        // entry point
        public static void Start() {
            // check conditions for quickstart
            if (_isReportPresenterVisible) {
                // Only one comparison presenter can be open at a time, so a call made while one is
                // visible returns without a message.
                return;
            }

            // Every later step reads QuickStartManager.RegioApplication.Project, so an open
            // project is required first.
            if (!QuickStartManager.RegioApplication.IsProjectOpen) {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompareDistricts_Msg_NoProjectOpen"));
                return;
            }

            // count district layers in the opened project
            int countDistrictLayers = CountDistrictLayersInProject();
            // A comparison needs two layers whose IsBaseLayer is false, so a count of 0 or 1 stops
            // here with its own message.
            if (countDistrictLayers == 0) {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompareDistricts_Msg_NoDistrictLayerInProject"));
                return;
            }
            if (countDistrictLayers == 1) {
                QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompareDistricts_Msg_OnlyOneDistrictLayerInProject"));
                return;
            }

            // create singleton if necessary
            if (_instance == null) {
                // The handlers are attached only when the singleton is first created, so later
                // Start calls never subscribe them twice.
                _instance = new Task();
                // register events
                QuickStartManager.RegioApplication.BeforeCloseProject += Handle_RegioApplication_BeforeCloseProject;
                QuickStartManager.RegioApplication.BeforeApplicationQuit += Handle_RegioApplication_BeforeApplicationQuit;
            }

            // create parameter query form
            frmGetCompareParameters frm = new frmGetCompareParameters();
            // Only an OK result goes on; Cancel falls through to the Dispose at the end.
            if (frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK) {
                // retrieve parameters from form
                Layer district1 = frm.GetDistrict1();
                Layer district2 = frm.GetDistrict2();
                Layer location1 = frm.GetLocation1();
                Layer location2 = frm.GetLocation2();
                bool useCityPoints = frm.GetUseCityPoints();

                // The early returns here skip the final Dispose, so each one disposes the dialog
                // itself before leaving.
                if (district1 == district2) {
                    QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompareDistricts_Msg_EqualLayers"));
                    frm.Dispose();
                    return;
                } else if (district1.ObjectCount == 0 || district2.ObjectCount == 0) {
                    QuickStartTools.ShowMessage(QuickStartTools.GetLocalString("Task_CompareDistricts_Msg_LayerContainsNoDistricts"));
                    frm.Dispose();
                    return;
                }
                //start task
                _instance.go(district1, district2, location1, location2, useCityPoints);
            }

            // dispose dialog
            frm.Dispose();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns true when no presenter is visible; otherwise it returns the result of the
        /// presenter's Close, and the two handlers use that result to cancel or allow closing the
        /// project or quitting.
        /// </summary>
        public static bool CloseReportPresenter() {
            if (_isReportPresenterVisible) {
                return _reportPresenter.Close();
            }
            return true;
        }
        #endregion

        #region Private methods


        /// <summary>
        /// Counts every layer in the project whose IsBaseLayer is false; Start uses the count only
        /// to compare it with 0 and 1.
        /// </summary>
        private static int CountDistrictLayersInProject() {
            int count = 0;
            foreach (Layer layer in QuickStartManager.RegioApplication.Project.Layers) {
                if (layer.IsBaseLayer == false) {
                    count++;
                }
            }
            return count;
        }
        //adds the two district layers to their own maps and compares them
        private void go(Layer district1, Layer district2, Layer location1, Layer location2, bool useCityPoints) {
            // Stores the inputs first, because createMap, createReport and the IReportCreator
            // members read them from fields rather than from parameters.
            try {
                _district1 = district1;
                _district2 = district2;
                _location1 = location1;
                _location2 = location2;
                _useCityPoints = useCityPoints;

                //get current project
                Project project = QuickStartManager.RegioApplication.Project;

                //error messages if selected layers are not valid
                if (district1 == null || district2 == null || district1 == district2) {
                    // These checks repeat the ones in Start and return without a message, so go
                    // never builds a layout for two equal layers or an empty one.
                    return;
                }

                if (district1.ObjectCount == 0 || district2.ObjectCount == 0) {
                    return;
                }

                // createMap assigns a new array again, so this assignment mainly makes sure the
                // field is not null before the call.
                _testLayouts = new Layout[1];
                // The map must exist before createBookmarks, because that method finds map layers
                // in _testLayouts[0].AllMaps[0] and moves that map to each district.
                createMap();
                createBookmarks(district1, district2, district1.IdColumn.Index, district2.IdColumn.Index);
                // create layout for QuickStart
                _testLayouts[0].InternalLayout.ResetDirty();
                _testLayouts[0].IsLocalDirty = false;
                // show report presenter
                _reportPresenter = new ReportPresenter(this);
                _reportPresenter.Show(GuiComponentAccessor.Instance.MdiParent, createReport());
                // The flag is set only if Show returns without throwing; any exception goes to
                // HandleUnexpectedException, and the flag stays false.
                _isReportPresenterVisible = true;
            }
            catch (Exception ex) {
                // defense in depth
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Returns the first map of the single test layout and throws if createMap has not filled
        /// _testLayouts.
        /// </summary>
        private Map getMap() {
            return _testLayouts[0].AllMaps[0];
        }

        /// <summary>
        /// Records one MapBookmark per district in this order: the overview, then each matched
        /// pair, then the districts found only in district1, then those found only in district2.
        /// Each view is taken after the map has been resized to the section it will be shown in.
        /// </summary>
        private void createBookmarks(Layer district1, Layer district2, int matchingColumn1, int matchingColumn2) {
            List<int> districts1 = new List<int>();
            List<int> districts2 = new List<int>();
            List<PairOf<int>> districts = new List<PairOf<int>>();

            // The two integer lists and the pairs hold row indices, not object keys; each pair
            // holds [0] for district1 and [1] for district2.
            MatchDistricts(district1, district2, matchingColumn1, matchingColumn2, districts1, districts2, districts);

            Progress progress = null;
            try {
                // create progress
                progress = new Progress("Progress_CreateMapSections", 0,
                    (districts1.Count + districts2.Count + districts.Count), 0, false);
                // The progress maximum equals the number of bookmarks except the overview, and
                // each of the three loops below adds one step per district.
                progress.UseText = true;
                progress.Text = QuickStartTools.GetLocalString("Task_CompareDistricts_Progress_CreateMapSections");
                progress.Value = 0;

                // Started here and reset in finally, so the progress bar is cleared even when an
                // exception propagates.
                QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

                int layerIndex1 = -1, layerIndex2 = -1;
                // Finds the position of each district layer in the map by comparing layer keys; an
                // index stays -1 if its layer is not in the map.
                foreach (MapLayer mapLayer in _testLayouts[0].AllMaps[0].MapLayers) {
                    if (mapLayer.Layer.Key.Equals(district1.Key)) {
                        layerIndex1 = mapLayer.Index;
                    } else if (mapLayer.Layer.Key.Equals(district2.Key)) {
                        layerIndex2 = mapLayer.Index;
                    }
                }

                // The overview bookmark must be captured while the map fills the full-height page,
                // so the layout is put into that shape first.
                formatLayoutForBookmarks(0, false);
                double originalScale = _testLayouts[0].AllMaps[0].Scale;
                Point originalPoint = _testLayouts[0].AllMaps[0].CentralPoint;

                // The size is one overview plus one entry per district in all three lists, which
                // matches the number of assignments below.
                _bookmarks = new MapBookmark[(districts.Count + districts1.Count + districts2.Count + 1)];
                int bookmarkCounter = 0;
                // Uses the map's current centre and scale without refitting, so the overview is
                // the view that createMap's FitInMap left.
                _bookmarks[bookmarkCounter++] = new MapBookmark(QuickStartManager.StringTable.Get("OverviewMap"), _testLayouts[0].AllMaps[0].CentralPoint, _testLayouts[0].AllMaps[0].Scale);
                for (int i = 0; i < districts.Count; i++) {
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    // Switches to the half-height section before fitting, so the stored centre and
                    // scale match the section that FormatLayoutForBookmark later restores for this
                    // index.
                    formatLayoutForBookmarks(bookmarkCounter, false);
                    // GetObjectKey turns each stored row index into the object key that
                    // FitInByKeys expects; one key per layer fits both districts of the pair into
                    // one view.
                    int[][] tmp = { new int[] { district1.GetObjectKey(districts[i][0]) }, new int[] { district2.GetObjectKey(districts[i][1]) } };
                    _testLayouts[0].AllMaps[0].FitInByKeys(new int[] { layerIndex1, layerIndex2 }, tmp);
                    // A matched pair is named after its district1 object's ID value; because pairs
                    // are matched by that value, it should equal the district2 name as well.
                    String name = district1.GetFormattedValue(districts[i][0], district1.IdColumn.Index);
                    _bookmarks[bookmarkCounter++] = new MapBookmark(name, _testLayouts[0].AllMaps[0].CentralPoint,
                        _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }
                for (int i = 0; i < districts1.Count; i++) {
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    formatLayoutForBookmarks(bookmarkCounter, false);
                    int[] tmp = { district1.GetObjectKey(districts1[i]) };
                    _testLayouts[0].AllMaps[0].FitInByKeys(layerIndex1, tmp);
                    String name = district1.GetFormattedValue(districts1[i], district1.IdColumn.Index);
                    _bookmarks[bookmarkCounter++] = new MapBookmark(name, _testLayouts[0].AllMaps[0].CentralPoint,
                        _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }
                for (int i = 0; i < districts2.Count; i++) {
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    formatLayoutForBookmarks(bookmarkCounter, false);
                    int[] tmp = { district2.GetObjectKey(districts2[i]) };
                    _testLayouts[0].AllMaps[0].FitInByKeys(layerIndex2, tmp);
                    // The district2-only bookmarks take their names from district2's own ID
                    // column.
                    String name = district2.GetFormattedValue(districts2[i], district2.IdColumn.Index);
                    _bookmarks[bookmarkCounter++] = new MapBookmark(name, _testLayouts[0].AllMaps[0].CentralPoint,
                        _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }
                // Leaves the layout in its full-page shape, showing the overview bookmark, which
                // is the state the presenter first sees.
                formatLayoutForBookmarks(0, true);

            }
            catch {
                // Rethrows without changes; the block exists so that finally resets the progress
                // bar.
                throw;
            }
            finally {
                // reset progress bar
                if (progress != null) {
                    QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
                }
            }
            return;
        }

        //sets the size of the map section into which the bookmarks will be shifted
        private void formatLayoutForBookmarks(int index, bool showSection) {
            // Index 0, the overview, gets a section of 21000 by 29700; every other index gets
            // 21000 by 14850, which is half the height. The sizes are in 0.01 mm, so 210 mm by 297
            // mm or by 148.5 mm. In both cases the map rectangle is set to span the whole section.
            // Showing a bookmark needs _bookmarks to hold an element at that index.
            switch (index) {
                case 0:
                    _testLayouts[0].GetFirstPage().Section.Size = new System.Drawing.Size(210 * 100, 297 * 100);
                    // The extended map rectangle is given with the top edge at the section height
                    // and the bottom edge at 0, matching the section size set just above.
                    _testLayouts[0].InternalLayout.ExtendedMapRectangle = new Shared.RECTANGLE(0, 297 * 100, 210 * 100, 0);
                    // The map fills the section from 0 to width-1 and from height-1 down to 0, so
                    // it is refitted to the new section size each time.
                    getMap().Rectangle = new RECTANGLE(0, _testLayouts[0].GetFirstPage().Section.Height - 1, _testLayouts[0].GetFirstPage().Section.Width - 1, 0);
                    if (showSection) {
                        getMap().ShowSection(_bookmarks[0]);
                    }
                    break;
                default:
                    _testLayouts[0].GetFirstPage().Section.Size = new System.Drawing.Size(210 * 100, 14850);
                    _testLayouts[0].InternalLayout.ExtendedMapRectangle = new Shared.RECTANGLE(0, 14850, 210 * 100, 0);
                    getMap().Rectangle = new RECTANGLE(0, _testLayouts[0].GetFirstPage().Section.Height - 1, _testLayouts[0].GetFirstPage().Section.Width - 1, 0);
                    if (showSection) {
                        getMap().ShowSection(_bookmarks[index]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads either district layer only if it is not already open, and remembers which ones it
        /// loaded, so that finally closes only those and leaves layers the user had open as they
        /// were.
        /// </summary>
        private MemoryStream createReport() {
            Project project = QuickStartManager.RegioApplication.Project;
            Layer layer = _district1;
            Layer layer2 = _district2;
            bool closeLayer = false;
            bool closeLayer2 = false;
            try {
                if (!layer.IsLocalOpen) {
                    project.LoadResource(layer);
                    closeLayer = true;
                }
                if (!layer2.IsLocalOpen) {
                    project.LoadResource(layer2);
                    closeLayer2 = true;
                }

                // get name columns
                int nameIndex1 = layer.IdColumn.Index;
                int nameIndex2 = layer2.IdColumn.Index;
                //error message if one layer is missing
                if ((layer.ObjectCount == 0) || (layer2.ObjectCount == 0)) {
                    throw new Exception(QuickStartManager.StringTable.Get("CompareDistricts_NoObjectsError"));
                }

                // Disposes the previous report stream before making a new one, because the
                // presenter can ask for a new report again through IReportCreator.CreateReport.
                closeReportStream();
                _pdfReportStream = new MemoryStream();

                // The comparison content is written into _pdfReportStream, using each layer's ID
                // column index and the single test layout.
                createDefaultComparisonReport(_pdfReportStream, nameIndex1, nameIndex2, layer, layer2, _testLayouts[0]);
            }
            catch (OutOfMemoryException) {
                // On OutOfMemoryException the user is told, and a report with one empty 210 by 297
                // section is written into a new stream, so the method still returns a stream that
                // can be rendered.
                MessageBox.Show(QuickStartManager.StringTable.Get("CompareDistricts_ReportError"), QuickStartManager.StringTable.Get("CompareDistricts_ReportErrorTitle"));
                _pdfReportStream = new MemoryStream();
                // Asks for a garbage collection before building the fallback report, after the
                // failed attempt ran out of memory.
                System.GC.Collect();
                using (ReportContainer rep = ReportManager.Instance.CreateReport(QuickStartManager.RegioApplication)) {
                    rep.CreateNewSection(210.0f, 297.0f);
                    rep.RenderReport(_pdfReportStream);
                }
            }
            catch {
                throw;
            }
            finally {
                // close layer context
                if (layer != null && layer.IsLocalOpen && closeLayer) {
                    project.CloseResource(layer);
                }
                if (layer2 != null && layer2.IsLocalOpen && closeLayer2) {
                    project.CloseResource(layer2);
                }
            }
            // Returns the field rather than a copy, so the stream stays owned by this instance and
            // must not be disposed by the caller.
            return _pdfReportStream;

        }
        //makes the overview map
        private void createMap() {

            // Builds a new virtual layout whose page holds one map. Layers are stacked in this
            // order: district2 at 0, district1 at 1, location2 at 2 and location1 at 3. district1
            // is drawn as black outlines with labels, and district2 as tinted areas, each with its
            // own colour. Cities from location2 are coloured to match the district2 area they fall
            // in. Any exception is passed to HandleUnexpectedException rather than thrown, and
            // finally closes each layer that this method opened.
            Progress progress = null;
            Project project = QuickStartManager.RegioApplication.Project;
            Layer district1 = _district1, district2 = _district2, location1 = _location1, location2 = _location2;
            bool closeDistrict1 = false, closeDistrict2 = false, closeLocation1 = false, closeLocation2 = false;
            try {
                // Each layer is loaded only if it is not open yet, and its flag records that
                // finally must close it again.
                if (!district1.IsLocalOpen) {
                    project.LoadResource(district1);
                    closeDistrict1 = true;
                }
                if (!district2.IsLocalOpen) {
                    project.LoadResource(district2);
                    closeDistrict2 = true;
                }
                if (location1 != null && !location1.IsLocalOpen) {
                    project.LoadResource(location1);
                    closeLocation1 = true;
                }
                if (location2 != null && !location2.IsLocalOpen) {
                    project.LoadResource(location2);
                    closeLocation2 = true;
                }
                // get name columns
                int nameIndex1 = district1.IdColumn.Index;
                int nameIndex2 = district2.IdColumn.Index;

                // Replaces any earlier layout array with a new virtual layout, whose first page
                // section is 21000 by 29700 in 0.01 mm.
                _testLayouts = new Layout[1];
                _testLayouts[0] = project.CreateVirtualLayout();
                _testLayouts[0].GetFirstPage().Section.Size = new System.Drawing.Size(210 * 100, 297 * 100);

                // The map is added over the whole page section, using the same rectangle
                // convention as formatLayoutForBookmarks.
                Map testMap = _testLayouts[0].GetFirstPage().AddMap(
                    new RECTANGLE(0,
                    _testLayouts[0].GetFirstPage().Section.Height - 1,
                    _testLayouts[0].GetFirstPage().Section.Width - 1,
                    0), null);

                // district2 is inserted at position 0 and district1 at position 1, so district1's
                // black outlines sit in a different layer from district2's filled areas.
                MapLayer district2MapLayer = testMap.InsertLayer(district2.Key, 0);
                MapLayer district1MapLayer = testMap.InsertLayer(district1.Key, 1);

                // The progress maximum is district2's object count, because the colouring loop
                // below steps once per district2 object.
                progress = new Progress("Progress_CreateOverviewMap", 0, district2MapLayer.Layer.ObjectCount,
                    0, false);
                progress.UseText = true;
                progress.Text = QuickStartTools.GetLocalString("Task_CompareDistricts_Progress_CreateMap");
                progress.Value = 0;

                QuickStartManager.RegioApplication.Raise_ProgressStart(progress);

                MapLayer citiesMapLayer1 = null;
                MapLayer centralPointLayer = null;
                // Optional point layers are inserted only when the dialog supplied them; the later
                // city colouring checks the same null case.
                if (location2 != null) {
                    citiesMapLayer1 = testMap.InsertLayer(location2.Key, 2);
                }
                if (location1 != null) {
                    centralPointLayer = testMap.InsertLayer(location1.Key, 3);
                }
                // Fits the map to its content before any styling; createBookmarks later reads this
                // centre and scale as the overview view.
                testMap.FitInMap();

                // Each district layer is labelled with its own ID column, which is also the column
                // used to match districts by name.
                district1MapLayer.LabelColumns = new string[1] { district1.IdColumn.Key };
                district2MapLayer.LabelColumns = new string[1] { district2.IdColumn.Key };
                district1MapLayer.HasConstantPens = true;
                // The pen, font and visibility settings for district1 all use the key -3, with
                // AttributeUpdateType.All.
                district1MapLayer.Presentations.Individual.SetPen(-3,
                    new RgPen(Color.Black), AttributeUpdateType.All);
                RgFont tmpFont = new RgFont();
                tmpFont.ForeColor = Color.Black;
                tmpFont.Size = 11f;
                tmpFont.FontFamily = "Arial";
                district1MapLayer.SetLabelFont(-3, tmpFont, AttributeUpdateType.All);
                district1MapLayer.SetLabelVisibility(-3, LabelVisibility.AlwaysVisible);
                // Overlapping label control is turned on for every labelled layer here, so dense
                // labels do not all get drawn on top of one another.
                district1MapLayer.LabelOverlappingControlActive = true;
                if (centralPointLayer != null) {
                    // The location1 layer gets black default symbols and 7-point labels, which are
                    // set invisible.
                    RgSymbol rgSymbol = RgSymbol.CreateDefault();
                    rgSymbol.Color = Color.Black;
                    centralPointLayer.Presentations.Individual.SetSymbol(-3, rgSymbol,
                        AttributeUpdateType.OnlyColor);
                    RgFont tmpFont2 = new RgFont();
                    tmpFont2.ForeColor = Color.Black;
                    tmpFont2.Size = 7f;
                    tmpFont2.FontFamily = "Arial";
                    centralPointLayer.SetLabelFont(-3, tmpFont2,
                        AttributeUpdateType.All);
                    centralPointLayer.HasConstantFonts = false;
                    centralPointLayer.SetLabelVisibility(-3, LabelVisibility.Invisible);
                    centralPointLayer.LabelOverlappingControlActive = true;
                }

                // Four fill colours, each with alpha 122 of 255, so the district areas stay
                // semi-transparent over the background.
                RgBrush[] brushes = new RgBrush[4]{new RgBrush(Color.FromArgb(122, 255, 136, 27)),
                    new RgBrush(Color.FromArgb(122, 242, 230, 0)),
                    new RgBrush(Color.FromArgb(122, 0, 153, 43)),
                    new RgBrush(Color.FromArgb(122, 20, 140, 255))};

                // SetMultiBrush spreads the four brushes over district2's objects; the loop below
                // reads back the brush each object received.
                district2MapLayer.Presentations.Individual.SetMultiBrush(brushes, false);
                // A transparent pen on district2 leaves only district1's black outlines visible as
                // borders.
                district2MapLayer.Presentations.Individual.SetPen(-3,
                    new RgPen(Color.Transparent), AttributeUpdateType.All);

                // Runs once per district2 object, by row index; GetObjectKey turns each index into
                // the key that the presentation calls need.
                for (int i = 0; i < district2MapLayer.Layer.ObjectCount; i++) {
                    QuickStartManager.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    int tmpKey = district2MapLayer.Layer.GetObjectKey(i);
                    RgBrush tmpBrush = district2MapLayer.Presentations.Individual.GetBrush(tmpKey);
                    // Takes the RGB of the object's brush with full alpha, so each label is drawn
                    // in the same colour as its area but opaque.
                    Color tmpColor = Color.FromArgb(255, tmpBrush.ForeColor.R, tmpBrush.ForeColor.G, tmpBrush.ForeColor.B);
                    RgFont tmpFont11 = new RgFont();
                    tmpFont11.Size = 11f;
                    tmpFont11.FontFamily = "Arial";
                    tmpFont11.ForeColor = tmpColor;
                    district2MapLayer.SetLabelFont(tmpKey, tmpFont11, AttributeUpdateType.All);

                    if (citiesMapLayer1 != null) {
                        RgFont tmpFont7 = new RgFont();
                        tmpFont7.Size = 7f;
                        tmpFont7.FontFamily = "Arial";
                        tmpFont7.ForeColor = tmpColor;
                        // GetObjectKeysInObject returns the location2 objects inside the current
                        // district2 object; each one gets a symbol and label in that district's
                        // colour, so cities can be told apart by area.
                        int[] tmpKeys2 = citiesMapLayer1.GetObjectKeysInObject(district2MapLayer.Layer, tmpKey, false);
                        for (int j = 0; j < tmpKeys2.Length; j++) {
                            RgSymbol rgSymbol;
                            rgSymbol = RgSymbol.CreateDefault();
                            rgSymbol.Color = tmpColor;
                            citiesMapLayer1.Presentations.Individual.SetSymbol(tmpKeys2[j], rgSymbol,
                                AttributeUpdateType.OnlyColor);
                            citiesMapLayer1.SetLabelFont(tmpKeys2[j], tmpFont7, AttributeUpdateType.All);
                            citiesMapLayer1.HasConstantFonts = false;
                        }
                    }
                }
                // City labels are set invisible after the per-object fonts have been assigned, so
                // the colours apply to the symbols.
                if (citiesMapLayer1 != null) {
                    citiesMapLayer1.SetLabelVisibility(-3, LabelVisibility.Invisible);
                    citiesMapLayer1.LabelOverlappingControlActive = true;
                }
                district2MapLayer.SetLabelVisibility(-3, LabelVisibility.AlwaysVisible);
                district2MapLayer.LabelOverlappingControlActive = true;
                if (_useCityPoints) {
                    List<string> backgroundsToSearchFor = new List<string>();
                    // Reads the LayerCountry metadata of each district layer's base layer; up to
                    // two values are collected, and they can be the same.
                    if (district1.BaseLayer.Metadata.ContainsKey("LayerCountry")) {
                        backgroundsToSearchFor.Add(district1.BaseLayer.Metadata["LayerCountry"]);
                    }
                    if (district2.BaseLayer.Metadata.ContainsKey("LayerCountry")) {
                        backgroundsToSearchFor.Add(district2.BaseLayer.Metadata["LayerCountry"]);
                    }
                    if (backgroundsToSearchFor.Count > 0) {
                        foreach (BackgroundProject background in QuickStartManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects) {
                            foreach (BackgroundMap map in background.BackgroundMaps) {
                                // A background map is added when its MetadataKey contains
                                // "<country> cities" for the first country, or for the second one
                                // when there is a second.
                                if (map.MetadataKey.Contains(backgroundsToSearchFor[0] + " cities")
                                    || (backgroundsToSearchFor.Count > 1 && map.MetadataKey.Contains(backgroundsToSearchFor[1] + " cities"))) {
                                    testMap.InternalMap.InsertMixinAtOptimalPosition(map.MetadataKey);
                                }
                            }
                        }
                    } else {
                        // With no LayerCountry metadata at all, every background map whose key
                        // contains "cities" is added.
                        foreach (BackgroundProject background in QuickStartManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects) {
                            foreach (BackgroundMap map in background.BackgroundMaps) {
                                if (map.MetadataKey.Contains("cities")) {
                                    testMap.InternalMap.InsertMixinAtOptimalPosition(map.MetadataKey);
                                }
                            }
                        }
                    }
                    // Sets BackgroundScaleFactor to 0.5 after the city mixins have been added.
                    testMap.InternalMap.BackgroundScaleFactor = 0.5f;

                }
            }
            catch (Exception ex) {
                // defense in depth
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally {
                // reset progress bar
                if (progress != null) {
                    // Resetting the progress in finally clears the bar even after an error has
                    // been handled above.
                    QuickStartManager.RegioApplication.Raise_ProgressReset(progress);
                }
                // close layers again if needed
                if (district1 != null && district1.IsLocalOpen && closeDistrict1) {
                    // A layer is closed only if this method opened it and it is still open.
                    project.CloseResource(district1);
                }
                if (district2 != null && district2.IsLocalOpen && closeDistrict2) {
                    project.CloseResource(district2);
                }
                if (location1 != null && location1.IsLocalOpen && closeLocation1) {
                    project.CloseResource(location1);
                }
                if (location2 != null && location2.IsLocalOpen && closeLocation2) {
                    project.CloseResource(location2);
                }
            }
            return;
        }

        //adds a map the the report container containing of the size mapWidth
        private static void DrawMap(SymeLor.GeoMarketing.Api.Layout layout, int resolution, ReportContainer container, float mapWidth, string mapName) {
            // Renders the layout's first page into a bitmap that is mapWidth millimetres wide at
            // the given resolution, then adds it to the report. The height keeps the section's
            // aspect ratio.
            System.Drawing.Size mapSize = GetSize(layout, resolution, mapWidth);
            Bitmap bitmap = new Bitmap(mapSize.Width, mapSize.Height);
            Graphics gprocessor = System.Drawing.Graphics.FromImage(bitmap);
            gprocessor.SetClip(new Rectangle(0, 0, mapSize.Width, mapSize.Height));
            LayoutDisplayContext ldc = new LayoutDisplayContext();
            // The display context maps the pixel box onto the section size at zoom 1.0, so one
            // draw call covers the whole page.
            ldc.Init(new RECTANGLE(0, 0, mapSize.Width - 1, mapSize.Height - 1), layout.GetFirstPage().Section.Size, 1.0f);
            // Sets the layout's extended map rectangle to the layout coordinates of the full pixel
            // box, so the whole map is drawn into the bitmap.
            layout.InternalLayout.ExtendedMapRectangle = ldc.FromClipBoxPixelToLayout(new RECTANGLE(0, 0, mapSize.Width - 1, mapSize.Height - 1));	// to display everything
            // Draws with TimeSpan.Zero and an empty map-layer array, with the bitmap passed in as
            // the target.
            layout.InternalLayout.Draw(gprocessor, new RECTANGLE[1] { new RECTANGLE(0, 0, mapSize.Width - 1, mapSize.Height - 1) }, ldc, TimeSpan.Zero, null, new IMapLayer[0], true, bitmap);
            // The report scales the bitmap by the resolution it is given, which must match the
            // resolution used to size it.
            container.AddBitmap(bitmap, resolution, String.Empty);
            gprocessor.Dispose();
            bitmap.Dispose();
        }
        //return the size of the map in pixels
        private static System.Drawing.Size GetSize(Api.Layout layout, int resolution, float mapWidth) {

            // convert 0.01 mm into mm and calculate size in mm in WIdth and heigth
            float widthInMm = layout.GetFirstPage().Section.Size.Width / 100;
            // Converts the section size from 0.01 mm to millimetres, then scales the height by the
            // same factor that takes the section width to mapWidth. Example: a 21000 by 14850
            // section with mapWidth 170 gives 210 by 148 mm (integer division), a factor of
            // 210/170 ≈ 1.235, and a height of about 119.8 mm; both values then go through
            // MmToPixel at the given resolution.
            float heightInMm = layout.GetFirstPage().Section.Size.Height / 100;
            SizeF layoutSize = new SizeF(widthInMm, heightInMm);

            // calculate factor 
            float factor = (float)(layoutSize.Width / mapWidth);

            // new map height = old height / factor
            float mapHeight = (float)(layoutSize.Height / factor);

            return new System.Drawing.Size(
                (int)UnitConverter.MmToPixel((double)mapWidth, resolution),
                (int)UnitConverter.MmToPixel((double)mapHeight, resolution)
            );
        }
        //the target of the comparison is to combine all the same districts in a bar chart and compare those values (index 100%)
        //of all districts in the two layers it is working only with double and non double columns
        private static void CreateColumnDiagrams(Layer district1, Layer district2, ReportContainer container, List<int> districts1, List<int> districts2,
            List<PairOf<int>> districts, List<PairOf<int>> columnIndices, List<string> colNames, double[,] columnAverages, int resolution) {

            // Makes one chart page for each matched column pair. Each chart has one series per
            // district, with two bars: the district1 value and the district2 value, each as a
            // percentage of its own layer's average from columnAverages. Gray reference points at
            // 100 are drawn in a second layer over the bars.
            for (int i = 0; i < columnIndices.Count; i++) {
                // column is to big maybe draw 2 diagrams (with first and second layer)
                float sectionWidth = container.GetSectionWidth();
                // The chart is the section width wide and that width divided by 1.6 high; for
                // example, 160 mm gives 100 mm.
                float sectionHeight = container.GetSectionWidth() / 1.6f;
                container.AddHeading3(colNames[i]);

                System.Drawing.Size chartSize = new System.Drawing.Size(
                    (int)UnitConverter.MmToPixel((double)sectionWidth, resolution),
                    (int)UnitConverter.MmToPixel((double)sectionHeight, resolution)
                );

                // max starts at 110 and is raised to the largest percentage found; maxValue tracks
                // the largest distance of any bar from 100 and later sets the y range.
                double max = 0, maxValue = 0;
                max = 110;
                maxValue = 0;

                List<NumericSeries> series = new List<NumericSeries>();
                // Matched districts come first, then the districts found only in district1, then
                // those found only in district2, which is the same order createBookmarks uses.
                for (int j = 0; j < districts.Count; j++) {
                    NumericSeries appDistrict1 = new NumericSeries();
                    appDistrict1.Label = district1.GetFormattedValue(districts[j][0], district1.IdColumn.Index);
                    double percentOfAverage = 0;
                    // A zero average, which is also what ComputeAverages stores for a column with
                    // no values, and a DBNull cell both leave the bar at 0 instead of dividing by
                    // zero.
                    if (columnAverages[i, 0] != 0) {
                        object value
                            = district1.GetValue(districts[j][0], columnIndices[i][0]);
                        if (!Convert.IsDBNull(value)) {
                            // Example: a value of 30 with a layer average of 20 gives 100 × 30/20
                            // = 150, which is 50 away from 100.
                            percentOfAverage = 100.0 * (Convert.ToDouble(value) / columnAverages[i, 0]);
                        }
                    }
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    NumericDataPoint app = new NumericDataPoint(percentOfAverage, "", false);
                    PaintElement pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    app.PE = pm1;
                    appDistrict1.Points.Add(app);
                    // maximum determine for range setting
                    if (max < percentOfAverage)
                        max = percentOfAverage;

                    percentOfAverage = 0;
                    if (columnAverages[i, 1] != 0) {
                        object value
                            = district2.GetValue(districts[j][1], columnIndices[i][1]);
                        if (!Convert.IsDBNull(value)) {
                            percentOfAverage = 100.0 * (Convert.ToDouble(value) / columnAverages[i, 1]);
                        }
                    }
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    app = new NumericDataPoint(percentOfAverage, "", false);
                    pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    app.PE = pm1;
                    // Both bars go into the same series, so each district shows as one group of
                    // two columns in the order district1, district2.
                    appDistrict1.Points.Add(app);
                    // maximum determine for range setting
                    if (max < percentOfAverage)
                        max = percentOfAverage;

                    series.Add(appDistrict1);
                }

                // A district found only in district1 gets a real first bar and a second bar fixed
                // at 0, so every group has two points.
                for (int j = 0; j < districts1.Count; j++) {
                    // in comparison add District 2 even if there is no Value is the same
                    NumericSeries appDistrict1 = new NumericSeries();
                    appDistrict1.Label = district1.GetFormattedValue(districts1[j], district1.IdColumn.Index);
                    double percentOfAverage = 0;
                    if (columnAverages[i, 0] != 0) {
                        object value = district1.GetValue(districts1[j], columnIndices[i][0]);
                        if (!Convert.IsDBNull(value)) {
                            percentOfAverage = 100F * (Convert.ToDouble(value) / columnAverages[i, 0]);
                        }
                    }
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    NumericDataPoint app = new NumericDataPoint(percentOfAverage, "", false);
                    PaintElement pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    app.PE = pm1;
                    appDistrict1.Points.Add(app);
                    // maximum determine for range setting
                    if (max < percentOfAverage) max = percentOfAverage;

                    percentOfAverage = 0;
                    // A zero bar is 100 from the reference, so any one-sided district pushes
                    // maxValue to at least 100.
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    app = new NumericDataPoint(percentOfAverage, "", false);
                    pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    app.PE = pm1;
                    appDistrict1.Points.Add(app);
                    // maximum determine for range setting
                    if (max < percentOfAverage) max = percentOfAverage;

                    series.Add(appDistrict1);

                }

                // The mirror case: the first bar is fixed at 0 and the second holds the district2
                // value, with the label from district2's ID column.
                for (int j = 0; j < districts2.Count; j++) {
                    // in comparison add District 2 even if there is no Value is the same
                    NumericSeries app = new NumericSeries();
                    double percentOfAverage = 0;
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    NumericDataPoint dp = new NumericDataPoint(percentOfAverage, "", false);
                    PaintElement pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    dp.PE = pm1;
                    app.Points.Add(dp);
                    // maximum determine for range setting
                    if (max < percentOfAverage) max = percentOfAverage;
                    app.Label = district2.GetFormattedValue(districts2[j], district2.IdColumn.Index);
                    percentOfAverage = 0;
                    if (columnAverages[i, 1] != 0) {
                        object value = district2.GetValue(districts2[j], columnIndices[i][1]);
                        if (!Convert.IsDBNull(value)) {
                            percentOfAverage = 100.0 * (Convert.ToDouble(value) / columnAverages[i, 1]);
                        }
                    }
                    maxValue = Math.Max(maxValue, Math.Abs(100.0 - percentOfAverage));
                    dp = new NumericDataPoint(percentOfAverage, "", false);
                    pm1 = new PaintElement();
                    pm1.FillOpacity = 175;
                    pm1.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    dp.PE = pm1;
                    app.Points.Add(dp);
                    // maximum determine for range setting
                    if (max < percentOfAverage) max = percentOfAverage;
                    series.Add(app);
                }

                // Main Data Series
                NumericSeries[] s = series.ToArray();

                // Rounds the largest deviation up to a multiple of 10 and adds 10; for example, 50
                // gives 60, so the y axis runs from 40 to 160. A deviation of 100 gives 110, and
                // the axis minimum is then held at 0.
                maxValue = (Math.Ceiling(maxValue / 10.0f) * 10.0f) + 10;

                // One bar group per district; the chart uses this count to pick the label angle.
                int num_of_balks = districts.Count + districts1.Count + districts2.Count;

                // maxValue is passed as the interval, which sets the same y range on both chart
                // areas so the bars and the 100 line line up.
                UltraChart chart = GetOverviewCompositeChart(max, maxValue, num_of_balks);

                //extend axes for higher resolutions
                chart.CompositeChart.ChartAreas[0].Axes[0].Extent = (int)((float)(chart.CompositeChart.ChartAreas[0].Axes[0].Extent) * (float)resolution / 96F);
                // Axis extents are set in pixels at 96 dpi and scaled by resolution/96; for
                // example, an extent of 45 at 300 dpi becomes 140 after truncation.
                chart.CompositeChart.ChartAreas[0].Axes[1].Extent = (int)((float)(chart.CompositeChart.ChartAreas[0].Axes[1].Extent) * (float)resolution / 96F);
                chart.CompositeChart.ChartAreas[1].Axes[0].Extent = (int)((float)(chart.CompositeChart.ChartAreas[1].Axes[0].Extent) * (float)resolution / 96F);
                chart.CompositeChart.ChartAreas[1].Axes[1].Extent = (int)((float)(chart.CompositeChart.ChartAreas[1].Axes[1].Extent) * (float)resolution / 96F);
                //extend labels for higher resolution
                Font font = chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font;
                // The x series labels of the bar area and the y labels of the line area get the
                // same resolution scaling, so text keeps its size on the page.
                chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font = new Font(font.FontFamily, font.Size * resolution / 96F,
                    font.Style);
                font = chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font;
                chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font = new Font(font.FontFamily, font.Size * resolution / 96F,
                    font.Style);

                chart.Size = chartSize;
                // Layer 0 is the column layer, which holds the district series.
                chart.CompositeChart.ChartLayers[0].Series.AddRange(s);

                series = new List<NumericSeries>();
                // Adds one gray point at 100 for each bar (two per district) into layer 1, the
                // line layer, to draw the 100 % reference.
                for (int j = 0; j < num_of_balks * 2; j++) {
                    NumericSeries appDistrict2 = new NumericSeries();
                    NumericDataPoint app = new NumericDataPoint(100.0, "", false);
                    PaintElement pm1 = new PaintElement();
                    pm1.ElementType = PaintElementType.SolidFill;
                    pm1.Fill = Color.Gray;
                    pm1.Stroke = Color.Gray;
                    pm1.StrokeWidth = 2;
                    app.PE = pm1;
                    appDistrict2.Points.Add(app);
                    series.Add(appDistrict2);
                }
                s = series.ToArray();
                chart.CompositeChart.ChartLayers[1].Series.AddRange(s);


                Bitmap image = new Bitmap(chartSize.Width, chartSize.Height);
                Rectangle imageRect = new Rectangle(0, 0, chartSize.Width, chartSize.Height);
                chart.DrawToBitmap(image, imageRect);
                // The caption states the bar order inside each group, using both layers' names.
                container.AddBitmap(image, resolution, QuickStartManager.StringTable.Get("RelativeDeviationsToAverage") + " (" + QuickStartManager.StringTable.Get("BarOrder") + ": "
                    + district1.Name + ", " + district2.Name + ")");

                chart.Dispose();
                image.Dispose();
                // A page break goes between charts but not after the last one.
                if (i < columnIndices.Count - 1)
                    container.AddPageBreak();
            }
        }
        //creates the part of the report to compare areas that are only in the second file but not in the first
        private static void DescribeAreasOnlyInSecond(Layer district2, Layout layout, int resolution,
            ref string[] columnNames, ReportContainer container, List<int> districts2, List<PairOf<int>> columnIndices,
            int layerIndex2, string areaUnitString) {

            // For each district found only in district2, adds a heading, a map fitted to that
            // district, and a two-column table. The table lists topology, area, member count (only
            // when the layer is not a base layer) and the district2 value for every matched column
            // pair. Each district ends with a page break.
            for (int j = 0; j < districts2.Count; j++) {
                //show bookmark and insert into report
                string areaName = district2.GetFormattedValue(districts2[j], district2.IdColumn.Index);
                container.AddHeading3(areaName);
                container.AddGap(5f);
                int[] keys = new int[1] { district2.GetObjectKey(districts2[j]) };
                // FitInByKeys needs the object key, so the stored row index is converted first;
                // layerIndex2 must be the map-layer index of district2.
                layout.AllMaps[0].FitInByKeys(layerIndex2, keys);
                float sectionWidth = container.GetSectionWidth();
                float oldScale = layout.AllMaps[0].Scale;
                // The map is drawn at the enlarged scale and then put back, so the layout's scale
                // is unchanged after each district.
                layout.AllMaps[0].Scale = oldScale * BOOKMARK_SCALE_FACTOR;
                DrawMap(layout, resolution, container, sectionWidth, areaName);
                layout.AllMaps[0].Scale = oldScale;

                container.AddGap(10f);
                //create table with numeric data
                columnNames = new string[2];
                columnNames[0] = areaName;
                columnNames[1] = district2.Name;
                bool[] propertiesOfColumns = new bool[2];
                propertiesOfColumns[0] = false;
                propertiesOfColumns[1] = false;
                float[] columnHeadingWidths = new float[2];
                // A heading width of -1 is passed for both columns.
                columnHeadingWidths[0] = -1.0f;
                columnHeadingWidths[1] = -1.0f;
                container.AddTable(columnNames, propertiesOfColumns, null, 100.0f, columnHeadingWidths);
                string[] newTableRow = new string[2];
                newTableRow[0] = QuickStartManager.StringTable.Get("Topology");
                // A district counts as connected when the first dimension of its coordinate array
                // has at most one entry; otherwise it is reported as not connected.
                newTableRow[1] = district2.GetGeoObjectCoordinates(districts2[j]).GetLength(0) <= 1 ?
                    QuickStartManager.StringTable.Get("connected") : QuickStartManager.StringTable.Get("notConnected");
                container.AddTableRow(newTableRow, null, true);
                newTableRow = new string[2];
                newTableRow[0] = QuickStartManager.StringTable.Get("DistrictArea");
                // The area is shown with two decimals, followed by the unit text the caller passes
                // in.
                newTableRow[1] = district2.GetGeoArea(districts2[j]).ToString("N2") + " " + areaUnitString;
                container.AddTableRow(newTableRow, null, true);
                // in case of geographic layer the size of the district is determined by the single geographic areas
                if (!district2.IsBaseLayer) {
                    // The member count row is added only when district2 is not a base layer.
                    newTableRow = new string[2];
                    newTableRow[0] = QuickStartManager.StringTable.Get("NumberOfElements");
                    newTableRow[1] = district2.GetMemberCount(districts2[j]).ToString();
                    container.AddTableRow(newTableRow, null, true);
                }
                // Only the district2 side of each matched column pair is listed here; the column
                // name is looked up by comparing Column.Index, and it stays empty if no column has
                // that index.
                for (int k = 0; k < columnIndices.Count; k++) {
                    newTableRow = new string[2];
                    newTableRow[0] = string.Empty;
                    // look for the value in table
                    foreach (Column column in district2.Columns) {
                        if (column.Index.Equals(columnIndices[k][1])) {
                            newTableRow[0] = column.Name;
                            break;
                        }
                    }
                    newTableRow[1] = district2.GetFormattedValue(districts2[j], columnIndices[k][1]);
                    container.AddTableRow(newTableRow, null, true);
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }
        //a part of the report containinc info about the areas that are only in the first but not in the second file is created
        private static void DescribeAreasOnlyInFirst(Layer district1, Layout layout, int resolution,
            ref string[] columnNames, ReportContainer container, List<int> districts1, List<PairOf<int>> columnIndices,
            int layerIndex1, string areaUnitString) {
            // Does the same as DescribeAreasOnlyInSecond for districts found only in district1,
            // reading the [0] side of each column pair and using layerIndex1 for fitting.
            for (int j = 0; j < districts1.Count; j++) {
                //show bookmark and insert into report
                string areaName = district1.GetFormattedValue(districts1[j], district1.IdColumn.Index);
                container.AddHeading3(areaName);
                container.AddGap(5f);
                int[] keys = new int[1] { district1.GetObjectKey(districts1[j]) };
                layout.AllMaps[0].FitInByKeys(layerIndex1, keys);
                float sectionWidth = container.GetSectionWidth();
                float oldScale = layout.AllMaps[0].Scale;
                layout.AllMaps[0].Scale = oldScale * BOOKMARK_SCALE_FACTOR;
                DrawMap(layout, resolution, container, sectionWidth, areaName);
                layout.AllMaps[0].Scale = oldScale;

                container.AddGap(10f);
                //create table with numeric data
                columnNames = new string[2];
                columnNames[0] = areaName;
                columnNames[1] = district1.Name;
                bool[] propertiesOfColumns = new bool[2];
                propertiesOfColumns[0] = false;
                propertiesOfColumns[1] = false;
                float[] columnHeadingWidths = new float[2];
                columnHeadingWidths[0] = -1.0f;
                columnHeadingWidths[1] = -1.0f;
                container.AddTable(columnNames, propertiesOfColumns, null, 100.0f, columnHeadingWidths);
                string[] newTableRow = new string[2];
                newTableRow[0] = QuickStartManager.StringTable.Get("Topology");
                newTableRow[1] = district1.GetGeoObjectCoordinates(districts1[j]).GetLength(0) <= 1 ?
                    QuickStartManager.StringTable.Get("connected") : QuickStartManager.StringTable.Get("notConnected");
                container.AddTableRow(newTableRow, null, true);
                newTableRow = new string[2];
                newTableRow[0] = QuickStartManager.StringTable.Get("DistrictArea");
                newTableRow[1] = district1.GetGeoArea(districts1[j]).ToString("N2") + " " + areaUnitString;
                container.AddTableRow(newTableRow, null, true);
                // in case of geographic layer the size of the district is determined by the single geographic areas
                if (!district1.IsBaseLayer) {
                    newTableRow = new string[2];
                    newTableRow[0] = QuickStartManager.StringTable.Get("NumberOfElements");
                    newTableRow[1] = district1.GetMemberCount(districts1[j]).ToString();
                    container.AddTableRow(newTableRow, null, true);
                }
                for (int k = 0; k < columnIndices.Count; k++) {
                    newTableRow = new string[2];
                    newTableRow[0] = string.Empty;
                    // look for the value in table
                    foreach (Column column in district1.Columns) {
                        if (column.Index.Equals(columnIndices[k][0])) {
                            newTableRow[0] = column.Name;
                            break;
                        }
                    }
                    newTableRow[1] = district1.GetFormattedValue(districts1[j], columnIndices[k][0]);
                    container.AddTableRow(newTableRow, null, true);
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }
        //if there are some districts in both files a part of the report describing them is made
        private static void CompareAreasInBoth(Layer district1, Layer district2, Layout layout, int resolution,
            ref string[] columnNames, ReportContainer container, List<PairOf<int>> districts, List<PairOf<int>> columnIndices,
            int layerIndex1, int layerIndex2, string areaUnitString) {

            // For each matched pair, adds a map fitted to both districts and a four-column table:
            // row label, district1 value, district2 value and deviation. Only the rows where a
            // deviation can be computed get one.
            for (int j = 0; j < districts.Count; j++) {
                //show bookmark and insert into report
                string areaName = district1.GetFormattedValue(districts[j][0], district1.IdColumn.Index);
                container.AddHeading3(areaName);
                container.AddGap(5f);
                int[][] keys = new int[2][];
                keys[0] = new int[1] { district1.GetObjectKey(districts[j][0]) };
                keys[1] = new int[1] { district2.GetObjectKey(districts[j][1]) };
                // One FitInByKeys call with both layer indices and both keys frames the two
                // versions of the district together.
                layout.AllMaps[0].FitInByKeys(new int[2] { layerIndex1, layerIndex2 }, keys);
                float sectionWidth = container.GetSectionWidth();
                float oldScale = layout.AllMaps[0].Scale;
                layout.AllMaps[0].Scale = oldScale * BOOKMARK_SCALE_FACTOR;
                DrawMap(layout, resolution, container, sectionWidth, areaName);
                layout.AllMaps[0].Scale = oldScale;
                container.AddGap(10f);
                //create table with numeric data
                bool[] propertiesOfColumns = new bool[4];
                for (int i = 0; i < 4; i++) {
                    propertiesOfColumns[i] = false;
                }
                columnNames = new string[4];
                columnNames[0] = areaName;
                columnNames[1] = district1.Name;
                columnNames[2] = district2.Name;
                columnNames[3] = QuickStartManager.StringTable.Get("Deviation");
                // This four-column table is added without heading widths, unlike the two-column
                // tables.
                container.AddTable(columnNames, propertiesOfColumns, null, 100.0f);
                string[] newTableRow = new string[4];
                newTableRow[0] = QuickStartManager.StringTable.Get("Topology");
                newTableRow[1] = district1.GetGeoObjectCoordinates(districts[j][0]).GetLength(0) <= 1 ?
                    QuickStartManager.StringTable.Get("connected") : QuickStartManager.StringTable.Get("notConnected");
                newTableRow[2] = district2.GetGeoObjectCoordinates(districts[j][1]).GetLength(0) <= 1 ?
                    QuickStartManager.StringTable.Get("connected") : QuickStartManager.StringTable.Get("notConnected");
                // The deviation cell shows the localized "Change" text only when the two topology
                // texts differ.
                if (!newTableRow[1].Equals(newTableRow[2]))
                    newTableRow[3] = QuickStartManager.StringTable.Get("Change");
                else
                    newTableRow[3] = string.Empty;
                container.AddTableRow(newTableRow, null, true);
                newTableRow = new string[4];
                newTableRow[0] = QuickStartManager.StringTable.Get("DistrictArea");
                double area1 = district1.GetGeoArea(districts[j][0]);
                double area2 = district2.GetGeoArea(districts[j][1]);
                newTableRow[1] = area1.ToString("N2") + " " + areaUnitString;
                newTableRow[2] = area2.ToString("N2") + " " + areaUnitString;
                // The relative change is (area2 - area1) / area1 in percent format; for example,
                // 200 and 250 give 0.25, shown as 25 % with the current culture's formatting. A
                // zero area leaves the cell empty.
                if (area1 > 0)
                    newTableRow[3] = ((area2 - area1) / area1).ToString("P");
                else
                    newTableRow[3] = string.Empty;
                container.AddTableRow(newTableRow, null, true);
                    // in case of geographic layer the size of the district is determined by the single geographic areas
                    if (!district1.IsBaseLayer || !district2.IsBaseLayer) {
                        // The member count row appears when at least one layer is not a base
                        // layer; a base-layer side shows 0 and, when it is district1, leaves the
                        // deviation empty.
                        newTableRow = new string[4];
                        newTableRow[0] = QuickStartManager.StringTable.Get("NumberOfElements");
                        int memberCount1 = 0;
                        if (!district1.IsBaseLayer) {
                            memberCount1 = district1.GetMemberCount(districts[j][0]);
                        }
                        int memberCount2 = 0;
                        if (!district2.IsBaseLayer) {
                            memberCount2 = district2.GetMemberCount(districts[j][1]);
                        }
                        newTableRow[1] = memberCount1.ToString();
                        newTableRow[2] = memberCount2.ToString();
                        // Example: counts of 4 and 5 give (5 - 4) / 4 = 0.25 in percent format.
                        if (memberCount1 > 0)
                            newTableRow[3] = ((float)(memberCount2 - memberCount1) / ((float)memberCount1)).ToString("P");
                        else
                            newTableRow[3] = string.Empty;
                        container.AddTableRow(newTableRow, null, true);
                    }
                    // Walks every matched column pair, but a value row is added only when both
                    // columns have the same non-Text type; other pairs produce no row.
                    for (int i = 0; i < columnIndices.Count; i++) {
                        newTableRow = new string[4];
                        newTableRow[0] = string.Empty;
                        // look for the value in table
                        foreach (Column column in district1.Columns) {
                            if (column.Index.Equals(columnIndices[i][0])) {
                                newTableRow[0] = column.Name;
                                break;
                            }
                        }
                        newTableRow[1] = string.Empty;
                        newTableRow[2] = string.Empty;
                        newTableRow[3] = string.Empty;
                        // numeric values
                        if (district1.Columns[columnIndices[i][0]].Type == district2.Columns[columnIndices[i][1]].Type &&
                            district1.Columns[columnIndices[i][0]].Type != LayerColumnType.Text) {
                            // The values are compared as decimals; for example, 40 and 30 give
                            // -0.25 in percent format. A DBNull on either side, or a zero first
                            // value, leaves the deviation empty.
                            object value1
                                = district1.GetValue(districts[j][0], columnIndices[i][0]);
                            object value2
                                = district2.GetValue(districts[j][1], columnIndices[i][1]);
                            if (!Convert.IsDBNull(value1) && !Convert.IsDBNull(value2)) {
                                decimal val1 = Convert.ToDecimal(value1);
                                decimal val2 = Convert.ToDecimal(value2);
                                if (val1 != 0)
                                    newTableRow[3] = ((val2 - val1) / val1).ToString("P");
                            }
                            // The two value cells show each layer's formatted values, even when no
                            // deviation could be computed.
                            newTableRow[1] = district1.GetFormattedValue(districts[j][0], columnIndices[i][0]);
                            newTableRow[2] = district2.GetFormattedValue(districts[j][1], columnIndices[i][1]);
                            container.AddTableRow(newTableRow, null, true);
                        }
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }
        //computes the means of the diagram columns for both the given layers
        private static void ComputeAverages(Layer district1, Layer district2, List<int> columnIndices1, List<int> columnIndices2,
            List<PairOf<int>> columnIndices, out double[,] columnAverages, out double[] columnAverages1, out double[] columnAverages2) {
            // Averages each column over the rows where it is not DBNull, and stores 0 when a
            // column has no values. Example: 10, DBNull, 30 gives (10 + 30) / 2 = 20.
            // columnAverages[i, 0] is for district1 and [i, 1] for district2, one row per matched
            // pair; the 1-D arrays are for the unmatched columns of each layer.
            columnAverages = new double[columnIndices.Count, 2];
            for (int i = 0; i < columnIndices.Count; i++) {
                double sum = 0, count = 0;
                for (int j = 0; j < district1.ObjectCount; j++) {
                    object value = district1.GetValue(j, columnIndices[i][0]);
                    if (!Convert.IsDBNull(value)) {
                        sum += Convert.ToDouble(value);
                        count++;
                    }
                }
                // A zero average later keeps CreateColumnDiagrams from dividing by it, so a column
                // with no values charts as zero bars.
                if (count > 0) {
                    columnAverages[i, 0] = sum / count;
                } else {
                    columnAverages[i, 0] = 0;
                }
                sum = 0;
                count = 0;
                for (int j = 0; j < district2.ObjectCount; j++) {
                    object value = district2.GetValue(j, columnIndices[i][1]);
                    if (!Convert.IsDBNull(value)) {
                        sum += Convert.ToDouble(value);
                        count++;
                    }
                }
                if (count > 0) {
                    columnAverages[i, 1] = sum / count;
                } else {
                    columnAverages[i, 1] = 0;
                }
            }
            // The district1-only columns are averaged over district1's rows in the same way.
            columnAverages1 = new double[columnIndices1.Count];
            for (int i = 0; i < columnIndices1.Count; i++) {
                double sum = 0, count = 0;
                for (int j = 0; j < district1.ObjectCount; j++) {
                    object value = district1.GetValue(j, columnIndices1[i]);
                    if (!Convert.IsDBNull(value)) {
                        sum += Convert.ToDouble(value);
                        count++;
                    }
                }
                if (count > 0) {
                    columnAverages1[i] = sum / count;
                } else {
                    columnAverages1[i] = 0;
                }
            }
            // The district2-only columns are averaged the same way over district2's rows.
            columnAverages2 = new double[columnIndices2.Count];
            for (int i = 0; i < columnIndices2.Count; i++) {
                double sum = 0, count = 0;
                for (int j = 0; j < district2.ObjectCount; j++) {
                    object value = district2.GetValue(j, columnIndices2[i]);
                    if (!Convert.IsDBNull(value)) {
                        sum += Convert.ToDouble(value);
                        count++;
                    }
                }
                if (count > 0) {
                    columnAverages2[i] = sum / count;
                } else {
                    columnAverages2[i] = 0;
                }
            }
        }
        //makes the lists in which the layers' districts are sorted into districts2 that only exist in the layer2, districts1 in layer 1 and districts containing districts existing in both
        private void MatchDistricts(Layer layer1, Layer layer2, int matchingIndex1, int matchingIndex2, List<int> districts1, List<int> districts2, List<PairOf<int>> districts) {
            // Sorts each layer's formatted match-column values with the same natural comparer and
            // walks both sorted lists together. It sorts row indices into pairs matched by name,
            // rows found only in layer1, and rows found only in layer2. Repeated names are
            // collapsed, so the extra rows appear in none of the lists.
            string[] names1 = new string[layer1.ObjectCount];
            string[] names2 = new string[layer2.ObjectCount];
            int[] keys1 = new int[layer1.ObjectCount];
            int[] keys2 = new int[layer2.ObjectCount];
            for (int i = 0; i < layer1.ObjectCount; i++) {
                names1[i] = layer1.GetFormattedValue(i, matchingIndex1);
                // keys1 and keys2 start as row positions and are sorted together with the names,
                // so after sorting keysN[i] is the row of namesN[i].
                keys1[i] = i;
            }
            for (int i = 0; i < layer2.ObjectCount; i++) {
                names2[i] = layer2.GetFormattedValue(i, matchingIndex2);
                keys2[i] = i;
            }
            NaturalStringComparer comparer = new NaturalStringComparer();
            // Both lists must be sorted with the same comparer that the merge below uses to
            // compare them, otherwise the merge steps would go out of step.
            Array.Sort(names1, keys1, comparer);
            Array.Sort(names2, keys2, comparer);
            int index = 0;
            //compares the ordered two lists
            for (int i = 0; i < names1.Length; i++) {
                // The merge steps by the natural order both name arrays are sorted in.
                while (index < names2.Length && comparer.Compare(names1[i], names2[index]) > 0) {
                    // A layer2 name that sorts before the current layer1 name has no partner in
                    // layer1.
                    districts2.Add(keys2[index]);
                    index++;
                }
                // Once layer2 is used up, every remaining layer1 name goes to the layer1-only
                // list.
                if (index >= names2.Length) {
                    districts1.Add(keys1[i]);
                } else {
                    //because of multiple entries there may be the problem of sorting extra and double strings
                    //a layer with multiple equal entries is handled first, a second equal sting will be thrown into the
                    //names1-only part or in the district2-only part
                    if (names1[i].Equals(names2[index])) {
                        // A single layer2 match: the pair is recorded, any later equal names in
                        // layer1 are skipped, and layer2 moves past the one match.
                        if (index + 1 == names2.Length || !names2[index].Equals(names2[index + 1])) {
                            districts.Add(new PairOf<int>(keys1[i], keys2[index]));
                            // Skipping equal layer1 names drops those rows from every list; for
                            // example, names1 A, A and names2 A give one pair and nothing else.
                            while (i + 1 < names1.Length && names1[i].Equals(names1[i + 1]))
                                i++;
                            index++;
                            continue;
                        }
                    }
                    //a layer with multiple equal entries is always handled first, a second equal sting will go to get removed
                    if (names1[i].Equals(names2[index])) {
                        // When layer2 holds the name more than once, one pair is made with the
                        // first occurrence and the rest are skipped. Example: names1 A, B, B, D
                        // and names2 A, C, D, D give pairs A and D (first D), layer1-only B and B,
                        // and layer2-only C.
                        districts.Add(new PairOf<int>(keys1[i], keys2[index]));
                        while (index < names2.Length && names2[index].Equals(names1[i]))
                            index++;
                    } else {
                        // Equal-ordered names that are not equal strings under Equals also land
                        // here as layer1-only.
                        districts1.Add(keys1[i]);
                    }
                }
            }
            // Layer2 names left after the merge have no partner and go to the layer2-only list.
            while (index < names2.Length) {
                districts2.Add(keys2[index]);
                index++;
            }
        }
        //determines which columns in layer1 has a match, so a match() in the other layer2 if multicolumn 
        //district IDs, etc -all not matching columns- will be thrown into special lists
        private static void MatchColumns(Layer layer1, Layer layer2, int matchingColumn1, int matchingColumn2,
            List<int> columnIndices1, List<int> columnIndices2, List<PairOf<int>> columnIndices, List<string> colNames1,
            List<string> colNames2, List<string> colNames) {
            // Pairs the Integer and Double columns of layer1 with the first Integer or Double
            // column of the same name in layer2. ID columns, owner columns and the matching
            // columns are left out. Unpaired numeric columns of each layer go to that layer's own
            // index and name lists.
            Dictionary<int, bool> colsUsed = new Dictionary<int, bool>();
            foreach (Column column in layer1.Columns) {
                if (column.Type == LayerColumnType.Integer || column.Type == LayerColumnType.Double) {
                    // ID, owner and matching columns hold identifiers, so they are not treated as
                    // values to compare.
                    if (!column.IsIdColumn && !column.IsOwnerColumn && column.Index != matchingColumn1) {
                        int equalColumnIndex = -1;
                        foreach (Column column2 in layer2.Columns) {
                            if (column2.Type == LayerColumnType.Integer || column2.Type == LayerColumnType.Double) {
                                if (!column2.IsIdColumn && !column2.IsOwnerColumn && column2.Index != matchingColumn2) {
                                    // Names must be exactly equal under string.Equals, which is
                                    // case-sensitive.
                                    if (column.Name.Equals(column2.Name)) {
                                        equalColumnIndex = column2.Index;
                                        break;
                                    }
                                }
                            }
                        }
                        if (equalColumnIndex > -1) {
                            columnIndices.Add(new PairOf<int>(column.Index, equalColumnIndex));
                            colNames.Add(column.Name);
                            // The dictionary marks layer2 columns that already have a partner, so
                            // the second pass does not list them again as layer2-only.
                            colsUsed[equalColumnIndex] = true;
                        } else {
                            columnIndices1.Add(column.Index);
                            colNames1.Add(column.Name);
                        }
                    }
                }
            }
            // The second pass applies the same type and role filters to layer2, without the name
            // check.
            foreach (Column column in layer2.Columns) {
                if (column.Type == LayerColumnType.Integer || column.Type == LayerColumnType.Double) {
                    if (!colsUsed.ContainsKey(column.Index)) {
                        if (!column.IsIdColumn && !column.IsOwnerColumn && column.Index != matchingColumn2) {
                            columnIndices2.Add(column.Index);
                            colNames2.Add(column.Name);
                        }
                    }
                }
            }
        }
        //sets some layout aspects, scale, etc pp
        //Main Series for balks
        //distinguish between good and bad values (adjust to the usage of the normal code)
        public static UltraChart GetOverviewCompositeChart(double max, double interval, int balkNumber) {
            // Builds a composite chart from two chart areas with the same full bounds, drawn over
            // each other. area1 holds a column layer, and area2 holds a line layer on a grouped x
            // axis. Both y axes use the range max(100 - interval, 0) to 100 + interval, so the
            // bars and the reference line share one scale.
            ChartArea area1 = new ChartArea();

            AxisItem xAxisItem = new AxisItem();
            xAxisItem.DataType = AxisDataType.String;
            xAxisItem.Extent = 45;
            xAxisItem.Key = "axis1";
            xAxisItem.Labels.Flip = false;
            xAxisItem.Labels.HorizontalAlign = StringAlignment.Center;
            xAxisItem.Labels.ItemFormatString = @"<ITEM_LABEL>";
            xAxisItem.Labels.Orientation = TextOrientation.Horizontal;
            xAxisItem.Labels.OrientationAngle = 0;
            xAxisItem.Labels.SeriesLabels.Flip = false;
            xAxisItem.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            xAxisItem.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            xAxisItem.Labels.SeriesLabels.OrientationAngle = 0;
            xAxisItem.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            xAxisItem.Labels.VerticalAlign = StringAlignment.Near;
            xAxisItem.MajorGridLines.AlphaLevel = 255;
            xAxisItem.MajorGridLines.Color = Color.Gainsboro;
            xAxisItem.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            xAxisItem.MajorGridLines.Thickness = 1;
            xAxisItem.MajorGridLines.Visible = true;
            xAxisItem.MinorGridLines.AlphaLevel = 255;
            xAxisItem.MinorGridLines.Color = Color.LightGray;
            xAxisItem.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            xAxisItem.MinorGridLines.Thickness = 1;
            xAxisItem.MinorGridLines.Visible = false;
            xAxisItem.OrientationType = AxisNumber.X_Axis;
            xAxisItem.ScrollScale.Height = 10;
            xAxisItem.ScrollScale.Visible = false;
            xAxisItem.ScrollScale.Width = 15;
            xAxisItem.SetLabelAxisType = SetLabelAxisType.ContinuousData;
            xAxisItem.TickmarkInterval = 0;
            xAxisItem.Margin.Far.Value = 5;
            // The series label angle depends on the number of bar groups: below 30 it is -33,
            // below 50 it is -45, and otherwise -90.
            if (balkNumber < 30) {
                xAxisItem.Labels.SeriesLabels.OrientationAngle = -33;
            } else if (balkNumber < 50) {
                xAxisItem.Labels.SeriesLabels.OrientationAngle = -45;
            } else
                xAxisItem.Labels.SeriesLabels.OrientationAngle = -90;
            xAxisItem.Labels.SeriesLabels.Orientation = TextOrientation.VerticalLeftFacing;


            AxisItem yAxisItem = new AxisItem();
            yAxisItem.DataType = AxisDataType.Numeric;
            yAxisItem.Extent = 30;
            yAxisItem.Key = "axis2";
            yAxisItem.Labels.Flip = false;
            yAxisItem.Labels.HorizontalAlign = StringAlignment.Near;
            yAxisItem.Labels.ItemFormatString = "";
            yAxisItem.Labels.Orientation = TextOrientation.Horizontal;
            yAxisItem.Labels.OrientationAngle = 0;
            yAxisItem.Labels.SeriesLabels.Flip = false;
            yAxisItem.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            yAxisItem.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            yAxisItem.Labels.SeriesLabels.OrientationAngle = 0;
            yAxisItem.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            yAxisItem.Labels.VerticalAlign = StringAlignment.Center;
            yAxisItem.MajorGridLines.AlphaLevel = 255;
            yAxisItem.MajorGridLines.Color = Color.Gainsboro;
            yAxisItem.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            yAxisItem.MajorGridLines.Thickness = 1;
            yAxisItem.MajorGridLines.Visible = true;
            yAxisItem.MinorGridLines.AlphaLevel = 255;
            yAxisItem.MinorGridLines.Color = Color.LightGray;
            yAxisItem.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            yAxisItem.MinorGridLines.Thickness = 1;
            yAxisItem.MinorGridLines.Visible = false;
            yAxisItem.OrientationType = AxisNumber.Y_Axis;
            yAxisItem.ScrollScale.Height = 10;
            yAxisItem.ScrollScale.Visible = false;
            yAxisItem.ScrollScale.Width = 15;
            yAxisItem.SetLabelAxisType = SetLabelAxisType.ContinuousData;
            yAxisItem.TickmarkInterval = 0;
            yAxisItem.Margin.Far.Value = 5;
            // With a custom range, an interval of 60 gives 40 to 160; an interval of 110 or more
            // puts the minimum at 0.
            yAxisItem.RangeType = AxisRangeType.Custom;
            yAxisItem.RangeMin = Math.Max(100.0 - interval, 0);
            yAxisItem.RangeMax = 100.0 + interval;

            // The x axis is added before the y axis, and CreateColumnDiagrams depends on that
            // order when it reads Axes[0] and Axes[1].
            area1.Axes.Add(xAxisItem);
            area1.Axes.Add(yAxisItem);
            // Bounds given as a percentage of 0 to 100 make area1 fill the whole chart.
            area1.Bounds = new Rectangle(0, 0, 100, 100);
            area1.BoundsMeasureType = MeasureType.Percentage;
            area1.Key = "area1";
            area1.Border.Color = Color.Transparent;
            area1.Border.CornerRadius = 0;
            area1.PE = new PaintElement();

            AxisItem xAxisItem2 = new AxisItem();
            xAxisItem2.DataType = AxisDataType.String;

            xAxisItem2.Extent = 45;
            xAxisItem2.Key = "axis1";
            xAxisItem2.Labels.Flip = false;
            xAxisItem2.Labels.HorizontalAlign = StringAlignment.Center;
            xAxisItem2.Labels.ItemFormatString = "";
            xAxisItem2.Labels.Orientation = TextOrientation.Horizontal;
            xAxisItem2.Labels.OrientationAngle = 0;
            xAxisItem2.Labels.SeriesLabels.Flip = false;
            xAxisItem2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Center;
            xAxisItem2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            xAxisItem2.Labels.SeriesLabels.OrientationAngle = 0;
            xAxisItem2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            xAxisItem2.Labels.VerticalAlign = StringAlignment.Near;
            xAxisItem2.MajorGridLines.AlphaLevel = 255;
            xAxisItem2.MajorGridLines.Color = Color.Gainsboro;
            xAxisItem2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            xAxisItem2.MajorGridLines.Thickness = 1;
            xAxisItem2.MajorGridLines.Visible = false;
            xAxisItem2.MinorGridLines.AlphaLevel = 255;
            xAxisItem2.MinorGridLines.Color = Color.LightGray;
            xAxisItem2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            xAxisItem2.MinorGridLines.Thickness = 1;
            xAxisItem2.MinorGridLines.Visible = false;
            xAxisItem2.OrientationType = AxisNumber.X_Axis;
            xAxisItem2.ScrollScale.Height = 10;
            xAxisItem2.ScrollScale.Visible = false;
            xAxisItem2.ScrollScale.Width = 15;
            // GroupBySeries places the line points in the same groups as the bars below them.
            xAxisItem2.SetLabelAxisType = SetLabelAxisType.GroupBySeries;
            xAxisItem2.TickmarkInterval = 0;
            xAxisItem2.Margin.Far.Value = 5;

            AxisItem yAxisItem2 = new AxisItem();
            yAxisItem2.DataType = AxisDataType.Numeric;
            yAxisItem2.Extent = 30;
            yAxisItem2.Key = "axis2";
            yAxisItem2.Labels.Flip = false;
            yAxisItem2.Labels.HorizontalAlign = StringAlignment.Near;
            // Labels on this axis show the data value with two digits followed by a percent sign,
            // with a tick every 10 units.
            yAxisItem2.Labels.ItemFormatString = "<DATA_VALUE:00> %";
            yAxisItem2.Labels.Orientation = TextOrientation.Horizontal;
            yAxisItem2.Labels.OrientationAngle = 0;
            yAxisItem2.Labels.SeriesLabels.Flip = false;
            yAxisItem2.Labels.SeriesLabels.HorizontalAlign = StringAlignment.Near;
            yAxisItem2.Labels.SeriesLabels.Orientation = TextOrientation.Horizontal;
            yAxisItem2.Labels.SeriesLabels.OrientationAngle = 0;
            yAxisItem2.Labels.SeriesLabels.VerticalAlign = StringAlignment.Center;
            yAxisItem2.Labels.VerticalAlign = StringAlignment.Center;
            yAxisItem2.MajorGridLines.AlphaLevel = 255;
            yAxisItem2.MajorGridLines.Color = Color.Gainsboro;
            yAxisItem2.MajorGridLines.DrawStyle = LineDrawStyle.Dot;
            yAxisItem2.MajorGridLines.Thickness = 1;
            yAxisItem2.MajorGridLines.Visible = true;
            yAxisItem2.MinorGridLines.AlphaLevel = 255;
            yAxisItem2.MinorGridLines.Color = Color.LightGray;
            yAxisItem2.MinorGridLines.DrawStyle = LineDrawStyle.Dot;
            yAxisItem2.MinorGridLines.Thickness = 1;
            yAxisItem2.MinorGridLines.Visible = false;
            yAxisItem2.OrientationType = AxisNumber.Y_Axis;
            yAxisItem2.ScrollScale.Height = 10;
            yAxisItem2.ScrollScale.Visible = false;
            yAxisItem2.ScrollScale.Width = 15;
            yAxisItem2.SetLabelAxisType = SetLabelAxisType.ContinuousData;
            yAxisItem2.TickmarkInterval = 10;
            yAxisItem2.RangeType = AxisRangeType.Custom;
            yAxisItem2.RangeMin = Math.Max(100.0 - interval, 0);
            yAxisItem2.RangeMax = 100.0 + interval;
            yAxisItem2.Margin.Far.Value = 5;
            
            ChartArea area2 = new ChartArea();
            area2.Axes.Add(xAxisItem2);
            area2.Axes.Add(yAxisItem2);
            area2.Bounds = new Rectangle(0, 0, 100, 100);
            area2.BoundsMeasureType = MeasureType.Percentage;
            area2.Key = "area2";
            area2.PE = new PaintElement();
            area2.Border.Color = Color.Transparent;
            area2.Border.CornerRadius = 0;
            UltraChart chart = new UltraChart();
            chart.Border.Color = System.Drawing.Color.White;
            chart.Border.CornerRadius = 0;
            chart.BorderStyle = BorderStyle.None;
            // A composite chart draws nothing by itself; it uses the areas and layers added below.
            chart.ChartType = ChartType.CompositeChart;

            // axis charts
            chart.CompositeChart.ChartAreas.Add(area1);
            // area1 is ChartAreas[0] and area2 is ChartAreas[1], which is the order the resolution
            // scaling in CreateColumnDiagrams relies on.
            chart.CompositeChart.ChartAreas.Add(area2);
            //set the model style
            chart.ColorModel.ModelStyle = ColorModels.CustomSkin;
            

            // Each layer binds to its axes by key within its own area, so the reused keys "axis1"
            // and "axis2" pick area1's axes here.
            ChartLayerAppearance defaultChartLayerAppearance = new ChartLayerAppearance();
            defaultChartLayerAppearance.AxisXKey = "axis1";
            defaultChartLayerAppearance.AxisY2Key = "axis1";
            defaultChartLayerAppearance.AxisYKey = "axis2";
            defaultChartLayerAppearance.ChartAreaKey = "area1";
            defaultChartLayerAppearance.ChartType = ChartType.ColumnChart;
            defaultChartLayerAppearance.Key = "chartLayer1";

            ChartLayerAppearance chLyAppearance2 = new ChartLayerAppearance();
            chLyAppearance2.AxisXKey = "axis1";
            chLyAppearance2.AxisYKey = "axis2";
            chLyAppearance2.ChartAreaKey = "area2";
            // The second layer is a line chart in area2, which CreateColumnDiagrams fills with the
            // gray points at 100.
            chLyAppearance2.ChartType = ChartType.LineChart;
            chLyAppearance2.Key = "chartLayer2";
            // Layer 0 is the column layer and layer 1 the line layer, the indexes used when the
            // series are added.
            chart.CompositeChart.ChartLayers.AddRange(new ChartLayerAppearance[] { defaultChartLayerAppearance, chLyAppearance2, });

            // lines appearance
            chart.Data.EmptyStyle.LineStyle.DrawStyle = LineDrawStyle.Dash;
            chart.Data.EmptyStyle.LineStyle.EndStyle = LineCapStyle.Flat;
            chart.Data.EmptyStyle.LineStyle.MidPointAnchors = false;
            chart.Data.EmptyStyle.LineStyle.StartStyle = LineCapStyle.Flat;

            // color settings
            chart.ForeColor = SystemColors.ControlText;

            // legend
            chart.Legend.Location = LegendLocation.Bottom;
            chart.Legend.Visible = true;

            chart.Location = new Point(0, 0);
            chart.Name = "ultraChart1";
            // This fixed size is replaced by the chartSize that CreateColumnDiagrams assigns
            // before drawing.
            chart.Size = new System.Drawing.Size(479, 351);
            chart.TabIndex = 3;
            chart.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            chart.Tooltips.TooltipControl = null;
            chart.Tooltips.UseControl = false;
            return chart;

        }
        //releases the file stream controlling the memory usage
        private void closeReportStream() {
            // Closes and disposes the current stream and sets the field to null, so calling it
            // again does nothing.
            if (_pdfReportStream != null) {
                _pdfReportStream.Close();
                _pdfReportStream.Dispose();
                _pdfReportStream = null;
            }
        }
        #endregion

        #region Event handlers
        // handles the _regioApplication.BeforeApplicationQuit event
        static void Handle_RegioApplication_BeforeApplicationQuit(CancelEventArgs e) {

            // The quit continues only if the presenter agreed to close or none was open.
            if (CloseReportPresenter()) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }
        // handles the _regioApplication.BeforeCloseProject event
        static void Handle_RegioApplication_BeforeCloseProject(CancelEventArgs e) {

            // Closing the project is cancelled when an open presenter refuses to close, so the
            // layout and stream it uses stay in place.
            if (CloseReportPresenter()) {
                e.Cancel = false;
            } else {
                e.Cancel = true;
            }
        }
        #endregion

        #region IReportCreator Members

        ReportMapType IReportCreator.ReportMapType {
            // Tells the presenter to show a map with bookmarks, which it gets through
            // GetMapWithBookmarks.
            get { return ReportMapType.MapWithBookmarks; }
        }

        MapBookmarksContainer IReportCreator.GetMapWithBookmarks() {
            // Pairs the test map with the current bookmark array, whose element 0 is the overview.
            return new MapBookmarksContainer(getMap(), _bookmarks);
        }

        void IReportCreator.FormatLayoutForBookmark(int index) {
            // Resizes the section for the given bookmark index and shows that bookmark, so the
            // index must be within _bookmarks.
            formatLayoutForBookmarks(index, true);
        }

        Layout[] IReportCreator.Layouts {
            // Returns the single-element layout array that createMap built.
            get { return _testLayouts; }
        }

        MemoryStream IReportCreator.CreateReport() {
            // Each call rebuilds the report and disposes the stream returned earlier.
            return createReport();
        }

        /// <summary>
        /// Closes the virtual layout and the report stream, then clears the flag so that Start can
        /// open a new comparison.
        /// </summary>
        void IReportCreator.ReportPresenterClosed() {
            // close test layout
            QuickStartManager.RegioApplication.Project.CloseVirtualLayout(_testLayouts[0]);
            // close report stream
            closeReportStream();
            _isReportPresenterVisible = false;
        }

        string IReportCreator.GetCreateReportProgressID() {
            // The progress ID the presenter uses while it regenerates the report.
            return "Progress_CreateReport";
        }

        #endregion
    }
}
