using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
	{
		/// <summary>
		/// Import a template file back into the project
		/// </summary>
		/// <param name="file">The template file.</param>
		/// <param name="OuterProgress">Progress callback interface</param>
		/// <param name="targetFolder">Target folder for the imported layers.</param>
		/// <returns>The list of imported layers.</returns>
		public ILayer[] ImportTemplate(ITemplateFile file, Progress OuterProgress, IProjectFolder targetFolder)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// A non-null folder whose key resolves to the layer resource type is required; a
			// layout folder or null is rejected.
			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layer)
				throw new ArgumentException("Err_LayerFolderNeeded");

			// The cast requires the concrete TemplateFile type; any other ITemplateFile
			// implementation throws InvalidCastException here.
			TemplateFile file2 = (TemplateFile)file;

			ILayer[] layers = file2.Filter.Import(_backend, this, file2.FullFileName, OuterProgress, targetFolder);
			return (layers);
		}

		/// <summary>
		/// Import a template file back into the project
		/// </summary>
		/// <param name="filename">File name of the template file.</param>
		/// <param name="OuterProgress">Progress callback interface</param>
		/// <param name="targetFolder">Target folder for the imported layers.</param>
		/// <returns>The list of imported layers.</returns>
		public ILayer[] ImportTemplate(String filename, Progress OuterProgress, IProjectFolder targetFolder)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layer)
				throw new ArgumentException("Err_LayerFolderNeeded");

			foreach (IImportFilter item in _backend.ImportFilters)
			{
				// Filters are tried in the order of _backend.ImportFilters and the first one that
				// accepts the file name wins, so earlier filters take precedence.
				if (item.CanImport(filename))
				{
					ILayer[] layers = item.Import(Backend, this, filename, OuterProgress, targetFolder);
					return (layers);
				}
			}

			throw new FormatException("Err_TemplateFormat");
		}

		/// <summary>
		/// Import a template file back into the project
		/// </summary>
		/// <param name="stream">Stream holding the template data.</param>
		/// <param name="OuterProgress">Progress callback interface</param>
		/// <param name="targetFolder">Target folder for the imported layers.</param>
		/// <returns>The list of imported layers.</returns>
		public ILayer[] ImportTemplate(System.IO.Stream stream, Progress OuterProgress, IProjectFolder targetFolder)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layer)
				throw new ArgumentException("Err_LayerFolderNeeded");

			foreach (IImportFilter item in _backend.ImportFilters)
			{
				if (item.SupportsStreams)
				{
					// Filters that cannot read streams are never asked; if none of the rest
					// accepts the data, a FormatException is thrown after the loop.
					long pos = stream.Position;

					if (item.CanImport(stream))
					{
						// CanImport may read ahead, so the position is restored before Import;
						// Import must see the stream exactly where the caller left it.
						stream.Position = pos;
						ILayer[] layers = item.Import(Backend, this, stream, OuterProgress, targetFolder);
						return (layers);
					}
					
					// Restored again on rejection so the next filter probes from the same start.
					// This requires a seekable stream; a forward-only stream fails on the Position
					// getter.
					stream.Position = pos;
				}
			}

			throw new FormatException("Err_TemplateFormat");
		}

		/// <summary>
		/// Imports a layout from a stream.
		/// </summary>
		/// <param name="stream">The stream to the data source.</param>
		/// <param name="outerProgress">The progress callback.</param>
		/// <param name="targetFolder">The target folder.</param>
		/// <param name="importedLayers">An array of layers that were used by the layout.</param>
		/// <returns></returns>
		public ILayout ImportLayout(Stream stream, Progress outerProgress, IProjectFolder targetFolder, out ILayer[] importedLayers)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layout)
				throw new ArgumentException("Err_LayoutFolderNeeded");
			
			return Layout.LoadFromStream(stream, outerProgress, targetFolder, this, true, true, out importedLayers);
		}

		/// <summary>
		/// Imports a layout template from a file as a virtual layout.
		/// </summary>
		/// <param name="filename">The file name of the layout template.</param>
		/// <returns></returns>
		public ILayout ImportLayoutTemplate(string filename)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// The writer lock is held across the file read so that _virtualLayouts is only changed
			// under exclusive access.
			_lock.AcquireWriterLock(-1);
			try
			{
				using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					ILayer[] importedLayers;

					// With no progress callback and no target folder the layout is loaded in
					// memory only; it is kept in _virtualLayouts rather than the TOC until
					// ConvertToRealLayout is called.
					Layout temp = Layout.LoadFromStream(stream, 
						null, 
						null, 
						this, 
						false, 
						false, 
						out importedLayers);

					// A virtual layout belongs to no folder, so any folder set during loading is
					// cleared.
					temp.Folder = null;
					_virtualLayouts.Add(temp);
					return temp;
				}
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Creates a new layout without storing a representation inside the database.
		/// </summary>
		/// <param name="size">The size of the layout.</param>
		/// <param name="headerMargin">The header margin.</param>
		/// <param name="footerMargin">The footer margin.</param>
		/// <returns></returns>
		public ILayout CreateVirtualLayout(Size size, int headerMargin, int footerMargin)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				// A member key is still consumed, so a later conversion to a real layout keeps a
				// unique key. The name is empty and there is no folder.
				Layout result = new Layout(this, CreateMemberKey(), "", null, size, false, headerMargin, footerMargin);
				_virtualLayouts.Add(result);
				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Removes a virtual layout.
		/// </summary>
		/// <param name="layout"></param>
		internal void RemoveVirtualLayout(Layout layout)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				_virtualLayouts.Remove(layout);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Converts a virtual layout into a member of the project.
		/// </summary>
		/// <param name="layout"></param>
		internal void ConvertToRealLayout(Layout layout)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				// A layout that is not virtual (already converted or never registered) is silently
				// ignored, so the call is idempotent.
				if (!_virtualLayouts.Contains(layout))
					return;

				_virtualLayouts.Remove(layout);

				// AddMember takes the writer lock again; this relies on the reader/writer lock
				// allowing the owning thread to re-acquire the writer lock.
				AddMember(layout);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Adds layer, slideshow or layout
		/// </summary>
		/// <param name="pm"></param>
		internal void AddMember(ProjectMember pm)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				// MemberType is cast to an index into _memberCollections, so it must line up with
				// the collection order used everywhere else.
				_memberCollections[(int)pm.MemberType].AddElement(pm);
				
				// The TOC is saved while the lock is still held, so what is persisted matches the
				// collection contents.
				SaveTOC_Impl();
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Removes layer, slideshow or layout
		/// </summary>
		/// <param name="pm"></param>
		internal void RemoveMember(ProjectMember pm)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				// Unlike AddMember, the TOC is not saved here; the caller has to persist it if
				// needed.
				_memberCollections[(int)pm.MemberType].RemoveElement(pm.Key);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Delete an embedded resource within the database.
		/// </summary>
		/// <param name="key"></param>
		public void DeleteMember(String key)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			// During closing, deleting from a read-only project is a silent no-op rather than an
			// error.
			if (_closing && ReadOnly)
				return;

			_lock.AcquireWriterLock(-1);
			try
			{
				ProjectMember item = this[key] as ProjectMember;
				if (item == null)
					throw new ArgumentException("Err_MemberKeyNotFound");

				// Members with open instances cannot be deleted. The check runs before any event
				// or state change, so a refusal leaves everything untouched.
				if (item.OpenInstances > 0)
					throw new InvalidOperationException("Err_DeleteOpen");

				// The false flag announces the change before it happens; the matching true event
				// fires after the lock is released.
				EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, key);

				// Marked as deleting before the TOC is saved, so the saved TOC already reflects
				// the pending deletion.
				item.MarkAsDeleting(true);

				// First, save the TOC
				SaveTOC_Impl();

				// For a layer owned through a member column, the owning layer is told to remove it
				// and the data delegation is kept, so DeleteData and Dispose are called with
				// false.
				bool deleteDataDelegation = true;
				// If it is an owner layer, remove the dependencies
				if (item is Layer && ((Layer)item).MemberLayer != null)
				{
					// Check whether the owner layer is visible
					if (item.IsOpen)
						throw new InvalidOperationException("Err_DeleteOpen");

					// The as-cast gives null if MemberColumn is not a Column, and the next line
					// would then throw.
					Column memberColumn = ((Layer)item).MemberColumn as Column;
					// Out of the layer list first: DeleteOwnerLayer deletes this layer's data, and
					// its commit saves a closed member layer with the table of contents.
					_memberCollections[(int)ProjectResourceType.Layer].RemoveElement(key);
					memberColumn.Layer.DeleteOwnerLayer(memberColumn);
					deleteDataDelegation = false;
				}

				// The collection index comes from the key itself rather than from item.MemberType.
				ProjectResourceType type = Tools.GetResourceTypeOfKey(key);
				
				// Now, delete data sources
				try
				{
					// Failures while deleting data are swallowed so the TOC entry is still
					// removed; leftover data may remain.
					item.DeleteData(deleteDataDelegation);
				}
				catch { }

				// Now remove the reference from the TOC
				_memberCollections[(int)type].RemoveElement(key);

				// Close the item in the database, leaving enough state to restore it in case something goes wrong
				try
				{
					// Dispose failures are swallowed as well; the member is already gone from the
					// TOC at this point.
					item.Dispose(deleteDataDelegation);
				}
				catch { }
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			// Notifications run outside the lock, so listeners can call back into the project
			// without contending with this thread's writer lock.
			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, key);

			// The change notification is wrapped in a generic commit begin (false) and end (true)
			// pair.
			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Info, false, new object[] { key });
			Backend.FireGenericCommitEvent(true);
		}

		/// <summary>
		/// Returns the resource identified by internalKey.
		/// </summary>
		/// <param name="internalKey"></param>
		public IEmbeddedResource GetResource(String internalKey)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireReaderLock(-1);
			try
			{
				// Members that do not implement the requested interface give null rather than
				// throwing; the same holds for the other typed getters.
				return this[internalKey] as IEmbeddedResource; // IProjectMember yields null
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Returns the slide show identified by internalKey.
		/// </summary>
		/// <param name="internalKey"></param>
		public ISlideShow GetSlideShow(String internalKey)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireReaderLock(-1);
			try
			{
				return this[internalKey] as ISlideShow; // IProjectMember yields null
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Returns the relation identified by internalKey.
		/// </summary>
		/// <param name="internalKey"></param>
		public IRelation GetRelation(String internalKey)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireReaderLock(-1);
			try
			{
				return this[internalKey] as IRelation; // IProjectMember yields null
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public IProjectMemberCollection SlideShows
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					// The lock only guards the lookup; the returned collection is used by callers
					// after the reader lock is released.
					return _memberCollections[(int)ProjectResourceType.SlideShow] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}
		public IProjectMemberCollection Layouts 
		{ 
			get 
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.Layout] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			} 
		}

		public IProjectMemberCollection Geocoders
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.Geocoder] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}
		public IProjectMemberCollection IPGeocoders
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.IPGeocoder] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}
		public IProjectMemberCollection GoToIndices
		{ 
			get 
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.GoToIndex] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}
		public IProjectMemberCollection RoutingIndices	
		{ 
			get 
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.RoutingIndexNew] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}

		public IProjectMemberCollection RouteCouplingIndices
		{ 
			get 
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.RouteCoupling] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}

		public IProjectMemberCollection Relations
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				_lock.AcquireReaderLock(-1);
				try
				{
					return _memberCollections[(int)ProjectResourceType.Relation] as IProjectMemberCollection;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}
		}

		/// <summary>
		/// Gets a list of virtual layouts.
		/// </summary>
		internal List<Layout> VirtualLayouts
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// The live list is returned without a lock, so callers see and can change it
				// directly.
				return _virtualLayouts;
			}
		}

		/// <summary>
		/// Gets all layouts (including virtual ones)
		/// </summary>
		internal IEnumerable<Layout> AllLayouts
		{
			get
			{
				if (_closed)
					throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

				// This is an iterator, so the _closed check runs on the first MoveNext, not when
				// the property is read. The casts assume that every entry in Layouts is a Layout.
				foreach (Layout l in Layouts)
					yield return l;
				foreach (Layout l in VirtualLayouts)
					yield return l;
			}
		}

		#region Layer creation

		/// <summary>
		/// Creates a new empty layer.
		/// </summary>
		/// <param name="friendlyName">Friendly name for the layer.</param>
		/// <param name="type">Layer type.</param>
		/// <param name="targetFolder">Project folder where the layer will be stored in (not yet inserted into the TOC).</param>
		/// <param name="segmented">Whether the layer is segmented.</param>
		/// <returns></returns>
		public ILayer CreateEmptyLayer(String friendlyName, LayerType type, IProjectFolder targetFolder, bool segmented)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layer)
				throw new ArgumentException("Err_LayerFolderNeeded");

			_lock.AcquireWriterLock(-1);
			Layer result;
			try
			{
				// Key
				int key = CreateMemberKey();
				// The false event is raised before the layer exists, using the key it will
				// receive.
				EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Layer, key));

				// Create layer (do not reserve space within the data block)
				result = Layer.CreateLayer(this, type, friendlyName, (ProjectFolder)targetFolder, false, key, segmented, 0);

				// Annotation layers get no default renderers. Renderer kinds 1 and 2 are used as
				// the default and label renderer respectively.
				if (type != LayerType.AnnotationLayer && result.DefaultRenderer == null)
					result.DefaultRenderer = RendererFactory.CreateRenderer(1, result);

				if (type != LayerType.AnnotationLayer && result.DefaultLabelRenderer == null)
					result.DefaultLabelRenderer = RendererFactory.CreateRenderer(2, result);

				((ProjectMemberCollection)Layers).AddElement(result);

				// Flush TOC
				SaveTOC_Impl();
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, result.Key);

			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Info, false, new object[] { result.Key });
			Backend.FireGenericCommitEvent(true);

			return result;
		}

		/// <summary>
		/// Creates a new empty layer with a view on it.
		/// </summary>
		/// <param name="friendlyName">Friendly name for the layer.</param>
		/// <param name="type">Layer type.</param>
		/// <param name="targetFolder">Project folder where the layer will be stored in (not yet inserted into the TOC).</param>
		/// <returns></returns>
		public ILayer CreateLayer(String friendlyName, LayerType type, IProjectFolder targetFolder)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layer)
				throw new ArgumentException("Err_LayerFolderNeeded");

			_lock.AcquireWriterLock(-1);
			Layer result;
			try
			{
				// Key
				int key = CreateMemberKey();
				EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Layer, key));

				// Create layer (no need to reserve space within the data block)
				result = Layer.CreateLayer(this, type, friendlyName, (ProjectFolder)targetFolder, true, key, false, 0);

				if (type != LayerType.AnnotationLayer && result.DefaultRenderer == null)
					result.DefaultRenderer = RendererFactory.CreateRenderer(1, result);

				if (type != LayerType.AnnotationLayer)
				{
					// working rendering
					ILayerRenderer renderer = CreateLayerRenderer(2, result);
					Column column = (Column)result.IDColumn;
					renderer.SetParameter("COLUMNS", new int[] { column.ColumnID });
					renderer.SetParameter("VISIBILITY", -3, LabelVisibility.Regular);
					result.DefaultLabelRenderer = renderer;

					// working quickinfo
					QuickinfoLine[] quickinfo = new QuickinfoLine[1];
					quickinfo[0].ColumnID = column.ColumnID;
					quickinfo[0].Prefix = column.Name + ": ";
					quickinfo[0].Suffix = null;
					result.DefaultQuickinfo = quickinfo;

					// The layer is saved before the undo stack is cleared, so this default setup
					// becomes the baseline and cannot be undone.
					result.Save();
					result.ClearUndoStack();
				}

				((ProjectMemberCollection)Layers).AddElement(result);

				// Flush TOC
				SaveTOC_Impl();
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, result.Key);

			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Info, false, new object[] { result.Key });
			Backend.FireGenericCommitEvent(true);

			return result;
		}

		#endregion

		#region Internal import

		/// <summary>
		/// Imports a block from a stream and allocates space for it.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="key"></param>
		/// <param name="xml"></param>
		/// <returns>The new block offset relative to SQL Server's VarBinary data type.</returns>
		internal long ImportBlock(Stream source, int key, bool xml)
		{
			return ImportBlock(source, 1, 0, key, xml);
		}

		/// <summary>
		/// Imports a block from a stream and allocates space for it.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="blockAlign"></param>
		/// <param name="negativeOffset"></param>
		/// <param name="key"></param>
		/// <returns>The new block offset relative to SQL Server's VarBinary data type.</returns>
		internal unsafe long ImportBlock(Stream source, int blockAlign, int negativeOffset, int key, bool xml)
		{
			byte[] length = new byte[8];
			Backend.ReadComplete(source, length, 0, 8);
			long size = BitConverter.ToInt64(length, 0);

			// A stored length of zero or less marks an absent block; -1 is returned and nothing is
			// allocated.
			if (size <= 0) return -1;

			long newOffset = AllocateBlock(key, size, blockAlign, negativeOffset);
			// The byte count copied is the declared size minus the block header, so the 8-byte
			// length counts the header too. For example, size 1000 gives 1000 -
			// sizeof(RGX_BlockHeader) bytes.
			BlockImport(source, newOffset, size - sizeof(RGX_BlockHeader), "XX" + key, xml);

			return newOffset;
		}

		/// <summary>
		/// Skips a block without importing it.
		/// </summary>
		/// <param name="source"></param>
		internal void SkipImportBlock(Stream source)
		{
			byte[] length = new byte[8];
			Backend.ReadComplete(source, length, 0, 8);
			// As in ImportBlock, the stored length counts the block header, which is not in the
			// stream.
			long size = BitConverter.ToInt64(length, 0) - System.Runtime.InteropServices.Marshal.SizeOf(typeof(RGX_BlockHeader));

			byte[] temp = new byte[65536];
			while (size > 0)
			{
				// Each read is capped at 64 KiB. The loop stops early on end of stream, so a
				// truncated block is skipped without an error.
				int bytesRead = source.Read(temp, 0, (int)Math.Min(temp.Length, size));
				if (bytesRead <= 0)
					break;
				size -= bytesRead;
			}
		}

		/// <summary>
		/// Imports a data block from an XML data source.
		/// </summary>
		/// <param name="parentElement"></param>
		/// <param name="blockType"></param>
		/// <param name="pathQueue"></param>
		/// <param name="source"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		internal long ImportXmlDataBlock(System.Xml.XmlElement parentElement, string blockType, Queue<System.Xml.XPath.XPathNavigator> pathQueue, Stream source, string key)
		{
			return ImportXmlDataBlock(parentElement, blockType, pathQueue, source, 1, 0, key);
		}

		/// <summary>
		/// Imports a data block from an XML data source.
		/// </summary>
		/// <param name="parentElement"></param>
		/// <param name="blockType"></param>
		/// <param name="pathQueue"></param>
		/// <param name="source"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		internal long ImportXmlDataBlock(System.Xml.XmlElement parentElement, string blockType, Queue<System.Xml.XPath.XPathNavigator> pathQueue, Stream source, int blockAlign, int negativeOffset, string key)
		{
			// blockType is inserted into the XPath without escaping, so it must not contain double
			// quotes.
			System.Xml.XmlElement dataBlockElement = (System.Xml.XmlElement)parentElement.SelectSingleNode("dataBlock[@type=\"" + blockType + "\"]");
			if (dataBlockElement == null)
				return -1;

			long templateOffset = XmlTools.HexToOffset(dataBlockElement.GetAttribute("offset"));
			// A negative offset is passed straight back to the caller as the "no block" result.
			if (templateOffset < 0)
				return templateOffset;
			
			System.Xml.XPath.XPathNavigator dataBlockNavigator = dataBlockElement.CreateNavigator();
			// Binary blocks sit in the stream in queue order. Every queued block before this
			// element is read and thrown away, so the stream ends up positioned at this element's
			// block.
			while (pathQueue.Count > 0 && !dataBlockNavigator.IsSamePosition(pathQueue.Peek()))
			{
				pathQueue.Dequeue();
				SkipImportBlock(source);
			}
			// This element's own queue entry is removed, so the next lookup starts after it.
			if (pathQueue.Count > 0)
				pathQueue.Dequeue();

			return ImportBlock(source, blockAlign, negativeOffset, Tools.GetIntKey(key), false);
		}
		#endregion

		#region Internal TOC maintenance

		internal Layer AddLayer(
			String friendlyName, LayerType type, int key, long blockOffset, IProjectFolder targetFolder,
			Stream stream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, 
			bool inXml, Stack<Column> ownerCols)
		{
			// Add TOC entry first
			Layer layer = new Layer(this, key, friendlyName, (ProjectFolder)targetFolder, type, blockOffset, inXml);
			// Import is finished before the lock is taken, so that long-running work does not
			// block other readers and writers.
			layer.FinishImport(stream, keyRewriteTable, progressCallback, ownerCols);

			_lock.AcquireWriterLock(-1);
			try
			{
				((ProjectMemberCollection)Layers).AddElement(layer);
				SaveTOC_Impl();
				// The layer is saved inside the lock after the TOC. The member-column overload
				// does not call layer.Save here.
				layer.Save();
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			return layer;
		}

		internal Layer AddLayer(
			String friendlyName, LayerType type, int key, long blockOffset, Column memberColumn,
			Stream stream, Dictionary<int, int> keyRewriteTable, ProgressUpdateCallback progressCallback, 
			bool inXml, Stack<Column> ownerCols)
		{
			// Add TOC entry first
			Layer layer = new Layer(key, friendlyName, memberColumn, type, blockOffset, inXml, false);
			layer.FinishImport(stream, keyRewriteTable, progressCallback, ownerCols);

			_lock.AcquireWriterLock(-1);
			try
			{
				((ProjectMemberCollection)Layers).AddElement(layer);
				SaveTOC_Impl();
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			return layer;
		}

		#endregion

		#region Database access

		/// <summary>
		/// Returns an instance of a layer, identified by its internal key.
		/// </summary>
		/// <param name="internalKey"></param>
		public ILayer GetLayer(String internalKey)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireReaderLock(-1);
			try
			{
				return this[internalKey] as ILayer; // IProjectMember yields null
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public ILayout CreateLayout(String friendlyName, Size size, IProjectFolder targetFolder, int headerMargin, int footerMargin)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			if (targetFolder == null || Tools.GetResourceTypeOfFolderKey(targetFolder.Key) != ProjectResourceType.Layout)
				throw new ArgumentException("Err_LayoutFolderNeeded");

			_lock.AcquireWriterLock(-1);
			Layout result;
			try
			{
				// Key
				int key = CreateMemberKey();
				EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.Layout, key));

				// Create layout
				result = new Layout(this, key, friendlyName, (ProjectFolder)targetFolder, size, false, headerMargin, footerMargin);
				((ProjectMemberCollection)Layouts).AddElement(result);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, result.Key);

			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Info, false, new object[] { result.Key });
			Backend.FireGenericCommitEvent(true);

			return result;
		}

		public ISlideShow CreateSlideShow(String friendlyName)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			SlideShow result;
			try
			{
				// Key
				int key = CreateMemberKey();
				// Like the other creators, this fires false before creation.
				EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, false, Tools.CreateResourceKey(ProjectResourceType.SlideShow, key));

				// Create slide show
				result = new SlideShow(this, key, friendlyName, null);
				((ProjectMemberCollection)SlideShows).AddElement(result);
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, result.Key);

			Backend.FireGenericCommitEvent(false);
			FireChanged(ProjectChangeTypes.Info, false, new object[] { result.Key });
			Backend.FireGenericCommitEvent(true);

			return result;
		}

		public IGeocoder CreateGeocoder(String friendlyName, ILayer[] layers, ILayer cityLayer, string countryCode, string dbfPath, out int matches, out int mismatches)
		{
			return CreateGeocoder(friendlyName, layers, cityLayer, countryCode, DbfGeocodeEnumerator.EnumerateAll(dbfPath), out matches, out mismatches);
		}

		public IGeocoder CreateGeocoder(String friendlyName, ILayer[] layers, ILayer cityLayer, string countryCode, IEnumerable<GeocoderSourceItem> dataSource, out int matches, out int mismatches)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				// Non-Layer entries become null through the as-cast; a null layers array throws
				// NullReferenceException.
				Layer[] Layers = new Layer[layers.Length];
				for (int i = 0; i < layers.Length; i++)
					Layers[i] = layers[i] as Layer;

				GeoMarketing.Backend.Geocoder.Geocoder result = GeoMarketing.Backend.Geocoder.Geocoder.Create(
					friendlyName,
					Layers,
					countryCode,
					cityLayer as Layer,
					dataSource,
					out matches,
					out mismatches
				);
				((ProjectMemberCollection)Geocoders).AddElement(result);

				// work around Interfaces.Geocoder missing features by saving geocoder explicitly
				result.Save();

				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		public IIPGeocoder CreateIPGeocoder(string friendlyName, string v4Path, string v6Path)
		{
			// A null or empty path passes null for that address family.
			return CreateIPGeocoder(friendlyName, string.IsNullOrEmpty(v4Path) ? null : IPDataEnumerator.EnumerateIPv4Source(v4Path), string.IsNullOrEmpty(v6Path) ? null : IPDataEnumerator.EnumerateIPv6Source(v6Path));
		}

		public IIPGeocoder CreateIPGeocoder(string friendlyName, IEnumerable<IPRange> v4Data, IEnumerable<IPRange> v6Data)
		{
			if (_closed)
				throw new ObjectDisposedException(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			_lock.AcquireWriterLock(-1);
			try
			{
				IPGeocoder result = IPGeocoder.Create(friendlyName, this, v4Data, v6Data);
				((ProjectMemberCollection)IPGeocoders).AddElement(result);

				result.Save();

				SaveTOC_Impl();

				return result;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		#endregion
	}
}
