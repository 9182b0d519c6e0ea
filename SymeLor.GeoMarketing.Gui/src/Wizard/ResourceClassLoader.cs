/*
 * Declares an empty class with only a default constructor, holding no state or behavior.
 */
namespace SymeLor.GeoMarketing.Gui.Wizard
{
    class ResourceClassLoader
    {
        public ResourceClassLoader()
        {
        }
    }
}
