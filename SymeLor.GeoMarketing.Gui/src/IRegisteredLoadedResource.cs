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
        /// <summary>Whether the GUI may delete the resource although the plug-in holds it.</summary>
        bool MayGuiDelete { get; }
        /// <summary>Called before the resource (or, for a layer, a layer of the same base layer) is deleted.</summary>
        void BeforeDelete(ProjectResource resource);
    }
}
