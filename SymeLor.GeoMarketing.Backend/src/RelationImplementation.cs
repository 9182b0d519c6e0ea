using System;
using System.Collections.Generic;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The kind-specific part of a relation: how the object keys of the from layer map to those
	/// of the to layer and back, and how that is stored in the relation's XML. The instance is
	/// also the relation's memento (Relation.CreateMemento hands it out as it is).
	/// </summary>
	internal abstract class RelationImplementation : IMemento, IDisposable
	{
		/// <summary>
		/// The relation this implementation belongs to.
		/// </summary>
		protected internal Relation _relation;

		protected RelationImplementation(Relation rel)
		{
			_relation = rel;
		}

		public virtual int MemorySize
		{
			get { return 64; }
		}

		public abstract void Dispose();

		/// <summary>
		/// Can the relation be used? By default while both layers exist.
		/// </summary>
		public virtual bool IsValid
		{
			get { return _relation != null && _relation.FromLayer_Impl != null && _relation.ToLayer_Impl != null; }
		}

		public abstract IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey);

		public abstract IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey);

		public abstract ILayer[] ReferencedLayers { get; }

		/// <summary>
		/// Adds the kind-specific attributes and child elements to the relation element.
		/// </summary>
		public abstract void CreateXml(Project project, XmlElement parent, bool saveBlocks);

		public abstract RelationType Type { get; }

		/// <summary>
		/// Saves relations this one is built from (inferred relations).
		/// </summary>
		public virtual void SaveReferencedRelations()
		{
		}

		/// <summary>
		/// Undoes unsaved changes of the implementation's own data.
		/// </summary>
		public virtual void Revert()
		{
		}

		/// <summary>
		/// Frees the data the implementation keeps in the project file.
		/// </summary>
		public virtual void DeleteData()
		{
		}

		/// <summary>
		/// The offset of the implementation's next data block for a serial operation; -1 when
		/// there is none.
		/// </summary>
		public virtual long GetBaseOffset(int blockCode)
		{
			return -1;
		}

		/// <summary>
		/// Copies the implementation's data blocks of the source into the target project.
		/// </summary>
		public virtual void DuplicateBlocks(RelationImplementation source, Project sourceProject, Project targetProject)
		{
		}

		internal abstract bool CanCloneForNewLayers { get; }

		internal abstract RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation);

		/// <summary>
		/// Adds the relations this one depends on.
		/// </summary>
		internal virtual void CollectKeepRelations(Dictionary<Relation, bool> relations)
		{
		}

		/// <summary>
		/// Prepares the export of the relation together with the exported members.
		/// </summary>
		internal virtual void PrepareExport(List<IProjectMember> exportedMembers)
		{
		}

		/// <summary>
		/// Adds the columns the relation depends on.
		/// </summary>
		internal virtual void CollectColumns(Dictionary<Column, bool> cols)
		{
		}

		#region geometric relations
		/// <summary>
		/// Registers the change events of both layers; any change of objects or geometry can
		/// change which objects are related.
		/// </summary>
		protected void RegisterLayerEvents()
		{
			if (_relation == null || _relation.FromLayer_Impl == null || _relation.ToLayer_Impl == null)
				return;
			EventHub.Register(HandleLayerEvent, _relation.FromLayer_Impl, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleLayerEvent, _relation.ToLayer_Impl, EventHub.EventType.ObjectsChanged);
		}

		private void HandleLayerEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			Layer layer = sender == _relation.FromLayer_Impl ? _relation.FromLayer_Impl : _relation.ToLayer_Impl;
			EventHub.ObjectRange range;
			if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
				range = new EventHub.ObjectRange(0, layer.PhysicalObjectCount_Impl - 1, 0, layer.LogicalObjectCount_Impl - 1, 0, layer.GetMaximumKey_Impl());
			else
				range = (EventHub.ObjectRange)args[0];
			if (sender == _relation.FromLayer_Impl)
				_relation.HandleFromChanged(ta, postEvent, range);
			else
				_relation.HandleToChanged(ta, postEvent, range);
		}

		/// <summary>
		/// The keys of all live objects of the layer.
		/// </summary>
		protected static IEnumerable<int> AllKeys(Layer layer)
		{
			for (int i = 0; i < layer.PhysicalObjectCount_Impl; i++)
			{
				if (!layer.IsDeletedOrGrouped_Impl(i))
					yield return layer.UnsortedIndexToKey_Impl(i);
			}
		}

		/// <summary>
		/// The centroid of the object with the key, or null for an unknown key.
		/// </summary>
		protected static System.Drawing.Point? Centroid(Layer layer, int key)
		{
			int index = layer.GetUnsortedObjectIndex(key);
			if (index < 0 || index >= layer.PhysicalObjectCount_Impl || layer.IsDeletedOrGrouped_Impl(index))
				return null;
			return layer.GetGeoObjectCentroid_Unsorted_Impl(index);
		}
		#endregion
	}

	/// <summary>
	/// An object of the contained (to) layer is related to an object of the containing (from)
	/// layer when its position (centroid) lies in the area of that object.
	/// </summary>
	internal class GeoPositionRelationImplementation : RelationImplementation
	{
		public GeoPositionRelationImplementation(Relation rel)
			: base(rel)
		{
			RegisterLayerEvents();
		}

		public GeoPositionRelationImplementation(Project project, XmlElement element, Relation rel)
			: this(rel)
		{
		}

		public override void Dispose()
		{
			EventHub.DeregisterAllForListener(this);
			GC.SuppressFinalize(this);
		}

		public override bool IsValid
		{
			get { return base.IsValid && _relation.FromLayer_Impl.Type == LayerType.Polygon; }
		}

		public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
		{
			if (!IsValid || _relation.FromLayer_Impl.GetUnsortedObjectIndex(fromKey) < 0)
				return new int[0];
			return _relation.ToLayer_Impl.GetOverlappedCentroids(_relation.FromLayer_Impl, new int[] { fromKey }, true);
		}

		public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
		{
			List<int> result = new List<int>();
			if (!IsValid)
				return result;
			System.Drawing.Point? centroid = Centroid(_relation.ToLayer_Impl, toKey);
			if (centroid == null)
				return result;
			// The boxes around the position give the candidates; each is checked exactly.
			foreach (int candidate in _relation.FromLayer_Impl.GetOverlappingKeys_Impl(new BoundingBox(centroid.Value)))
			{
				if (Array.IndexOf(_relation.ToLayer_Impl.GetOverlappedCentroids(_relation.FromLayer_Impl, new int[] { candidate }, true), toKey) >= 0)
					result.Add(candidate);
			}
			return result;
		}

		public override ILayer[] ReferencedLayers
		{
			get { return new ILayer[] { _relation.FromLayer_Impl, _relation.ToLayer_Impl }; }
		}

		public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
		{
		}

		public override RelationType Type
		{
			get { return RelationType.GeoPosition; }
		}

		internal override bool CanCloneForNewLayers { get { return true; } }

		internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
		{
			return new GeoPositionRelationImplementation(newRelation);
		}
	}

	/// <summary>
	/// Each object of the from layer is related to the object of the to layer whose centroid is
	/// nearest to its own centroid.
	/// </summary>
	internal class NearestPointRelationImplementation : RelationImplementation
	{
		public NearestPointRelationImplementation(Relation rel)
			: base(rel)
		{
			RegisterLayerEvents();
		}

		public NearestPointRelationImplementation(Project project, XmlElement element, Relation rel)
			: this(rel)
		{
		}

		public override void Dispose()
		{
			EventHub.DeregisterAllForListener(this);
			GC.SuppressFinalize(this);
		}

		private int Nearest(int fromKey)
		{
			System.Drawing.Point? centroid = Centroid(_relation.FromLayer_Impl, fromKey);
			if (centroid == null)
				return -1;
			int index = _relation.ToLayer_Impl.FindBestCentroidIndex_Impl(centroid.Value);
			return index < 0 ? -1 : _relation.ToLayer_Impl.UnsortedIndexToKey_Impl(index);
		}

		public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
		{
			if (!IsValid)
				yield break;
			int toKey = Nearest(fromKey);
			if (toKey >= 0)
				yield return toKey;
		}

		public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
		{
			if (!IsValid)
				yield break;
			foreach (int fromKey in AllKeys(_relation.FromLayer_Impl))
			{
				if (Nearest(fromKey) == toKey)
					yield return fromKey;
			}
		}

		public override ILayer[] ReferencedLayers
		{
			get { return new ILayer[] { _relation.FromLayer_Impl, _relation.ToLayer_Impl }; }
		}

		public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
		{
		}

		public override RelationType Type
		{
			get { return RelationType.NearestPoint; }
		}

		internal override bool CanCloneForNewLayers { get { return true; } }

		internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
		{
			return new NearestPointRelationImplementation(newRelation);
		}
	}
}
