/*
 * Fixed 12-byte layout with no padding: an int object key at offset 0, then X at offset 4 and Y at
 * offset 8.
 */
using System.Runtime.InteropServices;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	// Ensure this is layout-compatible with ComputeShareCache::ChartKeyStruct!
	[StructLayout(LayoutKind.Explicit)]
	struct ChartPointStruct
	{
		[FieldOffset(0)]
		public int ObjectKey;
		[FieldOffset(4)]
		public int X;
		[FieldOffset(8)]
		public int Y;
	}
}
