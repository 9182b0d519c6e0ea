using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	internal partial class CategoryPresentationControl_v13: PresentationBaseControl_v13
	{
		// ****************************************************************************
		#region Constructor
		// ****************************************************************************

		public CategoryPresentationControl_v13()
		{
			// ----------------------------------------------------------------------------
			// Init the component...
			InitializeComponent();


			// ----------------------------------------------------------------------------
			// ...and add some event handlers.
			this.categoryPresentationControl1.LegendChanged += new EventHandler(this.categoryPresentationControl1_LegendChanged);
            // Edits on the legend tab are written back into the inner control's description.
            // Changes on the data tab refill the legend tab through initLegend.
            this.categoryLegendControl1.LegendChanged += new EventHandler(this.categoryLegendControl1_LegendChanged);


			// ----------------------------------------------------------------------------
			// Init the help topic...
			HelpTopic = "merkmale.htm";


			// ----------------------------------------------------------------------------
			// Init the tabs...
			InitTabControlParams(this.ultraTabPageControl3, this.ultraTabControl1, "Data", "Format");
		// The standard size is set after the tab parameters, with "Data" and "Format" as the tab
		// keys given to InitTabControlParams.
		_standardSize = new Size(300, 230);
			
		}

		#endregion


		// ****************************************************************************
		#region Methods...
		// ****************************************************************************


		// ****************************************************************************
		// init the presentation...
		// it this method returns false somethink went wrong and we have to dispose this presentation
		// I did this to avoid throwing exceptions
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// A false result means the caller must dispose this presentation.
			// InitializationErrorMessage then holds the reason.
			return this.categoryPresentationControl1.init(mapLayer, showErrorMessage);
		}


		// ****************************************************************************
		// returns the init error message of the indidual control
		public override string InitializationErrorMessage
		{
			get
			{
				// The error text comes from the inner control, which set it during Init.
				return this.categoryPresentationControl1.InitializationErrorMessage;
			}
		}


		// ****************************************************************************
		// to the persentation to the maplayer...
		public override void SetPresentationToMapLayer()
		{
			try
			{
				// ----------------------------------------------------------------------------
				// Get the current setting of the CharacteristicsPresentationDescription...
				CharacteristicsPresentationDescription characteristicsPresentationDescription = this.categoryPresentationControl1.CharacteristicsPresentationDescription;

				// ----------------------------------------------------------------------------
				// now we alter some settings from the legendControls...
				characteristicsPresentationDescription.LegendColumns = this.categoryLegendControl1.LegendColumnCount;
				// The legend tab's values are copied into the description before the transaction
				// starts, so Initialize gets title, fonts, columns and object counts in one step.
				// UseDefaultLegendText is not copied here; it is set in
				// categoryLegendControl1_LegendChanged.
				characteristicsPresentationDescription.LegendValueStringsFont = this.categoryLegendControl1.CategoryFont;
				characteristicsPresentationDescription.LegendSubtitle = this.categoryLegendControl1.SubTitle;
				characteristicsPresentationDescription.LegendSubtitleFont = this.categoryLegendControl1.SubTitleFont;
				characteristicsPresentationDescription.LegendTitle = this.categoryLegendControl1.Title;
				characteristicsPresentationDescription.LegendTitleFont = this.categoryLegendControl1.TitleFont;
                characteristicsPresentationDescription.ShowLegendObjectCounts = this.categoryLegendControl1.ShowObjectCount;

				// ----------------------------------------------------------------------------
				// wrap the code inside a transaction...
				this.categoryPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");

				// ----------------------------------------------------------------------------
				// and catch all errors...
				try
				{
					// ----------------------------------------------------------------------------
					// apply the new Characteristic Presentation Descriptions to the Maplayer...
					this.categoryPresentationControl1.MapLayer.Presentations.Characteristics.Initialize(characteristicsPresentationDescription);

					// update remembered preset format setting...
					Layer layer = this.categoryPresentationControl1.MapLayer.Layer;
					// Columns.Exist is checked first so that a missing column key gives null
					// instead of a failed lookup. The null column is still passed on to
					// DialogManager.
					Column column = layer.Columns.Exist(characteristicsPresentationDescription.ColumnKey) ? layer.Columns[characteristicsPresentationDescription.ColumnKey] : null;
					DialogManager.Instance.AddCharacteristicsPresentationDescription(column, characteristicsPresentationDescription);

					// ----------------------------------------------------------------------------
					// activate this configuration...
					this.categoryPresentationControl1.MapLayer.Presentations.Characteristics.Activate();

					// ----------------------------------------------------------------------------
					// Show the legend...
					this.categoryPresentationControl1.MapLayer.IsLegendVisible = this.categoryLegendControl1.ShowLegend;

					// ----------------------------------------------------------------------------
					// finish the transaction...
					this.categoryPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					// ----------------------------------------------------------------------------
					// revert the changes we made...
					this.categoryPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();

					// ----------------------------------------------------------------------------
					// and reflect the original exception...
					throw;
				}
			}
			catch (Exception ex)
			{
				// Errors are reported here and not passed on. Callers such as the Update methods
				// therefore return true even when applying failed.
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		// ****************************************************************************
		// the format control asks us about which tabs to show
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			// Polygon layers offer only the Line and Pattern format types, polyline and point
			// layers only Pattern, and any other layer type none. Keep this in step with
			// AdjustFormatTabsVisibility, which shows and hides the matching tabs.
			if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPolygons)
			{
                if (formatType == FormatType.Line || formatType == FormatType.Pattern)
					return true;
				else
					return false;
			}
			if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPolylines)
			{
                if (formatType == FormatType.Pattern)
					return true;
				else
					return false;
			}
			if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPoints)
			{
                if (formatType == FormatType.Pattern)
					return true;
				else
					return false;
			}

			return false;
		}


		// ****************************************************************************
		// along to the base class we hold a special control
		// therefore we must catch the events
		// so the individual controls are required to notify us if there are changes in the data
		// (then we need to reload all related stuff)
		#region notification from the outside world...

		// ****************************************************************************
		// a column has changed (maybe the column values of this column)...
		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			// The inner control decides whether anything changed. Only then is the presentation
			// reapplied, which also pushes the current legend tab values to the layer.
			if (this.categoryPresentationControl1.UpdateAfterColumnsChanged(layer, column, changes))
			{
				// ----------------------------------------------------------------------------
				// the indiviudal control updates itself
				// we also update our presentaion
				SetPresentationToMapLayer();
				return true;
			}
			// ----------------------------------------------------------------------------
			// we didn't update
			return false;
		}


		// ****************************************************************************
		// the content of the layer has changed (e.g. like a geo space change)
		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			// Same as the column case. Content changes are forwarded to the inner control, and the
			// layer is updated only when it reports a change.
			if (this.categoryPresentationControl1.UpdateAfterLayerContentChanged(layer))
			{
				// ----------------------------------------------------------------------------
				// the indiviudal control updates itself
				// we also update our presentaion
				SetPresentationToMapLayer();
				return true;
			}
			// ----------------------------------------------------------------------------
			// we didn't update
			return false;
		}


		// ****************************************************************************
		// the layer data of the active column has changed
		public override bool UpdateAfterLayerDataChanged(Layer layer, int startRow, int endRow)
		{
			// Only rows from startRow to endRow are reported to the inner control. Applying the
			// presentation afterwards rebuilds the whole layer presentation.
			if (this.categoryPresentationControl1.UpdateAfterLayerDataChanged(layer, startRow, endRow))
			{
				// ----------------------------------------------------------------------------
				// the indiviudal control updates itself
				// we also update our presentaion
				SetPresentationToMapLayer();
				return true;
			}
			// ----------------------------------------------------------------------------
			// we didn't update
			return false;
		}


		#endregion

		// ****************************************************************************
		// returns true if one of the textbox of the legendcontrol has focus
		// if so we don't want to accept context menu click
		public override bool HasAnyTextboxFocus()
		{
			// While a legend textbox has focus, context menu clicks are ignored so that text
			// editing is not interrupted.
			return this.categoryLegendControl1.HasAnyTextboxFocus();
		}

		#endregion

		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
            // Shows the same format types that IsFormatTypeVisible accepts. Layer types not listed
            // here leave the tab visibility as it already was.
            if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPolygons)
            {
                formatControl.SetTabVisible(FormatType.Area, false);
                formatControl.SetTabVisible(FormatType.Line, true);
                formatControl.SetTabVisible(FormatType.Text, false);
                formatControl.SetTabVisible(FormatType.Pattern, true);
                formatControl.SetTabVisible(FormatType.Symbol, false);
            }
            else if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPolylines)
            {
                formatControl.SetTabVisible(FormatType.Area, false);
                formatControl.SetTabVisible(FormatType.Line, false);
                formatControl.SetTabVisible(FormatType.Text, false);   
                formatControl.SetTabVisible(FormatType.Pattern, true);   
                formatControl.SetTabVisible(FormatType.Symbol, false);
            }
            else if (this.categoryPresentationControl1.MapLayer.Layer.Type == LayerType.RegioPoints)
            {
                formatControl.SetTabVisible(FormatType.Area, false);
                formatControl.SetTabVisible(FormatType.Line, false);
                formatControl.SetTabVisible(FormatType.Text, false);   
                formatControl.SetTabVisible(FormatType.Pattern, true);   
                formatControl.SetTabVisible(FormatType.Symbol, false);
            }
		}


		#region local event handling...

		// ****************************************************************************
		// init the legend
		private void initLegend()
		{
			CharacteristicsPresentationDescription characteristicsPresentationDescription = this.categoryPresentationControl1.CharacteristicsPresentationDescription;


			// ----------------------------------------------------------------------------
			// set the property to show the legend-.
			// if the active layer presentation is the characteristics presentation, show the legend always.
			// if the active layer presentation is not the characteristics presentation, take the layer's "isLegendVisible" property.
			bool showLegend = false;
            // A layer that already shows the category presentation always starts with the legend
            // checked. Otherwise the layer's own IsLegendVisible is used.
            if (this.categoryPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Characteristics)
				showLegend = true;
			else
				showLegend = this.categoryPresentationControl1.MapLayer.IsLegendVisible;

			// Every legend field is copied from the description so the legend tab matches the
			// settings currently chosen on the data tab.
			this.categoryLegendControl1.ShowLegend = showLegend;
			this.categoryLegendControl1.Title = characteristicsPresentationDescription.LegendTitle;
			this.categoryLegendControl1.TitleFont = characteristicsPresentationDescription.LegendTitleFont;
			this.categoryLegendControl1.SubTitle = characteristicsPresentationDescription.LegendSubtitle;
			this.categoryLegendControl1.SubTitleFont = characteristicsPresentationDescription.LegendSubtitleFont;
			this.categoryLegendControl1.CategoryFont = characteristicsPresentationDescription.LegendValueStringsFont;
			// UseDefaultText is loaded from the description so the comparison in
			// categoryLegendControl1_LegendChanged starts from the stored state.
			this.categoryLegendControl1.UseDefaultText = characteristicsPresentationDescription.UseDefaultLegendText;
			this.categoryLegendControl1.LegendColumnCount = characteristicsPresentationDescription.LegendColumns;
            this.categoryLegendControl1.ShowObjectCount = characteristicsPresentationDescription.ShowLegendObjectCounts;
		}


		// ****************************************************************************
		// the text of the legend has changed...
		private void categoryLegendControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				CharacteristicsPresentationDescription characteristicsPresentationDescription = this.categoryPresentationControl1.CharacteristicsPresentationDescription;

				// ----------------------------------------------------------------------------
				// update the property in the characteristicsPresentationDescription
				if (this.categoryLegendControl1.UseDefaultText && (!characteristicsPresentationDescription.UseDefaultLegendText))
				{
					// ----------------------------------------------------------------------------
					// only reinit the texts to standard if they're not set to standard
					// otherwise we would overwrite the texts with standard text always
					characteristicsPresentationDescription = this.categoryPresentationControl1.MapLayer.Presentations.Characteristics.GetDefaultLegendTexts(characteristicsPresentationDescription);
					// The default texts are written back into the legend control so the textboxes
					// show what the description now holds.
					this.categoryLegendControl1.Title = characteristicsPresentationDescription.LegendTitle;
					this.categoryLegendControl1.SubTitle = characteristicsPresentationDescription.LegendSubtitle;
				}
				else
				{
					// When the default texts are off, or were already on before, the user's texts
					// are kept in the description.
					characteristicsPresentationDescription.LegendTitle = this.categoryLegendControl1.Title;
					characteristicsPresentationDescription.LegendSubtitle = this.categoryLegendControl1.SubTitle;
				}

				characteristicsPresentationDescription.LegendTitleFont = this.categoryLegendControl1.TitleFont;
				characteristicsPresentationDescription.LegendSubtitleFont = this.categoryLegendControl1.SubTitleFont;
				characteristicsPresentationDescription.LegendValueStringsFont = this.categoryLegendControl1.CategoryFont;
				characteristicsPresentationDescription.LegendColumns = this.categoryLegendControl1.LegendColumnCount;
				// UseDefaultLegendText is stored only after the comparison above. Setting it
				// earlier would make the default texts load only once.
				characteristicsPresentationDescription.UseDefaultLegendText = this.categoryLegendControl1.UseDefaultText;
                characteristicsPresentationDescription.ShowLegendObjectCounts = this.categoryLegendControl1.ShowObjectCount;
				// The edited description is assigned back so the inner control holds the new
				// legend settings.
				this.categoryPresentationControl1.CharacteristicsPresentationDescription = characteristicsPresentationDescription;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		// ****************************************************************************
		// the presentation has changed
		private void categoryPresentationControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				// ----------------------------------------------------------------------------
				// init the legend...
				initLegend();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}


		#endregion
	}
}
