using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using ThreadSync = SymeLor.GeoMarketing.Shared.ThreadSync;
using System.Web;
using System.Collections;
using System.Runtime.InteropServices;
using GM=SymeLor.GeoMarketing.Interfaces;
using Point=System.Drawing.Point;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Backend : IDisposable, IBackend, IProgress
	{
		/// <summary>
		/// Shared by every Backend instance, so clearing blocks through one instance affects all of
		/// them.
		/// </summary>
		private	static	CacheManager	_cacheManager = null;

		private	static	RawUndoDataStore	_rawUndoDataStore = null;

		private static long					_nextUndoTimestamp = 0;

		private static readonly string[] REFERENCE_PROJECT_SUFFIXES = new string[] {"symelor", "zgfk"};

		/// <summary>
		/// Null layers sort before non-null ones; two nulls compare equal.
		/// </summary>
		private	static	int CompareLayers(ILayer a, ILayer b)
		{
			if (a == null)
				return (b == null) ? 0 : -1;
			if (b == null)
				return 1;
			return MapLayer.AutosortCompare((Layer)a, (Layer)b);
		}

		/// <summary>
		/// Sorts the caller's metadataKeys array in place so that it follows the autosort order of
		/// each key's median layer. Keys with no background map get a null layer and therefore move
		/// to the front.
		/// </summary>
		public void OrderMixins(string[] metadataKeys)
		{
			if (_disposed)
				throw new System.ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
			// Each layer slot lines up with the key at the same index; Array.Sort moves the keys
			// together with the layers.
			MapLayer[] layers = new MapLayer[metadataKeys.Length];
			for (int i = 0; i < metadataKeys.Length; i++)
			{
				Map map = GetBackgroundMap(metadataKeys[i]);
				if(null != map)
					layers[i] = ((MapItemGroup)map.RootGroup).MedianLayer;
			}

			// sort together
			
			Array.Sort<MapLayer, string>(
				layers, metadataKeys, 
				new ComparerFromComparison<MapLayer>(CompareMapLayers));
		}

		/// <summary>
		/// Returns the first map that has at least one layer, taken from the first reference
		/// project whose layout matches the key. Returns null for a null key or when nothing
		/// matches.
		/// </summary>
		private Map GetBackgroundMap(string key)
		{
			if (key == null)
				return null;

			Map ret = null;

			foreach (Project p in ReferenceProjectsWithOverview)
				// in all reference projects with respect to reference projects hierarchy
			{
				Layout l = p.MemberByMetadata("LayoutKey", key) as Layout; // use of hierarchy
				if (null != l)
					// also in layouts with respect to reference projects hierarchy
				{
					foreach (ILayoutElement elt in l.Elements)
					{
						LayoutElement b = (LayoutElement)elt;
						if (b is Map)
						{
							Map m = (Map)b;
							if (m.MapLayerCount > 0)
							{
								ret = m;
								break;
							}
						}
					}
					// A matching layout whose maps are all empty does not stop the search; the
					// next project is tried.
					if (ret != null)
						// found also in layout as well as in its parent project, hence break out
						break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Same ordering as CompareLayers, but typed for MapLayer so it can be used with the keyed
		/// Array.Sort.
		/// </summary>
		static private int CompareMapLayers(MapLayer a, MapLayer b)
		{
			if (a == null)
				return (b == null) ? 0 : -1;
			if (b == null)
				return 1;
			return MapLayer.AutosortCompare(a, b);
		}

		
		public void CleanupCache()
		{
			_cacheManager.UncacheCleanBlocks();
		}

		public static DrawCache DrawCache { get { return _drawCache; } }

		/// <summary>
		/// Returns false and does not run the method when no marshal delegate is set.
		/// </summary>
		public bool MarshalToMainThread(Delegate method, params object[] parameters)
		{
			if (_marshalDelegate != null)
			{
				_marshalDelegate(method, parameters);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Marshals the method call to the main thread using the dedicated async 
		/// delegate, if available. Otherwise it is equivalent to calling 
		/// MarshalToMainThread. (Thus, this method always marshals 
		/// asynchronously, while MarshalToMainThread can both operate 
		/// synchronously and asynchronously.)
		/// </summary>
		public bool MarshalToMainThread_Async(Delegate method, params object[] parameters)
		{
			if (_asyncMarshalDelegate != null)
			{
				_asyncMarshalDelegate(method, parameters);
				return true;
			}
			return MarshalToMainThread(method, parameters);
		}

		public MarshalToMainThreadDelegate AsyncMarshalDelegate
		{
			get { return _asyncMarshalDelegate; }
			set { _asyncMarshalDelegate = value; }
		}

		public List<KeyValuePair<string, PairOf<int>>> GetCacheStatus()
		{
			return _cacheManager.GetPageStats();
		}

		public void MemoryCleanup()
		{
			_cacheManager.UncacheAllBlocks();
			GC.Collect();
		}
		
		/// <summary>
		/// Does nothing while a transaction is open.
		/// </summary>
		public static void FireGenericCommitEvent(bool postEvent)
		{
			if (CurrentTransaction != null)
				return;
			EventHub.FireEvent(null, null, EventHub.EventType.TransactionCommit, postEvent);
		}

		public DrawCacheStrategy DrawCacheStrategy
		{
			get { return _drawCache.Strategy; }
			set { _drawCache.Strategy = value; }
		}

		public AccessCheckStrategy AccessCheckStrategy
		{
			get { return _accessCheckStrategy; }
			set { _accessCheckStrategy = value; }
		}

		public IDataImporter CreateDataImporter()
		{
			return new DataImporter(this);
		}

		/// <summary>
		/// Initial map skin collection (copied from backend resources first, 
		/// then updated with any user-added items)
		/// </summary>
		public IEnumerable<MapSkin> Skins
		{
			get
			{
				return _skins;
			}
		}

		public IEnumerable<SkinDescription> AvailableSkins
		{
			get
			{
				foreach (MapSkin skin in _skins)
					yield return new SkinDescription(skin.ID, skin.Name, skin.Description);
			}
		}

		/// <summary>
		/// Add a new skin or overwrite an existing skin (the skin specified
		/// by the source code must have the same ID as the existing one).
		/// </summary>
		/// <param name="sourceCode"></param>
		public void AddSkin(XmlDocument sourceCode)
		{
			MapSkin s = new MapSkin(sourceCode);
			AddOrUpdateSkin(s);
		}

		/// <summary>
		/// Replaces the skin with the same ID or adds the skin to
		/// the collection of available skins.
		/// </summary>
		/// <param name="s"></param>
		void AddOrUpdateSkin(MapSkin s)
		{
			// IDs are compared by exact, case-sensitive string equality. An existing skin is
			// updated in place, so references to it stay valid.
			string id = s.ID;
			foreach (MapSkin m in _skins)
			{
				if (m.ID.Equals(id))
				{
					m.ReplaceWith(s);
					return;
				}
			}
			_skins.Add(s);
		}

		public bool PrefetchEnabled
		{
			get { return _cacheManager.PrefetchEnabled;  }
			set { _cacheManager.PrefetchEnabled = value; }
		}

		/// <summary>
		/// Explicit layout: the start point number takes bytes 0-3 and the routing vertex begins at
		/// byte 4.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		public struct ExtendedRoutingVertex : IComparable<ExtendedRoutingVertex>, IEquatable<ExtendedRoutingVertex>
		{
			[FieldOffset(0)]
			public int StartPointNumber;

			[FieldOffset(4)]
			public GM.RoutingVertex RoutingVertex;

			public ExtendedRoutingVertex(Point position, sbyte level, int startPointNumber)
			{
				RoutingVertex = new GM.RoutingVertex(position, level);
				StartPointNumber = startPointNumber;
			}

			public ExtendedRoutingVertex(GM.RoutingVertex routingVertex, int startPointNumber)
			{
				RoutingVertex = routingVertex;
				StartPointNumber = startPointNumber;
			}

			/// <summary>
			/// Orders by vertex first and then by start point number, so entries for the same
			/// vertex from different start points sit next to each other.
			/// </summary>
			public int CompareTo(ExtendedRoutingVertex other)
			{
				if (!RoutingVertex.Equals(other.RoutingVertex))
					return RoutingVertex.CompareTo(other.RoutingVertex);

				return StartPointNumber.CompareTo(other.StartPointNumber);
			}

			public bool Equals(ExtendedRoutingVertex other)
			{
				return (RoutingVertex.Equals(other.RoutingVertex) && StartPointNumber == other.StartPointNumber);
			}

		}

		struct AStarDistance : IComparable<AStarDistance>
		{
			public float DistanceEstimate;

			public float RealDistance;

			public float OtherDistance;

			public AStarDistance(float distance, float estimate, float otherDistance)
			{
				RealDistance = distance;
				DistanceEstimate = estimate;
				OtherDistance = otherDistance;
			}

			/// <summary>
			/// Orders by the estimate first and breaks ties on real distance; OtherDistance does
			/// not affect the order.
			/// </summary>
			public int CompareTo(AStarDistance other)
			{
				if (DistanceEstimate != other.DistanceEstimate)
					return DistanceEstimate.CompareTo(other.DistanceEstimate);

				return RealDistance.CompareTo(other.RealDistance);
			}
		}

		public struct IsochronAreaDescription
		{
			public GM.UnboundGeoObject GeoData;

			public List<PairOf<int>> OverlappingZones;

			public float MinimumDistanceBound;
			public double[] Potentials;
		}

		/// <summary>
		/// Several fields overlap: EndVertex and RciIndex both start at byte 17, and
		/// ExtendedObjectIndex starts at 21. Only the fields that belong to the current event type
		/// hold meaningful data.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 1)]
		struct RoutingEvent
		{
			[FieldOffset(0)]
			public RoutingEventType Type;
			[FieldOffset(1)]
			public int CenterIndex;

			// For vertices, where (CenterIndex, EndVertex) form the vertex tuple.
			[FieldOffset(5)]
			public MultiRouterEdgeId EdgeId;

			// For edges: the estimated potentials of the graph vertices at both edge ends
			// are stored in TotalVertexPotential[startvertex] and
			// TotalVertexPotential[endvertex], (respectively).
			// TotalEdgePotential stores the total area potential of the edge (from which we
			// then cut away the estimated potential outside the isochron)
			[FieldOffset(40)]
			public double[] TotalEdgePotential;

			/// <summary>
			/// (For vertices:)
			/// The vertex object index has CenterIndex.
			/// To calculate the OIndex of the "other" object
			/// (used to test whether we already had this vertex or not), flip
			/// its zero/nonzero exit status
			/// </summary>
			[FieldOffset(17)]
			public GM.RoutingVertex EndVertex;

			/// <summary>
			/// (For edges:)
			/// The distance between the edge (start) and the graph vertex 1.1.
			/// </summary>
			[FieldOffset(26)]
			public float EdgeStartDistance;
			[FieldOffset(30)]
			public float EdgeEndDistance;


			// Subroutine events ("internal" events)

			// AStarSearch 
			[FieldOffset(17)]
			public int RciIndex;

			// RadiusSearch
			[FieldOffset(21)]
			public long ExtendedObjectIndex;
		}

		enum RoutingEventType : byte
		{
			GraphVertex = 0,
			PotentialVertex = 1
		}
	}
}
