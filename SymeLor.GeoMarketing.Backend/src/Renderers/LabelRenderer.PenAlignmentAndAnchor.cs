/*
 * Changes the per-object label records of a label layer: line pen, fixed alignment, free
 * placement, on-line placement and anchor offset. Each setter takes an unsorted object index, or
 * -3 for all objects and -2 for the selected ones, and first works out the affected object range.
 * It then fires a before-event, saves undo data into the transaction and reads, edits and writes
 * fixed-size records in the project block at _dataOffset. It ends with an after-event for the same
 * range. Record i lies at sizeof(RGX_BlockHeader) + i * sizeof(RGX_LabelRendererRecord), so
 * deleted and grouped objects keep their slots and are skipped, not compacted.
 */
using System;
using System.Drawing;

using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
	public partial class LabelRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
	{
		#region primitives
		/// <summary>
		/// Changes the pen used by line-anchored labels, which are records whose LabelPositionType
		/// is 2. For -3 with all update flags set, the pen list becomes just the new pen and each
		/// such record points at index 0. For -3 with fewer flags, each listed pen is updated in
		/// place. For -2 or a single index, the record's current pen is merged with the new values,
		/// the result is mapped to an internal index by GetInternalIndex, and the record is
		/// rewritten only when that index differs.
		/// </summary>
		private unsafe void SetPen(int unsortedIndex, PenDescription pen, PenDescription.UpdateFlags flags, Transaction ta)
		{
			// Called first in every setter here, before _dataOffset is used to address any record.
			TestRealloc(true);

			// calculate ObjectRange
			EventHub.ObjectRange objectRange = new EventHub.ObjectRange(
				int.MaxValue, -1,
				int.MaxValue, -1,
				int.MaxValue, -1
				);
			// The starting bounds are int.MaxValue to -1 on all three axes: physical index, sorted
			// index and key. For -2 they stay like that if no selected, live object is found.
			switch (unsortedIndex)
			{
				case -3:    // all
					// The range covers physical 0..PhysicalObjectCount-1, logical
					// 0..LogicalObjectCount-1 and keys 0..maximum key.
					objectRange = new EventHub.ObjectRange(
						0, _layer.PhysicalObjectCount_Impl - 1,
						0, _layer.LogicalObjectCount_Impl - 1,
						0, _layer.GetMaximumKey_Impl()
						);
					break;
				case -2:    // selected
					// When everything is selected, the full range is reused through case -3
					// instead of being built object by object.
					UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
					if (ulv.AreAllSelected())
						goto case -3;
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
						if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i))
							objectRange = objectRange.Extend(
								i,
								_layer.UnsortedIndexToSortedIndex_Impl(i),
								_layer.UnsortedIndexToKey_Impl(i)
								);
					break;
				default:
					// A single object gives a range of one physical index, its sorted index and
					// its key.
					objectRange = new EventHub.ObjectRange(
						unsortedIndex,
						_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex),
						_layer.UnsortedIndexToKey_Impl(unsortedIndex)
						);
					break;
			}

			// The false and true events bracket the data change and carry the same range, so
			// listeners see a matching pair.
			EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, false, objectRange);

			RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
			if (unsortedIndex == -3) //all
			{
				// The cast of -1 sets every flag bit, which this code treats as a full replacement
				// of the pen rather than a partial update.
				if (flags == (PenDescription.UpdateFlags)(-1))
				{
					// The memento captures renderer state before _pens is cleared, so undo can
					// bring back the old pen list. Record bytes are saved separately below.
					ta.SaveObjectMemento(this);

					// last pen
					_pens.Clear();
					// After Clear the new pen is the only entry, at index 0, which is the index
					// written into the records.
					_pens.Add(pen);

					// data
					long offset = sizeof(RGX_BlockHeader);
					// One undo snapshot covers all PhysicalObjectCount records after the header,
					// so the writes in the loop need no snapshots of their own. For 100 objects
					// that is 100 * sizeof(RGX_LabelRendererRecord) bytes.
					ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
					// Runs after the undo snapshot and before any record is read, in every -3 and
					// -2 branch here.
					FixReferences(ta);
					// The offset advances for every physical index, deleted and grouped ones
					// included, so it always matches record i.
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
					{
						if (!_layer.IsDeletedOrGrouped_Impl(i))
						{
							((Project)_owner.Project).ReadTo(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
							// Only type 2 records use LinePenIndex, so records of other types keep
							// whatever value they hold.
							if (r.LabelPositionType == 2)
							{
								r.LinePenIndex = 0;
								((Project)_owner.Project).WriteFrom(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
							}
						}
						offset += sizeof(RGX_LabelRendererRecord);
					}

					// Receives the index that every line-anchored record now uses.
					UpdateLastPen(0, ta);
				}
				else
				{
					// No raw undo data is saved here, because the records are not touched. Each
					// pen is changed where it stands, so every stored pen index still points at
					// the same slot.
					ta.SaveObjectMemento(this);

					// last pen
					for (int i = 0; i < _pens.Count; ++i)
					{
						var t = _pens[i];
						// Update returns the merged description, which must be stored back into
						// the list.
						_pens[i] = t.Update(pen, flags);
					}
				}
			}
			else if (unsortedIndex == -2)
			{
				UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
				// With nothing selected the method returns after only the before-event. No undo
				// data is saved and no after-event is fired.
				if (!ulv.IsAnySelected())
					return; // unnotified change since we've set this before
				FixReferences(ta);

				// remap caches, for each old pen index, the new internal index, with -1 meaning
				// not computed yet. This way each distinct old pen is merged and looked up once.
				// For example, three selected records on pen 1 call GetInternalIndex once, say
				// getting 4, and all three are rewritten to 4.
				int[] remap = new int[_pens.Count];
				for (int i = 0; i < remap.Length; ++i)
					remap[i] = -1;
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !ulv.IsSelected_Unsorted(i))
						continue;

					// pen
					((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					// Selected records that are not line-anchored are read but left unchanged.
					if (r.LabelPositionType != 2)
						continue;
					int penIndex = r.LinePenIndex;
					// The cache is indexed by the stored pen index and sized by _pens.Count as it
					// was when the loop began.
					if (remap[penIndex] < 0)
					{
						var t = ((PenDescription)GetPenDescription((int)penIndex)).Update(pen, flags);
						remap[penIndex] = GetInternalIndex(t);

						UpdateLastPen(remap[penIndex], ta);
					}
					// Records whose merged pen maps back to the same index are neither snapshotted
					// nor written.
					if (remap[penIndex] != penIndex)
					{
						// The undo snapshot of this one record is taken before it is overwritten.
						ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * i, sizeof(RGX_LabelRendererRecord));
						r.LinePenIndex = (short)remap[penIndex];
						((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					}
				}
			}
			else
			{
				// pen
				((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
                // The key the layer holds for this object. If the record's ObjectKey differs, the
                // record does not belong to this object and is refilled by UpdateWithDefault
                // before editing. Here it is written back only if the pen index changes.
                int layerIndex = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (layerIndex != r.ObjectKey)
                    UpdateWithDefault(ref r, unsortedIndex, layerIndex);
				if (r.LabelPositionType == 2)
				{
					int penIndex = r.LinePenIndex;
					var t = ((PenDescription)GetPenDescription((int)penIndex)).Update(pen, flags);
					int remap = GetInternalIndex(t);
					// The snapshot, the write and UpdateLastPen happen only when the merged pen
					// lands at a different index.
					if (penIndex != remap)
					{
						ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
						r.LinePenIndex = (short)remap;
						((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);

						UpdateLastPen(remap, ta);
					}
				}
			}

			// This after-event is skipped only by the early return for an empty selection.
			EventHub.FireEvent(ta, this, EventHub.EventType.PenChanged, true, objectRange);
		}

		/// <summary>
		/// Puts the targeted records into position type 0 with outer and inner alignment codes from
		/// Tools.ToByteCode. Unlike SetPen, every targeted live record is written whatever type it
		/// had before.
		/// </summary>
		private unsafe void SetAlignment(
			int unsortedIndex,
			ContentAlignment outerAlignment, ContentAlignment innerAlignment,
			Transaction ta)
		{
			TestRealloc(true);

			// calculate ObjectRange
			EventHub.ObjectRange objectRange = new EventHub.ObjectRange(
				int.MaxValue, -1,
				int.MaxValue, -1,
				int.MaxValue, -1
				);
			switch (unsortedIndex)
			{
				case -3:    // all
					objectRange = new EventHub.ObjectRange(
						0, _layer.PhysicalObjectCount_Impl - 1,
						0, _layer.LogicalObjectCount_Impl - 1,
						0, _layer.GetMaximumKey_Impl()
						);
					break;
				case -2:    // selected
					UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
					if (ulv.AreAllSelected())
						goto case -3;
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
						if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i))
							objectRange = objectRange.Extend(
								i,
								_layer.UnsortedIndexToSortedIndex_Impl(i),
								_layer.UnsortedIndexToKey_Impl(i)
								);
					break;
				default:
					objectRange = new EventHub.ObjectRange(
						unsortedIndex,
						_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex),
						_layer.UnsortedIndexToKey_Impl(unsortedIndex)
						);
					break;
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false, objectRange);

			RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
			if (unsortedIndex == -3) //all
			{
				long offset = sizeof(RGX_BlockHeader);
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i))
					{
						((Project)_owner.Project).ReadTo(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
						// Type 0 replaces any free or on-line placement. LabelAnchorPoint stays in
						// the record untouched.
						r.LabelPositionType = 0;
						r.InnerAlignment = Tools.ToByteCode(innerAlignment);
						r.OuterAlignment = Tools.ToByteCode(outerAlignment);
						((Project)_owner.Project).WriteFrom(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					}

					offset += sizeof(RGX_LabelRendererRecord);
				}
			}
			else if (unsortedIndex == -2)
			{
				UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
				if (!ulv.IsAnySelected())
					return; // unnotified change since we've set this before
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !ulv.IsSelected_Unsorted(i))
						continue;

					((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					// For a selection, each record gets its own undo snapshot just before it is
					// written, since only scattered records change.
					ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
					r.LabelPositionType = 0;
					r.InnerAlignment = Tools.ToByteCode(innerAlignment);
					r.OuterAlignment = Tools.ToByteCode(outerAlignment);
					((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				}
			}
			else
			{
				((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				// The snapshot is taken before UpdateWithDefault, so undo restores the record
				// exactly as stored, not its defaulted form.
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                int layerIndex = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (layerIndex != r.ObjectKey)
                    UpdateWithDefault(ref r, unsortedIndex, layerIndex);
				r.LabelPositionType = 0;
				r.InnerAlignment = Tools.ToByteCode(innerAlignment);
				r.OuterAlignment = Tools.ToByteCode(outerAlignment);
				((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true, objectRange);
		}
		/// <summary>
		/// Switches the targeted records to free placement: type 2 when withAnchorLine is set (the
		/// type SetPen acts on), otherwise type 1. Only the inner alignment is set. The stored
		/// anchor offset is kept and widens _maximumLabelOffset, because free placement makes that
		/// offset take effect.
		/// </summary>
		private unsafe void SetFree(
			int unsortedIndex,
			ContentAlignment innerAlignment,
			bool withAnchorLine,
			Transaction ta)
		{
			TestRealloc(true);

			// calculate ObjectRange
			EventHub.ObjectRange objectRange = new EventHub.ObjectRange(
				int.MaxValue, -1,
				int.MaxValue, -1,
				int.MaxValue, -1
				);
			switch (unsortedIndex)
			{
				case -3:    // all
					objectRange = new EventHub.ObjectRange(
						0, _layer.PhysicalObjectCount_Impl - 1,
						0, _layer.LogicalObjectCount_Impl - 1,
						0, _layer.GetMaximumKey_Impl()
						);
					break;
				case -2:    // selected
					UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
					if (ulv.AreAllSelected())
						goto case -3;
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
						if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i))
							objectRange = objectRange.Extend(
								i,
								_layer.UnsortedIndexToSortedIndex_Impl(i),
								_layer.UnsortedIndexToKey_Impl(i)
								);
					break;
				default:
					objectRange = new EventHub.ObjectRange(
						unsortedIndex,
						_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex),
						_layer.UnsortedIndexToKey_Impl(unsortedIndex)
						);
					break;
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false, objectRange);

			RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
			if (unsortedIndex == -3) //all
			{
				long offset = sizeof(RGX_BlockHeader);
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i))
					{
						((Project)_owner.Project).ReadTo(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
						r.LabelPositionType = (byte)(withAnchorLine ? 2 : 1);
						r.InnerAlignment = Tools.ToByteCode(innerAlignment);
						// Uses the offset already stored in the record, since this method never
						// sets a new anchor.
						ExtendMaxLabelOffset(r.LabelAnchorPoint);
						((Project)_owner.Project).WriteFrom(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					}

					offset += sizeof(RGX_LabelRendererRecord);
				}
			}
			else if (unsortedIndex == -2)
			{
				UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
				if (!ulv.IsAnySelected())
					return; // unnotified change since we've set this before
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !ulv.IsSelected_Unsorted(i))
						continue;

					((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
					// Same edit as the -3 branch, for each selected live record.
					r.LabelPositionType = (byte)(withAnchorLine ? 2 : 1);
					r.InnerAlignment = Tools.ToByteCode(innerAlignment);
					ExtendMaxLabelOffset(r.LabelAnchorPoint);
					((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				}
			}
			else
			{
				((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                int layerIndex = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (r.ObjectKey != layerIndex)
                    UpdateWithDefault(ref r, unsortedIndex, layerIndex);
				r.LabelPositionType = (byte)(withAnchorLine ? 2 : 1);
				r.InnerAlignment = Tools.ToByteCode(innerAlignment);
				// Here the offset may come from UpdateWithDefault when the record belonged to
				// another key.
				ExtendMaxLabelOffset(r.LabelAnchorPoint);
				((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true, objectRange);
		}

		/// <summary>
		/// Only widens the bounds, never narrows them. X widens Left and Right; Y lowers Bottom and
		/// raises Top, so Top is the larger value. For example, with Left -5, Right 10, Bottom -3,
		/// Top 4, the offset (12, -8) gives Right 12 and Bottom -8, while Left and Top stay.
		/// </summary>
		private void ExtendMaxLabelOffset(Point offset)
		{
			_maximumLabelOffset.Left = Math.Min(_maximumLabelOffset.Left, offset.X);
			_maximumLabelOffset.Right = Math.Max(_maximumLabelOffset.Right, offset.X);
			_maximumLabelOffset.Bottom = Math.Min(_maximumLabelOffset.Bottom, offset.Y);
			_maximumLabelOffset.Top = Math.Max(_maximumLabelOffset.Top, offset.Y);
		}

		/// <summary>
		/// Sets position type 4 on the targeted records and changes nothing else, not even the
		/// alignment or anchor fields.
		/// </summary>
		private unsafe void SetOnLine(int unsortedIndex, Transaction ta)
		{
			TestRealloc(true);

			// calculate ObjectRange
			EventHub.ObjectRange objectRange = new EventHub.ObjectRange(
				int.MaxValue, -1,
				int.MaxValue, -1,
				int.MaxValue, -1
				);
			switch (unsortedIndex)
			{
				case -3:    // all
					objectRange = new EventHub.ObjectRange(
						0, _layer.PhysicalObjectCount_Impl - 1,
						0, _layer.LogicalObjectCount_Impl - 1,
						0, _layer.GetMaximumKey_Impl()
						);
					break;
				case -2:    // selected
					UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
					if (ulv.AreAllSelected())
						goto case -3;
					for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
						if (!_layer.IsDeletedOrGrouped_Impl(i) && ulv.IsSelected_Unsorted(i))
							objectRange = objectRange.Extend(
								i,
								_layer.UnsortedIndexToSortedIndex_Impl(i),
								_layer.UnsortedIndexToKey_Impl(i)
								);
					break;
				default:
					objectRange = new EventHub.ObjectRange(
						unsortedIndex,
						_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex),
						_layer.UnsortedIndexToKey_Impl(unsortedIndex)
						);
					break;
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false, objectRange);

			RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
			if (unsortedIndex == -3) //all
			{
				long offset = sizeof(RGX_BlockHeader);
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (!_layer.IsDeletedOrGrouped_Impl(i))
					{
						((Project)_owner.Project).ReadTo(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
						// Alignment, anchor and pen fields stay as they were, so a later switch to
						// another type reuses them.
						r.LabelPositionType = (byte)(4);
						((Project)_owner.Project).WriteFrom(_dataOffset, offset, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					}

					offset += sizeof(RGX_LabelRendererRecord);
				}
			}
			else if (unsortedIndex == -2)
			{
				UserLayerView ulv = (UserLayerView)_layer.CurrentUserView;
				if (!ulv.IsAnySelected())
					return; // unnotified change since we've set this before
				FixReferences(ta);
				for (int i = 0; i < _layer.PhysicalObjectCount_Impl; ++i)
				{
					if (_layer.IsDeletedOrGrouped_Impl(i) || !ulv.IsSelected_Unsorted(i))
						continue;

					((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
					ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), sizeof(RGX_LabelRendererRecord));
					r.LabelPositionType = (byte)(4);
					((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)i * sizeof(RGX_LabelRendererRecord), &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				}
			}
			else
			{
				((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
				ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
                int layerIndex = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
                if (r.ObjectKey != layerIndex)
                    UpdateWithDefault(ref r, unsortedIndex, layerIndex);
				r.LabelPositionType = (byte)(4);
				((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
			}

			EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true, objectRange);
		}

		/// <summary>
		/// Works on one object only: -3 and -2 are not handled, so unsortedIndex must be a real
		/// object index. The position type is left unchanged.
		/// </summary>
		private unsafe void SetAnchor(int unsortedIndex, Point labelAnchor, Transaction ta)
		{
			TestRealloc(true);

			EventHub.ObjectRange objectRange = new EventHub.ObjectRange(
				unsortedIndex,
				_layer.UnsortedIndexToSortedIndex_Impl(unsortedIndex),
				_layer.UnsortedIndexToKey_Impl(unsortedIndex)
				);

			// AnchorsChanged rather than AlignmentChanged is fired, for a range of this one
			// object.
			EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, false, objectRange);

			RGX_LabelRendererRecord r = new RGX_LabelRendererRecord();
			((Project)_owner.Project).ReadTo(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);
			ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, sizeof(RGX_LabelRendererRecord));
            int layerIndex = _layer.UnsortedIndexToKey_Impl(unsortedIndex);
            if (layerIndex != r.ObjectKey)
                UpdateWithDefault(ref r, unsortedIndex, layerIndex);

			// The anchor is stored relative to the object's centroid. For example, anchor (150,
			// 80) with centroid (100, 100) stores (50, -20).
			Point objectCentroid = _layer.GetGeoObjectCentroid_Unsorted_Impl(unsortedIndex);
			r.LabelAnchorPoint = SubtractPoint(labelAnchor, objectCentroid); // relative to object centroid (offset at drawing time)
			// The offset bounds grow here too, even if the record is not in free placement.
			ExtendMaxLabelOffset(r.LabelAnchorPoint);
			((Project)_owner.Project).WriteFrom(_dataOffset, sizeof(RGX_BlockHeader) + (long)sizeof(RGX_LabelRendererRecord) * unsortedIndex, &r, sizeof(RGX_LabelRendererRecord), _owner.Key);

			EventHub.FireEvent(ta, this, EventHub.EventType.AnchorsChanged, true, objectRange);
		}

		/// <summary>
		/// Subtracts b from a one component at a time. For example, (150, 80) minus (100, 100)
		/// gives (50, -20).
		/// </summary>
		private Point SubtractPoint(Point a, Point b)
		{
			return new Point(a.X - b.X, a.Y - b.Y);
		}
		#endregion
	}
}
