/*
 * Wraps a GridPresentationControl in a one-tab tab control and also acts as its
 * IGridPresentationControlContainer, passing itself to the inner control's init. Unlike the flow
 * host it makes no checks of its own: Init, the error message, column-change notifications and the
 * focus query all go straight to the inner control. SetPresentationToMapLayer aligns the
 * description's range bounds, then initializes, records and activates the grid presentation inside
 * a layout transaction, with the control disabled throughout. GetPartition, offered through the
 * container interface, computes ranges from the map layer's grid presentation using the current
 * description's grid size, column, modes and smoothing.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Hosting control for an individual map layer presentation made
    /// up two tabs only: the Data tab and the Format tab.
    /// </summary>
    internal class GridPresentationControl_v13 : PresentationBaseControl_v13, IGridPresentationControlContainer
    {
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        /// <summary>
        /// Inner control that holds the editing UI; MapLayer and PresentationDescription are read
        /// from it by every apply, query and partition call here.
        /// </summary>
        private GridPresentationControl gridPresentationControl1;

        public GridPresentationControl_v13()
        {
            InitializeComponent();
            // Without a GuiManager instance the tab keeps its designer settings and no event
            // handlers or help topic are set.
            if (GuiManager.Instance == null) { return; }

            // The tab shows only the grid presentation image; the localized name is given through
            // the tooltip.
            ultraTabControl1.Tabs["Data"].Text = "";
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data",
                                                        GuiTools.GetPresentationString(LayerPresentationType.Grid));
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Grid);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            // Init the events of the Presentation Toolbar
            gridPresentationControl1.Toolbar.LegendSettingsClicked += new System.EventHandler(this.handle_PresentationToolbar_ShowLegendSettingsClicked);

            // Help topic name used for this presentation type.
            HelpTopic = "3d-gitternetz.htm";

            // Called last, after the Data tab is fully set up, handing the base class the tab
            // control and the key of its only tab.
            InitForMergedFormatTabs(ultraTabControl1, "Data");
        }


        #region CurrentVersion Implementation
        /// <summary>
        /// Init the control with presentation data when the presentation dialog is being opened.
        /// </summary>
        /// <param name="mapLayer">The target map layer</param>
        /// <param name="showErrorMessage">
        /// If true, the control will show any error message without the need for the caller to
        /// do it (e.g. by showing a dialog).
        /// </param>
        /// <returns>True if the control could be initialized properly, false if not.</returns>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {

            // Passes this control as container so the inner control can call back, for example
            // into GetPartition; its result is returned unchanged.
            bool isInitialized = gridPresentationControl1.init(this, mapLayer, showErrorMessage);

            // Hide the toolbar button "LegendSettings" if FullScreen modus is active
            gridPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

            return isInitialized;
        }

        /// <summary>
        /// Get the error message initialized when Initialize was called. This can be useful
        /// if you want to know the error message but do not want to let Initialize display
        /// it.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get
            {
                // No message of its own is kept, so this is the inner control's message.
                return gridPresentationControl1.InitializationErrorMessage;
            }
        }

        /// <summary>
        /// Apply the currently shown presentation to the map layer and resume application again.
        /// </summary>
        /// <remarks>Only gets called if all controls are valid.</remarks>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                // Disabled for the whole apply; the finally block re-enables it whether the apply
                // succeeded, failed or was rolled back.
                this.Enabled = false;

                GridPresentationDescription gd = gridPresentationControl1.PresentationDescription;
                MapLayer mapLayer = gridPresentationControl1.MapLayer;

                // Adjusts the range bounds of the description before it is applied, so the
                // presentation receives ranges without gaps between neighbours.
                checkRanges(gd);

                // Inner transaction scope: on any failure the catch block rolls back and rethrows
                // to the outer handler.
                mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    mapLayer.Presentations.Grid.Initialize(gd);

                    // remember the settings so that they can be offered next time user opens the presentation dialog
                    DirtyChecker.SetInitialData(mapLayer, gd);
                    // Activated only after Initialize and the DirtyChecker baseline have
                    // succeeded.
                    mapLayer.Presentations.Grid.Activate();


                    // Stores the description under the layer key and column key; this comes before
                    // the commit, so a failure here also rolls the transaction back.
                    DialogManager.Instance.AddGridPresentationDescription(mapLayer.Layer.Key,
                        gd.ColumnKey, gd);
                    mapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    mapLayer.Map.Layout.RollbackTransaction();
                    // Rethrown after rollback so the outer catch reports it and the finally still
                    // re-enables the control.
                    throw;
                }
            }
            catch (System.Exception ex)
            {
                // Reports failures from reading the description, checkRanges or the rolled-back
                // transaction; nothing is rethrown to the caller.
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                this.Enabled = true;
            }
        }

        /// <summary>
        /// Allows a presentation to disable the visibility of a certain
        /// format tab.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Every branch returns false, so no format type is reported visible for any layer
            // type.
            if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.DataLayer)
            {
                return false;
            }
            else if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.FlowDataLayer)
            {
                return false;
            }
            else if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.LocationLayer)
            {
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// Will be called by the presentation manager when project columns have been changed.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, 
                                                        ColumnChangeEventInfo[] changes)
        {
            // The layer is passed on without comparing it to the target layer; the inner control
            // decides whether the change concerns it.
            return gridPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            // The answer comes from the inner control's own text boxes.
            return gridPresentationControl1.HasAnyTextboxFocus();
        }
        
        #endregion

        #region IGridPresentationControlContainer Member

        /// <summary>
        /// Adjusting visibility of format tabs
        /// </summary>
        /// <param name="formatControl"></param>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // For data, flow data and location layers every call passes false, hiding the Unknown
            // and Fill tabs; other layer types leave visibility unchanged.
            if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.DataLayer)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Fill, false);
            }
            else if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.FlowDataLayer)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Fill, false);
            }
            else if (gridPresentationControl1.MapLayer.Layer.Type == Api.LayerType.LocationLayer)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Fill, false);
            }
        }

        /// <summary>
        /// Get the calculated partition for the specified number of categories (classes).
        /// </summary>
        /// <param name="categoryCount">Number of categories to calculate (classes)</param>
        /// <param name="rcMode">Calculation mode (e.g. CalculatePartitionAlways)</param>
        public CreateRangesResult GetPartition(int categoryCount, RangeCalcMode rcMode)
        {
            // The description is read before disabling, and the finally block re-enables the
            // control even when CreateRanges throws.
            try
            {
                GridPresentationDescription gd = gridPresentationControl1.PresentationDescription;
                this.Enabled = false;
                // Combines the current description's grid size, column, calculation mode,
                // smoothing (cast to int) and bounds mode with the caller's range calculation mode
                // and category count.
                return gridPresentationControl1.MapLayer.Presentations.Grid.CreateRanges(gd.GridSize,
                            gd.ColumnKey, gd.CalcMode, (int)gd.Smoothing,
                            rcMode, gd.RangeBoundsMode, categoryCount);
            }
            finally
            {
                this.Enabled = true;
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Makes neighbouring ranges share a bound, in a direction chosen by the bounds mode; other
        /// modes, and arrays with fewer than two ranges, are left unchanged.
        /// </summary>
        private void checkRanges(GridPresentationDescription gd)
        {
            // Fixed steps or ranges: each range's high value becomes the next range's low value,
            // and the last high value stays. For example, [0-9][10-19][20-30] becomes
            // [0-10][10-20][20-30].
            if (gd.RangeBoundsMode == Api.RangeBoundsMode.FixedSteps ||
                gd.RangeBoundsMode == Api.RangeBoundsMode.FixedRanges)
            {
                for (int i = 0; i < gd.Ranges.Length - 1; i++)
                {
                    gd.Ranges[i].HighValue = gd.Ranges[i + 1].LowValue;
                }
            }
            else if (gd.RangeBoundsMode == Api.RangeBoundsMode.FixedSizeRange
                || gd.RangeBoundsMode == Api.RangeBoundsMode.FixedSizeSteps)
            {
                // Fixed size modes: each range's low value becomes the previous range's high
                // value, and the first low value stays. For example, [0-10][12-20][25-30] becomes
                // [0-10][10-20][20-30].
                for (int i = 1; i < gd.Ranges.Length; i++)
                {
                    gd.Ranges[i].LowValue = gd.Ranges[i - 1].HighValue;
                }
            }
        }
        /// <summary>
        /// Updates the dirty state of the control belonging to the newly selected tab.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            // A null tab is ignored.
            if (e.Tab == null)
            {
                return;
            }

            // The Data tab belongs to the inner control, the settings tab to the attached settings
            // control, and every other tab to the attached format control.
            if (e.Tab.Key == "Data")
            {
                gridPresentationControl1.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                // The settings control may not be attached yet, so it is checked for null before
                // use.
                if (_attachedSettingsControl != null)
                {
                    _attachedSettingsControl.UpdateDirtyState();
                }
            }
            else
            {
                // The format control may also be absent, so it is checked for null before use.
                if (AttachedFormatControl != null)
                {
                    AttachedFormatControl.UpdateDirtyState();
                }
            }
        }

        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, System.EventArgs e)
        {
            // The legend settings are opened for the inner control's map layer.
            base.ShowLegendSettings(gridPresentationControl1.MapLayer);
        }

        #endregion

        #region Initialize component and Dispose

        /// <summary>
        /// Releases the component container when disposing, then lets the base class dispose the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one tab keyed "Data" whose page holds the inner grid control; that key is what
        /// the constructor and tab handler look up, and layout stays suspended until all properties
        /// are set.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GridPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.gridPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.GridPresentationControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Controls.Add(this.gridPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // gridPresentationControl1
            // 
            resources.ApplyResources(this.gridPresentationControl1, "gridPresentationControl1");
            this.gridPresentationControl1.Name = "gridPresentationControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel2;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel3;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.VisualStudio2005;
            ultraTab2.Key = "Data";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab2});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // GridPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "GridPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
