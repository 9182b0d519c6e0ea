/*
 * Holds the data of a project explorer drag: the dragged nodes, resource keys, resource type and
 * folder, stored unchecked by the constructor.
 */
namespace SymeLor.GeoMarketing.Api
{
    public class ProjectExplorerDragObject
    {
        /// <summary>
        /// Typed as object, so readers must cast it back to the node collection type.
        /// </summary>
        public object SelectedNodes;
        public string[] ResourceKeys;
        public ProjectResourceType ResourceType;        
        public ProjectFolder ProjectFolder;

        public ProjectExplorerDragObject(  object selectedNodesCollection  , string[] keys, ProjectResourceType it, ProjectFolder Folder)
        {
            SelectedNodes = selectedNodesCollection;
            ResourceKeys = keys;
            ResourceType = it;
            this.ProjectFolder = Folder;
        }
    }
}
