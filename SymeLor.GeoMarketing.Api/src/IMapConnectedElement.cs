namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// This interface must be implemented for all Layouts and Layout
    /// elements that depend on a map object a layer object or a map layer
    /// object that is currently currated. Currate objects are the only 
    /// objects that can be edited.
    /// </summary>
    public interface IMapConnectedElement
    {
        /// <summary>
        /// Read-only, giving the map this element depends on.
        /// </summary>
        Map Map
        {
            get;
        }
    }
}
