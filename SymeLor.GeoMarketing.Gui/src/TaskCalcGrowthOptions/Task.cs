/*
 * Runs a quick-start task that copies a polygon layer and adds a Remax column computed from a
 * revenue column and a potential column. When growth is used, it also adds growth and destination
 * revenue columns. Start checks the feature, an open project and a polygon layer, asks for
 * parameters in a dialog and calls go on one shared instance. go loads and duplicates the source
 * layer, closes the original and then runs calcRemax, createRemaxColumns, createRemaxMap and
 * createReport on the copy in that order, because each step reads fields set by the one before.
 * The virtual layout from createRemaxMap only feeds the report and is closed afterwards.
 */
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.TaskCalcGrowthOptions
{
	internal class Task
	{
		#region         statics


		/// <summary>
		/// Starts the task.
		/// </summary>
		public static void Start()
		{
			// Without the feature the task ends silently, with no message.
			if( !FeatureManager.SupportsFeature( "QuickStartTask_CalcGrowthOptions" ) )
				return;

			if( ! GuiComponentAccessor.Instance.RegioApplication.IsProjectOpen )
			{
				GuiMessages.ShowMessage( GuiComponentAccessor.Instance.StringTable.Get( "Msg_NoProjectOpen" ) );
				return;
			}

			if( ! isPolygonLayerInProject() )
			{
				GuiMessages.ShowMessage( GuiComponentAccessor.Instance.StringTable.Get( "Msg_NoPolygonLayerInProject" ) );
				return;
			}
            
			// One instance is created lazily and reused. go clears _layer on each run, but the
			// other fields keep values from earlier runs until they are overwritten.
			if( _instance == null )
				_instance = new Task();

			frmGetParameters frm = new frmGetParameters();
			frm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			// go runs only when the dialog returns OK; the dialog is disposed in both cases.
			if( frm.ShowDialog( GuiComponentAccessor.Instance.MdiParent ) == System.Windows.Forms.DialogResult.OK )
				_instance.go( frm.Layer, frm.RevenueColumnKey, frm.PotentialColumnKey, frm.Growth, frm.UseGrowth );
			frm.Dispose();
		}

		/// <summary>
		/// Determines if a polygon layer is existing in the project.
		/// </summary>
		/// <returns></returns>
		private static bool isPolygonLayerInProject()
		{
			// Returns at the first polygon layer found; a project with no layers yields false.
			foreach( Layer l in GuiComponentAccessor.Instance.RegioApplication.Project.Layers )
				if( l.Type == LayerType.Polygon )
					return true;

			return false;
		}

		#endregion

		#region         privates

		private static Task _instance = null;
		/// <summary>
		/// Virtual layout built by createRemaxMap. createReport takes its first map, and go closes
		/// the layout and sets the field back to null.
		/// </summary>
		private Layout _reportLayout = null;
		private Layer _layer = null;
		private Column _revenueColumn = null;
		private Column _potentialColumn = null;
		/// <summary>
		/// Target growth from the dialog; createRemaxColumns divides it by each row's Remax.
		/// </summary>
		private double _growth = 0;
		private bool _useGrowth = false;
		private Column _remaxColumn = null;
		private Column _growthColumn = null;
		private Column _destRevenueColumn = null;

		private void go( Layer layer, string revenueColumnKey, string potentialColumnKey, double growth, bool useGrowth )
		{
			// check parameter is set
			if( layer == null )
				return;

			// Cleared first so that a failure below shows up in the null check after the try
			// block.
			_layer = null;

			// Open in edit view to fetch its structure.
			try
			{
				layer.Project.LoadResource( layer );

				// An empty layer is closed and reported before anything is duplicated.
				if( layer.ObjectCount == 0 )
				{

					string noObjects = GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_Msg_NoObjects",
						layer.Name );
					layer.Project.CloseResource( layer );
					GuiMessages.ShowMessage( noObjects );
					return;
				}
				// duplicate to project
				_layer = layer.DuplicateToProject( layer.Project );

				// close after fetching structure.
				layer.Project.CloseResource( layer );
			}
			catch( System.Exception ex )
			{
				// The source layer is closed on failure too. If the exception came before
				// duplication, _layer is still null and the error message below follows.
				layer.Project.CloseResource( layer );

				GuiComponentAccessor.HandleUnexpectedException( this, ex );
			}


			if( _layer == null )
			{
				GuiMessages.ShowError( GuiStrings.Task_CalcGrowthOptions_Msg_ErrDuplicatingLayer );
				return;
			}

			// now, add new columns.

			try
			{
				// From here on all work is done on the copy, which stays loaded until the end of
				// this block or the catch.
				_layer.Project.LoadResource( _layer );

				// set layer name
				_layer.Name = GuiStrings.Task_CalcGrowthOptions_GrowthOptions;

				// make project names unique
				_layer.BaseLayer.Name =
					_layer.Project.GetUniqueResourceName( _layer.BaseLayer.Name, ProjectResourceType.Table );

				// The keys chosen in the dialog are resolved against the copy's columns.
				_revenueColumn = _layer.Columns[revenueColumnKey];
				_potentialColumn = _layer.Columns[potentialColumnKey];

				_growth = growth;
				_useGrowth = useGrowth;

				// Remax is computed row by row before the columns are added, because
				// createRemaxColumns writes the values by row index and only then sorts the table.
				double[] remax = calcRemax();
				createRemaxColumns( remax );

				createRemaxMap();
				createReport();

                // The virtual layout is closed after createReport has used its map, and before the
                // copy is saved and closed.
                GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout( _reportLayout );
				_reportLayout = null;
				_layer.Save();
				_layer.Project.CloseResource( _layer );
			}
			catch( System.Exception ex )
			{
				// _reportLayout is still null if the failure came before createRemaxMap.
				if( _reportLayout != null )
				{
					GuiComponentAccessor.Instance.RegioApplication.Project.CloseVirtualLayout( _reportLayout );
					_reportLayout = null;
				}
				_layer.Project.CloseResource( _layer );

				GuiComponentAccessor.HandleUnexpectedException( this, ex );
			}

		}

		/// <summary>
		/// Remax per row is the row's share of the revenue total divided by its share of the
		/// potential total. Example: revenue 50 of a total of 200 gives 0.25, and potential 100 of
		/// 800 gives 0.125, so Remax is 2.0. A DBNull value, a zero total or a zero potential share
		/// gives NaN, which later becomes an empty cell.
		/// </summary>
		private double[] calcRemax()
		{
			double[] result = new double[ _layer.ObjectCount ];

			double revSum = _revenueColumn.Sum;
			double potSum = _potentialColumn.Sum;

			for( int row = 0; row < _layer.ObjectCount; row++ )
			{

				object rev = _layer.GetValue( row, _revenueColumn.Index );
				object pot = _layer.GetValue( row, _potentialColumn.Index );

				if( ( rev is System.DBNull ) || ( pot is System.DBNull ) )
				{
					result[ row ] = double.NaN;
					continue;
				}

				double r = System.Convert.ToDouble( rev );
				double p = System.Convert.ToDouble( pot );

				double percentRev = revSum != 0 ? r / revSum : double.NaN;
				double percentPot = potSum != 0 ? p / potSum : double.NaN;

				if( ( !double.IsNaN( percentRev ) ) && ( !double.IsNaN( percentPot ) ) && percentPot != 0 )
					result[ row ] = percentRev / percentPot;
				else
					result[ row ] = double.NaN;
			}

			return result;
		}

		/// <summary>
		/// Adds the new columns and writes their values inside one transaction. Any exception rolls
		/// it back and is rethrown, so go's catch closes the layer and reports the error.
		/// </summary>
		private void createRemaxColumns( double[] remax )
		{
			_layer.StartTransaction( "TA_CreateRemaxColumn" );

			try
			{
				_layer.WriteLock();

				// create column

				string name = getUniqueColumnName( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_RemaxColumnName" ) );
				_remaxColumn = _layer.InsertColumn( name, LayerColumnType.Numeric, -1, 0 );
				_remaxColumn.DecimalPlaces = 2;
				_remaxColumn.Prefix = GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_RemaxColumnPrefix" );
				if( _useGrowth )
				{
					name = getUniqueColumnName( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_GrowthColumnName" ) );
					_growthColumn = _layer.InsertColumn( name, LayerColumnType.Numeric, -1, 0 );
					_growthColumn.DecimalPlaces = 1;
					_growthColumn.Prefix = GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_GrowthColumnPrefix" );
					_growthColumn.Suffix = "%";
					name = getUniqueColumnName( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_DestinationRevenueColumnName" ) );
					_destRevenueColumn = _layer.InsertColumn( name, LayerColumnType.Numeric, -1, 0 );
					// Destination revenue is formatted like the revenue column, since it is the
					// revenue plus growth.
					_destRevenueColumn.DecimalPlaces = _revenueColumn.DecimalPlaces;
					_destRevenueColumn.Prefix = _revenueColumn.Prefix;
					_destRevenueColumn.Suffix = _revenueColumn.Suffix;
				}

				// set values
				for( int row = 0; row < _layer.ObjectCount; row++ )
				{
					// NaN rows get null in the Remax column, and their growth columns are left
					// unset.
					if( double.IsNaN( remax[ row ] ) )
						_layer.SetValue( row, _remaxColumn.Index, null );
					else
					{
						_layer.SetValue( row, _remaxColumn.Index, remax[ row ] );
						if( _useGrowth )
						{
							// Growth per row is the target growth divided by Remax, and
							// destination revenue adds that percentage. Example: growth 10 and
							// Remax 2 give 5, so revenue 1000 becomes 1000 + 1000 * 5 / 100 =
							// 1050. A Remax of exactly 0 gives a growth of 0 instead of a division
							// by zero.
							double g = remax[ row ] == 0 ? 0 : _growth / remax[ row ];
							_layer.SetValue( row, _growthColumn.Index, g );
							object rev = _layer.GetValue( row, _revenueColumn.Index );
							if( rev is System.DBNull )
								_layer.SetValue( row, _destRevenueColumn.Index, null );
							else
							{
								double d = System.Convert.ToDouble( rev );
								double dest = d + ( d * g / 100 );
								_layer.SetValue( row, _destRevenueColumn.Index, dest );
							}
						}
					}
				}


				// sort table
				_layer.SortTable( new Column[] { _remaxColumn }, ColumnSortMode.Descending );

				// Save and commit come after the descending sort, so the stored table lists the
				// highest Remax first.
				_layer.Save();
				_layer.CommitTransaction();
			}
			catch( System.Exception )
			{
				_layer.RollbackTransaction();
				throw;
			}
		}


		/// <summary>
		/// Builds a one-page virtual layout with a single map of the copy. The map is labelled by
		/// the ID column and shaded into Remax ranges, one for each colour in
		/// TaskCalcGrowthOptionsSettings.RangeColors. The ranges filled in by CreateRanges also go
		/// into the presentation description, whose default legend texts are fetched and then
		/// rewritten before the presentation is activated.
		/// </summary>
		private void createRemaxMap()
		{
			Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

			RgPen pen = new RgPen();
			// A transparent pen gives the map frame no visible border.
			pen.Color = Color.Transparent;

			RgBrush brush = new RgBrush( Color.Transparent );

			// create virtual layout
			_reportLayout = project.CreateVirtualLayout();
			_reportLayout.GetFirstPage().Section.Size = new Size( 21000, 29700 );	// DIN A4

			// create map and set size
			Map map = _reportLayout.GetFirstPage().AddMap( new RECTANGLE( 10, 29690, 20990, 10 ), null );
			map.Pen = pen;

			// create map layer to add to map.
			MapLayer layer = map.ElementRoot.InsertLayer( _layer, -1 );

			// set label column
			layer.LabelColumns = new string[] { _layer.IdColumn.Key };

			// set label resource to regio standard
			RgFont font = new RgFont();
			font.FontFamily = "Arial";
			font.Size = 10;
			font.ForeColor = Color.White;
			font.BackColor = Color.Black;
			font.Effect = RegioFontEffect.Shaded;
			layer.SetLabelFont( -3, font, AttributeUpdateType.LayerOnly );

			// use creator to create ranges
			Column col = _remaxColumn;
			SimplePresentationDescription desc = SimplePresentationDescription.CreateDefault();
			// The number of ranges equals the number of configured colours; CreateRanges works out
			// their bounds from the Remax column.
			Range[] ranges = new Range[ TaskCalcGrowthOptionsSettings.RangeColors.Length ];
			for( int i = 0; i < ranges.Length; i++ )
			{
				ranges[ i ] = new Range();
				ranges[ i ].Brush = new RgBrush( TaskCalcGrowthOptionsSettings.RangeColors[ i ] );
			}
			RangeBoundsMode mode = RangeBoundsMode.OpenOpen;
			layer.CreateRanges( col.Key, RangeCalcMode.ContinuousMethod2, mode, ranges );

			desc.Ranges = ranges;
			desc.RangeBoundsMode = mode;
			desc.ColumnKey = col.Key;

			desc = layer.Presentations.Simple.GetDefaultLegendTexts( desc );

			// override default legend
			desc.UseDefaultLegendText = false;
			desc.LegendTitle = GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportLegendTitle_Remax" );
			for( int i = 0; i < desc.LegendRangeStrings.Length; i++ )
			{
				// Each legend entry has the Remax prefix removed, and every "<" is replaced by the
				// localized strKleiner text.
				desc.LegendRangeStrings[ i ] = desc.LegendRangeStrings[ i ].Replace( col.Prefix, "" );
				desc.LegendRangeStrings[ i ] = desc.LegendRangeStrings[ i ].Replace( "<", GuiComponentAccessor.Instance.StringTable.Get( "strKleiner" ) );
			}
			desc.LegendColumns = 2;

			// apply presentation
			layer.Presentations.Simple.Initialize( desc );
			layer.Presentations.Simple.Activate();


			map.FitInMap();


		}

		/// <summary>
		/// Appends " (1)", " (2)" and so on until the name is free. Example: if "X" and "X (1)"
		/// exist, it returns "X (2)". The loop stops once suffix reaches 1000 and returns the last
		/// candidate.
		/// </summary>
		private string getUniqueColumnName( string desiredColumnName )
		{
			int suffix = 1;
			string first = desiredColumnName;
			string second = first;
			while( columnNameExists( second ) && ( suffix < 1000 ) )
			{
				second = first + " (" + suffix.ToString() + ")";
				++suffix;
			}
			return second;
		}

		/// <summary>
		/// Names are compared exactly, case-sensitively, with string.Equals.
		/// </summary>
		private bool columnNameExists( string name )
		{
			for( int i = 0; i < _layer.Columns.Count; i++ )
				if( _layer.Columns[ i ].Name.Equals( name ) )
					return true;
			return false;
		}


		/// <summary>
		/// ID of the progress raised by createReport.
		/// </summary>
		const string PROGRESS_ID_CREATE_REPORT = "Progress_CreateReport";

		private void createReport()
		{
			// Progress Anzeige starten                        
			Progress p = new Progress( PROGRESS_ID_CREATE_REPORT, 0, 2, 0, false );
			p.UseText = true;
			p.Text = GuiComponentAccessor.Instance.StringTable.Get( "ProgressText_CreateReport" );
			p.Value = 0;
			// The progress runs from 0 to 2. One step follows creation of the report and one
			// follows FinishReport, and the finally block resets it even on failure.
			GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStart( p );

			LayoutReport report = null;

			try
			{
				// The page size matches the section size of the virtual layout built in
				// createRemaxMap.
				const int width = 21000;
				const int height = 29700;
				const int padding = 750;

				report = ReportManager.Instance.CreateLayoutReport(
					GuiComponentAccessor.Instance.RegioApplication,
					null,
					GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_GrowthOptions" ),
					null,
					new Size( width, height ),
					new Margins( padding, padding, padding * 4, 2500 ),
					padding,
					false,
					false );

				p.Value++;
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep( p );

				report.AddSymeLorLogo();
				report.AddFooter();

				if( _useGrowth )
					report.AddHeading1( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportHeader1",
						_layer.Name,
						_growth.ToString() ), ReportAlignment.Left, false );
				else
					report.AddHeading1( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportHeader2",
						_layer.Name ), ReportAlignment.Left, false );

				report.CreateFlow( new float[] { 0.3f, 0.7f }, padding );
				report.AddFlowBreak();

				Map map = report.AddMap( new Size( report.GetAvailableWidth(), (int)( report.GetAvailableHeight() * 0.7f ) ),
					_reportLayout.GetFirstPage().GetFirstMap(), ReportAlignment.Left );

				map.FitInMap();

				// The legend starts from the map rectangle, with 500 taken off the right and 500
				// added to the bottom. It is then moved to start at the padding on the left,
				// keeping its width, and shrunk to its content aligned top right.
				RECTANGLE legendRect = new RECTANGLE(
					map.Rectangle.Left,
					map.Rectangle.Top,
					map.Rectangle.Right - 500,
					map.Rectangle.Bottom + 500 );

				MapLegendElement legend = map.CreateLegend( legendRect, map.Page );
				legend.Pen = new RgPen( Color.Transparent );
				legend.Brush = new RgBrush( Color.Transparent );
				legend.Rectangle = new RECTANGLE( padding, legend.Rectangle.Top, padding + legend.Rectangle.Right - legend.Rectangle.Left, legend.Rectangle.Bottom );
				legend.OptimizeSize( ContentAlignment.TopRight );

				report.CloseFlow();
                
				report.AddText( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportDescription1" ), ReportAlignment.Left );
				report.AddPageBreak();

				if( _useGrowth )
					report.AddHeading1( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportTableHeader_0" ), ReportAlignment.Left, false );
				else
					report.AddHeading1( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportTableHeader_1" ), ReportAlignment.Left, false );

				// The table shows ID, revenue, potential and Remax, plus growth and destination
				// revenue when growth is used.
				int numCols = 4;
				if( _useGrowth )
					numCols = 6;
				float[] widths = new float[ numCols ];
				string[] displayColumns = new string[ numCols ];

				displayColumns[ 0 ] = _layer.IdColumn.Key;
				displayColumns[ 1 ] = _revenueColumn.Key;
				displayColumns[ 2 ] = _potentialColumn.Key;
				displayColumns[ 3 ] = _remaxColumn.Key;
				// The widths passed to AddTable are the lengths of the column names.
				widths[ 0 ] = _layer.IdColumn.Name.Length;
				widths[ 1 ] = _revenueColumn.Name.Length;
				widths[ 2 ] = _potentialColumn.Name.Length;
				widths[ 3 ] = _remaxColumn.Name.Length;
				if( _useGrowth )
				{
					displayColumns[ 4 ] = _growthColumn.Key;
					displayColumns[ 5 ] = _destRevenueColumn.Key;
					widths[ 4 ] = _growthColumn.Name.Length;
					widths[ 5 ] = _destRevenueColumn.Name.Length;
				}

				bool[] rightAlign = new bool[] { false, true, true, true, true, true };

				TableElement table = report.AddTable( report.GetAvailableWidth(), ReportAlignment.Left,
					_layer, displayColumns, widths, new int[] { -3 }, true, null, null, true, true );

				report.AddText( GuiComponentAccessor.Instance.StringTable.Get( "Task_CalcGrowthOptions_ReportDescription2" ), ReportAlignment.Left );

				// FinishReport yields the resulting layout, which is then made visible.
				Layout resultLayout = report.FinishReport();
				GuiComponentAccessor.Instance.SetResourceVisible( resultLayout, true );


				p.Value++;
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressStep( p );

			}
			catch( System.Exception ex )
			{
				// The exception is handled here and does not reach go, so go still closes the
				// virtual layout and saves the copy; a report that was already created is
				// cancelled.
				GuiComponentAccessor.HandleUnexpectedException( this, ex );
				if( report != null )
					report.CancelReport();
			}
			finally
			{
				GuiComponentAccessor.Instance.RegioApplication.Raise_ProgressReset( p );
			}


		}
		#endregion
	}
}
