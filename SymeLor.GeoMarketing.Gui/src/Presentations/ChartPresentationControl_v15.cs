/*
 * Shows and applies the chart settings of one map layer in a host with a single "Data" tab,
 * passing loading, validation, column and zoom updates and textbox focus on to the embedded chart
 * control. Init must run first, because it stores the map layer that applying, format tab
 * visibility, zoom updates and the legend button all read. Applying validates the chart settings,
 * registers the chart data with the dialog manager, then initializes, records and activates the
 * layer's chart presentation inside one layout transaction. Which format tabs appear depends on
 * the layer type.
 */
using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Chart presentation properties of a map layer.
	/// </summary>
	internal partial class ChartPresentationControl_v15 : PresentationBaseControl_v13
	{
		#region data
		/// <summary>
		/// Null until Init stores the layer; every member that reads it assumes Init has already
		/// run.
		/// </summary>
		MapLayer _mapLayer = null;
		#endregion

        #region constructor
		public ChartPresentationControl_v15()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // With no GUI manager instance the tab keeps its designer settings and no handlers are
            // attached, so neither size syncing nor the legend button is wired.
            if (GuiManager.Instance == null)
                return;            
            // The tab shows only the centred chart presentation image: its text is cleared and the
            // presentation name goes into the tooltip instead.
            this.ultraTabControl1.Tabs["Data"].Text = "";
            this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.ChartType));
            this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.ChartType);
            this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
            this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
            // Keeps the chart control exactly as large as the data tab page after every resize.
            this.utpcData.SizeChanged += new EventHandler(this.handle_ultraTabPageControl1_SizeChanged);
            this.chartControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
			HelpTopic = "diagramme.htm";
            InitForMergedFormatTabs(ultraTabControl1, "Data");
        }
		#endregion

		#region init
		/// <summary>
		/// Stores the layer before delegating, so the layer is kept even when the chart control's
		/// Init throws or returns false.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			try
			{
				this._mapLayer = mapLayer;
				return chartControl1.Init(mapLayer, showErrorMessage);
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
				// After an unexpected exception is reported, the method returns true rather than
				// false.
				return true;
			}
		}

		/// <summary>
		/// Always empty; the chart control's own Init handles error messages through
		/// showErrorMessage.
		/// </summary>
		public override string InitializationErrorMessage { get { return ""; } }

		public IndividualFormatControl_v13 FormatControl { get { return AttachedFormatControl; } }
		#endregion

		#region set presentation
		/// <summary>
		/// set presentation to map layer
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			// When ValidateSettings fails, nothing is registered and the layer is left unchanged.
			try
			{
				// add temporarily for initialization
                if (this.chartControl1.ValidateSettings())
                {
                    // This registration happens before the transaction starts, so
                    // RollbackTransaction below does not cover it.
                    DialogManager.Instance.AddChartData(this._mapLayer.Layer.Key, this.chartControl1.MapLayerChartData);
                    // Initialization, the dirty-check baseline and activation share one
                    // transaction. A failure in any of them rolls it back and rethrows to the
                    // outer catch, which reports the error instead of letting it leave the method.
                    this._mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
                    try
                    {
                        //initialize chart presentation
                        this._mapLayer.Presentations.Charts.Initialize(this.chartControl1.MapLayerChartData);

                        // initialize values for dirty check
                        DirtyChecker.SetInitialData(_mapLayer, this.chartControl1.MapLayerChartData);

                        this._mapLayer.Presentations.Charts.Activate();

                        _mapLayer.Map.Layout.CommitTransaction();
                    }
                    catch 
                    {
                        _mapLayer.Map.Layout.RollbackTransaction();
                        throw;
                    }
                }
			}
			catch (Exception exc)
			{
				GuiTools.HandleUnexpectedException(this, exc);
			}
		}
		#endregion

		#region format type visibility
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// These results must stay in step with AdjustFormatTabsVisibility. Point layers show Fill,
			// Font and Pen, object layers Font and Pen, and table layers Pen. Symbol
			// is never shown, and other layer types show nothing.
			if(this._mapLayer.Layer.Type == LayerType.City)
			{
				return (formatType == FormatType.Fill || formatType == FormatType.Font || formatType == FormatType.Pen);
			}
			if(this._mapLayer.Layer.Type == LayerType.Tag)
			{
				return (formatType == FormatType.Font || formatType == FormatType.Pen);
			}
			if(this._mapLayer.Layer.Type == LayerType.Table)
			{
				return (formatType == FormatType.Pen);
			}
			return false;
		}
		#endregion

		#region update
		public override bool UpdateAfterColumnsChanged(SymeLor.GeoMarketing.Api.Layer layer, SymeLor.GeoMarketing.Api.Column column, SymeLor.GeoMarketing.Api.ColumnChangeEventInfo[] changes)
		{
			return chartControl1.UpdateAfterColumnsChanged(layer, column, changes);
		}

        public override void UpdateAfterZoomRectChanged(Map map)
        {
            // Zoom changes on any other map are ignored.
            if (!this._mapLayer.Map.Equals(map))
                return;
            chartControl1.UpdateAfterZoomRectChanged();
        }
        #endregion

		#region focus
		/// <summary>
		/// is any textbox in this control focused 
		/// </summary>
		/// <returns></returns>
		public override bool HasAnyTextboxFocus()
		{
			// Only the chart control's textboxes are checked.
			return this.chartControl1.HasAnyTextboxFocus();
		}
		#endregion

		#region tab handling
		public override TabPath GetActiveTab()
		{
			TabPath tabPath = base.GetActiveTab();
			// When the base reports its data tab, the chart control's own active tab is returned instead.
			if (tabPath == TabPath.First)
				return chartControl1.GetActiveTab();
			else
				return tabPath;
		}

		/// <summary>
		/// The base selects its generic tabs first; only the two chart-specific paths are then
		/// forwarded to the chart control, and other paths are left to the base alone.
		/// </summary>
		public override void SetActiveTab(TabPath tabPath)
		{
			//first check base control for generic tabs
			base.SetActiveTab(tabPath);
			//then check special chart tabs
			if (tabPath == TabPath.ChartData)
				this.chartControl1.SetActiveTab(TabPath.ChartData);
			else if (tabPath == TabPath.ChartPresentation)
				this.chartControl1.SetActiveTab(TabPath.ChartPresentation);
		}
		#endregion

		#region AdjustFormatTabsVisibility
		/// <summary>
		/// Layer types other than City, Tag and Table fall through all three checks, so their
		/// format tabs keep whatever visibility they already had.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			if (this._mapLayer.Layer.Type == LayerType.City)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Font, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
			}
			if (this._mapLayer.Layer.Type == LayerType.Tag)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Font, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
			}
			if (this._mapLayer.Layer.Type == LayerType.Table)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
			}
		}
		#endregion

		#region Handle_ultraTabPageControl1_SizeChanged
		private void handle_ultraTabPageControl1_SizeChanged(object sender, EventArgs e)
		{
            // Copies the page size to the chart control because the chart control is not docked
            // here.
            chartControl1.Size = this.utpcData.Size;
		}
		#endregion

        #region handle toolbar legend settings
        private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
        {
            // Opens the base class's legend settings for the layer stored by Init.
            base.ShowLegendSettings(_mapLayer);
        }
        #endregion
	}
}
