/*
 * Callback type that receives a resource and a Boolean visibility flag; it is marked obsolete
 * without the error flag, so existing uses still build.
 */
using System;

namespace SymeLor.GeoMarketing.Api
{
    [Obsolete("Use the SymeLor.GeoMarketing.Gui.GuiComponentAccessor instead")]
    public delegate void GuiResourceVisibleChangedHandler(
        ProjectResource resource, Boolean IsVisible);
}
