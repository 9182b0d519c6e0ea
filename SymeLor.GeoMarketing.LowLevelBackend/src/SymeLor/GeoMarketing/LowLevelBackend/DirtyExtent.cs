/*
 * Pair of integer bounds, Start and End, stored as given.
 */
namespace SymeLor.GeoMarketing.LowLevelBackend {
	internal struct DirtyExtent {
		public int Start;
		public int End;

		public DirtyExtent(int start, int end) {
			Start = start;
			End = end;
		}
	}
}
