/*
 * Holds a 128-bit IPv6 address as two 64-bit halves so it can serve as an ordered B-tree key,
 * compared by Upper and then by Lower.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public struct IPv6 : IComparable<IPv6>, IEquatable<IPv6>
	{
		[FieldOffset(0)]
		public long Upper;

		[FieldOffset(8)]
		public long Lower;

		/// <summary>
		/// On little-endian hosts, reversing all 16 bytes lets ToInt64 read network bytes 0–7 into
		/// Upper and 8–15 into Lower as big-endian numbers.
		/// </summary>
		public IPv6(byte[] value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] le = ReverseTwoByteWise(value);
				this.Lower = BitConverter.ToInt64(le, 0);
				this.Upper = BitConverter.ToInt64(le, 8);
			}
			else
			{
				this.Lower = BitConverter.ToInt64(value, 0);
				this.Upper = BitConverter.ToInt64(value, 8);
			}
		}

		public int CompareTo(IPv6 other)
		{
			if (this.Upper != other.Upper)
				return this.Upper.CompareTo(other.Upper);
			return this.Lower.CompareTo(other.Lower);
		}

		public bool Equals(IPv6 other)
		{
			return (this.Upper == other.Upper
				&& this.Lower == other.Lower);
		}

		/// <summary>
		/// Each step fills two slots, but ret[k] equals bytes[15 - k] for every k, so the whole
		/// array is reversed.
		/// </summary>
		private static byte[] ReverseTwoByteWise(byte[] bytes)
		{
			byte[] ret = new byte[16];
			for (int i = 0; i < 8; i++)
			{
				ret[i * 2] = bytes[15 - 2 * i];
				ret[i * 2 + 1] = bytes[14 - 2 * i];
			}
			return ret;
		}
	}

}
