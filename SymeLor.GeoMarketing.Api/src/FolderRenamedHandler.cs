/*
 * Callback type that receives the renamed ProjectFolder but not its former name.
 */
namespace SymeLor.GeoMarketing.Api {
    public delegate void FolderRenamedHandler(ProjectFolder folder);
}
