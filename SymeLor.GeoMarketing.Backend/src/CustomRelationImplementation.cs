/*
 * Holds an explicit list of from-key/to-key pairs that define the relation, with no rule deriving
 * them. Pairs come from Add or from "pair" elements in XML and are removed one at a time, by side,
 * or by CleanDeleted, which CreateXml runs before writing. Both constructors subscribe to
 * ObjectsChanged on the two layers, and HandleObjectsChanged notifies the relation only when a
 * changed key range touches a stored pair. Key conversion in either direction is a linear scan of
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using SymeLor.GeoMarketing;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	internal class CustomRelationImplementation : RelationImplementation
	{
		/// <summary>
		/// Each pair holds the from key at index 0 and the to key at index 1; the list keeps
		/// insertion order, and Add refuses a pair already present.
		/// </summary>
		private List<PairOf<int>> _pairs;

		public CustomRelationImplementation(Relation rel)
			: base(rel)
		{
			_pairs = new List<PairOf<int>>();
			EventHub.Register(HandleObjectsChanged, _relation.FromLayer_Impl, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleObjectsChanged, _relation.ToLayer_Impl, EventHub.EventType.ObjectsChanged);
		}

		/// <summary>
		/// Like the other constructor this one registers for layer changes, so pairs loaded from XML
		/// react to them.
		/// </summary>
		public CustomRelationImplementation(Project project, XmlElement element, Relation rel)
			: base(rel)
		{
			_pairs = new List<PairOf<int>>();
			foreach (XmlElement pair in element.SelectNodes("pair"))
			{
				// A missing attribute yields -1 for that side.
				int from = XmlTools.ParseIntAttribute(pair, "from", -1);
				int to = XmlTools.ParseIntAttribute(pair, "to", -1);
				_pairs.Add(new PairOf<int>(from, to));
			}
			EventHub.Register(HandleObjectsChanged, _relation.FromLayer_Impl, EventHub.EventType.ObjectsChanged);
			EventHub.Register(HandleObjectsChanged, _relation.ToLayer_Impl, EventHub.EventType.ObjectsChanged);
		}

		#region Properties

		public Layer FromLayer
		{
			get
			{
				return _relation.FromLayer_Impl;
			}
		}

		public Layer ToLayer
		{
			get
			{
				return _relation.ToLayer_Impl;
			}
		}

		#endregion

		#region IDisposable Members

		public override void Dispose()
		{
			EventHub.DeregisterAllForListener(this);
			System.GC.SuppressFinalize(this);
		}

		private void HandleObjectsChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (sender == _relation.FromLayer_Impl)
			{
				// Only events carrying a key range are considered, and the relation hears of them
				// only if some pair's from key lies between FromKey and ToKey inclusive; for a
				// range 10..20 a pair with from key 15 triggers the call, while pairs at 5 and 25
				// do not.
				if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange)
				{
					EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
					bool affected = false;
					foreach (PairOf<int> pair in _pairs)
					{
						if (pair[0] >= range.FromKey && pair[0] <= range.ToKey)
						{
							affected = true;
							break;
						}
					}
					if (!affected)
						return;
					_relation.HandleFromChanged(ta, postEvent, range);
				}
			}
			else if (sender == _relation.ToLayer_Impl)
			{
				// Same test on the to side, using each pair's to key.
				if (args != null && args.Length > 0 && args[0] is EventHub.ObjectRange)
				{
					EventHub.ObjectRange range = (EventHub.ObjectRange)args[0];
					bool affected = false;
					foreach (PairOf<int> pair in _pairs)
					{
						if (pair[1] >= range.FromKey && pair[1] <= range.ToKey)
						{
							affected = true;
							break;
						}
					}
					if (!affected)
						return;
					_relation.HandleToChanged(ta, postEvent, range);
				}
			}
		}
		#endregion

		#region Public Methods

		public bool Add(int from, int to)
		{
			PairOf<int> pair = new PairOf<int>(from, to);
			// Returns false when an equal pair is already stored, leaving the list unchanged.
			if (!_pairs.Contains(pair))
			{
				_pairs.Add(pair);
				return true;
			}
			return false;
		}

		public bool Remove(int from, int to)
		{
			PairOf<int> pair = new PairOf<int>(from, to);
			// Returns whether a matching pair was found; only the first equal entry is removed.
			return _pairs.Remove(pair);
		}

		public void RemoveFrom(int from)
		{
			// Walking backwards lets RemoveAt run without skipping the element that shifts into
			// the freed slot.
			for (int i = _pairs.Count - 1; i >= 0; i--)
				if (_pairs[i][0] == from)
					_pairs.RemoveAt(i);
		}

		public void RemoveTo(int to)
		{
			for (int i = _pairs.Count - 1; i >= 0; i--)
				if (_pairs[i][1] == to)
					_pairs.RemoveAt(i);
		}

		public void CleanDeleted()
		{
			// Without both layers no pair can be checked, so all are dropped.
			if (FromLayer == null || ToLayer == null)
			{
				_pairs.Clear();
				return;
			}
			for (int i = _pairs.Count - 1; i >= 0; i--)
			{
				int from, to, idxFrom, idxTo;
				PairOf<int> pair = _pairs[i];
				from = pair[0];
				to = _pairs[i][1];
				idxFrom = FromLayer.GetUnsortedObjectIndex(from);
				idxTo = ToLayer.GetUnsortedObjectIndex(to);

				// A pair goes when either key maps to an index outside its layer's physical object
				// range or to an object that is deleted or grouped.
				if (idxFrom < 0 || idxFrom >= FromLayer.PhysicalObjectCount_Impl || FromLayer.IsDeletedOrGrouped_Impl(idxFrom) ||
					idxTo < 0 || idxTo >= ToLayer.PhysicalObjectCount_Impl || ToLayer.IsDeletedOrGrouped_Impl(idxTo))
				{
					_pairs.RemoveAt(i);
				}
			}
		}
		#endregion

		public override IEnumerable<int> ConvertObjectKeys_FromTo(int fromKey)
		{
			foreach (PairOf<int> pair in _pairs)
				if (pair[0] == fromKey)
					yield return pair[1];
		}

		public override IEnumerable<int> ConvertObjectKeys_ToFrom(int toKey)
		{
			foreach (PairOf<int> pair in _pairs)
				if (pair[1] == toKey)
					yield return pair[0];
		}

		public override ILayer[] ReferencedLayers
		{
			get
			{
				return new ILayer[] { FromLayer, ToLayer };
			}
		}

		public override void CreateXml(Project project, XmlElement parent, bool saveBlocks)
		{
			// Cleaning first keeps pairs whose objects are gone out of the saved XML, and it
			// removes them from memory as well.
			CleanDeleted();
			XmlElement pairElement;
			foreach (PairOf<int> pair in _pairs)
			{
				pairElement = parent.OwnerDocument.CreateElement("pair");
				pairElement.SetAttribute("from", XmlTools.Format(pair[0]));
				pairElement.SetAttribute("to", XmlTools.Format(pair[1]));
				parent.AppendChild(pairElement);
			}
		}

		public override RelationType Type
		{
			get { return RelationType.Custom; }
		}

		/// <summary>
		/// Cloning is not supported, and CloneForNewLayers returns null to match.
		/// </summary>
		internal override bool CanCloneForNewLayers { get { return false; } }

		internal override RelationImplementation CloneForNewLayers(LayerUpdateSettings settings, Relation newRelation)
		{
			return null;
		}
	}
}
