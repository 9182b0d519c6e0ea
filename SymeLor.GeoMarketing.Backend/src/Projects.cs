/*
 * Part of the Project class that creates and registers indices, layouts, slide shows and
 * renderers, saves dirty members, and reads and writes a gzip-compressed recovery file stored
 * beside the project. It also binds and loads symbol images through shared resources and sends
 * change events to each user separately. Most public members throw ObjectDisposedException once
 * the project is closed, and changes are made under the project's reader-writer lock held for
 * writing. The recovery file has a header, a list of temporary members, the recovery state of
 * dirty members and then dirty cache blocks, and Recover must read these sections in exactly the
 * order AutoSaveForRecovery writes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	#region Project Class
	public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
	{
		#region IProject Members

		/// <summary>
		/// Each interface layer is cast to the concrete Layer with 'as', so an element of another
		/// type becomes null in realLayers rather than throwing here.
		/// </summary>
		public IRoutingIndex CreateRoutingIndex(string friendlyName, ILayer[] layers, byte expressSpeed)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// A timeout of -1 makes ReaderWriterLock wait indefinitely; the same convention is
			// used for every lock in this class.
			_lock.AcquireWriterLock(-1);

			try
			{
				Layer[] realLayers = (from a in layers
										   select a as Layer).ToArray<Layer>();
				RoutingIndex result = RoutingIndex.Create(friendlyName, realLayers, expressSpeed);
				((ProjectMemberCollection) RoutingIndices).AddElement(result);
				result.Save();
				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		public IRouteCouplingIndex CreateRouteCouplingIndex(string friendlyName, ILayer[] layers, IRoutingIndex routingIndex, bool distributedValues)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);

			try
			{
				// Unlike the routing and go-to indices, the layers are passed on as interfaces
				// without casting to Layer.
				RouteCouplingIndex result = RouteCouplingIndex.Create(friendlyName, routingIndex, layers, distributedValues);
				((ProjectMemberCollection) RouteCouplingIndices).AddElement(result);
				result.Save();
				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Same steps as the overload above, but the object-to-edge bindings are given by the
		/// caller instead of being left to RouteCouplingIndex.Create.
		/// </summary>
		public IRouteCouplingIndex CreateRouteCouplingIndex(string friendlyName, ILayer[] layers, IRoutingIndex routingIndex, bool distributedValues, IEnumerable<ObjectEdgeBinding> bindings)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);

			try
			{
				RouteCouplingIndex result = RouteCouplingIndex.Create(friendlyName, routingIndex, layers, distributedValues, bindings);
				((ProjectMemberCollection) RouteCouplingIndices).AddElement(result);
				result.Save();
				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		public IGoToIndex CreateGoToIndex(string friendlyName, ILayer[] layers, string countryCode)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);

			try
			{
				Layer[] realLayers = (from a in layers
										   select a as Layer).ToArray<Layer>();
				SymeLor.GeoMarketing.Backend.Geocoder.GoToIndex result = SymeLor.GeoMarketing.Backend.Geocoder.GoToIndex.Create(friendlyName, realLayers, countryCode);
				((ProjectMemberCollection) GoToIndices).AddElement(result);
				result.Save();
				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}
		/// <summary>
		/// The string key is turned into an integer key, and the show is created without a folder.
		/// The slides are stored before the show is added to the collection. Unlike the create
		/// methods, this does not rewrite the table of contents.
		/// </summary>
		internal void AddSlideShow(string key, string name, List<int> slides)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);

			try
			{
				SlideShow result = new SlideShow(this, Tools.GetIntKey(key), name, (ProjectFolder) null);
				result.SetAndSaveSlides(slides);
				((ProjectMemberCollection) SlideShows).AddElement(result);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// FinishImport reads the import stream before any lock is taken, so a long import does not
		/// hold the project lock. With addToToc false, the layout goes into _virtualLayouts instead
		/// of Layouts and the TOC is not saved. There is no closed check here.
		/// </summary>
		internal Layout AddLayout(string friendlyName, int key, long blockOffset, IProjectFolder targetFolder, Stream stream,
			Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, bool addToToc, bool inXml)
		{
			Layout result = new Layout(this, key, friendlyName, (ProjectFolder) targetFolder, blockOffset, inXml);
			result.FinishImport(stream, keyRewriteTable, progressCallback);

			if (addToToc)
			{
				_lock.AcquireWriterLock(-1);

				try
				{
					((ProjectMemberCollection) Layouts).AddElement(result);
					SaveTOC_Impl();
				}
				finally
				{
					_lock.ReleaseWriterLock();
				}
			}
			else
			{
				_lock.AcquireWriterLock(-1);

				try
				{
					_virtualLayouts.Add(result);
				}
				finally
				{
					_lock.ReleaseWriterLock();
				}
			}

			return result;
		}

		/// <summary>
		/// The renderer is created inside a transaction started on the owning layer, with the layer
		/// write-locked for that transaction. owner must be a Layer or the casts throw
		/// InvalidCastException.
		/// </summary>
		public ILayerRenderer CreateLayerRenderer(ushort type, ILayer owner)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction transaction = ((Layer) owner).StartAndGetTransaction("TA_CreateRenderer");

			try
			{
				((Layer) owner).WriteLock(transaction);

				return Renderers.RendererFactory.CreateRenderer(type, (Layer) owner);
			}
			catch
			{
				((IProjectMember) owner).RollbackTransaction();
				throw;
			}
			finally
			{
				((IProjectMember) owner).CommitTransaction();
			}
		}

		/// <summary>
		/// For a map layer, the transaction and write lock belong to the Layout that owns the
		/// layer's map, so owner.Map.Owner must be a Layout.
		/// </summary>
		public IBackendRenderer CreateLayerRenderer(ushort type, IMapLayer owner)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction transaction = ((Layout) owner.Map.Owner).StartAndGetTransaction("TA_CreateRenderer");

			try
			{
				((Layout) owner.Map.Owner).WriteLock(transaction);

				return Renderers.RendererFactory.CreateRenderer(type, (MapLayer) owner);
			}
			catch
			{
				owner.Map.Owner.RollbackTransaction();
				throw;
			}
			finally
			{
				owner.Map.Owner.CommitTransaction();
			}
		}

		/// <summary>
		/// This only affects the ambient Backend.CurrentTransaction and does nothing when no
		/// transaction is running.
		/// </summary>
		public void DeactivateUndoForCurrentTransaction()
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction transaction = SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction;

			if (transaction != null)
			{
				transaction.DisableRollback();
			}
		}
		/// <summary>
		/// A read-only project that is being closed returns without writing. Otherwise the recovery
		/// file is removed first, and then each member collection saves only its dirty members.
		/// </summary>
		public void Save()
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (_closing && ReadOnly)
				return;
			// Deletes the .asv file and creates a new guid before any member is written.
			ReactToSave();

			foreach (Layer layer in Layers)
				if (layer.Dirty)
					layer.Save();

			// A layout not stored yet (a new project's clean default layout) is saved as well.
			foreach (Layout c in Layouts)
				if (c.Dirty || c.ZoomDirty || c.IsTemporary)
					c.Save();

			foreach (SlideShow ss in SlideShows)
				if (ss.Dirty)
					ss.Save();

			foreach (SymeLor.GeoMarketing.Backend.Geocoder.Geocoder gc in Geocoders)
				if (gc.Dirty)
					gc.Save();

			foreach (SymeLor.GeoMarketing.Backend.Geocoder.IPGeocoder ipgc in IPGeocoders)
				if (ipgc.Dirty)
					ipgc.Save();

			foreach (RoutingIndex ri in RoutingIndices)
				if (ri.Dirty)
					ri.Save();

			foreach (SymeLor.GeoMarketing.Backend.Geocoder.GoToIndex go in GoToIndices)
				if (go.Dirty)
					go.Save();

			foreach (RouteCouplingIndex rc in RouteCouplingIndices)
				if (rc.Dirty)
					rc.Save();

			foreach (Relation r in Relations)
				if (r.Dirty)
					r.Save();

			// This time is one of the two values UnrecoverableTime compares.
			_completeProjectSaveTime = DateTime.UtcNow;
		}
		/// <summary>
		/// Refuses to run inside a transaction, and refuses to run while another autosave is
		/// running, using the _autosaveInProgress flag. FileMode.Create overwrites any earlier .asv
		/// file. A project without a name or a read-only project is skipped silently.
		/// </summary>
		public void AutoSaveForRecovery()
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (_name == null)
				return;// Этого не должно происходить

			if (ReadOnly)
				return;

			if (SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction != null)
				throw new InvalidOperationException("Err_CantAutosaveDuringTransaction");

			if (_autosaveInProgress)
				throw new InvalidOperationException("Err_AutosaveInProgress");

			_autosaveInProgress = true;

			try
			{
				// This one-step progress exists only so that start and reset events reach
				// listeners around the write.
				Progress dummy = new Progress("Progress_Autosave", 0, 1, 0, false);
				EventProgressParam pp = _backend.CreateProgress(dummy);
				pp.FireStart();

				try
				{
					using (FileStream fs_raw = new FileStream(_name + ".asv", FileMode.Create, FileAccess.Write))
					{
						// The magic number is written uncompressed, ahead of the gzip stream, so
						// Recover can check the header before it starts decompressing.
						fs_raw.Write(BitConverter.GetBytes(AUTOSAVE_MAGIC_BYTES), 0, 4);

						using (GZipWriteStream fs = new GZipWriteStream(fs_raw))
						{
							using (BinaryWriter bw = new BinaryWriter(fs))
							{
								// RecoverInfo
								foreach (Layer layer in Layers)
									if ((layer.MemberLayer == null) && layer.Dirty)
										foreach (Layer internalLayer in layer.AllLayersInHierarchy)
											if ((internalLayer != layer) && ((internalLayer.IsTemporary) || (((Layer) internalLayer.MemberLayer).IsTemporary)))
											{
												// Only hierarchy members of dirty top-level layers
												// are listed, and only when the member or its member
												// layer is temporary. The field order (key, name,
												// member layer key, column ID, offset, XML flag)
												// must match the MapSetSurface case in Recover.
												bw.Write(internalLayer.Key);
												bw.Write(internalLayer.Name);
												bw.Write(internalLayer.MemberLayer.Key);
												bw.Write(internalLayer.MemberColumn.ColumnID);
												bw.Write(internalLayer.DataOffset);
												bw.Write(internalLayer.StoredInXml);
											}
								// The field order key, name, offset and XML flag must match the
								// Layout case in Recover.
								foreach (Layout c in Layouts)
									if (c.IsTemporary)
									{
										bw.Write(c.Key);
										bw.Write(c.Name);
										bw.Write(c.DataOffset);
										bw.Write(c.StoredInXml);
									}
								// Relation records have no XML flag, and Recover's Relation case
								// reads only a name and an offset.
								foreach (Relation r in Relations)
									if (r.IsTemporary)
									{
										bw.Write(r.Key);
										bw.Write(r.Name);
										bw.Write(r.DataOffset);
									}
								// Ends the temporary-member section; the first read loop in
								// Recover stops at this same marker.
								bw.Write("");

								// Changed Objects
								foreach (Layer layer in Layers)
									if (layer.Dirty)
										layer.SaveRecoveryInformation(bw);
								// Recover reads a key and then passes the reader to that member's
								// Recover, so each member's SaveRecoveryInformation and Recover
								// must use the same byte layout.
								foreach (Layout c in Layouts)
									if (c.Dirty)
										c.SaveRecoveryInformation(bw);
								foreach (SlideShow ss in SlideShows)
									if (ss.Dirty)
										ss.SaveRecoveryInformation(bw);
								foreach (SymeLor.GeoMarketing.Backend.Geocoder.Geocoder gc in Geocoders)
									if (gc.Dirty)
										gc.SaveRecoveryInformation(bw);
								foreach (SymeLor.GeoMarketing.Backend.Geocoder.IPGeocoder gc in IPGeocoders)
									if (gc.Dirty)
										gc.SaveRecoveryInformation(bw);
								foreach (RoutingIndex ri in RoutingIndices)
									if (ri.Dirty)
										ri.SaveRecoveryInformation(bw);
								foreach (SymeLor.GeoMarketing.Backend.Geocoder.GoToIndex gc in GoToIndices)
									if (gc.Dirty)
										gc.SaveRecoveryInformation(bw);
								foreach (RouteCouplingIndex rc in RouteCouplingIndices)
									if (rc.Dirty)
										rc.SaveRecoveryInformation(bw);
								foreach (Relation r in Relations)
									if (r.Dirty)
										r.SaveRecoveryInformation(bw);
								// Ends the changed-objects section; the cache blocks follow
								// directly after it.
								bw.Write("");

								// Data
								SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteDirtyBlocks(_projectID, bw);
							}
						}
					}
				}
				finally
				{
					// The progress is reset even if writing fails.
					pp.FireReset();
				}
			}
			finally
			{
				// The flag is cleared on every path, so a failed autosave does not block later
				// ones.
				_autosaveInProgress = false;
			}

			// This time is only updated when the write succeeded, because an exception skips this
			// line.
			_asvSaveTime = DateTime.UtcNow;
		}
		/// <summary>
		/// Returns an empty array when no .asv file exists, and throws when the header does not
		/// match. Otherwise the three sections are replayed in the order they were written. The
		/// returned members are the ones whose recovery state was applied.
		/// </summary>
		internal IProjectMember[] Recover()
		{
			string recoverFileName = _name + ".asv";

			if (!File.Exists(recoverFileName))
				return new IProjectMember[0];

			List<IProjectMember> result = new List<IProjectMember>();
			FileStream fs_raw;

			using (fs_raw = new FileStream(recoverFileName, FileMode.Open, FileAccess.Read))
			{
				byte[] block = new byte[4]; // AUTOSAVE_MAGIC_BYTES
				fs_raw.Read(block, 0, 4);

				if (BitConverter.ToInt32(block, 0) != AUTOSAVE_MAGIC_BYTES)
					throw new InvalidOperationException("Err_InvalidAutosaveHeader");

				using (GZipReadStream fs = new GZipReadStream(fs_raw))
				{
					using (BinaryReader br = new BinaryReader(fs))
					{
						// Maps a parent layer and column ID to the layer that should serve that
						// column. The pairs are collected while reading and applied only after
						// every member has been recovered.
						Dictionary<KeyValuePair<Layer, int>, Layer> columnMap = new Dictionary<KeyValuePair<Layer, int>, Layer>();
						string temporaryKey;

						// RecoverInfo
						while (!(temporaryKey = br.ReadString()).Equals(""))
							switch (Tools.GetResourceTypeOfKey(temporaryKey))
							{
								// A surface layer missing from the project is rebuilt as a
								// temporary layer in its parent layer's folder. A later record for
								// the same parent and column overwrites the earlier mapping.
								case ProjectResourceType.MapSetSurface:
									{
										string name = br.ReadString();
										string layerKey = br.ReadString();
										int columnID = br.ReadInt32();
										long offset = br.ReadInt64();
										bool store = br.ReadBoolean();
										Layer pLayer = GetLayer(layerKey) as Layer;
										Column column = pLayer.GetColumnByID(columnID) as Column;
										Layer oldLayer = GetLayer(temporaryKey) as Layer;
										if (oldLayer == null)
										{
											oldLayer = new Layer(this, Tools.GetIntKey(temporaryKey), name, column, pLayer.Folder as ProjectFolder, LayerType.MapSetSurface, offset, store, true);
											AddMember(oldLayer);
										}
										columnMap[new KeyValuePair<Layer, int>(pLayer, columnID)] = oldLayer;
										if (column != null)
											oldLayer.SetMemberColumn(column, null);
									}
									break;
								case ProjectResourceType.Layout:
									{
										string name = br.ReadString();
										long offset = br.ReadInt64();
										bool store = br.ReadBoolean();
										// A recovered layout is always placed in the layout root
										// folder.
										AddMember(new Layout(this, Tools.GetIntKey(temporaryKey), name, GetFolder(Tools.CreateRootFolderKey(ProjectResourceType.Layout)), offset, store));
									}
									break;
								case ProjectResourceType.Relation:
									{
										string name = br.ReadString();
										long offset = br.ReadInt64();
										AddMember(new Relation(this, temporaryKey, name, offset));
									}
									break;
							}

						// Changed Objects
						while (!(temporaryKey = br.ReadString()).Equals(""))
						{
							// The lookup also finds the members that were just created from the
							// first section.
							ProjectMember newMember = this[temporaryKey] as ProjectMember;
							if (newMember is Layer)
							{
								// Alle Spalten mit Remote-Layern ersetzen
								Layer temporaryLayer = (Layer) newMember;
								// Entries already set from the recovery file are kept, so only
								// columns without a recovered surface fall back to their current
								// OwnerLayer.
								foreach (Column c in temporaryLayer.Columns)
									if (c.OwnerLayer != null)
									{
										KeyValuePair<Layer, int> key = new KeyValuePair<Layer, int>(temporaryLayer, c.ColumnID);
										if (!columnMap.ContainsKey(key))
											columnMap[key] = c.OwnerLayer as Layer;
									}
							}

							newMember.Recover(br);
							result.Add(newMember);
						}

						// The column bindings are applied after all members have been recovered,
						// so each GetColumnByID sees the recovered layer.
						foreach (KeyValuePair<KeyValuePair<Layer, int>, Layer> kvp in columnMap)
							kvp.Value.SetMemberColumn(kvp.Key.Key.GetColumnByID(kvp.Key.Value) as Column, null);

						// Data
						SymeLor.GeoMarketing.Backend.Backend.CacheManager.RecoverBlocks(_projectID, br);
					}
				}
			}

			// The recovered file now counts as the latest autosave for UnrecoverableTime.
			_asvSaveTime = DateTime.UtcNow;

			// A recovered layout stores its recovered state in its block now that the blocks are
			// back (allocating one earlier could take the place of a recovered block): closing it
			// then reloads that state.
			foreach (ProjectMember m in result)
				if (m is Layout)
					((Layout) m).StoreRecovered();

			// Aktional freischalten
			foreach (ProjectMember m in result)
				if (m is Layer)
				{
					// Formulas are only activated for layers whose data is loaded.
					Layer layer = (Layer) m;
					if (layer.Loaded)
						layer.ActivateFormulas();
				}

			// Events an Container auslösen
			{
				// One TOC change event carries the keys of all recovered members and goes to every
				// user, because onlyActiveUser is false.
				List<object> keys = new List<object>();
				foreach (ProjectMember m in result)
					keys.Add(m.Key);
				FireChanged(ProjectChangeTypes.TOC, false, keys.ToArray());
			}

			return result.ToArray();
		}
		/// <summary>
		/// Any full save makes the recovery file invalid and gives the project a new guid.
		/// </summary>
		internal void ReactToSave()
		{
			DeleteRecoveryFile();
			CreateGuid();
		}

		/// <summary>
		/// Failures while deleting are ignored. _asvSaveTime is only reset to MinValue when the
		/// file is gone or was never there.
		/// </summary>
		private void DeleteRecoveryFile()
		{
			if (_name == null)
				return;

			string recoverFileName = _name + ".asv";

			try
			{
				if (File.Exists(recoverFileName))
					File.Delete(recoverFileName);
				_asvSaveTime = DateTime.MinValue;
			}
			catch
			{
				// Keine große Sache
			}
		}

		/// <summary>
		/// Time since the later of the last autosave and the last full save. Example: a full save
		/// at 10:00, an autosave at 10:05 and now 10:12 give 7 minutes. After DeleteRecoveryFile
		/// sets the autosave time to MinValue, the full-save time counts.
		/// </summary>
		public TimeSpan UnrecoverableTime
		{
			get
			{
				if (_asvSaveTime > _completeProjectSaveTime)
					return DateTime.UtcNow - _asvSaveTime;
				return DateTime.UtcNow - _completeProjectSaveTime;
			}
		}
		#endregion

		#region Symbols
		/// <summary>
		/// The descriptor is a struct passed by reference, so the key is written back to the
		/// caller. A bound descriptor returns at once. With no raw image the key stays null, which
		/// stands for the default symbol. Otherwise the image is stored as a shared resource and
		/// that resource's key is recorded.
		/// </summary>
		public void BindSymbol(ref SymbolDescription sd)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (sd.IsBound)
				return;
			_lock.AcquireWriterLock(-1);

			try
			{
				if (sd.RawImage == null) // Kein Bitmap -> Default Symbol
				{
					sd.SymbolKey = null;
				}
				else
				{
					IEmbeddedResource er = AddSharedResource(sd.RawImage);
					sd.SymbolKey = er.Key;
				}
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// The read lock is held only for the resource lookup. A key with no matching resource
		/// falls back to the default symbol's image instead of leaving RawImage null.
		/// </summary>
		public void LoadSymbol(ref SymbolDescription sd)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if (sd.SymbolKey == null)
				return; // Keine Bitmap benutzt
			if (sd.RawImage != null)
				return; // Bitmap schon geladen

			_lock.AcquireReaderLock(-1);
			EmbeddedResource er;

			try
			{
				er = (EmbeddedResource) GetResource(sd.SymbolKey);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}

			if (er == null)
			{
				sd.RawImage = SymbolDescription.CreateDefault().RawImage;
				return;
			}
			sd.RawImage = er.Data;
		}

		/// <summary>
		/// The bounds are measured in pixels on the image from OriginalImage, and that image is
		/// disposed afterwards. The valid flag stops later calls from loading it again.
		/// </summary>
		public void LoadSymbolBounds(ref SymbolDescription sd)
		{
			if (sd.OriginalBoundsValid)
				return;
			LoadSymbol(ref sd);

			using (Image bmp = sd.OriginalImage)
			{
				sd.OriginalBoundsValid = true;
				GraphicsUnit unit = GraphicsUnit.Pixel;
				sd.OriginalBounds = bmp.GetBounds(ref unit);
			}
		}
		/// <summary>
		/// Display parameters are compared first. When both descriptors are bound, their keys are
		/// compared. Otherwise the raw bytes are compared, loading the bound side's image first if
		/// needed. Example: a is bound to key K, b is unbound with the same bytes, and all
		/// parameters are equal; a's image is loaded from K and EqualArrays returns true.
		/// </summary>
		public bool SymbolEqualsWithoutBinding(ref SymbolDescription a, ref SymbolDescription b)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// WICHTIG: Man darf nur rohe Bilder vergleichen und keine memoisierten
			bool paramEq = (a.HotSpot == b.HotSpot) && (a.UsesVariableColor == b.UsesVariableColor) && (a.VariableColor == b.VariableColor) &&
				(a.TransparentColor == b.TransparentColor) && (a.UsesOriginalColor == b.UsesOriginalColor) && (a.Color == b.Color) &&
				(a.Alpha == b.Alpha) && (a.Size == b.Size) && (a.MinSize == b.MinSize) && (a.MaxSize == b.MaxSize) && (a.Fixation == b.Fixation);

			if (!paramEq)
				return false;

			if (a.IsBound)
			{
				if (b.IsBound)
					return a.SymbolKey.Equals(b.SymbolKey);
				else
				{
					if (a.RawImage == null)
						LoadSymbol(ref a);
					return Tools.EqualArrays(a.RawImage, b.RawImage);
				}
			}
			else
			{
				if (b.IsBound && (b.RawImage == null))
					LoadSymbol(ref b);
				return Tools.EqualArrays(a.RawImage, b.RawImage);
			}
		}
		#endregion

		#region Ressources
		/// <summary>
		/// Linear search over all resources for a match on both the stored hash and the size.
		/// Returns null when none matches.
		/// </summary>
		public IEmbeddedResource GetResource(byte[] hash, int size)
		{
			if (_closed)

				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireReaderLock(-1);

			try
			{
				foreach (EmbeddedResource er in Resources)
					if (Tools.EqualArrays(hash, er.InternalHash) && (size == er.Size))
						return er;
				return null;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}
		#endregion

		/// <summary>
		/// Handlers are kept in a per-user UserEventData object held by MultiUserManager for this
		/// project, so each user has its own delegate chain. Adding after close throws, while
		/// removing after close is ignored.
		/// </summary>
		public event ChangeEventHandler Changed
		{
			add
			{
				if (_closed)

					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				UserEventData ud = (UserEventData) SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetUserObject(_projectID, "_");
				if (ud == null)
				{
					ud = new UserEventData();
					SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.SetUserObject(_projectID, "_", ud);
				}

				if (ud.ChangedDelegate == null)
					ud.ChangedDelegate = value;
				else
					ud.ChangedDelegate += value;
			}
			remove
			{
				if (_closed)
					return;

				UserEventData ud = (UserEventData) SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetUserObject(_projectID, "_");
				if ((ud == null) || (ud.ChangedDelegate == null))
					return;
				ud.ChangedDelegate -= value;
			}
		}
		/// <summary>
		/// Visits every user's event data. With onlyActiveUser set, only the current user's
		/// handlers run. The third argument tells each handler whether it belongs to the active
		/// user.
		/// </summary>
		internal void FireChanged(ProjectChangeTypes changes, bool onlyActiveUser, params object[] data)
		{
			UserEventData active = (UserEventData) SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetUserObject(_projectID, "_");

			foreach (UserEventData ud in ((Dictionary<string, object>) SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetObjectForAllUsers(_projectID, "_")).Values)
			{
				if (ud.ChangedDelegate != null)
					if (!onlyActiveUser || ud == active)
						ud.ChangedDelegate(this, (int) changes, (ud == active), data);
			}
		}
		/// <summary>
		/// Reads the block header from the cache. Offsets of zero or less give -1. The result is
		/// never smaller than the header itself; for example, a header whose Size is 0 gives
		/// sizeof(RGX_BlockHeader).
		/// </summary>
		internal long GetBlockSize(long offset)
		{
			if (offset <= 0)
				return -1;

			_lock.AcquireReaderLock(-1);

			try
			{
				unsafe
				{
					RGX_BlockHeader bh;
					SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadTo(_projectID, offset,
						&bh, sizeof(RGX_BlockHeader));
					return Math.Max(bh.Size, sizeof(RGX_BlockHeader));
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Reads the block header at offset and returns its owner field. Unlike GetBlockSize, the
		/// offset is not checked first.
		/// </summary>
		internal int GetBlockOwner(long offset)
		{
			_lock.AcquireReaderLock(-1);

			try
			{
				unsafe
				{
					RGX_BlockHeader bh;
					SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadTo(_projectID, offset,
						&bh, sizeof(RGX_BlockHeader));
					return bh.Owner;
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Passes fixed values 1 and 0 to the four-argument overload.
		/// </summary>
		internal long AllocateBlock(int owner, long size)
		{
			return AllocateBlock(owner, size, 1, 0);
		}
	}
	#endregion
}
