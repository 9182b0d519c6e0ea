/*
 * A WinForms panel for editing the distance-to-next-location presentation of a map layer. It has
 * one tab control with a single "Data" tab, and the page of that tab hosts a
 * DistanceToLocationControl. Nearly every override forwards to that inner control.
 * SetPresentationToMapLayer reads the edited description, aligns its range bounds, then applies,
 * registers, records and activates it inside one layout transaction. The Load handler and the
 * format-tab methods read the inner control's MapLayer, so that layer must be set by the time they
 * run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Steuerelement mit dem die Entfernung zum nächsten Standort präsentiert wird.
    /// </summary>
    [ToolboxItem(false)]
    internal class DistanceToNextLocationPresentationControl_v13 : PresentationBaseControl_v13
    {
        IContainer components;
        Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        /// <summary>
        /// Inner editor on the Data page; this control reads its map layer, description and sizing
        /// info and forwards updates to it.
        /// </summary>
        DistanceToLocationControl distanceToLocationControl1;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public DistanceToNextLocationPresentationControl_v13()
        {
            // Must run first, because the tab lookup and the event hookups below use the fields it
            // creates.
            InitializeComponent();
            
            // if run in designer
            if (GuiManager.Instance == null)
                return;

            // The tab is found by the key "Data" assigned in InitializeComponent; its text is
            // cleared so only the centred presentation image shows, and the localized tooltip
            // names the presentation.
            ultraTabControl1.Tabs["Data"].Text = "";
            ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.DistanceToNextLocation));
            ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.DistanceToNextLocation);
            ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

            // These handlers are attached only outside the designer, because the designer check
            // above returns early.
            this.ultraTabControl1.SelectedTabChanged +=new SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
            this.distanceToLocationControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
            // The height can only be fitted in Load, because it depends on the layer type known
            // after Init.
            this.Load += new EventHandler(frmDistanceToLocationPresentation_Load);


            this.HelpTopic = "entfernung_zum_naechsten_standort.htm";
            this.InitForMergedFormatTabs(ultraTabControl1, "Data");
         }

        /// <summary>
        /// Init the presentation.
        /// </summary>
        /// <param name="mapLayer">the mapLayer to initialize from</param>
        /// <param name="showErrorMessage">if <c>true</c> display error message</param>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // The legend-settings button is hidden in full-screen mode, and its visibility is set
            // even when the inner Init fails.
            bool retValue = this.distanceToLocationControl1.Init(mapLayer, showErrorMessage);
            this.distanceToLocationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
            return retValue;
        }

        /// <summary>
        /// Holt eine Fehlermeldung, wenn die Initialisierung fehlgeschlagen ist.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get 
            {
                // Gives the inner control's message, which is meaningful after Init has returned
                // false.
                return this.distanceToLocationControl1.InitializationErrorMessage;
            }
        }

        /// <summary>
        /// Setzt die Präsentation am Kartenlayer.
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                SymeLor.GeoMarketing.Api.DistanceToNextLocationPresentationDescription descr = this.distanceToLocationControl1.PresentationDescription;
                SymeLor.GeoMarketing.Api.MapLayer mapLayer = this.distanceToLocationControl1.MapLayer;

                // Aligns the range bounds in place before the description is applied, so the
                // applied, registered and recorded copies all carry the aligned bounds.
                checkRanges(descr);

                // Groups Initialize, registration, dirty baseline and activation so that a failure
                // in any step undoes the layout changes of the earlier steps.
                mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    mapLayer.Presentations.DistanceToNextLocation.Initialize(descr, this.distanceToLocationControl1.SizingInfo);
                    // Keeps the description in the DialogManager, keyed by this layer's key and
                    // the location layer key.
                    DialogManager.Instance.AddDistanceToNextLocationPresentationDescription(mapLayer.Layer.Key, descr.LocationLayerKey, descr);
                    // Records the applied state as the baseline, so later edits are compared
                    // against what is now on the map.
                    DirtyChecker.SetInitialData(mapLayer, descr, this.distanceToLocationControl1.SizingInfo);
                    mapLayer.Presentations.DistanceToNextLocation.Activate();
                    mapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // Rolls back first, then rethrows so the outer catch reports the error.
                    mapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception exc)
            {
                // Errors from reading the description, checkRanges or the transaction are reported
                // here and do not reach the caller.
                GuiTools.HandleUnexpectedException(this, exc);
            }
        }

        /// <summary>
        /// prüft ob das spezielle Tab zu sehen ist
        /// </summary>
        /// <param name="formatType">spezielles Format Tab</param>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Point layers allow the Pen and Symbol tabs, line layers only Symbol, and any other
            // layer type allows none; this matches AdjustFormatTabsVisibility.
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.PointLayer)
            {
                if (formatType == FormatType.Pen || formatType == FormatType.Symbol)
                    return true;
                return false;
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.LineLayer)
            {
                if (formatType == FormatType.Symbol)
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Update the control to reflect changes in the project.
        /// </summary>
        /// <returns>True if the control is still valid after the action has been performed (thus does not need to be closed).</returns>
        public override bool UpdateAfterProjectContentChanged()
        {
            return this.distanceToLocationControl1.UpdateAfterProjectContentChanged();
        }

        /// <summary>
        /// Update the control to reflect changes in the project.
        /// </summary>
        /// <param name="map">map that has changed</param>
        /// <returns>True if the control is still valid after the action has been performed (thus does not need to be closed).</returns>
        public override bool UpdateAfterMapContentChanged(Map map)
        {
            return this.distanceToLocationControl1.UpdateAfterMapContentChanged(map);
        }

        /// <summary>
        /// Update the control to reflect changes in the project.
        /// </summary>
        /// <param name="mapLayer">mapLayer that has changed</param>
        /// <returns>True if the control is still valid after the action has been performed (thus does not need to be closed).</returns>
        public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
        {
            return this.distanceToLocationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
        }

        /// <summary>
        /// Update the control to reflect changes in the project.
        /// </summary>
        /// <param name="layer">layer that has changed</param>
        /// <returns>True if the control is still valid after the action has been performed (thus does not need to be closed).</returns>
        public override bool UpdateAfterLayerContentChanged(Layer layer)
        {
            // A layer content change is handled by the inner control's object-count update.
            return this.distanceToLocationControl1.UpdateAfterLayerObjectCountChanged(layer);
        }

        /// <summary>
        /// the control contains a textbox that has the focus
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return this.distanceToLocationControl1.HasAnyTextboxFocus(); 
        }

        /// <summary>
        /// Sichtbarkeit der Format Reiter einstellen
        /// </summary>
        /// <param name="formatControl">vorab instanziertes IndividualFormatControl_v13</param>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // For point layers, Pen and Symbol are shown and Fill and Unknown hidden; line layers
            // show only Symbol; other layer types leave the tabs as they are.
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.PointLayer)
            {
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Pen, true);
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Symbol, true);
                formatControl.SetTabVisible(FormatType.Unknown, false);
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.LineLayer)
            {
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Pen, false);
                formatControl.SetTabVisible(FormatType.Fill, false);
                formatControl.SetTabVisible(FormatType.Symbol, true);
                formatControl.SetTabVisible(FormatType.Unknown, false);
            }
        }

        /// <summary>
        /// Überprüft den ersten & letzten Range Wert der aktuellen Range Gruppe, wenn die gruppe top down-increasing 
        /// oder bottom up decreasing ist.
        /// </summary>
        /// <param name="dd">die zu prüfende Präsentationsbeschreibung</param>
        private void checkRanges(SymeLor.GeoMarketing.Api.DistanceToNextLocationPresentationDescription dd)
        {
            // Simple and Increasing copy each range's low into the previous range's high, for
            // example (0,4),(5,10) becomes (0,5),(5,10). Decreasing modes copy each high into the
            // next range's low, for example (0,10),(12,20) becomes (0,10),(10,20). Other modes and
            // arrays of zero or one range stay unchanged.
            if (dd.RangeBoundsMode == RangeBoundsMode.Simple ||
                dd.RangeBoundsMode == RangeBoundsMode.Increasing)
            {
                // Stops one short of the end so that i + 1 stays in range; the last range's high
                // value is never changed.
                for (int i = 0; i < dd.Ranges.Length - 1; i++)
                {
                    dd.Ranges[i].HighValue = dd.Ranges[i + 1].LowValue;
                }
            }
            else if (dd.RangeBoundsMode == RangeBoundsMode.Decreasing ||
                     dd.RangeBoundsMode == RangeBoundsMode.DecreasingStrict)
            {
                // Starts at 1 so that i - 1 stays in range; the first range's low value is never
                // changed.
                for (int i = 1; i < dd.Ranges.Length; i++)
                {
                    dd.Ranges[i].LowValue = dd.Ranges[i - 1].HighValue;
                }
            }
        }

        private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
        {
            // Ignores a change that leaves no tab selected.
            if (e.Tab == null)
                return;

            // Refreshes the dirty state of the page just shown: the data page goes to the inner
            // control, the settings key to the attached settings control, and any other key to the
            // attached format control.
            if (e.Tab.Key == "Data")
                this.distanceToLocationControl1.UpdateDirtyState();
            else if (e.Tab.Key == PresentationBaseControl_v13.TAB_KEY_SETTINGS)
            {
                if (this._attachedSettingsControl != null)
                    this._attachedSettingsControl.UpdateDirtyState();
            }
            else if (this.AttachedFormatControl != null)
                this.AttachedFormatControl.UpdateDirtyState();
        }

        void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            // Opens the legend settings for the layer that the inner control edits.
            this.ShowLegendSettings(this.distanceToLocationControl1.MapLayer);
        }

        void frmDistanceToLocationPresentation_Load(object sender, EventArgs e)
        {
            // Keeps the width and sets a provisional height of 100 before the tab control is
            // measured.
            this.ClientSize = new Size(this.ClientSize.Width, 100);

            // Stays 0 for layer types other than point and line, so the height then covers only
            // the tab chrome.
            int controlHeight = 0;
            if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.PointLayer)
            {
                controlHeight = this.distanceToLocationControl1.GetControlHeight(LayerType.PointLayer);
            }
            else if (this.distanceToLocationControl1.MapLayer.Layer.Type == LayerType.LineLayer)
            {
                controlHeight = this.distanceToLocationControl1.GetControlHeight(LayerType.LineLayer);
            }

            Size currSize = this.ClientSize;
            // The height is the tab chrome (tab control height minus page height), plus the
            // content height, plus 4. For example, with a tab control of 100, a page of 70 and
            // content of 200: 30 + 200 + 4 = 234.
            currSize.Height = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height + controlHeight + 4;
            this.ClientSize = currSize;
        }

        #region Vom Designer generierter Code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container only on an explicit dispose and when one exists,
            // then lets the base class clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Builds the tab control with one "Data" tab whose page holds the inner control and
        /// applies the localized resources; layout is suspended until every property is set.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DistanceToNextLocationPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.distanceToLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.DistanceToLocationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.distanceToLocationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // distanceToLocationControl1
            // 
            resources.ApplyResources(this.distanceToLocationControl1, "distanceToLocationControl1");
            this.distanceToLocationControl1.Name = "distanceToLocationControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.ExplorerBar;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // DistanceToNextLocationPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "DistanceToNextLocationPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
