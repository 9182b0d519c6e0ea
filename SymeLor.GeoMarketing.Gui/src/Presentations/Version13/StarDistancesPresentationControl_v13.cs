/*
 * Edits a star-distance presentation of a map layer through a tab control with pages for location
 * matching, data, distribution histogram, legend and format. Init must run first: it prepares the
 * matching control and then the distance control, which both hold the layer used by every later
 * call. After that, child-control events drive the flow. A matching change marks histogram data
 * stale and rereads the description, a description change rebuilds legend and histogram, and
 * legend edits are written back into the description. SetPresentationToMapLayer aligns range
 * bounds, merges legend settings into the description and applies it to the layer inside a layout
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// Specialises the base presentation control for star distances; the Hot and Polyline layer
    /// types decide which format types and tabs are offered.
    /// </summary>
    internal class StarDistancesPresentationControl_v13 : PresentationBaseControl_v13
    {
        #region variables

        #region private fields

        /// <summary>
        /// Holds the matching control's failure text from the last Init; an empty string means no
        /// local error, and the distance control's message is used instead.
        /// </summary>
        private string _initializationErrorMessage = "";
        /// <summary>
        /// Starts true so the first initHistogram call computes heights. Matching changes set it
        /// again, and a successful height computation clears it.
        /// </summary>
        private bool _MatchingChanged = true;//bool mit zwischengespeichertem Wert schreiben, da es sonst beim ersten Mal nicht klappt!!!

        #endregion

        #region public fields

        #endregion

        #endregion

        #region constructors

        public StarDistancesPresentationControl_v13()
        {
            // Child controls exist only after InitializeComponent, so the event subscriptions
            // below must follow it.
            InitializeComponent();
            this.starDistControl1.StarDistancesPresentationDescriptionChanged += new StarDistControl.PositionAwareEventHandler(starDistControl1_StarDistancesPresentationDescriptionChanged);
            this.legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);
            this.matchLocationControl1.MatchingChanged += new EventHandler(matchLocationControl1_MatchingChanged);
            this.starDistControl1.AskForMatching += new EventHandler(starDistControl1_AskForMatching);
            this.HelpTopic = "sterne_nach_distanzen.htm";
            // Hands the empty Format page and the keys of the Data and Format tabs to the base
            // class.
            InitTabControlParams(this.ultraTabPageControl5, this.ultraTabControl1, "Data", "Format");
            _standardSize = new Size(300, 280);
        }

        #endregion

        #region methods

        #region public methods

        /// <summary>
        /// Clears the stored error first, so a message from an earlier failed call does not survive
        /// a later successful one.
        /// </summary>
        public override bool Init(Api.MapLayer mapLayer, bool showErrorMessage)
        {
            _initializationErrorMessage = "";
            // A false result from the matching control is reported as a missing point layer, and
            // the distance control is then never initialised.
            if (!this.matchLocationControl1.Init(mapLayer))
            {
                _initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
                if (showErrorMessage)
                    GuiMessages.ShowHint(_initializationErrorMessage);

                return false;
            }
            // The overall result is the distance control's, which also receives this control and
            // the flag that decides whether it shows its own errors.
            return this.starDistControl1.init(mapLayer, this, showErrorMessage);
        }

        public override string InitializationErrorMessage
        {
            get
            {
                // The local matching error takes precedence over the distance control's message.
                if (_initializationErrorMessage != "")
                    return _initializationErrorMessage;
                return this.starDistControl1.InitializationErrorMessage;
            }
        }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                Api.StarDistancesPresentationDescription sd = this.starDistControl1.StarDistancesPresentationDescription;
                // Range bounds are aligned before the description is applied, so adjacent ranges
                // share their boundary values.
                this.checkRanges(sd);
                // The legend control holds the latest legend edits, so they are copied onto the
                // description before it reaches the layer.
                sd.LegendColumns = this.legendControl1.LegendColumnCount;
                sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                sd.LegendSubtitle = this.legendControl1.SubTitle;
                sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                sd.LegendTitle = this.legendControl1.Title;
                sd.LegendTitleFont = this.legendControl1.TitleFont;
                sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                sd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

                // Initialize, register and Activate run inside one layout transaction. A failure
                // rolls back and rethrows to the outer handler, which reports it.
                this.starDistControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                try
                {
                    this.starDistControl1.MapLayer.Presentations.StarDistances.Initialize(sd);
                    // Registers the description with the dialog manager under the layer key plus
                    // the location layer, location group column and group column keys. This
                    // happens between Initialize and Activate.
                    DialogManager.Instance.AddStarDistancesPresentationDescription(this.starDistControl1.MapLayer.Layer.Key.ToString(), sd.LocationLayerKey, sd.LocationGroupColumnKey, sd.GroupColumnKey, sd);
                    this.starDistControl1.MapLayer.Presentations.StarDistances.Activate();

                    // Legend visibility is set before the commit, inside the same transaction
                    // bracket as the presentation change.
                    this.starDistControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
                    this.starDistControl1.MapLayer.Map.Layout.CommitTransaction();
                }
                catch
                {
                    this.starDistControl1.MapLayer.Map.Layout.RollbackTransaction();
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Errors from building the description, and errors rethrown after rollback, are
                // handled here, so the method itself never throws.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        public override bool IsFormatTypeVisible(Api.FormatType formatType)
        {
            // Hot layers allow Polygon, Captions and PiPas; Polyline layers allow Line and PiPas.
            // Every other layer type gets false for every format type.
            if (this.starDistControl1.MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Hot)
            {
                if (formatType == SymeLor.GeoMarketing.Api.FormatType.Polygon || formatType == SymeLor.GeoMarketing.Api.FormatType.Captions || formatType == SymeLor.GeoMarketing.Api.FormatType.PiPas)
                    return true;
                else
                    return false;
            }
            else if (this.starDistControl1.MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polyline)
            {
                if (formatType == SymeLor.GeoMarketing.Api.FormatType.Line || formatType == SymeLor.GeoMarketing.Api.FormatType.PiPas)
                    return true;
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// The column and change arguments are ignored; only the layer goes to the matching
        /// control, whose result is returned.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Api.Layer layer, Api.Column column, Api.ColumnChangeEventInfo[] changes)
        {
            return this.matchLocationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool UpdateAfterMapContentChanged(Api.Map map)
        {
            return this.matchLocationControl1.UpdateAfterMapContentChanged(map);
        }

        public override bool UpdateAfterProjectContentChanged()
        {
            return this.matchLocationControl1.UpdateAfterProjectContentChanged();
        }

        /// <summary>
        /// Only the distance and legend controls are asked; the matching and histogram pages are
        /// not consulted.
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return (this.starDistControl1.HasAnyTextboxFocus() || this.legendControl1.HasAnyTextboxFocus());
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Mirrors IsFormatTypeVisible for Hot and Polyline layers; for any other layer type the
        /// tabs keep their current visibility.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (this.starDistControl1.MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Hot)
            {
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Polygon, true);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Captions, true);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Line, false);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.PiPas, true);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Hotspot, false);
            }
            else if (this.starDistControl1.MapLayer.Layer.Type == SymeLor.GeoMarketing.Api.LayerType.Polyline)
            {
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Polygon, false);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Captions, false);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Line, true);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.PiPas, true);
                formatControl.SetTabVisible(SymeLor.GeoMarketing.Api.FormatType.Hotspot, false);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Makes neighbouring ranges meet in place. Closed modes copy each next low value into the
        /// current high value: ranges 0–10, 12–20, 25–30 become 0–12, 12–25, 25–30. Open modes copy
        /// each previous high value into the next low value: 0–10, 12–20 becomes 0–10, 10–20. Other
        /// modes are left unchanged.
        /// </summary>
        private void checkRanges(Api.StarDistancesPresentationDescription sd)
        {
            if (sd.RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.Upper_Bounds || sd.RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.Lower_Bounds)
            {
                // Stops one short of the end, so the last range keeps its high value; zero or one
                // range means no iterations.
                for (int i = 0; i < sd.Ranges.Length - 1; i++)
                {
                    sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
                }
            }
            else if (sd.RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.Upper_BoundsOpen || sd.RangeBoundsMode == SymeLor.GeoMarketing.Api.RangeBoundsMode.Lower_BoundsOpen)
            {
                // Starts at the second range, so the first range keeps its low value.
                for (int i = 1; i < sd.Ranges.Length; i++)
                {
                    sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
                }
            }
        }

        /// <summary>
        /// The position argument is not used; legend and histogram are rebuilt from the current
        /// description.
        /// </summary>
        private void starDistControl1_StarDistancesPresentationDescriptionChanged(int position)
        {
            try
            {
                initLegend();
                initHistogram();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void initHistogram()
        {
            // Layer, ranges and bounds mode are refreshed on every call, even when cached heights
            // are reused.
            histogramControl1.MapLayer = this.starDistControl1.MapLayer;
            histogramControl1.Ranges = this.starDistControl1.StarDistancesPresentationDescription.Ranges;
            histogramControl1.RangeBoundsMode = this.starDistControl1.StarDistancesPresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = GeoMarketing.Api.LayerType.Polygon;//Nötig, da die Klasse Layer sonst nebenbei selbst auf 
            //Polygon umstellt, wenn es sich um ein StarDistLayer handelt ...

            if (_MatchingChanged)
            {
                this.histogramControl1.DecimalPlaces = 2;
                // One height entry per unit of histogram width; CreateHistogram fills the array in
                // place.
                uint[] heights = new uint[this.histogramControl1.HistogramWidth];
                // Only placeholders, because CreateHistogram assigns both through out parameters.
                decimal minimum = -1;
                decimal maximum = -1;

                this.starDistControl1.MapLayer.Presentations.StarDistances.CreateHistogram(starDistControl1.StarDistancesPresentationDescription.LocationLayerKey, 
                    starDistControl1.StarDistancesPresentationDescription.GroupColumnKey, starDistControl1.StarDistancesPresentationDescription.LocationGroupColumnKey, 
                    starDistControl1.StarDistancesPresentationDescription.LengthUnits, heights, out minimum, out maximum);

                this.histogramControl1.Heights = heights;
                this.histogramControl1.Minimum = minimum;
                this.histogramControl1.Maximum = maximum;

                // Later description changes only redraw with the cached heights until the matching
                // changes again.
                _MatchingChanged = false;
            }            
            // Runs in both cases, so new ranges or a new bounds mode always show even without
            // recomputed heights.
            this.histogramControl1.RefreshHistogram();
        }

        private void initLegend()
        {
            Api.StarDistancesPresentationDescription sd = starDistControl1.StarDistancesPresentationDescription;

            bool showLegend;
            // The legend checkbox is forced on while a Statistics presentation is active;
            // otherwise it mirrors the layer's current legend visibility.
            if (this.starDistControl1.MapLayer.Presentations.ActivePresentation.Type == GeoMarketing.Api.LayerPresentationType.Statistics)
                showLegend = true;
            else
                showLegend = this.starDistControl1.MapLayer.IsLegendVisible;

            // init receives the range strings and range statistics before the individual
            // properties are set on top.
            this.legendControl1.init(sd.LegendRangeStrings, this.starDistControl1.RangeStats);
            this.legendControl1.ShowLegend = showLegend;
            this.legendControl1.Title = sd.LegendTitle;
            this.legendControl1.TitleFont = sd.LegendTitleFont;
            this.legendControl1.SubTitle = sd.LegendSubtitle;
            this.legendControl1.SubTitleFont = sd.LegendSubtitleFont;
            this.legendControl1.CategoryFont = sd.LegendRangeStringsFont;
            this.legendControl1.UseDefaultText = sd.UseDefaultLegendText;
            this.legendControl1.ShowObjectCount = sd.ShowLegendObjectCounts;
            this.legendControl1.LegendColumnCount = sd.LegendColumns;
        }

        /// <summary>
        /// Synchronises legend settings into the description. Text comes from one of two
        /// directions, while fonts, column count and flags are always copied from the control.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                Api.StarDistancesPresentationDescription sd = this.starDistControl1.StarDistancesPresentationDescription;

                // Fires only on the switch to default text, meaning the control wants defaults but
                // the description does not yet use them.
                if (this.legendControl1.UseDefaultText && !sd.UseDefaultLegendText)//set Default Style
                {
                    // The returned description replaces sd, so all writes below go to the object
                    // holding the default texts.
                    sd = this.starDistControl1.MapLayer.Presentations.StarDistances.GetDefaultLegendTexts(sd);
                    this.legendControl1.Title = sd.LegendTitle;
                    this.legendControl1.SubTitle = sd.LegendSubtitle;
                    this.legendControl1.SetCategoryStrings(sd.LegendRangeStrings);
                }
                else//set User defined Style
                {
                    // While user text is active, or defaults were already in use, the control's
                    // strings, title and subtitle overwrite the description's.
                    sd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
                    sd.LegendTitle = this.legendControl1.Title;
                    sd.LegendSubtitle = this.legendControl1.SubTitle;
                }

                sd.LegendTitleFont = this.legendControl1.TitleFont;
                sd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
                sd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
                sd.LegendColumns = this.legendControl1.LegendColumnCount;
                sd.ShowLegendObjectCounts = this.legendControl1.ShowObjectCount;
                sd.UseDefaultLegendText = this.legendControl1.UseDefaultText;
                // The changed description is only stored after fonts and flags are copied, so it
                // goes back complete.
                this.starDistControl1.StarDistancesPresentationDescription = sd;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                // Setting the flag first makes the next histogram build recompute heights for the
                // new matching.
                _MatchingChanged = true;
                // The control stays disabled with a wait cursor until the finally block restores
                // it, even after an error.
                this.Enabled = false;
                this.Cursor = Cursors.WaitCursor;
                // Ranges are saved before the description is read, so the edits go into the
                // description that gets the new keys.
                this.starDistControl1.saveRanges();
                Api.StarDistancesPresentationDescription sd = this.starDistControl1.StarDistancesPresentationDescription;
                sd.LocationLayerKey = this.matchLocationControl1.LocationLayerKey;
                sd.LocationGroupColumnKey = this.matchLocationControl1.LocationColumnKey;
                sd.GroupColumnKey = this.matchLocationControl1.TargetColumnKey;
                this.starDistControl1.StarDistancesPresentationDescription = sd;
                // The distance control rereads the description only after it has received the new
                // location and column keys.
                this.starDistControl1.RereadDescription();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            finally
            {
                this.Enabled = true;
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the matching page from the keys stored in the current description; the
        /// description is changed only if that succeeds.
        /// </summary>
        private void starDistControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                bool ok = this.matchLocationControl1.Init(this.starDistControl1.StarDistancesPresentationDescription.LocationLayerKey, 
                    this.starDistControl1.StarDistancesPresentationDescription.LocationGroupColumnKey, this.starDistControl1.StarDistancesPresentationDescription.GroupColumnKey);
                if (ok == true)
                {
                    Api.StarDistancesPresentationDescription sd = this.starDistControl1.StarDistancesPresentationDescription;
                    // An empty range array rather than null is stored back.
                    sd.Ranges = new SymeLor.GeoMarketing.Api.Range[0]; // make starDistControl really zero the sd!
                    this.starDistControl1.StarDistancesPresentationDescription = sd;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion

        #endregion

        #region fields

        #region private fields

        private System.ComponentModel.IContainer components;        
        private UltraTabControl ultraTabControl1;
        private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
        private UltraTabPageControl ultraTabPageControl1;
        private StarDistControl starDistControl1;
        private UltraTabPageControl ultraTabPageControl2;
        private LegendControl legendControl1;
        private UltraTabPageControl ultraTabPageControl3;
        private Controls.MatchLocationControl matchLocationControl1;
        private UltraTabPageControl ultraTabPageControl4;
        private HistogramControl histogramControl1;
        private UltraTabPageControl ultraTabPageControl5;
        #endregion

        #region public fields

        #endregion

        #endregion

        #region other stuff

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing from code and it was created; base
            // cleanup always follows.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StarDistancesPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            UltraTab ultraTab1 = new UltraTab();
            UltraTab ultraTab2 = new UltraTab();
            UltraTab ultraTab3 = new UltraTab();
            UltraTab ultraTab4 = new UltraTab();
            UltraTab ultraTab5 = new UltraTab();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.starDistControl1 = new StarDistControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new LegendControl();
            this.ultraTabPageControl5 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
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
            this.matchLocationControl1.LocationLayerKey = "";
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = "";
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.starDistControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // starDistControl1
            // 
            resources.ApplyResources(this.starDistControl1, "starDistControl1");
            this.starDistControl1.LayerMode = "RgBrush";
            this.starDistControl1.MapLayer = null;
            this.starDistControl1.MinimumSize = new System.Drawing.Size(250, 173);
            this.starDistControl1.Name = "starDistControl1";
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
            this.histogramControl1.DecimalPlaces = 0;
            resources.ApplyResources(this.histogramControl1, "histogramControl1");
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Hot;
            this.histogramControl1.Heights = null;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.Lower_Bounds;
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
            // 
            // ultraTabPageControl5
            // 
            resources.ApplyResources(this.ultraTabPageControl5, "ultraTabPageControl5");
            this.ultraTabPageControl5.Name = "ultraTabPageControl5";
            // 
            // ultraTabControl1
            // 
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl5);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            ultraTab1.Key = "locations";
            ultraTab1.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Data";
            ultraTab2.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.Key = "Distribution";
            ultraTab3.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            ultraTab4.Key = "Legend";
            ultraTab4.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab4, "ultraTab4");
            ultraTab4.ForceApplyResources = "";
            ultraTab5.Key = "Format";
            ultraTab5.TabPage = this.ultraTabPageControl5;
            resources.ApplyResources(ultraTab5, "ultraTab5");
            ultraTab5.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4,
            ultraTab5});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // StarDistancesPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "StarDistancesPresentationControl_v13";
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl4.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        #endregion

    }
}
