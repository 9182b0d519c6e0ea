using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// An edge of the routing graph between two vertices.
    /// </summary>
    public struct RoutingEdge
    {
        public RoutingVertex StartPoint;
        public RoutingVertex EndPoint;
        public float Kilometers;
        public byte Speed;
        public long ExtendedObjectIndex;
        public int HierarchyLevel;
        public bool IsExpress;

        /// <summary>
        /// Calculates the travel time of this edge in minutes for the given speed profile.
        /// </summary>
        public float Minutes(SpeedProfile speedProfile)
        {
            // Minutes per kilometre for this edge's speed class under the given profile.
            float factor = speedProfile.MinuteFactor(Speed);
            // Caps implausibly slow factors. Anything above 20 min/km is replaced by the factor
            // for speed class 3, which is itself capped at 20. For example, 2.5 km with a factor
            // of 35 gives 2.5 × 20 = 50 minutes at most.
            if (factor > 20f)
            {
                factor = Math.Min(20f, speedProfile.MinuteFactor(3));
            }
            // The result is in minutes. Zero kilometres gives zero whatever the speed.
            return Kilometers * factor;
        }
    }
}
