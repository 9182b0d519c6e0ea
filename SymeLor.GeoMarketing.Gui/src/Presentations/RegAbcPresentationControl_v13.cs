using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Colored area presentation control, with areas colored by ABC categories
	/// </summary>
	internal class RegAbcPresentationControl_v13 : PresentationBaseControl_v13
	{
		private IContainer components;

		private UltraTabControl ultraTabControl1;
		private UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private UltraTabPageControl ultraTabPageControl1;
		private RegABCPresentationControl regABCPresentationControl1;

		#region Constructor and initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="RegAbcPresentationControl_v13"/> class.
		/// </summary>
		public RegAbcPresentationControl_v13()
		{
			InitializeComponent();

			// When no GuiManager instance exists, setup stops after InitializeComponent and the
			// tabs and handlers are left unconfigured.
			if (GuiManager.Instance == null)
				return;

			// Init page tab in the main tab control
			ultraTabControl1.Tabs["Data"].Text = "";
			// This control is labelled and drawn as the AbcLimited presentation type, and that
			// same type is applied in SetPresentationToMapLayer.
			ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data",
				GuiTools.GetPresentationString(LayerPresentationType.AbcLimited));
			ultraTabControl1.Tabs["Data"].Appearance.Image =
				GuiTools.GetPresentationImage(LayerPresentationType.AbcLimited);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = VAlign.Middle;

			ultraTabControl1.SelectedTabChanged += handle_ultraTabControl1_SelectedTabChanged;

			regABCPresentationControl1.Toolbar.LegendSettingsClicked += handle_PresentationToolbar_ShowLegendSettingsClicked;

			HelpTopic = "regionale_abc-analyse.htm";

			// Initialize the merged format tabs:
			InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		/// <summary>
		/// Initializes the presentation
		/// 
		/// </summary>
		/// <param name="mapLayer"></param>
		/// <param name="showErrorMessage"></param>
		/// <returns></returns>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Unlike the radial control, this one does not size itself here or on Load; its height
			// comes from the designer layout.
			bool success = regABCPresentationControl1.Init(mapLayer, showErrorMessage);
			regABCPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;
			return success;
		}

		/// <summary>
		/// Gets the intialization error message.
		/// 
		/// </summary>
		public override string InitializationErrorMessage
		{
			get { return regABCPresentationControl1.InitializationErrorMessage; }
		}

		#endregion

		#region Presentation and format internal methods

		/// <summary>
		/// Set presentation information to the current map layer, and type.
		/// 
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			MapLayer mapLayer = regABCPresentationControl1.MapLayer;

			mapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				AbcLimitedPresentationDescription ad = regABCPresentationControl1.PresentationDescription;
				// Ranges are made contiguous in place before the description is given to the
				// layer.
				checkRanges(ad);
				mapLayer.Presentations.AbcLimited.Initialize(ad, regABCPresentationControl1.SizingInfo);

				// Update the list of ABC Limited presentation descriptions within the dialog manager
				DialogManager.Instance.AddAbcLimitedPresentationDescription(mapLayer.Layer.Key,
																			ad.ColumnKey,
																			ad);

				// Make sure that the dirty checker still can find changes made to the presentation...
				DirtyChecker.SetInitialData(mapLayer, ad, regABCPresentationControl1.SizingInfo);

				mapLayer.Presentations.AbcLimited.Activate();
				mapLayer.Map.Layout.CommitTransaction();
			}
			catch (Exception e)
			{
				// The exception is handled here rather than rethrown.
				mapLayer.Map.Layout.RollbackTransaction();

				GuiTools.HandleUnexpectedException(this, e);
			}
		}

		/// <summary>
		/// Gets a boolean whether the given format types is visible in this presentation
		/// Returns true if the given format type is visible in this presentations, otherwise
		/// returns false.
		/// </summary>
		/// <param name="formatType"></param>
		/// <returns></returns>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Keep in step with AdjustFormatTabsVisibility; only geographic and point layers allow
			// any format type.
			if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Geographic)
			{
				if (formatType == FormatType.Fill || formatType == FormatType.Shadow)
					return true;
				else
					return false;
			}
			else if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				if (formatType == FormatType.Shadow)
					return true;
				else
					return false;
			}
			return false;
		}	

		/// <summary>
		/// Update presentation, format info and filter information after columns in the underlying 
		/// layer has changed.
		/// 
		/// </summary>
		/// <param name="layer"></param>
		/// <param name="column"></param>
		/// <param name="changes"></param>
		/// <returns></returns>
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return regABCPresentationControl1.UpdateAfterColumnsChanged(layer);
		}


		/// <summary>
		/// Updates the map layer data accordingly
		/// 
		/// </summary>
		/// <param name="mapLayer">Map layer that have got a new layer filter</param>
		/// <returns></returns>
		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return regABCPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		/// <summary>
		/// Updates the map layer data accordingly
		/// </summary>
		/// <param name="layer"></param>
		/// <returns></returns>
		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			return regABCPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
		}

		/// <summary>
		/// Gets a boolean whether any textbox controls in this control, or sub-controls,
		/// currently has focus. If the call returns true, key handlers for keyboard shortcut
		/// targeted towards the map should not be triggered.
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool HasAnyTextboxFocus()
		{
			return regABCPresentationControl1.HasAnyTextboxFocus();
		}

		/// <summary>
		/// Adjust which tabs are visible depending on the type of layer
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// Layer types other than geographic and points leave the tab visibility unchanged.
			if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Geographic)
			{
				// Allow regions and bubbles:
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
				return;
			}
			else if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				// Allow bubbles
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Symbol, false);
				formatControl.SetTabVisible(FormatType.Shadow, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
				return;
			}
		}

		#endregion 

		#region Private methods

		/// <summary>
		/// Checks the integrity of the received ranges
		/// </summary>
		/// <param name="ad"></param>
		private void checkRanges(AbcLimitedPresentationDescription ad)
		{
			// check and update ranges to match
			if (ad.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowHiHi ||
				ad.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowLowHi)
			{
				// Each high bound is set from the next range's low bound, and the last high is
				// kept. For example, lows 0, 5, 9 give highs 5, 9 and the original last high.
				for (int i = 0; i < ad.Ranges.Length - 1; i++)
					ad.Ranges[i].HighValue = ad.Ranges[i + 1].LowValue;
			}
			else if (ad.RangeBoundsMode == RangeBoundsMode.AdaptableToData_LowHiLow ||
					 ad.RangeBoundsMode == RangeBoundsMode.AdaptableToData_HiLowLow)
			{
				// Each low bound is set from the previous range's high bound, and the first low is
				// kept. Arrays with one range or none are left untouched.
				for (int i = 1; i < ad.Ranges.Length; i++)
					ad.Ranges[i].LowValue = ad.Ranges[i - 1].HighValue;
			}
		}

		#endregion

		#region Event handlers

		private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
		{
			if (e.Tab == null)
				return;

			if (e.Tab.Key == "Data")
				regABCPresentationControl1.UpdateDirtyState();
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				if (_attachedSettingsControl != null)
					_attachedSettingsControl.UpdateDirtyState();
			}
			else
			{
				// Tabs other than Data or Settings are treated as merged format tabs.
				if (AttachedFormatControl != null)
					AttachedFormatControl.UpdateDirtyState();
			}
		}

		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
		{
			base.ShowLegendSettings(regABCPresentationControl1.MapLayer);
		}

		#endregion

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// 
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// 
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegAbcPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.regABCPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.RegABCPresentationControl();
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
			this.ultraTabPageControl1.Controls.Add(this.regABCPresentationControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// regABCPresentationControl1
			// 
			resources.ApplyResources(this.regABCPresentationControl1, "regABCPresentationControl1");
			this.regABCPresentationControl1.Name = "regABCPresentationControl1";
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
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2007Ribbon;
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
			// RegAbcPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "RegAbcPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
