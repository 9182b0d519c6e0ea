/*
 * Keeps one backend marking per layer on a map selection pane. A marking is created the first time
 * GetSelection, SetColor or SetSelection touches a layer. The dictionary maps each API layer to
 * the int handle the backend returned, and RemoveLayer drops both. GetLayers lists only layers
 * that currently have a marking, and Close disposes the backend pane without clearing the
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    public class MapSelectionPane
    {
        private SymeLor.GeoMarketing.Interfaces.IMapSelectionPane _InternalPane;
        private Project _Project;
        private Map _Map;
        private Dictionary<Layer, int> _layers = new Dictionary<Layer, int>();

        internal MapSelectionPane(Project project, Map map, SymeLor.GeoMarketing.Interfaces.IMapSelectionPane internalPane)
        {
            _InternalPane = internalPane;
            _Project = project;
            _Map = map;
        }

        private void CheckExists(Layer l)
        {
            if (_layers.ContainsKey(l))
                return;

            // Reached only for layers with no marking yet, so each layer gets one CreateMarking
            // call until it is removed.
            _layers[l] = _InternalPane.CreateMarking(l.InternalLayer);
        }

        public int[] GetSelection(Layer layer)
        {
            CheckExists(layer);
            int[] e = _InternalPane.GetSelection(_layers[layer]);
            return e;
        }

        public Layer[] GetLayers()
        {
            Layer[] res = new Layer[_layers.Count];
            // Order follows the dictionary's key enumeration, which is not guaranteed to be
            // insertion order.
            _layers.Keys.CopyTo(res, 0);
            return res;
        }

        public Map LinkedMap
        {
            get { return _Map; }
        }

        public void RemoveLayer(Layer layer)
        {
            // A layer without a marking is ignored, and no backend call is made.
            if (!_layers.ContainsKey(layer))
                return;

            _InternalPane.RemoveMarking(_layers[layer]);
            _layers.Remove(layer);
        }

        public void SetColor(Layer layer, System.Drawing.Color color)
        {
            CheckExists(layer);
            _InternalPane.SetColor(_layers[layer], color);
        }

        public void SetSelection(Layer layer, int[] objectKeys)
        {
            CheckExists(layer);
            _InternalPane.SetSelection(_layers[layer], objectKeys);
        }

        public void Close()
        {
            _InternalPane.Dispose();
        }
    }
}
