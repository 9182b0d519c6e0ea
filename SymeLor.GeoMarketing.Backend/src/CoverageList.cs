/*
 * Keeps coverage as half-open ranges [From, To) grouped by block code, in one list sorted by code
 * and then by start. AddCoverage merges each new range with any range it overlaps or touches, so
 * within one code the ranges stay disjoint and separated by gaps. GetOverlap then only has to
 * check the two neighbours of a binary-search position. CheckConsistency breaks into the debugger
 * if that sorted, disjoint layout is violated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace SymeLor.GeoMarketing.Backend
{
	class CoverageList
	{
		public struct CoverageBlock : IComparable<CoverageBlock>
		{
			public Int32 BlockCode;
			public Int64 From;
			public Int64 To;

			public CoverageBlock( Int32 blockCode, Int64 from, Int64 to )
			{
				BlockCode = blockCode;
				From = from;
				To = to;
			}

			/// <summary>
			/// To is ignored, so BinarySearch finds an entry with the same code and start whatever
			/// its end.
			/// </summary>
			public Int32 CompareTo( CoverageBlock other )
			{
				if ( BlockCode != other.BlockCode )
					return BlockCode.CompareTo( other.BlockCode );
				else
					return From.CompareTo( other.From );
			}
		}

		List<CoverageBlock> _data;

		public CoverageList()
		{
			_data = new List<CoverageBlock>();
		}

		public Boolean Empty { get { return _data.Count == 0; } }

		public void AddCoverage( Int32 blockCode, Int64 from, Int64 to )
		{
			// empty ?
			if ( from >= to )
				return;

			// insert new
			CoverageBlock k = new CoverageBlock( blockCode, from, to );
			Int32 idx = _data.BinarySearch( k );
			if ( idx >= 0 )
			{
				var b = _data[idx];

				b.To = Math.Max( b.To, to );

				_data[idx] = b;
			}
			else
			{
				idx = ~idx;
				// A preceding range that reaches the new start is extended instead of inserting;
				// e.g. [0,10) plus [10,15) becomes [0,15).
				if ( idx > 0 && _data[idx - 1].BlockCode == blockCode && _data[idx - 1].To >= from )
				{
					--idx;
					var b = _data[idx];

					b.To = Math.Max( b.To, to );

					_data[idx] = b;
				}
				else
				{
					_data.Insert( idx, k );
				}
			}

			// merge following blocks
			Int32 i = idx + 1;
			// Stops at the first later range of another code, or starting beyond the merged end; i
			// then points to the last range to absorb.
			for ( ; i < _data.Count; ++i )
			{
				if ( _data[i].BlockCode != blockCode || _data[i].From > _data[idx].To )
				{
					--i;
					break;
				}
			}
			// The loop ran off the end without breaking, so step back to the last element.
			if ( i == _data.Count )
				--i;

			if ( i > idx )
			{
				var b = _data[idx];
				b.To = Math.Max( b.To, _data[i].To );
				_data[idx] = b;
				// E.g. [0,5),[6,8),[9,20) plus [4,10): index 0 becomes [0,10), the scan absorbs
				// both later ranges, and the result is [0,20).
				_data.RemoveRange( idx + 1, i - idx );
			}
		}

		public CoverageBlock? GetOverlap( Int32 blockCode, Int64 from, Int64 to )
		{
			CoverageBlock k = new CoverageBlock( blockCode, from, to );
			Int32 idx = _data.BinarySearch( k );
			if ( idx >= 0 )
				return _data[idx];

			// Ranges are disjoint, so only the entries at idx and idx-1 can overlap the query.
			idx = ~idx;

			// see if the following block overlaps
			if ( idx < _data.Count && _data[idx].BlockCode == blockCode && _data[idx].From < to )
				return _data[idx];

			// see if the preceding block overlaps
			if ( idx > 0 && _data[idx - 1].BlockCode == blockCode && _data[idx - 1].To > from )
				return _data[idx - 1];

			return null;
		}

		public void TrimExcess()
		{
			_data.TrimExcess();
		}

		public void Clear()
		{
			_data.Clear();
		}

		/// <summary>
		/// Uses Capacity, not Count, so the estimate drops only after TrimExcess.
		/// </summary>
		public Int32 MemorySize
		{
			// Estimate: 24 bytes per slot (4 + 8 + 8 bytes of fields, padded to 8-byte
			// alignment).
			get { return 8 + _data.Capacity * 24; }
		}

		// for debugging
		public void CheckConsistency()
		{
			for ( Int32 i = 0; i < _data.Count; ++i )
			{
				if ( _data[i].To <= _data[i].From )
					Debugger.Break();
			}

			for ( Int32 i = 1; i < _data.Count; ++i )
			{
				if ( _data[i].BlockCode < _data[i - 1].BlockCode )
					Debugger.Break();
				else if ( _data[i].BlockCode == _data[i - 1].BlockCode && _data[i].From <= _data[i - 1].To )
					Debugger.Break();
			}
		}
	}
}
