using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Filters
{
	/// <summary>
	/// The import filters switch a column's statistics off while they write its values straight
	/// into the column data stream, and on again when it is filled. IColumn has no such switch:
	/// its statistics are kept up to date only by writes through the column itself, so switching
	/// them on recalculates them from the written values (statistics exist for numeric columns
	/// only). Goes once IColumn has StatCalculationActive itself.
	/// </summary>
	internal static class ColumnStatistics
	{
		extension(IColumn column)
		{
			public bool StatCalculationActive
			{
				set
				{
					if (value && column.Type != ColumnType.String)
						column.RecalcStats();
				}
			}
		}
	}
}
