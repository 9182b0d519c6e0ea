/*
 * Exposes a backend map scale element tied to one map. The map is found by matching the backend
 * map's key against Layout.AllMaps13. Description is converted with ApiTools in both directions on
 * every access, and Font is read and written through that Description. When the backend reports a
 * change carrying the MapScaleElement flag, Application raises a MapScaleElementChanged event for
 * this element.
 */
using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

using IL = SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// A scale element is connected to a map and shows the scale of that map
    /// </summary>
    public class MapScaleElement : LayoutElement, IMapConnectedElement
    {
        #region Linked map

        #region property Map
        /// <summary>
        /// Gets the map element which is connected to this map scale element
        /// </summary>
        public Map Map
        {
            get
            {
                // Returns null when the backend has no map, or when no API map in AllMaps13 has
                // the backend map's layout key.
                IL.IMap iMap = ((IL.IMapScaleElement)this.InternalLayoutElement).Map;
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

        public MapScaleDescription Description
        {
            get
            {
                IL.MapScaleDescription id = ((IL.IMapScaleElement)this.InternalLayoutElement).Description;
                // Each read converts the backend description into a new API object, so edits to it
                // take effect only when it is assigned back.
                MapScaleDescription ad = ApiTools.ToApi(id);
                return ad;
            }
            set
            {
                ((IL.IMapScaleElement)this.InternalLayoutElement).Description = ApiTools.ToInterfaces(value);
            }
        }


        public override bool HasFont
        {
            get
            {
                // Always true, because the font lives inside the scale description.
                return true;
            }
        }

        public override RgFont Font
        {
            get
            {
                return this.Description.Font;
            }
            set 
            {
                // Read-modify-write: the whole description is fetched, its font replaced and the
                // whole description written back, which also rewrites its other fields with their
                // current values.
                MapScaleDescription msd = Description;
                msd.Font = value;
                Description = msd;
            }
        }

        #endregion

        #region internal constructor

        internal MapScaleElement(IL.IMapScaleElement ims, ProjectResource resource)
            : base(ims, resource)
        {
            InitType(RgLayoutElementType.MapScale);
        }

        #endregion internal constructor
    
        #region method BackendChanged

        protected override void BackendElementChanged(object sender, int changes, bool causedByYou, object[] data)
        {
            IL.LayoutElementChangeTypes types = (IL.LayoutElementChangeTypes)changes;
            base.BackendElementChanged(sender, changes, causedByYou, data);

            // The event is raised only when the change flags include MapScaleElement; other
            // changes are left to the base handler.
            if ((types & IL.LayoutElementChangeTypes.MapScaleElement) != 0)
            {
                Application.Raise_MapScaleElementChanged(this);
            }
        }
        #endregion

    }
}
