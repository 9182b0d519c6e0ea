using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Shared
{
	/// <summary>
	/// Two values of one type, read and written through the indexes 0 and 1. Two pairs are equal
	/// when both values are equal in the same order, so a pair can be a dictionary key.
	/// </summary>
	[Serializable]
	public struct PairOf<T> : IEquatable<PairOf<T>>
	{
		private T _first;
		private T _second;

		public PairOf(T first, T second)
		{
			_first = first;
			_second = second;
		}

		public T this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return _first;
					case 1: return _second;
					default: throw new IndexOutOfRangeException();
				}
			}
			set
			{
				switch (index)
				{
					case 0: _first = value; break;
					case 1: _second = value; break;
					default: throw new IndexOutOfRangeException();
				}
			}
		}

		public bool Equals(PairOf<T> other)
		{
			return EqualityComparer<T>.Default.Equals(_first, other._first) && EqualityComparer<T>.Default.Equals(_second, other._second);
		}

		public override bool Equals(object obj)
		{
			return obj is PairOf<T> && Equals((PairOf<T>)obj);
		}

		public override int GetHashCode()
		{
			return EqualityComparer<T>.Default.GetHashCode(_first) * 397 ^ EqualityComparer<T>.Default.GetHashCode(_second);
		}
	}
}
