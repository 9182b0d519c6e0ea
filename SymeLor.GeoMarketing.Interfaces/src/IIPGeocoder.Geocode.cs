using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Resolves IP addresses to geographic positions.
    /// </summary>
    public interface IIPGeocoder : IProjectMember
    {
        /// <summary>
        /// Gets the geographic position of an IP address.
        /// </summary>
        /// <param name="ipAddress">the IP address to look up</param>
        /// <param name="found">true when a position was found</param>
        /// <returns>the geographic position</returns>
        Point Geocode(string ipAddress, out bool found);
    }
}
