/*
 * Tracks layers that this provider opened in the project so they can be closed again later. Load
 * records a layer's BaseLayer in _LoadedLayers, while BeginChangeLayer and EndChangeLayer bracket
 * an edit and store, per layer, whether the end should save it and close it. Reset closes every
 * layer Load opened and every pending edit entry marked for closing, then empties both lists. A
 * layer already open locally when Load or BeginChangeLayer sees it is not loaded by them.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using System.Collections.ObjectModel;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Loads layers that are needed temporarily.
    /// Holds a list with all loaded layers, that are closed (if not open before) 
    /// when Reset is called.
    /// </summary>
    internal class ProjectLayerProvider
    {
        #region LayerHelper

        /// <summary>
        /// One pending edit; the flags are fixed by BeginChangeLayer from how the layer was found
        /// and read once by EndChangeLayer or Reset.
        /// </summary>
        private class ChangingLayerListEntry
        {
            public Layer Layer;
            public bool SaveWhenChanged;
            public bool CloseWhenChanged;

            public ChangingLayerListEntry(Layer layer, bool saveWhenChanged, bool closeWhenChanged)
            {
                Layer = layer;
                SaveWhenChanged = saveWhenChanged;
                CloseWhenChanged = closeWhenChanged;
            }
        }

        #endregion


        #region Private-Attributes

        private Collection<Layer> _LoadedLayers = new Collection<Layer>();
        private Collection<ChangingLayerListEntry> _ChangingLayers = new Collection<ChangingLayerListEntry>();

        #endregion

        /// <summary>
        /// Checks if a layer is already loaded.
        /// </summary>
        public bool IsLoaded(Layer layer)
        {
            // Compares against the argument's BaseLayer because Load stores base layers, so two
            // layers sharing a base layer count as loaded together.
            foreach (Layer l in _LoadedLayers)
                if (l.Equals(layer.BaseLayer))
                    return true;

            return false;
        }

        /// <summary>
        /// Loads a layer 
        /// </summary>
        public void Load(Layer layer)
        {
            // Skips layers already tracked or open locally, so a layer is loaded and added at most
            // once and Reset only closes layers that were not open before Load.
            if (!IsLoaded(layer) && !layer.IsLocalOpen)
            {
                GuiManager.RegioApplication.Project.LoadResource(layer);
                _LoadedLayers.Add(layer.BaseLayer);
            }
        }

        public void BeginChangeLayer(Layer layer)
        {
            // A second Begin for a layer already in an edit is ignored; edit entries are matched
            // by the layer itself, not by its BaseLayer.
            if (IsChanging(layer) != null) return;
            if (!IsLoaded(layer))
            {
                if (layer.IsLocalOpen)
                {
                    // Already open locally: End neither saves nor closes it.
                    _ChangingLayers.Add(new ChangingLayerListEntry(layer, false, false));
                }
                else
                {
                    GuiManager.RegioApplication.Project.LoadResource(layer);
                    // Loaded here just for the edit, so End saves it and closes it again.
                    _ChangingLayers.Add(new ChangingLayerListEntry(layer, true, true));
                }
            }
            else
            {
                // Loaded earlier through Load: End saves it, and closing is left to Reset.
                _ChangingLayers.Add(new ChangingLayerListEntry(layer, true, false));
            }
        }

        public void EndChangeLayer(Layer layer)
        {
            ChangingLayerListEntry c = IsChanging(layer);
            if (c != null)
            {
                // Saving comes before closing so the changes are written while the resource is
                // still open.
                if (c.SaveWhenChanged) c.Layer.Save();
                if (c.CloseWhenChanged) GuiManager.RegioApplication.Project.CloseResource(c.Layer);
                _ChangingLayers.Remove(c);
            }
        }

        public void Reset()
        {
            foreach (Layer l in _LoadedLayers)
                GuiManager.RegioApplication.Project.CloseResource(l);
            _LoadedLayers.Clear();

            foreach (ChangingLayerListEntry c in _ChangingLayers)
                if (c.CloseWhenChanged) GuiManager.RegioApplication.Project.CloseResource(c.Layer);
            _ChangingLayers.Clear();
        }

        private ChangingLayerListEntry IsChanging(Layer layer)
        {
            foreach (ChangingLayerListEntry l in _ChangingLayers)
                if (l.Layer.Equals(layer)) return l;
            return null;
        }
    }
}
