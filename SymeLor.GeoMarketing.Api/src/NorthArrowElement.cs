/*
 * Exposes a backend north arrow element tied to one map. The map is found by comparing the backend
 * map's layout key with the keys of the maps in Layout.AllMaps13. Description is converted with
 * ApiTools in both directions, and a backend change carrying the NorthArrowElement flag makes
 * Application raise a NorthArrowElementChanged event after the base handler runs.
 */
using System;

using SymeLor.GeoMarketing.Shared;

using IL = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A north arrow element is connected to a map and shows the North arrow of that map
    /// </summary>
    public class NorthArrowElement : LayoutElement, IMapConnectedElement
    {
        #region Linked map
        #region property Map
        /// <summary>
        /// Gets the map element which is connected to this north arrow element
        /// </summary>
        public Map Map
        {
            get
            {
                // Returns null when the backend has no map, or when no API map in AllMaps13
                // matches the backend map's key.
                IL.IMap iMap = ((IL.INorthArrowElement)this.InternalLayoutElement).Map;
                if (iMap == null)
                {
                    return null;
                }

                Map[] allMapsApi = this.Layout.AllMaps13;
                foreach (Map mapApi in allMapsApi)
                {
                    if (mapApi.Key.Equals(((IL.ILayoutElement)iMap).Key))
                    {
                        return mapApi;
                    }
                }
                return null;
            }
        }
        #endregion
        #endregion
        #region property Description

        public NorthArrowDescription Description
        {
            get
            {
                IL.NorthArrowDescription id = ((IL.INorthArrowElement)this.InternalLayoutElement).Description;
                // Each read returns a newly converted API description, so changes reach the
                // backend only by assigning it back.
                NorthArrowDescription ad = ApiTools.ToApi(id);
                return ad;
            }
            set
            {
                ((IL.INorthArrowElement)this.InternalLayoutElement).Description = ApiTools.ToInterfaces(value);
            }
        }

        #region internal constructor
        internal NorthArrowElement(IL.INorthArrowElement ina, ProjectResource resource)
            : base(ina, resource)
        {
            InitType(RgLayoutElementType.NorthArrow);
        }
        #endregion
        #region method BackendChanged

        protected override void BackendElementChanged(object sender, int changes, bool causedByYou, object[] data)
        {
            IL.LayoutElementChangeTypes types = (IL.LayoutElementChangeTypes)changes;
            // The base class handles the notification first; only then is the north-arrow flag
            // checked.
            base.BackendElementChanged(sender, changes, causedByYou, data);

            if ((types & IL.LayoutElementChangeTypes.NorthArrowElement) != 0)
            {
                // Raised only when the change flags include NorthArrowElement.
                Application.Raise_NorthArrowElementChanged(this);
            }
        }
        #endregion

        #endregion
    }
}
