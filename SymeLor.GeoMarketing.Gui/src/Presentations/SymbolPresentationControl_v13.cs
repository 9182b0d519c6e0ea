/*
 * Wraps a SymbolPresentationControl in a one-tab Infragistics tab control and forwards the
 * presentation-control members to it. Without a GuiManager instance, the constructor returns right
 * after building the layout, so tab styling, event wiring, help topic and merged format tabs are
 * all skipped. SetPresentationToMapLayer first aligns neighbouring range bounds with checkRanges.
 * Inside a layout transaction it then initializes the layer's symbol presentation, registers the
 * description with the DialogManager, records the initial state for the DirtyChecker and activates
 * the presentation. Format tab visibility follows the layer type, and changes to layer columns,
 * filter or content are passed through to the inner control.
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
	internal class SymbolPresentationControl_v13 : PresentationBaseControl_v13
	{
		private System.ComponentModel.IContainer components;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private SymbolPresentationControl symbolPresentationControl1;

		/// <summary>
		///  Initializes a new instance of the <see cref="SymbolPresentationControl_v13"/> class.
		/// </summary>
		public SymbolPresentationControl_v13()
		{
			InitializeComponent();

			// This early return skips every later statement. Without a GuiManager, tab changes and
			// legend clicks are not handled and no help topic is set.
			if (GuiManager.Instance == null)
				return;

			// no text in the tab, only icons
			ultraTabControl1.Tabs["Data"].Text = "";
			// set tool tips
			ultraTabControl1.Tabs["Data"].ToolTipText = GuiManager.StringTable.Get("TT_PresentationTab_Data", GuiTools.GetPresentationString(LayerPresentationType.Symbol));
			// get the icons
			ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Symbol);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = Infragistics.Win.HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = Infragistics.Win.VAlign.Middle;
			ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);
			symbolPresentationControl1.Toolbar.LegendSettingsClicked += new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);
			// HelpTopic is set only on the path that has a GuiManager instance.
			HelpTopic = "symbole_nach_klassen.htm";

			InitForMergedFormatTabs(ultraTabControl1, "Data");
		}

		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// The result is returned unchanged, but the legend-settings button below is updated
			// whether or not Init succeeded.
			bool ok = symbolPresentationControl1.Init(mapLayer, showErrorMessage);

			// toolbar buttons must be disabled in case of full screen
			symbolPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

			return ok;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				return symbolPresentationControl1.InitializationErrorMessage;
			}
		}

		public override void SetPresentationToMapLayer()
		{
			try
			{
				// checkRanges modifies this description in place before the transaction starts, so
				// a later rollback of the layout does not undo the adjusted range bounds.
				SimplePresentationDescription sd = symbolPresentationControl1.SymbolPresentationDescription;

				// correct ranges when necessary so that no white spaces exist
				MapLayer ml = symbolPresentationControl1.MapLayer;
				checkRanges(sd);

				// The transaction starts inside the outer try, so a failure here reaches
				// HandleUnexpectedException, but without a rollback.
				ml.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

				try
				{
					// hand the description to the presentation object
					ml.Presentations.Symbol.Initialize(sd, symbolPresentationControl1.SizingInfo);

					// add data to the DialogManager
					DialogManager.Instance.AddSymbolPresentationDescription(ml.Layer.Key, sd.ColumnKey, sd);

					// store initial status for DirtyChecker
					CommonControls.DirtyChecker.SetInitialData_Symbols(ml, sd, symbolPresentationControl1.SizingInfo);

					// make sure the presentation is active
					ml.Presentations.Symbol.Activate();
					// Commit runs only after Initialize, the DialogManager update, the
					// DirtyChecker snapshot and Activate have all succeeded.
					ml.Map.Layout.CommitTransaction();
				}
				catch
				{
					// The exception is rethrown to the outer handler.
					ml.Map.Layout.RollbackTransaction();
					// The rethrow comes after the rollback, so the layout is restored before the
					// outer handler reports the exception once.
					throw;
				}
			}
			catch (Exception ex)
			{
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
			if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				return ((formatType == FormatType.Fill) || (formatType == FormatType.Pen) || (formatType == FormatType.Symbol));
			}
			else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
			{
				return ((formatType == FormatType.Pen) || (formatType == FormatType.Symbol));
			}
			else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				return ((formatType == FormatType.Symbol));
			}
			else return false;
		}


		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return symbolPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return symbolPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			// Content changes are forwarded to the inner control's object-count update and return
			// its result.
			return symbolPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);       
		}

        /// <summary>
        /// Determines whether any TextBox control on this control has the focus.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if any TextBox has the focus; otherwise, <c>false</c>.
        /// </returns>
        public override bool HasAnyTextboxFocus()
        {
			return symbolPresentationControl1.HasAnyTextboxFocus();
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
			if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Area)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
			else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Line)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);

			}
			else if (symbolPresentationControl1.MapLayer.Layer.Type == LayerType.Point)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, false);
				formatControl.SetTabVisible(FormatType.Font, false);
				formatControl.SetTabVisible(FormatType.Symbol, true);
				formatControl.SetTabVisible(FormatType.Unknown, false);
			}
		}
		
		/// <summary>
		/// Changes maximum and minimum boundaries of ranges with respect to range overlapping.
		/// </summary>
		/// <param name="sd">The sd.</param>
		private void checkRanges(SimplePresentationDescription sd)
		{
			// change maximum
			if (sd.RangeBoundsMode == RangeBoundsMode.Maximum || sd.RangeBoundsMode == RangeBoundsMode.MaxInclusiveMinInclusive)
			{
				// In the Maximum and MaxInclusiveMinInclusive modes, each high bound except the
				// last is set to the next range's low bound. For example, ranges 0–10, 12–20 and
				// 25–30 become 0–12, 12–25 and 25–30. The loop stops one short of the end, so the
				// last high bound stays unchanged.
				for (int i = 0; i < sd.Ranges.Length - 1; i++)
				{
					sd.Ranges[i].HighValue = sd.Ranges[i + 1].LowValue;
				}
			}
			// change minimum
			else if (sd.RangeBoundsMode == RangeBoundsMode.GreaterEqualA || sd.RangeBoundsMode == RangeBoundsMode.GreaterA)
			{
				// In the GreaterEqualA and GreaterA modes, each low bound from the second range on
				// is set to the previous high bound. For example, ranges 0–10, 12–20 and 25–30
				// become 0–10, 10–20 and 20–30. Other modes change nothing, and arrays with fewer
				// than two ranges leave both loops unused.
				for (int i = 1; i < sd.Ranges.Length; i++)
				{
					sd.Ranges[i].LowValue = sd.Ranges[i - 1].HighValue;
				}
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
				symbolPresentationControl1.UpdateDirtyState();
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
			base.ShowLegendSettings(symbolPresentationControl1.MapLayer);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymbolPresentationControl_v13));
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.symbolPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.SymbolPresentationControl();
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
			this.ultraTabPageControl1.Controls.Add(this.symbolPresentationControl1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// symbolPresentationControl1
			// 
			resources.ApplyResources(this.symbolPresentationControl1, "symbolPresentationControl1");
			this.symbolPresentationControl1.Name = "symbolPresentationControl1";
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
			// SymbolPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
			this.Controls.Add(this.ultraTabControl1);
			this.Name = "SymbolPresentationControl_v13";
			this.ultraTabPageControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
