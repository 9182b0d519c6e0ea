using System;
using System.Collections;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
	/// <summary> Enumerator implementation for <c>CachedList{T}</c>. </summary>
	/// <typeparam name="T"> Type of list entries. </typeparam>
	internal sealed partial class CachedListEnumerator<T> : IEnumerator<T> where T : struct
	{
		#region Construction
		/// <summary> Constructor. </summary>
		/// <param name="list"> List being enumerated. </param>
		public CachedListEnumerator(CachedList<T> list)
		{
			this._list = list;
			this._index = -1;
		}
		#endregion
		#region Operations
		/// <see cref="System.Collections.Generic.IEnumerator{T}.Current"/>
		public T Current
		{
			// No bounds check happens here, so after MoveNext returns false the index equals Count
			// and reading Current goes to the list indexer out of range.
			get { return this._list[this._index]; }
		}

		/// <see cref="System.Collections.IEnumerator.Current"/>
		object IEnumerator.Current
		{
			// T is constrained to struct, so each read through this non-generic property boxes a
			// new copy of the entry.
			get { return this._list[this._index]; }
		}

		/// <summary> Releases resources held by the enumerator. </summary>
		/// <param name="disposing"> True when called from <see cref="Dispose()"/>. </param>
		protected void Dispose(bool disposing)
		{
		}

		/// <see cref="System.IDisposable.Dispose()"/>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region Enumeration

		/// <see cref="System.Collections.IEnumerator.MoveNext()"/>
		public bool MoveNext()
		{
			++this._index;
			return (this._index < this._list.Count);
		}

		/// <see cref="System.Collections.IEnumerator.Reset()"/>
		public void Reset()
		{
			// Puts the index back to the value the constructor sets.
			this._index = -1;
		}
		#endregion
		#endregion
	}
}
