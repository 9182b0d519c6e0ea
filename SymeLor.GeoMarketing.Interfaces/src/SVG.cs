/*
 * Declares a parameterless progress-update callback that returns a bool.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public delegate bool ProgressUpdateCallback();
}
