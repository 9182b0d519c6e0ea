/*
 * A layout element that contains others, reachable by index or as a list, with Ungroup and a
 * bounding-box update.
 */
using System.Collections.Generic;
using System.Collections;

namespace SymeLor.GeoMarketing.Interfaces
{
    public interface IGroupElement : ILayoutElement
    {
        void Ungroup();
        int ElementCount { get; }
        ILayoutElement this[int index] { get; }
        IList Elements { get; }
        void UpdateBBox();
    }
}
