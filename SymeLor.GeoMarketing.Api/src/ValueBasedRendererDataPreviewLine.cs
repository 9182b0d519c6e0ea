namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// One line of the legend preview of a characteristics presentation: a value of the
    /// description, its position in the description (which also gives its style), and how many
    /// shown objects of the layer hold it.
    /// </summary>
    public class ValueBasedRendererDataPreviewLine
    {
        public object Value;
        public int ValueIndex;
        public int ObjectCount;
    }
}
