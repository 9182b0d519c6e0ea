using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api.Routing;
using backend = SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces;
namespace SymeLor.GeoMarketing.Api.Routing
{
    /// <summary>
    /// Provide information about an available routing provider.
    /// </summary>
    ///
    public class RoutingProvider : IRoutingProvider
    {
        #region Members
        private SymeLor.GeoMarketing.Interfaces.IRoutingIndex _BackendRoutingIndex;

        /// <summary>
        /// Gets the name of this provider.
        /// </summary>
        ///
        /// <value>
        /// A <see cref="System.String"/> value containing the nmame of this provider.
        /// </value>
        ///
        /// <seealso cref="SymeLor.GeoMarketing.Api.Routing.IRoutingProvider.Name"/>
        /// <seealso cref="Name"/>
        /// <seealso cref="ToString"/>
        ///
        /// <example>
        /// The following ocde sample prints the names for all available providers.
        /// <code>
        /// IRoutingProvider[] providers = routerApi.GetProviders();
        /// if(providers != null &amp;&amp; providers.Length > 0) {
        ///     foreach (IRoutingProvider rp in providers)
        ///         Console.WriteLine(rp.Name);
        /// }
        /// </code>
        /// </example>
        public string Name
        {
            // Returns an empty string, never null, when no backend index is wrapped, so ToString
            // and callers that print names need no null check.
            get { return (_BackendRoutingIndex==null)?"":_BackendRoutingIndex.Name; }
        }

        /// <summary>
        /// Retrieve a string representation of this <see cref="RoutingProvider"/> object.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="System.String"/> containing the provider name.
        /// </returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Exposes the wrapped backend index; RouterApi unwraps every provider through this before
        /// passing arrays to the backend.
        /// </summary>
        public SymeLor.GeoMarketing.Interfaces.IRoutingIndex InternalRouter
        {
            get
            {
                return _BackendRoutingIndex;
            }
        }

        /// <summary>
        /// Retrieve the background project which contains this routing provider.
        /// </summary>
        /// <param name="bgpTree">The list of available background projects.</param>
        /// <returns>The background project owning this routing provider or <code>null</code> if
        /// no matching background project could be found.</returns>
        public BackgroundProject GetContainingBackgroundProject(BackgroundProjectTree bgpTree)
        {
            BackgroundProject retProject = null;
            // Only the first referenced layer's project is consulted, so a provider whose layers
            // span several projects resolves to that first one.
            if (_BackendRoutingIndex != null &&
                _BackendRoutingIndex.ReferencedLayers != null &&
                _BackendRoutingIndex.ReferencedLayers.Length > 0)
            {
                string bgProjName = _BackendRoutingIndex.ReferencedLayers[0].Project.Name;
                // Matched by exact FullName equality; if no background project matches, the result
                // stays null rather than throwing.
                foreach (BackgroundProject bgp in bgpTree.AvailableBackgroundProjects) {
                    if (bgp.FullName == bgProjName) {
                        retProject = bgp;
                        break;
                    }
                }
            }
            else
            {
                // A missing index or one with no referenced layers is reported as an argument
                // error, not as a null result.
                throw new ArgumentException("The RoutingProvider is null or corrupt.");
            }
            return retProject;
        }
        #endregion

        #region internal Constructor
        internal RoutingProvider(SymeLor.GeoMarketing.Interfaces.IRoutingIndex backendRoutingIndex)
        {
            _BackendRoutingIndex = backendRoutingIndex;
        }
        #endregion
    }
    
}
