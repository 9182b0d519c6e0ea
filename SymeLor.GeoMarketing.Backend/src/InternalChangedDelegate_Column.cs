/*
 * Declares an internal callback that receives a single integer column identifier.
 */
namespace SymeLor.GeoMarketing.Backend
{
    internal delegate void InternalChangedDelegate_Column(int columnID);
}
