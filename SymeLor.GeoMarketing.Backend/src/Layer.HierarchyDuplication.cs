/*
 * Writes a layer's block offsets back to its project and copies a layer hierarchy into another
 * project. WriteBackOffsets stores the offsets as XML entries keyed by XPath or as the raw
 * allocation struct, depending on how the layer is stored. DuplicateHierarchyTo holds a read lock
 * with rollback disabled. It copies either a single object layer or every layer in the hierarchy,
 * remapping member columns to layers copied earlier in the loop.
 */
using System;
using System.Collections.Generic;
using
	SymeLor.GeoMarketing.Interfaces;
using
	SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Layer : ProjectMember, ILayer
	{
		private unsafe void WriteBackOffsets()
		{
			// XML-stored layers record each block offset under the XPath of its dataBlock element,
			// while binary layers get the whole allocation struct rewritten.
			if (_storedInXml)
			{
				var newOffsets = new Dictionary<string, long>();

				newOffsets["/layer/dataBlock[@type=\"geoData\"]"] = _allocData.GeoDataOffset;
				newOffsets["/layer/dataBlock[@type=\"geoIndex\"]"] = _allocData.GeoIndexOffset;
				newOffsets["/layer/dataBlock[@type=\"geoPointers\"]"] = _allocData.GeoPointerListOffset;
				newOffsets["/layer/dataBlock[@type=\"segmentData\"]"] = _allocData.SegmentDataOffset;
				newOffsets["/layer/dataBlock[@type=\"objectKeys\"]"] = _allocData.ObjectKeyOffset;
				newOffsets["/layer/dataBlock[@type=\"objectKeyIndex\"]"] = _allocData.ObjectKeyIndexOffset;
				newOffsets["/layer/dataBlock[@type=\"sortIndex\"]"] = _allocData.SortIndexOffset;
				newOffsets["/layer/dataBlock[@type=\"sortOrder\"]"] = _allocData.SortOrderOffset;
				newOffsets["/layer/dataBlock[@type=\"mapAnchors\"]"] = _allocData.MapAnchorsOffset;
				newOffsets["/layer/dataBlock[@type=\"distanceMatrix\"]"] = _allocData.DistanceMatrixOffset;
				newOffsets["/layer/dataBlock[@type=\"hiddenObjects\"]"] = _allocData.HiddenObjectsOffset;
				// The two aggregation offsets come from fields on the layer itself rather than
				// from _allocData.
				newOffsets["/layer/dataBlock[@type=\"aggregationCells\"]"] = _aggregationCellOffset;
				newOffsets["/layer/dataBlock[@type=\"aggregationCellRefs\"]"] = _aggregationCellRefOffset;

				_project.UpdateXmlOffsets(_dataOffset, _key, newOffsets);
			}
			else
			{
				// Pinning _allocData gives WriteFrom a stable pointer, passed together with the
				// header size and the struct size.
				fixed (RGX_LayerAllocationData* alloc = &_allocData)
					_project.WriteFrom(_dataOffset, sizeof(RGX_BlockHeader), alloc,
						sizeof(RGX_LayerAllocationData), _key);
			}
		}

		internal void DuplicateHierarchyTo(Project newProject, Progress outerProgress, ObjectOrderDictionary objectOrders)
		{
			if (_disposed)
				return;

			var transaction = StartAndGetTransaction();
			try
			{
				ReadLock(transaction);
				transaction.DisableRollback();

				if (!_extendedDataCached)
					LoadExtendedData();

				// Duplicate all the layers, using a map to keep track of the duplicates
				var layerMap = new Dictionary<ILayer, ILayer>();

				Layer newLayer = null;
				// Object layers are copied on their own, and every other type walks the whole
				// hierarchy.
				if (Type == LayerType.Object)
				{
					DuplicateObjectLayer_Impl(newProject, outerProgress, objectOrders, false);
				}
				else
				{
					// A single segment map is shared by all member layers duplicated in this loop.
					using (var segmentMap = new CachedBTree<SGO_SegmentDescription, long>(Backend.CacheManager))
					{
						foreach (Layer memberLayer in AllLayersInHierarchy)
						{
							Column memberColumn = null;
							if (memberLayer.MemberColumn != null)
							{
								// The indexer throws if the member layer has not been copied yet,
								// so the hierarchy must yield member layers before the layers that
								// refer to them.
								var mappedMemberLayer = layerMap[memberLayer.MemberLayer];
								memberColumn = mappedMemberLayer.GetColumnByID(memberLayer.MemberColumn.ColumnID) as Column;
							}

							newLayer = memberLayer.DuplicateGeoLayer_Impl(newProject, outerProgress, objectOrders, memberColumn,
								segmentMap, false, false);
							layerMap[memberLayer] = newLayer;
						}
					}

					// Only the last duplicated layer is saved explicitly.
					newLayer.Save();
				}
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				CommitTransaction();
			}
		}
	}
}
