using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// Loading, saving, undo, events and the stream forms of a layout.
	/// The stored form is the XML document
	/// &lt;layout nextElementKey nextPageKey isTemplate&gt;&lt;section .../&gt;...&lt;zOrder&gt;&lt;element key/&gt;...&lt;/zOrder&gt;&lt;/layout&gt;.
	/// A layout record in a project data stream is: old key (Int32), name (Int32 length, UTF-8),
	/// the XML block, then the data blocks the XML refers to, in document order.
	/// </summary>
	public partial class Layout
	{
		#region loading
		public override void LoadNow()
		{
			if (!_extendedDataCached)
				LoadExtendedData();
		}

		private void LoadExtendedData()
		{
			// The flag is checked again inside the lock so that two threads load only once.
			ThreadSync.Enter(this);
			try
			{
				if (_extendedDataCached)
					return;
				XmlDocument doc = _project.LoadXmlBlock(_dataOffset, _key);
				_blockReferencesValid = true;
				// The flag is set first: the sections and elements call LoadNow while they load.
				_extendedDataCached = true;
				InitFromXml(doc, null, null, null, null);
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Builds sections and Z order from the XML. With a source stream the data blocks of the
		/// elements are imported from it (in the order of pathQueue).
		/// </summary>
		private void InitFromXml(XmlDocument doc, Stream source, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<XPathNavigator> pathQueue)
		{
			XmlElement root = (XmlElement)doc.SelectSingleNode("layout");
			if (root == null)
				throw new ProjectFileException(_project.Name, ProjectFileExceptionReason.BadStructure);

			_sections.Clear();
			_zValues.Clear();
			_isTemplate = XmlTools.ParseBooleanAttribute(root, "isTemplate", false);
			_nextElementKey = XmlTools.ParseIntAttribute(root, "nextElementKey", 1);
			_nextPageKey = XmlTools.ParseIntAttribute(root, "nextPageKey", 1);

			foreach (XmlElement sectionElement in root.SelectNodes("section"))
			{
				if (source == null)
					_sections.Add(new Section(sectionElement, this));
				else
					_sections.Add(new Section(sectionElement, this, source, keyRewriteTable, progressCallback, pathQueue));
			}
			foreach (XmlElement keyElement in root.SelectNodes("zOrder/element"))
				_zValues.Add(XmlTools.ParseIntAttribute(keyElement, "key", -1));

			// Keys must stay unique even when the stored counters are behind the content.
			foreach (ILayoutElement le in AllElements)
				_nextElementKey = Math.Max(_nextElementKey, le.Key + 1);
			foreach (Page page in AllPages)
			{
				_nextPageKey = Math.Max(_nextPageKey, page.Key + 1);
				page.ConnectAllLegends();
				page.ConnectAllMapScales();
				page.ConnectAllNorthArrows();
			}
			if (_sections.Count == 0)
				_sections.Add(CreateSection(new System.Drawing.Size(21000, 29700), 0, 0));
		}

		/// <summary>
		/// The stored form of the layout.
		/// </summary>
		private XmlDocument CreateXml(bool saveBlocks, LayoutExportCoverage coverage, int[] sortedElementKeys, Dictionary<IBackendRenderer, object> rendererHints)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("layout");
			doc.AppendChild(root);
			root.SetAttribute("nextElementKey", XmlTools.Format(_nextElementKey));
			root.SetAttribute("nextPageKey", XmlTools.Format(_nextPageKey));
			root.SetAttribute("isTemplate", XmlTools.Format(_isTemplate || coverage == LayoutExportCoverage.AsTemplate));
			foreach (Section section in _sections)
				root.AppendChild(section.CreateXml(doc, saveBlocks, coverage, sortedElementKeys, rendererHints));
			XmlElement zOrder = doc.CreateElement("zOrder");
			foreach (int key in _zValues)
			{
				if (sortedElementKeys != null && Array.BinarySearch(sortedElementKeys, key) < 0)
					continue;
				XmlElement keyElement = doc.CreateElement("element");
				keyElement.SetAttribute("key", XmlTools.Format(key));
				zOrder.AppendChild(keyElement);
			}
			root.AppendChild(zOrder);
			return doc;
		}
		#endregion

		#region saving
		public override void Save()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				_metadata.SetInternal("LayoutSaved", DateTime.Now.ToString("s"));
				EventHub.FireEvent(ta, this, EventHub.EventType.MetadataChanged, true, "LayoutSaved");
				SaveMetadata();
				if (!_extendedDataCached)
					return;
				_project.ForceMinimumVersion(GetMinimumVersion(false));
				_project.ReactToSave();
				_dataOffset = _project.SaveXmlBlock(CreateXml(true, LayoutExportCoverage.Complete, null, null), _dataOffset, _key);
				_storedInXml = true;
				_project.SaveTOC();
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
			_dirty = false;
			_zoomDirty = false;
		}

		public override void SaveRecoveryInformation(BinaryWriter bw)
		{
			bw.Write(Key);
			bw.Write(CreateXml(true, LayoutExportCoverage.Complete, null, null).OuterXml);
			_metadata.WriteState(bw);
		}

		public override void Recover(BinaryReader br)
		{
			XmlDocument doc = new XmlDocument();
			// The order matches SaveRecoveryInformation; the caller has read the key.
			doc.LoadXml(br.ReadString());
			_extendedDataCached = true;
			InitFromXml(doc, null, null, null, null);
			_metadata.ReadState(br);
			_dirty = true;
		}

		/// <summary>
		/// Writes the recovered content into the layout's block (see Project.Recover).
		/// </summary>
		internal void StoreRecovered()
		{
			_dataOffset = _project.SaveXmlBlock(CreateXml(true, LayoutExportCoverage.Complete, null, null), _dataOffset, _key);
		}

		public override ushort GetMinimumVersion(bool forExport)
		{
			ushort version = 0x0100;
			LoadNow();
			foreach (ILayoutElement le in AllElements)
				version = Math.Max(version, ((LayoutElement)le).GetMinimumVersion(false, true, forExport));
			return version;
		}
		#endregion

		#region revert, delete and disposal
		/// <summary>
		/// Drops the unsaved state: a layout never saved is deleted, otherwise the content is
		/// loaded again from the project on next use.
		/// </summary>
		public override void Revert()
		{
			if (_disposed || !_extendedDataCached)
				return;
			if (IsTemporary)
			{
				if (_project.VirtualLayouts.Contains(this))
				{
					// Dropped for good: its pages' maps let go of the events they listen to, once an
					// open transaction that still holds the pages' changes has been committed.
					_project.RemoveVirtualLayout(this);
					_project.Backend.QueueAction(delegate
					{
						foreach (Section section in _sections)
							section.DisposeWithoutRevert();
						_sections.Clear();
					});
				}
				else
					_project.DeleteMember(_key);
				_extendedDataCached = false;
				return;
			}
			EventHub.FireEvent(null, this, EventHub.EventType.Reverted, false);
			foreach (Section section in _sections)
				section.Dispose();
			_sections.Clear();
			_zValues.Clear();
			ReleaseRemoved(false);
			_extendedDataCached = false;
			_dirty = false;
			_zoomDirty = false;
			EventHub.FireEvent(null, this, EventHub.EventType.Reverted, true);
		}

		/// <summary>
		/// Frees removed elements and pages; elements never saved lose their data.
		/// </summary>
		private void ReleaseRemoved(bool deleteData)
		{
			foreach (LayoutElement le in _removedElements.ToArray())
			{
				if (deleteData || le.WriteBackInternalOffset < 0)
					le.DeleteData(true);
				else
					le.Dispose();
			}
			_removedElements.Clear();
			foreach (Page page in _removedPages.ToArray())
			{
				if (deleteData)
					page.DeleteData(null);
				else
					page.Dispose();
			}
			_removedPages.Clear();
		}

		internal override void DeleteData(bool clearUndoStack)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			_project.ClearMetadata(_key);
			foreach (Section section in _sections.ToArray())
				section.DeleteData(null);
			_sections.Clear();
			_zValues.Clear();
			ReleaseRemoved(true);
			if (_dataOffset >= 0)
			{
				_project.DeallocateBlock(_dataOffset);
				_dataOffset = -1;
			}
		}

		protected internal override void Dispose(bool clearUndoStack)
		{
			if (_disposed)
				return;
			EventHub.DeregisterAllForListener(this);
			foreach (Section section in _sections)
				section.DisposeWithoutRevert();
			_sections.Clear();
			base.Dispose(clearUndoStack);
		}

		public override void OpenOnce()
		{
			base.OpenOnce();
			LoadNow();
			foreach (Page page in AllPages)
				page.UpdateReferences(_openInstances);
		}

		public override void CloseOnce()
		{
			if (_extendedDataCached)
			{
				foreach (Page page in AllPages)
					page.UpdateReferences(_openInstances - 1);
				// Elements removed from the pages (kept for undo) hold their layers as well.
				foreach (LayoutElement le in _removedElements)
					le.UpdateReferences(_openInstances - 1);
			}
			base.CloseOnce();
		}
		#endregion

		#region undo
		private class Memento : IMemento
		{
			public Section[] Sections;
			public int[] ZValues;
			public int NextElementKey;
			public int NextPageKey;
			public KeyValuePair<string, string>[] Metadata;

			public int MemorySize
			{
				get { return 24 + 4 * Sections.Length + 4 * ZValues.Length + 32 * Metadata.Length; }
			}
		}

		public override IMemento CreateMemento()
		{
			LoadNow();
			Memento m = new Memento();
			m.Sections = _sections.ToArray();
			m.ZValues = _zValues.ToArray();
			m.NextElementKey = _nextElementKey;
			m.NextPageKey = _nextPageKey;
			m.Metadata = _metadata.GetSnapshot();
			return m;
		}

		public override void RestoreState(IMemento memento)
		{
			Memento m = (Memento)memento;
			_sections = new List<Section>(m.Sections);
			_zValues = new List<int>(m.ZValues);
			// Keys handed out stay used, so the counters never go back.
			_nextElementKey = Math.Max(_nextElementKey, m.NextElementKey);
			_nextPageKey = Math.Max(_nextPageKey, m.NextPageKey);
			_metadata.RestoreState(m.Metadata);
		}

		public override long GetBaseOffset(int blockCode)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region events
		private LayoutUserData UserData
		{
			get
			{
				LayoutUserData data = (LayoutUserData)MultiUserManager.GetUserObject(_project.ID, _key);
				if (data == null)
				{
					data = new LayoutUserData();
					MultiUserManager.SetUserObject(_project.ID, _key, data);
				}
				return data;
			}
		}

		public event ChangeEventHandler Changed
		{
			add
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LayoutUserData data = UserData;
				data.ChangedDelegate = (ChangeEventHandler)Delegate.Combine(data.ChangedDelegate, value);
			}
			remove
			{
				if (_disposed)
					return;
				LayoutUserData data = UserData;
				data.ChangedDelegate = (ChangeEventHandler)Delegate.Remove(data.ChangedDelegate, value);
			}
		}

		public event UndoEventHandler UndoStackChanged
		{
			add
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LayoutUserData data = UserData;
				data.UndoDelegate = (UndoEventHandler)Delegate.Combine(data.UndoDelegate, value);
			}
			remove
			{
				if (_disposed)
					return;
				LayoutUserData data = UserData;
				data.UndoDelegate = (UndoEventHandler)Delegate.Remove(data.UndoDelegate, value);
			}
		}

		protected override void FireUndoStackChanged()
		{
			if (_disposed)
				return;
			foreach (object o in MultiUserManager.GetObjectForAllUsers(_project.ID, _key).Values)
			{
				LayoutUserData data = (LayoutUserData)o;
				if (data.UndoDelegate != null)
					data.UndoDelegate(this);
			}
		}

		public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
		{
			if (_disposed)
				return;
			LayoutChangeTypes types = 0;
			foreach (object key in changes.Keys)
			{
				if (key is LayoutChangeTypes)
					types |= (LayoutChangeTypes)key;
				else if (key is Page)
					((Page)key).FireChangeEvents((Hashtable)changes[key], onlyActiveUser);
				else if (key is LayoutElement)
				{
					// A map's table also holds its map layers, each with its own table.
					Hashtable elementChanges = new Hashtable();
					foreach (DictionaryEntry entry in (Hashtable)changes[key])
						if (entry.Key is MapLayer)
							((MapLayer)entry.Key).FireChangeEvents((Hashtable)entry.Value, onlyActiveUser);
						else
							elementChanges[entry.Key] = entry.Value;
					if (elementChanges.Count > 0)
						((LayoutElement)key).FireChangeEvents(elementChanges, onlyActiveUser);
				}
			}
			if (types != 0)
				FireChanged(types, onlyActiveUser, null);
		}

		/// <summary>
		/// Calls the change handlers of all users (or of the active user only), telling each
		/// whether it belongs to the active user.
		/// </summary>
		internal void FireChanged(LayoutChangeTypes types, bool onlyActiveUser, object[] data)
		{
			object active = MultiUserManager.GetUserObject(_project.ID, _key);
			foreach (object o in MultiUserManager.GetObjectForAllUsers(_project.ID, _key).Values)
			{
				LayoutUserData user = (LayoutUserData)o;
				if (onlyActiveUser && user != active)
					continue;
				if (user.ChangedDelegate != null)
					user.ChangedDelegate(this, (int)types, user == active, data);
			}
		}
		#endregion

		#region map only mode (per user)
		public bool MapOnlyMode
		{
			get { return MapOnlyMap != null; }
			set
			{
				if (!value)
				{
					MapOnlyMap = null;
					return;
				}
				if (MapOnlyMap != null)
					return;
				foreach (ILayoutElement le in Elements)
				{
					if (le is Map)
					{
						MapOnlyMap = (Map)le;
						return;
					}
				}
			}
		}

		public IMap MapOnlyMap
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return UserData.MapOnlyMap;
			}
			set
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				Map map = value as Map;
				if (value != null && (map == null || map.Owner != this))
					throw new ArgumentException("Err_MapNotInLayout");
				UserData.MapOnlyMap = map;
			}
		}

		public RECTANGLE ExtendedMapRectangle
		{
			get { return UserData.ExtendedMapRectangle; }
			set
			{
				// The map shown alone keeps its north arrows and scale bars in place and size in it
				// (the Api gives them in percentages of this rectangle) when its window resizes it.
				RECTANGLE old = UserData.ExtendedMapRectangle;
				UserData.ExtendedMapRectangle = value;
				Map map = MapOnlyMap as Map;
				if (map == null || old.AbsWidth == 0 || old.AbsHeight == 0)
					return;
				foreach (MapAccessoryElement accessory in map.GetNorthArrows())
					accessory.FollowMapFrame(old, value);
				foreach (MapAccessoryElement accessory in map.GetMapScales())
					accessory.FollowMapFrame(old, value);
			}
		}
		#endregion

		#region element streams
		/// <summary>
		/// Writes the elements with the keys (of any page) for InsertElementsFromStream: an
		/// Int32 0, the length and bytes of the export header (the resource records the elements
		/// write to prepare their export; their layers stay in the project), the XML block with
		/// root "worksheet" (multiPage: the sections with the pages and the elements), then the
		/// data blocks of the elements.
		/// </summary>
		internal void SaveElementsToStream(Stream stream, int[] elementKeys)
		{
			LoadNow();
			int[] keys = (int[])elementKeys.Clone();
			Array.Sort(keys);
			using (BinaryWriter bw = new BinaryWriter(new StreamCloseBlocker(stream)))
			using (ObjectOrderDictionary exportedKeyTable = new ObjectOrderDictionary(Backend.CacheManager))
			{
				Dictionary<IBackendRenderer, object> rendererHints = new Dictionary<IBackendRenderer, object>();
				List<IProjectMember> exportedMembers = new List<IProjectMember>();
				List<LayoutElement> elements = new List<LayoutElement>();
				byte[] header;
				using (MemoryStream headerStream = new MemoryStream())
				{
					foreach (ILayoutElement ile in AllElements)
					{
						if (Array.BinarySearch(keys, ile.Key) < 0)
							continue;
						LayoutElement le = (LayoutElement)ile;
						bool projectDependent = false;
						le.PrepareExport(headerStream, exportedKeyTable, LayoutExportCoverage.WithoutLayers, rendererHints, null, exportedMembers, ref projectDependent);
						elements.Add(le);
					}
					header = headerStream.ToArray();
				}
				bw.Write(0);
				bw.Write(header.Length);
				bw.Write(header);

				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("worksheet");
				doc.AppendChild(root);
				root.SetAttribute("multiPage", XmlTools.Format(true));
				foreach (Section section in _sections)
					root.AppendChild(section.CreateXml(doc, false, LayoutExportCoverage.Complete, keys, rendererHints));
				SymeLor.GeoMarketing.Backend.Project.WriteXmlBlock(doc, bw);
				bw.Flush();

				foreach (LayoutElement le in elements)
					le.ExportBlocks(stream, exportedKeyTable, rendererHints, LayoutExportCoverage.Complete);
			}
		}

		/// <summary>
		/// Inserts the elements of the stream into the first page.
		/// </summary>
		public ILayoutElement[] InsertElementsFromStream(Stream stream)
		{
			return InsertElementsFromStream(GetFirstPage(), stream);
		}

		public ILayoutElement[] InsertElementsFromStream(IPage page, Stream stream)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			Transaction ta = StartAndGetTransaction("TA_InsertElements");
			try
			{
				WriteLock(ta);
				// The elements keep the keys of the resources in the stream's header (see SaveElementsToStream).
				long start = stream.Position;
				byte[] intBuf = new byte[8];
				Backend.ReadComplete(stream, intBuf, 0, 8);
				Dictionary<int, int> keyRewriteTable = SkipResourceRecords(stream, start + 8, start + 8 + BitConverter.ToInt32(intBuf, 4));
				stream.Position = start;
				return ((Page)page).InsertElementsFromStream(stream, keyRewriteTable, ta);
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

		void ILayout.SaveElementsToStream(Stream stream, int[] elementKeys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				SaveElementsToStream(stream, elementKeys);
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
		#endregion

		#region layout records in project data streams
		/// <summary>
		/// Writes a layout file: the head that Backend.IsLayoutTemplate reads, then the layout (and
		/// the resources its elements use) in the form of Project.LoadDataFromStream, ending with
		/// the terminator byte.
		/// </summary>
		public void SaveToStream(Stream stream, bool asTemplate, bool saveLayers, string logicalName)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				LoadNow();
				LayoutExportCoverage coverage = asTemplate ? LayoutExportCoverage.AsTemplate
					: (saveLayers ? LayoutExportCoverage.Complete : LayoutExportCoverage.WithoutLayers);
				WriteFileHead(stream, logicalName ?? _name);
				WriteRecord(stream, coverage, logicalName ?? _name);
				stream.WriteByte((byte)0xff);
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

		/// <summary>
		/// The head of a layout file, as Backend.IsLayoutTemplate reads it: the magic number, a
		/// checksum and the project's path (the reader passes over both), the version, attributes,
		/// the name (130 bytes of UTF-16 with its terminating zero), a reserved Int32 and the size
		/// of the first section.
		/// </summary>
		private void WriteFileHead(Stream stream, string name)
		{
			using (BinaryWriter bw = new BinaryWriter(new StreamCloseBlocker(stream)))
			{
				bw.Write(0x1A464752);	// RGF\x1A
				bw.Write((uint)0);
				bw.Write(_project.Name ?? "");
				bw.Write(GetMinimumVersion(true));
				bw.Write((ushort)0);
				byte[] nameBytes = new byte[130];
				Encoding.Unicode.GetBytes(name.Length > 64 ? name.Substring(0, 64) : name).CopyTo(nameBytes, 0);
				bw.Write(nameBytes);
				bw.Write(0);
				bw.Write(_sections[0].Size.Width);
				bw.Write(_sections[0].Size.Height);
			}
		}

		/// <summary>
		/// Writes what the elements export before the layout (resources), the head byte and the
		/// layout record.
		/// </summary>
		private void WriteRecord(Stream stream, LayoutExportCoverage coverage, string name)
		{
			using (ObjectOrderDictionary exportedKeyTable = new ObjectOrderDictionary(Backend.CacheManager))
			{
				Dictionary<IBackendRenderer, object> rendererHints = new Dictionary<IBackendRenderer, object>();
				List<IProjectMember> exportedMembers = new List<IProjectMember>();
				ILayoutElement[] elements = AllElements;
				foreach (ILayoutElement ile in elements)
				{
					bool projectDependent = false;
					((LayoutElement)ile).PrepareExport(stream, exportedKeyTable, coverage, rendererHints, null, exportedMembers, ref projectDependent);
				}

				using (BinaryWriter bw = new BinaryWriter(new StreamCloseBlocker(stream)))
				{
					bw.Write((byte)ProjectResourceType.Layout);
					bw.Write(Tools.GetIntKey(_key));
					byte[] nameBytes = Encoding.UTF8.GetBytes(name ?? "");
					bw.Write(nameBytes.Length);
					bw.Write(nameBytes);
					SymeLor.GeoMarketing.Backend.Project.WriteXmlBlock(CreateXml(false, coverage, null, rendererHints), bw);
					bw.Flush();
				}
				foreach (ILayoutElement ile in elements)
					((LayoutElement)ile).ExportBlocks(stream, exportedKeyTable, rendererHints, coverage);
			}
		}

		/// <summary>
		/// Reads a layout record (after its head byte) into the project: the XML block is copied
		/// into a new block, and the project adds the layout, which then imports the data blocks
		/// that follow (see FinishImport).
		/// </summary>
		internal static unsafe Layout LoadFromStream(Stream stream, ProgressUpdateCallback progressCallback, IProjectFolder targetFolder,
			Project project, Dictionary<int, int> keyRewriteTable, bool addToToc, bool addingToExistingLayout, bool keepKey = false)
		{
			byte[] intBuf = new byte[4];
			Backend.ReadComplete(stream, intBuf, 0, 4);
			int oldKey = BitConverter.ToInt32(intBuf, 0);
			Backend.ReadComplete(stream, intBuf, 0, 4);
			int nameLength = BitConverter.ToInt32(intBuf, 0);
			if (nameLength < 0 || (stream.CanSeek && nameLength > stream.Length - stream.Position))
				throw new InvalidDataException();
			byte[] nameBytes = new byte[nameLength];
			Backend.ReadComplete(stream, nameBytes, 0, nameLength);
			string name = Encoding.UTF8.GetString(nameBytes);

			// The XML block: its length counts a block header, as WriteXmlBlock writes it.
			byte[] longBuf = new byte[8];
			Backend.ReadComplete(stream, longBuf, 0, 8);
			long blockSize = BitConverter.ToInt64(longBuf, 0);
			if (blockSize < sizeof(RGX_BlockHeader) || (stream.CanSeek && blockSize - sizeof(RGX_BlockHeader) > stream.Length - stream.Position))
				throw new InvalidDataException();

			int newKey = keepKey ? oldKey : project.CreateMemberKey();
			keyRewriteTable[oldKey] = newKey;
			string key = Tools.CreateResourceKey(ProjectResourceType.Layout, newKey);
			long blockOffset = project.AllocateBlock(newKey, blockSize);
			project.BlockImport(stream, blockOffset, blockSize - sizeof(RGX_BlockHeader), key, true);

			// A layout added to an existing one is not a member of its own.
			return project.AddLayout(name, newKey, blockOffset, targetFolder, stream, keyRewriteTable, progressCallback,
				addToToc && !addingToExistingLayout, true);
		}

		/// <summary>
		/// Completes a layout whose XML block was copied from a data stream: builds it, imports
		/// the data blocks of its elements from the stream (they follow the XML block, in the
		/// order of their references) and stores the XML again with the new block offsets.
		/// </summary>
		internal void FinishImport(Stream stream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback)
		{
			XmlDocument doc = _project.LoadXmlBlock(_dataOffset, _key);
			_extendedDataCached = true;
			_blockReferencesValid = false;
			try
			{
				InitFromXml(doc, stream, keyRewriteTable, progressCallback, XmlTools.GetDataOffsetReferences(doc));
			}
			finally
			{
				_blockReferencesValid = true;
			}
			_dataOffset = _project.SaveXmlBlock(CreateXml(true, LayoutExportCoverage.Complete, null, null), _dataOffset, _key);
			_dirty = true;
		}

		/// <summary>
		/// Reads a layout file (its head, then a project data stream) into the project; returns its
		/// layout and the layers that came with it. A stream that is no layout file, or a cut one,
		/// throws FormatException.
		/// </summary>
		internal static Layout LoadFromStream(Stream stream, Progress outerProgress, IProjectFolder targetFolder, Project project,
			bool addToToc, bool withLayers, out ILayer[] importedLayers)
		{
			ProgressUpdateCallback callback = null;
			if (outerProgress != null)
				callback = delegate { return outerProgress.Cancelled; };
			IDictionary<string, IProjectMember> members;
			try
			{
				string name;
				System.Drawing.Size size;
				if (!project.Backend.IsLayoutTemplate(stream, out name, out size))
					throw new FormatException("Err_NoLayoutInStream");
				// IsLayoutTemplate puts the stream back at the head's start; the records follow the head.
				using (BinaryReader reader = new BinaryReader(new StreamCloseBlocker(stream)))
				{
					reader.ReadBytes(8);	// magic number, checksum
					reader.ReadString();	// project path
					reader.ReadBytes(2 + 2 + 130 + 4 + 8);	// version, attributes, name, reserved, size
				}
				members = project.LoadDataFromStream(stream, callback, targetFolder, addToToc);
			}
			catch (Exception e) when (e is InvalidDataException || e is EndOfStreamException)
			{
				// The file ends inside its head or a record, or a record's sizes do not fit it.
				throw new FormatException("Err_NoLayoutInStream", e);
			}
			Layout result = null;
			List<ILayer> layers = new List<ILayer>();
			foreach (IProjectMember member in members.Values)
			{
				if (member is Layout && result == null)
					result = (Layout)member;
				else if (member is ILayer && withLayers)
					layers.Add((ILayer)member);
			}
			importedLayers = layers.ToArray();
			if (result == null)
				throw new FormatException("Err_NoLayoutInStream");
			return result;
		}

		public ILayout DuplicateTo(IProjectFolder targetFolder, string newName)
		{
			return Duplicate(targetFolder, newName, true);
		}

		public ILayout DuplicateToVirtualLayout(string newName)
		{
			return Duplicate(null, newName, false);
		}

		private Layout Duplicate(IProjectFolder targetFolder, string newName, bool addToToc)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			using (TempCacheStream stream = new TempCacheStream(Backend.CacheManager))
			{
				Transaction ta = StartAndGetTransaction(null);
				try
				{
					ReadLock(ta);
					LoadNow();
					WriteRecord(stream, LayoutExportCoverage.WithoutLayers, newName);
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
				IProjectFolder folder = targetFolder ?? (addToToc ? (IProjectFolder)_parentFolder : null);
				return LoadFromStream(stream, null, folder, _project, SkipResourceRecords(stream), addToToc, false);
			}
		}

		/// <summary>
		/// Copies the layout under its own key and name into the folder of the same key in
		/// newProject. The layers and resources it refers to must have been copied there already
		/// under their keys.
		/// </summary>
		internal void DuplicateTo(Project newProject)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			using (TempCacheStream stream = new TempCacheStream(Backend.CacheManager))
			{
				Transaction ta = StartAndGetTransaction(null);
				try
				{
					ReadLock(ta);
					LoadNow();
					newProject.ForceMinimumVersion(GetMinimumVersion(false));
					WriteRecord(stream, LayoutExportCoverage.WithoutLayers, _name);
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
				Dictionary<int, int> keyRewriteTable = SkipResourceRecords(stream);
				IProjectFolder folder = (_parentFolder == null ? null : newProject.GetFolder(_parentFolder.Key))
					?? newProject.GetFolder(Tools.CreateRootFolderKey(ProjectResourceType.Layout));
				LoadFromStream(stream, null, folder, newProject, keyRewriteTable, true, false, true).Save();
			}
		}

		/// <summary>
		/// Reads the stream from start up to the layout record (or up to end), skipping the resource
		/// records of the elements (their content already is in the target project under its key),
		/// and returns the key rewrite table that keeps each of those keys.
		/// </summary>
		private static Dictionary<int, int> SkipResourceRecords(Stream stream, long start = 0, long end = long.MaxValue)
		{
			Dictionary<int, int> keyRewriteTable = new Dictionary<int, int>();
			stream.Position = start;
			int head;
			byte[] intBuf = new byte[4];
			while (stream.Position < end && (head = stream.ReadByte()) != (int)ProjectResourceType.Layout)
			{
				if (head != (int)ProjectResourceType.EmbeddedResource)
					throw new InvalidDataException();
				stream.ReadByte();
				Backend.ReadComplete(stream, intBuf, 0, 4);
				int key = BitConverter.ToInt32(intBuf, 0);
				keyRewriteTable[key] = key;
				Backend.ReadComplete(stream, intBuf, 0, 4);
				int size = BitConverter.ToInt32(intBuf, 0);
				stream.Seek(size, SeekOrigin.Current);
			}
			return keyRewriteTable;
		}
		#endregion
	}
}
