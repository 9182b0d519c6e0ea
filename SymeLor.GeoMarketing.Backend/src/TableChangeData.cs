using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Contains the data needed for changing a table (automatic or manual).
	/// <seealso cref="Presentation.TableData"/>
	/// </summary>
	class TableChangeData
	{
		/// <summary>
		/// The unique key of the table in the database
		/// </summary>
		public int TableKey;

		/// <summary>
		/// Specifies if the Entries array is a simple list of Entries or a hierarchy with summary lines.
		/// </summary>
		public TableDataSourceMode SourceMode;

		/// <summary>
		/// Required to build the output and the formulas in the output.
		/// </summary>
		public Layer Layer;

		/// <summary>
		/// Required to build the output and the formulas in the output.
		/// </summary>
		public MapLayer MapLayer;

		/// <summary>
		/// The keys for the objects
		/// </summary>
		public int[] ObjectKeys;

		/// <summary>
		/// The columns representing a statistic.
		/// </summary>
		public int[] ColumnIDs;

		/// <summary>
		/// The character width of each column.
		/// </summary>
		public float[] ColumnWidths;

		/// <summary>
		/// The formula of the table. Can be empty.
		/// </summary>
		public string Formula;

		/// <summary>
		/// Specifies whether titles are shown.
		/// </summary>
		public bool ShowTitles;

		/// <summary>
		/// The keys for the statistics.
		/// </summary>
		public int[] StatisticKeys;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableChangeData"/> class.
		/// </summary>
		/// <param name="tableKey">The unique key of the table in the database.</param>
		/// <param name="mode">Specifies the source mode of the key lists.</param>
		/// <param name="layer">The layer being used.</param>
		/// <param name="mapLayer">The map layer being used.</param>
		/// <param name="statisticKeys">The statistics' keys.</param>
		/// <param name="objectKeys">The objects' keys.</param>
		/// <param name="columnIDs">The column IDs.</param>
		/// <param name="columnWidths">The final width for each column.</param>
		/// <param name="formula">The formula.</param>
		/// <param name="showTitles">if set to <c>true</c>, titles are shown.</param>
		public TableChangeData(int tableKey,TableDataSourceMode mode,Layer layer,MapLayer mapLayer,int[] objectKeys,int[] statisticKeys,int[] columnIDs,float[] columnWidths,string formula,bool showTitles)
		{
			TableKey = tableKey;
			SourceMode = mode;
			Layer = layer;
			MapLayer = mapLayer;
			// Arrays are stored by reference, not copied, so a caller changing them afterwards
			// also changes this object.
			ObjectKeys = objectKeys;
			ColumnIDs = columnIDs;
			// One width per column is expected, so ColumnWidths should line up index by index with
			// ColumnIDs.
			ColumnWidths = columnWidths;
			// May be an empty string when the table has no formula; code reading it should allow
			// for that case.
			Formula = formula;
			ShowTitles = showTitles;
			StatisticKeys = statisticKeys;
		}
	}

	/// <summary>
	/// Carries only the repeat-title and transpose switches, so these can be changed without
	/// rebuilding the table's rows and columns.
	/// </summary>
	class TableChangeProperties
	{
		/// <summary>
		/// The unique key of the table in the database
		/// </summary>
		public int TableKey;
		/// <summary>
		/// Tells whether the repeat-title setting is to be changed, not what it is set to.
		/// </summary>
		public bool ChangeRepeatTitle;
		public bool Transpose;

		public TableChangeProperties(int tableKey, bool changeRepeatTitle, bool transpose)
		{
			TableKey = tableKey;
			ChangeRepeatTitle = changeRepeatTitle;
			Transpose = transpose;
		}
	}
}
