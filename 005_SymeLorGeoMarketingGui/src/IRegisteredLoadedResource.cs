using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A project resource a plug-in keeps loaded, and how often (ExternalModuleManager counts
    /// these loads before a resource may be closed).
    /// </summary>
    public interface IRegisteredLoadedResource
    {
        ProjectResource Resource { get; }
        int LoadCount { get; }
    }
}
