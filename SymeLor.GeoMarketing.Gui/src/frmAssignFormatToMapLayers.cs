/*
 * Copies the format of one map layer onto every other map layer in the project that uses the same
 * underlying layer. Init loads every layout of the project, keeps open only those holding such
 * target map layers (in _loadedLayouts) and gathers the targets in _destMapLayers, then shows the
 * first target. The buttons step through the targets, apply the format to the shown one or to all
 * of them, and close the form. Every transfer goes through replaceFormatImp, which saves the
 * source's settings as layer defaults and loads them into the target, filtered by the checked
 * options, then copies the active presentation. Closing the form closes the layouts kept open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This form transfers the format of a source map layer to the same layer in other maps.
    /// </summary>
    internal partial class frmAssignFormatToMapLayers : DefaultModalFormBase
    {
        //------------------------------------------------------------------
        #region private members

        List<Layout> _loadedLayouts = new List<Layout>();
        /// <summary>
        /// Targets in scan order: layout by layout, then map by map, then map layer by map layer.
        /// Each entry refers to the same Layer as _sourceMapLayer but is not that map layer itself.
        /// </summary>
        List<MapLayer> _destMapLayers = new List<MapLayer>();
        /// <summary>
        /// Index into _destMapLayers of the target shown in textBox2; -1 means none is shown yet,
        /// and searchNextMapLayer turns it into 0.
        /// </summary>
        int _currentMapLayerIdx = -1;
        MapLayer _sourceMapLayer;
        /// <summary>
        /// The target that replaceFormatImp is writing. checkLocationLayer reads it to know which
        /// map to search, so it has to be set before any presentation is copied. It keeps its last
        /// value after the write ends.
        /// </summary>
        MapLayer _processedMapLayer;
        /// <summary>
        /// The source settings are saved as defaults only once while the form lives. Changes made
        /// to the source layer after the first replacement are therefore not carried over.
        /// </summary>
        bool _defaultOfSourceMapLayerSaved;
        /// <summary>
        /// Cleared during replaceAllFormats so that checkLocationLayer does not show one hint per
        /// target; restored in that method's finally block.
        /// </summary>
        bool _showMessageIfReplaceNotPossible = true;

        #endregion
        //------------------------------------------------------------------
        #region constructor

        /// <summary>
        /// Creates the form and wires up the event handlers.
        /// </summary>
        public frmAssignFormatToMapLayers()
        {
            // The designer fills cklbParams with items from resources; initParamsListBox, called
            // below, clears those and builds its own list.
            InitializeComponent();

            // FormClosing covers both the Close button and closing the window, so the loaded
            // layouts are released on either path.
            this.FormClosing += new FormClosingEventHandler(Handle_FormClosing);

            btnSearchNext.Click += new EventHandler(handle_btnSearchNext_Click);
            btnReplace.Click += new EventHandler(handle_btnReplace_Click);
            btnReplaceAll.Click += new EventHandler(handle_btnReplaceAll_Click);
            btnClose.Click += new EventHandler(handle_btnClose_Click);

            this.HelpTopic = "layerformant_uebertragen.htm";

            // Has to come after InitializeComponent, because it clears the items the designer
            // added.
            initParamsListBox();
        }

        #endregion
        //------------------------------------------------------------------
        #region public methods

        /// <summary>
        /// Initializes the wizard control with a source map layer.
        /// </summary>
        /// <param name="sourceMapLayer"></param>
        /// <returns></returns>
        public bool Init(MapLayer sourceMapLayer)
        {
            // The source is shown at once and the target box is emptied. A null source would fail
            // later in loadLayoutsWithSourceMapLayer, where _sourceMapLayer.Layer is read.
            this._sourceMapLayer = sourceMapLayer;
            initSourceTextBox(_sourceMapLayer);
            initDestTextBox(null);

            try
            {
                // Returns false if any layout failed to load. In that case no target is shown, but
                // targets from the other layouts stay collected and their layouts stay open until
                // the form closes.
                if (!loadLayoutsWithSourceMapLayer())
                    return (false);

                // Resetting to -1 makes searchNextMapLayer start at the first target. With no
                // targets it shows a message instead, and the target box stays empty.
                _currentMapLayerIdx = -1;
                searchNextMapLayer();
                return (true);
            }
            catch
            {
                throw;
            }
        }

        #endregion
        //------------------------------------------------------------------
        #region private methods

        int LBINX_FONT;
        int LBINX_SYMBOL;
        int LBINX_PEN;
        int LBINX_BRUSH;
        int LBINX_VISIBILITY;
        int LBINX_PRESENTATION;
        /// <summary>
        /// Builds the option list and stores the index that Items.Add returns for each option in
        /// the LBINX fields. After Clear these are 0 to 5 in the order added. getSaveLoadFlags,
        /// isOnlyFontChecked and replaceFormatImp read the check states only through these fields.
        /// </summary>
        private void initParamsListBox()
        {
            cklbParams.Items.Clear();

            LBINX_FONT = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Font);
            LBINX_SYMBOL = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Symbol);
            LBINX_PEN = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Pen);
            LBINX_BRUSH = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Brush);
            LBINX_VISIBILITY = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Visibility);
            LBINX_PRESENTATION = cklbParams.Items.Add(GuiStrings.DlgAssignMapLayerFormat_Presentation);

            cklbParams.SetItemChecked(LBINX_FONT, true);
            cklbParams.SetItemChecked(LBINX_SYMBOL, true);
            cklbParams.SetItemChecked(LBINX_PEN, true);
            cklbParams.SetItemChecked(LBINX_BRUSH, true);
            // Visibility starts unchecked, so by default label and object visibility and
            // visibility ranges are not transferred; all other options start checked.
            cklbParams.SetItemChecked(LBINX_VISIBILITY, false);
            cklbParams.SetItemChecked(LBINX_PRESENTATION, true);
       }

        /// <summary>
        /// Shows the layout name, the layer name and the page and map numbers on three lines; null
        /// empties the box. For example, the second map on the first page reads "(Page 1  Map 2)"
        /// with the localized words.
        /// </summary>
        private void initSourceTextBox(MapLayer sourceMapLayer)
        {
            if (sourceMapLayer == null)
            {
                textBox1.Text = "";
                return;
            }

            // The + 1 turns the page and map indices into numbers counted from one for display.
            int pageNo = sourceMapLayer.Map.Layout.GetPageIndex(sourceMapLayer.Map.Page) + 1;
            int mapNo = sourceMapLayer.Map.Page.GetMapIndex(sourceMapLayer.Map) + 1;
            textBox1.Text = sourceMapLayer.Map.Layout.Name + "\r\n" + sourceMapLayer.Layer.Name +
                "\r\n(" + GuiStrings.str_Page + " " + pageNo.ToString() + "  " + GuiStrings.str_Map + " " + mapNo.ToString() + ")";
        }

        /// <summary>
        /// Same three-line layout as initSourceTextBox, for the target currently shown; null
        /// empties the box.
        /// </summary>
        private void initDestTextBox(MapLayer destMapLayer)
        {
            if (destMapLayer == null)
            {
                textBox2.Text = "";
                return;
            }

            int pageNo = destMapLayer.Map.Layout.GetPageIndex(destMapLayer.Map.Page) + 1;
            int mapNo = destMapLayer.Map.Page.GetMapIndex(destMapLayer.Map) + 1;
            textBox2.Text = destMapLayer.Map.Layout.Name + "\r\n" + destMapLayer.Layer.Name +
                "\r\n(" + GuiStrings.str_Page + " " + pageNo.ToString() + "  " + GuiStrings.str_Map + " " + mapNo.ToString() + ")";
        }

        /// <summary>
        /// Loads every layout of the project and collects the targets. Layouts with targets stay
        /// loaded; the others are closed at once.
        /// </summary>
        private bool loadLayoutsWithSourceMapLayer()
        {
            // A failed load sets succ to false but the loop goes on, so the remaining layouts are
            // still scanned. Closing earlier layouts first also empties _destMapLayers, so a
            // repeated call does not add duplicates. That step only runs when layouts were kept,
            // which is the only case in which targets were ever added.
            bool succ = true;

            // close already loaded layouts
            if (_loadedLayouts.Count > 0)
                closeLoadedLayouts();

            // collect layouts with a dest map layer
            foreach (Layout layout in GuiManager.RegioApplication.Project.Layouts)
            {
                // load layout
                if (!loadLayout(layout))
                {
                    succ = false;
                    continue;
                }

                // search mapLayers for dest map layers
                bool layoutCollected = false;
                // A map layer counts as a target when it references the same Layer as the source
                // but is not the source map layer itself. The source's own map can therefore also
                // hold targets.
                Map[] maps = layout.AllMaps13;
                foreach (Map map in maps)
                    foreach (MapLayer mapLayer in map.MapLayers)
                        if (!(mapLayer.Equals(_sourceMapLayer)))
                            if (mapLayer.Layer.Equals(_sourceMapLayer.Layer))
                            {
                                layoutCollected = true;
                                _destMapLayers.Add(mapLayer);
                            }

                // no dest map layer found in this layout
                // -> no layout control visible in MainSpace -> user discards changes -> no saved project
                if (!layoutCollected)
                {
                    // Closed right away, so a layout the dialog never changes is not left open.
                    GuiManager.RegioApplication.Project.CloseResource(layout);	// close not changed layouts here at once
                }
                else
                {
                    // Kept open until closeLoadedLayouts runs, so targets in this layout can still
                    // be shown and changed.
                    _loadedLayouts.Add(layout);
                }
            }

            return (succ);
        }

        /// <summary>
        /// Empties the target list before closing the layouts, so no entry points into a closed
        /// layout.
        /// </summary>
        private void closeLoadedLayouts()
        {
            _destMapLayers.Clear();

            foreach (Layout layout in _loadedLayouts)
                closeLayout(layout);

            _loadedLayouts.Clear();
        }

        /// <summary>
        /// Turns both a false result and an exception from LoadResource into false, so the caller
        /// can skip the layout and carry on.
        /// </summary>
        private bool loadLayout(Layout layout)
        {
            try
            {
                if (!layout.Project.LoadResource(layout))
                    return (false);
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        /// <summary>
        /// Exceptions are swallowed so that one layout failing to close does not stop the others
        /// from closing.
        /// </summary>
        private void closeLayout(Layout layout)
        {
            try
            {
                GuiManager.RegioApplication.Project.CloseResource(layout);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves to the next target and cycles back to the start. With three targets, presses show
        /// indices 0, 1, 2, then the start-reached message and 0 again. With one target, each press
        /// after the first shows the message and stays on 0.
        /// </summary>
        private void searchNextMapLayer()
        {
            if (_destMapLayers.Count == 0)
            {
                GuiMessages.ShowMessage(GuiStrings.DlgAssignMapLayerFormat_Msg_NoMapLayers);
                return;
            }

            if (_currentMapLayerIdx == -1)
                _currentMapLayerIdx = 0;
            else if (_currentMapLayerIdx == _destMapLayers.Count - 1)
            {
                GuiMessages.ShowMessage(GuiStrings.DlgAssignMapLayerFormat_Msg_StartReached);
                _currentMapLayerIdx = 0;
            }
            else
                _currentMapLayerIdx++;

            MapLayer mapLayer = _destMapLayers[_currentMapLayerIdx];
            initDestTextBox(mapLayer);

            // Opens the target's layout tiled vertically and passes the target map layer along
            // with it.
            GuiManager.Instance.MainForm.ShowLayoutForms(new String[] { mapLayer.Map.Layout.Key },
                MdiLayout.TileVertical, new MapLayer[] { mapLayer });

            // Brings the opened layout to the front, so the user sees which map is about to
            // change.
            GuiManager.Instance.MainForm.SetFocusToResource(mapLayer.Map.Layout.Key);
        }

        /// <summary>
        /// Applies the format to the target currently shown.
        /// </summary>
        private void replaceFormat()
        {
            // Guards against no target being shown yet (index -1) or an index beyond the list.
            if (_currentMapLayerIdx < 0 || _currentMapLayerIdx >= _destMapLayers.Count)
                return;

            // The change runs inside a transaction on the target's layout.
            _destMapLayers[_currentMapLayerIdx].Map.Layout.StartTransaction("TA_MapLayer_SetLayerFormat");
            try
            {
                replaceFormatImp(_destMapLayers[_currentMapLayerIdx]);
            }
            catch (Exception ex)
            {
                // The error is reported to the user and the layout's changes are rolled back.
                GuiTools.HandleUnexpectedException(this, ex);
                _destMapLayers[_currentMapLayerIdx].Map.Layout.RollbackTransaction();
            }
            finally
            {
                _destMapLayers[_currentMapLayerIdx].Map.Layout.CommitTransaction();
                // When Font is the only option checked, the map is redrawn explicitly. lc is null
                // when no layout control is found for that layout.
                if (isOnlyFontChecked())
                {
                    LayoutControl lc = GuiManager.Instance.MainForm.GetLayoutControl(_destMapLayers[_currentMapLayerIdx].Map.Layout);
                    if (lc != null) lc.RefreshMap(_destMapLayers[_currentMapLayerIdx].Map);
                }
            }
        }

        /// <summary>
        /// Applies the format to every target, one transaction per target, after opening all
        /// affected layouts.
        /// </summary>
        private void replaceAllFormats()
        {
            // Gathers each layout key once. For example, targets in layouts A, A and B give the
            // keys [A, B].
            List<string> layoutKeys = new List<string>();
            for (int i = 0; i < _destMapLayers.Count; i++)
            {
                if (!layoutKeys.Contains(_destMapLayers[i].Map.Layout.Key))
                    layoutKeys.Add(_destMapLayers[i].Map.Layout.Key);
            }

            // Opens all affected layouts tiled vertically in a single call and passes all targets
            // along.
            GuiManager.Instance.MainForm.ShowLayoutForms(layoutKeys.ToArray(), MdiLayout.TileVertical, true, _destMapLayers.ToArray());

            // Hints are turned off while the loop runs. The finally block turns them back on even
            // if the loop throws.
            _showMessageIfReplaceNotPossible = false;
            try
            {
                for (int i = 0; i < _destMapLayers.Count; i++)
                {
                    MapLayer mapLayer = _destMapLayers[i];
                    // Each target has its own transaction, so an error rolls back only that target
                    // and the loop goes on with the next.
                    mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetLayerFormat");
                    try
                    {
                        try
                        {
                            replaceFormatImp(mapLayer);
                        }
                        catch (Exception ex)
                        {
                            GuiTools.HandleUnexpectedException(this, ex);
                            mapLayer.Map.Layout.RollbackTransaction();
                        }
                    }
                    finally
                    {
                        mapLayer.Map.Layout.CommitTransaction();
                        // After each target, its layout form's control is made visible when the
                        // form is found.
                        frmLayout fLayout = GuiManager.Instance.MainForm.SearchLayoutForm(mapLayer.Map.Layout.Key);
                        if (fLayout != null)
                            fLayout.LayoutControl.Visible = true;

                        // The map is redrawn only when Font is the only option checked and the
                        // layout form exists.
                        if (isOnlyFontChecked() && fLayout != null)
                            fLayout.LayoutControl.RefreshMap(mapLayer.Map);
                    }
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                _showMessageIfReplaceNotPossible = true;
            }
        }

        /// <summary>
        /// The source saves all its settings once as layer defaults; the target then loads those
        /// defaults limited by getSaveLoadFlags. If Presentation is checked, the source's active
        /// presentation type is copied: its description is read from the source, used to initialize
        /// the target's presentation of the same type, and that presentation is activated. Types
        /// not listed here leave the target's presentation unchanged.
        /// </summary>
        private void replaceFormatImp(MapLayer mapLayer)
        {
            // Has to be set first, because checkLocationLayer, called in the branches below, reads
            // it.
            _processedMapLayer = mapLayer;

            // load/save flags
            MapLayerSettingsSaveLoadFlags flags = getSaveLoadFlags();

            // remember source format
            if (!_defaultOfSourceMapLayerSaved)
            {
                // Saved with All, so that any combination of flags chosen later can be loaded from
                // these defaults.
                _sourceMapLayer.SaveDefaultSettings(MapLayerSettingsSaveLoadFlags.All);
                _defaultOfSourceMapLayerSaved = true;
            }

            // load defaults to destination layer
            mapLayer.LoadDefaultSettings(flags);

            // presentations
            if (!cklbParams.GetItemChecked(LBINX_PRESENTATION)) return;

            // == individual
            Presentation src = _sourceMapLayer.Presentations.ActivePresentation;
            LayerPresentationType type = src.Type;
            if (type == LayerPresentationType.Individual)
            {
                // Only the transparency setting is copied; the target's own Individual
                // presentation is then activated.
                if (((IndividualPresentation)src).Transparent)
                    mapLayer.Presentations.Individual.Transparent = true;
                else
                    mapLayer.Presentations.Individual.Transparent = false;

                mapLayer.Presentations.Individual.Activate();
            }
            else if (type == LayerPresentationType.Simple)
            {
                AttributeSizingInfo sizingInfo;
                // sizingInfo comes back through out and is passed to Initialize together with the
                // description.
                SimplePresentationDescription desc = _sourceMapLayer.Presentations.Simple.GetDescription(out sizingInfo);
                mapLayer.Presentations.Simple.Initialize(desc, sizingInfo);
                mapLayer.Presentations.Simple.Activate();
            }
            else if (type == LayerPresentationType.Prism)
            {
                PrismPresentationDescription desc = _sourceMapLayer.Presentations.Prism.GetDescription();
                mapLayer.Presentations.Prism.Initialize(desc);
                mapLayer.Presentations.Prism.Activate();
            }
            else if (type == LayerPresentationType.Charts)
            {
                ChartPresentationDescription15 desc = _sourceMapLayer.Presentations.Charts.GetData();
                mapLayer.Presentations.Charts.Initialize(desc);
                mapLayer.Presentations.Charts.Activate();
            }
            else if (type == LayerPresentationType.Grid)
            {
                GridPresentationDescription desc = _sourceMapLayer.Presentations.Grid.GetDescription();
                mapLayer.Presentations.Grid.Initialize(desc);
                mapLayer.Presentations.Grid.Activate();
            }
            else if (type == LayerPresentationType.Portfolio)
            {
                AttributeSizingInfo sizingInfo;
                PortfolioPresentationDescription desc = _sourceMapLayer.Presentations.Portfolio.GetDescription(out sizingInfo);
                mapLayer.Presentations.Portfolio.Initialize(desc);
                mapLayer.Presentations.Portfolio.Activate();
            }
            else if (type == LayerPresentationType.Characteristics)
            {
                AttributeSizingInfo sizingInfo;
                CharacteristicsPresentationDescription desc = _sourceMapLayer.Presentations.Characteristics.GetDescription(out sizingInfo);
                mapLayer.Presentations.Characteristics.Initialize(desc, sizingInfo);
                mapLayer.Presentations.Characteristics.Activate();
            }
            else if (type == LayerPresentationType.Symbol)
            {
                AttributeSizingInfo sizingInfo;
                SimplePresentationDescription desc = _sourceMapLayer.Presentations.Symbol.GetDescription(out sizingInfo);
                mapLayer.Presentations.Symbol.Initialize(desc, sizingInfo);
                mapLayer.Presentations.Symbol.Activate();
            }
            else if (type == LayerPresentationType.SymbolPortfolio)
            {
                AttributeSizingInfo sizingInfo;
                PortfolioPresentationDescription desc = _sourceMapLayer.Presentations.SymbolPortfolio.GetDescription(out sizingInfo);
                mapLayer.Presentations.SymbolPortfolio.Initialize(desc, sizingInfo);
                mapLayer.Presentations.SymbolPortfolio.Activate();
            }
            else if (type == LayerPresentationType.DotDensity)
            {
                DotDensityPresentationDescription desc = _sourceMapLayer.Presentations.DotDensity.GetDescription();
                mapLayer.Presentations.DotDensity.Initialize(desc);
                mapLayer.Presentations.DotDensity.Activate();
            }
            else if (type == LayerPresentationType.Abc)
            {
                AttributeSizingInfo sizingInfo;
                AbcPresentationDescription desc = _sourceMapLayer.Presentations.Abc.GetDescription(out sizingInfo);
                mapLayer.Presentations.Abc.Initialize(desc, sizingInfo);
                mapLayer.Presentations.Abc.Activate();
            }
            else if (type == LayerPresentationType.AbcLimited)
            {
                AttributeSizingInfo sizingInfo;
                AbcLimitedPresentationDescription desc = _sourceMapLayer.Presentations.AbcLimited.GetDescription(out sizingInfo);
                mapLayer.Presentations.AbcLimited.Initialize(desc, sizingInfo);
                mapLayer.Presentations.AbcLimited.Activate();
            }
            else if (type == LayerPresentationType.DistanceToNextLocation)
            {
                AttributeSizingInfo sizingInfo;
                DistanceToNextLocationPresentationDescription desc = _sourceMapLayer.Presentations.DistanceToNextLocation.GetDescription(out sizingInfo);
                // Location-based presentations are applied only if the target's map holds a layer
                // with the referenced key. Otherwise the target keeps its current presentation,
                // and a hint is shown when hints are on.
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.DistanceToNextLocation.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.DistanceToNextLocation.Activate();
                }
            }
            else if (type == LayerPresentationType.DistanceToMatchedLocation)
            {
                AttributeSizingInfo sizingInfo;
                DistanceToMatchedLocationPresentationDescription desc = _sourceMapLayer.Presentations.DistanceToMatchedLocation.GetDescription(out sizingInfo);
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.DistanceToMatchedLocation.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.DistanceToMatchedLocation.Activate();
                }
            }
            else if (type == LayerPresentationType.Radial)
            {
                AttributeSizingInfo sizingInfo;
                RadialPresentationDescription desc = _sourceMapLayer.Presentations.Radial.GetDescription(out sizingInfo);
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.Radial.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.Radial.Activate();
                }
            }
            else if (type == LayerPresentationType.MatchedRadial)
            {
                AttributeSizingInfo sizingInfo;
                MatchedRadialPresentationDescription desc = _sourceMapLayer.Presentations.MatchedRadial.GetDescription(out sizingInfo);
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.MatchedRadial.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.MatchedRadial.Activate();
                }
            }
            else if (type == LayerPresentationType.StarDistances)
            {
                AttributeSizingInfo sizingInfo;
                StarDistancesPresentationDescription desc = _sourceMapLayer.Presentations.StarDistances.GetDescription(out sizingInfo);
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.StarDistances.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.StarDistances.Activate();
                }
            }
            else if (type == LayerPresentationType.StarCharacteristics)
            {
                AttributeSizingInfo sizingInfo;
                StarCharacteristicsPresentationDescription desc = _sourceMapLayer.Presentations.StarCharacteristics.GetDescription(out sizingInfo);
                if (checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.StarCharacteristics.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.StarCharacteristics.Activate();
                }
            }
            else if (type == LayerPresentationType.RubiniDistances)
            {
                AttributeSizingInfo sizingInfo;
                RubiniDistancesPresentationDescription desc = _sourceMapLayer.Presentations.RubiniDistances.GetDescription(out sizingInfo);
                // A key equal to this fixed literal skips the transfer without calling
                // checkLocationLayer, so no hint is shown for it.
                if ((desc.LocationLayerKey != "-2147483648") && checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.RubiniDistances.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.RubiniDistances.Activate();
                }
            }
            else if (type == LayerPresentationType.RubiniCharacteristics)
            {
                AttributeSizingInfo sizingInfo;
                RubiniCharacteristicsPresentationDescription desc = _sourceMapLayer.Presentations.RubiniCharacteristics.GetDescription(out sizingInfo);
                if ((desc.LocationLayerKey != "-2147483648") && checkLocationLayer(desc.LocationLayerKey))
                {
                    mapLayer.Presentations.RubiniCharacteristics.Initialize(desc, sizingInfo);
                    mapLayer.Presentations.RubiniCharacteristics.Activate();
                }
            }
            else if (type == LayerPresentationType.Pictogram)
            {
                // GetDescription fills the value through out.
                AttributeSizingInfo sizingInfo = default(AttributeSizingInfo);
                PictogramPresentationDescription desc = _sourceMapLayer.Presentations.Pictogram.GetDescription(out sizingInfo);
                mapLayer.Presentations.Pictogram.Initialize(desc, sizingInfo);
                mapLayer.Presentations.Pictogram.Activate();
            }
            else if (type == LayerPresentationType.Symbol3DPortfolio)
            {
                Symbol3DPortfolioPresentationDescription desc = _sourceMapLayer.Presentations.Symbol3DPortfolio.GetDescription();
                mapLayer.Presentations.Symbol3DPortfolio.Initialize(desc);
                mapLayer.Presentations.Symbol3DPortfolio.Activate();
            }
            else if (type == LayerPresentationType.Delaunay)
            {
                DelaunayPresentationDescription desc = _sourceMapLayer.Presentations.Delaunay.GetDescription();
                mapLayer.Presentations.Delaunay.Initialize(desc);
                mapLayer.Presentations.Delaunay.Activate();
            }
            else if (type == LayerPresentationType.Stream)
            {
                FlowPresentationDescription desc = _sourceMapLayer.Presentations.Stream.GetDescription();
                // Flow presentations are checked against their SourceLayerKey instead of a
                // location layer key.
                if (checkLocationLayer(desc.SourceLayerKey))
                {
                    mapLayer.Presentations.Stream.Initialize(desc);
                    mapLayer.Presentations.Stream.Activate();
                }
            }
            else if (type == LayerPresentationType.Cluster)
            {
                ClusterPresentationDescription desc = _sourceMapLayer.Presentations.Cluster.GetData();
                mapLayer.Presentations.Cluster.Initialize(desc);
                mapLayer.Presentations.Cluster.Activate();
            }
        }

        /// <summary>
        /// Returns true as soon as any map layer of the target's map has a Layer.Key equal to
        /// layerKey. For example, with key "K" and layers "A" and "K", it returns true at the
        /// second layer.
        /// </summary>
        private bool checkLocationLayer(string layerKey)
        {
            // there has to be one layer with this key in the map
            Map map = (_processedMapLayer != null ? _processedMapLayer : _destMapLayers[_currentMapLayerIdx]).Map;
            for (int i = 0; i < map.MapLayers.Count; i++)
            {
                if (map.MapLayers[i].Layer.Key == layerKey)
                    return (true);
            }

            // During Replace All the hint is suppressed and the target is just skipped.
            if (_showMessageIfReplaceNotPossible)
                GuiMessages.ShowHint(GuiStrings.DlgAssignMapLayerFormat_Msg_NoLocationLayer);
            return (false);
        }

        /// <summary>
        /// Starts from All and clears the bits of each unchecked option. For example, with only
        /// Brush unchecked the result is All without Brushes. With the default checks (only
        /// Visibility unchecked), the result is All without LabelVisibility, ObjectVisibility and
        /// VisibilityRanges.
        /// </summary>
        private MapLayerSettingsSaveLoadFlags getSaveLoadFlags()
        {
            MapLayerSettingsSaveLoadFlags flags = MapLayerSettingsSaveLoadFlags.All;

            // do not save/load thematic presentations
            flags &= ~MapLayerSettingsSaveLoadFlags.None;
            flags &= ~MapLayerSettingsSaveLoadFlags.None;
            flags &= ~MapLayerSettingsSaveLoadFlags.None;

            // font
            if (!cklbParams.GetItemChecked(LBINX_FONT))
            {
                flags &= ~MapLayerSettingsSaveLoadFlags.Fonts;
                flags &= ~MapLayerSettingsSaveLoadFlags.Fonts;
            }

            // symbol
            if (!cklbParams.GetItemChecked(LBINX_SYMBOL))
            {
                flags &= ~MapLayerSettingsSaveLoadFlags.Symbols;
                flags &= ~MapLayerSettingsSaveLoadFlags.Symbols;
                flags &= ~MapLayerSettingsSaveLoadFlags.Symbols;
            }

            // pen - brush
            if (!cklbParams.GetItemChecked(LBINX_PEN))
            {
                // Unchecking Pen clears both the Pens bit and the Symbols bit.
                flags &= ~MapLayerSettingsSaveLoadFlags.Pens;
                flags &= ~MapLayerSettingsSaveLoadFlags.Symbols;
            }
            if (!cklbParams.GetItemChecked(LBINX_BRUSH))
            {
                flags &= ~MapLayerSettingsSaveLoadFlags.Brushes;
            }

            // visibility
            if (!cklbParams.GetItemChecked(LBINX_VISIBILITY))
            {
                flags &= ~MapLayerSettingsSaveLoadFlags.LabelVisibility;
                flags &= ~MapLayerSettingsSaveLoadFlags.ObjectVisibility;
                flags &= ~MapLayerSettingsSaveLoadFlags.VisibilityRanges;
            }

            return (flags);
        }

        /// <summary>
        /// True only if Font is checked and all five other options are unchecked. replaceFormat and
        /// replaceAllFormats use it to decide on an explicit map redraw.
        /// </summary>
        private bool isOnlyFontChecked()
        {
            if (!cklbParams.GetItemChecked(LBINX_FONT))
                return (false);

            if (cklbParams.GetItemChecked(LBINX_SYMBOL))
                return (false);

            if (cklbParams.GetItemChecked(LBINX_PEN))
                return (false);

            if (cklbParams.GetItemChecked(LBINX_BRUSH))
                return (false);

            if (cklbParams.GetItemChecked(LBINX_VISIBILITY))
                return (false);

            if (cklbParams.GetItemChecked(LBINX_PRESENTATION))
                return (false);

            return (true);
        }
        
        #endregion
        //------------------------------------------------------------------
        #region EventHandler

        //------------------------------------------------------------------
        private void Handle_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the layouts that Init kept open and empties the target list, whichever way
            // the form is closed.
            closeLoadedLayouts();
        }

        private void handle_btnSearchNext_Click(object sender, EventArgs e)
        {
            searchNextMapLayer();
        }

        private void handle_btnReplace_Click(object sender, EventArgs e)
        {
            replaceFormat();
        }

        private void handle_btnReplaceAll_Click(object sender, EventArgs e)
        {
            replaceAllFormats();
        }

        private void handle_btnClose_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a form shown modally closes it, which in turn raises
            // FormClosing.
            base.DialogResult = DialogResult.OK;
        }

        #endregion
        //------------------------------------------------------------------
    }
}
