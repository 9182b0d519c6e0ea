/*
 * Hosts the category presentation editor in a one-tab Infragistics tab control and forwards the
 * base presentation control's calls to the embedded CategoryPresentationControl. The constructor
 * styles the Data tab only when a GuiManager instance exists. It always wires the tab-change and
 * legend-settings events, sets the help topic and hands the tab control to the base for merged
 * format tabs. SetPresentationToMapLayer takes the description limited to the visible categories
 * and applies it inside a layout transaction that is rolled back on failure. Column and row data
 * changes reapply the presentation whenever the inner editor's update method returns true.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Drawing;
using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    internal class CategoryPresentationControl_v13 : PresentationBaseControl_v13
    {
        private System.ComponentModel.IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private CategoryPresentationControl categoryPresentationControl1;

        #region SECTION: construction, initialisation and destruction

        public CategoryPresentationControl_v13()
        {
            InitializeComponent();

            // Only the tab styling needs GuiManager. The event wiring, help topic and base setup
            // below run even without it.
            if (GuiManager.Instance != null)
            {
                this.ultraTabControl1.Tabs["Data"].Text = "";
                this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Characteristics));
                this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Characteristics);
                this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
                this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
            }
            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            this.categoryPresentationControl1.Toolbar.LegendSettingsClicked += handle_PresentationOptions_ShowLegendSettingsClicked;

            this.HelpTopic = "merkmale.htm";

            base.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
        }

        /// <summary>
        /// Returns the inner editor's success flag. The legend-settings button is hidden in
        /// full-screen mode regardless of that flag.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            bool result = this.categoryPresentationControl1.Init(mapLayer, showErrorMessage);
            this.categoryPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
            return result;
        }

        public override string InitializationErrorMessage
        {
            get { return this.categoryPresentationControl1.InitializationErrorMessage; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a single tab keyed Data whose page holds the inner editor, plus the shared
        /// controls page. Layout stays suspended until all resources have been applied.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CategoryPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.categoryPresentationControl1 = new CategoryPresentationControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Controls.Add(this.categoryPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            resources.ApplyResources(this.categoryPresentationControl1, "categoryPresentationControl1");
            this.categoryPresentationControl1.Name = "categoryPresentationControl1";
            appearance1.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            appearance1.BorderColor = System.Drawing.Color.FromArgb(226, 230, 234);
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2003;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] { ultraTab1 });
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(246, 250, 254);
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "CategoryPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion SECTION: construction, initialisation and destruction

        #region SECTION: update methods

        public override void SetPresentationToMapLayer()
        {
            try
            {
                // The description comes from the inner editor and is limited to its visible
                // categories. No range adjustment is done for this presentation.
                CharacteristicsPresentationDescription desc = this.categoryPresentationControl1.GetDescriptionWithVisibleCategories();
                MapLayer mapLayer = this.categoryPresentationControl1.MapLayer;

                mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    mapLayer.Presentations.Characteristics.Initialize(desc);
                    // Resolves to null when the description's column key does not exist in the
                    // layer. That null is what DialogManager receives below.
                    Column column = mapLayer.Layer.Columns.Exist(desc.ColumnKey) ? mapLayer.Layer.Columns[desc.ColumnKey] : null;
                    // Records the applied description as the initial data for dirty checking, so
                    // later edits are compared with it.
                    DirtyChecker.SetInitialData(mapLayer, desc);
                    this.categoryPresentationControl1.MapLayer.Presentations.Characteristics.Activate();

                    // The description is stored with DialogManager only when it has values and
                    // fewer than 500 of them. For example, 499 values are stored and 500 are not.
                    // The presentation is applied and activated either way.
                    if (desc.Values != null && desc.Values.Length < 500)
                    {
                        DialogManager.Instance.AddCharacteristicsPresentationDescription16(column, desc);
                    }
                    this.categoryPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // The transaction is rolled back and the exception rethrown so that the outer
                    // handler reports the failure.
                    this.categoryPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Dots layers allow Font and Fill, Line and Regions layers allow only Fill, and other
        /// layer types allow none. This matches the tabs that AdjustFormatTabsVisibility shows.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // layer dots
            if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Dots)
            {
                if (formatType == FormatType.Font || formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            // layer line
            if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
            {
                if (formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            // layer regions
            if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Regions)
            {
                if (formatType == FormatType.Fill)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// When the inner editor returns true, the presentation is reapplied at once and true is
        /// returned. SetPresentationToMapLayer handles its own exceptions, so true is returned even
        /// if reapplying fails.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            if (this.categoryPresentationControl1.UpdateAfterColumnsChanged(layer, column, changes))
            {
                SetPresentationToMapLayer();
                return true;
            }
            return false;
        }

        public override bool UpdateAfterLayerContentChanged(Layer layer)
        {
            // Forwarded as is. Unlike column or row data changes, a true result does not reapply
            // the presentation here.
            return this.categoryPresentationControl1.UpdateAfterLayerContentChanged(layer);
        }

        /// <summary>
        /// Visibility changes are handled as layer content changes, so they do not reapply the
        /// presentation either.
        /// </summary>
        public override bool UpdateAfterObjectVisibilityChanged(MapLayer mapLayer)
        {
            return UpdateAfterLayerContentChanged(mapLayer.Layer);
        }

        /// <summary>
        /// Follows the same pattern as column changes: the row range goes to the inner editor, and
        /// a true result reapplies the presentation and returns true.
        /// </summary>
        public override bool UpdateAfterLayerDataChanged(Layer layer, int startRow, int endRow)
        {
            if (this.categoryPresentationControl1.UpdateAfterLayerDataChanged(layer, startRow, endRow))
            {
                SetPresentationToMapLayer();
                return true;
            }
            return false;
        }

        public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            return this.categoryPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
        }

        #endregion SECTION: update methods

        #region SECTION: misc

        public override bool HasAnyTextboxFocus()
        {
            return this.categoryPresentationControl1.HasAnyTextboxFocus();
        }

        /// <summary>
        /// Shows Fill for every handled layer type and Font only for Dots, and hides Symbol, Pen
        /// and Shadow. Other layer types leave tab visibility untouched, so earlier settings
        /// remain.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // layer dots
            if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Dots)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, true);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
                // layer line
            else if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, false);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
                // layer regions
            else if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.Regions)
            {
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Font, false);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, true);
                formatControl.SetTabVisible(FormatType.Shadow, false);
            }
        }

        #endregion SECTION: misc

        #region SECTION: event handling

        /// <summary>
        /// Refreshes the dirty state of the page just shown: the inner editor for Data, the
        /// attached settings control for the settings tab, and the attached format control
        /// otherwise. A null tab or a missing control is skipped.
        /// </summary>
        private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
        {
            if (e.Tab == null)
            {
                return;
            }
            if (e.Tab.Key == "Data")
            {
                this.categoryPresentationControl1.UpdateDirtyState();
                return;
            }
            if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                {
                    this._attachedSettingsControl.UpdateDirtyState();
                }
                return;
            }
            if (this.AttachedFormatControl != null)
            {
                this.AttachedFormatControl.UpdateDirtyState();
            }
        }

        /// <summary>
        /// Opens the legend settings for the layer that the inner editor currently holds.
        /// </summary>
        private void handle_PresentationOptions_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            ShowLegendSettings(this.categoryPresentationControl1.MapLayer);
        }

        #endregion SECTION: event handling
    }
}
