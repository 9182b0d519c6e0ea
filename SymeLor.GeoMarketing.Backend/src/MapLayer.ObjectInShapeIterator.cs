using System.Collections.Generic;

using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class MapLayer
	{
		/// <summary>
		/// Receives the unsorted index of every object a renderer finds inside the check region
		/// and collects its key or changes its selection.
		/// </summary>
		private class ObjectInShapeIterator
		{
			public enum Action
			{
				CollectKey,
				Select,
				ToggleSelection
			}

			private readonly Action _action;
			private readonly MapLayer _mapLayer;
			private readonly Dictionary<int, bool> _keys = new Dictionary<int, bool>();

			public ObjectInShapeIterator(Action action, DrawManager drawManager, MapLayer mapLayer)
			{
				_action = action;
				_mapLayer = mapLayer;
			}

			/// <summary>
			/// The object keys collected with Action.CollectKey, each once.
			/// </summary>
			public Dictionary<int, bool> Keys
			{
				get { return _keys; }
			}

			public GraphicObjectAction Delegate
			{
				get { return new GraphicObjectAction(OnObject); }
			}

			private void OnObject(int unsortedIndex)
			{
				Layer layer = (Layer)_mapLayer.Layer;
				switch (_action)
				{
					case Action.CollectKey:
						_keys[layer.UnsortedIndexToKey_Impl(unsortedIndex)] = true;
						break;
					case Action.Select:
						((UserLayerView)layer.CurrentUserView).SetSelected_Unsorted(unsortedIndex, true);
						break;
					case Action.ToggleSelection:
						((UserLayerView)layer.CurrentUserView).Toggle_Unsorted(unsortedIndex);
						break;
				}
			}
		}
	}
}
