/*
 * Wraps a PortfolioPresentationControl in a one-tab Infragistics tab control and forwards the
 * presentation-control members to it. The constructor builds the designer layout and makes the
 * "Data" tab icon-only when a GuiManager instance exists. It then wires the tab-change and
 * legend-settings events and registers the tab with the base class for merged format tabs. Members
 * that read the layer type or MapLayer need the inner control to hold a map layer, which Init
 * hands to it. SetPresentationToMapLayer pushes the edited description into the layer's portfolio
 * presentation inside a layout transaction.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;

#endregion

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	internal class SymbolPortfolioPresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private PortfolioPresentationControl portfolioPresentationControl1;

		/// <summary>
		///  Initializes a new instance of the <see cref="SymbolPortfolioPresentationControl_v13"/> class.
		/// </summary>
		public SymbolPortfolioPresentationControl_v13()
		{
			InitializeComponent();

			// Styling runs only when a GuiManager instance exists; otherwise the tab keeps the
			// text and appearance applied from the designer resources.
			if (GuiManager.Instance != null)
			{
				// no text in the tab, only icons
				ultraTabControl1.Tabs["Data"].Text = "";
				// set tool tips
				ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.SymbolPortfolio));
				// get the icons
				ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.SymbolPortfolio);
				ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
				ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
			}

			// These handlers, the help topic and the merged-tab setup sit outside the GuiManager
			// check, so they are set up even when the styling above is skipped.
			ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
			portfolioPresentationControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
			HelpTopic = "Symbol_Portfolio.htm";

			// The key passed here must match the tab key set in InitializeComponent.
			InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// The result is returned unchanged, but the legend-settings button below is updated
			// whether or not Init succeeded.
			bool ok = portfolioPresentationControl1.Init(mapLayer, true, showErrorMessage);

			// toolbar buttons must be disabled in case of full screen
			portfolioPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

			return ok;
		}

		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return portfolioPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return portfolioPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		public override string InitializationErrorMessage
		{
			get
			{
				return portfolioPresentationControl1.InitializationErrorMessage;
			}
		}

		/// <summary>
		/// Sets the presentation to the map layer of this control.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			// The layout is read before the try block, so an exception while reading it is neither
			// rolled back nor passed to HandleUnexpectedException.
			Layout layout = portfolioPresentationControl1.MapLayer.Map.Layout;

			layout.StartTransaction("TA_MapLayer_SetPresentation");

			try
			{
				// The description is read once and the same object is handed both to the layer's
				// presentation and to the DialogManager, keyed by layer key and the x and y column
				// keys.
				PortfolioPresentationDescription sd = portfolioPresentationControl1.PresentationDescription;

				// hand the description to the presentation object
				portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Initialize(sd, portfolioPresentationControl1.SizingInfo);

				// add data to the DialogManager
				DialogManager.Instance.AddSymbolPortfolioPresentationDescription(portfolioPresentationControl1.MapLayer.Layer.Key, sd.xColumnKey, sd.yColumnKey, sd);


				// make sure the presentation is active
				portfolioPresentationControl1.MapLayer.Presentations.SymbolPortfolio.Activate();
				// Commit runs only after Initialize, the DialogManager update and Activate have
				// all succeeded; an exception in any of them skips it.
				layout.CommitTransaction();
			}
			catch (Exception ex)
			{
				// Rollback comes before the error is reported, so the layout is restored before
				// the user sees the message.
				layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Defines whether the given format type tab is visible 
		/// </summary>
		/// <param name="formatType"></param>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Area layers show Fill, Pen and Symbol, Line layers show Pen and Symbol, and Point
			// layers show only Symbol; Font is never visible and any other layer type shows
			// nothing. These sets must stay in step with AdjustFormatTabsVisibility.
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				return ((formatType == FormatType.Fill) || (formatType == FormatType.Pen) || (formatType == FormatType.Symbol));
			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
			{
				return ((formatType == FormatType.Pen) || (formatType == FormatType.Symbol));
			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				return ((formatType == FormatType.Symbol));
			}
			else return false;
		}


        /// <summary>
        /// Determines whether any TextBox control on this control has the focus.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if any TextBox has the focus; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasAnyTextboxFocus()
        {
			return portfolioPresentationControl1.HasAnyTextboxFocus();
        }


		/// <summary>
		/// Adjusts the format tabs visibility.
		/// </summary>
		/// <param name="formatControl">The format control.</param>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// Each branch sets all five format types explicitly. For a layer type other than Area,
			// Line or Point, no tab is changed and the format control keeps its previous
			// visibility.
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);

			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, false);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
		}
		
		/// <summary>
		/// Handles the ultraTabControl1 SelectedTabChanged event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs"/> instance containing the event data.</param>
		private void handle_ultraTabControl1_SelectedTabChanged(object sender, Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventArgs e)
		{
			// A null tab ends the handler without refreshing any dirty state.
			if (e.Tab == null) return; // should not happen

			// The key decides whose dirty state is refreshed: "Data" uses the inner control, the
			// settings key uses the attached settings control, and any other key counts as a
			// format tab.
			if (e.Tab.Key == "Data")
			{
				portfolioPresentationControl1.UpdateDirtyState();
			}
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				if (_attachedSettingsControl != null)
				{
					_attachedSettingsControl.UpdateDirtyState();
				}
			}
			else
			{
				if (AttachedFormatControl != null)
				{
					AttachedFormatControl.UpdateDirtyState();
				}
			}
		}

		/// <summary>
		/// Handles the ShowLegendSettingsClicked event of the PresentationToolbar control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
		{
			// The legend settings open for the map layer held by the inner control.
			base.ShowLegendSettings(portfolioPresentationControl1.MapLayer);
		}
		

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the base class disposes child
			// controls.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolPortfolioPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.portfolioPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.PortfolioPresentationControl();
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
			this.ultraTabPageControl1.Controls.Add(this.portfolioPresentationControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// portfolioPresentationControl1
			// 
			resources.ApplyResources(this.portfolioPresentationControl1, "portfolioPresentationControl1");
			this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
			// 
			// ultraTabControl1
			// 
			appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			this.ultraTabControl1.Appearance = appearance1;
			appearance3.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
			this.ultraTabControl1.ClientAreaAppearance = appearance3;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Office2010;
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
			// SymbolPortfolioPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "SymbolPortfolioPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
