/*
 * Lazily lists a column's dependencies in both directions: the columns it draws values from,
 * chosen by what kind of column it is, and the other columns in its layer that reference it. Both
 * are iterators, so the work reruns on every enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
namespace SymeLor.GeoMarketing.Backend
{
	public partial class Column : IColumn, IUndoSubject, IMetadataOwner, IEventSource
	{
		#region Private types
		internal delegate void RowHandler(int unsortedIndex);
		#endregion
		#region Public properties
		public IEnumerable<Column> Owners
		{
			get
			{
				// Runs at the start of each enumeration, before any branch is tested.
				this.RefreshLinkSources();
				if (this.IsOwnerColumn || this.IsAlternativeOwnerColumn)
				{
					if (this._ownerLayer != null)
						yield return this._ownerLayer.IDColumn as Column;
				}
				else if (this.IsAggregatedFromBelow)
					yield return this._thisColumnBelow;
				else if (this.IsLinkedIn)
				{
					foreach (Column LinkSource in this._linkSources.Keys)
						yield return LinkSource;
				}
				else if (this._formula != null)
				{
					// The dictionary's keys act as a set, so a column the formula mentions twice
					// is yielded once.
					Dictionary<int, bool> Dict = new Dictionary<int, bool>();
					this._formula.GetReferencedColumns(Dict);
					foreach (int ColumnID in Dict.Keys)
					{
						Column AOwner = this._layer.GetColumnByID(ColumnID) as Column;
						yield return AOwner;
					}
				}
			}
		}
		public IEnumerable<Column> ReferencingColumns
		{
			get
			{
				// Skips the full layer scan when nothing references this column; the column itself
				// is excluded.
				if (this.IsReferenced)
				{
					foreach (IColumn col in this._layer.Columns)
					{
						Column AColumn = (Column)col;
						if (!object.ReferenceEquals(AColumn, this) &&
							AColumn.ReferencesColumn(this.ColumnID))
							yield return AColumn;
					}
				}
			}
		}
		#endregion
	}
}
