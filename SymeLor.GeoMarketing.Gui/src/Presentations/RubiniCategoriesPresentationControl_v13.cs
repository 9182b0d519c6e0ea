using System;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Panel for category-based presentation. It passes every base-class call on to the single
	/// child control on the "Data" tab, which holds the map layer and the description.
	/// </summary>
	internal class RubiniCategoriesPresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private SymeLor.GeoMarketing.Gui.Presentations.RubiniCharPresentationControl rubiniCharPresentationControl1;
	
		/// <summary>
		/// Constructor
		/// </summary>
		public RubiniCategoriesPresentationControl_v13()
		{
			// Required for Visual C# Form support
			InitializeComponent();

			// this is only for the IDE
			if (GuiManager.Instance == null) 
				return;

			// adapt caption of different tabs
			this.ultraTabControl1.Tabs["Data"].Text = "";
			// The caption was cleared above, so the tab is identified only by its image and its
			// tooltip.
			this.ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(Api.LayerPresentationType.RubiniCategories));
			this.ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(Api.LayerPresentationType.RubiniCategories);
			this.ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
			this.ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;

			// event handling
			this.ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(this.handle_ultraTabControl1_SelectedTabChanged);
			rubiniCharPresentationControl1.Toolbar.LegendSettingsClicked += new EventHandler(this.handle_PresentationToolbar_ShowLegendSettingsClicked);
			rubiniCharPresentationControl1.AskForMatching += new EventHandler(this.handle_rubiniCharPresentationControl1_AskForMatching);

			HelpTopic = "baeume_nach_merkmalen.htm";

			// This must run after the "Data" tab has been set up, because the format tabs are
			// merged into the same tab control next to the "Data" tab.
			this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
		}

		// ----------------------------------------------
		// ----------------------------------------------
		// PresentationBaseControl functions

		/// <summary>
		/// Initializes the control according to the map layer.
		/// </summary>
		public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
		{
			bool success = rubiniCharPresentationControl1.Init(mapLayer, showErrorMessage);
			// The legend settings button is hidden while full screen is active. It is re-evaluated
			// on every Init, so it reflects the state at the time the layer is loaded.
			rubiniCharPresentationControl1.Toolbar.ButtonVisible_LegendSettings = (FullScreenManager.IsFullScreenActive == false);
			return success;
		}

		/// <summary>
		/// All messages which may have appeared when initializing the user controls.
		/// </summary>
		public override string InitializationErrorMessage
		{
			get
			{
				return rubiniCharPresentationControl1.InitializationErrorMessage;
			}
		}

		/// <summary>
		/// Puts the presentation into the maplayer which is given with the Init property.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			SymeLor.GeoMarketing.Api.MapLayer mapLayer = rubiniCharPresentationControl1.MapLayer;

			// All changes to the map layout below are grouped in one named transaction.
			mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				SymeLor.GeoMarketing.Api.RubiniCharacteristicsPresentationDescription presDesc = rubiniCharPresentationControl1.PresentationDescription;
				mapLayer.Presentations.RubiniCharacteristics.Initialize(presDesc, rubiniCharPresentationControl1.SizingInfo);
				// The description is stored under the map layer key, the location layer key and
				// both group column keys, so all four must be final before this call.
				DialogManager.Instance.AddRubiniCharacteristicsPresentationDescription(mapLayer.Layer.Key, presDesc.LocationLayerKey, presDesc.LocationGroupColumnKey, presDesc.GroupColumnKey, presDesc);

				// save to dirty checker
				GeoMarketing.Gui.Presentations.CommonControls.DirtyChecker.SetInitialData(mapLayer, presDesc, rubiniCharPresentationControl1.SizingInfo);
				
				// Activation comes last, after the presentation is initialized and registered. If
				// any earlier step throws, the presentation is not activated.
				mapLayer.Presentations.RubiniCharacteristics.Activate();
				mapLayer.Map.Layout.CommitTransaction();
			}
			catch (Exception ex)
			{
				mapLayer.Map.Layout.RollbackTransaction();
				// The exception is reported here and not rethrown, so callers are not told that
				// applying the presentation failed.
				GuiTools.HandleUnexpectedException(this, ex);
			}
			return;
		}
		/// <summary>
		/// Tells you whether this presentationcontrol uses parts of the data tab or not.
		/// </summary>
		public override bool IsFormatTypeVisible(Api.FormatType formatType)
		{
			// The returned set must match the tabs that AdjustFormatTabsVisibility shows for the
			// same layer type. Any other layer type uses no format tab at all.
			if (rubiniCharPresentationControl1.MapLayer.Layer.Type == Api.LayerType.MapData) 
			{
				return (formatType == Api.FormatType.Fill || formatType == Api.FormatType.Pen || formatType == Api.FormatType.Font);
			}
			if (rubiniCharPresentationControl1.MapLayer.Layer.Type == Api.LayerType.SymbolData)
			{
				return ( formatType == Api.FormatType.Symbol || formatType == Api.FormatType.Font );
			}
			return false;
		}

		/// <summary>
		/// Is called from anywhere when columns within a map-layer or its location-layer changed.
		/// Practically called only after calculation process.
		/// </summary>
		public override bool UpdateAfterColumnsChanged(Api.Layer layer, Api.Column column, Api.ColumnChangeEventInfo[] changes)
		{			
			// Column changes are handled when they belong to the map layer itself or to the
			// location layer named in the current description. Changes to any other layer return
			// true so the callback stays registered.
			if (layer.Key != rubiniCharPresentationControl1.MapLayer.Layer.Key 
				&& layer.Key != this.rubiniCharPresentationControl1.PresentationDescription.LocationLayerKey) 
				return true;

			return rubiniCharPresentationControl1.UpdateAfterColumnsChanged();
		}

		/// <summary>
		/// Is called after e.g. the sizing has changed anywhere in the map this maplayer resides.
		/// </summary>
		/// <returns>
		/// False, if something went wrong and we do not want to be called back. 
		/// Otherwise returns true.
		/// </returns>
		public override bool UpdateAfterMapContentChanged(Api.Map map)
		{
			// A change on another map is ignored. True is still returned, because false would mean
			// this control no longer wants to be called back.
			if (map.Equals(rubiniCharPresentationControl1.MapLayer.Map) == false) 
				return true;
			return this.rubiniCharPresentationControl1.UpdateAfterMapContentChanged();
		}

		/// <summary>
		/// Is called after the filter on the given layer has changed.
		/// </summary>
		public override bool UpdateAfterMaplayerFilterChanged(Api.MapLayer mapLayer)
		{
			return rubiniCharPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		/// <summary>
		/// Is called after the layers content (i.e. its objects) changed e.g. after importing some data
		/// from disk or from item.
		/// </summary>
		public override bool UpdateAfterLayerContentChanged(Api.Layer layer)
		{
			return rubiniCharPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
		}

		/// <summary>
		/// Is called after the project content has changed e.g. after reloading of a project.
		/// </summary>
		public override bool UpdateAfterProjectContentChanged()
		{
			return rubiniCharPresentationControl1.UpdateAfterProjectContentChanged();
		}

		/// <summary>
		/// Determines whether the control itself or one of the controls it contains has the focus
		/// </summary>
		public override bool HasAnyTextboxFocus()
		{
			return rubiniCharPresentationControl1.HasAnyTextboxFocus();
		}

		// ----------------------------------------------
		// End of PresentationBaseControl functions


		// ----------------------------------------------
		// ----------------------------------------------
		// Virtual callbacks for PresentationBaseControl
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// For layer types other than map data and symbol data, no tab visibility is changed,
			// so the tabs keep their previous state.
			if (rubiniCharPresentationControl1.MapLayer.Layer.Type == Api.LayerType.MapData) 
			{
				formatControl.SetTabVisible(Api.FormatType.Fill, true);
				formatControl.SetTabVisible(Api.FormatType.Pen, true);
				formatControl.SetTabVisible(Api.FormatType.Symbol, false);
				formatControl.SetTabVisible(Api.FormatType.Font, true);
				formatControl.SetTabVisible(Api.FormatType.Pen, false);
			} 
			else if (rubiniCharPresentationControl1.MapLayer.Layer.Type == Api.LayerType.SymbolData)
			{
				formatControl.SetTabVisible(Api.FormatType.Fill, false);
				formatControl.SetTabVisible(Api.FormatType.Pen, false);
				formatControl.SetTabVisible(Api.FormatType.Symbol, true);
				formatControl.SetTabVisible(Api.FormatType.Font, true);
				formatControl.SetTabVisible(Api.FormatType.Pen, false);
			}
		}
		// ----------------------------------------------
		// End of virtual callbacks for PresentationBaseControl


		// ---------------------------------------------------
		// ---------------------------------------------------
		// callbacks to handle the event which occur 
		// in the user controls

		/// <summary>
		/// Event handler when a tab is selected for master control to
		/// decide what content to show.
		/// </summary>
		private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
		{
			if (e.Tab == null) return;
			// Only the page that has just been selected refreshes its dirty state. Every tab key
			// other than "Data" and the settings key is treated as a merged format tab.
			if (e.Tab.Key == "Data")
			{
				rubiniCharPresentationControl1.UpdateDirtyState();
			} 
			else if (e.Tab.Key == PresentationBaseControl_v13.TAB_KEY_SETTINGS)
			{
				if (this._attachedSettingsControl != null)
					this._attachedSettingsControl.UpdateDirtyState();
			}
			else 
			{
				if (this.AttachedFormatControl != null)
					this.AttachedFormatControl.UpdateDirtyState();
			}
		}

		/// <summary>
		/// Event handler when 'legend-settings' is clicked in presentation toolbar
		/// </summary>
		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, System.EventArgs e)
		{
			ShowLegendSettings(rubiniCharPresentationControl1.MapLayer);
		}

		/// <summary>
		/// Event handler when the data control asks for the matching ('...'): the matching dialog
		/// chooses the location layer and the group columns of both layers for the description.
		/// </summary>
		private void handle_rubiniCharPresentationControl1_AskForMatching(object sender, EventArgs e)
		{
			try
			{
				Api.MapLayer mapLayer = rubiniCharPresentationControl1.MapLayer;
				Api.RubiniCharacteristicsPresentationDescription pd = rubiniCharPresentationControl1.PresentationDescription;
				using (CommonControls.frmLocationMatch frm = new CommonControls.frmLocationMatch())
				{
					frm.LocationMatchControl.Init(mapLayer, mapLayer.Map.Project.Layers[pd.LocationLayerKey], pd.GroupColumnKey, pd.LocationGroupColumnKey, true);
					if (frm.ShowDialog(GuiManager.Instance.MainForm) != System.Windows.Forms.DialogResult.OK)
						return;
					pd.LocationLayerKey = frm.LocationMatchControl.LocationLayer.Key;
					pd.LocationGroupColumnKey = frm.LocationMatchControl.LocationMatchColumn.Key;
					// the values are those of the object layer's group column
					if (frm.LocationMatchControl.WorkLayerMatchColumn.Key != pd.GroupColumnKey)
					{
						pd.GroupColumnKey = frm.LocationMatchControl.WorkLayerMatchColumn.Key;
						pd.Values = new object[0];
					}
				}
				rubiniCharPresentationControl1.RubiniCharacteristicsPresentationDescription = pd;
				rubiniCharPresentationControl1.RereadDescription();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		// ----------------------------------------------
		// ----------------------------------------------
		// Initialization code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RubiniCategoriesPresentationControl_v13));
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.rubiniCharPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RubiniCharPresentationControl();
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
			this.ultraTabPageControl1.Controls.Add(this.rubiniCharPresentationControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// rubiniCharPresentationControl1
			// 
			resources.ApplyResources(this.rubiniCharPresentationControl1, "rubiniCharPresentationControl1");
			this.rubiniCharPresentationControl1.Name = "rubiniCharPresentationControl1";
			// 
			// ultraTabControl1
			// 
			appearance3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(246)), ((System.Byte)(250)), ((System.Byte)(254)));
			appearance3.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(226)), ((System.Byte)(230)), ((System.Byte)(234)));
			appearance3.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			this.ultraTabControl1.Appearance = appearance3;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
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
			// RubiniCategoriesPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(246)), ((System.Byte)(250)), ((System.Byte)(254)));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "RubiniCategoriesPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
