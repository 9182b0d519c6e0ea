/*
 * Opens a project file and builds in memory the folder tree, the member collections and the
 * metadata offsets that the rest of the backend works with. The public constructor reads the first
 * four bytes to pick a compression mode, opens the file through the cache manager and calls
 * LoadTOC. LoadTOC reads the header through the cache and hands off to the XML or binary
 * table-of-contents readers. Each reader adds members to their per-type collections and records
 * metadata block offsets by key, and GetMetadataReader, GetMetadataWriter and ClearMetadata later
 * use those offsets, calling SaveTOC whenever an offset changes. If opening fails, the cache
 * project is closed and the object is marked closed before the exception is rethrown.
 */
#region Using directives
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Backend.Geocoder;
#endregion


namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project: SymeLor.GeoMarketing.Interfaces.IProject, IDisposable, IMetadataOwner, IEventSource
	{
		#region Internals

		/// <summary>
		/// The constructor compares the first uint of the file with the zlib and LZMA values to
		/// choose the compression mode passed to the cache manager. The header that LoadTOC then
		/// reads must carry PROJECT_MAGIC_BYTES, or a ProjectNotBNT3D exception is thrown.
		/// </summary>
		const uint PROJECT_MAGIC_BYTES = 441993042;
		const uint ZLIB_COMPRESSED_PROJECT_MAGIC_BYTES = 442124114;
		const uint LZMA_COMPRESSED_PROJECT_MAGIC_BYTES = 444221266;
		const uint AUTOSAVE_MAGIC_BYTES = 440485714;
		/// <summary>
		/// LoadTOC rejects any header version greater than this value with an exception that
		/// carries both versions; equal or lower versions are accepted.
		/// </summary>
		const ushort SUPPORTED_PROJECT_VERSION = 3584;
		private Backend _backend = null;
		/// <summary>
		/// Cache manager handle for the open file; it stays -1 until OpenProject returns, which
		/// tells the constructor's catch block whether there is anything to close.
		/// </summary>
		private int _projectID;
		/// <summary>
		/// Once _closed is set, ReadOnly throws ObjectDisposedException; while _closing is set,
		/// SaveTOC and ClearMetadata skip writing to read-only projects.
		/// </summary>
		private bool _closing;
		private bool _closed;
		// properties
		private string _name = null;
		// ProjectMemberCollection[] of all resources of this project
		private ProjectMemberCollection[] _memberCollections = new ProjectMemberCollection[12];
		private List<Layout> _virtualLayouts = new List<Layout>(); // Layers don't have a saved layout definition can use this layouts as a 'virtual' layout definition
		// Folders
		private ProjectFolder[] _rootFolders = new ProjectFolder[12];
		/// <summary>
		/// Maps folder keys to folders; AddFolderToTable fills it with the default roots and every
		/// folder read from the table of contents.
		/// </summary>
		private Dictionary<string, ProjectFolder> _folderTable = new Dictionary<string, ProjectFolder>();
		// header
		private RGX_ProjectHeader _header = new RGX_ProjectHeader();
		// locking
		private ReaderWriterLock _lock;
		// duplication progress counting
		private int _duplicationsRunning = 0;
		/// <summary>
		/// True while at least one duplication has raised the counter above zero.
		/// </summary>
		internal bool DuplicationInProgress { get { return _duplicationsRunning > 0; } }
		private MetadataDictionary _metadata = null;
		/// <summary>
		/// Start offset of each metadata cache block, keyed by member key; the project's own
		/// metadata is stored under "XX0". Loaders write these entries, and the metadata reader,
		/// writer and clear methods read, move or remove them.
		/// </summary>
		private Dictionary<string, long> _metadataBlockOffsets = new Dictionary<string,long>();
		/// <summary>
		/// Starts at one for the creating owner; a failed construction sets it to zero.
		/// </summary>
		private int _referenceCount = 1; // at least one object references this
		private bool _autosaveInProgress = false;
		private DateTime _asvSaveTime = DateTime.MinValue;
		private DateTime _completeProjectSaveTime = DateTime.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// The shorter constructors chain to the full one, with readOnly and rawMode defaulting to
		/// false and language to null.
		/// </summary>
		public Project(Backend backend, string filename)
			: this(backend, filename, false)
		{ }

		public Project(Backend backend, string filename, bool readOnly)
			: this(backend, filename, readOnly, false)
		{ }

		public Project(Backend backend, string filename, bool readOnly, bool rawMode)
			: this(backend, filename, readOnly, rawMode, null)
		{}
		
		/// <summary>
		/// Opens the file on disk, registers it with the cache manager, loads the table of contents
		/// and applies the language, then records the save time and fires ProjectOpened.
		/// </summary>
		public Project(Backend backend, string filename, bool readOnly, bool rawMode, string language)
		{
			_backend = backend;
			_name = filename;
			_metadata = new MetadataDictionary(this);
			_lock = new ReaderWriterLock();

			try 
			{
				// Stays None when the first four bytes match neither compressed value; files that
				// are not projects are caught later by LoadTOC's header check.
				ProjectCompressionMode compressionMode = ProjectCompressionMode.None;
				_projectID = -1;
				// FileShare.ReadWrite lets this short peek succeed even while another handle has
				// the file open for writing.
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					using (BinaryReader reader = new BinaryReader(fs))
					{
						try
						{
							// ReadUInt32 throws on a file shorter than four bytes, and the catch
							// below turns that into a ProjectNotBNT3D exception.
							uint magicBytes = reader.ReadUInt32();
							if (magicBytes == ZLIB_COMPRESSED_PROJECT_MAGIC_BYTES)
								compressionMode = ProjectCompressionMode.Zlib;
							else if (magicBytes == LZMA_COMPRESSED_PROJECT_MAGIC_BYTES)
								compressionMode = ProjectCompressionMode.Lzma;
						}
						catch
						{
							throw new ProjectFileException(filename, ProjectFileExceptionReason.ProjectNotBNT3D);
						}
					}
				}
				// From here on _projectID is non-negative, so a later failure closes this cache
				// project.
				_projectID = Backend.CacheManager.OpenProject(filename, readOnly, compressionMode);
				_closing = _closed = false;
				// load the toc now, because of things like the language
				bool usedShadowFile = false;
				// A shadow file is tried only when a language is given and before the table of
				// contents is loaded. If it was not used, including when language is null,
				// UpdateLanguageWithoutShadowFile runs after LoadTOC with the same argument.
				if (language != null)
					usedShadowFile = UpdateLanguageUsingShadowFile(language);
				// Raw mode loads the table of contents without loading any layer's data.
				LoadTOC(!rawMode);
				if (! usedShadowFile)
					UpdateLanguageWithoutShadowFile(language);
			}
			catch 
			{
				// The object is left closed with no references, so it cannot be used after a
				// failed open. The bare throw keeps the original exception and its stack trace.
				_closed = true;
				_referenceCount = 0;
				// Closes the cache project only if OpenProject had already returned a handle.
				if (_projectID >= 0)
					Backend.CacheManager.CloseProject(_projectID);
				throw;
			}

			// The save time and the ProjectOpened event happen only after every loading step has
			// succeeded.
			_completeProjectSaveTime = DateTime.UtcNow;
			EventHub.FireEvent(null, this, EventHub.EventType.ProjectOpened, true);
		}

		/// <summary>
		/// Creates a project object for a project file given by cache ID and remembers filename (instead of having to query this every single time)
		/// Use for example for inserting projects on startup, when BACKEND_FILENAME is given.
		/// </summary>
		private Project(Backend backend, int projectID, string filename)
		{
			_backend = backend;
			_projectID = projectID;
			_name = filename;
			_lock = new ReaderWriterLock();
			_metadata = new MetadataDictionary(this);
			_closing = _closed = false;

			// Any failure closes the cache project and marks the object closed before it is
			// rethrown.
			try {
				// Unlike the public constructor, this one does not check the leading bytes or
				// handle the language, and it always loads the layers.
				LoadTOC(true);
			} catch {
				_closed = true;
				_referenceCount = 0;
				// The handle was passed in, so it is closed without checking it.
				Backend.CacheManager.CloseProject(projectID);
				throw;
			}
			_completeProjectSaveTime = DateTime.UtcNow;
			EventHub.FireEvent(null, this, EventHub.EventType.ProjectOpened, true);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Indicates whether or not the project is written-protected.
		/// A value of <c>true</c> means that the project file is hold open in read-only
		///	mode; a value of <c>false</c> indicates that the file is (or would be) opened
		///	in read-write mode. This property doesn't have anything to do with user names, permissions and such things.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				// The exception names the declaring type of this property.
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);
				return Backend.CacheManager.IsReadOnly(_projectID);
			}
		}

		/// <summary>
		/// A timeout of -1 waits indefinitely, so this call blocks until no reader or writer holds
		/// the lock; ReadLock waits the same way.
		/// </summary>
		public void WriteLock()
		{
			_lock.AcquireWriterLock(-1);
		}

		public void ReadLock()
		{
			_lock.AcquireReaderLock(-1);
		}

		/// <summary>
		/// Releases a reader lock taken with ReadLock.
		/// </summary>
		public void Unlock()
		{
			_lock.ReleaseReaderLock();
		}

		#endregion

		#region LoadTOC

		/// <summary>
		/// Replaces every member collection and root folder with empty ones, copies the raw header
		/// from offset 0 of the cache, validates it and reads the table of contents. Bit 0 of the
		/// header flags selects the XML format, and otherwise the binary format is read. When
		/// loadLayers is true, every layer is then loaded.
		/// </summary>
		unsafe private void LoadTOC(bool loadLayers)
		{

			// init collections
			for (int i = 0; i < _memberCollections.Length; i++)
				_memberCollections[i] = new ProjectMemberCollection(this, (ProjectResourceType)i);

			// Every member type has a root folder, which the folder records of the table of
			// contents refer to; an XML table of contents replaces them by its stored roots.
			for (int i = 0; i < _rootFolders.Length; i++)
			{
				// Default root folders are created per resource type from the enum index, with an
				// empty name; an XML table of contents can replace them with its stored roots.
				_rootFolders[i] = new ProjectFolder(this, null, Tools.CreateRootFolderKey((ProjectResourceType)i), "");
				AddFolderToTable(_rootFolders[i]);
			}
			
			// read header
			CacheManager cm = Backend.CacheManager;
			// The header is pinned so the cache can copy exactly sizeof(RGX_ProjectHeader) raw
			// bytes into the struct.
			fixed (SymeLor.GeoMarketing.Interfaces.RGX_ProjectHeader* p = &_header)
				cm.ReadTo(_projectID, 0, p, sizeof(SymeLor.GeoMarketing.Interfaces.RGX_ProjectHeader));
			// check magic bytes & version
			if (_header.MagicBytes != PROJECT_MAGIC_BYTES)
				throw new ProjectFileException(_name, ProjectFileExceptionReason.ProjectNotBNT3D);
			// Only a version greater than the supported one is rejected; a version of 0 or any
			// lower value passes.
			if (_header.Version > SUPPORTED_PROJECT_VERSION)
				throw new ProjectFileException(_name, SUPPORTED_PROJECT_VERSION, _header.Version);

			// read TOC
			if ((_header.Flags & 1) != 0)
				LoadXmlTOC();
			else
			 	LoadBinaryTOC();

			// Runs after the whole table of contents is read, so each layer loads with all folders
			// and members already registered.
			if (loadLayers) {
				foreach (Layer l in Layers) {
					l.LoadNow();
				}
			}
		}

		/// <summary>
		/// Parses the XML block at the header's TOC offset under key "XX0" and handles each element
		/// child of "toc" in document order; unknown element names and non-element nodes are
		/// ignored. Order matters because sublayers resolve their parent layer, and members their
		/// folder, at the moment they are read.
		/// </summary>
		private void LoadXmlTOC()
		{
			XmlDocument doc = LoadXmlBlock(_header.TocOffset, "XX0");
			XmlElement tocElement = (XmlElement) doc.SelectSingleNode("toc");
			foreach (XmlNode node in tocElement.ChildNodes) {
				if (node is XmlElement) {
					XmlElement el = (XmlElement) node;
					switch(node.Name) {
					case "folder":
						ProjectFolder root = LoadFolder(el, null);
						// A stored root replaces the default root for the resource type encoded in
						// its key, at that type's index.
						int index = (int)Tools.GetResourceTypeOfFolderKey(root.Key);
						_rootFolders[index] = root;
						break;
					case "layer":
						LoadLayer(el);
						break;
					case "worksheet":
						LoadLayout(el);
						break;
					case "resource":
						LoadResource(el);
						break;
					case "slideShow":
						LoadSlideShow(el);
						break;
					case "geocoder":
						LoadGeocoder(el);
						break;
					case "ipGeocoder":
						LoadIPGeocoder(el);
						break;
					case "routingIndex":
						LoadRoutingIndex(el);
						break;
					case "routeCouplingIndex":
						LoadRouteCouplingIndex(el);
						break;
					case "goToIndex":
						LoadGoToIndex(el);
						break;
					case "relation":
						LoadRelation(el);
						break;
					case "metadata":
						LoadProjectMetadata(el);
						break;
					};
				}
			}
			// for all layers: set formula column indices to column instances (allows faster evaluation of these formulas)
			foreach (Layer l in Layers) {
				if (l.Loaded)
					l.ActivateFormulas();
			}
		}

		/// <summary>
		/// Creates and registers the folder, attaches it to its parent unless it is a root, then
		/// recurses into its direct "folder" child elements, so nesting of any depth is rebuilt
		/// top-down.
		/// </summary>
		private ProjectFolder LoadFolder(XmlElement element, ProjectFolder parent)
		{
			ProjectFolder f = new ProjectFolder(this, parent, element.GetAttribute("id"), element.GetAttribute("name"));
			AddFolderToTable(f);
			if (parent != null)
				parent.Add_Impl(f);
	
			foreach (XmlElement el in element.SelectNodes("folder")) {
				LoadFolder(el, f);
			}
			return f;
		}
		private void LoadResource(XmlElement element)
		{
			string hash = element.GetAttribute("hash");
			// The hash attribute is read as 32 hex digits, two per byte; for example, "0aff" at
			// the start gives bytes 0x0A and 0xFF. A shorter string makes Substring throw.
			byte[] hashArray = new byte[16];
			for(int i = 0; i < hashArray.Length; ++i) {
				hashArray[i] = Convert.ToByte(hash.Substring(i*2, 2), 16);
			}
			// The resource is exclusive only when the ownership attribute is exactly "exclusive"
			// (case-sensitive); any other value, including a missing attribute, gives false.
			EmbeddedResource r = new EmbeddedResource(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""), 
				XmlTools.HexToOffset(element.GetAttribute("offset")), hashArray, 
				XmlTools.ParseIntAttribute(element, "dataLength", 0), 
				element.GetAttribute("ownership").Equals("exclusive"));
			((ProjectMemberCollection) Resources).AddElement(r);
			// Metadata is read only when the element carries a metadataOffset attribute.
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(r, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}
		/// <summary>
		/// Builds either a sublayer attached to a column of an existing layer or an independent
		/// layer placed in a folder, then registers it and reads its metadata if an offset is
		/// given.
		/// </summary>
		private void LoadLayer(XmlElement element)
		{
			Layer layer = null;
			// A memberLayer attribute marks a sublayer; its parent layer must already be loaded,
			// since it is looked up by key here.
			if (element.HasAttribute("memberLayer")) {
				// sublayer
				Layer parentLayer = (Layer) GetLayer(element.GetAttribute("memberLayer"));
				Column col;
				if (element.HasAttribute("memberColumn")) {
					// is multidim. member layer of a given column
					int columnId = XmlTools.ParseIntAttribute(element, "memberColumn", -1);
					// The parent's extended data is loaded before its columns are searched by id.
					parentLayer.LoadExtendedData(false);
					col = parentLayer.GetColumnByID(columnId) as Column;
				} else {
					// is standard member layer
					col = parentLayer.OwnerColumn as Column;
				}
				// If no column is found, or the column is not a Column, no layer is created and
				// the element is skipped, including its metadata. The default type here is
				// EmbloVector, while independent layers default to PointIconLayer.
				if (col != null) {
					layer = new Layer(Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""),
						col, XmlTools.ParseEnumAttribute<LayerType>(element, "type", LayerType.EmbloVector), XmlTools.HexToOffset(element.GetAttribute("offset")),
						element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"), false);
				}
			} else {
				// independent Layer
				ProjectFolder folder = GetFolder(element.GetAttribute("folder"));
				// The savedAs value is lower-cased before comparison, so "Text" and "TEXT" also
				// select text storage.
				layer = new Layer(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""),
					folder, XmlTools.ParseEnumAttribute<LayerType>(element, "type", LayerType.PointIconLayer), XmlTools.HexToOffset(element.GetAttribute("offset")),
					element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			}
			if (layer != null) {
				((ProjectMemberCollection) Layers).AddElement(layer);
				if (element.HasAttribute("metadataOffset")) 
					LoadMetadata(layer, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
			}
		}
		/// <summary>
		/// Like the other XML member loaders, builds the member from id, name, offset and savedAs,
		/// adds it to its collection and reads metadata only when metadataOffset is present.
		/// </summary>
		private void LoadLayout(XmlElement element)
		{
			ProjectFolder folder = GetFolder(element.GetAttribute("folder"));
			Layout layout = new Layout(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""),
				folder, XmlTools.HexToOffset(element.GetAttribute("offset")),
				element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			((ProjectMemberCollection) Layouts).AddElement(layout);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(layout, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}

		/// <summary>
		/// Slide shows, geocoders, routing indices and go-to indices are created without a folder.
		/// </summary>
		private void LoadSlideShow(XmlElement element)
		{
			SlideShow slideShow = new SlideShow(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""), 
				null, XmlTools.HexToOffset(element.GetAttribute("offset")), element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			((ProjectMemberCollection) SlideShows).AddElement(slideShow);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(slideShow, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}

		private void LoadGeocoder(XmlElement element)
		{
			Geocoder.Geocoder g = new Geocoder.Geocoder(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""),
				null, XmlTools.HexToOffset(element.GetAttribute("offset")), element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			((ProjectMemberCollection) Geocoders).AddElement(g);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(g, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}
		private void LoadIPGeocoder(XmlElement element)
		{
			// Without the IPGeocoder feature, the element is ignored completely, and its metadata
			// is not read either.
			if (FeatureManager.SupportsFeature("IPGeocoder")) {
				IPGeocoder g = new IPGeocoder(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""), 
					null, XmlTools.HexToOffset(element.GetAttribute("offset")));
				((ProjectMemberCollection) IPGeocoders).AddElement(g);
				if (element.HasAttribute("metadataOffset")) 
					LoadMetadata(g, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
			}	
		}
		/// <summary>
		/// The id attribute is passed as a string rather than through Tools.GetIntKey, which is
		/// also the case for RouteCouplingIndex and Relation.
		/// </summary>
		private void LoadRoutingIndex(XmlElement element)
		{
			RoutingIndex ri = new RoutingIndex(this, element.GetAttribute("id"), XmlTools.GetStringAttribute(element, "name", ""), null, 
				XmlTools.HexToOffset(element.GetAttribute("offset")), element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			((ProjectMemberCollection) RoutingIndices).AddElement(ri);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(ri, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}

		/// <summary>
		/// Route coupling indices have no savedAs attribute and so take no text flag.
		/// </summary>
		private void LoadRouteCouplingIndex(XmlElement element)
		{
			RouteCouplingIndex rci = new RouteCouplingIndex(this, element.GetAttribute("id"), XmlTools.GetStringAttribute(element, "name", ""), null, 
				XmlTools.HexToOffset(element.GetAttribute("offset")));
			((ProjectMemberCollection) RouteCouplingIndices).AddElement(rci);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(rci, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}


		private void LoadGoToIndex(XmlElement element)
		{
			GoToIndex gti = new GoToIndex(this, Tools.GetIntKey(element.GetAttribute("id")), XmlTools.GetStringAttribute(element, "name", ""), null, 
				XmlTools.HexToOffset(element.GetAttribute("offset")), element.GetAttribute("savedAs").ToLowerInvariant().Equals("text"));
			((ProjectMemberCollection) GoToIndices).AddElement(gti);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(gti, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}
		/// <summary>
		/// Relations take only id, name and offset: no folder and no text flag.
		/// </summary>
		private void LoadRelation(XmlElement element)
		{
			Relation rel = new Relation(this, element.GetAttribute("id"), XmlTools.GetStringAttribute(element, "name", ""), XmlTools.HexToOffset(element.GetAttribute("offset")));
			((ProjectMemberCollection) Relations).AddElement(rel);
			if (element.HasAttribute("metadataOffset")) 
				LoadMetadata(rel, XmlTools.HexToOffset(element.GetAttribute("metadataOffset")));
		}
		/// <summary>
		/// Records the block offset under the member's key before reading, so later metadata reads
		/// and writes reuse the same block.
		/// </summary>
		private void LoadMetadata(ProjectMember member, long offset)
		{
			// Indexer assignment overwrites any offset already recorded for this key.
			_metadataBlockOffsets[member.Key] = offset;
			using (CacheBlockStream str = new CacheBlockStream(this, offset, member.Key, true)) {
				using (BinaryReader reader = new BinaryReader(str)) 
					member.ReadMetadata(reader, false);
			}
		}
		/// <summary>
		/// Project-level metadata uses the fixed key "XX0" and is read into the project's own
		/// dictionary.
		/// </summary>
		private void LoadProjectMetadata(XmlElement element)
		{
			long offset = XmlTools.HexToOffset(element.GetAttribute("offset"));
			_metadataBlockOffsets["XX0"] = offset;
			using (CacheBlockStream str = new CacheBlockStream(this, offset, "XX0", true)) {
				using (BinaryReader reader = new BinaryReader(str)) 
					_metadata.ReadState(reader);
			}
		}
		/// <summary>
		/// Reads one binary folder record at the given offset inside the block, using "XX0" as the
		/// block key like all binary TOC records.
		/// </summary>
		private unsafe void LoadFolder(long blockAddress, long offset)
		{
			// read folder - this one is new in Version 4
			RGX_TocFolder tocFolder;
			ReadTo(blockAddress, offset, &tocFolder, sizeof(RGX_TocFolder), "XX0");
			// Folder keys combine the record's folder type with its key number, and the parent's
			// key is built the same way from ParentKey.
			string key = Tools.CreateFolderKey((ProjectResourceType)tocFolder.FolderType, tocFolder.FolderKey);
			ProjectFolder parent = GetFolder(Tools.CreateFolderKey((ProjectResourceType)tocFolder.FolderType, tocFolder.ParentKey));
			string name; 
			// The name is read from the character data starting at _NameStart up to the first null
			// character.
			name = new string(&tocFolder._NameStart);
			ProjectFolder f = new ProjectFolder(this, parent, key, name);
			AddFolderToTable(f);					
			parent.Add_Impl(f);
		}

		/// <summary>
		/// A record with AggregationLevel 0 is an independent layer placed in the Layer folder
		/// given by ParentKey. Any other level is a sublayer: ParentKey then names a layer, and the
		/// new layer attaches to that layer's OwnerColumn. Binary records always pass false for
		/// text storage.
		/// </summary>
		private unsafe void LoadLayer(long blockAddress, long offset)
		{
			// read layer item
			RGX_TocLayer tocLayer;
			ReadTo(blockAddress, offset, &tocLayer, sizeof(RGX_TocLayer), "XX0");
			string name; 
			name = new string(&tocLayer._NameStart);
			Layer l; 
			if (tocLayer.AggregationLevel == 0) {
				ProjectFolder folder = GetFolder(Tools.CreateFolderKey(ProjectResourceType.Layer, tocLayer.ParentKey));
				l = new Layer(this, tocLayer.Key, name, folder,
					(LayerType)tocLayer.LayerType, tocLayer.Offset, false);
			} else {
				// The parent layer must already be registered, so its record has to be read before
				// this one.
				Layer parent = (Layer) GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, tocLayer.ParentKey));
				l = new Layer(tocLayer.Key, name, parent.OwnerColumn as Column, (LayerType)tocLayer.LayerType, tocLayer.Offset, false, false);
			}
			((ProjectMemberCollection) Layers).AddElement(l);
		}
		private unsafe void LoadLayout(long blockAddress, long offset)
		{
			// read worksheet item
			RGX_TocLayout tocLayout;
			ReadTo(blockAddress, offset, &tocLayout, sizeof(RGX_TocLayout), "XX0");
			string name; 
			name = new string(&tocLayout._NameStart);
			ProjectFolder folder = GetFolder(Tools.CreateFolderKey(ProjectResourceType.Layout, tocLayout.ParentKey));
			Layout l = new Layout(this, tocLayout.Key, name, folder, tocLayout.Offset, false);
			((ProjectMemberCollection) Layouts).AddElement(l);
		}
		private unsafe void LoadSlideShow(long blockAddress, long offset)
		{
			// read slide show item
			RGX_TocSlideShow slideShow;
			ReadTo(blockAddress, offset, &slideShow, sizeof(RGX_TocSlideShow), "XX0");
			string name; 
			name = new string(&slideShow._NameStart);
			SlideShow s = new SlideShow(this, slideShow.Key, name, null, slideShow.Offset, false);
			((ProjectMemberCollection) SlideShows).AddElement(s);
		}

		private unsafe void LoadGeocoder(long blockAddress, long offset)
		{
			// read geocoder item
			RGX_TocGeocoder geocoder;
			ReadTo(blockAddress, offset, &geocoder, sizeof(RGX_TocGeocoder), "XX0");
			string name; 
			name = new string(&geocoder._NameStart);
			Geocoder.Geocoder ge = new Geocoder.Geocoder(this, geocoder.Key, name, null, geocoder.Offset, false);
			((ProjectMemberCollection) Geocoders).AddElement(ge);
		}

		/// <summary>
		/// RoutingIndex takes a string key, so the numeric record key is first turned into a
		/// resource key.
		/// </summary>
		private unsafe void LoadRoutingIndex(long blockAddress, long offset)
		{
			// read router data item
			RGX_TocRoutingIndex ri;
			ReadTo(blockAddress, offset, &ri, sizeof(RGX_TocRoutingIndex), "XX0");
			string name; 
			name = new string(&ri._NameStart);
			RoutingIndex rr = new RoutingIndex(this, Tools.CreateResourceKey(ProjectResourceType.RoutingIndex, ri.Key), name, null, 
				ri.Offset, false);
			((ProjectMemberCollection) RoutingIndices).AddElement(rr);
		}
		private unsafe void LoadGoToIndex(long blockAddress, long offset)
		{
			// read go-to index item
			RGX_TocGoToIndex gti;
			ReadTo(blockAddress, offset, &gti, sizeof(RGX_TocGoToIndex), "XX0");
			string name; 
			name = new string(&gti._NameStart);
			GoToIndex gg = new GoToIndex(this, gti.Key, name, null, gti.Offset, false);
			((ProjectMemberCollection) GoToIndices).AddElement(gg);
		}


		/// <summary>
		/// Reads a metadata record, opens its block under the key "XX" plus the record key, and
		/// passes it to the member whose type and key the record names.
		/// </summary>
		private unsafe void LoadMetadata(long blockAddress, long offset)
		{
			// single enities like a layer just have metadata - just take it
			RGX_TocMetadata tocMetadata;
			ReadTo(blockAddress, offset, &tocMetadata, sizeof(RGX_TocMetadata), "XX0");
			ProjectResourceType refType = (ProjectResourceType)tocMetadata.ReferencedMemberType;
			// The stream is opened before the referenced member is looked up, so it is also
			// created for types not handled below.
			using (CacheBlockStream str = new CacheBlockStream(this, tocMetadata.Offset, "XX" + tocMetadata.Key, true)) {
				using (BinaryReader reader = new BinaryReader(str)) {
				switch (refType) {
				case ProjectResourceType.Layer: {
												 	Layer l = (Layer) GetLayer(Tools.CreateResourceKey(ProjectResourceType.Layer, tocMetadata.Key));
												 	if (l != null) {
					// The offset is recorded only when the member exists, so metadata for a member
					// that was not loaded is dropped; the other member cases follow the same
					// pattern.
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.Layer, tocMetadata.Key)] = tocMetadata.Offset;
														l.ReadMetadata(reader, false);
													}
													break;}
				case ProjectResourceType.Layout: {
													Layout l = (Layout) GetLayout(Tools.CreateResourceKey(ProjectResourceType.Layout, tocMetadata.Key));
													if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.Layout, tocMetadata.Key)] = tocMetadata.Offset;
														l.ReadMetadata(reader, false);
													}
													break;}
				case ProjectResourceType.Resource: {
													EmbeddedResource l = (EmbeddedResource) GetResource(Tools.CreateResourceKey(ProjectResourceType.Resource, tocMetadata.Key));
													if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.Resource, tocMetadata.Key)] = tocMetadata.Offset;
														l.ReadMetadata(reader, false);
													}
													break;}
				case ProjectResourceType.SlideShow: {
													SlideShow l = (SlideShow) GetSlideShow(Tools.CreateResourceKey(ProjectResourceType.SlideShow, tocMetadata.Key));
													if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.SlideShow, tocMetadata.Key)] = tocMetadata.Offset;
														l.ReadMetadata(reader, false);
													}
													break;}
				case ProjectResourceType.Geocoder : {
				                     				Geocoder.Geocoder l = (Geocoder.Geocoder) Geocoders.GetByKey(Tools.CreateResourceKey(ProjectResourceType.Geocoder, tocMetadata.Key));
				                     				if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.Geocoder, tocMetadata.Key)] = tocMetadata.Offset;
				                     					l.ReadMetadata(reader, false);
					                     			}
															break;}
				case ProjectResourceType.GoToIndex : {
	                    							GoToIndex l = (GoToIndex) GoToIndices.GetByKey(Tools.CreateResourceKey(ProjectResourceType.GoToIndex, tocMetadata.Key));
				                     				if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.GoToIndex, tocMetadata.Key)] = tocMetadata.Offset;
				                     					l.ReadMetadata(reader, false);
					                     			}
													break;}
				case ProjectResourceType.RoutingIndex : {
				                     				RoutingIndex l = (RoutingIndex) RoutingIndices.GetByKey(Tools.CreateResourceKey(ProjectResourceType.RoutingIndex, tocMetadata.Key));
				                     				if (l != null) {
					_metadataBlockOffsets[Tools.CreateResourceKey(ProjectResourceType.RoutingIndex, tocMetadata.Key)] = tocMetadata.Offset;
				                     					l.ReadMetadata(reader, false);
					                     				}
													break;}
				// Project metadata always goes under "XX0", whatever key the record carries.
				case ProjectResourceType.Project : {
														_metadataBlockOffsets["XX0"] = tocMetadata.Offset;
														_metadata.ReadState(reader);
														break;}
				}
				}
			}
		}


		#endregion
		
		#region metadata
		/// <summary>
		/// Returns null when no block is recorded for the key; otherwise the caller owns the
		/// returned reader and the stream beneath it.
		/// </summary>
		internal BinaryReader GetMetadataReader(string key)
		{
			if (_metadataBlockOffsets.ContainsKey(key)) {
				long blockAddress = _metadataBlockOffsets[key];
				CacheBlockStream str = new CacheBlockStream(this, blockAddress, key, true);
				return new BinaryReader(str);
			}
			return null;
		}
		/// <summary>
		/// Returns a writer over a block with room for minSize bytes plus a block header, creating
		/// or enlarging the block as needed. The table of contents is saved whenever the recorded
		/// offset changes, so the stored offset keeps pointing at the live block.
		/// </summary>
		internal unsafe BinaryWriter GetMetadataWriter(string key, int minSize)
		{
			if (_metadataBlockOffsets.ContainsKey(key)) {
				long blockAddress = _metadataBlockOffsets[key];
				long blockSize = GetBlockSize(blockAddress);
				// For example, with minSize 200, a block whose size is less than 200 plus the
				// header size is reallocated.
				if (minSize + sizeof(RGX_BlockHeader) > blockSize) {
					// realloc - size 
					long newAddress = ReallocateBlock(blockAddress, minSize + sizeof(RGX_BlockHeader), true);
					 // If reallocation kept the block at the same address, the recorded offset is
					 // still valid and no TOC save is needed.
					 if (blockAddress != newAddress) {
					 	blockAddress = newAddress;
						_metadataBlockOffsets[key] = newAddress;
						SaveTOC();
					 }
				}
				CacheBlockStream str = new CacheBlockStream(this, blockAddress, key, false);
				return new BinaryWriter(str);
			} else {
				// A key seen for the first time gets a new block tagged with its integer key, and
				// the new offset is saved at once.
				long blockAddress = AllocateBlock(Tools.GetIntKey(key), minSize + sizeof(RGX_BlockHeader));
				_metadataBlockOffsets[key] = blockAddress;
				SaveTOC();
				CacheBlockStream str = new CacheBlockStream(this, blockAddress, key, false);
				return new BinaryWriter(str);
			}
		}
		/// <summary>
		/// Frees the key's block, forgets its offset and saves the table of contents; a key with no
		/// block is a no-op.
		/// </summary>
		internal void ClearMetadata(string key)
		{
			// ReadOnly is evaluated only while closing, and the project is left untouched in that
			// case.
			if (_closing && ReadOnly) return; // sometimes called by projectmember dispose before project file is closed - in that case do not set toc!
			if (! _metadataBlockOffsets.ContainsKey(key)) return;
			long blockAddress = _metadataBlockOffsets[key];
			DeallocateBlock(blockAddress);
			_metadataBlockOffsets.Remove(key);
			SaveTOC();
		}
		
		#endregion
		
		#region resources
		/// <summary>
		/// Reads a binary resource record: a 65-byte external key in the system's default encoding,
		/// a 16-byte hash, the data length and an exclusive flag.
		/// </summary>
		private unsafe void LoadResource(long blockAddress, long offset)
		{
			// read TOC resource
			RGX_TocResource tocResource;
			ReadTo(blockAddress, offset, &tocResource, sizeof(RGX_TocResource), "XX0");
			string externalKey; 
			// The bytes are decoded in full, so the text is cut at the first null character, and a
			// key using all 65 bytes is kept whole.
			externalKey = new string((sbyte*)&tocResource._ExternalKeyStart, 0, 65, Encoding.Default);
			// cut at first \0
			int pos = externalKey.IndexOf('\0');
			if (pos >= 0) 
				externalKey = externalKey.Substring(0, pos);
			// The hash bytes are copied out of the struct into a managed array one at a time.
			byte[] hash = new byte[16];
			byte * pp = &tocResource._HashStart;
			for (int i = 0; i < 16; i++)
				hash[i] = pp[i];
			// Any nonzero Exclusive value marks the resource as exclusive.
			EmbeddedResource resource = new EmbeddedResource(this, tocResource.Key, externalKey, 
				tocResource.Offset, hash, tocResource.DataLength, !(tocResource.Exclusive == 0));
			((ProjectMemberCollection) Resources).AddElement(resource);
		}
		#endregion
		
		#region Save TOC
		
		/// <summary>
		/// Saves the table of contents of the project.
		/// </summary>
		public void SaveTOC()
		{
			// While closing, a read-only project returns before any writing; because ReadOnly
			// throws once _closed is set, a call after closing throws instead of returning.
			if (_closing && ReadOnly) 
				return;
			// The writer lock waits indefinitely and is released in the finally block even if
			// SaveTOC_Impl throws.
			_lock.AcquireWriterLock(-1);
			try {
				SaveTOC_Impl();
			} finally {
				_lock.ReleaseWriterLock();
			}
		}
		#endregion
	}
}
