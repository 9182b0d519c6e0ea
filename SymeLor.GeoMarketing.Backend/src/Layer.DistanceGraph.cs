using System;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer
    {
        /// <summary>
        /// True when the layer stores a distance graph with at least one edge; ClearDistanceGraph
        /// sets the edge count to 0.
        /// </summary>
        public unsafe bool HasDistanceGraph
        {
            get
            {
                long offset = MatrixOffset;
                return offset >= 0 && _project.ReadInt(offset, sizeof(RGX_BlockHeader), _key) > 0;
            }
        }
    }
}
