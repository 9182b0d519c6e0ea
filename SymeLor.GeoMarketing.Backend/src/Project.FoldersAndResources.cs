/*
 * Creates project files and writes their fixed binary header, and saves the table of contents
 * (TOC) of folders, layers, layouts, metadata, resources, slide shows, geocoders, routing indexes
 * and go-to indexes as fixed-size records. Each SaveToc* method writes one record into a block at
 * currentPosition, which it advances by the record size, so callers chain them to lay records end
 * to end. The other methods manage the project's lifetime through reference counting, generate
 * collision-free keys, add and duplicate embedded resources, and look up members and folders.
 * Member and folder state is shared through _memberCollections and _folderTable and guarded by
 * _lock.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
    {
        #region Project implementation specific methods

        #region creation and opening

        // creates a new empty project
        public static unsafe Project Create(Backend backend, string filename)
        {
            // A null filename gives a temporary project with a log name; otherwise the cache
            // manager creates a project for that file.
            CacheManager cm = Backend.CacheManager;
            int projectId;
            if (filename == null)
            {
                projectId = cm.CreateTempProject();
                cm.SetLogName(projectId, "Unsaved RG project");
            }
            else
                projectId = cm.CreateProject(filename);

            // The header is filled field by field and copied raw from the stack into offset 0 of
            // the project.
            RGX_ProjectHeader header = new RGX_ProjectHeader();

            header.MagicBytes = PROJECT_MAGIC_BYTES;
            header.Flags = 0;
            header.Version = 0x0100; // 1.0
            header.TocOffset = 32;
            // The field stores the bitwise complement of headerSize + 16384, and the Save call
            // below applies ~ again to get back that byte count.
            header.FirstFreeBlockOffset = ~(sizeof(RGX_ProjectHeader) + 16384L);
            header.Reserved1 = 0;
            header.Reserved2 = 0;

            // The header is written before the file is grown, so the first bytes of the file are
            // the header itself.
            cm.WriteFrom(projectId, 0, &header, sizeof(RGX_ProjectHeader));
            // reserve 16 KiB for the project header
            cm.EnsureProjectFileSize(projectId, sizeof(RGX_ProjectHeader) + 16384L);
            // write empty TOC
            cm.WriteInt(projectId, sizeof(RGX_ProjectHeader), 0);
            // This write and the ones around it sit directly behind the header: an int at
            // headerSize, a long at headerSize + 4, and an int at headerSize + 12.
            cm.WriteLong(projectId, sizeof(RGX_ProjectHeader) + 4, 16384); // first free block
            cm.WriteInt(projectId, sizeof(RGX_ProjectHeader) + 4 + 8, 0);
            // Everything from offset 0 up to headerSize + 16384 is saved, which covers the header,
            // the empty TOC and the reserved area.
            cm.Save(projectId, 0, ~header.FirstFreeBlockOffset);

            // The constructor receives the id the cache manager assigned, so the Project and its
            // cache entry refer to the same file.
            Project project = new Project(backend, projectId, filename);

            return project;
        }

        #endregion

        #region TOC

        /// <summary>
        /// Appends a folder element under parent and then recurses into its subfolders, so the XML
        /// nesting follows the folder tree; a null folder name becomes an empty attribute.
        /// </summary>
        private void AddFolderToXmlToc(XmlDocument doc, XmlElement parent, ProjectFolder projectFolder)
        {
            XmlElement xmlFolder = doc.CreateElement("folder");
            parent.AppendChild(xmlFolder);

            xmlFolder.SetAttribute("id", projectFolder.Key);
            xmlFolder.SetAttribute("name", projectFolder.Name ?? "");
            foreach (ProjectFolder folder in projectFolder.Folders)
                AddFolderToXmlToc(doc, xmlFolder, folder);
        }

        /// <summary>
        /// Builds a member element with id, name, optional folder key, data offset in hex and
        /// storage kind; the caller decides where to attach it.
        /// </summary>
        private XmlElement CreateMemberElement(XmlDocument doc, string type, ProjectMember pm)
        {
            XmlElement xmlE = doc.CreateElement(type);

            xmlE.SetAttribute("id", pm.Key);
            xmlE.SetAttribute("name", pm.Name);
            if (pm.Folder != null)
                xmlE.SetAttribute("folder", pm.Folder.Key);
            xmlE.SetAttribute("offset", XmlTools.OffsetToHex(pm.DataOffset));
            xmlE.SetAttribute("savedAs", pm.StoredInXml ? "text" : "binary");
            // The metadataOffset attribute appears only for members with an entry in
            // _metadataBlockOffsets, so a member with no metadata block has no such attribute.
            if (_metadataBlockOffsets.ContainsKey(pm.Key))
                xmlE.SetAttribute("metadataOffset", XmlTools.OffsetToHex(_metadataBlockOffsets[pm.Key]));

            return xmlE;
        }

        /// <summary>
        /// Walks the folder tree depth first, writing each folder before its subfolders, so a
        /// parent's record always comes before those of its children.
        /// </summary>
        private unsafe void SaveTocFolder(long blockAddress, ref long currentPosition, ProjectFolder folder)
        {
            RGX_TocFolder rgxFolder = default(RGX_TocFolder);
            // A folder without a parent is a root: it gets no record of its own, but its
            // subfolders are still written by the loop below.
            if (folder.Parent != null)
            {
                rgxFolder.MemberType = (byte)MemberType.Folder;
                rgxFolder.FolderType = (byte)(Tools.GetResourceTypeOfFolderKey(folder.Key));
                rgxFolder.FolderKey = Tools.GetIntKey(folder.Key);
                rgxFolder.ParentKey = Tools.GetIntKey(folder.Parent.Key);
                char* p = &rgxFolder._NameStart;
                string s = folder.Name;
                // At most 64 characters are copied, and the loop after it fills every remaining
                // slot of the name field, up to index 64, with NUL characters.
                for (int i = 0 ; i < Math.Min(s.Length, 64) ; i++)
                    p[i] = s[i];
                for (int i = Math.Min(s.Length, 64) ; i <= 64 ; i++)
                    p[i] = '\0';
                rgxFolder.Reserved1 = 0;
                rgxFolder.Reserved2 = 0;
                // The record goes to blockAddress + currentPosition, and the position then
                // advances by exactly one record size for the next writer.
                WriteFrom(blockAddress, currentPosition, &rgxFolder, sizeof(RGX_TocFolder), "XX0");
                currentPosition += sizeof(RGX_TocFolder);
            }
            foreach (ProjectFolder subFolder in folder.Folders)
                SaveTocFolder(blockAddress, ref currentPosition, subFolder);
        }

        /// <summary>
        /// Writes a layer record, then follows layer.OwnerColumn.OwnerLayer as a chain, giving each
        /// further layer an aggregation level one higher and the previous layer as its parent.
        /// </summary>
        private unsafe void SaveTocLayer(long blockAddress, ref long currentPosition, Layer layer, Layer memberLayer, int aggregationLevel)
        {
            Layer columnLayer = layer.OwnerColumn == null ? null : (Layer) layer.OwnerColumn.OwnerLayer;
            // A temporary or deleting layer writes nothing itself, but the layer above it is saved
            // in its place with the same parent and level. For example, if a level-0 layer A is
            // temporary and its column owner is B, then B is written at level 0 under A's parent.
            if (layer.IsTemporary || layer.Deleting)
            {
                if (columnLayer != null)
                    SaveTocLayer(blockAddress, ref currentPosition, columnLayer, memberLayer, aggregationLevel);
                return;
            }
            RGX_TocLayer rgxLayer = default(RGX_TocLayer);
            rgxLayer.MemberType = (byte)MemberType.Layer;
            rgxLayer.LayerType = (byte)layer.Type;
            rgxLayer.AggregationLevel = (byte)aggregationLevel;
            rgxLayer.Key = Tools.GetIntKey(layer.Key);
            // A layer at the start of a chain is parented to its folder; later layers in the chain
            // are parented to the layer that came before them.
            rgxLayer.ParentKey = memberLayer == null ? Tools.GetIntKey(layer.Folder.Key) : Tools.GetIntKey(memberLayer.Key);
            rgxLayer.Offset = layer.DataOffset;
            char* p = &rgxLayer._NameStart;
            string s = layer.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            rgxLayer.Reserved = 0;
            WriteFrom(blockAddress, currentPosition, &rgxLayer, sizeof(RGX_TocLayer), "XX0");
            currentPosition += sizeof(RGX_TocLayer);
            // For example, layer A at level 0 whose column owner layer is B produces A (parent:
            // folder, level 0) followed by B (parent: A, level 1).
            if (columnLayer != null)
                SaveTocLayer(blockAddress, ref currentPosition, columnLayer, layer, aggregationLevel + 1);
        }

        /// <summary>
        /// Writes one layout record parented to its folder; temporary layouts get no record.
        /// </summary>
        private unsafe void SaveTocLayout(long blockAddress, ref long currentPosition, Layout layout)
        {
            if (layout.IsTemporary)
                return;
            RGX_TocLayout rgxLayout = default(RGX_TocLayout);
            rgxLayout.MemberType = (byte)MemberType.Layout;
            rgxLayout.Reserved1 = 0;
            rgxLayout.Reserved2 = 0;
            rgxLayout.Key = Tools.GetIntKey(layout.Key);
            rgxLayout.ParentKey = Tools.GetIntKey(layout.Folder.Key);
            rgxLayout.Offset = layout.DataOffset;
            char* p = &rgxLayout._NameStart;
            string s = layout.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            WriteFrom(blockAddress, currentPosition, &rgxLayout, sizeof(RGX_TocLayout), "XX0");
            currentPosition += sizeof(RGX_TocLayout);
        }

        /// <summary>
        /// Writes a metadata record that refers to the member or entry identified by key and points
        /// at the metadata block at offset.
        /// </summary>
        private unsafe void SaveTocMetadata(long blockAddress, ref long currentPosition, string key, long offset)
        {
            RGX_TocMetadata rgxMetadata = default(RGX_TocMetadata);
            rgxMetadata.Key = Tools.GetIntKey(key);
            // Keys starting with "XX" are recorded with the metadata member type; any other key
            // has its resource type worked out from the key itself.
            if (key.StartsWith("XX"))
                rgxMetadata.ReferencedMemberType = (byte)MemberType.Metadata;
            else
                rgxMetadata.ReferencedMemberType = (byte)Tools.GetResourceTypeOfKey(key);
            rgxMetadata.FolderMemberType = 0;
            rgxMetadata.Offset = offset;
            rgxMetadata.MemberType = (byte)MemberType.Metadata;
            WriteFrom(blockAddress, currentPosition, &rgxMetadata, sizeof(RGX_TocLayout), "XX0");
            currentPosition += sizeof(RGX_TocLayout);
        }

        /// <summary>
        /// Writes a resource record with its exclusivity flag, data offset, size, hash and name.
        /// </summary>
        private unsafe void SaveTocResource(long blockAddress, ref long currentPosition, EmbeddedResource resource)
        {
            RGX_TocResource rgxResource = default(RGX_TocResource);
            rgxResource.MemberType = (byte)MemberType.Resource;
            rgxResource.Exclusive = (byte)(resource.Exclusive ? 1 : 0);
            rgxResource.Reserved2 = 0;
            rgxResource.Key = Tools.GetIntKey(resource.Key);
            rgxResource.Reserved3 = 0;
            rgxResource.Offset = resource.DataOffset;
            rgxResource.DataLength = resource.Size;
            byte[] hash = resource.InternalHash;
            byte* p = &rgxResource._HashStart;
            int j;
            // Exactly 16 bytes of InternalHash are copied, so the hash array must have at least 16
            // bytes or the indexing throws.
            for (j = 0; j < 16; j++)
                p[j] = hash[j];
            // The name is stored as bytes in the system's default encoding, not as UTF-16
            // characters like the names of the other record types.
            byte[] name = Encoding.Default.GetBytes(resource.Name);
            p = &rgxResource._ExternalKeyStart;
            // At most 64 name bytes are copied and the rest of the field, through byte 109, is
            // zeroed, so a name longer than 64 bytes is cut off.
            for (int i = 0; i < Math.Min(name.Length, 64); i++)
                p[i] = name[i];
            for (int i = Math.Min(name.Length, 64); i < 110; i++)
                p[i] = (byte)0;
            WriteFrom(blockAddress, currentPosition, &rgxResource, sizeof(RGX_TocResource), "XX0");
            currentPosition += sizeof(RGX_TocResource);
        }

        /// <summary>
        /// Temporary slide shows are skipped, like temporary layouts.
        /// </summary>
        private unsafe void SaveTocSlideShow(long blockAddress, ref long currentPosition, SlideShow slideShow)
        {
            if (slideShow.IsTemporary)
                return;
            RGX_TocSlideShow rgxSlideShow = default(RGX_TocSlideShow);
            rgxSlideShow.MemberType = (byte)MemberType.SlideShow;
            rgxSlideShow.Reserved1 = 0;
            rgxSlideShow.Reserved2 = 0;
            rgxSlideShow.Key = Tools.GetIntKey(slideShow.Key);
            rgxSlideShow.Reserved3 = 0;
            rgxSlideShow.Offset = slideShow.DataOffset;
            char* p = &rgxSlideShow._NameStart;
            string s = slideShow.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            WriteFrom(blockAddress, currentPosition, &rgxSlideShow, sizeof(RGX_TocSlideShow), "XX0");
            currentPosition += sizeof(RGX_TocSlideShow);
        }

        /// <summary>
        /// Writes one geocoder record with key, data offset and name; there is no check for
        /// temporary members here.
        /// </summary>
        private unsafe void SaveTocGeocoder(long blockAddress, ref long currentPosition, Geocoder.Geocoder geocoder)
        {
            RGX_TocGeocoder rgxGeocoder = default(RGX_TocGeocoder);
            rgxGeocoder.MemberType = (byte)MemberType.Geocoder;
            rgxGeocoder.Reserved1 = 0;
            rgxGeocoder.Reserved2 = 0;
            rgxGeocoder.Key = Tools.GetIntKey(geocoder.Key);
            rgxGeocoder.Reserved3 = 0;
            rgxGeocoder.Offset = geocoder.DataOffset;
            char* p = &rgxGeocoder._NameStart;
            string s = geocoder.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            WriteFrom(blockAddress, currentPosition, &rgxGeocoder, sizeof(RGX_TocGeocoder), "XX0");
            currentPosition += sizeof(RGX_TocGeocoder);
        }

        /// <summary>
        /// Writes one routing index record in the same layout as the geocoder record.
        /// </summary>
        private unsafe void SaveTocRoutingIndex(long blockAddress, ref long currentPosition, RoutingIndex routingIndex)
        {
            RGX_TocRoutingIndex rgxRoutingIndex = default(RGX_TocRoutingIndex);
            rgxRoutingIndex.MemberType = (byte)MemberType.RoutingIndex;
            rgxRoutingIndex.Reserved1 = 0;
            rgxRoutingIndex.Reserved2 = 0;
            rgxRoutingIndex.Key = Tools.GetIntKey(routingIndex.Key);
            rgxRoutingIndex.Reserved3 = 0;
            rgxRoutingIndex.Offset = routingIndex.DataOffset;
            char* p = &rgxRoutingIndex._NameStart;
            string s = routingIndex.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            WriteFrom(blockAddress, currentPosition, &rgxRoutingIndex, sizeof(RGX_TocRoutingIndex), "XX0");
            currentPosition += sizeof(RGX_TocRoutingIndex);
        }

        /// <summary>
        /// Writes one go-to index record in the same layout as the geocoder record.
        /// </summary>
        private unsafe void SaveTocGoToIndex(long blockAddress, ref long currentPosition, GoToIndex goToIndex)
        {
            RGX_TocGoToIndex rgxGoToIndex = default(RGX_TocGoToIndex);
            rgxGoToIndex.MemberType = (byte)MemberType.GoToIndex;
            rgxGoToIndex.Reserved1 = 0;
            rgxGoToIndex.Reserved2 = 0;
            rgxGoToIndex.Key = Tools.GetIntKey(goToIndex.Key);
            rgxGoToIndex.Reserved3 = 0;
            rgxGoToIndex.Offset = goToIndex.DataOffset;
            char* p = &rgxGoToIndex._NameStart;
            string s = goToIndex.Name;
            for (int i = 0; i < Math.Min(s.Length, 64); i++)
                p[i] = s[i];
            for (int i = Math.Min(s.Length, 64); i <= 64; i++)
                p[i] = '\0';
            WriteFrom(blockAddress, currentPosition, &rgxGoToIndex, sizeof(RGX_TocGoToIndex), "XX0");
            currentPosition += sizeof(RGX_TocGoToIndex);
        }
        #endregion

        #endregion

        #region lifetime management


        /// <summary>
        /// Each Close call lowers the reference count by one, so the finalizer calls it again and
        /// again until the teardown actually runs and sets _closed.
        /// </summary>
        ~Project()
        {
            while (!_closed)
                Close();
        }

        #endregion

        #region properties

        public int ID
        {
            get { return _projectID; }
        }

        IBackend IProject.Backend
        {
            get { return _backend; }
        }

        public Backend Backend
        {
            get { return _backend; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Close lowers the reference count only once, so while other references remain the project
        /// stays open, even though finalization is turned off here.
        /// </summary>
        public void Dispose()
        {
            Close();
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region closing

        /// <summary>
        /// Only sets the flag; Close sets it as well once it really tears the project down.
        /// </summary>
        public void BeginClosing()
        {
            _closing = true;
        }

        public bool Closing
        {
            get { return _closing; }
        }

        /// <summary>
        /// Reference-counted teardown: every call lowers _referenceCount, and only the call that
        /// brings it to zero or below disposes members, folders and the cache entry.
        /// </summary>
        public void Close()
        {
            // This first check is made before any lock is taken, so that Layers, which throws once
            // the project is closed, is not read after closing.
            if (_closed)
                return;
            // first cancel all drawing operations
            foreach (Layer l in Layers)
                SymeLor.GeoMarketing.Backend.Backend.DrawCache.CancelAll(l, true);
            // then lock by global lock (otherwise deadlocks may occur)
            ThreadSync.Enter(_backend);
            // The global backend lock is entered before the project writer lock; the releases in
            // the finally blocks run in reverse order.
            try
            {
                _lock.AcquireWriterLock(-1);
                try
                {
                    // Checked again under the lock, because another thread may have finished
                    // closing between the first check and getting the locks.
                    if (_closed)
                        return;
                    _referenceCount--;
                    if (_referenceCount > 0)
                        return;
                    _closing = true;
                    // ProjectClosed is fired with false before the teardown and with true after
                    // it, so listeners can react at both points.
                    EventHub.FireEvent(null, this, EventHub.EventType.ProjectClosed, false);

                    // The layouts are copied into a list first, because closing and disposing them
                    // may change the collection being iterated.
                    List<Layout> l = new List<Layout>(VirtualLayouts);
                    foreach (Layout layout in l)
                    {
                        // A layout can be open several times; CloseOnce is repeated until every
                        // open instance is closed, then the layout is disposed.
                        while (layout.IsOpen)
                            layout.CloseOnce();
                        layout.Dispose(true);
                    }
                    l.Clear();
                    foreach (Layout layout in Layouts)
                        l.Add(layout);
                    foreach (Layout layout in l)
                    {
                        while (layout.IsOpen)
                            layout.CloseOnce();
                        layout.Dispose(true);
                    }
                    // Only layers with aggregation level 0 or below are disposed directly here.
                    // Column layers are assumed to be handled by the general member pass below.
                    // All of them are closed before the first is disposed: closing one reverts its
                    // hierarchy and deletes its temporary owner layers, which writes the table of
                    // contents, and that lists every layer still in the project.
                    List<Layer> deleteLayers = new List<Layer>();
                    foreach (Layer layer in Layers)
                        if (layer.AggregationLevel <= 0)
                            deleteLayers.Add(layer);
                    foreach (Layer layer in deleteLayers)
                        while (layer.OpenInstances > 0)
                            layer.CloseOnce();
                    foreach (Layer layer in deleteLayers)
                        layer.Dispose(true);
                    // This pass closes and disposes every member left in every collection,
                    // including the column layers skipped above.
                    foreach (ProjectMemberCollection pmc in _memberCollections)
                        foreach (ProjectMember pm in pmc)
                        {
                            while (pm.IsOpen)
                                pm.CloseOnce();
                            pm.Dispose(true);
                        }
                    // Multi-user objects are removed before the collections and folders are
                    // disposed, and the cache entry is closed only after the project has left the
                    // backend.
                    MultiUserManager.RemoveAllUserObjects(_projectID);
                    foreach (ProjectMemberCollection pmc in _memberCollections)
                        pmc.Dispose();
                    foreach (ProjectFolder pmc in _folderTable.Values)
                        pmc.Dispose();
                    Backend.RemoveProject(this);
                    SymeLor.GeoMarketing.Backend.Backend.CacheManager.CloseProject(_projectID);
                    DeleteRecoveryFile();
                    GC.SuppressFinalize(this);
                    // _closed is set while the writer lock is still held, so callers of
                    // RaiseReferenceCount see either an open project or a closed one.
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

        #region low level data management
        /// <summary>
        /// Adds a holder to the project; each call needs a matching Close before the teardown runs,
        /// and it throws if the project is already closed.
        /// </summary>
        internal void RaiseReferenceCount()
        {
            _lock.AcquireWriterLock(-1);
            try
            {
                if (_closed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                _referenceCount++;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        #endregion

        #region Folder Table handling

        /// <summary>
        /// Assigning by key overwrites any folder already registered under the same key.
        /// </summary>
        internal void AddFolderToTable(ProjectFolder folder)
        {
            _folderTable[folder.Key] = folder;
        }

        internal void RemoveFolderFromTable(string key)
        {
            _folderTable.Remove(key);
        }

        #endregion

        #region key creation

        /// <summary>
        /// Draws random keys until one is not yet in _folderTable, so the result is unique among
        /// registered folders at the time of the call.
        /// </summary>
        internal string CreateFolderKey(ProjectResourceType memberType)
        {
            string key;
            do
            {
                key = Tools.CreateFolderKey(memberType, Tools.NextRandomInt());
            } while (_folderTable.ContainsKey(key));
            return key;
        }

        /// <summary>
        /// Draws random ints until none of the member collections 0 through 11 holds a member with
        /// the key built from that int for its type, so the number is free across all those types.
        /// </summary>
        internal int CreateMemberKey()
        {
            int key;
            bool success;
            do
            {
                key = Tools.NextRandomInt();
                success = true;
                for (int memberType = 0; memberType <= 11; ++memberType)
                    if (_memberCollections[memberType].GetByKey(Tools.CreateResourceKey((ProjectResourceType)memberType, key)) != null)
                    {
                        success = false;
                        break;
                    }
            } while (!success);
            return key;
        }

        #endregion

        #region IProject Members

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The reader lock covers only reading the collection reference out of _memberCollections.
        /// </summary>
        public IProjectMemberCollection Layers
        {
            get
            {
                if (_closed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                _lock.AcquireReaderLock(-1);
                try
                {
                    return _memberCollections[(int)MemberType.Layer];
                }
                finally
                {
                    _lock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Reads the whole file into memory and adds it as a shared resource, so identical content
        /// already in the project is reused.
        /// </summary>
        public IEmbeddedResource AddSharedResource(string filename)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Byte[] rawData = new Byte[fs.Length];
                int pos = 0;
                // Read can return fewer bytes than asked for, so the loop continues until the
                // buffer is full; if it returns 0 early, the rest of the buffer stays zero.
                while (pos < rawData.Length)
                {
                    int x = fs.Read(rawData, pos, rawData.Length - pos);
                    if (x == 0)
                        break;
                    pos += x;
                }
                return AddSharedResource(rawData);
            }
        }

        /// <summary>
        /// Reads the whole file in the same way as AddSharedResource, but always creates a new
        /// exclusive resource.
        /// </summary>
        public IEmbeddedResource AddExclusiveResource(string filename)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                Byte[] rawData = new Byte[fs.Length];
                int pos = 0;
                while (pos < rawData.Length)
                {
                    int x = fs.Read(rawData, pos, rawData.Length - pos);
                    if (x == 0)
                        break;
                    pos += x;
                }
                return AddExclusiveResource(rawData);
            }
        }

        public object[] ChangePath
        {
            get { return CHANGE_PATH; }
        }

        /// <summary>
        /// Every event type is reported as saved for replay.
        /// </summary>
        public bool SaveForReplay(EventHub.EventType type)
        {
            return true;
        }

        /// <summary>
        /// Creates a new exclusive resource with an empty name, so identical data never merges with
        /// it.
        /// </summary>
        public IEmbeddedResource AddExclusiveResource(Byte[] rawData)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireWriterLock(-1);
            EmbeddedResource er;
            try
            {
                int key = CreateMemberKey();
                // The pre-change event carries the key built from the new number before the
                // resource exists; after the lock is released the post-change event, the commit
                // events and FireChanged follow in that order.
                EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Resource, key));
                er = EmbeddedResource.Create(this, rawData, "", key, true);
                ((ProjectMemberCollection)Resources).AddElement(er);
                // The TOC is rewritten while the writer lock is held, so the new resource record
                // is on disk before any listener is told about it.
                SaveTOC_Impl();
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
            EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
            FireChanged(ProjectChangeTypes.MembersChanged, false, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
            return er;
        }

        /// <summary>
        /// Does the same as the overload above, but stores the given name with the resource.
        /// </summary>
        public IEmbeddedResource AddExclusiveResource(string name, byte[] rawData)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireWriterLock(-1);
            EmbeddedResource er;
            try
            {
                int key = CreateMemberKey();
                EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Resource, key));
                er = EmbeddedResource.Create(this, rawData, name, key, true);
                ((ProjectMemberCollection)Resources).AddElement(er);
                SaveTOC_Impl();
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
            EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
            FireChanged(ProjectChangeTypes.MembersChanged, false, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
            return er;
        }

        /// <summary>
        /// Copies a resource's data into a new exclusive resource and returns its key; when no
        /// resource has that key, the key passed in is returned unchanged.
        /// </summary>
        public string DuplicateResource(string resourceKey)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireWriterLock(-1);
            try
            {
                EmbeddedResource original = (EmbeddedResource)GetResource(resourceKey);
                if (original == null)
                    return resourceKey;
                byte[] rawData = original.Data;
                // This call takes the writer lock again on the same thread and fires its change
                // events while the outer lock is still held.
                EmbeddedResource d = AddExclusiveResource(rawData) as EmbeddedResource;
                return d.Key;
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Content-addressed: hashes the data and returns an existing non-exclusive resource with
        /// the same hash instead of storing a second copy.
        /// </summary>
        public IEmbeddedResource AddSharedResource(byte[] rawData)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            EmbeddedResource er;
            _lock.AcquireWriterLock(-1);
            byte[] hashcode;
            try
            {
                hashcode = Tools.CalcHashcode(rawData);
                foreach (EmbeddedResource res in Resources)
                    if (!res.Exclusive && Tools.EqualArrays(hashcode, res.InternalHash))
                        return res;
                // create new resource
                int key = CreateMemberKey();
                EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Resource, key));
                er = EmbeddedResource.Create(this, rawData, "", key, false);
                ((ProjectMemberCollection)Resources).AddElement(er);
                SaveTOC_Impl();
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
            EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
            FireChanged(ProjectChangeTypes.MembersChanged, false, er.Key);
            SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
            return er;
        }

        /// <summary>
        /// Copies a resource's stored block from another project into a newly allocated block here,
        /// keeping its key, name, hash and exclusivity; unlike the public Add methods it fires no
        /// change events.
        /// </summary>
        internal unsafe void AddResource(Project originalProject, long origDataOffset,
            int origSize, bool exclusive, byte[] hash, string key, string name)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireWriterLock(-1);
            try
            {
                int keyInt = Tools.GetIntKey(key);
                // The new block holds a block header plus origSize payload bytes; only the payload
                // is copied, starting after the header in both projects.
                long blockAddress = AllocateBlock(keyInt, sizeof(RGX_BlockHeader) + origSize);
                originalProject.CopyBlockTo(origDataOffset, sizeof(RGX_BlockHeader), this, blockAddress, sizeof(RGX_BlockHeader),
                    origSize, true, null, key);
                Save(blockAddress, key);
                // create resource object
                EmbeddedResource newResource = new EmbeddedResource(this, keyInt, name, blockAddress, hash, origSize, exclusive);
                ((ProjectMemberCollection)Resources).AddElement(newResource);
                SaveTOC_Impl();
            }
            finally
            {
                _lock.ReleaseWriterLock();
            }
        }

        public ILayout GetLayout(string internalKey)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireReaderLock(-1);
            try
            {
                // Any member whose key is found but is not a layout gives null through the as
                // cast.
                return this[internalKey] as ILayout;
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        public IProjectMember MemberByName(string name)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireReaderLock(-1);
            try
            {
                // Searches the collections in order and returns the first match, so when names
                // repeat across types the earlier collection wins.
                foreach (ProjectMemberCollection pmc in _memberCollections)
                {
                    IProjectMember member = pmc.GetByName(name);
                    if (member != null)
                        return member;
                }
                return null;
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        public IProjectMember MemberByMetadata(string key, string value)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireReaderLock(-1);
            try
            {
                foreach (ProjectMemberCollection pmc in _memberCollections)
                {
                    // Like MemberByName, the first collection holding a member with this metadata
                    // key and value decides the result.
                    IProjectMember member = pmc.GetByMetadata(key, value);
                    if (member != null)
                        return member;
                }
                return null;
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        public IProjectMemberCollection Resources
        {
            get
            {
                if (_closed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                _lock.AcquireReaderLock(-1);
                try
                {
                    return _memberCollections[(int)MemberType.Resource];
                }
                finally
                {
                    _lock.ReleaseReaderLock();
                }
            }
        }

        public ProjectFolder GetFolder(string key)
        {
            _lock.AcquireReaderLock(-1);
            try
            {
                // An unknown key gives null rather than an exception.
                if (!_folderTable.ContainsKey(key))
                    return null;
                return _folderTable[key];
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        public IProjectMember this[string key]
        {
            get
            {
                if (_closed)
                    throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                _lock.AcquireReaderLock(-1);
                try
                {
                    // Global keys are passed to the backend, and other keys are sent to the
                    // collection chosen by the resource type encoded in the key.
                    if (SymeLor.GeoMarketing.Backend.Backend.IsGlobalKey(key))
                        return _backend.GetMemberByGlobalKey(key);
                    ProjectResourceType type = Tools.GetResourceTypeOfKey(key);
                    // A key whose type cannot be worked out gives null.
                    if (type == ProjectResourceType.Unknown)
                        return null;
                    return _memberCollections[(int)type].GetByKey(key);
                }
                finally
                {
                    _lock.ReleaseReaderLock();
                }
            }
        }

        public IProjectFolderTree GetProjectFolderTree(ProjectResourceType rt)
        {
            if (_closed)
                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
            _lock.AcquireReaderLock(-1);
            try
            {
                // Returns the root folder for the given resource type, indexed by the type's
                // numeric value.
                return _rootFolders[(int)rt];
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        #endregion
    }
}
