using System.Drawing;

namespace SymeLor.GeoMarketing.Shared.Huff
{
    /// <summary>
    /// A location added in a what-if scenario. RelocationIndex is the index of the existing
    /// location it replaces, or negative for a plain new location.
    /// </summary>
    public struct HuffWhatIfLocation
    {
        public string Name;
        public Point GeoLocation;
        public double Attraction;
        public int RelocationIndex;
    }
}
