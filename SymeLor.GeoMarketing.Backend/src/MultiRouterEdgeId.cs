/*
 * Key for an edge across several routers: a router index and an extended object index, packed into
 * 12 bytes with no padding. CompareTo orders by router index first and then by object index, and
 * Equals matches only when both fields agree.
 */
using System;
using System.Runtime.InteropServices;

namespace SymeLor.GeoMarketing.Backend {
	[StructLayout(LayoutKind.Explicit, Pack=1)]
		struct MultiRouterEdgeId : IComparable<MultiRouterEdgeId>, IEquatable<MultiRouterEdgeId>
	{
		[FieldOffset(0)]
		public int RouterIndex;
		
		[FieldOffset(4)]
		public long ExtendedObjectIndex;

		public MultiRouterEdgeId(int router, long obj)
		{
			RouterIndex = router;
			ExtendedObjectIndex = obj;
		}

		public int CompareTo(MultiRouterEdgeId other)
		{
			if (RouterIndex != other.RouterIndex) return RouterIndex.CompareTo(other.RouterIndex);
			return ExtendedObjectIndex.CompareTo(other.ExtendedObjectIndex);
		}

		public bool Equals(MultiRouterEdgeId other)
		{
			return (RouterIndex == other.RouterIndex && ExtendedObjectIndex == other.ExtendedObjectIndex);
		}
	}
}
