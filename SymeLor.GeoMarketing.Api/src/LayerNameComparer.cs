using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Orders layers by name, as string.Compare does.
    /// </summary>
    internal class LayerNameComparer : IComparer<Layer>
    {
        public int Compare(Layer x, Layer y)
        {
            return string.Compare(x.Name, y.Name);
        }
    }

    /// <summary>
    /// Orders layouts by name, as string.Compare does.
    /// </summary>
    internal class LayoutNameComparer : IComparer<Layout>
    {
        public int Compare(Layout x, Layout y)
        {
            return string.Compare(x.Name, y.Name);
        }
    }
}
