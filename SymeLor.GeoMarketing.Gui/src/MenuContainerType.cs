using System;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// The menu containers an IntrinsicMenuController can be requested for (see
    /// GuiComponentAccessor.GetIntrinsicMenuController). The values are those of the obsolete
    /// Api.Gui.MenuContainerType, which this enumeration replaces.
    /// </summary>
    public enum MenuContainerType
    {
        MapControl = 0,
        ProjectExplorer = 1,
        TemplateExplorer = 2,
        LayerTable = 3,
        Layout = 4,
        Main = 5,
    }
}
