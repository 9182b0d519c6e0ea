using System;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Presentation description for cluster maps of point layers. It is a class, so a cache
    /// lookup can answer null when it holds no description for a layer.
    /// </summary>
    [Serializable]
    public class ClusterPresentationDescription
    {
        /// <summary>
        /// The description holds no members yet, so the copy is a new empty description.
        /// </summary>
        public ClusterPresentationDescription DeepClone()
        {
            return new ClusterPresentationDescription();
        }

        /// <summary>
        /// Compares by content; with no members any other description is equal, null is not.
        /// </summary>
        public bool MembersEqual(ClusterPresentationDescription other)
        {
            return other != null;
        }
    }
}
