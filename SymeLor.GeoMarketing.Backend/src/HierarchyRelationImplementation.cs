/*
 * Relates an owner layer (the relation's from layer) to a member layer (its to layer) through the
 * layer hierarchy, so it stores and saves no state of its own. The constructor checks the ancestry
 * and subscribes to the layers and to the member columns along the owner-to-member chain;
 * HandleEvent turns their events into from-side, to-side or update-pending calls on the relation.
 * Owner-to-member conversion is delegated to GetMemberKeys_Transitive, and member-to-owner
 * conversion walks the owner path one member column at a time.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SymeLor.GeoMarketing;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend
{
	internal class HierarchyRelationImplementation : RelationImplementation
	{
		public HierarchyRelationImplementation(Relation rel)
			: base(rel)
		{
			// The check is skipped when the relation or either layer is null; otherwise the to
			// layer must be an ancestor of the from layer.
			if (rel != null &&
				rel.FromLayer_Impl != null &&
				rel.ToLayer_Impl != null &&
				!rel.ToLayer_Impl.IsAncestorOf(rel.FromLayer_Impl))
			{
				throw new ArgumentException();
			}
			RegisterEvent();
		}

		public HierarchyRelationImplementation(Project project, XmlElement element, Relation rel)
			: this(rel)
		{}

		private void RegisterEvent()
		{
			EventHub.Register(HandleReverted, _relation.FromLayer_Impl, EventHub.EventType.Reverted);
			EventHub.Register(HandleReverted, _relation.ToLayer_Impl, EventHub.EventType.Reverted);
			EventHub.Register(HandleEvent, MemberLayer, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleEvent, OwnerLayer, EventHub.EventType.MemberObjectsChanged);
			// Follows MemberLayer links from the owner layer, registering the member column of
			// each layer passed and stopping before the member layer itself or at a null link.
			for (Layer layer = OwnerLayer; layer != null && layer != MemberLayer; layer = layer.MemberLayer as Layer)
			{
				EventHub.Register(HandleEvent, layer.MemberColumn as Column, EventHub.EventType.DataChanged);
				EventHub.Register(HandleEvent, layer.MemberColumn as Column, EventHub.EventType.DataUpdatePending);
			}
		}

		private void DeregisterEvent()
		{
			EventHub.DeregisterAllForListener(this);
		}

		private void HandleReverted(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// IEventSource is disposed; it will be handled later by CheckCols
		}

		private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (type == EventHub.EventType.DataUpdatePending)
			{
				_relation.HandleUpdatePending(ta);
				return;
			}
			// Only the owner layer counts as the from side; events from the member layer or from
			// any member column are handled as to-side changes, with the whole layer as range when
			// none is given.
			if (sender == _relation.FromLayer_Impl)
			{
				EventHub.ObjectRange range;
				if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
					range = new EventHub.ObjectRange(0, _relation.FromLayer_Impl.PhysicalObjectCount_Impl - 1, 0, _relation.FromLayer_Impl.LogicalObjectCount_Impl - 1, 0, _relation.FromLayer_Impl.GetMaximumKey_Impl());
				else
					range = (EventHub.ObjectRange) args[0];
				_relation.HandleFromChanged(ta, postEvent, range);
			}
			else
			{
				EventHub.ObjectRange range;
				if (args == null || args.Length == 0 || !(args[0] is EventHub.ObjectRange))
					range = new EventHub.ObjectRange(0, _relation.ToLayer_Impl.PhysicalObjectCount_Impl - 1, 0, _relation.ToLayer_Impl.LogicalObjectCount_Impl - 1, 0, _relation.ToLayer_Impl.GetMaximumKey_Impl());
				else
					range = (EventHub.ObjectRange) args[0];
				_relation.HandleToChanged(ta, postEvent, range);
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			DeregisterEvent();
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Properties

		public Layer OwnerLayer
		{
			get
			{
				return _relation.FromLayer_Impl;
			}
		}

		public Layer MemberLayer
		{
			get
			{
				return _relation.ToLayer_Impl;
			}
		}

		#endregion

		public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
		{
			return ConvertObjectKeys_InnerTo(OwnerLayer, fromKey);
		}

		public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
		{
			return ConvertObjectKeys_InnerFrom(OwnerLayer, MemberLayer, toKey);
		}

		internal IEnumerable<int> ConvertObjectKeys_InnerFrom(Layer ownerLayer, Layer memberLayer, int memberKey)
		{
			int key = memberKey;
			bool reached = false;
			// Each layer on the path except the member layer supplies a member column; the current
			// key is located in that column's layer and replaced by its owner key, so at most one
			// key comes out.
			foreach (Layer layer in memberLayer.GetOwnerPath(ownerLayer))
			{
				if (key < 0)
					break;
				if (layer != memberLayer)
				{
					reached = true;
					Column memberCol = (Column)layer.MemberColumn;
					int index = memberCol.Layer.GetUnsortedObjectIndex(key);
					if (index < 0)
					{
						key = -1;
						break;
					}
					key = memberCol.GetOwnerKey(index);
				}
			}
			// If the path held only the member layer, reached stays false and nothing is returned;
			// a failed lookup sets key to -1 and likewise yields nothing.
			if (key >= 0 && reached)
				yield return key;
		}

		internal IEnumerable<int> ConvertObjectKeys_InnerTo(Layer layer, int ownerKey)
		{
			return MemberLayer.GetMemberKeys_Transitive(layer, ownerKey, false);
		}

		public override ILayer[] ReferencedLayers
		{
			get
			{
				return new ILayer[] { OwnerLayer, MemberLayer };
			}
		}

		/// <summary>
		/// Nothing is written because the relation's layers fully define it; the XML constructor
		/// ignores the element.
		/// </summary>
		public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
		{}

		public override RelationType Type
		{
			get { return RelationType.Hierarchy; }
		}

		internal override bool CanCloneForNewLayers { get { return true; } }

		internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
		{
			// The new instance runs the same ancestry check and registrations against the new
			// relation's layers.
			return new HierarchyRelationImplementation(newRelation);
		}
	}
}
