/*
 * Backs a tabbed settings panel for a grid-style layer presentation, with grid, data, legend and
 * format tabs, that turns the dialog's controls into a GridPresentationDescription and applies it
 * to a map layer. Init adapts the calculation-mode radio buttons to the layer type, hands the
 * layer to the embedded data control and fills the controls from that control's description or
 * from defaults. SetPresentationToMapLayer later copies every control value back into that same
 * description and applies it inside a layout transaction. The legend tab and the data control stay
 * in sync through their change events, and GetPartition builds ranges from the live control
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Reporting;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
	internal class GridPresentationControl_v13 : PresentationBaseControl_v13, IGridPresentationControlContainer 
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.RadioButton rbSpline;
		private System.Windows.Forms.RadioButton rbPetrovskii;
		private System.Windows.Forms.Label lblCalcDescription;
		private System.Windows.Forms.Label lblCellSizeKm = null;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lblSmoothing;
		private System.Windows.Forms.Label lblHeight;
		private SymeLor.GeoMarketing.RegioControls.SliderControl scSmoothing;
		private SymeLor.GeoMarketing.RegioControls.SliderControl scHeight;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox ckbDrawLines;
		private System.Windows.Forms.NumericUpDown nudCellsHorizontal;
		private System.Windows.Forms.NumericUpDown nudCellsVertical;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox ckbDrawEmptyCells;
		private System.Windows.Forms.RadioButton rbHauptwert;
		private System.Windows.Forms.RadioButton rbÜberschneidung;
		private System.Windows.Forms.RadioButton rbFluss;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private GridPresentationControl gridPresentationControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private LegendControl legendControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl4;
		/// <summary>
		/// Extent of the layer's grid in kilometres, read in Init; a positive-infinity width or
		/// height is treated by setCellSizeLabel as a layer without objects.
		/// </summary>
		private SizeF _GridSizeKm;

		public GridPresentationControl_v13()
		{
			InitializeComponent();

			// Handlers are attached only after InitializeComponent, so the designer's own value
			// and Checked assignments do not run them.
			this.scHeight.ValueChanged +=new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler( this.scHeight_ValueChanged );
			this.scSmoothing.ValueChanged +=new SymeLor.GeoMarketing.RegioControls.SliderControl.ValueChangedEventHandler( this.scSmoothing_ValueChanged );

			this.rbPetrovskii.CheckedChanged += new EventHandler( this.rb_CheckedChanged );
			this.rbHauptwert.CheckedChanged += new EventHandler( this.rb_CheckedChanged );
			this.rbÜberschneidung.CheckedChanged += new EventHandler( this.rb_CheckedChanged );
			this.rbFluss.CheckedChanged += new EventHandler( this.rb_CheckedChanged );
			this.legendControl1.LegendChanged += new EventHandler( this.legendControl1_LegendChanged );
			this.gridPresentationControl1.GridPresentationDescriptionChanged += new GridPresentationControl.PositionAwareEventHandler( this.gridPresentationControl1_GridPresentationDescriptionChanged );

			this.HelpTopic = "3d-gitternetz.htm";

			this.InitTabControlParams( this.ultraTabPageControl4, this.ultraTabControl1, "Data", "Format" );
			this._standardSize = new Size( 320, 320 );
			// The Format tab is hidden for this presentation; the Grid, Data and Legend tabs stay
			// visible.
			this.ultraTabControl1.Tabs[ "Format" ].Visible = false;
		}

		public override bool Init( MapLayer mapLayer, bool showErrorMessage )
		{

			// Each handled layer type shows only the calculation modes that apply to it and checks
			// one as a starting choice; any other layer type makes Init return false before the
			// data control is touched.
			switch ( mapLayer.Layer.Type )
			{
				case LayerType.Point:
					this.rbHauptwert.Visible = false;
					this.rbÜberschneidung.Visible = true;
					this.rbPetrovskii.Checked = true;
					this.rbFluss.Visible = false;
					// For point layers Spline is offered only up to 1000 objects; above that the
					// button is disabled, and a stored Spline mode then falls back further down.
					if ( mapLayer.Layer.ObjectCount <= 1000 )
					{
						this.rbSpline.Enabled = true;
					}
					else
					{
						this.rbSpline.Enabled = false;
					}
					break;
				case LayerType.Line:
					this.rbHauptwert.Visible = false;
					this.rbÜberschneidung.Visible = false;
					this.rbFluss.Visible = true;
					this.rbFluss.Checked = true;
					this.rbSpline.Enabled = false;
					break;
				case LayerType.Area:
					this.rbHauptwert.Visible = true;
					this.rbHauptwert.Checked = true;
					this.rbÜberschneidung.Visible = false;
					this.rbFluss.Visible = false;
					this.rbSpline.Enabled = false;
					break;
				default:
					return false;
			}

			// MapLayer must be set before init, because the description and grid size read next
			// come from the data control and its layer.
			this.gridPresentationControl1.MapLayer = mapLayer;
			bool success = this.gridPresentationControl1.init( this, showErrorMessage );

			var gpd = this.gridPresentationControl1.GridPresentationDescription;
			_GridSizeKm = this.gridPresentationControl1.MapLayer.Presentations.Grid.GetGridSizeKm();

			// Ranges serves as the marker for a stored configuration; when it is set, every
			// control is filled from the description, otherwise the fixed defaults below are used.
			if ( gpd.Ranges != null ) // we have an initialized Mesh, and we know its properties
			{
				this.nudCellsHorizontal.Value = gpd.GridSize.Width;
				this.nudCellsVertical.Value = gpd.GridSize.Height;
				this.ckbDrawLines.Checked = gpd.DrawOutlines;
				this.ckbDrawEmptyCells.Checked = gpd.DrawEmptyCells;

				switch ( gpd.CalcMode )
				{
					case GridCalcMode.AddUpOverlapping:
						this.rbFluss.Checked = true;
						break;
					case GridCalcMode.CircleBuffer:
						this.rbÜberschneidung.Checked = true;
						break;
					case GridCalcMode.ProportionalSummation:
						this.rbPetrovskii.Checked = true;
						break;
					case GridCalcMode.ValueAtCenter:
						this.rbHauptwert.Checked = true;
						break;
					case GridCalcMode.Spline:
						// A stored Spline mode that is no longer allowed falls back to
						// rbPetrovskii.
						if ( this.rbSpline.Enabled )
						{
							this.rbSpline.Checked = true;
						}
						else
						{
							this.rbPetrovskii.Checked = true;
						}
						break;
				}

				// Height and Smoothing are cast to int, so any fractional part is dropped before
				// it reaches the sliders, whose range is 0 to 100.
				this.scHeight.Value = (int)gpd.Height;
				this.scSmoothing.Value = (int)gpd.Smoothing;
			}
			else // mesh ist not initialized, use default values
			{
				this.nudCellsHorizontal.Value = 250;
				this.nudCellsVertical.Value = 250;
				this.ckbDrawLines.Checked = false;
				this.ckbDrawEmptyCells.Checked = true;
				if ( mapLayer.Layer.Type == LayerType.Line )
				{
					this.rbFluss.Checked = true;
				}
				this.scHeight.Value = 0;
				this.scSmoothing.Value = 0;
			}

			// The cell size label is refreshed here, after the cell counts and _GridSizeKm are
			// both set.
			this.setCellSizeLabel();

			// rb_CheckedChanged returns early while the data control has no MapLayer, so on the
			// first Init the Checked assignments above do not update the description label; this
			// explicit call does it once the layer is known.
			this.rb_CheckedChanged( this, null );

			// Returns the data control's init result; the controls above are filled whether or not
			// it succeeded.
			return success;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				return this.gridPresentationControl1.InitializationErrorMessage;
			}
		}

		/// <summary>
		/// Turns the control values into the description and applies it; the panel is disabled
		/// meanwhile and re-enabled in the finally block, and any failure is reported through
		/// GuiTools instead of being thrown to the caller.
		/// </summary>
		public override void SetPresentationToMapLayer()
		{
			try
			{
				this.Enabled = false;
				var gpd = this.gridPresentationControl1.GridPresentationDescription;

				// Ranges are made contiguous before the rest of the description is overwritten.
				this.checkRanges( gpd );

				gpd.CalcMode = this.getCalcMode();
				gpd.GridSize = new Size( (int)this.nudCellsHorizontal.Value, (int)this.nudCellsVertical.Value );
				gpd.DrawEmptyCells = this.ckbDrawEmptyCells.Checked;
				gpd.DrawOutlines = this.ckbDrawLines.Checked;
				gpd.Height = this.scHeight.Value;
				gpd.Smoothing = this.scSmoothing.Value;
				gpd.LegendColumns = this.legendControl1.LegendColumnCount;
				gpd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
				gpd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				gpd.LegendSubtitle = this.legendControl1.SubTitle;
				gpd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				gpd.LegendTitle = this.legendControl1.Title;
				gpd.LegendTitleFont = this.legendControl1.TitleFont;
				gpd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

				// Initialize, Activate, the legend visibility and the DialogManager registration
				// form one layout transaction; if any step throws, the transaction is rolled back
				// and the exception is rethrown to the outer handler.
				this.gridPresentationControl1.MapLayer.Map.Layout.StartTransaction( "TA_MapLayer_SetPresentation" );
				try
				{
					this.gridPresentationControl1.MapLayer.Presentations.Grid.Initialize( gpd );
					this.gridPresentationControl1.MapLayer.Presentations.Grid.Activate();
					this.gridPresentationControl1.MapLayer.IsLegendVisible = this.legendControl1.ShowLegend;

					// The description is stored keyed by layer key and column key, and this
					// happens before the commit, so a failure here also rolls back the layout
					// change.
					DialogManager.Instance.AddGridPresentationDescription( this.gridPresentationControl1.MapLayer.Layer.Key, gpd.ColumnKey, gpd );
					this.gridPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					this.gridPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
			finally
			{
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Returns false for every layer type, so no format type is shown for this presentation.
		/// </summary>
		public override bool IsFormatTypeVisible( FormatType formatType )
		{
			if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Point )
			{
				return false;
			}

			if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Line )
			{
				return false;
			}

			if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Area )
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Only the layer is passed on; the changed column and the change list are not used.
		/// </summary>
		public override bool UpdateAfterColumnsChanged( Layer layer, Column column, ColumnChangeEventInfo[] changes )
		{
			return this.gridPresentationControl1.UpdateAfterColumnsChanged( layer );
		}

		public override bool HasAnyTextboxFocus()
		{
			return this.nudCellsHorizontal.Focused || this.nudCellsVertical.Focused ||
				this.gridPresentationControl1.HasAnyTextboxFocus() ||
				this.legendControl1.HasAnyTextboxFocus();
		}

		/// <summary>
		/// Point, line and area layers all hide the same five format tabs; other layer types leave
		/// the tabs unchanged.
		/// </summary>
		protected override void AdjustFormatTabsVisibility( IndividualFormatControl_v13 formatControl )
		{
			if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Point )
			{
				formatControl.SetTabVisible( FormatType.Default, false );
				formatControl.SetTabVisible( FormatType.Group, false );
				formatControl.SetTabVisible( FormatType.Process, false );
				formatControl.SetTabVisible( FormatType.Symbol, false );
				formatControl.SetTabVisible( FormatType.ThematicMapSymbol, false );

			}
			else if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Line )
			{
				formatControl.SetTabVisible( FormatType.Default, false );
				formatControl.SetTabVisible( FormatType.Group, false );
				formatControl.SetTabVisible( FormatType.Process, false );
				formatControl.SetTabVisible( FormatType.Symbol, false );
				formatControl.SetTabVisible( FormatType.ThematicMapSymbol, false );
			}
			else if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Area )
			{
				formatControl.SetTabVisible( FormatType.Default, false );
				formatControl.SetTabVisible( FormatType.Group, false );
				formatControl.SetTabVisible( FormatType.Process, false );
				formatControl.SetTabVisible( FormatType.Symbol, false );
				formatControl.SetTabVisible( FormatType.ThematicMapSymbol, false );
			}
		}

		/// <summary>
		/// Builds ranges from the current cell counts, calculation mode and smoothing slider
		/// instead of the stored GridSize, together with the description's column and bounds mode;
		/// exceptions reach the caller, and the finally block only re-enables the panel.
		/// </summary>
		public CreateRangesResult GetPartition( int categoryCount, RangeCalcMode rcMode )
		{
			try
			{
				this.Enabled = false;
				CreateRangesResult result = this.gridPresentationControl1.MapLayer.Presentations.Grid.CreateRanges( new Size( (int)this.nudCellsHorizontal.Value, (int)this.nudCellsVertical.Value ),
						this.gridPresentationControl1.GridPresentationDescription.ColumnKey, this.getCalcMode(), this.scSmoothing.Value, rcMode,
						this.gridPresentationControl1.GridPresentationDescription.RangeBoundsMode, categoryCount );
				return result;
			}
			finally
			{
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Makes neighbouring ranges share one boundary; the bounds mode decides which side wins.
		/// </summary>
		private void checkRanges( GridPresentationDescription gd )
		{
			if ( gd.RangeBoundsMode == RangeBoundsMode.GreaterEqualSmaller || gd.RangeBoundsMode == RangeBoundsMode.GreaterSmallerEqual )
			{
				// Low-inclusive modes copy each next LowValue into the previous HighValue.
				// Example: ranges 0–10 and 12–20 become 0–12 and 12–20.
				for ( int i = 0; i < gd.Ranges.Length - 1; i++ )
				{
					gd.Ranges[ i ].HighValue = gd.Ranges[ i + 1 ].LowValue;
				}
			}
			else if ( gd.RangeBoundsMode == RangeBoundsMode.SmallerEqualGreater || gd.RangeBoundsMode == RangeBoundsMode.SmallerGreaterEqual )
			{
				// High-inclusive modes copy each previous HighValue into the next LowValue.
				// Example: ranges 0–10 and 12–20 become 0–10 and 10–20.
				for ( int i = 1; i < gd.Ranges.Length; i++ )
				{
					gd.Ranges[ i ].LowValue = gd.Ranges[ i - 1 ].HighValue;
				}
			}
		}

		/// <summary>
		/// Maps the checked radio button to a calc mode in a fixed order; if none is checked,
		/// rbPetrovskii is checked as a side effect and ProportionalSummation is returned.
		/// </summary>
		private GridCalcMode getCalcMode()
		{
			if ( this.rbHauptwert.Checked )
			{
				return GridCalcMode.ValueAtCenter;
			}

			if ( this.rbPetrovskii.Checked )
			{
				return GridCalcMode.ProportionalSummation;
			}

			if ( this.rbFluss.Checked )
			{
				return GridCalcMode.AddUpOverlapping;
			}

			if ( this.rbÜberschneidung.Checked )
			{
				return GridCalcMode.CircleBuffer;
			}

			if ( this.rbSpline.Checked )
			{
				return GridCalcMode.Spline;
			}
			rbPetrovskii.Checked = true;
			return GridCalcMode.ProportionalSummation;
		}

		/// <summary>
		/// Shows the slider value as a percentage, for example 40 becomes "40 %".
		/// </summary>
		private void scHeight_ValueChanged( int Value )
		{
			try
			{
				this.lblHeight.Text = Value + " %";
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		private void scSmoothing_ValueChanged( int Value )
		{
			try
			{
				this.lblSmoothing.Text = Value + " %";
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		/// <summary>
		/// Shared handler for the calculation-mode buttons that puts a localized explanation into
		/// lblCalcDescription and renames label3; Init also calls it directly with a null
		/// EventArgs.
		/// </summary>
		private void rb_CheckedChanged( object sender, EventArgs e )
		{
			try
			{
				if ( this.gridPresentationControl1.MapLayer == null )
				{
					return;
				}

				if ( this.rbHauptwert.Checked )
				{
					this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeValueAtCenter" );
				}
				else if ( this.rbPetrovskii.Checked )
				{
					// ProportionalSummation uses a different explanation text for point, line and
					// area layers.
					if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Point )
					{
						this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeProportionalSumPoint" );
					}
					else if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Line )
					{
						this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeProportionalSumLine" );
					}
					else if ( this.gridPresentationControl1.MapLayer.Layer.Type == LayerType.Area )
					{
						this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeProportionalSumPolygon" );
					}
				}
				else if ( this.rbFluss.Checked )
				{
					this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeAddUpOverlapping" );
				}
				else if ( this.rbÜberschneidung.Checked )
				{
					this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeCircleBuffer" );
				}
				else if ( this.rbSpline.Checked )
				{
					this.lblCalcDescription.Text = GuiManager.StringTable.Get( "GridCalcModeSpline" );
				}
				else
				{
					// Raised when no mode button is checked; the catch below passes it to GuiTools
					// instead of letting it leave the handler.
					throw new System.ArgumentException( "This should not happen!" );
				}

				// label3 reads as a radius for CircleBuffer and as a buffer for every other mode.
				if ( this.rbÜberschneidung.Checked )
				{
					this.label3.Text = GuiManager.StringTable.Get( "GridRadius" );
				}
				else
				{
					this.label3.Text = GuiManager.StringTable.Get( "GridBuffer" );
				}
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		/// <summary>
		/// Within this class it runs only from Init, so the text reflects the cell counts at that
		/// time.
		/// </summary>
		private void setCellSizeLabel()
		{
			if ( float.IsPositiveInfinity( this._GridSizeKm.Width ) || float.IsPositiveInfinity( this._GridSizeKm.Height ) )
			{
				this.lblCellSizeKm.Text = GuiManager.StringTable.Get( "GridNoObjects" );
			}
			else
			{
				// Kilometres per cell, rounded to three decimals. Example: an extent of 50 x 30 km
				// with 250 x 100 cells gives "0.2 x 0.3 km". The spin boxes have a minimum of 10,
				// so the divisor is never zero.
				this.lblCellSizeKm.Text = Math.Round( this._GridSizeKm.Width / ( float )this.nudCellsHorizontal.Value, 3 ) + " x " + Math.Round( this._GridSizeKm.Height / ( float )this.nudCellsVertical.Value, 3 ) + " km";
			}
		}

		/// <summary>
		/// Loads the legend tab from the data control's description; it runs whenever that control
		/// reports a changed description.
		/// </summary>
		private void initLegend()
		{
			GridPresentationDescription gpd = this.gridPresentationControl1.GridPresentationDescription;

			bool showLegend;
			// A layer that has no active presentation yet shows the legend by default; otherwise
			// the layer's current legend visibility is kept.
			if ( this.gridPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.NoPresentation )
			{
				showLegend = true;
			}
			else
			{
				showLegend = this.gridPresentationControl1.MapLayer.IsLegendVisible;
			}

			// Farben und Texte konfigurieren...
			this.legendControl1.init( gpd.LegendRangeStrings, new int[ gpd.Ranges.Length ] );

			// ...sichtbare Eigenschaften setzen...
			this.legendControl1.ShowLegend = showLegend;
			this.legendControl1.Title = gpd.LegendTitle;
			this.legendControl1.TitleFont = gpd.LegendTitleFont;
			this.legendControl1.SubTitle = gpd.LegendSubtitle;
			this.legendControl1.SubTitleFont = gpd.LegendSubtitleFont;
			this.legendControl1.CategoryFont = gpd.LegendRangeStringsFont;
			this.legendControl1.UseDefaultText = gpd.UseDefaultLegendText;
			this.legendControl1.LegendColumnCount = gpd.LegendColumns;
		}

		/// <summary>
		/// Keeps the description in step with the legend tab and writes it back to the data
		/// control.
		/// </summary>
		private void legendControl1_LegendChanged( object sender, EventArgs e )
		{
			try
			{
				GridPresentationDescription gpd = this.gridPresentationControl1.GridPresentationDescription;

				// Switching the legend to default text while the description still has custom text
				// fetches the default texts and pushes them into the legend. In every other case
				// the legend's current texts are copied into the description.
				if ( this.legendControl1.UseDefaultText && !gpd.UseDefaultLegendText )
				{
					gpd = this.gridPresentationControl1.MapLayer.Presentations.Grid.GetDefaultLegendTexts( gpd );
					this.legendControl1.Title = gpd.LegendTitle;
					this.legendControl1.SubTitle = gpd.LegendSubtitle;
					this.legendControl1.SetCategoryStrings( gpd.LegendRangeStrings );
				}
				else
				{
					gpd.LegendRangeStrings = this.legendControl1.GetCategoryStrings();
					gpd.LegendTitle = this.legendControl1.Title;
					gpd.LegendSubtitle = this.legendControl1.SubTitle;
				}

				// Fonts, column count and the default-text flag are copied in both cases.
				gpd.LegendTitleFont = this.legendControl1.TitleFont;
				gpd.LegendSubtitleFont = this.legendControl1.SubTitleFont;
				gpd.LegendRangeStringsFont = this.legendControl1.CategoryFont;
				gpd.LegendColumns = this.legendControl1.LegendColumnCount;
				gpd.UseDefaultLegendText = this.legendControl1.UseDefaultText;

				this.gridPresentationControl1.GridPresentationDescription = gpd;
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		private void gridPresentationControl1_GridPresentationDescriptionChanged( int position )
		{
			try
			{
				this.initLegend();
			}
			catch ( Exception ex )
			{
				GuiTools.HandleUnexpectedException( this, ex );
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container's components are disposed here; the base class handles
			// the rest.
			if ( disposing )
			{
				if ( components != null )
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( GridPresentationControl_v13 ) );
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab4 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.rbSpline = new System.Windows.Forms.RadioButton();
			this.rbPetrovskii = new System.Windows.Forms.RadioButton();
			this.lblCalcDescription = new System.Windows.Forms.Label();
			this.lblCellSizeKm = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lblSmoothing = new System.Windows.Forms.Label();
			this.lblHeight = new System.Windows.Forms.Label();
			this.scSmoothing = new SymeLor.GeoMarketing.RegioControls.SliderControl();
			this.scHeight = new SymeLor.GeoMarketing.RegioControls.SliderControl();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.ckbDrawLines = new System.Windows.Forms.CheckBox();
			this.nudCellsHorizontal = new System.Windows.Forms.NumericUpDown();
			this.nudCellsVertical = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ckbDrawEmptyCells = new System.Windows.Forms.CheckBox();
			this.rbHauptwert = new System.Windows.Forms.RadioButton();
			this.rbÜberschneidung = new System.Windows.Forms.RadioButton();
			this.rbFluss = new System.Windows.Forms.RadioButton();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.gridPresentationControl1 = new GridPresentationControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.legendControl1 = new LegendControl();
			this.ultraTabPageControl4 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraTabPageControl3.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.nudCellsHorizontal ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.nudCellsVertical ) ).BeginInit();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.ultraTabControl1 ) ).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add( this.rbSpline );
			this.ultraTabPageControl3.Controls.Add( this.rbPetrovskii );
			this.ultraTabPageControl3.Controls.Add( this.lblCalcDescription );
			this.ultraTabPageControl3.Controls.Add( this.lblCellSizeKm );
			this.ultraTabPageControl3.Controls.Add( this.label5 );
			this.ultraTabPageControl3.Controls.Add( this.lblSmoothing );
			this.ultraTabPageControl3.Controls.Add( this.lblHeight );
			this.ultraTabPageControl3.Controls.Add( this.scSmoothing );
			this.ultraTabPageControl3.Controls.Add( this.scHeight );
			this.ultraTabPageControl3.Controls.Add( this.label3 );
			this.ultraTabPageControl3.Controls.Add( this.label4 );
			this.ultraTabPageControl3.Controls.Add( this.ckbDrawLines );
			this.ultraTabPageControl3.Controls.Add( this.nudCellsHorizontal );
			this.ultraTabPageControl3.Controls.Add( this.nudCellsVertical );
			this.ultraTabPageControl3.Controls.Add( this.label2 );
			this.ultraTabPageControl3.Controls.Add( this.label1 );
			this.ultraTabPageControl3.Controls.Add( this.ckbDrawEmptyCells );
			this.ultraTabPageControl3.Controls.Add( this.rbHauptwert );
			this.ultraTabPageControl3.Controls.Add( this.rbÜberschneidung );
			this.ultraTabPageControl3.Controls.Add( this.rbFluss );
			resources.ApplyResources( this.ultraTabPageControl3, "ultraTabPageControl3" );
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// rbSpline
			// 
			resources.ApplyResources( this.rbSpline, "rbSpline" );
			this.rbSpline.Name = "rbSpline";
			// 
			// rbPetrovskii
			// 
			resources.ApplyResources( this.rbPetrovskii, "rbPetrovskii" );
			this.rbPetrovskii.Name = "rbPetrovskii";
			// 
			// lblCalcDescription
			// 
			resources.ApplyResources( this.lblCalcDescription, "lblCalcDescription" );
			this.lblCalcDescription.Name = "lblCalcDescription";
			// 
			// lblCellSizeKm
			// 
			resources.ApplyResources( this.lblCellSizeKm, "lblCellSizeKm" );
			this.lblCellSizeKm.Name = "lblCellSizeKm";
			// 
			// label5
			// 
			resources.ApplyResources( this.label5, "label5" );
			this.label5.Name = "label5";
			// 
			// lblSmoothing
			// 
			resources.ApplyResources( this.lblSmoothing, "lblSmoothing" );
			this.lblSmoothing.Name = "lblSmoothing";
			// 
			// lblHeight
			// 
			resources.ApplyResources( this.lblHeight, "lblHeight" );
			this.lblHeight.Name = "lblHeight";
			// 
			// scSmoothing
			// 
			resources.ApplyResources( this.scSmoothing, "scSmoothing" );
			this.scSmoothing.Border3DSide = System.Windows.Forms.Border3DSide.All;
			this.scSmoothing.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.scSmoothing.Maximum = 100;
			this.scSmoothing.Minimum = 0;
			this.scSmoothing.Name = "scSmoothing";
			this.scSmoothing.ShowToolTips = false;
			this.scSmoothing.TickCount = 5;
			this.scSmoothing.ToolTipSuffix = GuiStrings.CategoryControlCategoryFormat;
			this.scSmoothing.Value = 0;
			// 
			// scHeight
			// 
			resources.ApplyResources( this.scHeight, "scHeight" );
			this.scHeight.Border3DSide = System.Windows.Forms.Border3DSide.All;
			this.scHeight.Border3DStyle = System.Windows.Forms.Border3DStyle.Flat;
			this.scHeight.Maximum = 100;
			this.scHeight.Minimum = 0;
			this.scHeight.Name = "scHeight";
			this.scHeight.ShowToolTips = false;
			this.scHeight.TickCount = 5;
			this.scHeight.ToolTipSuffix = GuiStrings.CategoryControlCategoryFormat;
			this.scHeight.Value = 0;
			// 
			// label3
			// 
			resources.ApplyResources( this.label3, "label3" );
			this.label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources( this.label4, "label4" );
			this.label4.Name = "label4";
			// 
			// ckbDrawLines
			// 
			resources.ApplyResources( this.ckbDrawLines, "ckbDrawLines" );
			this.ckbDrawLines.Name = "ckbDrawLines";
			// 
			// nudCellsHorizontal
			// 
			resources.ApplyResources( this.nudCellsHorizontal, "nudCellsHorizontal" );
			this.nudCellsHorizontal.Increment = new decimal( new int[] {
            10,
            0,
            0,
            0} );
			this.nudCellsHorizontal.Maximum = new decimal( new int[] {
            1000,
            0,
            0,
            0} );
			this.nudCellsHorizontal.Minimum = new decimal( new int[] {
            10,
            0,
            0,
            0} );
			this.nudCellsHorizontal.Name = "nudCellsHorizontal";
			this.nudCellsHorizontal.Value = new decimal( new int[] {
            100,
            0,
            0,
            0} );
			// 
			// nudCellsVertical
			// 
			resources.ApplyResources( this.nudCellsVertical, "nudCellsVertical" );
			this.nudCellsVertical.Increment = new decimal( new int[] {
            10,
            0,
            0,
            0} );
			this.nudCellsVertical.Maximum = new decimal( new int[] {
            1000,
            0,
            0,
            0} );
			this.nudCellsVertical.Minimum = new decimal( new int[] {
            10,
            0,
            0,
            0} );
			this.nudCellsVertical.Name = "nudCellsVertical";
			this.nudCellsVertical.Value = new decimal( new int[] {
            100,
            0,
            0,
            0} );
			// 
			// label2
			// 
			resources.ApplyResources( this.label2, "label2" );
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources( this.label1, "label1" );
			this.label1.Name = "label1";
			// 
			// ckbDrawEmptyCells
			// 
			resources.ApplyResources( this.ckbDrawEmptyCells, "ckbDrawEmptyCells" );
			this.ckbDrawEmptyCells.Name = "ckbDrawEmptyCells";
			// 
			// rbHauptwert
			// 
			resources.ApplyResources( this.rbHauptwert, "rbHauptwert" );
			this.rbHauptwert.Name = "rbHauptwert";
			// 
			// rbÜberschneidung
			// 
			resources.ApplyResources( this.rbÜberschneidung, "rbÜberschneidung" );
			this.rbÜberschneidung.Name = "rbÜberschneidung";
			// 
			// rbFluss
			// 
			resources.ApplyResources( this.rbFluss, "rbFluss" );
			this.rbFluss.Name = "rbFluss";
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add( this.gridPresentationControl1 );
			resources.ApplyResources( this.ultraTabPageControl1, "ultraTabPageControl1" );
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// gridPresentationControl1
			// 
			resources.ApplyResources( this.gridPresentationControl1, "gridPresentationControl1" );
			this.gridPresentationControl1.MapLayer = null;
			this.gridPresentationControl1.MinimumSize = new System.Drawing.Size( 250, 170 );
			this.gridPresentationControl1.Name = "gridPresentationControl1";
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add( this.legendControl1 );
			resources.ApplyResources( this.ultraTabPageControl2, "ultraTabPageControl2" );
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// legendControl1
			// 
			resources.ApplyResources( this.legendControl1, "legendControl1" );
			this.legendControl1.LegendColumnCount = 1;
			this.legendControl1.Name = "legendControl1";
			this.legendControl1.ShowColumnCountOption = true;
			this.legendControl1.ShowLegend = false;
			this.legendControl1.ShowObjectCount = false;
			this.legendControl1.ShowObjectCountOption = false;
			this.legendControl1.SubTitle = "Ein Untertitel";
			this.legendControl1.Title = "Ein Titel";
			this.legendControl1.UseDefaultText = true;
			// 
			// ultraTabPageControl4
			// 
			resources.ApplyResources( this.ultraTabPageControl4, "ultraTabPageControl4" );
			this.ultraTabPageControl4.Name = "ultraTabPageControl4";
			// 
			// ultraTabControl1
			// 
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources( appearance1.FontData, "appearance1.FontData" );
			resources.ApplyResources( appearance1, "appearance1" );
			appearance1.ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			resources.ApplyResources( appearance2.FontData, "appearance2.FontData" );
			resources.ApplyResources( appearance2, "appearance2" );
			appearance2.ForceApplyResources = "FontData|";
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add( this.ultraTabSharedControlsPage1 );
			this.ultraTabControl1.Controls.Add( this.ultraTabPageControl1 );
			this.ultraTabControl1.Controls.Add( this.ultraTabPageControl2 );
			this.ultraTabControl1.Controls.Add( this.ultraTabPageControl3 );
			this.ultraTabControl1.Controls.Add( this.ultraTabPageControl4 );
			resources.ApplyResources( this.ultraTabControl1, "ultraTabControl1" );
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab1.Key = "Grid";
			ultraTab1.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources( ultraTab1, "ultraTab1" );
			ultraTab1.ForceApplyResources = "";
			ultraTab2.Key = "Data";
			ultraTab2.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources( ultraTab2, "ultraTab2" );
			ultraTab2.ForceApplyResources = "";
			ultraTab3.Key = "Legend";
			ultraTab3.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources( ultraTab3, "ultraTab3" );
			ultraTab3.ForceApplyResources = "";
			ultraTab4.Key = "Format";
			ultraTab4.TabPage = this.ultraTabPageControl4;
			resources.ApplyResources( ultraTab4, "ultraTab4" );
			ultraTab4.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange( new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1,
            ultraTab2,
            ultraTab3,
            ultraTab4} );
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources( this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1" );
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// GridPresentationControl_v13
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			resources.ApplyResources( this, "$this" );
			this.Controls.Add( this.ultraTabControl1 );
			this.Name = "GridPresentationControl_v13";
			this.ultraTabPageControl3.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.nudCellsHorizontal ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.nudCellsVertical ) ).EndInit();
			this.ultraTabPageControl1.ResumeLayout( false );
			this.ultraTabPageControl2.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.ultraTabControl1 ) ).EndInit();
			this.ultraTabControl1.ResumeLayout( false );
			this.ResumeLayout( false );

		}
		#endregion
	}
}
