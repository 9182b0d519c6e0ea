using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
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
	/// A layout (worksheet) of a project: a list of sections, each with pages and a master page
	/// holding the layout elements, and the Z order of the elements across all pages. The layout
	/// is stored as one XML block ("layout" with its sections and Z order); the elements keep
	/// their own data blocks. All access runs in transactions of the project with the read and
	/// write locks of the layout; changes are undone through mementos.
	/// </summary>
	public partial class Layout : ProjectMember, ILayout
	{
		#region fields
		private List<Section> _sections = new List<Section>();
		/// <summary>
		/// Keys of the elements of the pages (not of master pages, not table parts) from bottom to top.
		/// </summary>
		private List<int> _zValues = new List<int>();
		private int _nextElementKey = 1;
		private int _nextPageKey = 1;
		private List<LayoutElement> _removedElements = new List<LayoutElement>();
		private List<Page> _removedPages = new List<Page>();
		private bool _isTemplate;
		private bool _zoomDirty;
		/// <summary>
		/// Set on the thread while a layout checks its redraw areas: the commits of that check are
		/// checked by no layout again (each would start the checks of all other layouts anew).
		/// </summary>
		[ThreadStatic]
		private static bool _checkingRedraw;
		/// <summary>
		/// Do the data block offsets in the loaded XML point to blocks of this project?
		/// </summary>
		private bool _blockReferencesValid = true;
		#endregion

		#region construction
		/// <summary>
		/// A stored layout; its content is loaded on first use.
		/// </summary>
		public Layout(Project project, int key, string name, ProjectFolder folder, long blockOffset, bool inXml)
			: base(project, Tools.CreateResourceKey(ProjectResourceType.Layout, key), name, folder, blockOffset, inXml)
		{
			_extendedDataCached = false;
			_dirty = false;
			RegisterEvents();
		}

		/// <summary>
		/// A new layout with one section of one page and a master page.
		/// </summary>
		public Layout(Project project, int key, string name, ProjectFolder folder, Size size, bool isTemplate, int headerMargin, int footerMargin)
			: base(project, Tools.CreateResourceKey(ProjectResourceType.Layout, key), name, folder, -1, true)
		{
			_isTemplate = isTemplate;
			_extendedDataCached = true;
			_sections.Add(CreateSection(size, headerMargin, footerMargin));
			_metadata.SetInternal("LayoutCreated", DateTime.Now.ToString("s"));
			_dirty = true;
			RegisterEvents();
		}

		private void RegisterEvents()
		{
			EventHub.Register(HandleMapViewChanged, EventHub.EventType.MapViewChanged);
			EventHub.Register(HandleTransactionCommit, EventHub.EventType.TransactionCommit);
		}

		/// <summary>
		/// After a commit the redraw areas the pages collected are handed to their users. The
		/// check and the redraws it causes commit transactions of their own, whose commits are
		/// not checked again by any layout.
		/// </summary>
		private void HandleTransactionCommit(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			if (!postEvent || _checkingRedraw || !_extendedDataCached || !IsOpen)
				return;
			_checkingRedraw = true;
			try
			{
				List<object> previewKeys = new List<object>();
				foreach (Page page in AllPages)
					page.CheckRedraw(previewKeys, sender);
				if (previewKeys.Count > 0)
					FirePreviewUpdate(previewKeys.ToArray());
			}
			finally
			{
				_checkingRedraw = false;
			}
		}

		private void HandleMapViewChanged(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			Map map = sender as Map;
			if (postEvent && map != null && map.Owner == this)
				_zoomDirty = true;
		}

		/// <summary>
		/// A section with its first page and its master page.
		/// </summary>
		private Section CreateSection(Size size, int headerMargin, int footerMargin)
		{
			Section section = new Section(this, size, headerMargin, footerMargin);
			section.AddPageWithoutTransaction(new Page(CreatePageKey(), this, section));
			section.AddMasterPageWithoutTransaction(new Page(CreatePageKey(), this, section));
			return section;
		}
		#endregion

		#region basic properties
		public override ProjectResourceType MemberType
		{
			get { return ProjectResourceType.Layout; }
		}

		/// <summary>
		/// A layout that was never saved into the project (or a virtual layout).
		/// </summary>
		public bool IsTemporary
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _dataOffset < 0;
			}
		}

		public bool IsTemplate
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				return _isTemplate;
			}
		}

		/// <summary>
		/// Has the content been loaded?
		/// </summary>
		public bool Loaded
		{
			get { return _extendedDataCached; }
		}

		internal bool BlockReferencesValid
		{
			get { return _blockReferencesValid; }
		}

		/// <summary>
		/// Has the view of a map changed since the last save?
		/// </summary>
		public bool ZoomDirty
		{
			get { return _zoomDirty; }
		}

		public void ResetDirty()
		{
			_dirty = false;
			_zoomDirty = false;
		}

		public int ElementCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				return _zValues.Count;
			}
		}

		/// <summary>
		/// The elements of the pages in Z order (bottom first).
		/// </summary>
		public ILayoutElement[] Elements
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				List<ILayoutElement> result = new List<ILayoutElement>(_zValues.Count);
				foreach (int key in _zValues)
				{
					LayoutElement le = FindElement(key);
					if (le != null)
						result.Add(le);
				}
				return result.ToArray();
			}
		}

		/// <summary>
		/// Every element of all pages and master pages, table parts included.
		/// </summary>
		public ILayoutElement[] AllElements
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				List<ILayoutElement> result = new List<ILayoutElement>();
				foreach (Page page in AllPages)
					result.AddRange(page.InternalElements);
				return result.ToArray();
			}
		}

		public int AllElementCount
		{
			get { return AllElements.Length; }
		}

		/// <summary>
		/// The pages of all sections followed by their master pages.
		/// </summary>
		private IEnumerable<Page> AllPages
		{
			get
			{
				foreach (Section section in _sections)
				{
					foreach (IPage page in section.GetPages())
						yield return (Page)page;
					if (section.MasterPage != null)
						yield return (Page)section.MasterPage;
				}
			}
		}

		/// <summary>
		/// The number of pages of all sections.
		/// </summary>
		public int PageCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				int count = 0;
				foreach (Section section in _sections)
					count += section.GetPages().Count;
				return count;
			}
		}

		[Obsolete]
		public Size Size
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				return _sections.Count > 0 ? _sections[0].Size : Size.Empty;
			}
		}
		#endregion

		#region keys
		/// <summary>
		/// A new element key, unique in the layout.
		/// </summary>
		public int CreateElementKey()
		{
			LoadNow();
			return _nextElementKey++;
		}

		/// <summary>
		/// A new page key, unique in the layout.
		/// </summary>
		internal int CreatePageKey()
		{
			return _nextPageKey++;
		}

		/// <summary>
		/// The element with the key on any page or master page, or null.
		/// </summary>
		public LayoutElement FindElement(int key)
		{
			if (_disposed)
				return null;
			LoadNow();
			foreach (Section section in _sections)
			{
				LayoutElement le = section.FindElement(key);
				if (le != null)
					return le;
			}
			return null;
		}

		/// <summary>
		/// The position of the page among the pages of all sections, or -1.
		/// </summary>
		internal int GetPagePosition(Page page)
		{
			if (page == null)
				return -1;
			int position = page.Section.GetPagePosition(page);
			if (position < 0)
				return -1;
			int section = _sections.IndexOf(page.Section);
			for (int i = 0; i < section; i++)
				position += _sections[i].PageCount;
			return position;
		}
		#endregion

		#region Z order
		internal int GetZPosition_Impl(int key)
		{
			return _zValues.IndexOf(key);
		}

		internal bool ContainsZValue_Impl(int key)
		{
			return _zValues.Contains(key);
		}

		/// <summary>
		/// The Z position of the element, read under a read lock.
		/// </summary>
		public int GetElementZPosition(int key)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				LoadNow();
				return _zValues.IndexOf(key);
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

		internal void InsertZValue_Impl(int position, int key, Transaction ta)
		{
			if (ta != null)
				ta.SaveObjectMemento(this);
			if (position < 0)
				position = 0;
			if (position > _zValues.Count)
				position = _zValues.Count;
			_zValues.Insert(position, key);
			EventHub.FireEvent(ta, this, EventHub.EventType.ZOrderChanged, true, key);
		}

		internal void InsertZValueRange_Impl(int position, int[] keys, Transaction ta)
		{
			if (ta != null)
				ta.SaveObjectMemento(this);
			if (position < 0)
				position = 0;
			if (position > _zValues.Count)
				position = _zValues.Count;
			_zValues.InsertRange(position, keys);
			EventHub.FireEvent(ta, this, EventHub.EventType.ZOrderChanged, true);
		}

		internal void AddZValue_Impl(int key, Transaction ta)
		{
			InsertZValue_Impl(_zValues.Count, key, ta);
		}

		internal void RemoveZValue_Impl(int key, Transaction ta)
		{
			int position = _zValues.IndexOf(key);
			if (position >= 0)
				RemoveZValueAt_Impl(position, ta);
		}

		internal void RemoveZValueAt_Impl(int position, Transaction ta)
		{
			if (ta != null)
				ta.SaveObjectMemento(this);
			int key = _zValues[position];
			_zValues.RemoveAt(position);
			EventHub.FireEvent(ta, this, EventHub.EventType.ZOrderChanged, true, key);
		}
		#endregion

		#region removed elements and pages (kept for undo)
		internal void AddRemovedElement(LayoutElement le)
		{
			if (le != null && !_removedElements.Contains(le))
				_removedElements.Add(le);
		}

		internal void RemoveRemovedElement(LayoutElement le)
		{
			_removedElements.Remove(le);
		}

		internal void AddRemovedPage(Page page)
		{
			if (page != null && !_removedPages.Contains(page))
				_removedPages.Add(page);
		}

		internal void RemoveRemovedPage(Page page)
		{
			_removedPages.Remove(page);
		}
		#endregion

		#region sections and pages
		public IPage GetFirstPage()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			return _sections[0].GetFirstPage();
		}

		public IList<ISection> GetSections()
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				LoadNow();
				return new List<ISection>(_sections.ToArray());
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

		public int SectionCount
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
				LoadNow();
				return _sections.Count;
			}
		}

		public ISection InsertSection(int index, Size size, int headerMargin, int footerMargin)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			if (index < 0 || index > _sections.Count)
				throw new ArgumentOutOfRangeException("Err_InvalidSectionIndex");

			Transaction ta = StartAndGetTransaction("TA_InsertSection");
			try
			{
				WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, false);
				ta.SaveObjectMemento(this);
				Section section = CreateSection(size, headerMargin, footerMargin);
				_sections.Insert(index, section);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, true);
				return section;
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
		/// Inserts a copy of the section (size, margins and the master page) at the index.
		/// </summary>
		public ISection InsertSection(int index, ISection prototype)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Section section = (Section)prototype;
			return section.DuplicateTo(this, index, true);
		}

		public void DeleteSection(ISection isection)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			Section section = (Section)isection;
			if (!_sections.Contains(section))
				throw new ArgumentException("Err_SectionNotInLayout");
			if (_sections.Count == 1)
				throw new InvalidOperationException("Err_CantDeleteLastSection");

			Transaction ta = StartAndGetTransaction("TA_DeleteSection");
			try
			{
				WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, false);
				ta.SaveObjectMemento(this);
				// The elements of the pages leave the Z order; the pages are kept for undo.
				foreach (IPage ipage in section.GetPages())
				{
					Page page = (Page)ipage;
					foreach (ILayoutElement le in page.InternalElements)
						RemoveZValue_Impl(le.Key, ta);
					AddRemovedPage(page);
				}
				if (section.MasterPage != null)
					AddRemovedPage((Page)section.MasterPage);
				_sections.Remove(section);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, true);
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

		public int GetSectionPosition(ISection section)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			return _sections.IndexOf((Section)section);
		}

		public void SetSectionPosition(ISection isection, int index)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			LoadNow();
			Section section = (Section)isection;
			int oldIndex = _sections.IndexOf(section);
			if (oldIndex < 0)
				throw new ArgumentException("Err_SectionNotInLayout");
			if (index < 0 || index >= _sections.Count)
				throw new ArgumentOutOfRangeException("Err_InvalidSectionIndex");
			if (index == oldIndex)
				return;

			Transaction ta = StartAndGetTransaction("TA_MoveSection");
			try
			{
				WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, false);
				ta.SaveObjectMemento(this);
				_sections.RemoveAt(oldIndex);
				_sections.Insert(index, section);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, true);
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
		/// Joins the sections into the first of them: the pages of the others move behind its pages.
		/// </summary>
		public void Fusion(ISection[] isections)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			if (isections == null || isections.Length < 2)
				return;
			LoadNow();

			Transaction ta = StartAndGetTransaction("TA_FusionSections");
			try
			{
				WriteLock(ta);
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, false);
				ta.SaveObjectMemento(this);
				Section target = (Section)isections[0];
				for (int i = 1; i < isections.Length; i++)
				{
					Section source = (Section)isections[i];
					foreach (IPage page in source.GetPages())
						((Page)page).MoveTo(target, target.GetPages().Count);
					if (source.MasterPage != null)
						AddRemovedPage((Page)source.MasterPage);
					_sections.Remove(source);
				}
				target.ArrangeElementsInSectionOnPages();
				EventHub.FireEvent(ta, this, EventHub.EventType.SectionsChanged, true);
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
		/// Turns the format of the section (portrait/landscape) and rearranges its elements.
		/// </summary>
		internal void RotateSection(Section section)
		{
			new LayoutRotator(this).Rotate(section);
		}

		/// <summary>
		/// Tells the users that the previews of the pages changed.
		/// </summary>
		internal void FirePreviewUpdate(object[] data)
		{
			FireChanged(LayoutChangeTypes.PreviewChanged, false, data);
		}
		#endregion

		#region references
		internal void CollectReferencingElements(int[] refKeys, List<int> result)
		{
			foreach (Section section in _sections)
				section.CollectReferencingElements(refKeys, result);
		}

		internal void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
		{
			foreach (Section section in _sections)
				section.CollectReferencingElements(mapKey, mapLayerKeys, result);
		}

		/// <summary>
		/// Keys of the elements outside elementKeys that refer to maps among elementKeys.
		/// </summary>
		public int[] GetExternalReferencingKeys(int[] elementKeys)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			Transaction ta = StartAndGetTransaction(null);
			try
			{
				ReadLock(ta);
				LoadNow();
				int[] keys = (int[])elementKeys.Clone();
				Array.Sort(keys);
				List<int> referencing = new List<int>();
				CollectReferencingElements(keys, referencing);
				List<int> result = new List<int>();
				foreach (int key in referencing)
					if (Array.BinarySearch(keys, key) < 0 && !result.Contains(key))
						result.Add(key);
				return result.ToArray();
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
		/// Adds the map layers of this layout's maps that show the layer.
		/// </summary>
		internal void GetReferencingMapLayers(Layer layer, List<MapLayer> list)
		{
			LoadNow();
			foreach (ILayoutElement ile in AllElements)
			{
				if (ile is Map)
					((Map)ile).GetReferencingMapLayers(layer, list);
				else if (ile is GroupElement)
					((GroupElement)ile).GetReferencingMapLayers(layer, list);
			}
		}

		internal void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
			LoadNow();
			foreach (Section section in _sections)
				section.GetUsedResources(usedResourceKeys);
		}
		#endregion
	}
}
