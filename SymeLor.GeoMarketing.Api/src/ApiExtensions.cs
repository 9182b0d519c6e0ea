/*
 * Lets presentations write the enum conversions of ApiTools as calls on the value itself; each
 * method only forwards to the ApiTools method with the same argument.
 */
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The conversions of ApiTools in the form value.ToX(), as some presentations call them.
    /// </summary>
    internal static class ApiExtensions
    {
        /// <summary>
        /// Both this and ToBoundsInclusionMode forward to plain numeric casts of the mode.
        /// </summary>
        internal static BoundInclusionMode ToInterfaces(this RangeBoundsMode mode) { return ApiTools.ToInterfaces(mode); }
        internal static BoundInclusionMode ToBoundsInclusionMode(this RangeBoundsMode mode) { return ApiTools.ToBoundsInclusionMode(mode); }
        internal static RangeBoundsMode ToApi(this BoundInclusionMode mode) { return ApiTools.ToApi(mode); }
        internal static PartitionType ToPartitionType(this RangeCalcMode mode) { return ApiTools.ToPartitionType(mode); }
        internal static SymeLor.GeoMarketing.Shared.GeoLengthUnit ToShared(this GeoLengthUnit unit) { return ApiTools.ToShared(unit); }
        internal static GeoLengthUnit ToApi(this SymeLor.GeoMarketing.Shared.GeoLengthUnit unit) { return ApiTools.ToApi(unit); }
        /// <summary>
        /// Undefined and RangeDefined both give None, and ToApi turns None into RangeDefined, so
        /// Undefined does not survive a round trip.
        /// </summary>
        internal static SizeStaggerType ToInterfaces(this AttributeSizingMode mode) { return ApiTools.ToInterfaces(mode); }
        internal static AttributeSizingMode ToApi(this SizeStaggerType type) { return ApiTools.ToApi(type); }
    }
}
