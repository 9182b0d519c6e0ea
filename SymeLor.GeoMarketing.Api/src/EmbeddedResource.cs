using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api {
    /// <summary>
    /// Represents an embedded resource
    /// </summary>
    public class EmbeddedResource {

        #region "Private Variables "
        /// <summary>
        /// The internal resource.
        /// </summary>
        private GeoMarketing.Interfaces.IEmbeddedResource _InternalResource;

        /// <summary>
        /// The project.
        /// </summary>
        private Project _Project;
        #endregion "Private Variables "

        #region "Public Properties"
        /// <summary>
        /// The name of the resource.
        /// </summary>
        public string Name {
            get {
                // Resources whose internal name lacks the user prefix read back as an empty
                // string, not as their stored name.
                return GetExternalName(_InternalResource.Name);
            }
            set {
                // The prefix is always prepended, so a name read from Name and written back
                // round-trips unchanged. For example "logo" is stored as "userResourcelogo".
                _InternalResource.Name = GetInternalName(value);
            }
        }

        /// <summary>
        /// Returns the key of the resource.
        /// </summary>
        public string Key {
            get {
                return _InternalResource.Key;
            }
        }

        /// <summary>
        /// A stream containing the data of the resource.
        /// </summary>
        public System.IO.Stream ResourceStream {
            get {
                return _InternalResource.ResourceStream;
            }
        }
        #endregion "Public Properties"

        #region "Constructors"
        /// <summary>
        /// Internal constructor.
        /// </summary>
        /// <param name="project">The project the resource belongs to.</param>
        /// <param name="ier">The internal resource.</param>
        internal EmbeddedResource(Project project, GeoMarketing.Interfaces.IEmbeddedResource ier) {
            _Project = project;
            _InternalResource = ier;
        }
        #endregion "Constructors"

        #region "Public Methods"
        /// <summary>
        /// Returns true if the internal name is a user resource. User resources are the only resources visible to the api.
        /// </summary>
        /// <param name="internalName"></param>
        internal static bool IsUserResource(string internalName) {
            // The check is case-sensitive and culture-sensitive because StartsWith(string) uses
            // the current culture. A null name throws.
            return internalName.StartsWith("userResource");
        }
        /// <summary>
        /// Returns an internal name for resource.
        /// </summary>
        /// <param name="name"></param>
        internal static string GetInternalName(string name) {
            return "userResource" + name;
        }
        /// <summary>
        /// Returns an external name.
        /// </summary>
        /// <param name="name"></param>
        internal static string GetExternalName(string name) {
            if (!IsUserResource(name))
                return "";

            // Strips exactly the prefix length: "userResourcelogo" becomes "logo", and the bare
            // prefix becomes "".
            return name.Remove(0, "userResource".Length);
        }
        #endregion "Public Methods"

    }
}
