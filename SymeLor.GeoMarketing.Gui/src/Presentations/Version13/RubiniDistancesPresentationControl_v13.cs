/*
 * A WinForms control that sets up a distance-based presentation for a map layer across five tabs:
 * location matching, the distance data control, a distribution histogram, a legend and format
 * settings. The constructor wires three events: a description change refreshes the legend and
 * histogram, a matching change writes new location keys into the distance control's description,
 * and a request for matching re-initialises the matching control from that description. Init must
 * succeed on the matching control before the distance control is initialised.
 * SetPresentationToMapLayer adjusts range bounds, copies legend settings into the description and
 * applies it to the layer inside a layout transaction. The _MatchingChanged flag, set by the
 * matching handler and cleared by initHistogram, decides whether histogram heights are recomputed.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Controls;
using SymeLor.GeoMarketing.RegioControls;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	/// <summary>
	/// Summary description for RubiniDistancesPresentationControl_v13.
	/// </summary>
	internal class RubiniDistancesPresentationControl_v13 : PresentationBaseControl_v13
	{
		/// <summary>
		/// Holds designer components and is disposed in Dispose only when disposing is true and it
		/// is not null.
		/// </summary>
		private IContainer components;
		/// <summary>
		/// Set only when the matching control fails in Init; an empty value makes
		/// InitializationErrorMessage fall back to the distance control's message.
		/// </summary>
		private string _initializationErrorMessage = "";
		/// <summary>
		/// Set by the matching handler and cleared by initHistogram once CreateHistogram has
		/// returned.
		/// </summary>
		private bool _MatchingChanged = true;
		private UltraTabControl ultraTabControl1;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private UltraTabPageControl ultraTabPageControl1;
		private RubiniDistControl rubiniDistControl1;
		private UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private UltraTabPageControl ultraTabPageControl3;
		private MatchLocationControl matchLocationControl1;
		private UltraTabPageControl ultraTabPageControl4;
		private HistogramControl histogramControl1;
		private UltraTabPageControl ultraTabPageControl5;

		/// <summary>
		/// InitializeComponent must run before the handlers are attached, because it creates the
		/// child controls they are attached to.
		/// </summary>
		public RubiniDistancesPresentationControl_v13()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			//
			// for EVERY presentation:
			// 
			this.HelpTopic = "baeume_nach_distanzen.htm";

			// Each description change rebuilds the legend first and then the histogram.
			this.rubiniDistControl1.RubiniDistancesPresentationDescriptionChanged +=
				new RubiniDistControl.PositionAwareEventHandler(
				this.rubiniDistControl1_RubiniDistancesPresentationDescriptionChanged);

			// A new matching marks the histogram for recomputation and writes the chosen keys into
			// the distance control's description.
			this.matchLocationControl1.MatchingChanged += 
				new System.EventHandler(this.matchLocationControl1_MatchingChanged);  

			
			// The distance control can ask this control to reload the matching tab from the
			// description's current keys.
			this.rubiniDistControl1.AskForMatching +=
				new EventHandler(this.rubiniDistControl1_AskForMatching);


			
			//
			// for EVERY control with tabbed columns group:
			// 
			InitTabControlParams(this.ultraTabPageControl5, this.ultraTabControl1, "Data", "Format");

			//set the default size of this control (simplifies autosizing)
			this._standardSize = new System.Drawing.Size(300, 280);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed child resources are released only on an explicit dispose, not from a
			// finalizer call with disposing false.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RubiniDistancesPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.rubiniDistControl1 = new SymeLor.GeoMarketing.RegioControls.RubiniDistControl();
            this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.histogramControl1 = new SymeLor.GeoMarketing.RegioControls.HistogramControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.legendControl1 = new SymeLor.GeoMarketing.RegioControls.LegendControl();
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
            this.matchLocationControl1.LocationLayerKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = true;
            this.matchLocationControl1.TargetColumnKey = GuiStrings.CategoryControlCategoryFormat;
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.rubiniDistControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // rubiniDistControl1
            // 
            resources.ApplyResources(this.rubiniDistControl1, "rubiniDistControl1");
            this.rubiniDistControl1.LayerMode = "RgBrush";
            this.rubiniDistControl1.MapLayer = null;
            this.rubiniDistControl1.MinimumSize = new System.Drawing.Size(250, 173);
            this.rubiniDistControl1.Name = "rubiniDistControl1";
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
            this.histogramControl1.DrawLayerType = SymeLor.GeoMarketing.Api.LayerType.Thematic;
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
            this.histogramControl1.RangeBoundsMode = SymeLor.GeoMarketing.Api.RangeBoundsMode.Equidistant;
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
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl4);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl5);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0.Key = "Locations";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(_RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0, "ultraTab1");
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0.ForceApplyResources = "";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1.Key = "Data";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(_RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1, "ultraTab2");
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1.ForceApplyResources = "";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2.Key = "Distribution";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2.TabPage = this.ultraTabPageControl4;
            resources.ApplyResources(_RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2, "ultraTab3");
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2.ForceApplyResources = "";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3.Key = "Legend";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(_RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3, "ultraTab4");
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3.ForceApplyResources = "";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4.Key = "Format";
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4.TabPage = this.ultraTabPageControl5;
            resources.ApplyResources(_RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4, "ultraTab5");
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra0,
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra1,
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra2,
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra3,
            _RubiniDistancesPresentationControl_UnoUltraTabPageControl_Ultra4});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // RubiniDistancesPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "RubiniDistancesPresentationControl_v13";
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
		/// Returns false from the matching step without initialising the distance control;
		/// otherwise the distance control's init result is returned, and its error message is
		/// reached through InitializationErrorMessage.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// This is cleared on every call, so a message from an earlier failed Init is not
			// reported again.
			this._initializationErrorMessage = "";
			if (!this.matchLocationControl1.Init(mapLayer))
			{
				// The hint text is looked up in the string table by key and kept so
				// InitializationErrorMessage can return it even when no hint is shown.
				this._initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
				if (showErrorMessage)
					GuiMessages.ShowHint(_initializationErrorMessage);
				return false;
			}
			return rubiniDistControl1.init(mapLayer, this, showErrorMessage);
		}

		public override string InitializationErrorMessage
		{
			get
			{
				// An empty own message falls back to the distance control's message, which covers
				// failures inside rubiniDistControl1.init.
				if (this._initializationErrorMessage != "")
					return _initializationErrorMessage;
				else
					return rubiniDistControl1.InitializationErrorMessage;
			}
		}
        
		/// <summary>
		/// Steps run in this order: range correction, legend copy, then Initialize, storing the
		/// description, Activate and legend visibility in one transaction.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			try
			{
				RubiniDistancesPresentationDescription rd = this.rubiniDistControl1.RubiniDistancesPresentationDescription;
			
				// Die DAten werden vom FromUI- Objekt nicht konsistent eingelesen.
				// Deshalb Korrekturversuch:
				checkRanges(rd);

				// Legend settings are copied into the description before Initialize, so the layer
				// and the DialogManager entry both receive the values now shown in the legend tab.
				rd.LegendColumns = legendControl1.LegendColumnCount;
				rd.LegendRangeStrings = legendControl1.GetCategoryStrings();
				rd.LegendRangeStringsFont = (System.Drawing.Font) legendControl1.CategoryFont;
				rd.LegendSubtitle = legendControl1.SubTitle;
				rd.LegendSubtitleFont = (System.Drawing.Font)legendControl1.SubTitleFont;
				rd.LegendTitle = legendControl1.Title;
				rd.LegendTitleFont = (System.Drawing.Font)legendControl1.TitleFont;
				rd.ShowLegendObjectCounts = (bool) legendControl1.ShowObjectCount;
				rd.UseDefaultLegendText = (bool) legendControl1.UseDefaultText;

				// Initialize, storing the description, Activate and legend visibility run inside
				// one layout transaction. A failure rolls back and rethrows to the outer handler.
				this.rubiniDistControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					// Initialize runs before Activate, so the presentation is activated with the
					// description built above.
					this.rubiniDistControl1.MapLayer.Presentations.RubiniDistances.Initialize(rd);

					// presentation description in DialogManager ablegen        
					DialogManager.Instance.AddRubiniDistancesPresentationDescription(
						rubiniDistControl1.MapLayer.Layer.Key, rd.LocationLayerKey,
						rd.LocationGroupColumnKey, rd.GroupColumnKey, rd);

					this.rubiniDistControl1.MapLayer.Presentations.RubiniDistances.Activate();

					// Legend visibility is set on the layer itself rather than on the description,
					// and this happens inside the same transaction.
					this.rubiniDistControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;
					this.rubiniDistControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch{
					this.rubiniDistControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
				
			}
			catch (Exception ex)
			{
				// All failures end here, so callers never see an exception from this method.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// This must stay in line with AdjustFormatTabsVisibility. Thematic layers allow Text, Area
		/// and Stack, Direct layers allow Line and Stack, and any other layer type allows none.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// The layer type is read on each call through rubiniDistControl1.MapLayer, so this
			// depends on that map layer being set.
			if (this.rubiniDistControl1.MapLayer.Layer.Type == LayerType.Thematic)
				if(formatType == FormatType.Text || formatType == FormatType.Area || formatType == FormatType.Stack)
					return true;
				else
					return false;

			if (this.rubiniDistControl1.MapLayer.Layer.Type == LayerType.Direct)
				if(formatType == FormatType.Line || formatType == FormatType.Stack)
					return true;
				else
					return false;
			
			return false;
		}

        /// <summary>
        /// Only the layer argument is passed on; the matching control alone decides whether a
        /// column change needs an update.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return matchLocationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool UpdateAfterMapContentChanged(Map map)
        {
            // Map content changes are passed only to the matching control, whose result is
            // returned unchanged.
            return matchLocationControl1.UpdateAfterMapContentChanged(map);
        }

		public override bool UpdateAfterProjectContentChanged()
		{
			return matchLocationControl1.UpdateAfterProjectContentChanged();
		}

		public override bool HasAnyTextboxFocus()
		{
			// True if a text box in either the distance control or the legend control has focus;
			// the other tabs are not checked.
			return (this.rubiniDistControl1.HasAnyTextboxFocus() || this.legendControl1.HasAnyTextboxFocus());
		}

		/// <summary>
		/// For layer types other than Thematic and Direct, the tab visibility is left unchanged.
		/// </summary>
		protected override void AdjustFormatTabsVisibility( IndividualFormatControl_v13 formatControl)
		{
			// On both handled layer types Stack stays visible and MultiDot stays hidden; only
			// Text, Area and Line differ.
			if (this.rubiniDistControl1.MapLayer.Layer.Type == LayerType.Thematic)
			{
				formatControl.SetTabVisible(FormatType.Text, true);
				formatControl.SetTabVisible(FormatType.Area, true);
				formatControl.SetTabVisible(FormatType.Line, false);
				formatControl.SetTabVisible(FormatType.Stack, true);
				formatControl.SetTabVisible(FormatType.MultiDot, false);
				return;
			}
			if (this.rubiniDistControl1.MapLayer.Layer.Type == LayerType.Direct)
			{
				formatControl.SetTabVisible(FormatType.Text, false);
				formatControl.SetTabVisible(FormatType.Area, false);
				formatControl.SetTabVisible(FormatType.Line, true);
				formatControl.SetTabVisible(FormatType.Stack, true);
				formatControl.SetTabVisible(FormatType.MultiDot, false);
				return;
			}
		}


		//
		//Methoden und Ereignisbehandler
		#region private void checkRanges(RubiniDistancesPresentationDescription rd)
		private void checkRanges(RubiniDistancesPresentationDescription rd)
		{
			// Breaks and Equidistant keep each range's LowValue and pull the previous range's
			// HighValue up to it. EqualBiggest and EqualSmallest keep each HighValue and push the
			// next range's LowValue onto it. For example, with Breaks, 0–9 and 10–20 become 0–10
			// and 10–20. Other modes are left as they are, and an empty array changes nothing.
			if (
				(rd.RangeBoundsMode == RangeBoundsMode.Breaks) 
				|| (rd.RangeBoundsMode == RangeBoundsMode.Equidistant)
				)
				for(int i = 0; i < rd.Ranges.Length - 1 ; i++)
					rd.Ranges[i].HighValue = rd.Ranges[i + 1].LowValue;
			else
				if ((rd.RangeBoundsMode == RangeBoundsMode.EqualBiggest) 
					|| (rd.RangeBoundsMode == RangeBoundsMode.EqualSmallest)
					)
					for(int i = 1; i < rd.Ranges.Length ; i++)
						rd.Ranges[i].LowValue = rd.Ranges[i-1].HighValue;
		}
		#endregion
		#region private void rubiniDistControl1_RubiniDistancesPresentationDescriptionChanged(int position)
		/// <summary>
		/// Both refreshes share one try block, so an exception from initLegend skips the histogram
		/// refresh and goes to the unexpected-exception handler.
		/// </summary>
		private void rubiniDistControl1_RubiniDistancesPresentationDescriptionChanged(int position)
		{
			try
			{
				this.initLegend();
				this.initHistogram();
			}
			catch(Exception e)
			{
				GuiTools.HandleUnexpectedException(this, e);
			}
		}
		#endregion
		#region private void initHistogram()
		private void initHistogram()
		{
			
			// Map layer, ranges and bounds mode are passed to the histogram on every call, even
			// when the stored heights are reused.
			this.histogramControl1.MapLayer = this.rubiniDistControl1.MapLayer;
			this.histogramControl1.Ranges = this.rubiniDistControl1.RubiniDistancesPresentationDescription.Ranges;
			this.histogramControl1.RangeBoundsMode = this.rubiniDistControl1.RubiniDistancesPresentationDescription.RangeBoundsMode;
			// This replaces the Thematic draw type set in the designer.
			this.histogramControl1.DrawLayerType = LayerType.Point;

			// The histogram is recomputed only when the matching has changed. Otherwise only the
			// ranges and bounds mode are updated, and the stored heights are redrawn. The field
			// starts true, so the first call always computes.
			if(this._MatchingChanged)
			{
				// Two decimal places are set only on the recompute path; other calls keep whatever
				// value the histogram already has.
				this.histogramControl1.DecimalPlaces = 2;

				// CreateHistogram fills one height per histogram column and returns the distance
				// minimum and maximum through the out parameters.
				uint[] heights = new uint[this.histogramControl1.HistogramWidth];

				decimal minimum = -1;
				decimal maximum = -1;

				// The control is disabled with a wait cursor while the heights are computed; the
				// finally block restores both even if CreateHistogram throws, and the exception
				// then reaches the description-changed handler.
				this.Enabled = false;
				this.Cursor = Cursors.WaitCursor;

				try
				{
					this.rubiniDistControl1.MapLayer.Presentations.RubiniDistances.CreateHistogram(
						this.rubiniDistControl1.RubiniDistancesPresentationDescription.LocationLayerKey,
						this.rubiniDistControl1.RubiniDistancesPresentationDescription.GroupColumnKey,
						this.rubiniDistControl1.RubiniDistancesPresentationDescription.LocationGroupColumnKey,
						this.rubiniDistControl1.RubiniDistancesPresentationDescription.LengthUnits,
						heights,
						out minimum,
						out maximum);
				}
				finally
				{
					this.Enabled = true;
					this.Cursor = Cursors.Default;
				}

				// Heights, minimum and maximum are stored only after a successful computation, so
				// a failure leaves the previous histogram data in place.
				this.histogramControl1.Heights = heights;
				this.histogramControl1.Minimum = minimum;
				this.histogramControl1.Maximum = maximum;
			
				// The flag is cleared only after CreateHistogram returns. If it throws, the next
				// call tries again.
				this._MatchingChanged = false;
			}

			// Runs on both paths, redrawing with either new heights or the stored ones and the
			// current ranges.
			this.histogramControl1.RefreshHistogram();
		}
		#endregion
		#region private void initLegend()
		private void initLegend()
		{
			// The description is read once and every legend setting below is taken from this same
			// object.
			RubiniDistancesPresentationDescription pd = this.rubiniDistControl1.RubiniDistancesPresentationDescription;

			
			
			bool isVisible = false;

			// The legend shows as on whenever this presentation is active. Otherwise it mirrors
			// the layer's current legend visibility.
			if(this.rubiniDistControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.RubiniDistances)
				isVisible = true;
			else
				isVisible = rubiniDistControl1.MapLayer.IsLegendVisible;


			// The range strings and the distance control's range statistics are passed to init
			// before the title, font and count options are set.
			legendControl1.init(pd.LegendRangeStrings, rubiniDistControl1.RangeStats);			
			legendControl1.ShowLegend = isVisible;
			legendControl1.Title = pd.LegendTitle;
			legendControl1.TitleFont = pd.LegendTitleFont;
			legendControl1.SubTitle = pd.LegendSubtitle;
			legendControl1.SubTitleFont = pd.LegendSubtitleFont;
			legendControl1.CategoryFont = pd.LegendRangeStringsFont;
			legendControl1.UseDefaultText = pd.UseDefaultLegendText;
			legendControl1.ShowObjectCount = pd.ShowLegendObjectCounts;
			legendControl1.LegendColumnCount = pd.LegendColumns;


		}
		#endregion

		/// <summary>
		/// Runs when the user changes the matched location layer or columns on the Locations tab.
		/// </summary>
		private void matchLocationControl1_MatchingChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The flag is set first, so the next initHistogram call recomputes the histogram
				// for the new location keys.
				this._MatchingChanged = true;
				// Disabling here and re-enabling in the finally block keeps the user from editing
				// while the distance control rebuilds, including when an exception is caught.
				Enabled = false;
				Cursor = Cursors.WaitCursor;
			
				// The user's current ranges are saved before the description is read and changed.
				this.rubiniDistControl1.saveRanges();

				RubiniDistancesPresentationDescription rd = this.rubiniDistControl1.RubiniDistancesPresentationDescription;

				// The location layer key, location column key and target column key of the
				// matching control become the description's location layer, location group column
				// and group column.
				rd.LocationLayerKey = this.matchLocationControl1.LocationLayerKey;
				rd.LocationGroupColumnKey = this.matchLocationControl1.LocationColumnKey;
				rd.GroupColumnKey = this.matchLocationControl1.TargetColumnKey;

				// The description is assigned back through the setter, and RereadDescription then
				// rebuilds the control from the new keys.
				this.rubiniDistControl1.RubiniDistancesPresentationDescription = rd;

				this.rubiniDistControl1.RereadDescription();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
			finally
			{
				Enabled = true;
				this.Cursor = Cursors.Default;
			}
		}

		//
		//EREIGNISSE
		private void rubiniDistControl1_AskForMatching(object sender, System.EventArgs e)
		{
			try
			{
				// The matching control is loaded with the description's three keys; its boolean
				// result is kept as showApplyButton.
				bool showApplyButton = this.matchLocationControl1.Init(
					this.rubiniDistControl1.RubiniDistancesPresentationDescription.LocationLayerKey,
					this.rubiniDistControl1.RubiniDistancesPresentationDescription.LocationGroupColumnKey,
					this.rubiniDistControl1.RubiniDistancesPresentationDescription.GroupColumnKey
					);

				// When the matching control reports true, the description's ranges are replaced
				// and the description is assigned back to the distance control.
				if (showApplyButton)
				{
					RubiniDistancesPresentationDescription pd = rubiniDistControl1.RubiniDistancesPresentationDescription;
					// An empty array rather than null means loops over Ranges, as in checkRanges,
					// run zero times.
					pd.Ranges = new Range[0];
					rubiniDistControl1.RubiniDistancesPresentationDescription = pd;
				}
			}
			catch(Exception ex)
			{
				// Any failure, whether from loading the matching control or from assigning the
				// description, is passed to the unexpected-exception handler and not rethrown.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
