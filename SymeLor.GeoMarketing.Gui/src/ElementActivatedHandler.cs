using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Raised by the project explorer when an element of a layout's structure is activated:
    /// the layout, the section and page holding it, and the element (null for a page).
    /// </summary>
    public delegate void ElementActivatedHandler(Layout layout, Section section, Page page, LayoutElement element);
}
