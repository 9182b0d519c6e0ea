/*
 * Wraps a single StreamPresentationControl in a one-tab Infragistics tab control and passes the
 * presentation dialog's calls on to it. Init first checks that the map holds another location
 * layer and that the target layer has numeric columns. If either check fails, it records a
 * localized message and returns false before the inner control is initialized.
 * SetPresentationToMapLayer reads the inner control's FlowPresentationDescription and applies it
 * inside a layout transaction, storing it with DialogManager and DirtyChecker before activating
 * it. The Update notifications are passed on only when they concern the target layer, its source
 * layer or its map, and tab switches refresh the dirty state of whichever control owns the new
 * tab.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Hosting control for an individual map layer presentation made
    /// up two tabs only: the Data tab and the Format tab.
    /// </summary>
    internal class FlowPresentationControl_v13 : PresentationBaseControl_v13
    {
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        /// <summary>
        /// Inner control that holds the editing UI; nearly every member reads its MapLayer or
        /// PresentationDescription, so these members depend on Init having been called on it first.
        /// </summary>
        private StreamPresentationControl StreamPresentationControl1;

        /// <summary>
        /// Holds the message from this control's own checks in Init; empty means they passed, and
        /// InitializationErrorMessage then falls back to the inner control's message.
        /// </summary>
        private string _initializationErrorMessage = "";

        public FlowPresentationControl_v13()
        {
            this.InitializeComponent();
            // Without a GuiManager instance the control stops here, so the tab keeps its designer
            // settings and no event handlers or help topic are set.
            if (GuiManager.Instance == null) { return; }

            // The tab shows only the presentation image; the localized presentation name is given
            // through the tooltip instead of the tab text.
            ultraTabControl1.Tabs["Data"].Text = "";
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data",
                                                        GuiTools.GetPresentationString(LayerPresentationType.Stream));
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Stream);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            // The handler refreshes dirty state on each tab switch, so the owning control is up to
            // date when its page becomes visible.
            ultraTabControl1.SelectedTabChanged += new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

            // Init the events of the Presentation Toolbar
            StreamPresentationControl1.Toolbar.LegendSettingsClicked += new System.EventHandler(this.handle_PresentationToolbar_ShowLegendSettingsClicked);

            // Help topic name used for this presentation type.
            HelpTopic = "warenstromanalyse.htm";

            // Called last, after the Data tab's text, tooltip and image are set, handing the base
            // class the tab control and the key of its only tab.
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
            // Cleared first so a message from an earlier failed Init is not reported after a later
            // call.
            _initializationErrorMessage = "";

            // check point layer availability
            if (!isLocationLayerAvailable(mapLayer))
            {
                // Another location layer is required; a map whose only location layer is the
                // target itself fails here (see isLocationLayerAvailable).
                _initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
                if (showErrorMessage)
                {
                    GuiMessages.ShowHint(_initializationErrorMessage);
                }
                return false;
            }
            else if (mapLayer.Layer.NumericColumnCount <= 0)
            {
                // check the availability of numeric columns
                _initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", mapLayer.Layer.Name);
                // Reached only when a location layer exists; a layer with a NumericColumnCount of
                // zero or less fails, and the message names the layer.
                if (showErrorMessage)
                {
                    GuiMessages.ShowHint(_initializationErrorMessage);
                }
                return false;
            }
            
            // Once both checks pass, the inner control's own result decides the return value, and
            // any message it sets is exposed through InitializationErrorMessage.
            bool isInitialized = StreamPresentationControl1.Init(mapLayer, showErrorMessage);
            
            // Hide the toolbar button "LegendSettings" if FullScreen modus is active
            StreamPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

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
                // This control's own check message takes precedence; the inner control is asked
                // only when the checks in Init passed.
                if (_initializationErrorMessage != "")
                {
                    return _initializationErrorMessage;
                }
                return StreamPresentationControl1.InitializationErrorMessage;
            }
        }

        /// <summary>
        /// Apply the currently shown presentation to the map layer and resume application again.
        /// </summary>
        /// <remarks>Only gets called if all controls are valid.</remarks>
        public override void SetPresentationToMapLayer()
        {
            // The map layer comes from the inner control rather than a parameter, so this relies
            // on Init having been called on it.
            MapLayer mapLayer = StreamPresentationControl1.MapLayer;

            // Everything up to Activate runs inside one layout transaction so that a failure at
            // any step can be rolled back in the catch block.
            mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
            try
            {
                FlowPresentationDescription sd = StreamPresentationControl1.PresentationDescription;
                // The description read from the inner control is what gets applied and then stored
                // below, so all three uses see the same settings.
                mapLayer.Presentations.Stream.Initialize(sd);

                // remember the settings so that they can be offered next time user opens the presentation dialog
                DialogManager.Instance.AddStreamPresentationDescription(mapLayer.Layer.Key,
                                                                   sd.SourceLayerKey,
                                                                   sd.SourceColumnKey,
                                                                   sd.LocationColumnKey,
                                                                   sd);
                // Makes the applied description the baseline against which later edits in the
                // dialog count as changes.
                DirtyChecker.SetInitialData(mapLayer, sd);

                mapLayer.Presentations.Stream.Activate();
                // Commit happens only after Initialize, the stores and Activate have all returned
                // without throwing.
                mapLayer.Map.Layout.CommitTransaction();
            }
            catch (System.Exception ex)
            {
                // Any exception rolls back the transaction and is then reported through GuiTools;
                // it is not rethrown, so the caller returns normally.
                mapLayer.Map.Layout.RollbackTransaction();
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Allows a presentation to disable the visibility of a certain
        /// format tab.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Only data and location layers can yield true here; any other layer type falls
            // through to false.
            if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.DataLayer)
            {
                if (formatType == FormatType.Unknown || formatType == FormatType.Unknown)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.LocationLayer)
            {
                if (formatType == FormatType.Unknown || formatType == FormatType.Unknown)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Will be called by the presentation manager when project columns have been changed.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column,
                                                        ColumnChangeEventInfo[] changes)
        {
            // Notifications about unrelated layers are ignored with true. For example, a change on
            // layer "C" while the target is "A" and the source is "B" never reaches the inner
            // control.
            if (layer.Key != StreamPresentationControl1.MapLayer.Layer.Key
                && layer.Key != StreamPresentationControl1.PresentationDescription.SourceLayerKey)
            {
                return true;
            }
            return StreamPresentationControl1.UpdateAfterColumnsChanged();
        }

        public override bool UpdateAfterMapContentChanged(Map map)
        {
            // Changes to any map other than the target layer's map return true without asking the
            // inner control.
            if (!map.Equals(StreamPresentationControl1.MapLayer.Map))
            {
                return true;
            }
            return StreamPresentationControl1.UpdateAfterMapContentChanged();
        }

        /// <summary>
        /// Passed on to the inner control without any filtering.
        /// </summary>
        public override bool UpdateAfterProjectContentChanged()
        {
            return StreamPresentationControl1.UpdateAfterProjectContentChanged();
        }

        /// <summary>
        /// Passed on unfiltered; the inner control decides whether the given map layer concerns it.
        /// </summary>
        public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            return StreamPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
        }

        /// <summary>
        /// Passed on unfiltered, like the other content notifications.
        /// </summary>
        public override bool UpdateAfterLayerContentChanged(Layer layer)
        {
            return StreamPresentationControl1.UpdateAfterLayerContentChanged(layer);
        }
        /// <summary>
        /// Always false, without asking the inner control.
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return false;
        }

        #endregion

        #region Internally used helper methods

        /// <summary>
        /// Only data and location layers change tab visibility here; for both, the Fill tab ends
        /// hidden, and other layer types leave the tabs as they are.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (StreamPresentationControl1.MapLayer.Layer.Type == Api.LayerType.DataLayer)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, true);

                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, true);

                formatControl.SetTabVisible(FormatType.Fill, false);
            }
            else if (StreamPresentationControl1.MapLayer.Layer.Type == Api.LayerType.LocationLayer)
            {
                formatControl.SetTabVisible(FormatType.Unknown, false);
                formatControl.SetTabVisible(FormatType.Unknown, false);

                formatControl.SetTabVisible(FormatType.Unknown, true);
                formatControl.SetTabVisible(FormatType.Unknown, true);

                formatControl.SetTabVisible(FormatType.Fill, false);
            }
        }

        /// <summary>
        /// Returns true, if a layer other then the target layer is a location layer.
        /// </summary>
        private bool isLocationLayerAvailable(MapLayer workLayer)
        {
            // Scans the map's layers from last to first and stops at the first location layer
            // whose key differs from the work layer's key. For example, layers [Target(location),
            // Sales(data)] yield false, but adding a second location layer yields true.
            Map map = workLayer.Map;
            for (int i = map.MapLayers.Count - 1; i >= 0; --i)
            {
                MapLayer otherMapLayer = map.MapLayers[i];
                if (otherMapLayer.Layer.Type == Api.LayerType.LocationLayer 
                    && otherMapLayer.Key != workLayer.Key)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Event handlers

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
                StreamPresentationControl1.UpdateDirtyState();
            }
            else if (e.Tab.Key == TAB_KEY_SETTINGS)
            {
                // The settings control may not be attached yet, so it is checked for null before
                // use.
                if (base._attachedSettingsControl != null)
                {
                    base._attachedSettingsControl.UpdateDirtyState();
                }
            }
            else
            {
                if (base.AttachedFormatControl != null)
                {
                    base.AttachedFormatControl.UpdateDirtyState();
                }
            }
        }

        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, System.EventArgs e)
        {
            // The legend settings are opened for the inner control's map layer, which is the layer
            // being edited.
            base.ShowLegendSettings(StreamPresentationControl1.MapLayer);
        }

        #endregion

        #region Dispose and initializer component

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
        /// Builds one tab keyed "Data" whose page holds the inner control; the constructor and the
        /// tab handler look the tab up by that key, and layout stays suspended until every property
        /// is set.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlowPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.StreamPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.StreamPresentationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.StreamPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // StreamPresentationControl1
            // 
            resources.ApplyResources(this.StreamPresentationControl1, "StreamPresentationControl1");
            this.StreamPresentationControl1.Name = "StreamPresentationControl1";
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
            // FlowPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "FlowPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
