/*
 * Keeps an ordered list of child layout elements and makes them act as one element. Most
 * operations on the group (drawing, shifting, stretching, storing, exporting, key and reference
 * updates) run the same operation on every child in list order, often recursing into nested
 * groups. After the children move or change, the bounding box is rebuilt from their rectangles.
 * The public accessors read the list inside a transaction under the owner's read lock. Ungroup,
 * delete and child removal go through the owner's transactions and mementos, so undo can restore
 * the child list, the rectangle and the parent group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using Infragistics.Documents.Reports.Graphics;
using Infragistics.Documents.Reports.Utils;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Nested groups are ordinary children, so searches, flattening and version checks all recurse
	/// depth-first, one level per nested group.
	/// </summary>
	public class GroupElement : LayoutElement, IGroupElement
	{
		// list of elements
		List<LayoutElement> _elements;

		#region Constructors

		// init constructor to create a group element from a stream, in the old format
		[NonLocalizable]
		public GroupElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset)
			: base(owner, page, group, br, LayoutElementType.leGroup, offset)
		{
			// After this step the offset equals the caller's offset minus the position after the
			// base header plus 25. A child read at position P therefore gets the caller's offset
			// plus the bytes read since the header plus 25.
			offset -= br.BaseStream.Position - 25;

			// The child count comes first; it only sets the list's starting capacity, because
			// children for which LoadFrom returns null are skipped.
			int n = br.ReadInt32();
			_elements = new List<LayoutElement>(n);

			for (int i = 0; i < n; i++)
			{
				LayoutElement le = LayoutElement.LoadFrom(
					br,
					owner,
					page,
					this,
					offset + br.BaseStream.Position);

				if (le != null)
					_elements.Add(le);
			}
		}

		// init constructor to create a group element from a stream with postponed blocks
		[NonLocalizable]
		public GroupElement(ProjectMember owner,
			Page page,
			GroupElement group,
			BinaryReader br,
			long offset,
			Stream additionalDataStream,
			Dictionary<int, int> keyRewriteTable,
			ProgressUpdateCallback progressCallback)
			: base(owner, page, group, br, LayoutElementType.leGroup, offset)
		{
			// A negative offset marks an external layout; in that case each child gets -1 instead
			// of a computed offset.
			bool externalLayout = offset < 0;
			// This uses the same offset arithmetic as the old-format constructor, so child offsets
			// follow the stream position.
			offset -= br.BaseStream.Position - 25;

			int n = br.ReadInt32();
			_elements = new List<LayoutElement>(n);

			for (int i = 0; i < n; i++)
			{
				// The extra data stream, key rewrite table and progress callback are passed to
				// each child unchanged. A null result leaves that child out.
				LayoutElement le = LayoutElement.FinishImport(
					br,
					owner,
					page,
					this,
					externalLayout ? -1 : offset + br.BaseStream.Position,
					additionalDataStream,
					keyRewriteTable,
					progressCallback);

				if (le != null)
					_elements.Add(le);
			}
		}

		// init constructor for a new empty element
		public GroupElement(
			ProjectMember owner,
			Page page,
			GroupElement group,
			Int32 key,
			ILayoutElement[] children,
			int unsortedIndex)
			: base(owner, page, group, LayoutElementType.leGroup, new RECTANGLE(), key, unsortedIndex)
		{
			// The memento is saved before any child is attached, so undo returns the group to its
			// empty list. With no current transaction, no memento is saved, and null is passed to
			// each SetGroup.
			Transaction ta = Backend.CurrentTransaction;
			_elements = new List<LayoutElement>(children.Length);
			if (ta != null)
				ta.SaveObjectMemento(this);
			foreach (ILayoutElement l in children)
			{
				// Every child must be a LayoutElement; any other ILayoutElement implementation
				// throws InvalidCastException here.
				LayoutElement layoutElement = (LayoutElement)l;
				_elements.Add(layoutElement);
				layoutElement.SetGroup(this, ta);
			}
			// Update the bounding rectangle
			UpdateBBox();
		}

		// init constructor from an xml node
		[NonLocalizable]
		public GroupElement(XmlElement element, ProjectMember owner, Page page, GroupElement group) :
			base(element, owner, page, group, LayoutElementType.leGroup)
		{
			// Each child node is cast to XmlElement by the foreach, so the node may hold only
			// element children. A text or comment child would throw InvalidCastException.
			_elements = new List<LayoutElement>();
			foreach (XmlElement blockElement in element.ChildNodes)
			{
				string name = blockElement.Name;
				LayoutElement le = LayoutElement.LoadFrom(blockElement, owner, page, this);
				if (le != null)
					_elements.Add(le);
			}
		}

		// init constructor from an xml node with optional external block streams (for layouts)
		[NonLocalizable]
		public GroupElement(XmlElement element,
			ProjectMember owner,
			Page page,
			GroupElement group,
			Stream additionalBlockStream,
			Dictionary<int, int> keyRewriteTable,
			ProgressUpdateCallback progressCallback,
			Queue<XPathNavigator> pathQueue)
			: base(element, owner, page, group, LayoutElementType.leGroup)
		{
			// The same per-node rule holds here. The block stream, rewrite table, callback and
			// path queue are shared by all children in document order.
			_elements = new List<LayoutElement>();
			foreach (XmlElement blockElement in element.ChildNodes)
			{
				string name = blockElement.Name;
				LayoutElement le = LayoutElement.FinishImport(
					blockElement,
					owner,
					page,
					this,
					additionalBlockStream,
					keyRewriteTable,
					progressCallback,
					pathQueue);

				if (le != null)
					_elements.Add(le);
			}
		}
		#endregion

		#region Misc
		/// <summary>
		/// This is a depth-first pre-order search. For children [Text, Group{Map1}, Map2] it
		/// returns Map1, because the nested group is searched before the later sibling. It returns
		/// null when no level holds a Map.
		/// </summary>
		internal Map FirstMap
		{
			get
			{
				foreach (LayoutElement le in _elements)
				{
					if (le is Map)
					{
						// found: return it
						return (Map)le;
					}
					else
					{
						if (le is GroupElement)
						{
							Map firstMap = ((GroupElement)le).FirstMap;
							if (firstMap != null)
								return firstMap;
						}
					}
				}

				return null;
			}
		}
		#endregion

		#region Drawing
		protected internal override void Draw(
			DrawManager drawManager,
			DrawManagerBuffer dmBuffer,
			RECTANGLE clipBox,
			LayoutDisplayContext dc,
			bool directDraw,
			bool drawInteractiveExtras,
			Page activePage)
		{
			// draw all elements
			foreach (LayoutElement le in _elements)
				le.Draw(drawManager, dmBuffer, clipBox, dc, directDraw, drawInteractiveExtras, activePage);
		}

		/// <summary>
		/// Each group counts as one progress step before its children draw. If the step reports
		/// cancellation, none of the children are drawn.
		/// </summary>
		[NonLocalizable]
		protected internal override void DrawPdf(Infragistics.Documents.Reports.Graphics.IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
		{
			epp.FireStep();
			if (epp.Cancelled)
				return;
			epp.Progress.Value += 1;

			// draw all elements
			foreach (LayoutElement le in _elements)
				le.DrawPdf(igraphics, activePage, mapDpi, fileBuffer, epp);
		}

		protected internal override void DrawSelection(
			DrawManager drawManager,
			DrawManagerBuffer dmBuffer,
			RECTANGLE clipBox,
			LayoutDisplayContext dc,
			IMapLayer[] workLayers,
			bool toggle)
		{
			// draw all elements
			foreach (LayoutElement le in _elements)
				le.DrawSelection(drawManager, dmBuffer, clipBox, dc, workLayers, toggle);
		}

		/// <summary>
		/// The group's own unsorted index decides visibility. When it is hidden, no child is drawn,
		/// whatever the children's own visibility.
		/// </summary>
		protected internal override void ObjLayer_Draw(
			DrawManager drawManager,
			DrawManagerBuffer dmBuffer,
			LayoutDisplayContext dc,
			MapLayer ml)
		{
			if (ml.IsObjectVisible_Impl(_unsortedIndex) == false)
				return;

			foreach (LayoutElement le in _elements)
				le.ObjLayer_Draw(drawManager, dmBuffer, dc, ml);
		}

		protected internal override void ObjLayer_DrawIndex(
			DrawManager drawManager,
			DrawManagerBuffer dmBuffer,
			LayoutDisplayContext dc,
			MapLayer ml,
			Int32 id)
		{
			foreach (LayoutElement le in _elements)
				le.ObjLayer_DrawIndex(drawManager, dmBuffer, dc, ml, id);
		}

		/// <summary>
		/// Returns true only when every child is inside, and stops at the first child that is not.
		/// An empty group returns true.
		/// </summary>
		protected internal override bool ObjLayer_IsInsideRegion(
			DrawManager drawManager,
			DrawManagerBuffer dmBuffer,
			LayoutDisplayContext dc,
			MapLayer ml)
		{
			foreach (LayoutElement le in _elements)
				if (!le.ObjLayer_IsInsideRegion(drawManager, dmBuffer, dc, ml))
					return false;

			return true;
		}
		#endregion

		#region Operations on Group
		/// <summary>
		/// The group's own key is never compared, only its descendants' keys, searched recursively.
		/// </summary>
		internal bool ContainsElementKey(Int32 key)
		{
			foreach (LayoutElement le in _elements)
			{
				if (le.Key == key)
					return true;
				if (le is GroupElement)
					if (((GroupElement)le).ContainsElementKey(key))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Adds only leaf elements, never the groups themselves. For Group{A, Group{B, C}} it
		/// appends A, B, C in that order. Each ElementCount and Elements access opens its own read
		/// transaction.
		/// </summary>
		internal static void AddFlatLayoutElements(LayoutElement el, System.Collections.ObjectModel.Collection<LayoutElement> flatElements)
		{
			if (el is GroupElement)
			{
				GroupElement ge = (GroupElement)el;
				for (int i = 0; i < ge.ElementCount; i++)
					AddFlatLayoutElements((LayoutElement)ge.Elements[i], flatElements);
			}
			else
				flatElements.Add(el);
		}

		/// <summary>
		/// Throws when the group is disposed; otherwise it forwards the key mapping and transaction
		/// to each child.
		/// </summary>
		internal override void UpdateMapKey(Dictionary<Int32, Int32> mapKeyDict, Transaction ta)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			foreach (LayoutElement le in _elements)
				le.UpdateMapKey(mapKeyDict, ta);
		}

		/// <summary>
		/// Ungroups this group element.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">if the group is already part of an other group</exception>
		public void Ungroup()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The whole ungroup runs in one named transaction under the owner's write lock. An
			// exception rolls the transaction back and is rethrown.
			Transaction ta = _owner.StartAndGetTransaction("TA_UngroupElements");
			try
			{
				_owner.WriteLock(ta);
				// Only a top-level group can be ungrouped; a nested group throws before any
				// memento is saved.
				if (_group != null)
					throw new InvalidOperationException("Err_CantUngroupGroupedGroup");
				// The memento records the child list before the page or layer takes the children
				// back, so undo can rebuild the group.
				ta.SaveObjectMemento(this);

				// Owners that are not a Layout are cast to Layer here. Any other owner type throws
				// InvalidCastException.
				if (_owner is Layout)
					_page.Ungroup(this, ta);
				else
					((Layer)_owner).Ungroup(this, ta);

				// clear the array
				_elements.Clear();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// The amount of elements contained in a group. Same as Elements.Count
		/// </summary>
		public Int32 ElementCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// Even this plain count is read inside a transaction under the read lock, so it is
				// consistent with concurrent writers.
				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					return _elements.Count;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Gives access to a layout element stored in a group.
		/// </summary>
		public ILayoutElement this[int index]
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					// An index outside 0..Count-1 throws ArgumentOutOfRangeException; the catch
					// rolls back before rethrowing.
					return (ILayoutElement)_elements[index];
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// The list of elements contained in this group.
		/// <para>The list contains <see cref="ILayoutElement"/> objects.</para>
		/// </summary>
		public IList Elements
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					// Returns a new ArrayList copy, so callers can't add to or remove from the
					// group through it. The copy does not follow later changes to the group.
					return new ArrayList(_elements);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Searches depth-first in list order and returns the first match. A nested group's
		/// descendants come before later siblings. The receiving group's own key is not tested.
		/// </summary>
		internal LayoutElement FindElement(Int32 key)
		{
			foreach (LayoutElement le in _elements)
			{
				if (le.Key == key)
					return le;

				if (le is GroupElement)
				{
					GroupElement subGroupElement = (GroupElement)le;
					LayoutElement searchedElement = subGroupElement.FindElement(key);
					if (searchedElement != null)
						return searchedElement;
				}
			}
			return null;
		}

		/// <summary>
		/// This works like FindElement but matches on UnsortedIndex instead of Key.
		/// </summary>
		internal LayoutElement FindElement_UnsortedIndex(int unsortedIndex)
		{
			foreach (LayoutElement le in _elements)
			{
				if (le.UnsortedIndex == unsortedIndex)
					return le;

				if (le is GroupElement)
				{
					GroupElement subGroupElement = (GroupElement)le;
					LayoutElement searchedElement = subGroupElement.FindElement_UnsortedIndex(unsortedIndex);
					if (searchedElement != null)
						return searchedElement;
				}
			}
			return null;
		}

		#endregion

		#region Other operations
		// disposes the instance
		protected internal override void Dispose()
		{
			// A second call returns at once, so children are disposed only once.
			if (_disposed)
				return;

			Revert();

			// The multi-user entry is keyed by the owner's key, a backslash and this element's
			// key.
			MultiUserManager.RemoveUserObject(((Project)_owner.Project).ID, _owner.Key + @"\" + _key);

			// The flag is set before the children are disposed, so methods that check it will
			// throw for this group from here on.
			_disposed = true;

			// dispose the children
			foreach (LayoutElement le in _elements)
				le.Dispose();

			GC.SuppressFinalize(this);
		}

		internal override void DeleteData(bool deletingLayout)
		{
			// delete the children of the group
			foreach (LayoutElement le in _elements)
			{
				// Outside a full layout delete, only children whose write-back offset is negative
				// have their data deleted. MarkAsRemoved sets that offset to -1.
				if (deletingLayout || le.WriteBackInternalOffset < 0)
					le.DeleteData(deletingLayout);
			}

			this.Dispose();
		}

		// recalculate the bounding box from its children
		public void UpdateBBox()
		{
			// The seed uses the int extremes. With no children the seed itself is compared with
			// _rect and stored.
			RECTANGLE bBox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
			for (int i = 0; i < _elements.Count; i++)
			{
				bBox = bBox.CombineL(((LayoutElement)_elements[i]).Rectangle);
			}
			// The rectangle is set only when it changes, so an unchanged box causes no
			// SetBoundingRectangle call.
			if (!bBox.Equals(_rect))
				SetBoundingRectangle(bBox);
		}

		internal void UpdateMapBBox(IProjection proj)
		{
			// The map box is seeded with infinities and is always stored, even when it is
			// unchanged.
			RectF mBox = new RectF(float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity);
			for (int i = 0; i < _elements.Count; i++)
			{
				mBox = mBox.CombineL(((LayoutElement)_elements[i]).GetMapRectangle(proj));
			}
			SetMapRectangle(mBox, proj);
		}

		// shift this element by the vector v.
		protected internal override void Shift(Vector v)
		{
			// move elements
			foreach (LayoutElement le in _elements)
				le.Shift(v);

			// update the bounding box
			UpdateBBox();
		}

		// shift this element by the vector v.
		protected internal override void Shift(VectorF v, IProjection proj)
		{
			// move elements
			foreach (LayoutElement le in _elements)
				le.Shift(v, proj);

			// update the bounding box
			UpdateMapBBox(proj);
		}

		// stretch or keystone the object towards the vector.
		protected internal override void Stretch(Vector v, StretchType st, bool proportional, RECTANGLE box)
		{
			// move elements
			foreach (LayoutElement le in _elements)
				le.Stretch(v, st, proportional, box);

			// update the bounding box
			UpdateBBox();
		}

		// stretch or keystone the object towards the vector.
		protected internal override void Stretch(VectorF v, StretchType st, bool proportional, RectF box, IProjection proj)
		{
			// move elements
			foreach (LayoutElement le in _elements)
				le.Stretch(v, st, proportional, box, proj);

			// update the bounding box
			UpdateMapBBox(proj);
		}

		// calculate the amount of bytes necessary to store the element
		internal override int GetStorageSize()
		{
			// The size is the base header plus 4 bytes for the child count plus each child's size.
			// For a header of H bytes and two children of 10 and 20 bytes, the size is H+34.
			int size = base.GetStorageSize();
			size += 4; // number of children
			foreach (LayoutElement le in _elements)
				size += le.GetStorageSize();

			return size;
		}

		// store the element to a stream, starting at a certain offset in the stream
		internal override void StoreTo(BinaryWriter bw, Int64 offset)
		{
			base.StoreTo(bw, offset);
			// After the header, the offset is moved so that each child gets the caller's offset
			// plus the bytes written since the header ended.
			offset -= bw.BaseStream.Position;

			// write the number of children
			bw.Write(_elements.Count);

			// store its children
			foreach (LayoutElement le in _elements)
				le.StoreTo(bw, offset + bw.BaseStream.Position);
		}

		internal override int PrepareExport(
			Stream stream,
			ObjectOrderDictionary exportedKeyTable,
			LayoutExportCoverage coverage,
			Dictionary<IBackendRenderer, object> rendererList,
			Renderers.ObjectRenderer objRenderer,
			List<IProjectMember> exportedMembers,
			ref bool projectDependent)
		{
			// This mirrors GetStorageSize, but the child sizes come from the children's own
			// PrepareExport, which may also fill the key table and renderer list.
			int size = base.GetStorageSize();
			size += 4; // number of children
			foreach (LayoutElement le in _elements)
				size += le.PrepareExport(stream, exportedKeyTable, coverage, rendererList, objRenderer, exportedMembers, ref projectDependent);

			return size;
		}

		internal override void Export(BinaryWriter bw,
			LayoutExportCoverage coverage,
			Dictionary<IBackendRenderer, object> rendererHints)
		{
			// store the header
			base.StoreTo(bw, this._writeBackInternalOffset);

			// write the number of children
			bw.Write(_elements.Count);

			// store its children
			foreach (LayoutElement le in _elements)
				le.Export(bw, coverage, rendererHints);
		}

		// stores the element without blocks
		internal override void Export(BinaryWriter bw,
			Renderers.ObjectRenderer objRenderer)
		{
			// Writes the header without blocks, then the child count, then each child in list
			// order, so a reader has to take the children in that order.
			base.Export(bw, objRenderer);

			// write the number of children
			bw.Write(_elements.Count);

			// store its children
			foreach (LayoutElement le in _elements)
				le.Export(bw, objRenderer);
		}

		// create an xml reference of the object, including external block references
		internal override XmlElement CreateXml(
			XmlDocument xmlDoc,
			bool saveBlocks,
			Renderers.ObjectRenderer objRenderer,
			LayoutExportCoverage coverage,
			Dictionary<IBackendRenderer, object> rendererHints)
		{
			// Child nodes are appended in list order, the same order the XML constructors read
			// them back.
			XmlElement node = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
			for (int i = 0; i < _elements.Count; i++)
			{
				node.AppendChild(((LayoutElement)_elements[i]).CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints));
			}
			return node;
		}
		#endregion

		#region IMemento stuff

		/// <summary>
		/// Snapshot of the group's rectangle, its children array and its parent group, used for
		/// undo.
		/// </summary>
		private class Memento : IMemento
		{
			public RECTANGLE Position;
			public LayoutElement[] Elements;
			public GroupElement Group;

			/// <summary>
			/// The size is a fixed 28 plus 4 for each stored child; three children give 40.
			/// </summary>
			public int MemorySize
			{
				get
				{
					return 7 * 4 // Position
						+ 4 * Elements.Length;
				}
			}
		}

		// create a memento with the actual state
		public override IMemento CreateMemento()
		{
			// ToArray copies the list, so later changes to the group do not change the snapshot.
			return new Memento()
			{
				Position = _rect,
				Elements = _elements.ToArray(),
				Group = this._group
			};
		}

		// update the referencecounts
		public override void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
			// Only children present in one state and not the other are counted. With memento {A,
			// B} and current {B, C}, A adds OpenInstances, C subtracts it, and B is untouched.
			Memento firstOption = (Memento)memento;
			// references from the memento option are added
			foreach (LayoutElement el in firstOption.Elements)
				if (!(_elements.Contains(el)))
					el.GetUndoReferenceCountChanges(changes, _owner.OpenInstances);
			// references from the current option are removed
			foreach (LayoutElement el in _elements)
				if (Array.IndexOf(firstOption.Elements, el) < 0)
					el.GetUndoReferenceCountChanges(changes, -_owner.OpenInstances);
		}
		/// <summary>
		/// Passes the same count to every child; the group adds no references of its own.
		/// </summary>
		public override void GetUndoReferenceCountChanges(Dictionary<string, int> changes, int count)
		{
			foreach (LayoutElement el in _elements)
				el.GetUndoReferenceCountChanges(changes, count);
		}

		// restore the state given by the memento
		public override void RestoreState(IMemento memento)
		{
			Memento m = (Memento)memento;
			_rect = m.Position;
			// The list is rebuilt from the array, so later edits don't change the memento, which
			// can be restored again.
			_elements = new List<LayoutElement>(m.Elements);
			_group = m.Group;
		}
		#endregion

		#region Add borrowed layers

		/// <summary>
		/// Only Map children and nested groups add layers; other element types are skipped.
		/// </summary>
		internal void AddReferencedLayers(List<ILayer> list)
		{
			foreach (LayoutElement le in _elements)
			{
				if (le is GroupElement)
					((GroupElement)le).AddReferencedLayers(list);
				else if (le is Map)
					((Map)le).AddReferencedLayers(list);
			}
		}
		#endregion

		#region Delete
		/// <summary>
		/// Deletes this element
		/// </summary>
		public override void Delete()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Deletes under a named transaction and the write lock; the work itself is done by the
			// base Delete.
			Transaction ta = _owner.StartAndGetTransaction("TA_DeleteElement");
			try
			{
				_owner.WriteLock(ta);
				base.Delete();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		// is element contained in the group?
		internal bool ContainsElement(LayoutElement element)
		{
			// Checks only direct children, unlike ContainsElementKey, which recurses. A null list
			// gives false.
			if (_elements == null)
				return false;
			return _elements.IndexOf(element) >= 0;
		}

		// removes this element from a possible group or page
		public void DeleteWithoutTA()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Removes without a transaction. If the group is neither nested nor owned by a Layout,
			// nothing happens.
			if (_group != null)	// part of group?
				_group.RemoveElement(this, null);
			else if (_owner is Layout) // directly part of page
				_page.RemoveElement(this, null);
		}
		#endregion

		#region Layout Handling
		/// <summary>
		/// Sets the key for this element and all its children
		/// </summary>
		internal override void SetKey()
		{
			// The group's own key is set before its children's keys.
			base.SetKey();
			foreach (LayoutElement le in _elements)
				le.SetKey();
		}

		internal void RemoveElement(LayoutElement le, Transaction ta)
		{
			// Uses reference equality on direct children only; an element inside a nested group is
			// not found, and the call returns.
			int index = _elements.IndexOf(le);

			// No Element found.
			if (index < 0)
				return;

			// last child removed: remove group
			if (_elements.Count == 1)
			{
				if (ta != null)
					Delete();
				else
					this.DeleteWithoutTA();
				return;
			}

			// Change events go out in pairs: the false events fire before the removal, and the
			// true events after it. When the owner is a Layout, they also fire for the owner and
			// the page, carrying the removed key.
			EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, false);
			if (_owner is Layout)
			{
				EventHub.FireEvent(ta, _owner, EventHub.EventType.ChildrenChanged, false, le.Key);
				EventHub.FireEvent(ta, _page, EventHub.EventType.ChildrenChanged, false, le.Key);
			}

			// The memento is saved before RemoveAt, so undo brings back the child at its original
			// position.
			if (ta != null)
				ta.SaveObjectMemento(this);
			_elements.RemoveAt(index);

			EventHub.FireEvent(ta, this, EventHub.EventType.ChildrenChanged, true);
			if (_owner is Layout)
			{
				EventHub.FireEvent(ta, _owner, EventHub.EventType.ChildrenChanged, true, le.Key);
				EventHub.FireEvent(ta, _page, EventHub.EventType.ChildrenChanged, true, le.Key);
			}
			else
			{
				throw new NotSupportedException();
			}
			UpdateBBox();
		}

		public override RectF GetMapRectangle(IProjection proj)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Each call computes the map box fresh from the children under a read lock. It is
			// seeded with float.MaxValue and MinValue, not with the infinities used by
			// UpdateMapBBox.
			Transaction ta = (_owner as ProjectMember).StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				RectF bBox = new RectF(float.MaxValue, float.MinValue, float.MinValue, float.MaxValue);
				foreach (LayoutElement le in _elements)
					bBox = bBox.CombineL(le.GetMapRectangle(proj));
				return bBox;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal override RECTANGLE FormattedRectangle
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = (_owner as ProjectMember).StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					// The box is built from the children's formatted rectangles, so it can differ
					// from the plain bounding rectangle in _rect.
					RECTANGLE bBox = new RECTANGLE(int.MaxValue, int.MinValue, int.MinValue, int.MaxValue);
					foreach (LayoutElement le in _elements)
						bBox = bBox.CombineL(le.FormattedRectangle);
					return bBox;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}
		#endregion

		#region Operations for layout

		internal override void RememberMapsAndAccessories(List<Map> maps, List<MapLegendElement> legends, List<MapScaleElement> mapScales, List<NorthArrowElement> northArrows)
		{
			// Walks over an array copy, so the list can change during the pass without breaking
			// the loop.
			LayoutElement[] les = _elements.ToArray();
			foreach (LayoutElement le in les)
			{
				le.RememberMapsAndAccessories(maps, legends, mapScales, northArrows);
			}
		}

		/// <summary>
		/// Recurses through nested groups and asks only Map children for map layers that reference
		/// the given layer.
		/// </summary>
		internal void GetReferencingMapLayers(Layer layer, List<MapLayer> list)
		{
			foreach (LayoutElement le in _elements)
			{
				if (le is Map)
					((Map)le).GetReferencingMapLayers(layer, list);
				else if (le is GroupElement)
					((GroupElement)le).GetReferencingMapLayers(layer, list);
			}
		}

		/// <summary>
		/// Utility functions for Page class: replaces the sortlayer content
		/// </summary>
		internal void ClearChildren()
		{
			// Empties only this group's list, without events, mementos or disposing the children.
			_elements.Clear();
		}

		/// <summary>
		/// Used to store the bin data of the blocks along with the memberdata
		/// </summary>
		internal override void ExportBlocks(
			Stream stream,
			ObjectOrderDictionary exportedMembers,
			Dictionary<IBackendRenderer, object> rendererList,
			LayoutExportCoverage coverage)
		{
			foreach (LayoutElement el in _elements)
				el.ExportBlocks(stream, exportedMembers, rendererList, coverage);
		}

		internal override void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
			foreach (LayoutElement el in _elements)
				el.GetUsedResources(usedResourceKeys);
		}

		/// <summary>
		///  Duplicates all internal blocks from original ref parameter group
		/// </summary>
		/// <param name="copiedLayoutElement">original LayoutElement, must be the same type</param>
		internal override void DuplicateBlocks(LayoutElement copiedLayoutElement, Dictionary<IBackendRenderer, object> rendererList, ObjectOrderDictionary layerObjectOrders)
		{
			// Pairs children by index, so the copied group must have at least as many children, in
			// the same order. A different type throws InvalidCastException.
			GroupElement curOrigElement_group = (GroupElement)copiedLayoutElement;
			for (int i = 0; i < _elements.Count; i++)
				_elements[i].DuplicateBlocks(curOrigElement_group._elements[i], rendererList, layerObjectOrders);
		}

		internal override void UpdateReferences(int count)
		{
			foreach (LayoutElement le in _elements)
				le.UpdateReferences(count);
		}

		internal override void MarkAsRemoved()
		{
			// Marks the group and every descendant with offset -1. A later DeleteData then deletes
			// their data even when the whole layout is not being deleted.
			_writeBackInternalOffset = -1;
			foreach (LayoutElement le in _elements)
				le.MarkAsRemoved();
		}

		public override ushort GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
		{
			// Returns the largest version needed by any child, and never less than 256.
			ushort mVer = 256;
			foreach (LayoutElement le in _elements)
			{
				mVer = Math.Max(mVer, le.GetMinimumVersion(branchIntoLayers, branchIntoMapLayers, forExport));
			}
			return mVer;
		}

		public override void ReallocMapLayers(Layer layer, Dictionary<string, long> updates)
		{
			foreach (LayoutElement le in _elements)
			{
				le.ReallocMapLayers(layer, updates);
			}
		}

		public override void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
			foreach (LayoutElement le in _elements)
			{
				le.DestroyUnnecessaryBlocks(updates);
			}
		}

		#region Orphaned connections fixer routines

		/// <summary>
		/// Each legend's MapKey is looked up across the page's whole section, not only this group.
		/// Keys that don't resolve to a Map leave the legend as it is.
		/// </summary>
		internal void ConnectAllLegends()
		{
			foreach (LayoutElement le in _elements)
			{
				if (le is GroupElement)
					((GroupElement)le).ConnectAllLegends();
				else if (le is MapLegendElement)
				{
					MapLegendElement mle = (MapLegendElement)le;
					Map m = _page.Section.FindElement(mle.MapKey) as Map;
					if (m != null)
						m.Connect(mle);
				}
			}
		}

		/// <summary>
		/// Map scales are resolved the same way, by MapKey across the page's section.
		/// </summary>
		internal void ConnectAllMapScales()
		{
			foreach (LayoutElement le in _elements)
			{
				if (le is GroupElement)
					((GroupElement)le).ConnectAllMapScales();
				else if (le is MapScaleElement)
				{
					MapScaleElement mse = (MapScaleElement)le;
					Map m = _page.Section.FindElement(mse.MapKey) as Map;
					if (m != null)
						m.Connect(mse);
				}
			}
		}

		/// <summary>
		/// North arrows are resolved the same way, by MapKey across the page's section.
		/// </summary>
		internal void ConnectAllNorthArrows()
		{
			foreach (LayoutElement le in _elements)
			{
				if (le is GroupElement)
					((GroupElement)le).ConnectAllNorthArrows();
				else if (le is NorthArrowElement)
				{
					NorthArrowElement nae = (NorthArrowElement)le;
					Map m = _page.Section.FindElement(nae.MapKey) as Map;
					if (m != null)
						m.Connect(nae);
				}
			}
		}

		/// <summary>
		/// Only legends whose Map is null are deleted, and nested groups are searched too. Each
		/// Delete opens its own transaction.
		/// </summary>
		internal void DeleteUnconnectedLegends()
		{
			// arrays are needed, because the collections get changed
			LayoutElement[] les = _elements.ToArray();
			foreach (LayoutElement le in les)
			{
				if (le is GroupElement)
					((GroupElement)le).DeleteUnconnectedLegends();
				else if (le is MapLegendElement && ((MapLegendElement)le).Map == null)
					le.Delete();
			}
		}

		/// <summary>
		/// Map scales with a null Map are deleted the same way.
		/// </summary>
		internal void DeleteUnconnectedMapScales()
		{
			// arrays are needed, because the collections get changed
			LayoutElement[] les = _elements.ToArray();
			foreach (LayoutElement le in les)
			{
				if (le is GroupElement)
					((GroupElement)le).DeleteUnconnectedMapScales();
				else if (le is MapScaleElement && ((MapScaleElement)le).Map == null)
					le.Delete();
			}
		}

		/// <summary>
		/// North arrows with a null Map are deleted the same way.
		/// </summary>
		internal void DeleteUnconnectedNorthArrows()
		{
			// arrays are needed, because the collections get changed
			LayoutElement[] les = _elements.ToArray();
			foreach (LayoutElement le in les)
			{
				if (le is GroupElement)
					((GroupElement)le).DeleteUnconnectedNorthArrows();
				else if (le is NorthArrowElement && ((NorthArrowElement)le).Map == null)
					le.Delete();
			}
		}

		#endregion

		#region Enumerating methods

		/// <summary>
		/// A lazy depth-first iterator over the live list. Changing this group's list or a nested
		/// group's list during enumeration makes List throw InvalidOperationException.
		/// </summary>
		internal IEnumerable<Map> AllMaps
		{
			get
			{
				foreach (LayoutElement le in _elements)
				{
					if (le is Map)
					{
						yield return le as Map;
					}
					else if (le is GroupElement)
					{
						foreach (Map m in ((GroupElement)le).AllMaps)
							yield return m;
					}
				}
			}
		}
		#endregion

		#region Map cache handling

		/// <summary>
		/// Invalidates the draw cache of every child; the group keeps no cache of its own.
		/// </summary>
		internal override void InvalidateDrawCache()
		{
			foreach (LayoutElement le in _elements)
				le.InvalidateDrawCache();
		}
		#endregion

		/// <summary>
		/// Each child adds its own matches to the shared result list, in list order.
		/// </summary>
		internal override void CollectReferencingElements(int[] refKeys, List<Int32> result)
		{
			foreach (LayoutElement le in _elements)
				le.CollectReferencingElements(refKeys, result);
		}

		internal override void CollectReferencingElements(Int32 mapKey, int[] mapLayerKeys, List<Int32> result)
		{
			foreach (LayoutElement le in _elements)
				le.CollectReferencingElements(mapKey, mapLayerKeys, result);
		}

		/// <summary>
		/// Each child adds its map keys to the shared result list, in list order.
		/// </summary>
		internal override void CollectMapKeys(List<Int32> result)
		{
			foreach (LayoutElement le in _elements)
				le.CollectMapKeys(result);
		}

		internal override void UpdateLanguage(string languageCode)
		{
			// The group updates its own language text first, then each child's.
			base.UpdateLanguage(languageCode);
			foreach (LayoutElement le in _elements)
				le.UpdateLanguage(languageCode);
		}

		public override int SingleElementCount
		{
			get
			{
				// Counts the group itself plus every descendant's count. A group of two elements
				// that each report 1 gives 3.
				int elementCount = 1;
				foreach (LayoutElement le in _elements)
					elementCount += le.SingleElementCount;

				return elementCount;
			}
		}
		#endregion
	}
}
