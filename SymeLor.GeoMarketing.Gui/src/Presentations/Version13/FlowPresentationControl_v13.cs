/*
 * Edits a flow presentation for a map layer on four tabs: location matching, data, legend and
 * format. Init checks the layer through the matching control and a numeric-column test. It then
 * hands the layer to the stream control and fills the legend from that control's description. The
 * StreamPresentationDescription is the shared state: the matching and legend handlers read it,
 * change keys, values or legend texts, and write it back. SetPresentationToMapLayer copies the
 * legend settings into it and applies it inside a layout transaction. Most members reach the layer
 * through the stream control's MapLayer, which the designer leaves null, so they rely on a prior
 * successful Init.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinChart;
using System.Drawing.Drawing2D;
using SymeLor.GeoMarketing.Reporting;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	/// <summary>
	/// The tab keys Locations, Data, Legend and Format are set in InitializeComponent, and the
	/// constructor refers to Data and Format by these keys, so renaming a key means changing both
	/// places.
	/// </summary>
	class FlowPresentationControl_v13 : PresentationBaseControl_v13
	{
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		/// <summary>
		/// Holds the presentation description that every handler below reads and writes back, and
		/// supplies the map layer used by most members.
		/// </summary>
		private StreamPresentationControl StreamPresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private CategoryLegendControl categoryLegendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl matchLocationControl1;
        /// <summary>
        /// Format tab page, empty at design time, which the constructor hands to the base class as
        /// the format tab.
        /// </summary>
        private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
		/// <summary>
		/// An empty string means this control's own checks found no problem.
		/// InitializationErrorMessage then falls back to the stream control's message.
		/// </summary>
		private string _initializationErrorMessage = "";
		private System.ComponentModel.IContainer components;

		public FlowPresentationControl_v13()
			: base()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Add any initialization after the InitializeComponent() call			
			categoryLegendControl1.LegendChanged += new EventHandler(categoryLegendControl1_LegendChanged);

			// When the stream control's description changes, the legend tab is rebuilt from it
			// through initLegend.
			StreamPresentationControl1.StreamPresentationDescriptionChanged += new EventHandler(starCharControl1_StarCharacteristicsPresentationDescriptionChanged);

			matchLocationControl1.MatchingChanged += new EventHandler(matchLocationControl1_MatchingChanged);
			// The stream control can ask for the matching to be reloaded from its description's
			// keys, which streamControl1_AskForMatching does.
			StreamPresentationControl1.AskForMatching += new EventHandler(streamControl1_AskForMatching);

			this.HelpTopic = "warenstromanalyse.htm";
            // Registers the format page and the keys of the Data and Format tabs with the base
            // class, which must match the keys given in InitializeComponent.
            InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");
			_standardSize = new Size(360, 360);
		}

        #region PresentationBaseControl_v13 members

		#region Public methods

		/// <summary>
		/// Initializes this control with the specified map layer.
		/// </summary>
		/// <param name="mapLayer">The map layer to be used.</param>
		/// <param name="showErrorMessage">if set to <c>true</c> show error messages, if they occur.</param>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Cleared first so that a message from an earlier failed Init is not reported after a
			// later call.
			_initializationErrorMessage = "";

			// The matching control must accept the layer before anything else is checked. If it
			// fails, the message reports that no point layer is present and only a hint is shown.
			if (!matchLocationControl1.Init(mapLayer))
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");

				if (showErrorMessage)
				{
					GuiMessages.ShowHint(_initializationErrorMessage);
				}

				return false;
			}

			// A layer with zero numeric columns is rejected before the stream control sees it,
			// with a message naming the layer.
			if (mapLayer.Layer.NumericColumnCount <= 0)
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoNumericColumnFound", mapLayer.Layer.Name);

				if (showErrorMessage)
				{
					MessageBox.Show(this,
						_initializationErrorMessage,
						GuiManager.StringTable.Get("NoNumericColumnFoundHeader"),
						MessageBoxButtons.OK);
				}

				return false;
			}

            // The legend is filled only when the stream control accepts the layer, because
            // initLegend reads that control's description and map layer.
            bool initSuccess = StreamPresentationControl1.init(mapLayer, showErrorMessage);

			if (initSuccess)
			{
				initLegend();
			}

			return initSuccess;
		}

		/// <summary>
		/// Gets the initialization error message.
		/// </summary>
		/// <value>The initialization error message.</value>
		public override string InitializationErrorMessage
		{
			get
			{
				// This control's own message takes precedence. When it is empty, the failure (if
				// any) came from the stream control, so its message is returned instead.
				if (_initializationErrorMessage != "")
				{
					return _initializationErrorMessage;
				}

                return StreamPresentationControl1.InitializationErrorMessage;
			}
		}

		/// <summary>
		/// Apply changes from GUI to map
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			try
			{
				FlowPresentationDescription starDesc = StreamPresentationControl1.StreamPresentationDescription;

				// Legend settings live on the legend tab until applied, so they are copied into
				// the description before it is used to initialize the layer's presentation.
				starDesc.LegendColumns = categoryLegendControl1.LegendColumnCount;
				starDesc.LegendSubtitle = categoryLegendControl1.SubTitle;
				starDesc.LegendTitle = categoryLegendControl1.Title;

				// Initialize, registration, activation and the legend visibility change are
				// grouped in one layout transaction so that a failure in any step can be rolled
				// back together.
				StreamPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

				try
				{
					StreamPresentationControl1.MapLayer.Presentations.Stream.Initialize(starDesc);
                    // Stores the description under the layer key plus the source layer, source
                    // column and location column keys from the matching.
                    DialogManager.Instance.AddStreamPresentationDescription(StreamPresentationControl1.MapLayer.Layer.Key, starDesc.SourceLayerKey, starDesc.SourceColumnKey, starDesc.LocationColumnKey, starDesc);

					StreamPresentationControl1.MapLayer.Presentations.Stream.Activate();

					StreamPresentationControl1.MapLayer.IsLegendVisible = categoryLegendControl1.ShowLegend;

					StreamPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// Rolls back the partial changes and rethrows, so the outer handler still
					// reports the exception. The method itself does not pass exceptions to its
					// caller.
					StreamPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Point layers offer line and watermark formats, geometry layers polygon and watermark
			// formats, and any other layer type offers none. This must agree with
			// AdjustFormatTabsVisibility.
			if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.PointLayer)
			{
				if (formatType == FormatType.LineFormat
					|| formatType == FormatType.WatermarkFormat)
				{
					return true;
				}

				return false;
			}

			if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.GeometryLayer )
			{
				if (formatType == FormatType.PolygonFormat
					|| formatType == FormatType.WatermarkFormat)
				{
					return true;
				}

				return false;
			}

			return false;
		}

        #endregion

		#region Notify methods

		/// <summary>
		/// Updates the presentation after columns changed.
		/// </summary>
		/// <param name="layer">The changed layer.</param>
        /// <param name="column">The changed column.</param>
        /// <param name="changes">Information about the changes.</param>
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// If the matching control cannot update, the stream control is not updated at all, and
			// false is returned.
			if (!matchLocationControl1.UpdateAfterColumnsChanged(layer))
			{
				return false;
			}

			return StreamPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		/// <summary>
		/// Updates the presentation after map content changed.
		/// </summary>
		/// <param name="map">The map.</param>
		public override bool UpdateAfterMapContentChanged(Map map)
		{
			// Only the matching control reacts to map content changes; the stream and legend tabs
			// are left as they are.
			return matchLocationControl1.UpdateAfterMapContentChanged(map);
		}

        /// <summary>
        /// Updates the presentation after project content changed.
        /// </summary>
        public override bool UpdateAfterProjectContentChanged()
        {
            return matchLocationControl1.UpdateAfterProjectContentChanged();
        }

		public override bool HasAnyTextboxFocus()
		{
			// Only the legend tab's textboxes are considered.
			return categoryLegendControl1.HasAnyTextboxFocus();
		}


        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // Shows the same format tabs that IsFormatTypeVisible reports as visible. For layer
            // types other than point and geometry, the tab visibility is left unchanged.
            if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.PointLayer)
            {
                formatControl.SetTabVisible(FormatType.PointFormat, false);
                formatControl.SetTabVisible(FormatType.LineFormat, true);
                formatControl.SetTabVisible(FormatType.PolygonFormat, false);
                formatControl.SetTabVisible(FormatType.WatermarkFormat, true);
                formatControl.SetTabVisible(FormatType.LabelFormat, false);
            }
            else if (StreamPresentationControl1.MapLayer.Layer.Type == LayerType.GeometryLayer)
            {
                formatControl.SetTabVisible(FormatType.PointFormat, false);
                formatControl.SetTabVisible(FormatType.LineFormat, false);
                formatControl.SetTabVisible(FormatType.PolygonFormat, true);
                formatControl.SetTabVisible(FormatType.WatermarkFormat, true);
                formatControl.SetTabVisible(FormatType.LabelFormat, false);
            }
        }

		#endregion

		#endregion

		#region Protected methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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

		#endregion

		#region Private methods

		private void initLegend()
		{
			FlowPresentationDescription starDesc
				= StreamPresentationControl1.StreamPresentationDescription;

			bool showLegend = false;

			// A layer whose active presentation is Dot always gets the legend switched on.
			// Otherwise the layer's current legend visibility is kept.
			if (StreamPresentationControl1.MapLayer.Presentations.ActivePresentation.Type
				== LayerPresentationType.Dot)
			{
				showLegend = true;
			}
			else
			{
				showLegend = StreamPresentationControl1.MapLayer.IsLegendVisible;
			}

			categoryLegendControl1.ShowLegend = showLegend;

			categoryLegendControl1.Title = starDesc.LegendTitle;
			// Each font is replaced by a newly constructed RgFont rather than taken from the
			// description.
			categoryLegendControl1.TitleFont = new RgFont();
			categoryLegendControl1.SubTitle = starDesc.LegendSubtitle;
			categoryLegendControl1.SubTitleFont = new RgFont();

			categoryLegendControl1.UseDefaultText = starDesc.UseDefaultLegendText;
			categoryLegendControl1.CategoryFont = new RgFont();

			categoryLegendControl1.LegendColumnCount = starDesc.LegendColumns;
		}

		#endregion

		#region Event handlers

		private void categoryLegendControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				FlowPresentationDescription starDesc
					= StreamPresentationControl1.StreamPresentationDescription;

				// This case applies only when the user has just switched default text on, meaning
				// the control asks for it but the description does not yet use it. The default
				// texts are fetched and pushed into the control so the user sees them. In every
				// other case, the user's texts are taken as they are.
				if (categoryLegendControl1.UseDefaultText
					&& !starDesc.UseDefaultLegendText)
				{
					starDesc = StreamPresentationControl1.MapLayer.Presentations.Stream.GetDefaultLegendTexts(starDesc);
					categoryLegendControl1.Title = starDesc.LegendTitle;
					categoryLegendControl1.SubTitle = starDesc.LegendSubtitle;
				}
				else
				{
					starDesc.LegendTitle = categoryLegendControl1.Title;
					starDesc.LegendSubtitle = categoryLegendControl1.SubTitle;
				}

				// Whichever branch ran, the description ends up with the control's current title
				// and subtitle, which after the default case are the fetched defaults.
				starDesc.LegendTitle = categoryLegendControl1.Title;
				starDesc.LegendSubtitle = categoryLegendControl1.SubTitle;
				starDesc.LegendColumns = categoryLegendControl1.LegendColumnCount;

				starDesc.UseDefaultLegendText = categoryLegendControl1.UseDefaultText;

				// Written back through the setter so the stream control holds the edited
				// description.
				StreamPresentationControl1.StreamPresentationDescription = starDesc;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void starCharControl1_StarCharacteristicsPresentationDescriptionChanged(object sender, EventArgs e)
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

        /// <summary>
        /// Handles the MatchingChanged event of the matchLocationControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                FlowPresentationDescription desc = StreamPresentationControl1.StreamPresentationDescription;

                desc.SourceLayerKey = matchLocationControl1.LocationLayerKey;
                desc.SourceColumnKey = matchLocationControl1.LocationColumnKey;

                // Values are cleared only when the location column actually changes. Re-raising
                // the event with the same target column therefore keeps the existing value
                // selection.
                if (matchLocationControl1.TargetColumnKey != desc.LocationColumnKey)
                {
                    desc.LocationColumnKey = matchLocationControl1.TargetColumnKey;
                    desc.Values = new object[0];
                }

                StreamPresentationControl1.StreamPresentationDescription = desc;
                // Makes the stream control reload its tab from the description just assigned, so
                // the new keys and cleared values take effect.
                StreamPresentationControl1.RereadDescription();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Handles the AskForMatching event of the StreamPresentationControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void streamControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                // Reloads the matching tab from the three keys stored in the description. A false
                // result leaves the description untouched.
                bool gotMatching = matchLocationControl1.Init(StreamPresentationControl1.StreamPresentationDescription.SourceLayerKey,
                                                             StreamPresentationControl1.StreamPresentationDescription.SourceColumnKey,
                                                             StreamPresentationControl1.StreamPresentationDescription.LocationColumnKey);

                if (gotMatching)
                {
                    FlowPresentationDescription desc = StreamPresentationControl1.StreamPresentationDescription;
                    // After a successful reload, the selected values are emptied and the
                    // description is assigned back, as the matching handler does when the location
                    // column changes.
                    desc.Values = new object[] { };
                    StreamPresentationControl1.StreamPresentationDescription = desc;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

		#endregion

		#region Designer Stuff

		#region InitializeComponent

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlowPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Controls.MatchLocationControl();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.StreamPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.StreamPresentationControl();
            this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.categoryLegendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Version13.CategoryLegendControl();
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
            this.matchLocationControl1.LocationColumnKey = "-2147483648";
            this.matchLocationControl1.LocationLayerKey = GuiStrings.CategoryControlCategoryFormat;
            this.matchLocationControl1.Name = "matchLocationControl1";
            this.matchLocationControl1.ShowNoLocation = false;
            this.matchLocationControl1.TargetColumnKey = GuiStrings.CategoryControlCategoryFormat;
            // 
            // ultraTabPageControl1
            // 
            this.ultraTabPageControl1.Controls.Add(this.StreamPresentationControl1);
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // StreamPresentationControl1
            // 
            resources.ApplyResources(this.StreamPresentationControl1, "StreamPresentationControl1");
            this.StreamPresentationControl1.MapLayer = null;
            this.StreamPresentationControl1.MinimumSize = new System.Drawing.Size(255, 280);
            this.StreamPresentationControl1.Name = "StreamPresentationControl1";
            // 
            // ultraTabPageControl2
            // 
            this.ultraTabPageControl2.Controls.Add(this.categoryLegendControl1);
            resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
            this.ultraTabPageControl2.Name = "ultraTabPageControl2";
            // 
            // categoryLegendControl1
            // 
            resources.ApplyResources(this.categoryLegendControl1, "categoryLegendControl1");
            this.categoryLegendControl1.LegendColumnCount = 1;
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
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.UseAlphaLevel;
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
            // FlowPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "FlowPresentationControl_v13";
            this.ultraTabPageControl3.ResumeLayout(false);
            this.ultraTabPageControl1.ResumeLayout(false);
            this.ultraTabPageControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		#endregion
	}
}
