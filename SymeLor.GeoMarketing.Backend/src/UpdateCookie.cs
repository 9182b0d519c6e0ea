using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The pending recalculations of a transaction: the columns (formula, link and aggregation
	/// columns) whose values must be brought up to date, each with the object indices that
	/// changed, or all objects. The transaction resolves them before it commits; a column can
	/// also resolve its own entry earlier.
	/// </summary>
	public class UpdateCookie
	{
		/// <summary>
		/// Pending columns in the order they were marked; a null index set means all objects.
		/// </summary>
		private readonly List<Column> _order = new List<Column>();
		private readonly Dictionary<Column, Dictionary<int, bool>> _pending = new Dictionary<Column, Dictionary<int, bool>>();

		/// <summary>
		/// Is there a column left to recalculate?
		/// </summary>
		public bool Pending
		{
			get
			{
				lock (_pending)
					return _pending.Count > 0;
			}
		}

		/// <summary>
		/// Marks the object at the unsorted index of the column for recalculation; -1 marks all
		/// objects.
		/// </summary>
		public void MarkForUpdate(Column column, int index)
		{
			lock (_pending)
			{
				Dictionary<int, bool> indices;
				if (!_pending.TryGetValue(column, out indices))
				{
					indices = index < 0 ? null : new Dictionary<int, bool>();
					_pending.Add(column, indices);
					_order.Add(column);
				}
				else if (index < 0)
				{
					_pending[column] = indices = null;
				}
				if (indices != null)
					indices[index] = true;
				column._isDirty = true;
			}
		}

		/// <summary>
		/// Drops the pending entry of a column that is removed.
		/// </summary>
		public void RemoveColumn(Column column)
		{
			lock (_pending)
			{
				_pending.Remove(column);
				_order.Remove(column);
			}
		}

		/// <summary>
		/// Drops all pending entries (the transaction is rolled back).
		/// </summary>
		public void Clear()
		{
			lock (_pending)
			{
				_pending.Clear();
				_order.Clear();
			}
		}

		/// <summary>
		/// Recalculates the column now, if it is pending.
		/// </summary>
		public void Resolve(Column column, Transaction ta)
		{
			Dictionary<int, bool> indices;
			lock (_pending)
			{
				if (!_pending.TryGetValue(column, out indices))
					return;
				_pending.Remove(column);
				_order.Remove(column);
			}
			int[] list = null;
			if (indices != null)
			{
				list = new int[indices.Count];
				indices.Keys.CopyTo(list, 0);
				Array.Sort(list);
			}
			column.ResolveCookie(list, ta);
		}

		/// <summary>
		/// Recalculates all pending columns; columns marked while resolving are resolved too.
		/// </summary>
		public void Resolve(Transaction ta)
		{
			while (true)
			{
				Column next;
				lock (_pending)
				{
					if (_order.Count == 0)
						return;
					next = _order[0];
				}
				Resolve(next, ta);
			}
		}
	}
}
