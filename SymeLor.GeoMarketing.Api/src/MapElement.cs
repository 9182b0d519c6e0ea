using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// The base class for the api map elements (MapLayer and MapElementGroup).
    /// </summary>
    public class MapElement
    {
        /// <summary>
        /// A reference to the map.
        /// </summary>
        private Map _Map;

        /// <summary>
        /// The internal map element.
        /// </summary>
        protected GeoMarketing.Interfaces.IMapItem _InternalElement;

        /// <summary>
        /// Mark element as background project element.
        /// </summary>
        protected Map _BackgroundProjectMap;

        /// <summary>
        /// The internal mixin.
        /// </summary>
        protected GeoMarketing.Interfaces.IMapMixin _InternalMixin;

        /// <summary>
        /// Returns a reference to the map.
        /// </summary>
        public Map Map
        {
            get
            {
                CheckValidMapElement();
                return _Map;
            }
        }

        /// <summary>
        /// Gets the name of the element as the map shows it.
        /// </summary>
        public string Name
        {
            get
            {
                CheckValidMapElement();
                return _InternalElement.Name;
            }
        }

        /// <summary>
        /// The name, as the lists that offer map elements show it.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns the key of the map element.
        /// </summary>
        public string Key
        {
            get
            {
                CheckValidMapElement();
                return _InternalElement.Key.ToString();
            }
        }

        /// <summary>
        /// Remove the map element from a map.
        /// </summary>
        public virtual void Remove()
        {
            CheckValidMapElement();
            // Background elements are silently left in place with no event and no exception.
            if (IsBackgroundMapElement) {
                //remove not allowed
                return;
            }

            // The same CancelEventArgs is reused, so a cancel set by the element handler also
            // stops the map layer event from firing.
            System.ComponentModel.CancelEventArgs ce = new System.ComponentModel.CancelEventArgs(false);

            _Map.Application.Raise_BeforeRemoveMapElement(this, ce);
            if (ce.Cancel)
            {
                return;
            }

            if (this is MapLayer)
            {
                _Map.Application.Raise_BeforeRemoveMapLayer((MapLayer)this, ce);
                if (ce.Cancel)
                {
                    return;
                }
            }

            // This runs only after both before-events pass without cancelling.
            _InternalElement.Remove();

            // Refreshes the map only when a transaction is open, according to the method's name.
            _Map.UpdateIfInsideTransaction();
        }

        /// <summary>
        /// Returns the index position of the element within it's parent group.
        /// Returns -1 if the element has no parent group.
        /// </summary>
        public int ElementIndex
        {
            get
            {
                CheckValidMapElement();
                if (Parent == null)
                {
                    return -1;
                }
                for (int iLoop = 0; iLoop < Parent.MapElements.Count; iLoop++)
                {
                    // Matches by key, not reference, because Parent returns fresh wrapper objects.
                    if (Parent.MapElements[iLoop].Key == this.Key)
                    {
                        return iLoop;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Moves the map element to the specified group at position within the group.
        /// </summary>
        public void MoveTo(MapElementGroup parentGroup, int position)
        {
            CheckValidMapElement();
            if (IsBackgroundMapElement) {
                return;
            }
            // The position is adjusted before the internal move so it counts the hidden mixin
            // items too.
            position = adjustMovePosition(parentGroup, position);
            _InternalElement.MoveTo(parentGroup.InternalGroup, position);
            this.Map.UpdateIfInsideTransaction();
        }

        /// <summary>
        /// Returns the position at which this map element draws (i.e all elements visible and ordered from first drawn to
        /// last drawn). Starts at 0.
        /// </summary>
        public int DrawPosition {
            get {
                // The indices count only the elements that GetAllChildElements returns with false.
                // This getter skips the validity check that the other members do.
                Collection<MapElement> all = _Map.ElementRoot.GetAllChildElements(false);
                for (int i = 0; i < all.Count; i++) {
                    if (all[i].Key == Key) {
                        return i;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns the parent group of the element.
        /// </summary>
        public MapElementGroup Parent
        {
            get
            {
                CheckValidMapElement();
                var group = _InternalElement.Group;
                if (group == null)
                {
                    return null;
                }

                return (MapElementGroup)Map.ElementRoot.SearchElementByKey(group.Key.ToString());
            }
        }

        /// <summary>
        /// Gets or sets whether the map element is drawn.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                CheckValidMapElement();
                return _InternalElement.Visible;
            }
            set
            {
                CheckValidMapElement();
                _InternalElement.Visible = value;
            }
        }

        /// <summary>
        /// Background project?
        /// </summary>
        public bool IsBackgroundMapElement
        {
            get
            {
                return (_BackgroundProjectMap != null);
            }
        }

        /// <summary>
        /// Returns the internal map element of the map element.
        /// </summary>
        public GeoMarketing.Interfaces.IMapItem InternalElement
        {
            get
            {
                CheckValidMapElement();
                return _InternalElement;
            }
        }

        #region "Internal Code"
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="imi">The internal map element.</param>
        /// <param name="containingMixin">The containing mixin.</param>
        internal MapElement(Map map, GeoMarketing.Interfaces.IMapItem imi, GeoMarketing.Interfaces.IMapMixin containingMixin)
        {
            _Map = map;
            _InternalElement = imi;
            _InternalMixin = containingMixin;
        }

        /// <summary>
        /// Set background project reference, always call after class creation.
        /// </summary>
        internal void SetBackgroundProjectMap(Map bkProjectMap) {
            _BackgroundProjectMap = bkProjectMap;
        }

        #endregion "Internal Code"
        /// <summary>
        /// Check if the object is still valid.
        /// </summary>
        private void CheckValidMapElement()
        {
            // Throws only when both references are null. An element with just one of them null
            // passes.
            if ((_Map == null) && (_InternalElement == null))
            {
                throw new Exception (RegioApplication.StringTable.Get("Err_InvalidMapElement"));
            }
        }

        /// <summary>
        /// Adjust position where query is made against map.ElementRoot, and therefore does not include background project
        /// elements.
        /// </summary>
        /// <param name="parentGroup"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private int adjustMovePosition(MapElementGroup parentGroup, int position) {
            int offset = position;
            for (int i = 0; i < parentGroup.InternalGroup.Items.Count; i++) {
                GeoMarketing.Interfaces.IMapItem item = parentGroup.InternalGroup.Items[i];
                if (item is GeoMarketing.Interfaces.IMapMixin) {
                    //background projects are added like this
                    BackgroundMap bMap = Map.Application.BackgroundProjectTree.FindLayout(((GeoMarketing.Interfaces.IMapMixin)item).MetadataKey);
                    // Each mixin item without a background layout, sitting before the requested
                    // slot, pushes the target one step further. For example, position 2 with such
                    // an item at index 0 becomes 3.
                    if (bMap == null && offset > i) {
                        offset++;
                    }
                }
            }
            return offset;
        }
    }
}
