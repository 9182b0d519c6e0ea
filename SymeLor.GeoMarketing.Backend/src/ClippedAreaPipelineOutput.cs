using System.Drawing;

namespace SymeLor.GeoMarketing.Backend
{
    // if during Clipper the output points must be modified, pass a delegate like this
    internal delegate void ClippedAreaPipelineOutput(PointF pt);
}
