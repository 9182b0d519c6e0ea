/*
 * Builds a comparison of two district layers from the open project and shows it in a report
 * presenter as a PDF stream plus an interactive map with bookmarks. Start validates the project
 * and the dialog's choices, then go runs createMap, createBookmarks and createReport in that order
 * on one shared static instance, because each later step reads the virtual layout and layer fields
 * the earlier ones set. Districts of the two layers are paired by their formatted id values and
 * columns by equal names, and these pairs drive both the bookmark list and the per-district report
 * pages. The presenter calls back through IReportCreator to reformat the layout per bookmark,
 * rebuild the report and release the layout and stream when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using SymeLor.GeoMarketing.Gui.ReportPresenter;
using SymeLor.GeoMarketing.Reporting;
using System.IO;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;
using Infragistics.UltraChart.Core;
using Infragistics.Win.UltraWinChart;
using Infragistics.UltraChart.Data.Series;
using Infragistics.UltraChart.Interfaces;
using Infragistics.UltraChart.Resources.Appearance;
using Infragistics.UltraChart.Shared.Styles;

namespace SymeLor.GeoMarketing.Gui.TaskCompareDistricts
{
    // singletonclass task CompareDistricts
    internal class Task : IReportCreator
    {
        #region private constants

        /// <summary>
        /// Multiplier applied to the scale after fitting a map to one or two districts, used both
        /// for bookmarks and for the report's district maps; a fitted scale of 50000 becomes 55000.
        /// </summary>
        private const float BOOKMARK_SCALE_FACTOR = 1.1f;
        /// <summary>
        /// Page size in layout units: 21000 x 29700 is 100 times the 210 x 297 passed to
        /// CreateNewSection, and GetSize divides the section size by 100 before comparing it with a
        /// width in millimetres. The overview uses the full height, bookmark sections use HEIGHT /
        /// 2, which is 14850.
        /// </summary>
        private const int WIDTH = 21000;
        private const int HEIGHT = 29700;
        
        #endregion private constants

        #region private memberfields

        /// <summary>
        /// Bookmarks handed to the presenter: index 0 is the overview, followed by the matched
        /// pairs, then districts only in the first layer, then districts only in the second.
        /// formatLayoutForBookmarks relies on this layout, treating index 0 as a full page and
        /// every other index as a half page. It starts as an empty array rather than null.
        /// </summary>
        private MapBookmark[] _bookmarks = new MapBookmark[0];

        /// <summary>
        /// Single instance created on the first Start that passes the checks; the close handlers
        /// are subscribed in the same block, so they are added only once.
        /// </summary>
        private static Task _instance;
        /// <summary>
        /// Holds one virtual layout created by createMap; its first page carries the single map
        /// used for bookmarks, for the presenter and for every report bitmap.
        /// </summary>
        private Layout[] _testLayouts;
        /// <summary>
        /// Layers chosen in the dialog, stored by go so createMap and createReport can read them
        /// from fields; the location layers are checked for null wherever they are used.
        /// </summary>
        private Layer _district1;
        private Layer _district2;
        private Layer _location1;
        private Layer _location2;
        /// <summary>
        /// When true, createMap inserts background maps of city points chosen by the country
        /// metadata of the districtings' base layers.
        /// </summary>
        private bool _useCityPoints;
        /// <summary>
        /// Last rendered PDF. This instance owns it: closeReportStream closes it before each new
        /// report and when the presenter closes.
        /// </summary>
        private MemoryStream _pdfReportStream;
        /// <summary>
        /// Static so the static CloseReportPresenter can reach it. createDefaultComparisonReport
        /// calls BeginUpdateLayout and EndUpdateLayout on it, so it must be assigned before
        /// createReport runs.
        /// </summary>
        private static ReportPresenter.ReportPresenter _reportPresenter;
        /// <summary>
        /// Prevents a second presenter: set after Show in go, cleared in ReportPresenterClosed, and
        /// checked by Start and CloseReportPresenter.
        /// </summary>
        private static bool _isReportPresenterVisible;

        #endregion private memberfields

        #region public static methods

        /// <summary>
        /// Entry point. Returns silently if a presenter is already open, and stops with a message
        /// when no project is open or the project holds fewer than two district layers. On OK it
        /// rejects identical layers and layers without districts before calling go; cancelling the
        /// dialog only disposes it.
        /// </summary>
        public static void Start()
        {
            // open report presenter is only possible once
            if (_isReportPresenterVisible)
            {
                return;
            }
            if (!GuiComponentAccessor.Instance.RegioApplication.IsProjectOpen)
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompareDistricts_Msg_NoProjectOpen"));
                return;
            }
            // The count decides which message to show: zero and one each have their own text, two
            // or more continue to the dialog.
            int districtLayerCount = CountDistrictLayersInProject();
            if (districtLayerCount == 0)
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompareDistricts_Msg_NoDistrictLayerInProject"));
                return;
            }
            else if (districtLayerCount == 1)
            {
                GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompareDistricts_Msg_OnlyOneDistrictLayerInProject"));
                return;
            }

            // Creating the singleton and subscribing in one block keeps the handlers from being
            // added again on later starts; nothing in this class unsubscribes them.
            if (_instance == null)
            {
                _instance = new Task();
                GuiComponentAccessor.Instance.RegioApplication.BeforeCloseProject += new DefaultCancelHandler(Handle_RegioApplication_BeforeCloseProject);
                GuiComponentAccessor.Instance.RegioApplication.BeforeApplicationQuit += new DefaultCancelHandler(Handle_RegioApplication_BeforeApplicationQuit);
            }

            frmGetCompareParameters frmGetLayers = new frmGetCompareParameters();
            if (frmGetLayers.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
            {
                Layer district1 = frmGetLayers.GetDistrict1();
                Layer district2 = frmGetLayers.GetDistrict2();
                // Comparing a layer with itself is refused here with a message; go repeats the
                // same check and returns silently.
                if (district1 == district2)
                {
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompareDistricts_Msg_EqualLayers"));
                    frmGetLayers.Dispose();
                    return;
                }
                // A layer without districts leaves nothing to match; go also repeats this guard.
                if (district1.ObjectCount == 0 || district2.ObjectCount == 0)
                {
                    GuiMessages.ShowMessage(GuiManager.StringTable.Get("Task_CompareDistricts_Msg_LayerContainsNoDistricts"));
                    frmGetLayers.Dispose();
                    return;
                }
                // Location layers and the city-points flag come straight from the dialog; go
                // stores them and builds the map, bookmarks and report.
                _instance.go(district1, district2, frmGetLayers.GetLocation1(), frmGetLayers.GetLocation2(), frmGetLayers.GetUseCityPoints());
            }
            // The dialog is disposed on both the OK path and the cancel path. The early returns
            // inside the OK branch dispose it themselves.
            frmGetLayers.Dispose();
        }

        /// <summary>
        /// Used by both close handlers: returns the presenter's own Close result when one is
        /// visible, so a presenter that refuses to close makes the caller cancel; with no presenter
        /// it returns true.
        /// </summary>
        public static bool CloseReportPresenter()
        {
            if (_isReportPresenterVisible)
            {
                return _reportPresenter.Close();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Counts layers whose Type is District; Start only needs to tell 0, 1 and more apart, but
        /// the loop counts all of them.
        /// </summary>
        private static int CountDistrictLayersInProject()
        {
            // counts the number of district layers in the current project
            int districtLayerCount = 0;
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                if (layer.Type == LayerType.District)
                {
                    districtLayerCount++;
                }
            }
            return districtLayerCount;
        }

        #endregion public static methods

        #region private methods

        /// <summary>
        /// Runs the whole build. The parameters go into fields first because createMap and
        /// createReport take their layers from the fields, not from arguments. Any exception is
        /// handed to HandleUnexpectedException and not rethrown, so Start returns normally either
        /// way.
        /// </summary>
        private void go(Layer district1, Layer district2, Layer location1, Layer location2, bool useCityPoints)
        {
            try
            {
                _district1 = district1;
                _district2 = district2;
                _location1 = location1;
                _location2 = location2;
                _useCityPoints = useCityPoints;

                Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
                // Repeats Start's checks so go returns without a message if called with unusable
                // layers.
                if (district1 == null || district2 == null || district1 == district2)
                {
                    return;
                }
                if (district1.ObjectCount == 0 || district2.ObjectCount == 0)
                {
                    return;
                }
                // Placeholder array; createMap replaces it with a new one holding the virtual
                // layout.
                _testLayouts = new Layout[1];

                // createMap must run first, since createBookmarks reads _testLayouts[0].AllMaps[0]
                // and the layers it inserted. The id column serves as matching column here, the
                // same choice createReport makes, so the bookmark order and the report's district
                // pages come from identical matches.
                createMap();
                createBookmarks(district1, district2, district1.IdColumn.Index, district2.IdColumn.Index);

                // The bookmark pass resized the section and moved the map many times; the layout's
                // local dirty flag is cleared after it.
                _testLayouts[0].IsLocalDirty = false;

                // The presenter is created before createReport because the report code calls
                // _reportPresenter.BeginUpdateLayout. The visible flag is set only after Show
                // returns; if anything earlier throws, it stays false and Start can run again.
                _reportPresenter = new ReportPresenter.ReportPresenter(this);
                _reportPresenter.Show(GuiComponentAccessor.Instance.MdiParent, createReport());
                _isReportPresenterVisible = true;
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Shortcut to the single map of the virtual layout; valid only after createMap has filled
        /// _testLayouts[0].
        /// </summary>
        private Map getMap()
        {
            return _testLayouts[0].AllMaps[0];
        }

        /// <summary>
        /// Computes one bookmark per district and fills _bookmarks. For each district or district
        /// pair it fits the map, then records the resulting center and the scale times 1.1, and at
        /// the end it restores the overview view. The progress range is the number of district
        /// bookmarks, with one step each.
        /// </summary>
        private void createBookmarks(Layer district1, Layer district2, int matchingColumn1, int matchingColumn2)
        {
            List<int> indices1 = new List<int>();
            List<int> indices2 = new List<int>();
            List<PairOf<int>> indices = new List<PairOf<int>>();

            // Same match call as createDefaultComparisonReport, so the bookmarks after the
            // overview follow the same order as the report's district pages: pairs, first-only,
            // second-only.
            MatchDistricts(district1, district2, matchingColumn1, matchingColumn2, indices1, indices2, indices);

            Progress progress = null;
            try
            {
                // Progress maximum is the total of all three lists; the overview bookmark takes no
                // step.
                progress = new Progress("Progress_CreateMapSections", 0, indices1.Count + indices2.Count + indices.Count, 0, false);
                progress.UseText = true;
                progress.Text = GuiManager.StringTable.Get("Task_CompareDistricts_Progress_CreateMapSections");
                progress.Value = 0;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

                // Looks up by key where createMap put each district layer in the map; the indices
                // are passed to FitInByKeys and stay -1 if a layer is not found.
                int layerIndex1 = -1;
                int layerIndex2 = -1;
                foreach (MapLayer layer in _testLayouts[0].AllMaps[0].MapLayers)
                {
                    if (layer.Layer.Key.Equals(district1.Key))
                    {
                        layerIndex1 = layer.Index;
                    }
                    else if (layer.Layer.Key.Equals(district2.Key))
                    {
                        layerIndex2 = layer.Index;
                    }
                }

                // Full-page section before reading the map, so the overview bookmark captures the
                // whole-page view fitted by createMap.
                formatLayoutForBookmarks(0, false);

                double scale = _testLayouts[0].AllMaps[0].Scale;
                Point center = _testLayouts[0].AllMaps[0].CentralPoint;

                int totalBookmarks = indices.Count + indices1.Count + indices2.Count;
                // Size is the district count plus one; for example 5 pairs, 2 first-only and 3
                // second-only give 11 slots, and count ends at 11 after the three loops.
                _bookmarks = new MapBookmark[totalBookmarks + 1]; // +1 overview map bookmark
                int count = 0;

                // overview map bookmark is first
                _bookmarks[count++] = new MapBookmark(GuiManager.StringTable.Get("OverviewMap"), _testLayouts[0].AllMaps[0].CentralPoint, _testLayouts[0].AllMaps[0].Scale);

                // Matched pairs first. Each iteration switches to the half-height section before
                // fitting, so the fit is computed on the same shape that formatLayoutForBookmarks
                // sets when the presenter later shows this bookmark.
                for (int i = 0; i < indices.Count; i++)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    formatLayoutForBookmarks(count, false);

                    // setting center point
                    int[][] keys = new int[2][];
                    // FitInByKeys takes one key array per layer index, here one object from each
                    // layer, so the view covers both versions of the district.
                    keys[0] = new int[] { district1.GetObjectKey(indices[i][0]) };
                    keys[1] = new int[] { district2.GetObjectKey(indices[i][1]) };

                    int[] layerIndices = new int[2];
                    layerIndices[0] = layerIndex1;
                    layerIndices[1] = layerIndex2;

                    _testLayouts[0].AllMaps[0].FitInByKeys(layerIndices, keys);

                    // The bookmark is named after the first layer's id value, which is the same
                    // text as the second layer's id for a matched pair.
                    string bookmarkName = district1.GetFormattedValue(indices[i][0], district1.IdColumn.Index);
                    _bookmarks[count++] = new MapBookmark(bookmarkName, _testLayouts[0].AllMaps[0].CentralPoint, _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }

                // Districts found only in the first layer are fitted on that layer's index alone.
                for (int i = 0; i < indices1.Count; i++)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    formatLayoutForBookmarks(count, false);

                    // setting center point
                    int[] keys = new int[] { district1.GetObjectKey(indices1[i]) };
                    
                    _testLayouts[0].AllMaps[0].FitInByKeys(layerIndex1, keys);

                    string bookmarkName = district1.GetFormattedValue(indices1[i], district1.IdColumn.Index);
                    _bookmarks[count++] = new MapBookmark(bookmarkName, _testLayouts[0].AllMaps[0].CentralPoint, _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }

                // Districts found only in the second layer are fitted on its index and named by
                // its id column.
                for (int i = 0; i < indices2.Count; i++)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    formatLayoutForBookmarks(count, false);

                    // setting center point
                    int[] keys = new int[] { district2.GetObjectKey(indices2[i]) };

                    _testLayouts[0].AllMaps[0].FitInByKeys(layerIndex2, keys);

                    string bookmarkName = district2.GetFormattedValue(indices2[i], district2.IdColumn.Index);
                    _bookmarks[count++] = new MapBookmark(bookmarkName, _testLayouts[0].AllMaps[0].CentralPoint, _testLayouts[0].AllMaps[0].Scale * BOOKMARK_SCALE_FACTOR);
                }
                // Restores the full page and shows bookmark 0, leaving the map on the overview for
                // the presenter.
                formatLayoutForBookmarks(0, true);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Progress is reset on success and on failure; exceptions still reach go through
                // the rethrow above.
                if (progress != null)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
                }
            }

        }

        /// <summary>
        /// Shapes the page for a bookmark: index 0 gets the full 21000 x 29700 section, any other
        /// index a 21000 x 14850 section, and the map rectangle is stretched over the new section.
        /// With showSection false only the geometry changes, which createBookmarks needs while
        /// _bookmarks is still being filled.
        /// </summary>
        private void formatLayoutForBookmarks(int index, bool showSection)
        {
            switch (index)
            {
                case 0:
                    _testLayouts[0].GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT);
                    // The rectangle spans the whole section, from x 0 to width minus 1 and from y
                    // 0 to height minus 1, with height minus 1 given as the second value; for the
                    // full page that is 0..20999 by 0..29699.
                    getMap().Rectangle = new RECTANGLE(0, _testLayouts[0].GetFirstPage().Section.Height - 1, _testLayouts[0].GetFirstPage().Section.Width - 1, 0);
                    if (showSection)
                    {
                        getMap().ShowSection(_bookmarks[0]);
                    }
                    break;
                default:
                    _testLayouts[0].GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT / 2);
                    getMap().Rectangle = new RECTANGLE(0, _testLayouts[0].GetFirstPage().Section.Height - 1, _testLayouts[0].GetFirstPage().Section.Width - 1, 0);
                    if (showSection)
                    {
                        getMap().ShowSection(_bookmarks[index]);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds the PDF into _pdfReportStream and returns it; called by go and again by the
        /// presenter through IReportCreator.CreateReport. District layers that were not open are
        /// loaded first and closed again in finally.
        /// </summary>
        private MemoryStream createReport()
        {
            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
            Layer district1 = _district1;
            Layer district2 = _district2;

            // These flags become true only when this method loads the layer, so finally closes
            // just those and leaves layers opened elsewhere as they were.
            bool district1AlreadyOpened = false;
            bool district2AlreadyOpened = false;

            try
            {
                if (!district1.IsLocalOpen)
                {
                    project.LoadResource(district1);
                    district1AlreadyOpened = true;
                }
                if (!district2.IsLocalOpen)
                {
                    project.LoadResource(district2);
                    district2AlreadyOpened = true;
                }
                {
                    int matchingColumn1 = district1.IdColumn.Index;
                    int matchingColumn2 = district2.IdColumn.Index;

                    // Unlike go, an empty layer here throws with a localized text instead of
                    // returning, so a rebuild requested by the presenter surfaces as an exception.
                    if (district1.ObjectCount == 0 || district2.ObjectCount == 0)
                    {
                        throw new Exception(GuiManager.StringTable.Get("CompareDistricts_NoObjectsError"));
                    }

                    // The previous stream is closed before it is replaced, so only the latest
                    // report stream is kept open by this path.
                    closeReportStream();
                    _pdfReportStream = new MemoryStream();
                    createDefaultComparisonReport(_pdfReportStream, matchingColumn1, matchingColumn2, district1, district2, _testLayouts[0]);
                }
            }
            catch (OutOfMemoryException)
            {
                // On OutOfMemoryException the user gets a message box, memory is collected, and a
                // fresh stream receives a rendered empty one-page 210 x 297 report, so the method
                // still returns a stream holding a document.
                MessageBox.Show(GuiManager.StringTable.Get("CompareDistricts_ReportError"),
                    GuiManager.StringTable.Get("CompareDistricts_ReportErrorTitle"));
                _pdfReportStream = new MemoryStream();
                GC.Collect();
                using (ReportContainer container = ReportManager.Instance.CreateReport(GuiComponentAccessor.Instance.RegioApplication))
                {
                    container.CreateNewSection(210f, 297f);
                    container.RenderReport(_pdfReportStream);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closes only the layers this call loaded; the IsLocalOpen check skips a layer
                // that is already closed.
                if (district1 != null && district1.IsLocalOpen)
                {
                    if (district1AlreadyOpened)
                    {
                        project.CloseResource(district1);
                    }
                }
                if (district2 != null && district2.IsLocalOpen)
                {
                    if (district2AlreadyOpened)
                    {
                        project.CloseResource(district2);
                    }
                }
            }
            // The returned stream stays owned by this instance and is disposed later by
            // closeReportStream.
            return _pdfReportStream;
        }

        /// <summary>
        /// Creates the virtual layout with one full-page map holding the second districting at
        /// layer position 0, the first at 1 and the optional location layers at 2 and 3, then
        /// styles them so the two districtings can be told apart. Exceptions go to
        /// HandleUnexpectedException and are not rethrown; the finally block resets progress and
        /// closes the layers this method loaded.
        /// </summary>
        private void createMap()
        {
            Progress progress = null;

            Project project = GuiComponentAccessor.Instance.RegioApplication.Project;
            Layer district1 = _district1;
            Layer district2 = _district2;
            Layer location1 = _location1;
            Layer location2 = _location2;

            // Each flag is true only for a layer this method loaded, and only those are closed in
            // finally.
            bool district1AlreadyOpened = false;
            bool district2AlreadyOpened = false;
            bool location1AlreadyOpened = false;
            bool location2AlreadyOpened = false;

            try
            {
                if (!district1.IsLocalOpen)
                {
                    project.LoadResource(district1);
                    district1AlreadyOpened = true;
                }
                if (!district2.IsLocalOpen)
                {
                    project.LoadResource(district2);
                    district2AlreadyOpened = true;
                }
                if (location1 != null && !location1.IsLocalOpen)
                {
                    project.LoadResource(location1);
                    location1AlreadyOpened = true;
                }
                if (location2 != null && !location2.IsLocalOpen)
                {
                    project.LoadResource(location2);
                    location2AlreadyOpened = true;
                }
                int matchingColumn1 = district1.IdColumn.Index;
                int matchingColumn2 = district2.IdColumn.Index;

                // Replaces the placeholder array set in go; the virtual layout is closed again in
                // ReportPresenterClosed.
                this._testLayouts = new Layout[1];

                this._testLayouts[0] = project.CreateVirtualLayout();

                _testLayouts[0].GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT);
                // The map covers the whole 21000 x 29700 section set just above.
                Map map = _testLayouts[0].GetFirstPage().AddMap(new RECTANGLE(0, 29699, 20999, 0), null);

                // Insertion order fixes the MapLayers positions: second districting at 0, first at
                // 1. The report's overview legend is built from MapLayers[0] and MapLayers[1], so
                // it depends on this order.
                MapLayer district2Layer = map.InsertLayer(district2.Key, 0);
                MapLayer district1Layer = map.InsertLayer(district1.Key, 1);

                // create overlaying identification of equal areas in districting 1 and 2
                progress = new Progress("Progress_CreateOverviewMap", 0, district2Layer.Layer.ObjectCount, 0, false);
                // Progress runs over the second layer's objects, one step per section colored in
                // the loop below.
                progress.UseText = true;
                progress.Text = GuiManager.StringTable.Get("Task_CompareDistricts_Progress_CreateMap");
                progress.Value = 0;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

                MapLayer locationLayer2 = null;
                MapLayer locationLayer1 = null;
                // Location layers are inserted only when chosen, at positions 2 and 3 after both
                // districtings.
                if (location2 != null)
                {
                    locationLayer2 = map.InsertLayer(location2.Key, 2);
                }
                if (location1 != null)
                {
                    locationLayer1 = map.InsertLayer(location1.Key, 3);
                }
                // Fits the map to its layers before styling; createBookmarks later reads this view
                // as the overview bookmark.
                map.FitInMap();

                // Both districtings are labeled with their id column values.
                district1Layer.LabelColumns = new string[] { district1.IdColumn.Key };
                district2Layer.LabelColumns = new string[] { district2.IdColumn.Key };

                // The first districting gets constant black pens and black 11 pt Arial labels with
                // overlap control, while the second gets colored fills below; this is how the two
                // layers are distinguished on the map.
                district1Layer.HasConstantPens = true;
                // black border for all sections of layer 1
                district1Layer.Presentations.Individual.SetPen(-3, new RgPen(Color.Black), AttributeUpdateType.Range);
                // black labels for layer 1
                RgFont font = new RgFont();
                font.ForeColor = Color.Black;
                font.Size = 11f;
                font.FontFamily = "Arial";
                district1Layer.SetLabelFont(-3, font, AttributeUpdateType.Range);
                district1Layer.SetLabelVisibility(-3, LabelVisibility.ALL);
                district1Layer.LabelOverlappingControlActive = true;

                // Location points of the first districting get black default symbols and 7 pt
                // black labels, and their labels are then hidden.
                if (locationLayer1 != null)
                {
                    // black symbols for location points
                    RgSymbol symbol = RgSymbol.CreateDefault();
                    symbol.Color = Color.Black;
                    locationLayer1.Presentations.Individual.SetSymbol(-3, symbol, AttributeUpdateType.PresentVisible);
                    // black lables for location points
                    RgFont rgFont = new RgFont();
                    rgFont.ForeColor = Color.Black;
                    rgFont.Size = 7f;
                    rgFont.FontFamily = "Arial";
                    locationLayer1.SetLabelFont(-3, rgFont, AttributeUpdateType.Range);
                    locationLayer1.HasConstantFonts = false;
                    locationLayer1.SetLabelVisibility(-3, LabelVisibility.NONE);
                    locationLayer1.LabelOverlappingControlActive = true;
                }

                // setting colors for layer 2
                RgBrush[] brushes = new RgBrush[4];
                // Four brushes with alpha 122 of 255, just under half opaque; SetMultiBrush
                // assigns them across the second layer's sections, and the transparent pen leaves
                // the fills as the only borders.
                brushes[0] = new RgBrush(Color.FromArgb(122, 255, 136, 27));
                brushes[1] = new RgBrush(Color.FromArgb(122, 242, 230, 0));
                brushes[2] = new RgBrush(Color.FromArgb(122, 0, 153, 43));
                brushes[3] = new RgBrush(Color.FromArgb(122, 20, 140, 255));
                district2Layer.Presentations.Individual.SetMultiBrush(brushes, false);
                district2Layer.Presentations.Individual.SetPen(-3, new RgPen(Color.Transparent), AttributeUpdateType.Range);

                // labels and location points of each section take the opaque color of the section's brush
                for (int i = 0; i < district2Layer.Layer.ObjectCount; i++)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    progress.Value += 1;
                    // Per section the brush chosen by SetMultiBrush is read back and made opaque:
                    // a brush of (122, 0, 153, 43) yields the label color (255, 0, 153, 43). The
                    // section's label and every location point inside it use that color, tying
                    // points visually to their district.
                    int section = district2Layer.Layer.GetObjectKey(i);
                    RgBrush brush = district2Layer.Presentations.Individual.GetBrush(section);

                    Color color = Color.FromArgb(255, brush.ForeColor.R, brush.ForeColor.G, brush.ForeColor.B);
                    
                    RgFont rgFont = new RgFont();
                    rgFont.Size = 11f;
                    rgFont.FontFamily = "Arial";
                    rgFont.ForeColor = color;
                    district2Layer.SetLabelFont(section, rgFont, AttributeUpdateType.Range);

                    if (locationLayer2 != null)
                    {
                        RgFont rgFont2 = new RgFont();
                        rgFont2.Size = 7f;
                        rgFont2.FontFamily = "Arial";
                        rgFont2.ForeColor = color;

                        // Location keys lying inside this section of the second districting; each
                        // gets the section's color for its symbol and label font.
                        int[] keys = locationLayer2.GetObjectKeysInObject(district2Layer.Layer, section, false);
                        for (int k = 0; k < keys.Length; k++)
                        {
                            RgSymbol symbol = RgSymbol.CreateDefault();
                            symbol.Color = color;
                            locationLayer2.Presentations.Individual.SetSymbol(keys[k], symbol, AttributeUpdateType.PresentVisible);
                            locationLayer2.SetLabelFont(keys[k], rgFont2, AttributeUpdateType.Range);
                            locationLayer2.HasConstantFonts = false;
                        }
                    }
                }

                // Labels of second-layer location points are hidden after their fonts were set,
                // while all sections of the second districting show labels.
                if (locationLayer2 != null)
                {
                    locationLayer2.SetLabelVisibility(-3, LabelVisibility.NONE);
                    locationLayer2.LabelOverlappingControlActive = true;
                }
                district2Layer.SetLabelVisibility(-3, LabelVisibility.ALL);
                district2Layer.LabelOverlappingControlActive = true;

                // finding and setting of background map for district 1 and/or 2 dependent on their metadata
                if (_useCityPoints)
                {
                    // Country names come from the LayerCountry metadata of each districting's base
                    // layer, and background maps whose key contains a country followed by "
                    // cities" are inserted. The or-test inserts each matching background map once,
                    // even if both layers name the same country.
                    List<string> countries = new List<string>();
                    if (district1.BaseLayer.Metadata.ContainsKey("LayerCountry"))
                    {
                        countries.Add(district1.BaseLayer.Metadata["LayerCountry"]);
                    }
                    if (district2.BaseLayer.Metadata.ContainsKey("LayerCountry"))
                    {
                        countries.Add(district2.BaseLayer.Metadata["LayerCountry"]);
                    }
                    if (countries.Count > 0)
                    {
                        foreach (BackgroundProject project2 in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                        {
                            foreach (BackgroundMap backgroundMap in project2.BackgroundMaps)
                            {
                                if (backgroundMap.MetadataKey.Contains((countries[0] + " cities")) || (countries.Count > 1 && backgroundMap.MetadataKey.Contains((countries[1] + " cities"))))
                                {
                                    map.InsertSorted(backgroundMap);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without any country metadata, every available background map whose key
                        // contains "cities" is inserted.
                        foreach (BackgroundProject project2 in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                        {
                            foreach (BackgroundMap backgroundMap in project2.BackgroundMaps)
                            {
                                if (backgroundMap.MetadataKey.Contains("cities"))
                                {
                                    map.InsertSorted(backgroundMap);
                                }
                            }
                        }
                    }
                    // The background scale factor is set only when city points were requested.
                    map.BackgroundScaleFactor = 0.5f;
                }
            }
            catch (Exception ex)
            {
                // Exceptions while building the map are reported here and not rethrown; the
                // finally block still runs.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally
            {
                if (progress != null)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
                }
                if (district1 != null && district1.IsLocalOpen)
                {
                    if (district1AlreadyOpened)
                    {
                        project.CloseResource(district1);
                    }
                }
                if (district2 != null && district2.IsLocalOpen)
                {
                    if (district2AlreadyOpened)
                    {
                        project.CloseResource(district2);
                    }
                }
                if (location1 != null && location1.IsLocalOpen)
                {
                    if (location1AlreadyOpened)
                    {
                        project.CloseResource(location1);
                    }
                }
                if (location2 != null && location2.IsLocalOpen)
                {
                    if (location2AlreadyOpened)
                    {
                        project.CloseResource(location2);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the whole comparison PDF into stream: an overview table of totals, per-district
        /// statistics and column averages, the overview map with legend, one page per matched or
        /// unmatched district, and one chart per matched column. The layout is reshaped and
        /// refitted for the report bitmaps and put back before EndUpdateLayout.
        /// </summary>
        private void createDefaultComparisonReport(MemoryStream stream, int matchingColumn1, int matchingColumn2, Layer district1, Layer district2, Layout layout)
        {
            // The section is 1000 units shorter than the page, 28700, and the map fills it;
            // GetSize derives the bitmap's aspect ratio from this section size.
            layout.GetFirstPage().Section.Size = new Size(WIDTH, HEIGHT - 1000);
            layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, layout.GetFirstPage().Section.Height - 1, layout.GetFirstPage().Section.Width - 1, 0);

            // Progress with a range of 10, stepped after each major stage; the finally block
            // resets it even if rendering throws.
            Progress progress = new Progress("Progress_CreateReport", 0, 10, 0, false);
            progress.UseText = true;
            progress.Text = GuiManager.StringTable.Get("ProgressText_CreateReport");
            progress.Value = 0;
            GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart(progress);

            try
            {
                #region compute district matches

                List<int> districts1 = new List<int>();
                List<int> districts2 = new List<int>();
                List<PairOf<int>> districts = new List<PairOf<int>>();

                // Same matching rule as createBookmarks: matched pairs, first-only and second-only
                // object indices.
                MatchDistricts(district1, district2, matchingColumn1, matchingColumn2, districts1, districts2, districts);

                #endregion compute district matches

                #region compute average column values and get column names

                // Bitmap resolution from the report settings, used for map and chart bitmaps and
                // to scale chart axes and fonts from 96 dpi.
                int resolution = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().BitmapsResolution;

                List<int> columnIndices1 = new List<int>();
                List<int> columnIndices2 = new List<int>();
                List<PairOf<int>> columnIndices = new List<PairOf<int>>();
            
                List<String> colNames1 = new List<string>();
                List<String> colNames2 = new List<string>();
                List<String> colNames = new List<String>();
                // Splits the eligible columns into pairs with the same name and columns present in
                // only one layer; colNames lines up with columnIndices, colNames1 with
                // columnIndices1 and colNames2 with columnIndices2.
                MatchColumns(district1, district2, matchingColumn1, matchingColumn2, columnIndices1, columnIndices2, columnIndices, colNames1, colNames2, colNames);

                #region compute averages

                double[,] columnAverages;
                double[] columnAverages1;
                double[] columnAverages2;

                // Averages over non-null cells; columnAverages[j, 0] and columnAverages[j, 1] are
                // the first and second layer's means for pair j.
                ComputeAverages(district1, district2, columnIndices1, columnIndices2, columnIndices, out columnAverages, out columnAverages1, out columnAverages2);

                #endregion compute averages

                #endregion compute average column values and get column names

                progress.Value += 1;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                #region write general report part

                // Area unit is the display distance unit with a superscript two appended, so a
                // unit string u becomes u².
                string areaUnitString = GuiTools.GetDistanceUnitString(GuiComponentAccessor.Instance.RegioApplication.Settings.DistanceDisplayUnits) + "²";
                
                #region create overview table on first page

                List<String[]> tableCells1 = new List<string[]>();

                // area
                String[] valueCells = new string[3];
                valueCells[0] = GuiManager.StringTable.Get("TotalArea");

                // Total area sums the base layer's objects rather than the districts, covering the
                // whole base area behind each districting.
                double totalArea = 0;
                for (int i = 0; i < district1.BaseLayer.ObjectCount; i++)
                {
                    totalArea += district1.BaseLayer.GetGeoArea(i);
                }
                valueCells[1] = totalArea.ToString("N2") + " " + areaUnitString;

                totalArea = 0;
                for (int i = 0; i < district2.BaseLayer.ObjectCount; i++)
                {
                    totalArea += district2.BaseLayer.GetGeoArea(i);
                }
                valueCells[2] = totalArea.ToString("N2") + " " + areaUnitString;

                tableCells1.Add(valueCells);
                progress.Value += 1;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                // districts
                string minNumberOfDistrictsName = String.Empty;
                string maxNumberOfDistrictsName = String.Empty;
                double stdevAbsolute = 0.0;
                double averageElementNumber = 0.0;

                valueCells = new string[3];
                valueCells[0] = GuiManager.StringTable.Get("NumberOfDistricts");
                valueCells[1] = district1.ObjectCount.ToString();
                valueCells[2] = district2.ObjectCount.ToString();

                tableCells1.Add(valueCells);

                // elements
                if (!district1.IsBaseLayer || !district2.IsBaseLayer)
                {
                    // Element rows are added only when at least one districting is not itself a
                    // base layer, so its districts have members to count. The six statistic rows
                    // start empty, and a layer's column is filled only when that layer has a
                    // district with members.
                    valueCells = new string[3];
                    valueCells[0] = GuiManager.StringTable.Get("TotalElementNumber");
                    valueCells[1] = GuiManager.StringTable.Get("Elements", district1.BaseLayer.ObjectCount.ToString());
                    valueCells[2] = GuiManager.StringTable.Get("Elements", district2.BaseLayer.ObjectCount.ToString());

                    tableCells1.Add(valueCells);

                    String[] minElementCells = new string[3];
                    minElementCells[0] = GuiManager.StringTable.Get("MinimumElementNumber");
                    minElementCells[1] = String.Empty;
                    minElementCells[2] = String.Empty;

                    String[] maxElementCells = new string[3];
                    maxElementCells[0] = GuiManager.StringTable.Get("MaximumElementNumber");
                    maxElementCells[1] = String.Empty;
                    maxElementCells[2] = String.Empty;

                    String[] averageElementCells = new string[3];
                    averageElementCells[0] = GuiManager.StringTable.Get("AverageElementNumber");
                    averageElementCells[1] = String.Empty;
                    averageElementCells[2] = String.Empty;

                    String[] stdevAbsoluteElementCells = new string[3];
                    stdevAbsoluteElementCells[0] = GuiManager.StringTable.Get("StandardDeviation") + "* (" + GuiManager.StringTable.Get("absolute") + "):";
                    stdevAbsoluteElementCells[1] = String.Empty;
                    stdevAbsoluteElementCells[2] = String.Empty;

                    String[] stdevRelativeElementCells = new string[3];
                    stdevRelativeElementCells[0] = GuiManager.StringTable.Get("StandardDeviation") + "* (" + GuiManager.StringTable.Get("relative") + "):";
                    stdevRelativeElementCells[1] = String.Empty;
                    stdevRelativeElementCells[2] = String.Empty;

                    String[] varianceElementCells = new string[3];
                    varianceElementCells[0] = GuiManager.StringTable.Get("Variance") + "**:";
                    varianceElementCells[1] = String.Empty;
                    varianceElementCells[2] = String.Empty;

                    #region compute average (element number per district) for district 1

                    // Minimum starts at int.MaxValue and maximum at 0, so any district can become
                    // the minimum but only districts with members can become the maximum. Ties
                    // keep the first district found, since both tests are strict.
                    int minNumberOfDistricts = int.MaxValue;
                    int maxNumberOfDistricts = 0;
                    int sum = 0;

                    for (int i = 0; i < district1.ObjectCount; i++)
                    {
                        int number = district1.GetMemberCount(i);
                        if (number > maxNumberOfDistricts)
                        {
                            maxNumberOfDistricts = number;
                            maxNumberOfDistrictsName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                        }
                        if (number < minNumberOfDistricts)
                        {
                            minNumberOfDistricts = number;
                            minNumberOfDistrictsName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                        }
                        sum += number;
                    }
                    if (district1.ObjectCount > 0)
                    {
                        averageElementNumber = ((double)sum) / ((double)district1.ObjectCount);
                    }
                    else
                    {
                        averageElementNumber = 0.0;
                    }

                    #endregion compute average (element number per district) for district 1

                    #region compute standard deviation (element number per district) for district 1

                    // Sum of squared deviations from the mean, later divided by the district
                    // count, which gives a population variance. Example: member counts 2, 4 and 6
                    // give mean 4, squares 4 + 0 + 4 = 8, variance 8 / 3 = 2.67, standard
                    // deviation 1.63 and relative deviation 1.63 / 4 = 40.82%.
                    for (int i = 0; i < district1.ObjectCount; i++)
                    {
                        int number = district1.GetMemberCount(i);
                        double differenceFromAverage = 0.0;
                        if (number > averageElementNumber)
                        {
                            differenceFromAverage = number - averageElementNumber;
                        }
                        else
                        {
                            differenceFromAverage = averageElementNumber - number;
                        }

                        stdevAbsolute += differenceFromAverage * differenceFromAverage;
                    }

                    // Values are written only when some district has members; with all counts 0
                    // the cells stay empty.
                    if (maxNumberOfDistricts > 0 && district1.ObjectCount > 0)
                    {
                        // min and max number of elements per district
                        minElementCells[1] = minNumberOfDistrictsName + ": " + minNumberOfDistricts.ToString();
                        maxElementCells[1] = maxNumberOfDistrictsName + ": " + maxNumberOfDistricts.ToString();

                        // average element number per district
                        averageElementCells[1] = averageElementNumber.ToString("N2");

                        // standard deviation absolute
                        double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district1.ObjectCount));
                        stdevAbsoluteElementCells[1] = stdevAbsolute2.ToString("N2");

                        // standard deviation relative
                        if (averageElementNumber != 0)
                        {
                            // Relative deviation is the standard deviation over the absolute mean,
                            // formatted as a percentage; it is skipped when the mean is 0.
                            double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                            stdevRelativeElementCells[1] = stdevRelativeValue.ToString("P");
                        }

                        // variance
                        double varianceValue = stdevAbsolute / ((double)district1.ObjectCount);
                        varianceElementCells[1] = varianceValue.ToString("N2");
                    }

                    #endregion compute standard deviation (element number per district) for district 1

                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                    #region compute average (element number per district) for district 2

                    // All trackers are reset before the second layer, since they were shared with
                    // the first layer's pass.
                    minNumberOfDistricts = int.MaxValue;
                    maxNumberOfDistricts = 0;
                    minNumberOfDistrictsName = String.Empty;
                    maxNumberOfDistrictsName = String.Empty;
                    sum = 0;
                    stdevAbsolute = 0.0;

                    for (int i = 0; i < district2.ObjectCount; i++)
                    {
                        int number = district2.GetMemberCount(i);
                        if (number > maxNumberOfDistricts)
                        {
                            maxNumberOfDistricts = number;
                            maxNumberOfDistrictsName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                        }
                        if (number < minNumberOfDistricts)
                        {
                            minNumberOfDistricts = number;
                            minNumberOfDistrictsName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                        }
                        sum += number;
                    }
                    if (district2.ObjectCount > 0)
                    {
                        averageElementNumber = ((double)sum) / ((double)district2.ObjectCount);
                    }
                    else
                    {
                        averageElementNumber = 0.0;
                    }

                    #endregion compute average (element number per district) for district 2

                    #region compute standard deviation (element number per district) for district 2

                    for (int i = 0; i < district2.ObjectCount; i++)
                    {
                        int number = district2.GetMemberCount(i);

                        double differenceFromAverage = 0.0;
                        if (number > averageElementNumber)
                        {
                            differenceFromAverage = number - averageElementNumber;
                        }
                        else
                        {
                            differenceFromAverage = averageElementNumber - number;
                        }

                        stdevAbsolute += differenceFromAverage * differenceFromAverage;
                    }

                    if (maxNumberOfDistricts > 0 && district2.ObjectCount > 0)
                    {
                        // min and max number of elements per district
                        minElementCells[2] = minNumberOfDistrictsName + ": " + minNumberOfDistricts.ToString();
                        maxElementCells[2] = maxNumberOfDistrictsName + ": " + maxNumberOfDistricts.ToString();

                        // average element number per district
                        averageElementCells[2] = averageElementNumber.ToString("N2");

                        // standard deviation absolute
                        double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district2.ObjectCount));
                        stdevAbsoluteElementCells[2] = stdevAbsolute2.ToString("N2");

                        // standard deviation relative
                        if (averageElementNumber != 0)
                        {
                            double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                            stdevRelativeElementCells[2] = stdevRelativeValue.ToString("P");
                        }

                        // variance
                        double varianceValue = stdevAbsolute / ((double)district2.ObjectCount);
                        varianceElementCells[2] = varianceValue.ToString("N2");
                    }

                    #endregion compute standard deviation (element number per district) for district 2

                    tableCells1.Add(minElementCells);
                    tableCells1.Add(maxElementCells);
                    tableCells1.Add(averageElementCells);
                    tableCells1.Add(stdevAbsoluteElementCells);
                    tableCells1.Add(stdevRelativeElementCells);
                    tableCells1.Add(varianceElementCells);
                }

                // This step runs whether or not the element block was added.
                progress.Value += 1;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                // area
                string minAreaName = String.Empty;
                string maxAreaName = String.Empty;
                double minArea = 0;
                double maxArea = 0;

                String[] minAreaCells = new string[3];
                minAreaCells[0] = GuiManager.StringTable.Get("MinimumArea");
                minAreaCells[1] = String.Empty;
                minAreaCells[2] = String.Empty;

                String[] maxAreaCells = new string[3];
                maxAreaCells[0] = GuiManager.StringTable.Get("MaximumArea");
                maxAreaCells[1] = String.Empty;
                maxAreaCells[2] = String.Empty;

                String[] averageAreaCells = new string[3];
                averageAreaCells[0] = GuiManager.StringTable.Get("AverageArea");
                averageAreaCells[1] = String.Empty;
                averageAreaCells[2] = String.Empty;

                String[] stdevAbsoluteAreaCells = new string[3];
                stdevAbsoluteAreaCells[0] = GuiManager.StringTable.Get("StandardDeviation") + "* (" + GuiManager.StringTable.Get("absolute") + "):";
                stdevAbsoluteAreaCells[1] = String.Empty;
                stdevAbsoluteAreaCells[2] = String.Empty;

                String[] stdevRelativeAreaCells = new string[3];
                stdevRelativeAreaCells[0] = GuiManager.StringTable.Get("StandardDeviation") + "* (" + GuiManager.StringTable.Get("relative") + "):";
                stdevRelativeAreaCells[1] = String.Empty;
                stdevRelativeAreaCells[2] = String.Empty;

                String[] varianceAreaCells = new string[3];
                varianceAreaCells[0] = GuiManager.StringTable.Get("Variance") + "**:";
                varianceAreaCells[1] = String.Empty;
                varianceAreaCells[2] = String.Empty;

                #region compute min and max area for district 1

                // Area statistics reuse averageElementNumber for the mean area and stdevAbsolute
                // for the squared-deviation sum; stdevAbsolute is reset here and
                // averageElementNumber is overwritten below, so nothing carries over from the
                // element counts.
                minArea = double.MaxValue;
                maxArea = 0;
                minAreaName = String.Empty;
                maxAreaName = String.Empty;
                double sumArea = 0.0;
                stdevAbsolute = 0.0;

                for (int i = 0; i < district1.ObjectCount; i++)
                {
                    double area = district1.GetGeoArea(i);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxAreaName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                    }
                    if (area < minArea)
                    {
                        minArea = area;
                        minAreaName = district1.GetFormattedValue(i, district1.IdColumn.Index);
                    }
                    sumArea += area;
                }
                if (district1.ObjectCount > 0)
                {
                    averageElementNumber = sumArea / ((double)district1.ObjectCount);
                }
                else
                {
                    averageElementNumber = 0.0;
                }

                #endregion compute min and max area for district 1

                #region compute standard deviation (area per district) for district 1

                for (int i = 0; i < district1.ObjectCount; i++)
                {
                    double area = (double)district1.GetGeoArea(i);
                    double differenceFromAverage = 0.0;
                    if (area > averageElementNumber)
                    {
                        differenceFromAverage = area - averageElementNumber;
                    }
                    else
                    {
                        differenceFromAverage = averageElementNumber - area;
                    }

                    stdevAbsolute += differenceFromAverage * differenceFromAverage;
                }

                // Filled only when some district has a positive area; the same population formulas
                // apply as for the element counts, with the unit string appended to the absolute
                // values and the variance.
                if (maxArea > 0 && district1.ObjectCount > 0)
                {
                    // min and max area per district
                    minAreaCells[1] = minAreaName + ": " + minArea.ToString("N2") + " " + areaUnitString;
                    maxAreaCells[1] = maxAreaName + ": " + maxArea.ToString("N2") + " " + areaUnitString;

                    // average area per district
                    averageAreaCells[1] = averageElementNumber.ToString("N2") + " " + areaUnitString;

                    // standard deviation absolute
                    double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district1.ObjectCount));
                    stdevAbsoluteAreaCells[1] = stdevAbsolute2.ToString("N2") + " " + areaUnitString;

                    // standard deviation relative
                    if (averageElementNumber != 0)
                    {
                        double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                        stdevRelativeAreaCells[1] = stdevRelativeValue.ToString("P");
                    }

                    // variance
                    double varianceValue = stdevAbsolute / ((double)district1.ObjectCount);
                    varianceAreaCells[1] = varianceValue.ToString("N2") + " " + areaUnitString;
                }

                #endregion compute standard deviation (area per district) for district 1

                progress.Value += 1;
                GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                #region compute min and max area for district 2

                // Second layer's area pass, with every tracker reset first.
                minArea = double.MaxValue;
                maxArea = 0;
                minAreaName = String.Empty;
                maxAreaName = String.Empty;
                sumArea = 0.0;
                stdevAbsolute = 0.0;

                for (int i = 0; i < district2.ObjectCount; i++)
                {
                    double area = (double)district2.GetGeoArea(i);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxAreaName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                    }
                    if (area < minArea)
                    {
                        minArea = area;
                        minAreaName = district2.GetFormattedValue(i, district2.IdColumn.Index);
                    }
                    sumArea += area;
                }
                if (district2.ObjectCount > 0)
                {
                    averageElementNumber = sumArea / ((double)district2.ObjectCount);
                }
                else
                {
                    averageElementNumber = 0.0;
                }

                #endregion compute min and max area for district 2

                #region compute standard deviation (area per district) for district 2

                for (int i = 0; i < district2.ObjectCount; i++)
                {
                    double area = (double)district2.GetGeoArea(i);

                    double differenceFromAverage = 0.0;
                    if (area > averageElementNumber)
                    {
                        differenceFromAverage = area - averageElementNumber;
                    }
                    else
                    {
                        differenceFromAverage = averageElementNumber - area;
                    }

                    stdevAbsolute += differenceFromAverage * differenceFromAverage;
                }

                if (maxArea > 0 && district2.ObjectCount > 0)
                {
                    // min and max area per district
                    minAreaCells[2] = minAreaName + ": " + minArea.ToString("N2") + " " + areaUnitString;
                    maxAreaCells[2] = maxAreaName + ": " + maxArea.ToString("N2") + " " + areaUnitString;

                    // average area per district
                    averageAreaCells[2] = averageElementNumber.ToString("N2") + " " + areaUnitString;

                    // standard deviation absolute
                    double stdevAbsolute2 = Math.Sqrt(stdevAbsolute / ((double)district2.ObjectCount));
                    stdevAbsoluteAreaCells[2] = stdevAbsolute2.ToString("N2") + " " + areaUnitString;

                    // standard deviation relative
                    if (averageElementNumber != 0)
                    {
                        double stdevRelativeValue = stdevAbsolute2 / Math.Abs(averageElementNumber);
                        stdevRelativeAreaCells[2] = stdevRelativeValue.ToString("P");
                    }

                    // variance
                    double varianceValue = stdevAbsolute / ((double)district2.ObjectCount);
                    varianceAreaCells[2] = varianceValue.ToString("N2") + " " + areaUnitString;
                }

                #endregion compute standard deviation (area per district) for district 2

                tableCells1.Add(minAreaCells);
                tableCells1.Add(maxAreaCells);
                tableCells1.Add(averageAreaCells);
                tableCells1.Add(stdevAbsoluteAreaCells);
                tableCells1.Add(stdevRelativeAreaCells);
                tableCells1.Add(varianceAreaCells);

                #region average values of the columns

                // Average rows: matched columns fill both value cells, first-only columns leave
                // the third cell empty, second-only columns leave the second cell empty.
                for (int j = 0; j < colNames.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = GuiManager.StringTable.Get("AverageValue", colNames[j]);
                    valueCells[1] = columnAverages[j, 0].ToString("N2");
                    valueCells[2] = columnAverages[j, 1].ToString("N2");
                    tableCells1.Add(valueCells);
                }

                for (int j = 0; j < colNames1.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = GuiManager.StringTable.Get("AverageValue", colNames1[j]);
                    valueCells[1] = columnAverages1[j].ToString("N2");
                    valueCells[2] = String.Empty;
                    tableCells1.Add(valueCells);
                }

                for (int j = 0; j < colNames2.Count; j++)
                {
                    valueCells = new string[3];
                    valueCells[0] = GuiManager.StringTable.Get("AverageValue", colNames2[j]);
                    valueCells[1] = String.Empty;
                    valueCells[2] = columnAverages2[j].ToString("N2");
                    tableCells1.Add(valueCells);
                }

                #endregion average values of the columns

                #endregion create overview table on first page

                #region create report

                // Header for the overview table: an empty first cell, then the two layer names.
                String[] header2 = new string[3];
                header2[0] = String.Empty;
                header2[1] = district1.Name;
                header2[2] = district2.Name;

                // One report container for the whole document; it is disposed at the end of the
                // using block, after RenderReport has written into stream.
                using (ReportContainer container = ReportManager.Instance.CreateReport(GuiComponentAccessor.Instance.RegioApplication))
                {
                    // width and height of one page in millimeter
                    container.CreateNewSection(210f, 297f);
                    container.AddSymeLorHeader(String.Empty, null);

                    container.AddFooter();

                    container.AddHeading2(GuiManager.StringTable.Get("ComparativeRepresentation"));
                    container.AddGap(5f);

                    container.AddHeading3(GuiManager.StringTable.Get("Overview"));
                    container.AddGap(5f);

                    // Three column widths of -1 and a total width of 100 go to AddTable; each
                    // entry of tableCells1 becomes one row in the order built above.
                    float[] widths = new float[3] { -1f, -1f, -1f };
                    container.AddTable(header2, new bool[] { false, false, false }, null, 100.0f, widths);
                    for (int i = 0; i < tableCells1.Count; i++)
                    {
                        container.AddTableRow(tableCells1[i], null, true);
                    }
                    container.CloseTable();

                    // Captions explain the single and double asterisks used in the standard
                    // deviation and variance row titles.
                    container.AddCaption("* " + GuiManager.StringTable.Get("StandardDeviationExplanation"));
                    container.AddCaption("** " + GuiManager.StringTable.Get("ElementExplanation"));

                    container.AddPageBreak();

                    // add overview map
                    float mapWidth = container.GetSectionWidth() - 10f;
                    String mapName = GuiManager.StringTable.Get("OverviewMap");

                    #region create map

                    // The presenter is told the layout is being changed; EndUpdateLayout follows
                    // after everything is put back. Scale and center are saved first because the
                    // overview fit and each district fit move the map.
                    _reportPresenter.BeginUpdateLayout(layout);

                    float prevScale = layout.GetFirstPage().GetFirstMap().Scale;
                    Point prevCenter = layout.GetFirstPage().GetFirstMap().CentralPoint;

                    try
                    {
                        // Fits to all layers, then shrinks the map to y 1000..28699 and places a
                        // legend in the freed strip from 0 to 1000 of the 28700-unit section.
                        layout.GetFirstPage().GetFirstMap().FitInMap();
                        container.AddHeading2(mapName);
                        container.AddGap(5f);

                        #region create legend for overview map

                        string[] nameArray = new string[2];
                        // The legend lists MapLayers 0 and 1, which createMap filled with the
                        // second and the first districting.
                        nameArray[0] = layout.GetFirstPage().GetFirstMap().MapLayers[0].Key;
                        nameArray[1] = layout.GetFirstPage().GetFirstMap().MapLayers[1].Key;

                        layout.AllMaps[0].Pen = new RgPen(Color.Transparent);
                        layout.AllMaps[0].Rectangle = new RECTANGLE(0, 28699, 20999, 1000);
                        MapLegendElement legend = layout.AllMaps[0].CreateLegend(new RECTANGLE(0, 1000, 20999, 0));
                        legend.SetShownItemList(nameArray);
                        legend.Pen = new RgPen(Color.Transparent);

                        #endregion create legend for overview map

                        #region create map with legend

                        // The overview bitmap is rendered with the legend in place; afterwards the
                        // map rectangle is reset to 0..28699 and the legend element deleted from
                        // the page, so the presenter's layout carries no legend.
                        DrawMap(layout, resolution, container, mapWidth, mapName);

                        #endregion create map with legend

                        #region delete legend from report presenter

                        layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, 28699, 20999, 0);
                        layout.GetFirstPage().DeleteElements(new int[] { legend.Key });

                        #endregion delete legend from report presenter
                    }
                    catch
                    {
                    }

                    // Any exception in the overview map block above is caught and discarded, so
                    // the report continues with the district pages even without the overview
                    // bitmap.
                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                    // Map layer indices of both districtings by key, as in createBookmarks; they
                    // feed FitInByKeys on every district page.
                    int layerIndex1 = -1;
                    int layerIndex2 = -1;
                    foreach (MapLayer layer in layout.AllMaps[0].MapLayers)
                    {
                        if (layer.Layer.Key.Equals(district1.Key))
                        {
                            layerIndex1 = layer.Index;
                        }
                        else if (layer.Layer.Key.Equals(district2.Key))
                        {
                            layerIndex2 = layer.Index;
                        }
                    }

                    container.AddPageBreak();
                    container.AddHeading2(GuiManager.StringTable.Get("ComparisonOfAreas"));
                    container.AddGap(10f);

                    // Section and map rectangle are saved, then the section is halved to 21000 x
                    // 14350 so each district map is half a page high; both are restored after the
                    // three district passes.
                    Size size = layout.GetFirstPage().Section.Size;
                    RECTANGLE rectangle = layout.GetFirstPage().GetFirstMap().Rectangle;
                    layout.GetFirstPage().Section.Size = new Size(size.Width, size.Height / 2);
                    layout.GetFirstPage().GetFirstMap().Rectangle = new RECTANGLE(0, layout.GetFirstPage().Section.Height - 1, layout.GetFirstPage().Section.Width - 1, 0);
                    // District pages follow the bookmark order: matched pairs, then first-only,
                    // then second-only. header2 is passed by ref and replaced by each table's
                    // header.
                    CompareAreasInBoth(district1, district2, layout, resolution, ref header2, container, districts, columnIndices, layerIndex1, layerIndex2, areaUnitString);
                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                    DescribeAreasOnlyInFirst(district1, layout, resolution, ref header2, container, districts1, columnIndices, layerIndex1, areaUnitString);
                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                    DescribeAreasOnlyInSecond(district2, layout, resolution, ref header2, container, districts2, columnIndices, layerIndex2, areaUnitString);
                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);
                    layout.GetFirstPage().Section.Size = size;
                    layout.GetFirstPage().GetFirstMap().Rectangle = rectangle;

                    // Scale and center saved before the overview fit are restored after section
                    // and rectangle, then EndUpdateLayout ends the presenter update.
                    layout.AllMaps[0].Scale = prevScale;
                    layout.AllMaps[0].CentralPoint = prevCenter;
                    _reportPresenter.EndUpdateLayout();

                    // Charts exist only for column pairs matched by name; columns found in one
                    // layer only get no chart.
                    if (columnIndices.Count > 0)
                    {
                        container.AddHeading2(GuiManager.StringTable.Get("RelativeDeviations"));
                        container.AddGap(10f);

                        CreateColumnDiagrams(district1, district2, container, districts1, districts2, districts, columnIndices, colNames, columnAverages, resolution);
                    }

                    #endregion create map

                    progress.Value += 1;
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep(progress);

                    // Renders all collected content into the caller's stream while the container
                    // is still open.
                    container.RenderReport(stream);
                }

                #endregion create report

                #endregion write general report part
            }
            catch
            {
                throw;
            }
            finally
            {
                if (progress != null)
                {
                    GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset(progress);
                }
            }
        }

        /// <summary>
        /// Renders the layout's first page into a bitmap sized by GetSize and adds it to the report
        /// at the given resolution. The whole section is mapped onto the bitmap, and graphics and
        /// bitmap are disposed after AddBitmap.
        /// </summary>
        private static void DrawMap(Layout layout, int resolution, ReportContainer container, float mapWidth, String mapName)
        {
            Size mapSize = GetSize(layout, resolution, mapWidth);
            Bitmap bitmap = new Bitmap(mapSize.Width, mapSize.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.SetClip(new Rectangle(0, 0, mapSize.Width - 1, mapSize.Height - 1));

            LayoutDisplayContext lc = new LayoutDisplayContext();
            // The display context maps the section size onto the full bitmap extent at zoom 1.0,
            // the same extent used for the clip and the draw rectangle.
            lc.Init(new RECTANGLE(0, 0, mapSize.Width - 1, mapSize.Height - 1), layout.GetFirstPage().Section.Size, 1.0f);
            layout.GetFirstPage().Draw(graphics, new RECTANGLE[] { new RECTANGLE(0, 0, mapSize.Width - 1, mapSize.Height - 1) }, lc, TimeSpan.Zero, null, true, bitmap);
            container.AddBitmap(bitmap, resolution, String.Empty);
            graphics.Dispose();
            bitmap.Dispose();
        }

        /// <summary>
        /// Converts the section size to a pixel size whose width is mapWidth millimetres at the
        /// given resolution and whose height keeps the section's aspect ratio. Example: a 21000 x
        /// 14350 section becomes 210 x 143; with mapWidth 200 the factor is 1.05 and the height 143
        /// / 1.05 = 136.19, both then converted by MmToPixel.
        /// </summary>
        private static Size GetSize(Layout layout, int resolution, float mapWidth)
        {
            // get device independent units out of size in pixels and resolution
            Size outputSizeTemp1 = layout.GetFirstPage().Section.Size;
            // Integer division happens before conversion to float, so remainders below 100 units
            // are dropped: 14350 / 100 gives 143, not 143.5.
            float width = outputSizeTemp1.Width / 100;
            float height = layout.GetFirstPage().Section.Size.Height / 100;
            SizeF outputSize = new SizeF(width, height);

            // maximum size is mapWidth, in PDF this size is almost equal to PaintingArea.(Width-10, Height)
            float factor = (float)outputSize.Width / mapWidth;

            float heightRel = ((float)outputSize.Height) / factor;
            return new Size((int)UnitConverter.MmToPixel((double)mapWidth, resolution), (int)UnitConverter.MmToPixel((double)heightRel, resolution));
        }

        /// <summary>
        /// Builds one composite chart per matched column: a column layer with two bars per
        /// district, each the value as a percentage of its own layer's column average, and a line
        /// layer of gray reference points at 100. Each bitmap goes into the report under the
        /// column's heading, with page breaks between charts.
        /// </summary>
        private static void CreateColumnDiagrams(Layer district1, Layer district2, ReportContainer container, List<int> districts1, List<int> districts2, List<PairOf<int>> districts, List<PairOf<int>> columnIndices, List<string> colNames, double[,] columnAverages, int resolution)
        {
            for (int j = 0; j < columnIndices.Count; j++)
            {
                // width and height of the chart are set arbitrarily
                float width = container.GetSectionWidth();
                float height = container.GetSectionWidth() / 1.6f;

                container.AddHeading3(colNames[j]);
                Size dimensionSize = new Size((int)(UnitConverter.MmToPixel((double)width, resolution)), (int)(UnitConverter.MmToPixel((double)height, resolution)));

                #region create chart (Infragistics)
                
                // max starts at 110 and grows with the largest bar; max2 collects the largest
                // distance of any bar from 100 and later sets the symmetric axis range.
                double max = 0;
                double max2 = 0;
                max = 110;
                max2 = 0;
                // container for the diagrams
                List<NumericSeries> allChartSeries = new List<NumericSeries>();

                // districts1 and districts2

                for (int i = 0; i < districts.Count; i++)
                {
                    // For a matched pair the first bar is the first layer's value relative to its
                    // average, the second bar the second layer's. Example: a value of 120 against
                    // an average of 80 gives 100 * 120 / 80 = 150; a null cell or a zero average
                    // leaves the bar at 0.
                    NumericSeries series = new NumericSeries();
                    series.Label = district1.GetFormattedValue(districts[i][0], district1.IdColumn.Index);
                    double value2 = 0;

                    if (columnAverages[j, 0] != 0)
                    {
                        object value = district1.GetValue(districts[i][0], columnIndices[j][0]);
                        if (!Convert.IsDBNull(value))
                        {
                            value2 = 100.0 * (Convert.ToDouble(value) / columnAverages[j, 0]);
                        }
                    }
                    // A bar at 0 counts as a distance of 100 from the reference, which widens the
                    // axis to at least 0..210 after rounding.
                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    NumericDataPoint dataPoint = new NumericDataPoint(value2, "", false);
                    PaintElement pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    value2 = 0;
                    if (columnAverages[j, 1] != 0)
                    {
                        object value = district2.GetValue(districts[i][1], columnIndices[j][1]);
                        if (!Convert.IsDBNull(value))
                        {
                            value2 = 100.0 * (Convert.ToDouble(value) / columnAverages[j, 1]);
                        }
                    }
                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    dataPoint = new NumericDataPoint(value2, "", false);
                    pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    allChartSeries.Add(series);
                }

                // districts1 only

                for (int i = 0; i < districts1.Count; i++)
                {
                    // First-only districts get their real first bar and a fixed 0 in ChartColor2
                    // for the absent second layer.
                    NumericSeries series = new NumericSeries();
                    series.Label = district1.GetFormattedValue(districts1[i], district1.IdColumn.Index);
                    double value2 = 0;

                    if (columnAverages[j, 0] != 0)
                    {
                        object value = district1.GetValue(districts1[i], columnIndices[j][0]);
                        if (!Convert.IsDBNull(value))
                        {
                            value2 = 100.0 * (Convert.ToDouble(value) / columnAverages[j, 0]);
                        }
                    }
                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    NumericDataPoint dataPoint = new NumericDataPoint(value2, "", false);
                    PaintElement pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    value2 = 0;

                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    dataPoint = new NumericDataPoint(value2, "", false);
                    pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    allChartSeries.Add(series);
                }

                // districts2 only

                for (int i = 0; i < districts2.Count; i++)
                {
                    // Second-only districts get a 0 bar in ChartColor1 for the absent first layer,
                    // then their real value, so every series keeps the first-then-second bar order
                    // stated in the caption.
                    NumericSeries series = new NumericSeries();

                    double value2 = 0;
                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    NumericDataPoint dataPoint = new NumericDataPoint(value2, "", false);
                    PaintElement pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor1;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    series.Label = district2.GetFormattedValue(districts2[i], district2.IdColumn.Index);
                    value2 = 0;
                    if (columnAverages[j, 1] != 0)
                    {
                        object value = district2.GetValue(districts2[i], columnIndices[j][1]);
                        if (!Convert.IsDBNull(value))
                        {
                            value2 = 100.0 * (Convert.ToDouble(value) / columnAverages[j, 1]);
                        }
                    }
                    max2 = Math.Max(max2, Math.Abs(100 - value2));

                    dataPoint = new NumericDataPoint(value2, "", false);
                    pe = new PaintElement();
                    pe.FillOpacity = 175;
                    pe.Fill = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().ChartColor2;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    if (max < value2)
                    {
                        max = value2;
                    }

                    allChartSeries.Add(series);
                }

                NumericSeries[] allChartSeriesArray = allChartSeries.ToArray();

                // Rounds the largest deviation up to a multiple of 10 and adds 10 of headroom: 23
                // becomes 30 + 10 = 40, giving an axis from 60 to 140.
                max2 = Math.Ceiling(max2 / 10.0) * 10.0 + 10.0;

                // number of districts to be written into charts
                int balkNumber = districts.Count + districts1.Count + districts2.Count;

                UltraChart chart = GetOverviewCompositeChart(max, max2, balkNumber);

                // changes the size of components compared to the resolution (originally the calculation base was 96 dpi)
                chart.CompositeChart.ChartAreas[0].Axes[0].Extent = (int)(((float)chart.CompositeChart.ChartAreas[0].Axes[0].Extent) * ((float)resolution) / 96.0f);
                chart.CompositeChart.ChartAreas[0].Axes[1].Extent = (int)(((float)chart.CompositeChart.ChartAreas[0].Axes[1].Extent) * ((float)resolution) / 96.0f);
                chart.CompositeChart.ChartAreas[1].Axes[0].Extent = (int)(((float)chart.CompositeChart.ChartAreas[1].Axes[0].Extent) * ((float)resolution) / 96.0f);
                chart.CompositeChart.ChartAreas[1].Axes[1].Extent = (int)(((float)chart.CompositeChart.ChartAreas[1].Axes[1].Extent) * ((float)resolution) / 96.0f);

                // The series label font of the column area and the label font of the line area's
                // value axis are scaled by the same resolution / 96 ratio, keeping text in
                // proportion to the larger bitmap.
                chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font = new Font(chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font.FontFamily, chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font.Size * resolution / 96.0f, chart.CompositeChart.ChartAreas[0].Axes[0].Labels.SeriesLabels.Font.Style);
                chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font = new Font(chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font.FontFamily, chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font.Size * resolution / 96.0f, chart.CompositeChart.ChartAreas[1].Axes[1].Labels.Font.Style);

                // The chart gets the section width by width / 1.6 in pixels at the report
                // resolution, the same size as the bitmap it is drawn into.
                chart.Size = dimensionSize;

                chart.CompositeChart.ChartLayers[0].Series.AddRange(allChartSeriesArray);

                #region add second diagram to image

                allChartSeries = new List<NumericSeries>();

                // Two reference series per district, each one point at 100, drawn by the line
                // layer in gray with stroke width 2; the count balkNumber * 2 matches the number
                // of bars.
                for (int i = 0; i < balkNumber * 2; i++)
                {
                    NumericSeries series = new NumericSeries();

                    double value2 = 100;

                    NumericDataPoint dataPoint = new NumericDataPoint(value2, "", false);
                    PaintElement pe = new PaintElement();
                    pe.ElementType = PaintElementType.Solid;
                    pe.Fill = Color.Gray;
                    pe.Stroke = Color.Gray;
                    pe.StrokeWidth = 2;
                    dataPoint.PE = pe;
                    series.Points.Add(dataPoint);
                    allChartSeries.Add(series);
                }

                allChartSeriesArray = allChartSeries.ToArray();
                chart.CompositeChart.ChartLayers[1].Series.AddRange(allChartSeriesArray);

                #endregion add second diagram to image

                Bitmap bitmap = new Bitmap(dimensionSize.Width, dimensionSize.Height);
                Rectangle bounds = new Rectangle(0, 0, dimensionSize.Width, dimensionSize.Height);
                // Draws the control off-screen into the bitmap; chart and bitmap are disposed
                // right after AddBitmap.
                chart.DrawToBitmap(bitmap, bounds);

                #endregion create chart (Infragistics)

                container.AddBitmap(bitmap, resolution, GuiManager.StringTable.Get("RelativeDeviationsToAverage") + " (" + GuiManager.StringTable.Get("BarOrder") + ": " + district1.Name + ", " + district2.Name +")");
                chart.Dispose();
                bitmap.Dispose();
                // No page break after the last chart; the caller renders the report next.
                if (j < columnIndices.Count - 1)
                {
                    container.AddPageBreak();
                }
            }
        }

        /// <summary>
        /// Writes one page per district found only in the second layer: a heading, a map fitted to
        /// that district at 1.1 times the fitted scale, and a two-column table with topology, area,
        /// member count and the values of the matched columns.
        /// </summary>
        private static void DescribeAreasOnlyInSecond(Layer district2, Layout layout, int resolution, ref String[] columnNames, ReportContainer container, List<int> districts2, List<PairOf<int>> columnIndices, int layerIndex2, String areaUnitString)
        {
            for (int x = 0; x < districts2.Count; x++)
            {
                #region write map

                String areaName2 = district2.GetFormattedValue(districts2[x], district2.IdColumn.Index);
                container.AddHeading3(areaName2);
                container.AddGap(5f);

                // fit in map
                int[] keys = new int[] { district2.GetObjectKey(districts2[x]) };
                // Fit, enlarge the scale, draw, then restore the fitted scale; the next district
                // fits anew, and the caller restores the original scale and center at the end.
                layout.AllMaps[0].FitInByKeys(layerIndex2, keys);
                float mapWidth = container.GetSectionWidth();

                // increases map's size by the given factor of 1.1
                float prevScale = layout.AllMaps[0].Scale;
                layout.AllMaps[0].Scale = BOOKMARK_SCALE_FACTOR * prevScale;

                DrawMap(layout, resolution, container, mapWidth, areaName2);

                // restore the previous scale
                layout.AllMaps[0].Scale = prevScale;

                container.AddGap(10f);

                #endregion write map

                // Replaces the caller's header array through ref with this district's header.
                columnNames = new string[2];
                columnNames[0] = areaName2;
                columnNames[1] = district2.Name;
                container.AddTable(columnNames, new bool[]{ false, false }, null, 100.0f, new float[] { -1f, -1f });

                string[] valueCells = new string[2];
                valueCells[0] = GuiManager.StringTable.Get("Topology");
                // A district counts as connected when its coordinate array has at most one entry
                // in the first dimension, otherwise as not connected.
                if (district2.GetGeoObjectCoordinates(districts2[x]).GetLength(0) <= 1)
                {
                    valueCells[1] = GuiManager.StringTable.Get("connected");
                }
                else
                {
                    valueCells[1] = GuiManager.StringTable.Get("notConnected");
                }
                container.AddTableRow(valueCells, null, true);

                valueCells = new string[2];
                valueCells[0] = GuiManager.StringTable.Get("DistrictArea");
                valueCells[1] = district2.GetGeoArea(districts2[x]).ToString("N2") + " " + areaUnitString;
                container.AddTableRow(valueCells, null, true);

                // The member count is shown only for a layer that is not a base layer.
                if (!district2.IsBaseLayer)
                {
                    valueCells = new string[2];
                    valueCells[0] = GuiManager.StringTable.Get("NumberOfElements");
                    valueCells[1] = district2.GetMemberCount(districts2[x]).ToString();
                    container.AddTableRow(valueCells, null, true);
                }
                // Only columns matched with the first layer are listed, using the second index of
                // each pair; the name is found by a linear search over the layer's columns and
                // stays empty if no index matches.
                for (int j = 0; j < columnIndices.Count; j++)
                {
                    valueCells = new string[2];
                    valueCells[0] = String.Empty;
                    foreach (Column column in district2.Columns)
                    {
                        if (column.Index.Equals(columnIndices[j][1]))
                        {
                            valueCells[0] = column.Name;
                            break;
                        }
                    }
                    valueCells[1] = district2.GetFormattedValue(districts2[x], columnIndices[j][1]);
                    container.AddTableRow(valueCells, null, true);
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }

        /// <summary>
        /// Same page layout as DescribeAreasOnlyInSecond for districts found only in the first
        /// layer, using the first index of each column pair.
        /// </summary>
        private static void DescribeAreasOnlyInFirst(Layer district1, Layout layout, int resolution, ref String[] columnNames, ReportContainer container, List<int> districts1, List<PairOf<int>> columnIndices, int layerIndex1, String areaUnitString)
        {
            for (int x = 0; x < districts1.Count; x++)
            {
                #region write map

                String areaName1 = district1.GetFormattedValue(districts1[x], district1.IdColumn.Index);
                container.AddHeading3(areaName1);
                container.AddGap(5f);

                // fit in map
                int[] keys = new int[] { district1.GetObjectKey(districts1[x]) };
                layout.AllMaps[0].FitInByKeys(layerIndex1, keys);
                float mapWidth = container.GetSectionWidth();

                // increases map's size by the given factor of 1.1
                float prevScale = layout.AllMaps[0].Scale;
                layout.AllMaps[0].Scale = BOOKMARK_SCALE_FACTOR * prevScale;

                DrawMap(layout, resolution, container, mapWidth, areaName1);

                // restore the previous scale
                layout.AllMaps[0].Scale = prevScale;

                container.AddGap(10f);

                #endregion write map

                columnNames = new string[2];
                columnNames[0] = areaName1;
                columnNames[1] = district1.Name;
                container.AddTable(columnNames, new bool[]{ false, false }, null, 100.0f, new float[] { -1f, -1f });

                string[] valueCells = new string[2];
                valueCells[0] = GuiManager.StringTable.Get("Topology");
                if (district1.GetGeoObjectCoordinates(districts1[x]).GetLength(0) <= 1)
                {
                    valueCells[1] = GuiManager.StringTable.Get("connected");
                }
                else
                {
                    valueCells[1] = GuiManager.StringTable.Get("notConnected");
                }
                container.AddTableRow(valueCells, null, true);

                valueCells = new string[2];
                valueCells[0] = GuiManager.StringTable.Get("DistrictArea");
                valueCells[1] = district1.GetGeoArea(districts1[x]).ToString("N2") + " " + areaUnitString;
                container.AddTableRow(valueCells, null, true);

                if (!district1.IsBaseLayer)
                {
                    valueCells = new string[2];
                    valueCells[0] = GuiManager.StringTable.Get("NumberOfElements");
                    valueCells[1] = district1.GetMemberCount(districts1[x]).ToString();
                    container.AddTableRow(valueCells, null, true);
                }
                for (int j = 0; j < columnIndices.Count; j++)
                {
                    valueCells = new string[2];
                    valueCells[0] = String.Empty;
                    // Column name lookup by index; the first column whose Index equals the pair's
                    // first entry gives the row title.
                    foreach (Column column in district1.Columns)
                    {
                        if (column.Index.Equals(columnIndices[j][0]))
                        {
                            valueCells[0] = column.Name;
                            break;
                        }
                    }
                    valueCells[1] = district1.GetFormattedValue(districts1[x], columnIndices[j][0]);
                    container.AddTableRow(valueCells, null, true);
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }

        /// <summary>
        /// Writes one page per matched pair: a map fitted to both versions of the district, then a
        /// four-column table of first value, second value and deviation for topology, area, member
        /// count and each matched column.
        /// </summary>
        private static void CompareAreasInBoth(Layer district1, Layer district2, Layout layout, int resolution, ref String[] columnNames, ReportContainer container, List<PairOf<int>> districts, List<PairOf<int>> columnIndices, int layerIndex1, int layerIndex2, String areaUnitString)
        {
            for (int i = 0; i < districts.Count; i++)
            {
                #region write name, map and header

                String areaName = district1.GetFormattedValue(districts[i][0], district1.IdColumn.Index);
                container.AddHeading3(areaName);
                container.AddGap(5f);

                // fit in map
                int[] keys = new int[] { layerIndex1, layerIndex2 };
                int[][] objectKeys = new int[2][];
                objectKeys[0] = new int[] { district1.GetObjectKey(districts[i][0]) };
                objectKeys[1] = new int[] { district2.GetObjectKey(districts[i][1]) };

                layout.AllMaps[0].FitInByKeys(keys, objectKeys);
                float mapWidth = container.GetSectionWidth();
                
                // increases map's size by the given factor of 1.1
                float prevScale = layout.AllMaps[0].Scale;
                layout.AllMaps[0].Scale = BOOKMARK_SCALE_FACTOR * prevScale;

                DrawMap(layout, resolution, container, mapWidth, areaName);

                // restore the previous scale
                layout.AllMaps[0].Scale = prevScale;

                container.AddGap(10f);
                #endregion write name, map and header

                // Four false flags, one per table column, passed to AddTable.
                bool[] bit = new bool[4];
                for (int b = 0; b < 4; b++)
                {
                    bit[b] = false;
                }
                columnNames = new string[4];
                columnNames[0] = areaName;
                columnNames[1] = district1.Name;
                columnNames[2] = district2.Name;
                columnNames[3] = GuiManager.StringTable.Get("Deviation");
                container.AddTable(columnNames, bit, null, 100.0f);

                string[] valueCells = new string[4];
                valueCells[0] = GuiManager.StringTable.Get("Topology");
                if (district1.GetGeoObjectCoordinates(districts[i][0]).GetLength(0) <= 1)
                {
                    valueCells[1] = GuiManager.StringTable.Get("connected");
                }
                else
                {
                    valueCells[1] = GuiManager.StringTable.Get("notConnected");
                }
                if (district2.GetGeoObjectCoordinates(districts[i][1]).GetLength(0) <= 1)
                {
                    valueCells[2] = GuiManager.StringTable.Get("connected");
                }
                else
                {
                    valueCells[2] = GuiManager.StringTable.Get("notConnected");
                }
                // The deviation cell shows a change marker only when the two topology texts
                // differ.
                if (valueCells[1].Equals(valueCells[2]))
                {
                    valueCells[3] = String.Empty;
                }
                else
                {
                    valueCells[3] = GuiManager.StringTable.Get("Change");
                }
                container.AddTableRow(valueCells, null, true);

                valueCells = new string[4];
                valueCells[0] = GuiManager.StringTable.Get("DistrictArea");
                double oldArea = district1.GetGeoArea(districts[i][0]);
                double newArea = district2.GetGeoArea(districts[i][1]);
                valueCells[1] = oldArea.ToString("N2") + " " + areaUnitString;
                valueCells[2] = newArea.ToString("N2") + " " + areaUnitString;
                // Relative area change from first to second: 50 to 60 gives (60 - 50) / 50 =
                // 20.00%. An old area of 0 or below leaves the cell empty.
                if (oldArea > 0)
                {
                    valueCells[3] = ((newArea - oldArea) / oldArea).ToString("P");
                }
                else
                {
                    valueCells[3] = String.Empty;
                }
                container.AddTableRow(valueCells, null, true);

                // The member row appears when either layer has members; a base-layer side is shown
                // as 0, and with an old count of 0 the deviation stays empty.
                if (!district1.IsBaseLayer || !district2.IsBaseLayer)
                {
                    valueCells = new string[4];
                    valueCells[0] = GuiManager.StringTable.Get("NumberOfElements");
                    int oldValue = 0;
                    if (!district1.IsBaseLayer)
                    {
                        oldValue = district1.GetMemberCount(districts[i][0]);
                    }
                    int newValue = 0;
                    if (!district2.IsBaseLayer)
                    {
                        newValue = district2.GetMemberCount(districts[i][1]);
                    }
                    valueCells[1] = oldValue.ToString();
                    valueCells[2] = newValue.ToString();
                    if (oldValue > 0)
                    {
                        valueCells[3] = ((float)(newValue - oldValue) / (float)oldValue).ToString("P");
                    }
                    else
                    {
                        valueCells[3] = String.Empty;
                    }
                    container.AddTableRow(valueCells, null, true);
                }
                for (int j = 0; j < columnIndices.Count; j++)
                {
                    valueCells = new string[4];
                    valueCells[0] = String.Empty;
                    foreach (Column column in district1.Columns)
                    {
                        if (column.Index.Equals(columnIndices[j][0]))
                        {
                            valueCells[0] = column.Name;
                            break;
                        }
                    }
                    valueCells[1] = String.Empty;
                    valueCells[2] = String.Empty;
                    valueCells[3] = String.Empty;
                    // Rows are written only when both columns share a type other than Text;
                    // otherwise the column is left out of this table. Values convert to decimal
                    // for the deviation, which stays empty when either cell is null or the old
                    // value is 0.
                    if (district1.Columns[columnIndices[j][0]].Type == district2.Columns[columnIndices[j][1]].Type)
                    {
                        if (district1.Columns[columnIndices[j][0]].Type != LayerColumnType.Text)
                        {
                            object oldObject = district1.GetValue(districts[i][0], columnIndices[j][0]);
                            object newObject = district2.GetValue(districts[i][1], columnIndices[j][1]);
                            if (!(Convert.IsDBNull(oldObject) || Convert.IsDBNull(newObject)))
                            {
                                decimal oldKW = Convert.ToDecimal(oldObject);
                                decimal newKW = Convert.ToDecimal(newObject);
                                if (oldKW != 0)
                                {
                                    valueCells[3] = ((newKW - oldKW) / oldKW).ToString("P");
                                }
                            }
                            valueCells[1] = district1.GetFormattedValue(districts[i][0], columnIndices[j][0]);
                            valueCells[2] = district2.GetFormattedValue(districts[i][1], columnIndices[j][1]);
                            container.AddTableRow(valueCells, null, true);
                        }
                    }
                }
                container.CloseTable();
                container.AddPageBreak();
            }
        }        

        #region find matching districts and columns

        /// <summary>
        /// Mean of the non-null cells of each column, 0 when every cell is null. Example: cells 10,
        /// null and 20 give 30 / 2 = 15. Pairs fill a two-column array; first-only and second-only
        /// columns fill one-dimensional arrays in the order of their index lists.
        /// </summary>
        private static void ComputeAverages(Layer district1, Layer district2, List<int> columnIndices1, List<int> columnIndices2, List<PairOf<int>> columnIndices, out double[,] columnAverages, out double[] columnAverages1, out double[] columnAverages2)
        {
            columnAverages = new double[columnIndices.Count, 2];
            for (int j = 0; j < columnIndices.Count; j++)
            {
                double value = 0;
                double valueCount = 0;
                for (int d = 0; d < district1.ObjectCount; d++)
                {
                    object cellValue = district1.GetValue(d, columnIndices[j][0]);
                    if (!Convert.IsDBNull(cellValue))
                    {
                        value += Convert.ToDouble(cellValue);
                        valueCount += 1.0;
                    }
                }

                if (valueCount > 0)
                {
                    columnAverages[j, 0] = value / valueCount;
                }
                else
                {
                    columnAverages[j, 0] = 0.0;
                }

                value = 0;
                valueCount = 0;
                for (int d = 0; d < district2.ObjectCount; d++)
                {
                    object cellValue = district2.GetValue(d, columnIndices[j][1]);
                    if (!Convert.IsDBNull(cellValue))
                    {
                        value += Convert.ToDouble(cellValue);
                        valueCount += 1.0;
                    }
                }

                if (valueCount > 0)
                {
                    columnAverages[j, 1] = value / valueCount;
                }
                else
                {
                    columnAverages[j, 1] = 0.0;
                }
            }

            // value 1
            columnAverages1 = new double[columnIndices1.Count];
            for (int j = 0; j < columnIndices1.Count; j++)
            {
                double value = 0.0;
                double valueCount = 0;
                for (int d = 0; d < district1.ObjectCount; d++)
                {
                    object cellValue = district1.GetValue(d, columnIndices1[j]);
                    if (!Convert.IsDBNull(cellValue))
                    {
                        value += Convert.ToDouble(cellValue);
                        valueCount += 1.0;
                    }
                }
                if (valueCount > 0)
                {
                    columnAverages1[j] = value / valueCount;
                }
                else
                {
                    columnAverages1[j] = 0.0;
                }
            }

            // value 2
            columnAverages2 = new double[columnIndices2.Count];
            for (int j = 0; j < columnIndices2.Count; j++)
            {
                double value = 0.0;
                double valueCount = 0;
                for (int d = 0; d < district2.ObjectCount; d++)
                {
                    object cellValue = district2.GetValue(d, columnIndices2[j]);
                    if (!Convert.IsDBNull(cellValue))
                    {
                        value += Convert.ToDouble(cellValue);
                        valueCount += 1.0;
                    }
                }
                if (valueCount > 0)
                {
                    columnAverages2[j] = value / valueCount;
                }
                else
                {
                    columnAverages2[j] = 0.0;
                }
            }
        }

        /// <summary>
        /// Pairs objects of two layers by the formatted value in the matching columns. Both id
        /// lists are sorted with NaturalStringComparer, carrying the object indices along, and then
        /// walked in one merge pass. Object indices end up in districts (pairs), districts1 (only
        /// in layer1) or districts2 (only in layer2), each list in natural order of the ids.
        /// </summary>
        private void MatchDistricts(Layer layer1, Layer layer2, int matchingIndex1, int matchingIndex2, List<int> districts1, List<int> districts2, List<PairOf<int>> districts)
        {
            String[] ids1 = new String[layer1.ObjectCount];
            String[] ids2 = new String[layer2.ObjectCount];
            int[] indices1 = new int[layer1.ObjectCount];
            int[] indices2 = new int[layer2.ObjectCount];
            for (int i = 0; i < layer1.ObjectCount; i++)
            {
                ids1[i] = layer1.GetFormattedValue(i, matchingIndex1);
                indices1[i] = i;
            }
            for (int i = 0; i < layer2.ObjectCount; i++)
            {
                ids2[i] = layer2.GetFormattedValue(i, matchingIndex2);
                indices2[i] = i;
            }
            NaturalStringComparer comparer = new NaturalStringComparer();
            // Array.Sort with keys and items reorders indices1 together with ids1, so indices1[k]
            // stays the object index of ids1[k].
            Array.Sort(ids1, indices1, comparer);
            Array.Sort(ids2, indices2, comparer);

            int l = 0;
            // Example: ids1 A, B, D and ids2 B, C, D. A sorts before B and differs, so it goes to
            // districts1; B pairs with B; for D the while loop first moves C into districts2, then
            // D pairs with D, and no ids2 remain.
            for (int k = 0; k < ids1.Length; k++)
            {
                // Once ids2 is used up, every remaining first-layer id has no partner.
                if (l >= ids2.Length)
                {
                    districts1.Add(indices1[k]);
                    continue;
                }
                // Skips second-layer ids that sort before the current first-layer id; they have no
                // partner in layer1.
                while (l < ids2.Length && comparer.Compare(ids1[k], ids2[l]) > 0)
                {
                    districts2.Add(indices2[l]);
                    l++;
                }
                if (l >= ids2.Length)
                {
                    districts1.Add(indices1[k]);
                }
                else
                {
                    // Unique second-layer id: pair it, then skip further first-layer objects with
                    // the same id, so only the first of them is paired and the skipped ones land
                    // in no list.
                    if (ids1[k].Equals(ids2[l]) && (l+1 == ids2.Length || !ids2[l].Equals(ids2[l+1])))
                    {
                        districts.Add(new PairOf<int>(indices1[k], indices2[l]));
                        while (k+1 < ids1.Length && ids1[k].Equals(ids1[k+1]))
                        {
                            k++;
                        }
                        l++;
                        continue;
                    }
                    else
                    {
                        // The id repeats in layer2: only the first of the equal second-layer
                        // objects is paired and l moves past all of them, leaving the others in no
                        // list. An id that is not equal here goes to districts1.
                        if (ids1[k].Equals(ids2[l]))
                        {
                            districts.Add(new PairOf<int>(indices1[k], indices2[l]));
                            while (l < ids2.Length && ids2[l].Equals(ids1[k]))
                            {
                                l++;
                            }
                        }
                        else
                        {
                            districts1.Add(indices1[k]);
                        }
                    }
                }
            }
            // Second-layer ids left after the last first-layer id have no partner.
            while (l < ids2.Length)
            {
                districts2.Add(indices2[l]);
                l++;
            }
        }

        /// <summary>
        /// Takes columns of type Character or Double that are not id, owner or matching columns,
        /// and splits them into pairs of equal name (case-sensitive, first match in layer2 wins)
        /// and columns found in only one layer. Each index list has a name list in the same order,
        /// used for row titles and chart headings.
        /// </summary>
        private static void MatchColumns(Layer layer1, Layer layer2, int matchingColumn1, int matchingColumn2, List<int> columnIndices1, List<int> columnIndices2, List<PairOf<int>> columnIndices, List<string> colNames1, List<string> colNames2, List<string> colNames)
        {
            Dictionary<int, bool> matchingIndices2 = new Dictionary<int, bool>();

            foreach (Column column1 in layer1.Columns)
            {
                if (column1.Type == LayerColumnType.Character || column1.Type == LayerColumnType.Double)
                {
                    if (!column1.IsIdColumn && !column1.IsOwnerColumn && column1.Index != matchingColumn1)
                    {
                        int index2 = -1;
                        foreach (Column column2 in layer2.Columns)
                        {
                            if (column2.Type == LayerColumnType.Character || column2.Type == LayerColumnType.Double)
                            {
                                if (!column2.IsIdColumn && !column2.IsOwnerColumn && column2.Index != matchingColumn2)
                                {
                                    if (column1.Name.Equals(column2.Name))
                                    {
                                        index2 = column2.Index;
                                        break;
                                    }
                                }
                            }
                        }
                        if (index2 > -1)
                        {
                            columnIndices.Add(new PairOf<int>(column1.Index, index2));
                            colNames.Add(column1.Name);
                            // Remembers paired second-layer indices so the pass over layer2 below
                            // lists only unpaired columns.
                            matchingIndices2[index2] = true;
                        }
                        else
                        {
                            columnIndices1.Add(column1.Index);
                            colNames1.Add(column1.Name);
                        }
                    }
                }
            }

            foreach (Column column2 in layer2.Columns)
            {
                if (column2.Type == LayerColumnType.Character || column2.Type == LayerColumnType.Double)
                {
                    if (!matchingIndices2.ContainsKey(column2.Index))
                    {
                        if (!column2.IsIdColumn && !column2.IsOwnerColumn && column2.Index != matchingColumn2)
                        {
                            columnIndices2.Add(column2.Index);
                            colNames2.Add(column2.Name);
                        }
                    }
                }
            }
        }

        #endregion find matching districts and columns

        /// <summary>
        /// Builds an unbound composite chart with two overlaid chart areas at full size: area1
        /// holds the column layer with district labels on its x axis, area2 the line layer with the
        /// percentage axis. Both value axes use the same custom range from 100 minus interval, not
        /// below 0, to 100 plus interval, so bars and reference line share one scale.
        /// </summary>
        public static UltraChart GetOverviewCompositeChart(double max, double interval, int balkNumber)
        {
            Infragistics.UltraChart.Resources.Appearance.ChartArea chartArea1 = new Infragistics.UltraChart.Resources.Appearance.ChartArea();
            Infragistics.UltraChart.Resources.Appearance.AxisItem axis1 = new Infragistics.UltraChart.Resources.Appearance.AxisItem();
            Infragistics.UltraChart.Resources.Appearance.AxisItem axis2 = new Infragistics.UltraChart.Resources.Appearance.AxisItem();
            Infragistics.UltraChart.Resources.Appearance.PaintElement paintElement1 = new Infragistics.UltraChart.Resources.Appearance.PaintElement();
            Infragistics.UltraChart.Resources.Appearance.ChartArea chartArea2 = new Infragistics.UltraChart.Resources.Appearance.ChartArea();
            Infragistics.UltraChart.Resources.Appearance.AxisItem axis3 = new Infragistics.UltraChart.Resources.Appearance.AxisItem();
            Infragistics.UltraChart.Resources.Appearance.AxisItem axis4 = new Infragistics.UltraChart.Resources.Appearance.AxisItem();
            Infragistics.UltraChart.Resources.Appearance.PaintElement paintElement2 = new Infragistics.UltraChart.Resources.Appearance.PaintElement();
            Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance chartLayer1 = new Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance();
            Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance chartLayer2 = new Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance();

            UltraChart chart = new UltraChart();
            chart.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.CompositeChart;
            chart.Border.Color = System.Drawing.Color.White;
            chart.Border.CornerRadius = 0;
            chart.BorderStyle = System.Windows.Forms.BorderStyle.None;
            chart.ColorModel.ModelStyle = Infragistics.UltraChart.Shared.Styles.ColorModels.CustomLinear;
            axis1.DataType = Infragistics.UltraChart.Shared.Styles.AxisDataType.String;
            axis1.Extent = 45;
            axis1.Key = "axis1";
            axis1.Labels.Flip = false;
            axis1.Labels.HorizontalAlign = System.Drawing.StringAlignment.Center;
            axis1.Labels.ItemFormatString = "<ITEM_LABEL>";
            axis1.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis1.Labels.OrientationAngle = 0;
            axis1.Labels.SeriesLabels.Flip = false;
            axis1.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Center;
            axis1.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis1.Labels.SeriesLabels.OrientationAngle = 0;
            axis1.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis1.Labels.VerticalAlign = System.Drawing.StringAlignment.Near;
            axis1.MajorGridLines.AlphaLevel = ((byte)(255));
            axis1.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            axis1.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis1.MajorGridLines.Thickness = 1;
            axis1.MajorGridLines.Visible = true;
            axis1.MinorGridLines.AlphaLevel = ((byte)(255));
            axis1.MinorGridLines.Color = System.Drawing.Color.LightGray;
            axis1.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis1.MinorGridLines.Thickness = 1;
            axis1.MinorGridLines.Visible = false;
            axis1.OrientationType = Infragistics.UltraChart.Shared.Styles.AxisNumber.X_Axis;
            axis1.ScrollScale.Height = 10;
            axis1.ScrollScale.Visible = false;
            axis1.ScrollScale.Width = 15;
            axis1.SetLabelAxisType = Infragistics.UltraChart.Core.Layers.SetLabelAxisType.ContinuousData;
            axis1.TickmarkInterval = 0D;
            axis1.Margin.Far.Value = 5D;
            // Label tilt depends on the number of districts: under 30 at -33 degrees, under 50 at
            // -45, otherwise -90; the orientation is then set to Custom for this angle.
            if (balkNumber < 30)
            {
                axis1.Labels.SeriesLabels.OrientationAngle = -33;
            }
            else if (balkNumber < 50)
            {
                axis1.Labels.SeriesLabels.OrientationAngle = -45;
            }
            else
            {
                axis1.Labels.SeriesLabels.OrientationAngle = -90;
            }
            axis1.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.Custom;

            axis2.DataType = Infragistics.UltraChart.Shared.Styles.AxisDataType.Numeric;
            axis2.Extent = 30;
            axis2.Key = "axis2";
            axis2.Labels.Flip = false;
            axis2.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            axis2.Labels.ItemFormatString = "";
            axis2.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis2.Labels.OrientationAngle = 0;
            axis2.Labels.SeriesLabels.Flip = false;
            axis2.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            axis2.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis2.Labels.SeriesLabels.OrientationAngle = 0;
            axis2.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis2.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis2.MajorGridLines.AlphaLevel = ((byte)(255));
            axis2.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            axis2.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis2.MajorGridLines.Thickness = 1;
            axis2.MajorGridLines.Visible = true;
            axis2.MinorGridLines.AlphaLevel = ((byte)(255));
            axis2.MinorGridLines.Color = System.Drawing.Color.LightGray;
            axis2.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis2.MinorGridLines.Thickness = 1;
            axis2.MinorGridLines.Visible = false;
            axis2.OrientationType = Infragistics.UltraChart.Shared.Styles.AxisNumber.Y_Axis;
            axis2.ScrollScale.Height = 10;
            axis2.ScrollScale.Visible = false;
            axis2.ScrollScale.Width = 15;
            axis2.SetLabelAxisType = Infragistics.UltraChart.Core.Layers.SetLabelAxisType.ContinuousData;
            axis2.TickmarkInterval = 0D;
            axis2.Margin.Far.Value = 5D;
            axis2.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
            // Example: interval 40 gives 60..140; interval 110 gives 0..210 because the minimum is
            // clamped at 0.
            axis2.RangeMin = Math.Max(100.0 - interval, 0);
            axis2.RangeMax = 100.0 + interval;

            chartArea1.Axes.Add(axis1);
            chartArea1.Axes.Add(axis2);
            chartArea1.Bounds = new Rectangle(0, 0, 100, 100);
            chartArea1.BoundsMeasureType = Infragistics.UltraChart.Shared.Styles.MeasureType.Percentage;
            chartArea1.Key = "area1";
            chartArea1.Border.Color = System.Drawing.Color.Transparent;
            chartArea1.Border.CornerRadius = 0;
            chartArea1.PE = paintElement1;

            // The second area repeats the axis setup with GroupBySeries on x; only its value axis
            // shows labels, as two-digit values with a percent sign and a tick every 10.
            axis3.DataType = Infragistics.UltraChart.Shared.Styles.AxisDataType.String;
            axis3.Extent = 45;
            // Axis keys axis1 and axis2 are reused in both areas; each chart layer is tied to its
            // area by ChartAreaKey.
            axis3.Key = "axis1";
            axis3.Labels.Flip = false;
            axis3.Labels.HorizontalAlign = System.Drawing.StringAlignment.Center;
            axis3.Labels.ItemFormatString = "";
            axis3.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis3.Labels.OrientationAngle = 0;
            axis3.Labels.SeriesLabels.Flip = false;
            axis3.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Center;
            axis3.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis3.Labels.SeriesLabels.OrientationAngle = 0;
            axis3.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis3.Labels.VerticalAlign = System.Drawing.StringAlignment.Near;
            axis3.MajorGridLines.AlphaLevel = ((byte)(255));
            axis3.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            axis3.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis3.MajorGridLines.Thickness = 1;
            axis3.MajorGridLines.Visible = false;
            axis3.MinorGridLines.AlphaLevel = ((byte)(255));
            axis3.MinorGridLines.Color = System.Drawing.Color.LightGray;
            axis3.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis3.MinorGridLines.Thickness = 1;
            axis3.MinorGridLines.Visible = false;
            axis3.OrientationType = Infragistics.UltraChart.Shared.Styles.AxisNumber.X_Axis;
            axis3.ScrollScale.Height = 10;
            axis3.ScrollScale.Visible = false;
            axis3.ScrollScale.Width = 15;
            axis3.SetLabelAxisType = Infragistics.UltraChart.Core.Layers.SetLabelAxisType.GroupBySeries;
            axis3.TickmarkInterval = 0D;
            axis3.Margin.Far.Value = 5D;

            axis4.DataType = Infragistics.UltraChart.Shared.Styles.AxisDataType.Numeric;
            axis4.Extent = 30;
            axis4.Key = "axis2";
            axis4.Labels.Flip = false;
            axis4.Labels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            axis4.Labels.ItemFormatString = "<DATA_VALUE:00> %";
            axis4.Labels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis4.Labels.OrientationAngle = 0;
            axis4.Labels.SeriesLabels.Flip = false;
            axis4.Labels.SeriesLabels.HorizontalAlign = System.Drawing.StringAlignment.Near;
            axis4.Labels.SeriesLabels.Orientation = Infragistics.UltraChart.Shared.Styles.TextOrientation.VerticalRightFacing;
            axis4.Labels.SeriesLabels.OrientationAngle = 0;
            axis4.Labels.SeriesLabels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis4.Labels.VerticalAlign = System.Drawing.StringAlignment.Center;
            axis4.MajorGridLines.AlphaLevel = ((byte)(255));
            axis4.MajorGridLines.Color = System.Drawing.Color.Gainsboro;
            axis4.MajorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis4.MajorGridLines.Thickness = 1;
            axis4.MajorGridLines.Visible = true;
            axis4.MinorGridLines.AlphaLevel = ((byte)(255));
            axis4.MinorGridLines.Color = System.Drawing.Color.LightGray;
            axis4.MinorGridLines.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dot;
            axis4.MinorGridLines.Thickness = 1;
            axis4.MinorGridLines.Visible = false;
            axis4.OrientationType = Infragistics.UltraChart.Shared.Styles.AxisNumber.Y_Axis;
            axis4.ScrollScale.Height = 10;
            axis4.ScrollScale.Visible = false;
            axis4.ScrollScale.Width = 15;
            axis4.SetLabelAxisType = Infragistics.UltraChart.Core.Layers.SetLabelAxisType.ContinuousData;
            axis4.TickmarkInterval = 10D;
            // same as for axis2
            axis4.RangeType = Infragistics.UltraChart.Shared.Styles.AxisRangeType.Custom;
            axis4.RangeMin = Math.Max(100.0 - interval, 0);
            axis4.RangeMax = 100.0 + interval;
            axis4.Margin.Far.Value = 5D;

            chartArea2.Axes.Add(axis3);
            chartArea2.Axes.Add(axis4);
            chartArea2.Bounds = new Rectangle(0, 0, 100, 100);
            chartArea2.BoundsMeasureType = Infragistics.UltraChart.Shared.Styles.MeasureType.Percentage;
            chartArea2.Key = "area2";
            chartArea2.PE = paintElement2;
            chartArea2.Border.Color = System.Drawing.Color.Transparent;
            chartArea2.Border.CornerRadius = 0;

            chart.CompositeChart.ChartAreas.Add(chartArea1);
            chart.CompositeChart.ChartAreas.Add(chartArea2);

            // Column layer in area1 and line layer in area2; CreateColumnDiagrams adds bars to
            // ChartLayers[0] and reference points to ChartLayers[1], relying on this order.
            chartLayer1.AxisXKey = "axis1";
            chartLayer1.AxisY2Key = "axis1";
            chartLayer1.AxisYKey = "axis2";
            chartLayer1.ChartAreaKey = "area1";
            chartLayer1.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.ColumnChart;
            chartLayer1.Key = "chartLayer1";

            chartLayer2.AxisXKey = "axis1";
            chartLayer2.AxisYKey = "axis2";
            chartLayer2.ChartAreaKey = "area2";
            chartLayer2.ChartType = Infragistics.UltraChart.Shared.Styles.ChartType.LineChart;
            chartLayer2.Key = "chartLayer2";

            chart.CompositeChart.ChartLayers.AddRange(new Infragistics.UltraChart.Resources.Appearance.ChartLayerAppearance[] {
            chartLayer1,
            chartLayer2});

            chart.Data.EmptyStyle.LineStyle.DrawStyle = Infragistics.UltraChart.Shared.Styles.LineDrawStyle.Dash;
            chart.Data.EmptyStyle.LineStyle.EndStyle = Infragistics.UltraChart.Shared.Styles.LineCapStyle.Flat;
            chart.Data.EmptyStyle.LineStyle.MidPointAnchors = false;
            chart.Data.EmptyStyle.LineStyle.StartStyle = Infragistics.UltraChart.Shared.Styles.LineCapStyle.Flat;
            chart.ForeColor = System.Drawing.SystemColors.ControlText;
            chart.Legend.Location = Infragistics.UltraChart.Shared.Styles.LegendLocation.Bottom;
            chart.Legend.Visible = true;
            chart.Location = new System.Drawing.Point(0, 0);
            chart.Name = "ultraChart1";
            // Default control size; CreateColumnDiagrams replaces it with the resolution-based
            // size.
            chart.Size = new System.Drawing.Size(479, 351);
            chart.TabIndex = 3;
            chart.Tooltips.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F);
            chart.Tooltips.TooltipControl = null;
            chart.Tooltips.UseControl = false;

            return chart;
        }

        /// <summary>
        /// Closes and drops the report stream; a second call does nothing because the field is null
        /// afterwards.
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

        #endregion private methods



        /// <summary>
        /// Cancels application quit when an open presenter refuses to close; otherwise lets the
        /// quit proceed.
        /// </summary>
        private static void Handle_RegioApplication_BeforeApplicationQuit(CancelEventArgs e)
        {
            if (Task.CloseReportPresenter())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
        
        /// <summary>
        /// Same rule for closing the project: an open presenter that refuses to close cancels it.
        /// </summary>
        private static void Handle_RegioApplication_BeforeCloseProject(CancelEventArgs e)
        {
            if (Task.CloseReportPresenter())
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }

        #region IReportCreator
        
        /// <summary>
        /// The presenter is given a map with bookmarks alongside the report.
        /// </summary>
        ReportMapType IReportCreator.ReportMapType { get { return ReportMapType.MapWithBookmarks; } }
        /// <summary>
        /// Pairs the virtual layout's map with the array built by createBookmarks.
        /// </summary>
        MapBookmarksContainer IReportCreator.GetMapWithBookmarks() { return new MapBookmarksContainer(this.getMap(), this._bookmarks); }
        /// <summary>
        /// Called when the presenter selects a bookmark: reshapes the section and shows it, full
        /// page for index 0 and half page otherwise.
        /// </summary>
        void IReportCreator.FormatLayoutForBookmark(int index) { this.formatLayoutForBookmarks(index, true); }
        Layout[] IReportCreator.Layouts { get { return this._testLayouts; } }
        /// <summary>
        /// Rebuilds the PDF on request; createReport closes the previous stream first.
        /// </summary>
        MemoryStream IReportCreator.CreateReport() { return this.createReport(); }
        /// <summary>
        /// Releases the virtual layout and the report stream and clears the visible flag, which
        /// lets Start open a new comparison.
        /// </summary>
        void IReportCreator.ReportPresenterClosed()
        {
            GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout(_testLayouts[0]);
            this.closeReportStream();
            Task._isReportPresenterVisible = false;
        }
        /// <summary>
        /// Same progress id as the Progress created in createDefaultComparisonReport.
        /// </summary>
        string IReportCreator.GetCreateReportProgressID() { return "Progress_CreateReport"; }

        #endregion IReportCreator
    }
}
