/*
 * Reads and writes the project's binary interchange format, copies the project into a fresh file
 * for SaveAs and Reorganize, closes it, raises its format version, and handles its metadata and
 * compressed copies. LoadDataFromStream reads typed records until a 0xff head byte. All record
 * readers share one map from the stream's ids to the new ids, and the XML link reminders are
 * applied only after every record is read, so they can refer to any imported layer or relation.
 * The Export methods write the records it reads, and WriteXmlBlock and ReadXmlBlock form the XML
 * block pair. Each BeginMetadataAccess takes the project lock, and only a matching
 * EndMetadataAccess or CancelMetadataAccess releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;


namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project : IProject
	{
#region Import/Export
		/// <summary>
		/// Returns the imported members keyed by their resource keys as written in the stream (old
		/// ids), each mapped to the member created here. Layers are entered by
		/// Layer.LoadHierarchyFromStream, which gets objectsByKey itself. ReadByte returns -1 at
		/// end of stream, and (byte)-1 is 0xff, so the end of the stream also ends the loop.
		/// </summary>
		public IDictionary<string, IProjectMember> LoadDataFromStream(Stream stream, ProgressUpdateCallback progressCallback, IProjectFolder targetFolder, bool addLayoutsToToc)
		{
			if (_closed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Dictionary<string, IProjectMember> objectsByKey = new Dictionary<string, IProjectMember>();
			// Filled and read by every record loader, so a later record can resolve an id that an
			// earlier record brought in.
			Dictionary<int, int> oldToNewId = new Dictionary<int, int>();

			byte head = (byte)stream.ReadByte();
			// Link reminders are only collected here. They are applied after the loop, once all
			// layers and relations of the stream exist.
			List<XmlDocument> linkDocs = new List<XmlDocument>();
			while (head != 0xff)
			{
				bool addingToExistingLayout = false;
				// The high bit flags a layout that is added to an existing layout. For example,
				// head 0x80 | t gives type t with addingToExistingLayout true. Only the Layout
				// case uses the flag.
				if (head >= 128)
				{
					addingToExistingLayout = true;
					head &= 0x7f;
				}
				// A type with no case reads nothing more, so the next byte is read as the next
				// head byte.
				ProjectResourceType resType = (ProjectResourceType)head;
				switch (resType)
				{
					case ProjectResourceType.Layer:
					{
						IProjectFolder lTargetFolder = targetFolder;
						// The given folder is used only if it is a layer folder; otherwise the
						// layer tree's root folder is used. The Layout case applies the same rule.
						if (lTargetFolder == null || Tools.GetResourceTypeOfFolderKey(lTargetFolder.Key) != ProjectResourceType.Layer)
							lTargetFolder = GetProjectFolderTree(ProjectResourceType.Layer).Folder;

						// A cancelled load is swallowed, and reading goes on with the progress
						// callback and the next head byte.
						try
						{
							Layer.LoadHierarchyFromStream(objectsByKey, stream, progressCallback, lTargetFolder, this, oldToNewId);
						}
						catch (TransactionCancelledException)
						{
						}
						break;
					}
					case ProjectResourceType.Layout:
					{
						IProjectFolder lTargetFolder = targetFolder;
						if (lTargetFolder == null || Tools.GetResourceTypeOfFolderKey(lTargetFolder.Key) != ProjectResourceType.Layout)
							lTargetFolder = GetProjectFolderTree(ProjectResourceType.Layout).Folder;

						try
						{
							Layout l = Layout.LoadFromStream(stream, progressCallback, lTargetFolder, this, oldToNewId, addLayoutsToToc, addingToExistingLayout);
							// oldToNewId is searched backwards for the old id that maps to the
							// layout's new id. Only the first match is entered, and a layout with
							// no match is left out of the result.
							int newId = Tools.GetIntKey(l.Key);
							foreach (KeyValuePair<int, int> kvp in oldToNewId)
							{
								if (kvp.Value == newId)
								{
									objectsByKey[Tools.CreateResourceKey(ProjectResourceType.Layout, kvp.Key)] = l;
									break;
								}
							}
						}
						catch (TransactionCancelledException)
						{
						}
						break;
					}
					case ProjectResourceType.Relation:
					{
						try
						{
							// A null result enters nothing. The old key is found by the same
							// backward search as for layouts.
							Relation r = (Relation)Relation.LoadFromStream(stream, progressCallback, this, oldToNewId);
							if (r != null)
							{
								int newId = Tools.GetIntKey(r.Key);
								foreach (KeyValuePair<int, int> kvp in oldToNewId)
								{
									if (kvp.Value == newId)
									{
										objectsByKey[Tools.CreateResourceKey(ProjectResourceType.Relation, kvp.Key)] = r;
										break;
									}
								}
							}
						}
						catch (TransactionCancelledException)
						{
						}
						break;
					}
					// Record layout, as ExportResource writes it: one flag byte (0 means shared),
					// a 4-byte old id, a 4-byte data size, then the data. The ints use
					// BitConverter's machine byte order.
					case ProjectResourceType.EmbeddedResource:
					{
						byte exclByte = (byte)stream.ReadByte();
						byte[] intBuf = new byte[4];
						Backend.ReadComplete(stream, intBuf, 0, 4);
						int oldId = BitConverter.ToInt32(intBuf, 0);
						Backend.ReadComplete(stream, intBuf, 0, 4);
						int dataSize = BitConverter.ToInt32(intBuf, 0);
						// A negative size, or one larger than what is left of a seekable stream,
						// is rejected before the buffer is allocated.
						if (dataSize < 0 || (stream.CanSeek && dataSize > stream.Length - stream.Position))
							throw new InvalidDataException();
						byte[] dataBytes = new byte[dataSize];
						Backend.ReadComplete(stream, dataBytes, 0, dataSize);

						IEmbeddedResource res;
						if (exclByte == 0)
							res = AddSharedResource(dataBytes);
						else
							res = AddExclusiveResource(dataBytes);
						// Embedded resources map their id themselves; no search is needed.
						oldToNewId[oldId] = Tools.GetIntKey(res.Key);
						objectsByKey[Tools.CreateResourceKey(ProjectResourceType.EmbeddedResource, oldId)] = res;
						break;
					}
					case ProjectResourceType.XmlBlock:
					{
						BinaryReader reader = new BinaryReader(new StreamCloseBlocker(stream));
						try
						{
							linkDocs.Add(ReadXmlBlock(reader));
						}
						finally
						{
							reader.Close();
						}

						break;
					}
				}

				// The callback runs once per record. Returning true stops reading, but link
				// reminders, formula activation and events still run for what was loaded.
				if (progressCallback != null)
				{
					bool cancel = progressCallback();
					if (cancel)
						break;
				}
				head = (byte)stream.ReadByte();
			}

			// Each reminder's root linkReminder holds old keys and ids, which are mapped through
			// oldToNewId. A reminder whose layer was not imported, or whose column is missing, is
			// skipped. A missing, unmapped or invalid relation, or one that does not touch the
			// layer, unlinks the column.
			foreach (XmlDocument doc in linkDocs)
			{
				XmlElement xpLinkReminder = (XmlElement)doc.SelectSingleNode("/linkReminder");
				string linkedLayerKey = xpLinkReminder.GetAttribute("layerKey");
				int olid = Tools.GetIntKey(linkedLayerKey);
				if (oldToNewId.ContainsKey(olid))
				{
					linkedLayerKey = Tools.CreateResourceKey(ProjectResourceType.Layer, oldToNewId[olid]);
					Layer linkedLayer = GetLayer(linkedLayerKey) as Layer;
					if (linkedLayer != null)
					{
						int linkingColumnId = XmlTools.ParseIntAttribute(xpLinkReminder, "columnId", -1);
						Column linkedColumn = linkedLayer.GetColumnByID(linkingColumnId) as Column;
						if (linkedColumn != null)
						{
							string relationKey = xpLinkReminder.GetAttribute("relation");
							olid = Tools.GetIntKey(relationKey);
							if (!oldToNewId.ContainsKey(olid))
								linkedColumn.Unlink();
							else
							{
								relationKey = Tools.CreateResourceKey(ProjectResourceType.Relation, oldToNewId[olid]);
								Relation linkedRelation = GetRelation(relationKey) as Relation;
								if (linkedRelation == null)
									linkedColumn.Unlink();
								else if (!linkedRelation.IsValid)
									linkedColumn.Unlink();
								else
								{
									Layer linkedSourceLayer = null;
									// The source layer is the relation's other end. A relation
									// from a layer to itself gives its ToLayer.
									if (linkedRelation.FromLayer == (Layer)linkedLayer)
										linkedSourceLayer = linkedRelation.ToLayer as Layer;
									else if (linkedRelation.ToLayer == (Layer)linkedLayer)
										linkedSourceLayer = linkedRelation.FromLayer as Layer;

									if (linkedSourceLayer == null)
										linkedColumn.Unlink();
									else
									{
										int sourceColumnId = XmlTools.ParseIntAttribute(xpLinkReminder, "sourceColumn", -1);
										Column linkedSourceColumn = linkedSourceLayer.GetColumnByID(sourceColumnId) as Column;
										// Missing ids default to -1, and a missing aggregationMode
										// defaults to Exact.
										ColumnAggregationMode aggregationMode = XmlTools.ParseEnumAttribute<ColumnAggregationMode>(xpLinkReminder, "aggregationMode", ColumnAggregationMode.Exact);
										// Any error from LinkToSourceColumn is swallowed, and the
										// column stays as that call left it.
										try
										{
											if (xpLinkReminder.HasAttribute("filterFormula"))
												linkedColumn.LinkToSourceColumn(linkedRelation, linkedSourceColumn, aggregationMode, xpLinkReminder.GetAttribute("filterFormula"));
											else
												linkedColumn.LinkToSourceColumn(linkedRelation, linkedSourceColumn, aggregationMode);
										}
										catch
										{
										}
									}
								}
							}
						}
					}
				}
			}

			// Formulas of loaded layers are activated only after all links are restored. Keys are
			// collected for the change events.
			object[] keys = new object[objectsByKey.Count];
			int keyIndex = 0;
			foreach (IProjectMember pm in objectsByKey.Values)
			{
				keys[keyIndex++] = pm.Key;
				if (pm is Layer)
				{
					Layer l = (Layer)pm;
					if (l.Loaded)
						l.ActivateFormulas();
				}
			}

			// Events fire in this order: members changed, generic commit (false), project Add
			// change, generic commit (true).
			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, keys);
			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Add, false, keys);
			Backend.FireGenericCommitEvent(true);
			return objectsByKey;
		}

		/// <summary>
		/// Writes each valid relation in memberList; other members are ignored. A many-to-many
		/// relation is written only if both its layers are in the list too. Every element must be a
		/// ProjectMember, or the foreach cast throws.
		/// </summary>
		public void ExportRelations(List<IProjectMember> memberList, Stream stream)
		{
			using (BinaryWriter writer = new BinaryWriter(new StreamCloseBlocker(stream)))
			{
                foreach (ProjectMember pm in memberList)
                {
                    if (pm is Relation)
                    {
                        Relation r = (Relation)pm;
                        if (r.IsValid && ((r.Type != RelationType.MANY_TO_MANY) || (memberList.Contains(r.FromLayer) && memberList.Contains(r.ToLayer))))
                        {
                            r.SaveToStream(writer);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Writes one EmbeddedResource record in the layout LoadDataFromStream reads. An unknown
		/// key writes nothing. The data starts after the block header.
		/// </summary>
		internal unsafe void ExportResource(string key, Stream destination)
		{
			EmbeddedResource eres = (EmbeddedResource)GetResource(key);
			if (eres == null)
				return;
			destination.WriteByte((byte)ProjectResourceType.EmbeddedResource);
			destination.WriteByte(eres.Exclusive ? (byte)1 : (byte)0);
			byte[] data = BitConverter.GetBytes(Tools.GetIntKey(key));
			destination.Write(data, 0, 4);
			data = BitConverter.GetBytes(eres.Size);
			destination.Write(data, 0, 4);
			BlockExport(eres.DataOffset, sizeof(RGX_BlockHeader), destination, eres.Size, eres.Key);
		}

		/// <summary>
		/// Writes a block's lines in objectOrder's order. With withHeader set, an 8-byte size comes
		/// first, counting the header and grown in whole lines. For example, with lineLength 3 and
		/// one object, 3+H becomes 6+H and then 9+H.
		/// </summary>
		internal unsafe void ExportBlock(Stream destination, IList<ImportObjectDescription> objectOrder, int lineLength, long blockOffset, bool withHeader, byte padValue, string blockKey)
		{
			if (withHeader)
			{
				long blockSize = (long)objectOrder.Count * lineLength + sizeof(RGX_BlockHeader);
				while (blockSize < sizeof(RGX_BlockHeader) + 8) // For some Reason Data Blocks have to be at least 8 bytes in size .......
					blockSize += lineLength;
				byte[] blockSizeBytes = BitConverter.GetBytes(blockSize);
				destination.Write(blockSizeBytes, 0, 8);
			}

			CacheManager cm = Backend.CacheManager;
			int colPos = 0;
			int colPosEx;
			while (colPos < objectOrder.Count)
			{
				colPosEx = colPos + 1;
				ImportObjectDescription iod = objectOrder[colPos];
				while (colPosEx < objectOrder.Count)
				{
					// This stays equal only while object indices rise by one. Indices 5,6,7,10
					// give one 3-line copy (5 to 7) and then a 1-line copy (10).
					if (objectOrder[colPosEx].ObjectIndex - iod.ObjectIndex != colPosEx - colPos)
						break;
					colPosEx++;
				}

				BlockExport(blockOffset, sizeof(RGX_BlockHeader) + (long)lineLength * iod.ObjectIndex, destination, lineLength * (colPosEx - colPos), blockKey);

				colPos = colPosEx;
			}

			// Pads the data with padValue lines until it reaches 8 bytes, so it matches the size
			// in the header. For example, one 3-byte line gets two pad lines, 9 bytes in all.
			if (((long)objectOrder.Count * lineLength) < 8)
			{
				int wordsNow = objectOrder.Count * lineLength;
				byte[] padBytes = new byte[lineLength];
				for (int i = 0; i < padBytes.Length; i++)
					padBytes[i] = padValue;
				while (wordsNow < 8)
				{
					destination.Write(padBytes, 0, padBytes.Length);
					wordsNow += lineLength;
				}
			}
		}

		/// <summary>
		/// Like ExportBlock, but copies each line alone and replaces the int at rewriteOffset with
		/// matching[id]. For example, with id 2 and matching {4,0,1}, the id becomes 1. Negative
		/// ids and ids outside matching are kept.
		/// </summary>
		internal unsafe void ExportBlockRewriting(Stream destination, IList<ImportObjectDescription> objectOrder, int lineLength, long blockOffset, int rewriteOffset, int[] matching, bool withHeader, byte padValue, string blockKey)
		{
			if (withHeader)
			{
				long blockSize = (long)objectOrder.Count * lineLength + sizeof(RGX_BlockHeader);
				while (blockSize < sizeof(RGX_BlockHeader) + 8) // For some Reason Data Blocks have to be at least 8 bytes in size .......
					blockSize += lineLength;
				byte[] blockSizeBytes = BitConverter.GetBytes(blockSize);
				destination.Write(blockSizeBytes, 0, 8);
			}

			CacheManager cm = Backend.CacheManager;
			byte[] copyBuffer = new byte[lineLength];
			for (int i = 0; i < objectOrder.Count; i++)
			{
				ImportObjectDescription iod = objectOrder[i];
				fixed (byte* pp = copyBuffer)
				{
					ReadTo(blockOffset, sizeof(RGX_BlockHeader) + (long)lineLength * iod.ObjectIndex, pp, lineLength, blockKey);
					int refId = *(int*)(pp + rewriteOffset);
					if (refId >= 0 && refId < matching.Length)
						*(int*)(pp + rewriteOffset) = matching[refId]; // Rewrite id according to new column indexes
				}
				destination.Write(copyBuffer, 0, lineLength);
			}

			if (objectOrder.Count * lineLength < 8)
			{
				int wordsNow = objectOrder.Count * lineLength;
				byte[] padBytes = new byte[lineLength];
				for (int i = 0; i < padBytes.Length; i++)
					padBytes[i] = padValue;
				while (wordsNow < 8)
				{
					destination.Write(padBytes, 0, padBytes.Length);
					wordsNow += lineLength;
				}
			}
		}

#endregion
#region Reorganization

		/// <summary>
		/// Needs a named project that only this caller has open and that is writable. Copies the
		/// project to name + ".reo", closes this instance, replaces the file and returns the
		/// reopened project. This instance is closed afterwards.
		/// </summary>
		public IProject Reorganize()
		{
			if (_name == null)
				throw new InvalidOperationException("Err_TempProject");
			if (_referenceCount > 1 || ReadOnly)
				throw new InvalidOperationException("Err_NotExclusiveOpen");

			string originalName = _name;
			string tempName = _name + ".reo";
			bool tempCreated = false;
			try
			{
				DuplicateTo(tempName, true);
				tempCreated = true;
				// Checked again after the copy. If the project was opened again meanwhile, the
				// copy is abandoned and deleted.
				if (_referenceCount != 1)
					throw new InvalidOperationException("Err_NotExclusiveOpen");
				Close();
				File.Delete(originalName);
				// Once the original is deleted, the temp file is the only copy, so a failing Move
				// must not delete it.
				tempCreated = false;
				File.Move(tempName, originalName);
				return _backend.OpenProject(originalName);
			}
			catch
			{
				try
				{
					if (tempCreated)
						File.Delete(tempName);
				}
				catch
				{
				}
				throw;
			}
		}

		/// <summary>
		/// Writes a copy of the project into the new file filename, member by member, so that the
		/// copy holds no free blocks. Every folder and member keeps its key, so the members still
		/// find each other there. reorganize tells that the copy is to replace this project's file
		/// (Reorganize) rather than be saved under another name (SaveAs); both copy alike. A copy
		/// that fails is closed and its file deleted.
		/// </summary>
		private void DuplicateTo(string filename, bool reorganize)
		{
			Project newProject = Create(_backend, filename);
			try
			{
				// Metadata is copied first, then the folders below each root. Null roots are
				// skipped.
				newProject._metadata.RestoreState(_metadata.GetSnapshot());
				foreach (ProjectFolder root in _rootFolders)
					if (root != null)
						foreach (ProjectFolder folder in root.Folders)
							folder.DuplicateTo(newProject);
				foreach (EmbeddedResource resource in Resources)
					resource.DuplicateTo(newProject);

				// A layer hierarchy is copied from its base layer, so the members' copies are
				// made with it.
				List<Layer> baseLayers = new List<Layer>();
				// Base layers are the ones with no MemberLayer; each of them copies its whole
				// hierarchy.
				foreach (Layer layer in Layers)
					if (layer.MemberLayer == null)
						baseLayers.Add(layer);
				// One progress step per base layer, formatted with the project name.
				Progress progress = new Progress("Progress_ReorgLayer0", 0, baseLayers.Count, 1);
				progress.SetFormatArgs(Name);
				EventProgressParam epp = _backend.CreateProgress(progress);
				epp.FireStart();
				try
				{
					// One ObjectOrderDictionary serves all hierarchy copies and is disposed after
					// the last one.
					using (ObjectOrderDictionary objectOrders = new ObjectOrderDictionary(Backend.CacheManager))
					{
						for (int i = 0; i < baseLayers.Count; i++)
						{
							epp.FireStep(i);
							baseLayers[i].DuplicateHierarchyTo(newProject, progress, objectOrders);
						}
					}
				}
				finally
				{
					epp.FireReset();
				}
				// The hierarchy copies leave out the layers' own metadata; it is restored as
				// Layer.Duplicate restores it.
				foreach (Layer layer in Layers)
				{
					// The cast expects every layer to exist in the copy under the same key.
					Layer copy = (Layer)newProject.GetLayer(layer.Key);
					((MetadataDictionary)copy.Metadata).RestoreState(((MetadataDictionary)layer.Metadata).GetSnapshot());
					copy.SaveMetadata();
				}

				// Indices and relations refer to layers, slide shows to layouts.
				foreach (RoutingIndex index in RoutingIndices)
					index.DuplicateTo(newProject);
				foreach (RouteCouplingIndex index in RouteCouplingIndices)
					index.DuplicateTo(newProject);
				foreach (Relation relation in Relations)
					relation.DuplicateTo(newProject);
				foreach (SymeLor.GeoMarketing.Backend.Geocoder.Geocoder geocoder in Geocoders)
					geocoder.DuplicateTo(newProject);
				foreach (SymeLor.GeoMarketing.Backend.Geocoder.IPGeocoder geocoder in IPGeocoders)
					geocoder.DuplicateTo(newProject);
				foreach (SymeLor.GeoMarketing.Backend.Geocoder.GoToIndex index in GoToIndices)
					index.DuplicateTo(newProject);
				// A layout not stored yet is copied too: the copy holds what the project shows.
				foreach (Layout layout in Layouts)
					layout.DuplicateTo(newProject);
				foreach (SlideShow slideShow in SlideShows)
					if (!slideShow.IsTemporary)
						slideShow.DuplicateTo(newProject);

				// The copy is saved, including its table of contents, before it is closed.
				newProject.Save();
				newProject.SaveTOC();
			}
			catch
			{
				newProject.Close();
				File.Delete(filename);
				throw;
			}
			newProject.Close();
		}

		/// <summary>
		/// A temporary project is written out in place and renamed, and this instance then works on
		/// filename. A named project is copied instead, and this instance stays on its old file. On
		/// any failure, filename is deleted and the error rethrown.
		/// </summary>
		public void SaveAs(string filename)
		{
			try
			{
				if (_name == null)
				{
					EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, false);
					Backend.CacheManager.MaterializeTempProject(_projectID, filename);
					_name = filename;
					Save();
					EventHub.FireEvent(null, this, EventHub.EventType.NameChanged, true);
				}
				else
				{
					DuplicateTo(filename, false);
				}
			}
			catch
			{
				try
				{
					File.Delete(filename);
				}
				catch
				{
				}
				throw;
			}
		}

		public void UncacheCleanBlocks()
		{
			Backend.CacheManager.UncacheCleanBlocks(_projectID);
		}
		#endregion
		#region Housekeeping
		/// <summary>
		/// Releases one reference; only the last release closes the project. The order is backend
		/// sync, then the writer lock. Calls on an already closed project return without changing
		/// the count.
		/// </summary>
		public void ThrowAway()
		{
			ThreadSync.Enter(_backend);
			try
			{
				_lock.AcquireWriterLock(-1);
				try
				{

					if (_closed)
						return;

					_referenceCount--;
					if (_referenceCount > 0)
						return;

					EventHub.FireEvent(null, this, EventHub.EventType.ProjectClosed, false);

					// Open layouts and layers are collected first and closed afterwards, so
					// nothing is closed while its collection is being enumerated. Virtual layouts
					// go first, then layouts, then open layers with aggregation level zero or
					// below.
					_closing = true;
					List<Layout> removeList = new List<Layout>();
					foreach (Layout l in VirtualLayouts)
						if (l.IsOpen)
							removeList.Add(l);
					foreach (Layout l in removeList)
						l.CloseWithoutRevert();
					removeList.Clear();
					foreach (Layout l in Layouts)
						if (l.IsOpen)
							removeList.Add(l);
					foreach (Layout l in removeList)
						l.CloseWithoutRevert();
					List<Layer> removeLayerList = new List<Layer>();
					foreach (Layer l in Layers)
						if (l.AggregationLevel <= 0 && l.IsOpen)
							removeLayerList.Add(l);
					foreach (Layer l in removeLayerList)
						l.CloseWithoutRevert();
					MultiUserManager.RemoveAllUserObjects(_projectID);

					foreach (ProjectFolder pf in _folderTable.Values)
						pf.Dispose();
					foreach (ProjectMemberCollection pc in _memberCollections)
						pc.DisposeWithoutRevert();

					// The project is removed from the backend before its cache is closed and its
					// recovery file deleted. _closed is set only at the end, just before the
					// closing event.
					Backend.RemoveProject(this);

					Backend.CacheManager.CloseProject(_projectID);

					DeleteRecoveryFile();
					GC.SuppressFinalize(this);
					_closed = true;
					EventHub.FireEvent(null, this, EventHub.EventType.ProjectClosed, true);
				}
				finally
				{
					_lock.ReleaseWriterLock();
				}
			}
			finally
			{
				ThreadSync.Exit(_backend);
			}

		}
		#endregion


		/// <summary>
		/// Appends to list the map layers in all layouts that refer to layer.
		/// </summary>
		internal void GetReferencingMapLayers(Layer layer, List<MapLayer> list)
		{
			foreach (Layout l in AllLayouts)
				l.GetReferencingMapLayers(layer, list);
		}


		#region IProject-Members
		/// <summary>
		/// The version is packed as high byte main and low byte sub; for example 0x0203 gives 2 and
		/// 3.
		/// </summary>
		public int MainVersion { get { return _header.Version >> 8; } }
		public int SubVersion { get { return _header.Version & 255; } }
		
		/// <summary>
		/// Only raises the version, never lowers it. Writes the header at offset 0 through the
		/// cache and saves that range. Does nothing while a read-only project is closing.
		/// </summary>
		internal unsafe void ForceMinimumVersion(ushort version)
		{
			if (_closed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (_closing && ReadOnly)
				return;
			_lock.AcquireReaderLock(-1);
			try
			{
				if (version > _header.Version)
				{
					_header.Version = version;
					fixed (RGX_ProjectHeader* pheader = &_header)
					{
						Backend.CacheManager.WriteFrom(_projectID, 0, pheader, sizeof(RGX_ProjectHeader));
					}
					Backend.CacheManager.Save(_projectID, 0, sizeof(RGX_ProjectHeader));
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}
		#endregion
		#region IMetaDataOwner-Members
		public IDictionary<string, string> Metadata { get { return _metadata; } }
		/// <summary>
		/// Writing fires the before-change event and then takes the writer lock. The same writing
		/// flag must be passed to End or Cancel.
		/// </summary>
		public void BeginMetadataAccess(string key, bool writing)
		{
			if (writing)
			{
				EventHub.FireEvent(null, this, EventHub.EventType.MetadataChanged, false, key);
				_lock.AcquireWriterLock(-1);
			}
			else
				_lock.AcquireReaderLock(-1);
		}
		/// <summary>
		/// Writing stores the metadata under "XX0": cleared when empty, else the state followed by
		/// an int 0, which the +4 covers. The lock is released before the change and commit events
		/// fire.
		/// </summary>
		public void EndMetadataAccess(string key, bool writing)
		{
			if (writing)
			{
				if (_metadata.Empty)
					ClearMetadata("XX0");
				else
				{
					int size = _metadata.GetStateSize() + 4;
					using (BinaryWriter writer = GetMetadataWriter("XX0", size))
					{
						_metadata.WriteState(writer);
						writer.Write(0);
					}
				}
				_lock.ReleaseWriterLock();
				EventHub.FireEvent(null, this, EventHub.EventType.MetadataChanged, true, key);
				Backend.FireGenericCommitEvent(false);
				Backend.FireGenericCommitEvent(true);
			}
			else
				_lock.ReleaseReaderLock();
		}
		/// <summary>
		/// Releases the lock without saving. No after-change event follows a writing Begin.
		/// </summary>
		public void CancelMetadataAccess(string key, bool writing)
		{
			if (writing)
				_lock.ReleaseWriterLock();
			else
				_lock.ReleaseReaderLock();
		}
		/// <summary>
		/// Per member: a KeyValuePairBlock byte, the type byte, the int id, then the metadata. A
		/// Terminator byte ends the list, and every member must be a ProjectMember.
		/// </summary>
		public void WriteMetadataToStream(Stream s, ICollection<IProjectMember> members)
		{
			using (BinaryWriter writer = new BinaryWriter(new StreamCloseBlocker(s)))
			{
				foreach (ProjectMember mem in members)
				{
					ProjectResourceType resType = Tools.GetResourceTypeOfKey(mem.Key);

					writer.Write((byte)ProjectResourceType.KeyValuePairBlock);
					writer.Write((byte)resType);
					writer.Write(Tools.GetIntKey(mem.Key));
					mem.WriteMetadata(writer, false);
				}
				writer.Write((byte)ProjectResourceType.Terminator); // Meta-Info-Stop Byte
			}
		}
		/// <summary>
		/// memberMatch is keyed by the keys in the stream, such as those LoadDataFromStream
		/// returns. The first unknown key stops reading, and later entries are ignored. Each
		/// member's metadata is saved at once.
		/// </summary>
		public void ReadMetadataFromStream(Stream s, IDictionary<string, IProjectMember> memberMatch)
		{
			using (BinaryReader reader = new BinaryReader(new StreamCloseBlocker(s)))
			{
				byte headByte = reader.ReadByte(); // Meta-Info-Start Byte
				while (headByte == (byte)ProjectResourceType.KeyValuePairBlock)
				{
					ProjectResourceType resType = (ProjectResourceType)reader.ReadByte();
					int key = reader.ReadInt32();
					string prefKey = Tools.CreateResourceKey(resType, key);
					if (!memberMatch.ContainsKey(prefKey))
						break;
					ProjectMember mem = (ProjectMember)memberMatch[prefKey];
					mem.ReadMetadata(reader, false);
					mem.SaveMetadata();
					headByte = reader.ReadByte();
				}
			}
		}
		/// <summary>
		/// Returns the metadata of the first record only, as WriteMetadataToStream writes it, after
		/// skipping its head byte, type byte and id.
		/// </summary>
		public IDictionary<string, string> ReadMetadataFromStream(Stream s)
		{
			using (BinaryReader reader = new BinaryReader(new StreamCloseBlocker(s)))
			{
				// Skip type header
				reader.ReadByte();
				reader.ReadByte();
				reader.ReadInt32();

				Dictionary<string, string> d = new Dictionary<string, string>();
				MetadataDictionary.ReadState(reader, d);
				return d;
			}
		}
		#endregion

		#region Compression
		/// <summary>
		/// File layout: a 4-byte magic, the 8-byte raw size, 12 bytes per block (an 8-byte data
		/// offset and a 4-byte compressed length), then the compressed data. For example, rawSize
		/// 10000 with blockSize 4096 gives 3 blocks, a 36-byte table at offset 12 and data from 48.
		/// Only a cancelled run deletes the file, after the using block has closed it, and the
		/// cancellation is rethrown.
		/// </summary>
		public unsafe void CompressTo(string filename)
		{
			try
			{
				using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
				{
					CacheManager cm = Backend.CacheManager;
					int blockSize = cm.BlockSize;
					fs.Write(BitConverter.GetBytes(ZLIB_COMPRESSED_PROJECT_MAGIC_BYTES), 0, 4);
					long rawSize = cm.GetProjectFileSize(_projectID);
					fs.Write(BitConverter.GetBytes(rawSize), 0, 8);

					int blocks = (int)((rawSize + blockSize - 1) / blockSize);
					long tableOffset = fs.Position;
					byte[] zero = new byte[12];
					for (int i = 0; i < blocks; i++)
						fs.Write(zero, 0, 12);
					long dataOffset = fs.Position;

					byte[] tempBuffer = new byte[2 * blockSize];
					Progress prog = new Progress("Progress_CompressingProject", 0, blocks, 0, true);
					EventProgressParam progParam = _backend.CreateProgress(prog);
					progParam.FireStart();
					try
					{
						for (int i = 0; i < blocks; i++)
						{
							progParam.FireStep(i);

							if (progParam.Cancelled)
								throw new TransactionCancelledException();

							// p goes in as the buffer's capacity and comes back as the compressed
							// length. Each table entry is written right after its block, by
							// seeking between the table and the data ends.
							int p = tempBuffer.Length;
							fixed (byte* pr = tempBuffer)
							{
								p = cm.GetCompressedBlock(_projectID, i, pr, p, ProjectCompressionMode.Deflate);
							}
							fs.Position = tableOffset;
							fs.Write(BitConverter.GetBytes(dataOffset), 0, 8);
							fs.Write(BitConverter.GetBytes(p), 0, 4);
							tableOffset = fs.Position;
							fs.Position = dataOffset;
							fs.Write(tempBuffer, 0, p);
							dataOffset = fs.Position;
						}
					}
					finally
					{
						progParam.FireReset();
					}
				}
			}
			catch (TransactionCancelledException)
			{
				if (File.Exists(filename))
					File.Delete(filename);
				throw;
			}
		}		
		#endregion
		#region LZMACompression
		/// <summary>
		/// Same file layout and flow as CompressTo, with the LZMA magic and mode.
		/// </summary>
		public unsafe void LZMACompressTo(string filename)
		{
			try
			{
				using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
				{
					CacheManager cm = Backend.CacheManager;
					int blockSize = cm.BlockSize;
					fs.Write(BitConverter.GetBytes(LZMA_COMPRESSED_PROJECT_MAGIC_BYTES), 0, 4);
					long rawSize = cm.GetProjectFileSize(_projectID);
					fs.Write(BitConverter.GetBytes(rawSize), 0, 8);

					int blocks = (int)((rawSize + blockSize - 1) / blockSize);
					long tableOffset = fs.Position;
					byte[] zero = new byte[12];
					for (int i = 0; i < blocks; i++)
						fs.Write(zero, 0, 12);
					long dataOffset = fs.Position;

					byte[] tempBuffer = new byte[2 * blockSize];
					Progress prog = new Progress("Progress_CompressingProject", 0, blocks, 0, true);
					EventProgressParam progParam = _backend.CreateProgress(prog);
					progParam.FireStart();
					try
					{
						for (int i = 0; i < blocks; i++)
						{
							progParam.FireStep(i);

							if (progParam.Cancelled)
								throw new TransactionCancelledException();

							int p = tempBuffer.Length;
							fixed (byte* pr = tempBuffer)
							{
								p = cm.GetCompressedBlock(_projectID, i, pr, p, ProjectCompressionMode.LZMA);
							}
							fs.Position = tableOffset;
							fs.Write(BitConverter.GetBytes(dataOffset), 0, 8);
							fs.Write(BitConverter.GetBytes(p), 0, 4);
							tableOffset = fs.Position;
							fs.Position = dataOffset;
							fs.Write(tempBuffer, 0, p);
							dataOffset = fs.Position;
						}
					}
					finally
					{
						progParam.FireReset();
					}
				}
			}
			catch (TransactionCancelledException)
			{
				if (File.Exists(filename))
					File.Delete(filename);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Sorts layerKeys in place by their layers' map order. Keys with no layer go last.
		/// </summary>
		public void SortLayersForMap(string[] layerKeys)
		{
			Layer[] layers = new Layer[layerKeys.Length];
			for (int i = 0; i < layerKeys.Length; i++)
				layers[i] = GetLayer(layerKeys[i]) as Layer;
			Array.Sort(layers, layerKeys, new ComparerFromComparison<Layer>(CompareLayersForMap));
		}

		private int CompareLayersForMap(Layer a, Layer b)
		{
			if (a == null)
			{
				if (b == null)
					return 0;
				return 1;
			}
			if (b == null)
				return -1;
			return MapLayer.AutosortCompare(a, b);
		}

		/// <summary>
		/// Writes an 8-byte length that counts RGX_BlockHeader as a block size does, then the UTF-8
		/// XML passed through BitFlipStream. ReadXmlBlock reverses this.
		/// </summary>
		public static unsafe void WriteXmlBlock(XmlDocument xmlDoc, BinaryWriter target)
		{
			byte[] data;
			using (MemoryStream ms = new MemoryStream())
			{
				using (BitFlipStream cs = new BitFlipStream(ms))
				using (StreamWriter sw = new StreamWriter(cs, Encoding.UTF8))
				{
					xmlDoc.Save(sw);
				}
				// Taken after the writers are disposed, so all text has reached ms; ToArray still
				// works on a closed MemoryStream.
				data = ms.ToArray();
			}
			target.Write(data.LongLength + sizeof(RGX_BlockHeader));
			target.Write(data);
		}

		public static unsafe XmlDocument ReadXmlBlock(BinaryReader source)
		{
			long extendedLength = source.ReadInt64();
			long dataLength = extendedLength - sizeof(RGX_BlockHeader);
			// The length must leave 0 to int.MaxValue data bytes and, on a seekable stream, fit
			// what is left. XmlResolver is null, so no external resources are resolved during
			// Load.
			if (dataLength < 0 || dataLength > int.MaxValue)
				throw new InvalidDataException();
			Stream baseStream = source.BaseStream;
			if (baseStream.CanSeek && dataLength > baseStream.Length - baseStream.Position)
				throw new InvalidDataException();
			byte[] data = source.ReadBytes((int)dataLength);
			using (MemoryStream ms = new MemoryStream(data))
			using (BitFlipStream cs = new BitFlipStream(ms))
			using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
			{
				XmlDocument xd = new XmlDocument();
				xd.XmlResolver = null;
				xd.Load(sr);
				return xd;
			}
		}
	}
}
