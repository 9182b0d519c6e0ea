using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Represents a layout (a document) of a project: its sections, pages and elements. Wraps the
	/// backend layout; Project.GetResource hands out one instance per key.
	/// </summary>
	public class Layout : ProjectResource
	{
		ILayout _backendLayout;
		List<Section> _Sections = new List<Section>();
		bool _ReArrangeObjectsOnSizeChange = true;

		#region construction and listeners
		internal Layout(Project p, ILayout il, ProjectFolder Folder)
			: base(p, il, Folder)
		{
			_backendLayout = il;
			_backendLayout.Changed += new ChangeEventHandler(Handle_backendLayout_Changed);
			_backendLayout.UndoStackChanged += new UndoEventHandler(Handle_backendLayout_UndoStackChanged);
			_backendLayout.Reverted += new UndoEventHandler(Handle_backendLayout_Reverted);
		}

		void Handle_backendLayout_Changed(object sender, int changes, bool causedByYou, object[] data)
		{
			LayoutChangeTypes types = (LayoutChangeTypes)changes;
			// a closed layout is renamed and moved into another folder too (a duplicate or an imported layout gets a name of its own)
			if ((types & LayoutChangeTypes.NameChanged) != 0)
				Application.Raise_ResourceRenamed(Key, Name);
			if ((types & LayoutChangeTypes.ParentChanged) != 0)
				Application.Raise_ResourceFolderChanged(Key, Folder);
			if (!IsLocalOpen)
				return;
			if ((types & (LayoutChangeTypes.PagesChanged | LayoutChangeTypes.SectionsChanged)) != 0)
			{
				// The layout windows move their active page off the keys of the pages that are gone
				// (the backend sends none, so an Undo that drops a page or section left them on it).
				List<Page> gone = new List<Page>(GetPages());
				RefreshObjectList();
				gone.RemoveAll(page => GetPageIndex(page) >= 0);
				Application.Raise_LayoutPagesChanged(this, new object[] { gone.ConvertAll(page => (object)page.Key).ToArray() });
			}
			else if ((types & LayoutChangeTypes.ChildrenOrderChanged) != 0)
				RefreshObjectList();
			if ((types & LayoutChangeTypes.MetadataChanged) != 0)
				Application.Raise_ProjectResourceMetaDataChanged(this);
		}

		void Handle_backendLayout_UndoStackChanged(object sender)
		{
			Application.Raise_UndoStackChanged(this);
		}

		void Handle_backendLayout_Reverted(object sender)
		{
			// A layout never stored (a virtual one the project's close reverts) is dropped by its
			// revert: it has no stored content to load again.
			if (IsLocalOpen && !IsTemporary)
				RefreshObjectList();
			Application.Raise_ResourceReverted(this);
		}

		internal override void Open()
		{
			_backendLayout.OpenOnce();
			OpenInstances = OpenInstances + 1;
			if (OpenInstances == 1)
			{
				BuildSections();
				Application.Raise_AfterLoadResource(this);
			}
		}

		internal override void Close()
		{
			if (OpenInstances == 1)
				ClearSections();
			// Counted down first: a revert that the last close sets off finds this wrapper closed.
			if (OpenInstances > 0)
				OpenInstances = OpenInstances - 1;
			_backendLayout.CloseOnce();
		}

		internal override void ThrowAway()
		{
			ClearSections();
			_backendLayout.Changed -= new ChangeEventHandler(Handle_backendLayout_Changed);
			_backendLayout.UndoStackChanged -= new UndoEventHandler(Handle_backendLayout_UndoStackChanged);
			_backendLayout.Reverted -= new UndoEventHandler(Handle_backendLayout_Reverted);
		}

		void BuildSections()
		{
			_Sections.Clear();
			foreach (ISection section in _backendLayout.GetSections())
			{
				Section s = new Section(this, section);
				_Sections.Add(s);
				foreach (Page page in s.GetPages())
					page.AddLayerRefs(true);
				s.MasterPage.AddLayerRefs(true);
			}
		}

		void ClearSections()
		{
			foreach (Section s in _Sections)
			{
				foreach (Page page in s.GetPages())
					page.AddLayerRefs(false);
				s.MasterPage.AddLayerRefs(false);
				s.ClearPages();
			}
			_Sections.Clear();
		}

		/// <summary>
		/// Brings sections, pages and elements in line with the backend. Wrappers of sections that
		/// still exist are kept.
		/// </summary>
		public void RefreshObjectList()
		{
			List<Section> sections = new List<Section>();
			foreach (ISection isection in _backendLayout.GetSections())
			{
				Section s = _Sections.Find(x => x.InternalSection == isection);
				if (s == null)
				{
					s = new Section(this, isection);
					foreach (Page page in s.GetPages())
						page.AddLayerRefs(true);
					s.MasterPage.AddLayerRefs(true);
				}
				else
				{
					s.Refresh();
				}
				sections.Add(s);
			}
			foreach (Section old in _Sections)
			{
				if (!sections.Contains(old))
				{
					foreach (Page page in old.GetPages())
						page.AddLayerRefs(false);
					old.MasterPage.AddLayerRefs(false);
					old.ClearPages();
				}
			}
			_Sections = sections;
		}
		#endregion

		#region properties
		/// <summary>Gets the backend layout.</summary>
		public ILayout InternalLayout { get { return _backendLayout; } }

		/// <summary>True for a layout that is not kept in the project.</summary>
		public bool IsTemporary { get { return _backendLayout.IsTemporary; } }

		/// <summary>Marks the layout as changed by the API.</summary>
		public bool LocalDirty
		{
			get { return IsLocalDirty; }
			set { IsLocalDirty = value; }
		}

		/// <summary>Gets or sets whether elements move and scale with a new page size.</summary>
		public bool ReArrangeObjectsOnSizeChange
		{
			get { return _ReArrangeObjectsOnSizeChange; }
			set { _ReArrangeObjectsOnSizeChange = value; }
		}

		/// <summary>Gets or sets the page size; setting it sets the size of every section.</summary>
		public Size Size
		{
			get { return _backendLayout.Size; }
			set
			{
				foreach (Section section in GetSections())
					section.SetSizeAndMargins(value, section.HeaderMargin, section.FooterMargin);
				Application.OnLayoutSizeChanged(this);
			}
		}

		/// <summary>Gets the page width.</summary>
		public int Width { get { return Size.Width; } }
		/// <summary>Gets the page height.</summary>
		public int Height { get { return Size.Height; } }
		#endregion

		#region sections and pages
		/// <summary>Gets the sections.</summary>
		public Section[] GetSections()
		{
			CheckLoaded();
			return _Sections.ToArray();
		}

		/// <summary>Gets the number of sections.</summary>
		public int SectionCount { get { return GetSections().Length; } }

		/// <summary>Gets the index of a section, -1 if it is not in this layout.</summary>
		public int GetSectionIndex(Section section)
		{
			return Array.IndexOf(GetSections(), section);
		}

		/// <summary>Inserts a section like the prototype at the index.</summary>
		public Section InsertSection(int index, Section prototype)
		{
			StartTransaction("TA_InsertSection");
			try
			{
				ISection isection = _backendLayout.InsertSection(index, prototype.InternalSection);
				RefreshObjectList();
				return _Sections.Find(x => x.InternalSection == isection);
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				if (IsTransactionRunning)
					CommitTransaction();
			}
		}

		/// <summary>Deletes a section with its pages.</summary>
		public void DeleteSection(Section section)
		{
			StartTransaction("TA_DeleteSection");
			try
			{
				_backendLayout.DeleteSection(section.InternalSection);
				RefreshObjectList();
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				if (IsTransactionRunning)
					CommitTransaction();
			}
		}

		/// <summary>Gets all pages, section by section.</summary>
		Page[] GetPages()
		{
			List<Page> pages = new List<Page>();
			foreach (Section section in GetSections())
				pages.AddRange(section.GetPages());
			return pages.ToArray();
		}

		/// <summary>Gets the number of pages.</summary>
		public int PageCount { get { return GetPages().Length; } }

		/// <summary>Gets the page at an index over all sections.</summary>
		public Page GetPage(int index) { return GetPages()[index]; }

		/// <summary>Gets the first page.</summary>
		public Page GetFirstPage() { return GetPage(0); }

		/// <summary>Gets the last page.</summary>
		public Page GetLastPage()
		{
			Page[] pages = GetPages();
			return pages[pages.Length - 1];
		}

		/// <summary>Gets the index of a page over all sections, -1 if it is not in this layout.</summary>
		public int GetPageIndex(Page page)
		{
			Page[] pages = GetPages();
			for (int i = 0; i < pages.Length; i++)
				if (page != null && pages[i].Key == page.Key)
					return i;
			return -1;
		}

		/// <summary>Gets the page (or master page) with a key, or null.</summary>
		public Page SearchPage(int key)
		{
			foreach (Section section in GetSections())
			{
				foreach (Page page in section.GetPages())
					if (page.Key == key)
						return page;
				if (section.MasterPage != null && section.MasterPage.Key == key)
					return section.MasterPage;
			}
			return null;
		}

		/// <summary>Gets the page with a key, or null.</summary>
		public Page GetPageByKey(int key) { return SearchPage(key); }

		/// <summary>Creates a display context for drawing the layout from a source to a target rectangle.</summary>
		public LayoutDisplayContext CreateDisplayContext(Graphics g, RECTANGLE sourceRect, RECTANGLE destRect)
		{
			LayoutDisplayContext ctx = new LayoutDisplayContext();
			ctx.Init(sourceRect, destRect, g == null ? 1f : g.DpiX / g.DpiY);
			return ctx;
		}
		#endregion

		#region elements
		/// <summary>Gets the number of elements of the first page.</summary>
		public int ElementCount { get { return GetFirstPage().ElementCount; } }

		/// <summary>Gets an element of the first page.</summary>
		public LayoutElement Element(int index) { return GetFirstPage().Element(index); }

		/// <summary>Gets an element of the first page by its key, or null.</summary>
		public LayoutElement SearchElement(int elementKey) { return GetFirstPage().SearchElement(elementKey); }

		/// <summary>Gets an element of any page (or master page) by its key, or null.</summary>
		public LayoutElement SearchElementOnPages(int elementKey)
		{
			foreach (Section section in GetSections())
			{
				foreach (Page page in section.GetPages())
				{
					LayoutElement element = page.SearchElement(elementKey);
					if (element != null)
						return element;
				}
				if (section.MasterPage != null)
				{
					LayoutElement element = section.MasterPage.SearchElement(elementKey);
					if (element != null)
						return element;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the structure of the layout: its sections, each with its master page (marked as
		/// such) and its pages, each with the elements on it. With includeGroupMembers the
		/// members of a group are listed below the group; otherwise a group is one entry.
		/// </summary>
		public ApiDocumentStructureElement GetLayoutStructure(bool includeGroupMembers)
		{
			ApiDocumentStructureElement root = new ApiDocumentStructureElement();
			root.Type = DocumentStructureElementType.Layout;
			root.Name = Name;
			root.KeyPath = Key;
			root.LayoutKey = Key;
			foreach (Section section in GetSections())
			{
				ApiDocumentStructureElement sectionElement = root.AddChild(DocumentStructureElementType.Section, GetSectionIndex(section), 0, DocumentStructureElementType.Section.ToString());
				if (section.MasterPage != null)
					AddPageStructure(sectionElement, DocumentStructureElementType.MarkedAsMasterPage, section.MasterPage, includeGroupMembers);
				foreach (Page page in section.GetPages())
					AddPageStructure(sectionElement, DocumentStructureElementType.Page, page, includeGroupMembers);
			}
			return root;
		}

		private static void AddPageStructure(ApiDocumentStructureElement parent, DocumentStructureElementType type, Page page, bool includeGroupMembers)
		{
			ApiDocumentStructureElement pageElement = parent.AddChild(type, page.Key, page.Key, type.ToString());
			for (int i = 0; i < page.ElementCount; i++)
				AddElementStructure(pageElement, page.Element(i), page.Key, includeGroupMembers);
		}

		private static void AddElementStructure(ApiDocumentStructureElement parent, LayoutElement element, int pageKey, bool includeGroupMembers)
		{
			DocumentStructureElementType type;
			// MapScale and NorthArrow share one RgLayoutElementType value, so they are told apart
			// by their classes.
			if (element is NorthArrowElement)
				type = DocumentStructureElementType.NorthArrow;
			else if (element is MapScaleElement)
				type = DocumentStructureElementType.Scale;
			else
			{
				switch (element.Type)
				{
					case RgLayoutElementType.Map: type = DocumentStructureElementType.Map; break;
					case RgLayoutElementType.Legend:
					case RgLayoutElementType.MapLegend: type = DocumentStructureElementType.DataLegend; break;
					case RgLayoutElementType.Table: type = DocumentStructureElementType.Table; break;
					case RgLayoutElementType.Chart: type = DocumentStructureElementType.Chart; break;
					case RgLayoutElementType.Text: type = DocumentStructureElementType.Text; break;
					case RgLayoutElementType.TOC: type = DocumentStructureElementType.TableOfContents; break;
					case RgLayoutElementType.Group: type = DocumentStructureElementType.Group; break;
					default: type = DocumentStructureElementType.Other; break;
				}
			}
			ApiDocumentStructureElement entry = parent.AddChild(type, element.Key, pageKey, type.ToString());
			GroupElement group = element as GroupElement;
			if (includeGroupMembers && group != null)
			{
				for (int i = 0; i < group.ElementCount; i++)
					AddElementStructure(entry, group.Element(i), pageKey, includeGroupMembers);
			}
		}

		/// <summary>Adds a map to the first page.</summary>
		public Map AddMap(RECTANGLE rect) { return AddMap(rect, null); }

		/// <summary>Adds a map with layers to the first page.</summary>
		public Map AddMap(RECTANGLE rect, string[] layerKeys) { return GetFirstPage().AddMap(rect, layerKeys); }

		/// <summary>Gets the maps of the first page.</summary>
		public Map[] Maps { get { return GetFirstPage().Maps; } }

		/// <summary>Gets the maps of all pages and master pages.</summary>
		public Map[] AllMaps
		{
			get
			{
				List<Map> maps = new List<Map>();
				foreach (Section section in GetSections())
				{
					foreach (Page page in section.GetPages())
						maps.AddRange(page.Maps);
					if (section.MasterPage != null)
						maps.AddRange(section.MasterPage.Maps);
				}
				return maps.ToArray();
			}
		}

		/// <summary>Gets the maps of all pages and master pages, with the maps inside groups.</summary>
		public Map[] AllMaps13
		{
			get
			{
				List<Map> maps = new List<Map>();
				foreach (Section section in GetSections())
				{
					foreach (Page page in section.GetPages())
						maps.AddRange(page.Maps13);
					if (section.MasterPage != null)
						maps.AddRange(section.MasterPage.Maps13);
				}
				return maps.ToArray();
			}
		}

		/// <summary>Gets the keys of elements that elements outside the given ones refer to.</summary>
		public int[] GetExternalReferencingKeys(int[] elementKeys)
		{
			return _backendLayout.GetExternalReferencingKeys(elementKeys);
		}

		/// <summary>Writes elements to a stream (for the clipboard).</summary>
		public void SaveElementsToStream(Stream stream, int[] elementKeys)
		{
			_backendLayout.SaveElementsToStream(stream, elementKeys);
		}

		/// <summary>Remembers the pen as the one used last.</summary>
		public void SetLastUsedPen(RgPen pen) { _LastUsedPen = pen; }

		/// <summary>Remembers the brush as the one used last.</summary>
		public void SetLastUsedBrush(RgBrush brush) { _LastUsedBrush = brush; }

		RgPen _LastUsedPen;
		RgBrush _LastUsedBrush;

		/// <summary>
		/// Moves and scales points around a centre: each point keeps its offset from centerOld,
		/// scaled, around centerNew.
		/// </summary>
		public Point[] ReArrange(Point[] points, Point centerOld, Point centerNew, double scale)
		{
			Point[] result = new Point[points.Length];
			for (int i = 0; i < points.Length; i++)
				result[i] = ReArrange(points[i], centerOld, centerNew, scale);
			return result;
		}

		static Point ReArrange(Point p, Point centerOld, Point centerNew, double scale)
		{
			return new Point(
				centerNew.X + (int)Math.Round((p.X - centerOld.X) * scale),
				centerNew.Y + (int)Math.Round((p.Y - centerOld.Y) * scale));
		}

		/// <summary>
		/// Moves and scales a rectangle around a centre and shifts it back onto a page of the
		/// size where it sticks out.
		/// </summary>
		public RECTANGLE ReArrange(Size size, RECTANGLE rect, Point centerOld, Point centerNew, double scale)
		{
			Point a = ReArrange(new Point(rect.Left, rect.Top), centerOld, centerNew, scale);
			Point b = ReArrange(new Point(rect.Right, rect.Bottom), centerOld, centerNew, scale);
			int dx = 0, dy = 0;
			int minX = Math.Min(a.X, b.X), maxX = Math.Max(a.X, b.X);
			int minY = Math.Min(a.Y, b.Y), maxY = Math.Max(a.Y, b.Y);
			if (maxX > size.Width) dx = size.Width - maxX;
			if (minX + dx < 0) dx = -minX;
			if (maxY > size.Height) dy = size.Height - maxY;
			if (minY + dy < 0) dy = -minY;
			return new RECTANGLE(a.X + dx, a.Y + dy, b.X + dx, b.Y + dy);
		}
		#endregion

		#region layers
		/// <summary>
		/// Gets the layers that the maps, tables and charts of the layout (or only of the given
		/// elements) show, by key.
		/// </summary>
		public Hashtable GetContainedLayers(Collection<LayoutElement> elements)
		{
			// A closed layout is opened for the moment to read the layers it shows.
			if (elements == null && !IsLocalOpen)
			{
				Open();
				try { return GetContainedLayers(null); }
				finally { Close(); }
			}
			Hashtable layers = new Hashtable();
			IEnumerable<LayoutElement> source = elements;
			if (source == null)
			{
				List<LayoutElement> all = new List<LayoutElement>();
				foreach (Section section in GetSections())
				{
					foreach (Page page in section.GetPages())
						for (int i = 0; i < page.ElementCount; i++)
							all.Add(page.Element(i));
					if (section.MasterPage != null)
						for (int i = 0; i < section.MasterPage.ElementCount; i++)
							all.Add(section.MasterPage.Element(i));
				}
				source = all;
			}
			foreach (LayoutElement element in source)
			{
				if (element is Map)
				{
					foreach (MapLayer mapLayer in ((Map)element).MapLayers)
						layers[mapLayer.Layer.Key] = mapLayer.Layer;
				}
				else if (element is TableElement)
				{
					MapLayer mapLayer = ((TableElement)element).GetSourceMapLayer();
					if (mapLayer != null)
						layers[mapLayer.Layer.Key] = mapLayer.Layer;
				}
				else if (element is ChartElement)
				{
					Layer layer = ((ChartElement)element).SourceLayer;
					if (layer != null)
						layers[layer.Key] = layer;
				}
			}
			return layers;
		}

		/// <summary>True if a map, table or chart of the layout shows the layer.</summary>
		public bool IsLayerContained(Layer layer)
		{
			return layer != null && GetContainedLayers(null).ContainsKey(layer.Key);
		}

		/// <summary>
		/// Gets the keys of the changed layers that the layout (or the given elements) show and
		/// that nothing else holds open (nor another open layout shows), so closing would lose
		/// their changes.
		/// </summary>
		public string[] GetLayersToSaveBeforeClose(Collection<LayoutElement> elements)
		{
			List<string> keys = new List<string>();
			foreach (DictionaryEntry entry in GetContainedLayers(elements))
			{
				Layer layer = (Layer)entry.Value;
				if (layer.IsDirty && layer.LevelInstances == 0 && !layer.IsOpenElsewhere && !IsLayerShownElsewhere(layer))
					keys.Add((string)entry.Key);
			}
			return keys.ToArray();
		}

		private bool IsLayerShownElsewhere(Layer layer)
		{
			foreach (Layout other in Project.Layouts)
				if (other != this && other.IsLocalOpen && other.IsLayerContained(layer))
					return true;
			return false;
		}
		#endregion

		#region copy, draw, print
		/// <summary>Copies the layout into a folder under a new name.</summary>
		public Layout DuplicateTo(ProjectFolder folder, string name)
		{
			ILayout copy = _backendLayout.DuplicateTo(folder == null ? null : folder.BackendFolder, name);
			Project.Refresh();
			return (Layout)Project.GetResource(copy.Key);
		}

		/// <summary>Appends the sections of other layouts to this one.</summary>
		public void AppendContent(Layout[] layouts)
		{
			StartTransaction("TA_AppendContent");
			try
			{
				foreach (Layout layout in layouts)
				{
					foreach (Section section in layout.GetSections())
						section.InternalSection.DuplicateTo(_backendLayout, _backendLayout.GetSections().Count);
				}
				RefreshObjectList();
			}
			catch
			{
				RollbackTransaction();
				throw;
			}
			finally
			{
				if (IsTransactionRunning)
					CommitTransaction();
			}
		}

		/// <summary>Draws the first page into a rectangle of a graphics.</summary>
		public void DrawTo(Graphics g, RECTANGLE destRect, bool drawVectors)
		{
			GetFirstPage().DrawTo(g, destRect, drawVectors);
		}

		/// <summary>Saves the first page as PNG.</summary>
		public void SaveToPng(Stream stream, int width, int height, float xDpi, float yDpi, bool usePalette)
		{
			GetFirstPage().SaveToPng(stream, width, height, xDpi, yDpi, usePalette);
		}

		/// <summary>Creates a document that prints the layout, with the application's printer settings or the default ones.</summary>
		public LayoutPrintDocument CreatePrintDocument(bool useApplicationPrinter)
		{
			return CreatePrintDocument(useApplicationPrinter ? Application.PrintDocument : new PrintDocument(), useApplicationPrinter);
		}

		/// <summary>Creates a document that prints the layout through a print document.</summary>
		public LayoutPrintDocument CreatePrintDocument(PrintDocument printDocument, bool useApplicationPrinter)
		{
			return new LayoutPrintDocument(this, printDocument);
		}
		#endregion
	}
}
