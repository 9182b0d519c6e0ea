/*
 * Edits a star-characteristics presentation for a map layer through tabs for location matching,
 * data, legend and format, keeping one StarCharacteristicsPresentationDescription, held by the
 * star control, in step with the matching and legend controls. Init must run before anything else:
 * it sets up matching, then the star control, then fills the legend control from the description.
 * Afterwards each edit in the legend or matching control is read into the description and assigned
 * back through the star control's setter, and each description change from the star control
 * refreshes the legend. SetPresentationToMapLayer finally copies the legend settings in and
 * applies the description to the layer inside a layout transaction.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	internal partial class StarCategoriesPresentationControl_v13 : PresentationBaseControl_v13
	{
        /// <summary>
        /// Wires the three child controls to each other; the subscriptions come after
        /// InitializeComponent because the child controls are created there.
        /// </summary>
        public StarCategoriesPresentationControl_v13()
        {
            InitializeComponent();

            categoryLegendControl1.LegendChanged += new EventHandler(categoryLegendControl1_LegendChanged);
            starCharPresentationControl1.StarCharacteristicsPresentationDescriptionChanged += new EventHandler(starCharControl1_StarCharacteristicsPresentationDescriptionChanged);
            matchLocationControl1.MatchingChanged += new EventHandler(matchLocationControl1_MatchingChanged);
            starCharPresentationControl1.AskForMatching += new EventHandler(starCharControl1_AskForMatching);

            this.HelpTopic = "sterne_nach_merkmalen.htm"; 
            
            InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");
            _standardSize = new Size(300, 280);
        }

		/// <summary>
		/// Holds only the failure message of the matching step; an empty string means that step did
		/// not fail, and the getter then falls back to the star control's own message.
		/// </summary>
		string _initializationErrorMessage = "";

		/// <summary>
		/// Matching is initialized first; if it fails, the method returns false without touching
		/// the star control or the legend, so both keep their previous state.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// Cleared on every call so that a message left by an earlier failed Init is not
			// reported after a later call gets past matching.
			_initializationErrorMessage = "";

			if (!matchLocationControl1.Init(mapLayer))
			{
				_initializationErrorMessage = GuiManager.StringTable.Get("NoPointLayerPresent");
                if (showErrorMessage)
                    GuiMessages.ShowHint(_initializationErrorMessage);
                
				return false;
			}

			// The legend is filled only when the star control initialized, because initLegend
			// reads the star control's MapLayer and description.
			bool result = starCharPresentationControl1.init(mapLayer, showErrorMessage);

            if (result)
            {
                initLegend();
            }
		    
            
            return result;
		}


		public override string InitializationErrorMessage
		{
			get
			{
				// A matching failure takes precedence over whatever the star control reports.
				if (_initializationErrorMessage != "")
					return _initializationErrorMessage;

                return starCharPresentationControl1.InitializationErrorMessage;
			}
		}

		/// <summary>
		/// Copies the legend settings into the description, then initializes, registers and
		/// activates the presentation and sets legend visibility inside one layout transaction. Any
		/// exception, whether raised inside or outside the transaction, ends in
		/// GuiTools.HandleUnexpectedException, so nothing propagates to the caller.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
            try
            {
                StarCharacteristicsPresentationDescription desc;
                desc = starCharPresentationControl1.StarCharacteristicsPresentationDescription;

                // UseDefaultLegendText is not copied here; the legend change handler keeps it up
                // to date in the description.
                desc.LegendColumns = categoryLegendControl1.LegendColumnCount;
                desc.LegendRangeStringsFont = categoryLegendControl1.CategoryFont;
                desc.LegendSubtitle = categoryLegendControl1.SubTitle;
                desc.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;
                desc.LegendTitle = categoryLegendControl1.Title;
                desc.LegendTitleFont = categoryLegendControl1.TitleFont;
                desc.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

                starCharPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

                    try
                    {
                        starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.Initialize(desc);

                        // Stores the description with DialogManager under the layer key together
                        // with the location layer, location group column and group column keys.
                        DialogManager.Instance.AddStarCharacteristicsPresentationDescription(
                            starCharPresentationControl1.MapLayer.Layer.Key, desc.LocationLayerKey,
                            desc.LocationGroupColumnKey, desc.GroupColumnKey, desc);


                        starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.Activate();

                        starCharPresentationControl1.MapLayer.IsLegendVisible = categoryLegendControl1.ShowLegend;

                        starCharPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
                    }
                    catch
                    {
                        // On any failure the transaction is rolled back and the exception is
                        // rethrown to the outer handler.
                        starCharPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
                        // Rethrowing after the rollback lets the outer handler report the error.
                        throw;
                    }
            }
            catch (System.Exception exp)
            {
                GuiTools.HandleUnexpectedException(this, exp);
            }
		}

        /// <summary>
        /// Copies the description's legend settings into the legend control, overwriting whatever
        /// the user typed there.
        /// </summary>
        private void initLegend()
        {
            StarCharacteristicsPresentationDescription desc;
            desc = starCharPresentationControl1.StarCharacteristicsPresentationDescription;

            bool showLegend = false;

            // The legend checkbox is forced on while the layer's active presentation is already
            // star characteristics; for any other active presentation it follows the layer's
            // current legend visibility, so a hidden legend on a layer showing another
            // presentation stays unchecked.
            if (starCharPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarCharacteristics)
                showLegend = true;
            else
                showLegend = starCharPresentationControl1.MapLayer.IsLegendVisible;


            categoryLegendControl1.ShowLegend = showLegend;
            categoryLegendControl1.Title = desc.LegendTitle;
            categoryLegendControl1.TitleFont = desc.LegendTitleFont;
            categoryLegendControl1.SubTitle = desc.LegendSubtitle;
            categoryLegendControl1.SubTitleFont = desc.LegendSubtitleFont;
            categoryLegendControl1.UseDefaultText = desc.UseDefaultLegendText;
            categoryLegendControl1.CategoryFont = desc.LegendRangeStringsFont;
            categoryLegendControl1.LegendColumnCount = desc.LegendColumns;
            categoryLegendControl1.ShowObjectCount = desc.ShowLegendObjectCounts;
        }

        /// <summary>
        /// Feature layers offer Default, Border and Halo; point layers offer Symbol and Halo; any
        /// other layer type offers no format type.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            if (starCharPresentationControl1.MapLayer.Layer.Type == LayerType.VectorFeatureLayer)
            {
                if (formatType == FormatType.Default || formatType == FormatType.Border
                 || formatType == FormatType.Halo)
                    return true;

                return false;
            }
            
            if (starCharPresentationControl1.MapLayer.Layer.Type == LayerType.VectorPointLayer)
            {
                if (formatType == FormatType.Symbol || formatType == FormatType.Halo)
                    return true;

                return false;
            }

            return false;
        }

        /// <summary>
        /// Matches IsFormatTypeVisible and also hides the Label tab; for any other layer type the
        /// tabs are left as they are.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            if (starCharPresentationControl1.MapLayer.Layer.Type == LayerType.VectorFeatureLayer)
            {
                formatControl.SetTabVisible(FormatType.Default, true);
                formatControl.SetTabVisible(FormatType.Border, true);
                formatControl.SetTabVisible(FormatType.Symbol, false);
                formatControl.SetTabVisible(FormatType.Halo, true);
                formatControl.SetTabVisible(FormatType.Label, false);
                return;
            }

            if (starCharPresentationControl1.MapLayer.Layer.Type == LayerType.VectorPointLayer)
            {
                formatControl.SetTabVisible(FormatType.Default, false);
                formatControl.SetTabVisible(FormatType.Border, false);
                formatControl.SetTabVisible(FormatType.Symbol, true);
                formatControl.SetTabVisible(FormatType.Halo, true);
                formatControl.SetTabVisible(FormatType.Label, false);
                return;
            }
        }

        /// <summary>
        /// Column changes matter here only to the location matching, so the result comes from the
        /// matching control alone.
        /// </summary>
        public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
        {
            return matchLocationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool UpdateAfterMapContentChanged(Map map)
        {
            return matchLocationControl1.UpdateAfterMapContentChanged(map);
        }

        public override bool UpdateAfterProjectContentChanged()
        {
            return matchLocationControl1.UpdateAfterProjectContentChanged();
        }

        /// <summary>
        /// Only the legend control's text boxes are checked.
        /// </summary>
        public override bool HasAnyTextboxFocus()
        {
            return categoryLegendControl1.HasAnyTextboxFocus();
        }


        /// <summary>
        /// Writes the legend control's state into the description. When the user has just switched
        /// default text on, the legend control says UseDefaultText while the description does not
        /// yet, so default texts are fetched and pushed into the text boxes first.
        /// </summary>
        private void categoryLegendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                StarCharacteristicsPresentationDescription desc;
                desc = starCharPresentationControl1.StarCharacteristicsPresentationDescription;
                if (categoryLegendControl1.UseDefaultText && !desc.UseDefaultLegendText)
                {
                    // Get default texts
                    desc = starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(desc);
                    // Update text boxes to show changed text
                    categoryLegendControl1.Title = desc.LegendTitle;
                    categoryLegendControl1.SubTitle = desc.LegendSubtitle;
                }
                else
                {
                    desc.LegendTitle = categoryLegendControl1.Title;
                    desc.LegendSubtitle = categoryLegendControl1.SubTitle;
                }
                // Title and subtitle are read back from the text boxes, which after the first
                // branch already hold the default texts, so both branches end with the boxes and
                // the description agreeing.
                desc.LegendTitle = categoryLegendControl1.Title;
                desc.LegendTitleFont = categoryLegendControl1.TitleFont;
                desc.LegendSubtitle = categoryLegendControl1.SubTitle;
                desc.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;
                desc.LegendRangeStringsFont = categoryLegendControl1.CategoryFont;
                desc.LegendColumns = categoryLegendControl1.LegendColumnCount;
                // Storing the flag means later edits find both flags true and take the else
                // branch, so default texts are fetched once per switch. Example: ticking default
                // text gives true and false, defaults are loaded, then the description becomes
                // true.
                desc.UseDefaultLegendText = categoryLegendControl1.UseDefaultText;

                desc.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

                // The changed description takes effect only once it is assigned back to the star
                // control.
                starCharPresentationControl1.StarCharacteristicsPresentationDescription = desc;
            }
            catch (System.Exception exp)
            {
                GuiTools.HandleUnexpectedException(this, exp);
            }
        }

        /// <summary>
        /// Keeps the legend tab in step when the star control changes the description, for example
        /// after the user picks other data.
        /// </summary>
        private void starCharControl1_StarCharacteristicsPresentationDescriptionChanged(object sender, System.EventArgs e)
        {
            try
            {
                initLegend();
            }
            catch (System.Exception exp)
            {
                GuiTools.HandleUnexpectedException(this, exp);
            }
        }

        /// <summary>
        /// Copies the chosen location layer and columns into the description and then asks the star
        /// control to reread it.
        /// </summary>
        private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
        {
            try
            {
                StarCharacteristicsPresentationDescription desc;
                desc = starCharPresentationControl1.StarCharacteristicsPresentationDescription;

                desc.LocationLayerKey = matchLocationControl1.LocationLayerKey;
                desc.LocationGroupColumnKey = matchLocationControl1.LocationColumnKey;

                // Selected values belong to the group column, so they are cleared only when that
                // column changes. Example: choosing another location layer with the same target
                // column keeps the selected values.
                if (matchLocationControl1.TargetColumnKey != desc.GroupColumnKey)
                {
                    desc.GroupColumnKey = matchLocationControl1.TargetColumnKey;
                    desc.Values = new object[0];   // Reset previously selected values
                }

                starCharPresentationControl1.StarCharacteristicsPresentationDescription = desc;
                // Assigning alone is not relied on to refresh the star control's display;
                // RereadDescription is called afterwards.
                starCharPresentationControl1.RereadDescription();
            }
            catch (System.Exception exp)
            {
                GuiTools.HandleUnexpectedException(this, exp);
            }
        }

        /// <summary>
        /// Reinitializes the matching control from the keys currently in the description when the
        /// star control requests matching.
        /// </summary>
        private void starCharControl1_AskForMatching(object sender, EventArgs e)
        {
            try
            {
                bool result = matchLocationControl1.Init(starCharPresentationControl1.StarCharacteristicsPresentationDescription.LocationLayerKey,
                    starCharPresentationControl1.StarCharacteristicsPresentationDescription.LocationGroupColumnKey,
                    starCharPresentationControl1.StarCharacteristicsPresentationDescription.GroupColumnKey);

                // Values are cleared only when the matching control accepted the keys; on failure
                // the description is left untouched.
                if (result)
                {
                    StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.StarCharacteristicsPresentationDescription;
                    desc.Values = new object[0];   // Reset previously selected values
                    starCharPresentationControl1.StarCharacteristicsPresentationDescription = desc;
                }
            }
            catch (System.Exception exp)
            {
                GuiTools.HandleUnexpectedException(this, exp);
            }
        }

	}
}
