using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Gui.Controls;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// UserControl that allows the user to set properties for a presentation of Rubini-Characteristics presentation.
    /// </summary>
    internal class RubiniCategoriesPresentationControl_v13 : PresentationBaseControl_v13
    {
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public RubiniCategoriesPresentationControl_v13()
        {
            InitializeComponent();
            // Handlers are wired after InitializeComponent so the designer's default values do not
            // raise change events.
            categoryLegendControl1.LegendChanged +=new EventHandler(categoryLegendControl1_LegendChanged);
            rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescriptionChanged+=new EventHandler(rubiniCharControl1_RubiniCharacteristicsPresentationDescriptionChanged);             
            matchLocationControl1.MatchingChanged+=new EventHandler(matchLocationControl1_MatchingChanged);
            rubiniCharPresentationControl1.AskForMatching+=new EventHandler(rubiniCharControl1_AskForMatching);
            HelpTopic = "baeume_nach_merkmalen.htm";

            // The format tab is handed to the base class together with the data tab.
            InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");
            // Default size that the base class uses for this panel.
            _standardSize = new Size(300, 280);
        }

        /// <summary>
        /// Fills controls safe for descriptions or layer types.
        /// </summary>
        public override bool Init(MapLayer mapLayer, bool showErrorMessage)
        {
            // Cleared on every call, so a message from an earlier failed Init does not stay.
            _initializationErrorMessage = "";
            // Matching needs a suitable location layer. If there is none, the panel stays
            // uninitialized and the data control is never set up.
            if (!matchLocationControl1.Init(mapLayer))
            {
                _initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
                
                if(showErrorMessage)
                    GuiMessages.ShowHint (_initializationErrorMessage);

                return false;
            }

            // The legend is filled only after the data control is set up, because initLegend reads
            // that control's description and map layer.
            bool bResult =   rubiniCharPresentationControl1.init (mapLayer,showErrorMessage);
            if (bResult)
                initLegend ();

            return bResult;
        }
        
        /// <summary>
        /// Returns a string that describes why the control could not be initialized or empty string if the control was initialized correctly.
        /// </summary>
        public override string InitializationErrorMessage
        {
            get { return _initializationErrorMessage != "" ? _initializationErrorMessage : rubiniCharPresentationControl1.InitializationErrorMessage;}
        }

        /// <summary>
        /// Sets the presentation on the MapLayer.
        /// </summary>
        public override void SetPresentationToMapLayer()
        {
            try
            {
                // The description is read from the data control, so the values from the data and
                // location tabs are already in it.
                RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription;
            


                // ... transfer the values of the legend controls over to the description.
                pd.LegendColumns = categoryLegendControl1.LegendColumnCount;
                // The legend values are copied again here, so a change that raised no
                // LegendChanged event is still applied.
                pd.LegendRangeStringsFont = categoryLegendControl1.CategoryFont;
                pd.LegendSubtitle = categoryLegendControl1.SubTitle;
                pd.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;                
                pd.LegendTitle = categoryLegendControl1.Title;
                pd.LegendTitleFont = categoryLegendControl1.TitleFont;
                pd.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

                // ... set the presentation description of this presentation manager...
                rubiniCharPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    // Initialize, registering with the dialog manager and Activate all run inside
                    // one transaction, so the change to the layer is applied or undone as a single
                    // step.
                    rubiniCharPresentationControl1.MapLayer.Presentations.RubiniCharacteristics.Initialize(pd);
                    // The description is registered under the layer key together with the location
                    // layer, location column and group column keys, so the same matching can find
                    // it again later.
                    DialogManager.Instance.AddRubiniCharacteristicsPresentationDescription(rubiniCharPresentationControl1.MapLayer.Layer.Key,pd.LocationLayerKey,pd.LocationGroupColumnKey,pd.GroupColumnKey, pd);
                    rubiniCharPresentationControl1.MapLayer.Presentations.RubiniCharacteristics.Activate();
                    // Legend visibility is set inside the transaction so it is undone together
                    // with the presentation.
                    rubiniCharPresentationControl1.MapLayer.IsLegendVisible = categoryLegendControl1.ShowLegend;
                    rubiniCharPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    // Rethrowing after the rollback sends the error on to the outer handler, which
                    // reports it instead of letting it reach the caller.
                    rubiniCharPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }


                
            }
            catch (Exception e)
            {
                // Errors are reported here and not thrown, so the caller continues even when
                // nothing was applied.
                GuiTools.HandleUnexpectedException(this, e);
            }
        }

        /// <summary>
        /// Checks if an individual format (tab) with the specified formatType belongs to the control himself or to one of its child-controls.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Area layers may show area fill, line pattern and colour, and label formats; every
            // other type is hidden.
            if (rubiniCharPresentationControl1.MapLayer.Layer.Type == LayerType.PostcodeArea)
            {
                // ... show all standard-format-tabs except the one for circles, cause a Rubini Classified Symbols presentation doesn't have circles 
                if (formatType == FormatType.PostcodeAreaFormat || formatType == FormatType.PostcodeAreaLinePatternAndColorFormat || formatType == FormatType.TextLabelFormat)
                    return true;
                else
                    return false;
            }

            // Point layers may show only point and label formats.
            if (rubiniCharPresentationControl1.MapLayer.Layer.Type == LayerType.PostcodePoint)
            {
                // ... only show standard formats for points and circles.
                if (formatType == FormatType.PostcodePointFormat || formatType == FormatType.TextLabelFormat)
                    return true;
                else
                    return false;
            }
            // Any other layer type shows no format tab.
            return false;
        }

        /// <summary>
        /// Gives controls the opportunity to update theirselfs depending on a column change in the layer (like add/delete/modify column).
        /// </summary>
        /// <param name="layer">Specifies the layer that has changed.</param>
        /// <param name="column">Unused.</param>
        /// <param name="changes">Unused.</param>
        /// <returns>true, if a full redraw of the map is required, otherwise false.</returns>
        public override bool UpdateAfterColumnsChanged(Layer layer,Column column,ColumnChangeEventInfo[] changes)
        {
            // Only the matching control depends on the layer's columns; its answer decides whether
            // a full redraw is needed.
            return matchLocationControl1.UpdateAfterColumnsChanged(layer);
        }

        /// <summary>
        /// Gives the controls the opportunity to update theirselfs depending on a change in the map layout (like delete/add layer).
        /// </summary>
        /// <param name="map">The current map, evaluate the Layout-property to get the extent of the change.</param>
        /// <returns>true, if a full recalculation / redraw of the UI is required, otherwise false.</returns>
        public override bool UpdateAfterMapContentChanged(Map map)
        {
            // A layer added to or removed from the map can change which location layers can be
            // matched.
            return matchLocationControl1.UpdateAfterMapContentChanged(map);
        }

        /// <summary>
        /// Gives the controls the opportunity to update theirselfs depending on a change in the current project's content (like document open/close).
        /// </summary>
        
        /// <returns>
        /// true, if a recalculation / redraw of values is required, otherwise false. 
        /// </returns>
        public override bool UpdateAfterProjectContentChanged()
        {
            // Opening or closing documents can change the layers that can be picked for matching.
            return matchLocationControl1.UpdateAfterProjectContentChanged();
        }

        /// <summary>
        /// Determines, whether an Legend control was previously focused
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            // Only the legend tab holds text boxes that this check covers.
            return categoryLegendControl1.HasAnyTextboxFocus(); 
        }

        #region private methods

        /// <summary>
        /// Adjusts visibility of format tabs depending on the type of the layer and the type of the presentation manager.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13  formatControl)
        {
            // ... only show tabs that are valid for the type of layer this presentation mgr. can be used for...
             if (rubiniCharPresentationControl1.MapLayer.Layer.Type == LayerType.PostcodeArea)
             {
                 formatControl.SetTabVisible (FormatType.PostcodeAreaFormat,true); // default
                 formatControl.SetTabVisible (FormatType.PostcodeAreaLinePatternAndColorFormat,true);
                 formatControl.SetTabVisible (FormatType.PostcodePointFormat,false);
                 formatControl.SetTabVisible (FormatType.TextLabelFormat,true);
                 formatControl.SetTabVisible (FormatType.SizeAndPieChartFormat,false);
             }
             else
                 if (rubiniCharPresentationControl1.MapLayer.Layer.Type == LayerType.PostcodePoint)
                 {
                     formatControl.SetTabVisible (FormatType.PostcodeAreaFormat,false);
                     formatControl.SetTabVisible (FormatType.PostcodeAreaLinePatternAndColorFormat,false);
                     formatControl.SetTabVisible (FormatType.PostcodePointFormat,true); // default
                     formatControl.SetTabVisible (FormatType.TextLabelFormat,true);
                     formatControl.SetTabVisible (FormatType.SizeAndPieChartFormat,false);
                 }
        }

        /// <summary>
        /// Initializes the legend controls based on the presentation description of the map layer.
        /// </summary>
        private void initLegend ()
        {
            // The legend is filled from the data control's current description and not from the
            // layer.
            RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription;

            bool bLayerVisible = false;
            // When this presentation is already active on the layer the legend is always shown;
            // otherwise the layer's own legend setting is kept.
            if (rubiniCharPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniCharacteristics)
            {
                // force legend visibility if Rubini Characteristics presentation manager is active.
                bLayerVisible = true;
            }
            else
                // otherwise keep map layer's legend visibility setting.
                bLayerVisible = rubiniCharPresentationControl1.MapLayer.IsLegendVisible;

			// The legend control is filled only from the description; none of these assignments
			// write anything back to the layer.
			categoryLegendControl1.ShowLegend = bLayerVisible ;
            categoryLegendControl1.Title = pd.LegendTitle;
            categoryLegendControl1.TitleFont = pd.LegendTitleFont;
            categoryLegendControl1.SubTitle = pd.LegendSubtitle;
            categoryLegendControl1.SubTitleFont = pd.LegendSubtitleFont;
            categoryLegendControl1.UseDefaultText = pd.UseDefaultLegendText;
            categoryLegendControl1.CategoryFont = pd.LegendRangeStringsFont;
            categoryLegendControl1.LegendColumnCount = pd.LegendColumns ;
            categoryLegendControl1.ShowObjectCount = pd.ShowLegendObjectCounts;
        }

     
        /// <summary>
        /// Called by the legendcontrol when the user modified its content.
        /// </summary>
        private void categoryLegendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                // Every path below writes the legend values into this description and assigns it
                // back.
                RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription;
                
                
                // ... "default text" newly selected? Then the default texts must be generated...
                if (categoryLegendControl1.UseDefaultText == true && pd.UseDefaultLegendText == false)
                {
                    // Switching on default text asks the presentation for generated title and
                    // subtitle, and they are written back into the legend control so that the copy
                    // further down keeps them instead of the user's earlier texts.
                    pd  = rubiniCharPresentationControl1.MapLayer.Presentations.RubiniCharacteristics.GetDefaultLegendTexts (pd);
                    categoryLegendControl1.Title = pd.LegendTitle;
                    categoryLegendControl1.SubTitle = pd.LegendSubtitle;
                }
                else
                {
                    // ... transfer the user's texts to the description...
                    pd.LegendTitle = categoryLegendControl1.Title;
                    pd.LegendSubtitle = categoryLegendControl1.SubTitle;
                }
                // ... transfer the values of the legend controls over to the description.
                pd.LegendTitle = categoryLegendControl1.Title;
                pd.LegendTitleFont = categoryLegendControl1.TitleFont;
                pd.LegendSubtitle = categoryLegendControl1.SubTitle;
                pd.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;
                pd.LegendRangeStringsFont= categoryLegendControl1.CategoryFont;
                pd.LegendColumns = categoryLegendControl1.LegendColumnCount;
                pd.UseDefaultLegendText = categoryLegendControl1.UseDefaultText;
                pd.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

                // Assigning the description back is needed for the changed legend values to reach
                // the data control.
                rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription = pd;
                
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Called by the Rubini Characteristics presentation control when the user modified its content.
        /// </summary>
        private void rubiniCharControl1_RubiniCharacteristicsPresentationDescriptionChanged(object sender, EventArgs e)
        {
            try
            {
                // A new data description can change the default legend texts and the active state,
                // so the legend is filled again.
                initLegend ();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Called by the Match Location control when the user modified its content.
        /// </summary>
        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                // ... update the Rubini Characteristics control...
                RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription;
                // The location layer and column keys are always taken over; the group column only
                // when it differs, so values stay when the column is unchanged.
                pd.LocationLayerKey = matchLocationControl1.LocationLayerKey;
                pd.LocationGroupColumnKey = matchLocationControl1.LocationColumnKey;
                if (matchLocationControl1.TargetColumnKey != pd.GroupColumnKey)
                {
                    // A new target column means the chosen category values no longer belong to it,
                    // so they are cleared below.
                    pd.GroupColumnKey = matchLocationControl1.TargetColumnKey;

                    // IR 69829: Für geänderte Spalte Werte löschen.
                    pd.Values = new object [] {};
                }
              
                // ... setting the RubiniCharacteristicsPresentationDescription automatically re-initializes the controls ...
                rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription = pd;

                // Reread after the assignment so the data tab shows the new matching keys and the
                // cleared values.
                rubiniCharPresentationControl1.RereadDescription();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }



        /// <summary>
        /// Called by the Rubini Characteristics presentation control when the user changed its description and the presentation
        /// control has determined that there's a new location layer and target column involved.
        /// </summary>
        private void rubiniCharControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                // ... determine whether matching is possible...
                bool bValidMatching =  matchLocationControl1.Init(rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription.LocationLayerKey,
                    rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription.LocationGroupColumnKey,
                    rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription.GroupColumnKey);

                if (bValidMatching)
                {
                    RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription;

                    // IR 69829: Für geänderte Spalte Werte löschen.
                    pd.Values = new object [] {};

                    // The cleared description is assigned back so the data control takes it over.
                    rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription = pd;
                
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
        #endregion
        
        
        
        #region component designer code
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
        private RubiniCharPresentationControl rubiniCharPresentationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private CategoryLegendControl categoryLegendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
        private SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl matchLocationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RubiniCategoriesPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.rubiniCharPresentationControl1 = new RubiniCharPresentationControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.categoryLegendControl1 = new CategoryLegendControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl3
            // 
            this.ultraTabPageControl3.Controls.Add(this.matchLocationControl1);
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // matchLocationControl1
            // 
            resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
            this.matchLocationControl1.LocationColumnKey = Int32.MinValue.ToString();
            this.matchLocationControl1.LocationLayerKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = true;
            this.matchLocationControl1.TargetColumnKey = GuiStrings.CategoryControlCategoryFormat;
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.rubiniCharPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // rubiniCharPresentationControl1
            // 
            this.rubiniCharPresentationControl1.MapLayer = null;
            this.rubiniCharPresentationControl1.MinimumSize = new System.Drawing.Size(250, 155);
            resources.ApplyResources(this.rubiniCharPresentationControl1, "rubiniCharPresentationControl1");
            this.rubiniCharPresentationControl1.Name = "rubiniCharPresentationControl1";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.categoryLegendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // categoryLegendControl1
            // 
            this.categoryLegendControl1.LegendColumnCount = 1;
            resources.ApplyResources(this.categoryLegendControl1, "categoryLegendControl1");
            this.categoryLegendControl1.Name = "categoryLegendControl1";
            this.categoryLegendControl1.ShowLegend = false;
            this.categoryLegendControl1.ShowObjectCount = true;
            this.categoryLegendControl1.SubTitle = "Ein Untertitel";
            this.categoryLegendControl1.Title = "Ein Titel";
            this.categoryLegendControl1.UseDefaultText = true;
            // 
            // ultraTabPageControl4
            // 
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            // 
            // ultraTabControl1
            // 
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.Key = "Locations";
            ultraTab1.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Data";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.Key = "Legend";
            ultraTab3.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.Key = "Format";
            ultraTab4.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // RubiniCategoriesPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "RubiniCategoriesPresentationControl_v13";
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        private string _initializationErrorMessage = "";
    }
}
