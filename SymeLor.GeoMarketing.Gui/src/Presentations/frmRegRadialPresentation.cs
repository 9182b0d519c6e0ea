/*
 * A modal dialog that sets up a matched radial presentation for one map layer. Call init first: it
 * prepares the location matching tab and the radial settings tab, and it returns false when the
 * dialog should not be shown. The event handlers share one object,
 * regRadialControl1.MatchedRadialPresentationDescription. Each handler reads it, changes it and
 * writes it back to the control, and the histogram and legend tabs are rebuilt from it. OK copies
 * the legend settings into that description and applies it to the layer inside a map layout
 * transaction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Infragistics.Win.UltraWinTabControl;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Dialog class; the matching, radial, histogram and legend tabs are linked only through the
    /// handlers below.
    /// </summary>
    internal class frmRegRadialPresentation : DefaultModalFormBase
    {
        private Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Owns the description that every handler reads and writes back, and the MapLayer used by
        /// OK and Load.
        /// </summary>
        private RegRadialControl regRadialControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
      private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
      private LegendControl legendControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
      /// <summary>
      /// Chooses the location layer and the column pair used to match rows to locations; its
      /// changes are copied into the description.
      /// </summary>
      private Gui.Presentations.CommonControls.MatchLocationControl matchLocationControl1;
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
        /// <summary>
        /// Shows how the values are spread over the current ranges; it is refilled whenever the
        /// description changes.
        /// </summary>
        private HistogramControl histogramControl1;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public frmRegRadialPresentation()
        {
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //
            InitializeComponent();

            this.HelpTopic = "RegRadialPresentation.htm";
        
            // Must run after InitializeComponent, because the buttons are null until then and
            // setting their text would throw.
            initStrings();
        }

        private void initStrings()
        {
            btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

      /// <summary>
      /// call this method first
      /// </summary>
      /// <param name="mapLayer"></param>
      /// <returns>true if presentation is available</returns>
        public bool init(MapLayer mapLayer)
        {
         //
         // alle presentationen brauchen eine location layer
         //
         if (!matchLocationControl1.Init(mapLayer))
         {
            // Matching could not be set up for this layer, so the user gets a hint instead of an
            // empty dialog.
            GuiMessages.ShowHint(GuiManager.StringTable.Get("NoPointLayerPresent"));
            // Returning early leaves regRadialControl1 without init, so the caller must not show
            // the dialog in this case.
            return false;
         }


         // The dialog is only usable when both this call and the matching setup succeed.
         return regRadialControl1.init(mapLayer, this);
        }

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
      #region Vom Windows Form-Designer generierter Code
      /// <summary>
      /// Erforderliche Methode für die Designerunterstützung. 
      /// Der Code innerhalb dieser Methode darf nicht mit dem Code-Editor verändert werden.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRegRadialPresentation));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.regRadialControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RegRadialControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.Gui.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.LegendControl();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl3.SuspendLayout();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl4.SuspendLayout();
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
            this.matchLocationControl1.LocationColumnKey = "-2147483648";
            this.matchLocationControl1.LocationLayerKey = SymeLor.GeoMarketing.Gui.GuiStrings.CreateCirclesFinishedStepTitle;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = SymeLor.GeoMarketing.Gui.GuiStrings.CreateCirclesFinishedStepTitle;
            this.matchLocationControl1.MatchingChanged += new System.EventHandler(this.matchLocationControl1_MatchingChanged);
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.regRadialControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // regRadialControl1
            // 
            resources.ApplyResources(this.regRadialControl1, "regRadialControl1");
            this.regRadialControl1.LayerMode = "RgBrush";
            this.regRadialControl1.MapLayer = null;
            this.regRadialControl1.Name = "regRadialControl1";
            this.regRadialControl1.SymbolSize = 5F;
            this.regRadialControl1.AskForMatching += new System.EventHandler(this.regRadialControl_AskForMatching);
            this.regRadialControl1.MatchedRadialPresentationDescriptionChanged += new SymeLor.GeoMarketing.Gui.Presentations.RegRadialControl.PositionAwareEventHandler(this.regRadialControl1_MatchedRadialPresentationDescriptionChanged);
            // 
            // ultraTabPageControl4
            // 
            this.ultraTabPageControl4.Controls.Add(this.histogramControl1);
            resources.ApplyResources(this.ultraTabPageControl4, "ultraTabPageControl4");
            this.ultraTabPageControl4.Name = "ultraTabPageControl4";
            // 
            // histogramControl1
            // 
            this.histogramControl1.ColumnKey = "-2147483648";
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Area;
            this.histogramControl1.Heights = null;
            resources.ApplyResources(this.histogramControl1, "histogramControl1");
            this.histogramControl1.MapLayer = null;
            this.histogramControl1.Maximum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramControl1.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.histogramControl1.Name = "histogramControl1";
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.EqualValues;
            this.histogramControl1.Ranges = null;
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.legendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // legendControl1
            // 
            resources.ApplyResources(this.legendControl1, "legendControl1");
            this.legendControl1.LegendColumnCount = 1;
            this.legendControl1.Name = "legendControl1";
            this.legendControl1.ShowColumnCountOption = true;
            this.legendControl1.ShowLegend = false;
            this.legendControl1.ShowObjectCount = false;
            this.legendControl1.ShowObjectCountOption = true;
            this.legendControl1.SubTitle = "Ein Untertitel";
            this.legendControl1.Title = "Ein Titel";
            this.legendControl1.UseDefaultText = true;
            this.legendControl1.LegendChanged += new System.EventHandler(this.legendControl1_LegendChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // ultraTabControl1
            // 
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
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
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.TabPage = this.ultraTabPageControl2;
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
            // frmRegRadialPresentation
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.ultraTabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "frmRegRadialPresentation";
            this.Load += new System.EventHandler(this.frmRegRadialPresentation_Load);
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl4.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

      }
      #endregion

        /// <summary>
        /// Only btnCancel has a DialogResult, so a successful OK closes the form through Close() at
        /// the end. Any exception keeps the form open and is reported instead.
        /// </summary>
        private void btnOK_Click(object sender, System.EventArgs e)
        {
            try
            {
              MatchedRadialPresentationDescription md = regRadialControl1.MatchedRadialPresentationDescription;

              // Done before anything is applied, so the layer receives ranges whose bounds meet.
              checkRanges(md);

              // 
              // karten legende
              //
              md.LegendColumns = legendControl1.LegendColumnCount; 
              md.LegendRangeStrings = legendControl1.GetCategoryStrings();
              md.LegendRangeStringsFont = legendControl1.CategoryFont;
              md.LegendSubtitle = legendControl1.SubTitle;
              md.LegendSubtitleFont = legendControl1.SubTitleFont;
              md.LegendTitle = legendControl1.Title;
              md.LegendTitleFont = legendControl1.TitleFont;
              md.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
              md.UseDefaultLegendText = legendControl1.UseDefaultText;

              // With one shared size, every range's symbol takes the control's SymbolSize. An
              // empty range array leaves nothing to change.
              if (regRadialControl1.UseSameSize)
              {
                  for (int i = 0; i < md.Ranges.Length; ++i)
                  {
                      md.Ranges[i].Symbol.Size = regRadialControl1.SymbolSize;
                  }
              }

              // Setting up, registering, activating and changing legend visibility are grouped so
              // that they succeed or are undone together.
              regRadialControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

              try
              {

                  // Initialize has to come before Activate so that the presentation is activated
                  // with the new description.
                  regRadialControl1.MapLayer.Presentations.MatchedRadial.Initialize(md);

                  // Stored under the layer's resource key together with the location and column
                  // keys. If Layer is not a ProjectResource, the cast throws and the transaction
                  // is rolled back.
                  DialogManager.Instance.AddMatchedRadialPresentationDescription(
                      ((ProjectResource)regRadialControl1.MapLayer.Layer).Key,
                      md.LocationLayerKey, md.MatchColumnKey, md.LocationMatchColumnKey,
                      md.ColumnKey, md);

                  regRadialControl1.MapLayer.Presentations.MatchedRadial.Activate();
                  regRadialControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                  regRadialControl1.MapLayer.Map.Layout.CommitTransaction();
              }
              catch
              {
                  // Undoes the partial changes to the layout, then rethrows so the outer handler
                  // reports the error and Close is skipped.
                  regRadialControl1.MapLayer.Map.Layout.RollbackTransaction();
                  throw;
              }

              Close();
            }
            catch (Exception ex)
            {
                  GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Makes neighbouring range bounds meet, depending on which side is open. For NorthOpen or
        /// EqualValues, each high takes the next low, so [0-9],[10-19],[20-30] becomes
        /// [0-10],[10-20],[20-30]. For WestOpen or SouthOpen, each low takes the previous high,
        /// giving [0-9],[9-19],[19-30]. Other modes, and arrays with fewer than two ranges, stay
        /// unchanged.
        /// </summary>
        private void checkRanges(MatchedRadialPresentationDescription md)
        {
            if (md.RangeBoundsMode == RangeBoundsMode.NorthOpen || md.RangeBoundsMode == RangeBoundsMode.EqualValues)
            {
                for (int i = 0; i < md.Ranges.Length - 1; i++)
                {
                    md.Ranges[i].HighValue = md.Ranges[i + 1].LowValue;
                }
            }
            else if (md.RangeBoundsMode == RangeBoundsMode.WestOpen || md.RangeBoundsMode == RangeBoundsMode.SouthOpen)
            {
                for (int i = 1; i < md.Ranges.Length; i++)
                {
                    md.Ranges[i].LowValue = md.Ranges[i - 1].HighValue;
                }
            }
        }

        /// <summary>
        /// Rebuilds the legend and histogram tabs from the changed description. The form is
        /// disabled meanwhile and enabled again in the catch as well, so an error cannot leave it
        /// locked.
        /// </summary>
        private void regRadialControl1_MatchedRadialPresentationDescriptionChanged(int position)
        {
           try
           {
              Enabled = false;
              initLegend();
              initHistogram();
              Enabled = true;
           }
           catch (Exception ex)
           {
              Enabled = true;
              GuiTools.HandleUnexpectedException(this, ex);
           }
        }

        /// <summary>
        /// Copies the current ranges, bounds mode, column and layer type into the histogram
        /// control, then asks the presentation to compute the bar heights and value bounds.
        /// </summary>
        private void initHistogram()
        {
            histogramControl1.MapLayer = regRadialControl1.MapLayer;
            histogramControl1.Ranges = regRadialControl1.MatchedRadialPresentationDescription.Ranges;
            histogramControl1.RangeBoundsMode = regRadialControl1.MatchedRadialPresentationDescription.RangeBoundsMode;
            histogramControl1.ColumnKey = regRadialControl1.MatchedRadialPresentationDescription.ColumnKey;
            histogramControl1.DrawLayerType = regRadialControl1.MapLayer.Layer.Type;
            // The buffer has one entry per unit of HistogramWidth, and CreateHistogram fills it in
            // place.
            uint[] heights = new uint[histogramControl1.HistogramWidth];
            // These -1 values are only initialisers, because out arguments must be assigned by
            // CreateHistogram before it returns.
            decimal minimum = (long)-1;
            decimal maximum = (long)-1;
            regRadialControl1.MapLayer.Presentations.MatchedRadial.CreateHistogram(
                regRadialControl1.MatchedRadialPresentationDescription.LocationLayerKey,
                regRadialControl1.MatchedRadialPresentationDescription.MatchColumnKey,
                regRadialControl1.MatchedRadialPresentationDescription.LocationMatchColumnKey,
                regRadialControl1.MatchedRadialPresentationDescription.ColumnKey,
                regRadialControl1.MatchedRadialPresentationDescription.UseAbsoluteValues,
                heights,
                out minimum,
                out maximum
                );

            histogramControl1.Heights = heights;
            histogramControl1.Minimum = minimum;
            histogramControl1.Maximum = maximum;

            // Called after Heights, Minimum and Maximum are all set, so the redraw uses a
            // consistent set of values.
            histogramControl1.RefreshHistogram();
        }

        /// <summary>
        /// Loads the legend settings stored in the description into the legend tab.
        /// </summary>
        private void initLegend()
        {
           MatchedRadialPresentationDescription md = regRadialControl1.MatchedRadialPresentationDescription;
           //
           // soll die legende angezeigt werden?
           //
           bool showLegend = false;
           // A MatchedRadial presentation always starts with the legend shown. Otherwise the layer's
           // current legend visibility is kept.
           if (regRadialControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.HeadQuarter)
              showLegend = true;
           else
              showLegend = regRadialControl1.MapLayer.IsLegendVisible;


           // The category strings and range statistics are passed first; the title, fonts and
           // options are applied after that.
           legendControl1.init(
              md.LegendRangeStrings,
              regRadialControl1.RangeStats);

           legendControl1.ShowLegend = showLegend;
           legendControl1.Title = md.LegendTitle;
           legendControl1.TitleFont = md.LegendTitleFont;
           legendControl1.SubTitle = md.LegendSubtitle;
           legendControl1.SubTitleFont = md.LegendSubtitleFont;
           legendControl1.CategoryFont = md.LegendRangeStringsFont;
           legendControl1.UseDefaultText = md.UseDefaultLegendText;
           legendControl1.ShowObjectCount = md.ShowLegendObjectCounts;
           legendControl1.LegendColumnCount = md.LegendColumns;

        }

        /// <summary>
        /// Writes edits in the legend tab back into the description.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, System.EventArgs e)
        {
            try
            {
                MatchedRadialPresentationDescription md = regRadialControl1.MatchedRadialPresentationDescription;

                // The user has just switched on default text. The description still holds custom
                // text, so the default texts are fetched from the presentation and shown in the
                // control instead of copying the control's text back.
                if (legendControl1.UseDefaultText && (!md.UseDefaultLegendText))
                {
                    md = regRadialControl1.MapLayer.Presentations.MatchedRadial.GetDefaultLegendTexts(md);
                    legendControl1.Title = md.LegendTitle;
                    legendControl1.SubTitle = md.LegendSubtitle;
                    legendControl1.SetCategoryStrings(md.LegendRangeStrings);
                }
                else
                {
                    // In every other case the control's current texts replace those in the
                    // description.
                    md.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    md.LegendTitle = legendControl1.Title;
                    md.LegendSubtitle = legendControl1.SubTitle;
                }

                md.LegendTitleFont = legendControl1.TitleFont;
                md.LegendSubtitleFont = legendControl1.SubTitleFont;
                md.LegendRangeStringsFont = legendControl1.CategoryFont;

                md.LegendColumns = legendControl1.LegendColumnCount;
                md.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                md.UseDefaultLegendText = legendControl1.UseDefaultText;

                // Without this write-back the radial control would keep the old legend settings
                // and OK would apply them.
                regRadialControl1.MatchedRadialPresentationDescription = md;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Copies the chosen location layer and match columns into the description and has the
        /// radial control recalculate for the new matching.
        /// </summary>
        private void matchLocationControl1_MatchingChanged(object sender, System.EventArgs e)
        {
            try
            {
                Enabled = false;
                MatchedRadialPresentationDescription md = regRadialControl1.MatchedRadialPresentationDescription;
                md.LocationLayerKey = matchLocationControl1.LocationLayerKey;
                md.LocationMatchColumnKey = matchLocationControl1.LocationColumnKey;
                md.MatchColumnKey = matchLocationControl1.TargetColumnKey;

                regRadialControl1.MatchedRadialPresentationDescription = md;
                regRadialControl1.Recalc();

                Enabled = true;
            }
            catch (Exception ex)
            {
                Enabled = true;
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Gives the matching tab the keys held in the description.
        /// </summary>
        private void regRadialControl_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                bool changed = matchLocationControl1.Init(
                    regRadialControl1.MatchedRadialPresentationDescription.LocationLayerKey,
                    regRadialControl1.MatchedRadialPresentationDescription.LocationMatchColumnKey,
                    regRadialControl1.MatchedRadialPresentationDescription.MatchColumnKey
                    );

                // Init reports a change, so the old ranges no longer fit the new matching.
                if (changed)
                {
                    // löschen, denn wir wollen einen neustart machen
                    MatchedRadialPresentationDescription mrpd = regRadialControl1.MatchedRadialPresentationDescription;
                    // An empty range array makes the radial control start over instead of reusing
                    // ranges built for the old matching.
                    mrpd.Ranges = new Range[] { };
                    regRadialControl1.MatchedRadialPresentationDescription = mrpd;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }

        }

        /// <summary>
        /// Fits the height to the layer type. This relies on regRadialControl1.MapLayer having been
        /// set by init, because InitializeComponent leaves it null.
        /// </summary>
        private void frmRegRadialPresentation_Load(object sender, System.EventArgs e)
        {
            ClientSize = new System.Drawing.Size(ClientSize.Width, 100);

            // Layer types other than Point and Polygon add no content height (c stays 0).
            int c = 0;
            switch (regRadialControl1.MapLayer.Layer.Type)
            {
                case Api.LayerType.Point:
                    c = regRadialControl1.GetControlHeight(Api.LayerType.Point);
                    break;

                case Api.LayerType.Polygon:
                    c = regRadialControl1.GetControlHeight(Api.LayerType.Polygon);
                    break;
            }

            System.Drawing.Size s = ClientSize;
            // The tab control's height minus its shared page gives the space used by the tabs
            // themselves. The content height, the Cancel button and a 4 pixel margin are added to
            // that. For example, 300 - 250 + 200 + 23 + 4 = 277.
            s.Height = ultraTabControl1.Size.Height
                        - ultraTabSharedControlsPage1.Size.Height
                        + c
                      + btnCancel.Height + 4;
            ClientSize = s;
        }
    }
}
