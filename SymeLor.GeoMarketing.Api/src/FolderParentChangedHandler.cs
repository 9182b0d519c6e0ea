/*
 * Callback type that receives the ProjectFolder concerned and returns nothing.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void FolderParentChangedHandler(ProjectFolder folder);
}
