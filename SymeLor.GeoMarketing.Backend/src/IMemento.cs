/*
 * Declares the undo state interface, which exposes only an integer memory size.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public interface IMemento
    {
        int MemorySize { get; }
    }
}
