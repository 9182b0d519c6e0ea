/*
 * Edits a map layer's dot-density presentation in three tabs: a data tab holding
 * dotDensityControl1, a legend tab holding dotDesityLegendControl1, and an empty format page. Init
 * hands the map layer to the data control, which holds the presentation description, and the two
 * LegendChanged handlers copy the legend fields between that description and the legend tab in
 * each direction. SetPresentationToMapLayer takes the description, overlays the legend tab's
 * values and applies it to the layer inside one layout transaction. Format types are offered only
 * for area tag layers.
 */
using System;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	internal class DotDensityPresentationControl_v13 : SymeLor.GeoMarketing.Gui.Presentations.Version13.PresentationBaseControl_v13
	{
		#region methods

		/// <summary>
		/// The keys "Data" and "Format" passed to InitTabControlParams must match the keys given to
		/// ultraTab1 and ultraTab3 in InitializeComponent, and the page passed with them is the
		/// format tab's page.
		/// </summary>
		public DotDensityPresentationControl_v13()
		{
			this.InitializeComponent();
            // Subscribing only after InitializeComponent means the designer's initial legend
            // values cannot reach these handlers; initLegend dereferences MapLayer, which stays
            // null until Init.
            dotDesityLegendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);
            dotDensityControl1.LegendChanged += new EventHandler(dotDensityControl1_LegendChanged);
            this.HelpTopic = "punktdichte.htm";

			this.InitTabControlParams(ultraTabPageControl3, ultraTabControl1, "Data", "Format");
            _standardSize = new System.Drawing.Size(280, 260);
        }

		#endregion
		#region presentation overrides

		/// <summary>
		/// The layer must be set before init runs, because init works on it; when the result is
		/// false, callers can read the reason from InitializationErrorMessage, which also comes
		/// from the data control.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			this.dotDensityControl1.MapLayer = mapLayer;
			bool ret = this.dotDensityControl1.init(showErrorMessage);
			return ret;
		}
		public override string InitializationErrorMessage
		{
			get { return this.dotDensityControl1.InitializationErrorMessage; }
		}

		public override void SetPresentationToMapLayer()
		{
			// The outer catch also receives the exception rethrown after a rollback, so every
			// failure here is reported through HandleUnexpectedException instead of reaching the
			// caller.
			try
			{
				// bug workaround: make sure numericUpDown's NumericValue is updated, and the corresponding event has been handled.
				dotDensityControl1.WorkAroundNumericUpDownEventBug();

				// get the presentation settings from the gui controls
				DotDensityPresentationDescription presDescr = dotDensityControl1.DotDensityPresentationDescription;

				// legend
                presDescr.LegendItemString = this.dotDesityLegendControl1.LegendText;
                presDescr.LegendItemStringFont = this.dotDesityLegendControl1.LegendTextFont;
                presDescr.LegendSubtitle = this.dotDesityLegendControl1.SubTitle;
                presDescr.LegendSubtitleFont = this.dotDesityLegendControl1.SubTitleFont;
                presDescr.LegendTitle = this.dotDesityLegendControl1.Title;
                presDescr.LegendTitleFont = this.dotDesityLegendControl1.TitleFont;
                presDescr.UseDefaultLegendText = this.dotDesityLegendControl1.UseStandardText;

				// the command used for undo/redo
				this.dotDensityControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				// Initialize comes before Activate so the presentation is made visible with the
				// new settings already applied, and all steps up to the commit form one undo step.
				try
				{
					// initialize the presentation with the current control data
					this.dotDensityControl1.MapLayer.Presentations.DotDensity.Initialize(presDescr);

					// make this column+presentation available as a default in the format window
					DialogManager.Instance.AddDotDensityPresentationDescription(
						this.dotDensityControl1.MapLayer.Layer.Key, presDescr.ColumnKey, presDescr);

					// make the presentation visible
					this.dotDensityControl1.MapLayer.Presentations.DotDensity.Activate();

					// apply the legend flag from the legend tabpage
					this.dotDensityControl1.MapLayer.IsLegendVisible = this.dotDesityLegendControl1.ShowLegend;

					// Committing comes after the legend flag is set, so that flag is part of the
					// same undo step.
					this.dotDensityControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// Rolling back discards the partial changes before the exception is passed on
					// to the outer handler.
					this.dotDensityControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Returns true only for HtmlTag, ExcelTag or SpssTag on an area tag layer; for example,
		/// ConstantValue on a tag layer gives false, and every type on any other layer type gives
		/// false.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if (this.dotDensityControl1.MapLayer.Layer.Type == LayerType.AreaTagLayer)
			{
				if (formatType == FormatType.HtmlTag 
                    || formatType == FormatType.ExcelTag 
                    || formatType == FormatType.SpssTag)
					return true;
				else
					return false;
			}
			else
				// constant and color-coding have no meaning here
				return false;
		}
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            // Only the layer is passed on; the changed column and the change details are ignored.
            return this.dotDensityControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            // True when a text box on either the data tab or the legend tab has focus.
            return dotDensityControl1.HasAnyTextboxFocus() 
                || dotDesityLegendControl1.HasAnyTextboxFocus();
        }

		#endregion
		#region utilities

		/// <summary>
		/// Only area tag layers change tab visibility here, with the same three tabs that
		/// IsFormatTypeVisible accepts; for other layer types every tab keeps its current state.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			// show and hide the individual tabs
			if (this.dotDensityControl1.MapLayer.Layer.Type == LayerType.AreaTagLayer)
			{
				formatControl.SetTabVisible(FormatType.HtmlTag, true);
				formatControl.SetTabVisible(FormatType.ExcelTag, true);
				formatControl.SetTabVisible(FormatType.ConstantValue, false);	// never for tag layer
				formatControl.SetTabVisible(FormatType.SpssTag, true);				formatControl.SetTabVisible(FormatType.OepsTag, false);			}
		}

		/// <summary>
		/// Fills the legend tab from the description, doing the reverse of
		/// legendControl1_LegendChanged.
		/// </summary>
		private void initLegend()
		{
			DotDensityPresentationDescription presDescr = dotDensityControl1.DotDensityPresentationDescription;

			// legend visibility
			{
				bool show = false;

				// The legend is always shown while the thematic legend presentation is active;
				// otherwise the layer's own legend flag decides.
				if (dotDensityControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.ThematicLegendPresentation)
				{
					show = true;
				}
				else
				{
					// use the legend visibility of the map layer
					show = dotDensityControl1.MapLayer.IsLegendVisible;
				}
				dotDesityLegendControl1.ShowLegend = show;
			}

			dotDesityLegendControl1.Title = presDescr.LegendTitle;
            dotDesityLegendControl1.TitleFont = presDescr.LegendTitleFont;
            dotDesityLegendControl1.SubTitle = presDescr.LegendSubtitle;
            dotDesityLegendControl1.SubTitleFont = presDescr.LegendSubtitleFont;
            dotDesityLegendControl1.LegendTextFont = presDescr.LegendItemStringFont;
            dotDesityLegendControl1.LegendText = presDescr.LegendItemString;
            dotDesityLegendControl1.UseStandardText = presDescr.UseDefaultLegendText;

		}
		#endregion
		#region event handlers

		/// <summary>
		/// Copies every legend field from the legend tab into the description.
		/// </summary>
		private void legendControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				// update the value of the presentation description from the given first.
				DotDensityPresentationDescription presDescr = dotDensityControl1.DotDensityPresentationDescription;
				presDescr.LegendTitle = dotDesityLegendControl1.Title;
				presDescr.LegendSubtitle = dotDesityLegendControl1.SubTitle;
				presDescr.LegendTitleFont = dotDesityLegendControl1.TitleFont;
				presDescr.LegendSubtitleFont = dotDesityLegendControl1.SubTitleFont;
				presDescr.LegendItemStringFont = dotDesityLegendControl1.LegendTextFont;
				presDescr.LegendItemString = dotDesityLegendControl1.LegendText;
				presDescr.UseDefaultLegendText = dotDesityLegendControl1.UseStandardText;
				// Assigning the description back through the setter is how the data control
				// receives the edited values.
				dotDensityControl1.DotDensityPresentationDescription = presDescr;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Refreshes the legend tab whenever the data control reports a change to its legend.
		/// </summary>
		private void dotDensityControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				initLegend();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		#endregion

		#region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components is null-checked because it is only set if the designer adds container
				// components.
				if(components != null)
					components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DotDensityPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.dotDensityControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.DotDensityControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.dotDesityLegendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.DotDensityLegendControl();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            this.ultraTabPageControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.dotDensityControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // dotDensityControl1
            // 
            resources.ApplyResources(this.dotDensityControl1, "dotDensityControl1");
            this.dotDensityControl1.MapLayer = null;
            this.dotDensityControl1.MinimumSize = new System.Drawing.Size(241, 216);
            this.dotDensityControl1.Name = "dotDensityControl1";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.dotDesityLegendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // dotDesityLegendControl1
            // 
            resources.ApplyResources(this.dotDesityLegendControl1, "dotDesityLegendControl1");
            this.dotDesityLegendControl1.LegendText = "1 # entspricht 10 Einheiten";
            this.dotDesityLegendControl1.Name = "dotDesityLegendControl1";
            this.dotDesityLegendControl1.ShowLegend = false;
            this.dotDesityLegendControl1.SubTitle = "Ein Untertitel";
            this.dotDesityLegendControl1.Title = "Ein Titel";
            this.dotDesityLegendControl1.UseStandardText = true;
            // 
            // ultraTabPageControl3
            // 
            resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
            this.ultraTabPageControl3.Name = "ultraTabPageControl3";
            // 
            // ultraTabControl1
            // 
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            resources.ApplyResources(appearance1, "appearance1");
            appearance1.ForceApplyResources = "FontData|";
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Semitransparent;
            resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
            resources.ApplyResources(appearance2, "appearance2");
            appearance2.ForceApplyResources = "FontData|";
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            ultraTab2.Key = "Legend";
            ultraTab2.TabPage = this.ultraTabPageControl2;
            resources.ApplyResources(ultraTab2, "ultraTab2");
            ultraTab2.ForceApplyResources = "";
            ultraTab3.Key = "Format";
            ultraTab3.TabPage = this.ultraTabPageControl3;
            resources.ApplyResources(ultraTab3, "ultraTab3");
            ultraTab3.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3});
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // DotDensityPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "DotDensityPresentationControl_v13";
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

        /// <summary>
        /// Container for designer components, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		/// <summary>
		/// Holds the map layer and the presentation description that the rest of this control reads
		/// and writes.
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Presentations.Version13.DotDensityControl dotDensityControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
        private SymeLor.GeoMarketing.Gui.Presentations.Version13.DotDensityLegendControl dotDesityLegendControl1;
		/// <summary>
		/// Page of the "Format" tab, handed to InitTabControlParams in the constructor.
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		#endregion
	}
}
