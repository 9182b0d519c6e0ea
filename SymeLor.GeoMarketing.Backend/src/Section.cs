/*
 * Manages one section of a layout: an ordered list of pages, an optional master page, the section
 * size, and its header and footer margins. It also tracks tables that are split across several
 * pages. `_compositionKeys` maps each part table's key to its main table's key, and `_partKeys`
 * holds the reverse lists in page order. Each public operation opens a transaction on the owning
 * `Layout`, takes a read or write lock, saves a memento of this section for undo, and fires paired
 * pre/post events through `EventHub`. `ArrangeElementsInSectionOnPages` is the central layout
 * pass. It rejoins split tables, refreshes their data, orders the elements by absolute top, and
 * splits any table that overflows a page's usable height. It then moves every part onto the page
 * its position falls on. Mementos pack the composition keys into longs, and `RestoreState`
 * rebuilds both maps from them.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Xml.XPath;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	// Die Klasse Section vereint die Funktionalität von Section und MasterPage.
	public class Section : SymeLor.GeoMarketing.Interfaces.ISection, IUndoSubject, IEventSource
	{
		#region Datenelemente

		/// <summary>
		/// Set only by `Dispose` and `DisposeWithoutRevert`. Once true, most members throw
		/// `ObjectDisposedException`, while `FindElement`, `DeleteData`, `GetUsedResources` and
		/// `Revert` just return.
		/// </summary>
		protected bool _disposed;

		/// <summary>
		/// Array mit den ManagedPage-Pages
		/// </summary>
		private List<Page> _pages;

		/// <summary>
		/// MasterPage
		/// </summary>
		private Page _masterPage;

		/// <summary>
		/// Größe des Layoutabschnitts in Pixel
		/// </summary>
		private Size _size;

		/// <summary>
		/// Abstand, in dem ein Element vom oberen Rand aus weiterläuft in Pixel
		/// </summary>
		private int _headerMargin;

		/// <summary>
		/// Abstand, in dem ein Element vom unteren Rand aus weiterläuft in Pixel
		/// </summary>
		private int _footerMargin;

		/// <summary>
		/// Referenz auf das Parentlayout
		/// </summary>
		private Layout _owner;

		/// <summary>
		/// Pfad für Undo/Redo
		/// </summary>
		protected object[] _changePath;

		/// <summary>
		/// Zuordnung von zusammengesetzten Elementen (aktuell Tabellen)
		/// </summary>
		private Dictionary<int, int> _compositionKeys = new Dictionary<int, int>();

		/// <summary>
		/// Reverse of `_compositionKeys`: main table key to the keys of its part tables.
		/// `RefreshPartKeys` rebuilds it in page order, and `SplitTableElement` adds lists in part
		/// order. The order matters: `AssembleTableElement` appends parts in list order, and
		/// `ArrangeElementsInSectionOnPages` treats the last entry as the table's final part.
		/// </summary>
		private Dictionary<int, List<int>> _partKeys = new Dictionary<int, List<int>>();

		#endregion

		#region Allgemeiner Konstruktor-Destruktor

		/// <summary>
		/// Creates an empty section with no pages and no master page. `_changePath` (owner, this)
		/// is what undo/redo uses to reach this section.
		/// </summary>
		public Section(Layout owner, Size size, int headerMargin, int footerMargin)
		{
			_owner = owner;
			_size = size;
			_headerMargin = headerMargin;
			_footerMargin = footerMargin;
			_pages = new List<Page>();
			_masterPage = null;
			_compositionKeys = new Dictionary<int, int>();
			_partKeys = new Dictionary<int, List<int>>();
			_changePath = new object[]{owner, this};
			// The listener is registered with this section as its owner, so
			// `EventHub.DeregisterAllForListener(this)` in `Dispose` removes it again.
			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		#endregion

		#region IMementoOriginatorCreator

		public IMemento CreateMemento()
		{
			// Snapshot for undo. `_partKeys` is not stored because `RestoreState` rebuilds it from
			// the composition keys and the pages.
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Memento memento = new Memento();
			memento.Size = _size;
			memento.HeaderMargin = _headerMargin;
			memento.FooterMargin = _footerMargin;
			// `ToArray` copies the list, so later inserts and removals in `_pages` do not change
			// the snapshot. The `Page` objects themselves are shared with the live section.
			memento.Pages = _pages.ToArray();
			memento.Owner = _owner;
			List<long> compositionKeys = new List<long>();
			foreach(KeyValuePair<int, int> key in _compositionKeys)
				compositionKeys.Add(((long)key.Key << 32) + key.Value);
			memento.MasterPage = _masterPage;
			memento.CompositionKeys = compositionKeys.ToArray();
			return memento;
		}

		/// <summary>
		/// Plain data holder for one saved state of a section; only `CreateMemento` fills it and
		/// only `RestoreState` reads it.
		/// </summary>
		class Memento : IMemento
		{
			public Size Size;
			public int HeaderMargin;
			public int FooterMargin;
			public Page[] Pages;
			public Page MasterPage;
			public Layout Owner;
			public long[] CompositionKeys;
			public int MemorySize
			{
				get
				{
					// Size estimate in bytes: a base of 20, 4 per page reference, 4 more, and 8
					// per packed key. Three pages and two keys give 20 + 12 + 4 + 16 = 52.
					int sum = 20;
					if(Pages != null)
						sum += 4 * Pages.Length;
					sum += 4;
					if(CompositionKeys != null)
						sum += 8 * CompositionKeys.Length;
					return sum;
				}
			}
		}

		public void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes)
		{
			// hier passiert im Moment noch nichts.
		}

		/// <summary>
		/// Die State-Daten werden einfach in das Element kopiert und die Pages neu
		/// zugewiesen.
		/// </summary>
		/// <param name="memento"></param>
		public void RestoreState(IMemento memento)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The cast throws `InvalidCastException` for a memento that was not made by
			// `CreateMemento` of this class.
			Memento lmem = (Memento)memento;

			_size = lmem.Size;
			_headerMargin = lmem.HeaderMargin;
			_footerMargin = lmem.FooterMargin;

			// The owner keeps a list of removed pages. Pages named in the memento are taken off
			// that list again, and pages that drop out of the section are put on it, so the two
			// stay consistent across undo and redo.
			_owner.RemoveRemovedPage(lmem.MasterPage);
			if(_masterPage != lmem.MasterPage)
				_owner.AddRemovedPage(_masterPage);
			_masterPage = lmem.MasterPage;
			foreach(Page page in lmem.Pages)
				_owner.RemoveRemovedPage(page);
			// A current page missing from the memento goes to the removed list only if no other
			// section of the owner still holds it. `GetPagePosition` matches pages by key, and
			// every `ISection` from the owner is cast to `Section` here.
			foreach(Page page in _pages)
			{
				if(Array.IndexOf(lmem.Pages, page) < 0)
				{
					bool exclusivePage = true;
					IList<ISection> sections = _owner.GetSections();
					foreach(Section sec in sections)
					{
						if(sec != this)
						{
							if(sec.GetPagePosition(page) > -1)
							{
								exclusivePage = false;
								break;
							}
							if(!exclusivePage)
								break;
						}
					}
					if(exclusivePage)
						_owner.AddRemovedPage(page);
				}
			}
			// A new list is built from the memento array, so later edits of `_pages` leave the
			// memento itself untouched.
			_pages = new List<Page>(lmem.Pages);

			_compositionKeys = new Dictionary<int, int>();

			// Unpacks the longs written by `CreateMemento`: the high word becomes the part key and
			// the low word the main key.
			for(int i = 0; i < lmem.CompositionKeys.Length; i++)
				_compositionKeys.Add((int)(lmem.CompositionKeys[i] >> 32), (int)(lmem.CompositionKeys[i]));

			// Passing null saves no further memento while a restore is in progress. `_partKeys` is
			// derived from the restored pages in their restored order.
			RefreshPartKeys(null);

			// The owner is replaced last; all removed-page bookkeeping above went through the
			// owner this section had before the restore.
			_owner = lmem.Owner;
		}

		#endregion

		#region Konstruktoren

		public Section(XmlElement sectionElement, Layout owner)
		{
			// Loads a section from its XML element. Missing size and margin attributes default to
			// 0, and a missing part or main attribute defaults to -1.
			_owner = owner;
			_size = new Size(XmlTools.ParseIntAttribute(sectionElement,"width",0),
				XmlTools.ParseIntAttribute(sectionElement,"height",0));
			_headerMargin = XmlTools.ParseIntAttribute(sectionElement,"headerMargin",0);
			_footerMargin = XmlTools.ParseIntAttribute(sectionElement,"footerMargin",0);
			_pages = new List<Page>();
			_masterPage = null;
			_compositionKeys = new Dictionary<int, int>();
			_partKeys = new Dictionary<int, List<int>>();
			_changePath = new object[] {owner, this};

			// The foreach casts every child node to `XmlElement`, so the element may contain only
			// element children. Pages are appended in document order, and a later masterPage
			// element replaces an earlier one.
			foreach(XmlElement child in sectionElement.ChildNodes)
			{
				switch(child.Name)
				{
					case "page":
						AddPageWithoutTransaction(new Page(child, owner, this));
						break;
					case "masterPage":
						AddMasterPageWithoutTransaction(new Page(child, owner, this));
						break;
					case "compositionKey":
						// `Dictionary.Add` throws `ArgumentException` when two compositionKey
						// elements name the same part key.
						_compositionKeys.Add(XmlTools.ParseIntAttribute(child,"part",-1), XmlTools.ParseIntAttribute(child,"main",-1));
						break;
				}
			}

			// Runs after all children are read, because part keys are found by scanning the
			// elements of the loaded pages.
			RefreshPartKeys(null);
			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		public Section(XmlElement sectionElement, Layout owner, Stream source, Dictionary<int,int> keyRewriteTable, ProgressUpdateCallback progressCallback, Queue<XPathNavigator> pathQueue)
		{
			// Same load as the other XML constructor. The extra stream, key table, progress
			// callback and path queue are only handed on to each `Page` constructor; composition
			// keys are read from the attributes as written.
			_owner = owner;
			_size = new Size(XmlTools.ParseIntAttribute(sectionElement,"width",0),
				XmlTools.ParseIntAttribute(sectionElement,"height",0));
			_headerMargin = XmlTools.ParseIntAttribute(sectionElement,"headerMargin",0);
			_footerMargin = XmlTools.ParseIntAttribute(sectionElement,"footerMargin",0);
			_pages = new List<Page>();
			_masterPage = null;
			_changePath = new object[] {owner, this};
			_compositionKeys = new Dictionary<int, int>();
			_partKeys = new Dictionary<int, List<int>>();

			foreach(XmlElement child in sectionElement.ChildNodes)
			{
				switch(child.Name)
				{
					case "page":
						AddPageWithoutTransaction(new Page(child, owner, this, source, keyRewriteTable, progressCallback, pathQueue));
						break;
					case "masterPage":
						AddMasterPageWithoutTransaction(new Page(child, owner, this, source, keyRewriteTable, progressCallback, pathQueue));
						break;
					case "compositionKey":
						_compositionKeys.Add(XmlTools.ParseIntAttribute(child,"part",-1), XmlTools.ParseIntAttribute(child,"main",-1));
						break;
				}
			}

			RefreshPartKeys(null);

			EventHub.Register(new EventHub.Listener(HandleMyEvents), this);
		}

		

		#endregion

		#region ISection

		/// <summary>
		/// Ordnet die sichtbaren Elemente auf den Seiten dieses Abschnitts neu an.
		/// </summary>
		public void ArrangeElementsInSectionOnPages()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Full layout pass with no table change and no new table, with elements below growing
			// tables pushed down.
			ArrangeElementsInSectionOnPages(null, -1, null, true);
		}

		/// <summary>
		/// Entfernt die leeren Seiten im Abschnitt bzw. bis auf die erste alle leeren Seiten am Ende des Abschnittes.
		/// </summary>
		public int[] RemoveEmptyPages()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Antwort bestehend aus den gelöschten Seiten
			List<int> response = new List<int>();

			// Walks from the last page to the first, so `RemoveAt(i)` never shifts an index still
			// to be visited. With three empty pages, indices 2 and 1 are removed and the loop
			// stops when one page is left, so a section never ends up without pages. The returned
			// keys are in removal order, last page first.
			Transaction ta = _owner.StartAndGetTransaction("TA_RemoveEmptyPages");			
			try
			{
				_owner.WriteLock(ta);
				
				for(int i = _pages.Count-1; i >= 0; i--)
				{
					if(_pages.Count <= 1)
						break;
					if(_pages[i].ElementCount == 0)
					{
						Page page = _pages[i];
						// The pre event carries the key of the page about to go; the post event is
						// fired without arguments.
						EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {page.Key});
						response.Add(page.Key);
						_pages.RemoveAt(i);
						// The page is handed to the owner's removed-page list rather than
						// disposed, so `RestoreState` can take it back when a memento still lists
						// it.
						_owner.AddRemovedPage(page);
						EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true);
					}
				}			
			}
			catch
			{
				// `CommitTransaction` in the finally block runs on both paths, so after a failure
				// `RollbackTransaction` is followed by `CommitTransaction`. The same pairing
				// recurs in the transactional members below.
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
			return response.ToArray();
		}

		public Size Size
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// A transaction with a null name wraps the read so the read lock is taken and
				// released like every other access.
				Transaction ta = _owner.StartAndGetTransaction(null);		
				try
				{
					_owner.ReadLock(ta);
					return _size;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction("TA_ChangeSectionSize");
				try
				{
					_owner.WriteLock(ta);
					// The memento is saved before the pre event and before any field changes, so
					// undo returns to the old size and margins.
					ta.SaveObjectMemento(this);
					EventHub.FireEvent(ta, this, EventHub.EventType.SizeChanged, false);
					_size = value;

					// When the new height cannot hold both margins, both are scaled by H / (header
					// + footer + 0.1·H). With H = 100, header 80 and footer 60, the ratio is 100 /
					// 150 ≈ 0.667, giving margins of 53 and 40. Their sum of 93 fits under 100.
					if(_size.Height < _headerMargin + _footerMargin)
					{
						float minRatio = 0.1f;
						float ratio = _size.Height / (_headerMargin + _footerMargin + _size.Height * minRatio);
						_headerMargin = (int)(_headerMargin * ratio);
						_footerMargin = (int)(_footerMargin * ratio);
					}
					// `HandleMyEvents` reacts only to this post event and queues a full-page
					// redraw on every page with the new size.
					EventHub.FireEvent(ta, this, EventHub.EventType.SizeChanged, true);
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public int HeaderMargin
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
	
				Transaction ta = _owner.StartAndGetTransaction(null);		
				try
				{
					_owner.ReadLock(ta);
					return _headerMargin;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// The public setter also lifts tables above the new header line and re-lays out
				// the whole section.
				SetHeaderMargin_Impl(value, true, true);
			}
		}

		public int FooterMargin
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
					
				Transaction ta = _owner.StartAndGetTransaction(null);		
				try
				{
					_owner.ReadLock(ta);
					return _footerMargin;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
			set
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// The public setter also lifts tables off the footer and re-lays out the whole
				// section.
				SetFooterMargin_Impl(value, true, true);
			}
		}

		/// <summary>
		/// Setzt Größe und Ränder gemeinsam.
		/// </summary>
		/// <param name="size">Neue Größe.</param>
		/// <param name="headerMargin">Kopfrandbreite.</param>
		/// <param name="footerMargin">Fußrandbreite.</param>
		public void SetSizeAndMargins(Size size, int headerMargin, int footerMargin)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_ChangeSectionSize");
			try
			{
				_owner.WriteLock(ta);
				ta.SaveObjectMemento(this);
				EventHub.FireEvent(ta, this, EventHub.EventType.SizeChanged, false);

				// Both margins together may use at most 90% of the new height. With height 1000,
				// margins summing to 900 pass and 901 throws. The check comes after the memento
				// and the pre event, so a throw ends in rollback.
				if(size.Height * 0.9 < headerMargin + footerMargin)
					throw new ArgumentOutOfRangeException("Err_MarginsNearOverlapping");

				_headerMargin = headerMargin;
				_footerMargin = footerMargin;
				_size = size;

				EventHub.FireEvent(ta, this, EventHub.EventType.SizeChanged, true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public IList<IPage> GetPages()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);

				// A new list is returned on each call, so callers can change it without touching
				// `_pages`; the `Page` objects in it are the live ones.
				IList<IPage> iPages = new List<IPage>();
				foreach(Page managedPage in _pages)
					iPages.Add(managedPage);
				return iPages;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public IPage InsertPage(int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Loads the owner's data before the transaction is opened, so the page list is
			// complete for the checks below.
			_owner.LoadNow();
			Transaction ta = _owner.StartAndGetTransaction("TA_InsertPage");
			try
			{
				_owner.WriteLock(ta);

				// `index` may equal `Count`, which appends at the end.
				if(index < 0 || _pages == null || _pages.Count < index)
					throw new ArgumentOutOfRangeException();

				// Refused when the page currently at `index` holds a part table of a split table,
				// because the new page would then sit between parts of that table. `CanInsertPage`
				// applies the same test.
				if(_pages.Count > index && _pages[index] != null)
					foreach(LayoutElement element in _pages[index].InternalElements)
						if(element is TableElement && ContainsCompositionKey(element.Key))
							throw new NotSupportedException("Err_InsertBlockedByMultiPageTable");

				ta.SaveObjectMemento(this);
				// The new page gets a fresh key from the owner, and both events carry it, so
				// listeners can match the pre and post notifications.
				int pageKey = _owner.CreatePageKey();
				EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {pageKey});
				Page page = new Page(pageKey, _owner, this);
				_pages.Insert(index, page);
				EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true, new object[] {pageKey});
				return page;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public void DeletePage(int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_owner.LoadNow();
			// The only page of a section cannot be deleted. A negative index fails on the
			// `_pages[index]` access with the same exception type. `DeletePageFromSection` repeats
			// the range check inside its transaction.
			if(_pages == null || _pages.Count == 1 || index >= _pages.Count || _pages[index] == null)
				throw new ArgumentOutOfRangeException();

			DeletePageFromSection(index);
		}

		public bool CanDeletePage(int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_owner.LoadNow();
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);

				// Throws for an invalid index instead of returning false; the decision for a valid
				// page comes from `Page.CanDelete`.
				if(index < 0 || _pages == null || index >= _pages.Count || _pages[index] == null)
					throw new ArgumentOutOfRangeException();

				return _pages[index].CanDelete();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public bool CanInsertPage(int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_owner.LoadNow();
			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);

				if(index < 0 || _pages == null || index > _pages.Count || (index < _pages.Count && _pages[index] == null))
					throw new ArgumentOutOfRangeException();

				// Appending after the last page is always allowed, since no split table can be
				// broken by it.
				if(index == _pages.Count)
					return true;

				Page page = _pages[index];
				// Any part table on the target page blocks insertion, matching the refusal in
				// `InsertPage`.
				foreach(LayoutElement element in page.InternalElements)
					if(element is TableElement && page.Section.ContainsCompositionKey(element.Key))
						return false;
				return true;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public ISection Split(int pageIndex)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The first page cannot start a new section, and a section needs at least two pages to
			// be split.
			if(pageIndex == 0 || _pages.Count < 2)
				throw new ArgumentOutOfRangeException("Err_NoSplitInFirstPage");

			_owner.LoadNow();
			Transaction ta = _owner.StartAndGetTransaction("TA_SplitSection");
			try
			{
				_owner.WriteLock(ta);

				ta.SaveObjectMemento(this);
				// Element-to-page map taken before any table is rejoined; `AssembleTableElement`
				// uses it to find each part's page.
				Dictionary<int, int> elementKeyToPageNumber = CreateElementPageDictionary();
				EventHub.FireEvent(ta, _owner, EventHub.EventType.SectionsChanged, false);

				bool splitTable = false;
				bool moveTable = false;
				// Tabellen splitten
				for(int i = pageIndex; i < _pages.Count; i++)
				{
					foreach(LayoutElement element in _pages[i].InternalElements)
					{
						if(element is TableElement)
						{
							if(ContainsCompositionKey(element.Key) || ContainsMainKey(element.Key))
							{
								int key;
								TableElement te;
								if(ContainsCompositionKey(element.Key))
								{
									key = GetCompositionKey(element.Key);
									te = (TableElement)FindElement(key);
									splitTable = true;
								}
								else
								{
									key = element.Key;
									te = (TableElement)element;
									moveTable = true;
								}
								AssembleTableElement(ta, elementKeyToPageNumber, te);
							}
						}
					}
				}
				// diesen Abschnitt suchen
				int sectionPosition = -1;
				// The position of this section in the owner's list is needed to insert the new
				// section directly after it.
				int count = 0;
				IList<ISection> sections = _owner.GetSections();
				foreach(Section section in sections)
				{
					if(section == this)
					{
						sectionPosition = count;
						break;
					}
					count ++;
				}
				if(sectionPosition == -1)
					throw new Exception("Err_SectionWithoutLayout");
				// neuen Abschnitt erstellen
				Section response = null;
				// With master elements present, the new section is first inserted at this
				// section's position. This section's master elements are streamed into its master
				// page, and the section is then moved to `sectionPosition + 1`. Without master
				// elements it is inserted straight after this one.
				if(_masterPage != null && _masterPage.InternalElements.Count > 0)
				{
					List<int> internalElementList = new List<int>();
					foreach(LayoutElement element in _masterPage.InternalElements)
						internalElementList.Add(element.Key);
					// Elemente vom Masterabschnitt des aktuellen Abschnitts in den neuen Abschnitt übertragen
					using(TempCacheStream masterMemento = new TempCacheStream(Backend.CacheManager))
					{
						_masterPage.SaveElementsToStream(masterMemento, internalElementList.ToArray());
						response = (Section)_owner.InsertSection(sectionPosition, _size, _headerMargin, _footerMargin);
						masterMemento.Position = 0;
						_owner.InsertElementsFromStream(response.MasterPage, masterMemento);
					}
					_owner.SetSectionPosition(response, sectionPosition+1);
				}
				else
					response = (Section)_owner.InsertSection(sectionPosition+1, _size, _headerMargin, _footerMargin);

				// die Seiten des neuen Abschnitts vorher entfernen
				IList<IPage> iPages = response.GetPages();
				// Whatever pages `InsertSection` created are taken out first, so the new section
				// ends up holding only the moved pages.
				foreach(Page page in iPages)
					response.RemovePageFromArray(page, ta);
				// aktuelle Seiten in neuen Abschnitt verschieben
				for(int i = _pages.Count-1; i >= pageIndex; i--)
					_pages[i].MoveTo(response, 0);
				// die Tabellen im neuen Abschnitt neu anordnen
				if(moveTable)
					response.ArrangeElementsInSectionOnPages(null, -1, null, false);
				// leere Seiten am Ende löschen
				if(splitTable)
				{
					// When the rejoined table stays here, the new section drops trailing empty
					// pages (keeping one). This section is then laid out again, so the table is
					// re-split over its own pages.
					response.RemoveEmptyPagesAtSectionEnd();
					ArrangeElementsInSectionOnPages(null, -1, null, false);
				}
				EventHub.FireEvent(ta, _owner, EventHub.EventType.SectionsChanged, true);
				return response;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public ISection DuplicateTo(ILayout ilayout, int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			return DuplicateTo(ilayout, index, false);
		}

		public long GetBaseOffset(int blockCode)
		{
			// Always throws; sections offer no base offsets.
			throw new NotSupportedException();
		}

		public IPage MasterPage
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				Transaction ta = _owner.StartAndGetTransaction(null);
				try
				{
					_owner.ReadLock(ta);
					// May return null when the section was created or loaded without a master
					// page.
					return _masterPage;
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}
			}
		}

		public void ShiftElements(int[] keys, Vector v, bool arrangeImmediately)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// A null key array is an error, but an empty array or a zero vector returns before any
			// transaction is opened.
			if(keys == null)
				throw new ArgumentNullException("Err_KeysAreNull");

			if(keys.Length == 0 || (v.x == 0 && v.y == 0))
				return;

			Transaction ta = _owner.StartAndGetTransaction("TA_ShiftElements");
			try
			{
				_owner.WriteLock(ta);
				_owner.LoadNow();
				ta.SaveObjectMemento(this);
				bool containsTable = false;
				for(int i = 0; i < keys.Length; i++)
				{
					// Keys that belong to no page of this section and not to its master page are
					// skipped.
					LayoutElement element = FindElement(keys[i]);
					if(element != null)
					{
						if(element is TableElement)
							containsTable = true;
						element.Shift(v);
					}
				}
				// Only moving a table needs a new layout pass, since tables may have to be split
				// or rejoined at their new position.
				if(arrangeImmediately && containsTable)
					ArrangeElementsInSectionOnPages();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public void StretchElements(int[] keys, Vector v, StretchType st, bool Proportional, bool arrangeImmediately)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(keys == null)
				throw new ArgumentNullException("Err_KeysAreNull");

			// As in `ShiftElements`, an empty key list or a zero vector does nothing and opens no
			// transaction.
			if(keys.Length == 0 || (v.x == 0 && v.y == 0))
				return;

			Transaction ta = _owner.StartAndGetTransaction("TA_StretchElements");
			try
			{
				_owner.WriteLock(ta);
				_owner.LoadNow();
				ta.SaveObjectMemento(this);
				bool containsTable = false;
				for(int i = 0; i < keys.Length; i++)
				{
					LayoutElement element = FindElement(keys[i]);
					if(element != null)
					{
						if(element is TableElement)
						{
							// Tabellen werden nur in der Breite gestreckt
							element.Stretch(new Vector(v.x, 0), st, Proportional, element.Rectangle);
							containsTable = true;
						}
						else
							element.Stretch(v, st, Proportional, element.Rectangle);
					}
				}
				if(arrangeImmediately && containsTable)
					ArrangeElementsInSectionOnPages();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		public bool Disposed
		{
			get
			{
				return _disposed;
			}
		}

		public void RotateFormat()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_RotateSection");
			try
			{
				_owner.WriteLock(ta);
				// The section memento is saved before the owner rotates it, so undo restores this
				// section's size and margins too.
				ta.SaveObjectMemento(this);
				_owner.RotateSection(this);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Liefert die Schlüssel der Elemente anderer Abschnitte, die auf Karten dieses Abschnitts verweisen.
		/// </summary>
		public int[] GetExternalReferencingKeys()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				// Collects the map keys of all pages and the master page, sorted ascending, and
				// hands them to every other section. Each of those sections adds the keys of its
				// elements that refer to one of these maps. The result is sorted ascending as
				// well.
				List<int> mapKeys = new List<int>();
				CollectMapKeys(mapKeys);
				mapKeys.Sort();
				int[] sortedMapKeys = mapKeys.ToArray();
				List<int> result = new List<int>();
				foreach(Section section in _owner.GetSections())
				{
					if(section != this)
						section.CollectReferencingElements(sortedMapKeys, result);
				}
				result.Sort();
				return result.ToArray();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}
		#endregion

		#region IUndoSubject

		/// <summary>setzt destination für Undo/Redo</summary>
		public object[] ChangePath
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				return _changePath;
			}
		}

		public bool SaveForReplay(EventHub.EventType type)
		{
			// Every event type of this section is kept for replay.
			return true;
		}
		#endregion

		#region Interne Methoden

		internal void DestroyUnnecessaryBlocks(Dictionary<string, long> updates)
		{
			// Walks all pages and the master page without a transaction or a disposal check.
			foreach(Page page in _pages)
				page.DestroyUnnecessaryBlocks(updates);
			if(_masterPage != null)
				_masterPage.DestroyUnnecessaryBlocks(updates);
		}

		internal void DeleteData(Transaction ta)
		{
			// Does nothing on an already disposed section. A null transaction skips the memento.
			if(_disposed)
				return;

			if(ta != null)
				ta.SaveObjectMemento(this);
			foreach(Page page in _pages)
				page.DeleteData(ta);
			if(_masterPage != null)
			{
				_masterPage.DeleteData(ta);
				_masterPage = null;
			}
			// `ClearCompositions` throws once the section is disposed, so it must run before
			// `Dispose`.
			ClearCompositions(ta);
			// After clearing the pages and the master page, the `Revert` call inside `Dispose`
			// finds nothing left to dispose.
			_pages.Clear();
			_owner = null;
			Dispose();
		}

		internal void Dispose()
		{
			if(_disposed)
				return;

			// `Revert` runs before `_disposed` is set, because `Revert` returns at once on a
			// disposed section and `ClearCompositions` throws on it.
			EventHub.DeregisterAllForListener(this);
			Revert();
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		internal void DisposeWithoutRevert()
		{
			if(_disposed)
				return;

			EventHub.DeregisterAllForListener(this);
			// Unlike `Dispose`, the pages and the master page are disposed without revert, and the
			// page list and composition maps keep their contents.
			foreach(Page page in _pages)
				page.DisposeWithoutRevert();
			if(_masterPage != null)
				_masterPage.DisposeWithoutRevert();
			_disposed = true;
			GC.SuppressFinalize(this);
		}

		internal void GetUsedResources(Dictionary<string, bool> usedResourceKeys)
		{
			// Returns without adding anything when the section is already disposed.
			if(_disposed)
				return;

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				// Adds the resource keys used by all pages and by the master page to
				// `usedResourceKeys`.
				foreach(Page page in _pages)
					page.GetUsedResources(usedResourceKeys);
				if(_masterPage != null)
					_masterPage.GetUsedResources(usedResourceKeys);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Setzt geteilte Tabellen zusammen, aktualisiert sie und verteilt alle Elemente neu auf die Seiten.
		/// </summary>
		internal void ArrangeElementsInSectionOnPages(TableChangeProperties tableChangeProperties, int newTableKey, TableChangeData changeData, bool shiftFollowingElements)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// `tableChangeProperties` toggles repeated title or transposition for one table, and
			// `changeData` switches one table's source mode. `newTableKey` marks a freshly added
			// table that must not push anything down. `shiftFollowingElements` decides whether
			// elements below a grown table are moved and pages inserted for it.
			Transaction ta = _owner.StartAndGetTransaction("TA_ArrangeElementsOnPages");
			try
			{
				_owner.WriteLock(ta);
				// Built once from the current pages. It is only read afterwards, for keys that
				// existed before this pass.
				Dictionary<int, int> elementKeyToPageNumber = CreateElementPageDictionary();
				// These four maps are keyed by main table key and filled by `CollectInfos` before
				// the table is rejoined, because rejoining removes the parts and changes where the
				// table ends.
				Dictionary<int, int> oldTableFollowingNotEmptyPage = new Dictionary<int, int>();
				Dictionary<int, int> oldTableFollowingPage = new Dictionary<int, int>();
				Dictionary<int, List<int>> elementsUnderTable = new Dictionary<int, List<int>>();
				Dictionary<int, int> bottomBefore = new Dictionary<int, int>();
				ta.SaveObjectMemento(this);
				foreach(Page page in _pages)
					ta.SaveObjectMemento(this);

				// Tabellen zusammensetzen und aktualisieren
				foreach(Page page in _pages)
				{
					foreach(LayoutElement element in page.InternalElements)
					{
						// Only main tables drive this loop; their part tables are reached through
						// `_partKeys`.
						if(element is TableElement && ((TableElement)element).IsMainElement_Impl)
						{
							TableElement table = (TableElement)element;
							Page lastTablePage = null;
							LayoutElement lastPart = null;
							int pagePosition;
							// For a split table, the last entry of its part list and that part's
							// page describe where the table currently ends. For an unsplit table,
							// the table itself is its last part.
							if(ContainsMainKey(table.Key))
							{
								int lastPartKey = _partKeys[element.Key][_partKeys[element.Key].Count - 1];
								pagePosition = elementKeyToPageNumber[lastPartKey];
								lastTablePage = _pages[pagePosition];
								lastPart = lastTablePage.FindElement(lastPartKey);
							}
							else
							{
								pagePosition = elementKeyToPageNumber[table.Key];
								lastTablePage = (Page)table.Page;
								lastPart = table;
							}
							CollectInfos(table.Key, lastPart, lastTablePage, pagePosition, elementsUnderTable, oldTableFollowingPage, oldTableFollowingNotEmptyPage, bottomBefore);
							// A split table is rejoined. For a freshly added table, the list of
							// elements under it is emptied so that nothing is pushed down.
							if(ContainsMainKey(table.Key))
								AssembleTableElement(ta, elementKeyToPageNumber, table);
							else if(table.Key == newTableKey)
								elementsUnderTable[table.Key].Clear();

							if(tableChangeProperties != null && tableChangeProperties.TableKey == table.Key)
							{
								// Both options flip the table's current state, so requesting the
								// same change twice restores the original.
								if(tableChangeProperties.ChangeRepeatTitle)
								{
									if(table.RepeatsTitle)
										table.SetTitleRepeated_Impl(false, ta);
									else
										table.SetTitleRepeated_Impl(true, ta);
								}
								if(tableChangeProperties.Transpose)
								{
									if(table.Transposed)
										table.SetTransposed_Impl(false, ta);
									else
										table.SetTransposed_Impl(true, ta);
								}
							}
							if(changeData != null && changeData.TableKey == table.Key)
								table.ChangeTableSourceMode(changeData, ta);

							// Table-of-contents tables rebuild their entries; other non-static
							// tables drop removed columns and reload their data from the layer.
							// Static tables keep their contents.
							if(table.TableSourceMode == TableDataSourceMode.TableOfContents)
								table.UpdateTableOfContents(ta);
							else if(table.TableSourceMode != TableDataSourceMode.Static)
							{
								table.RemoveRemovedColumns(ta);
								table.UpdateDataFromLayer(ta);
							}
						}
					}
				}

				int[] keys;
				int[] tops;
				// Gives the element keys with their absolute tops (measured downward from the top
				// of the first page), sorted by top, so elements are placed from the top of the
				// section down.
				CollectElementKeysAndPosition(out keys, out tops);
				int effectiveHeight = EffectiveHeight;
				float[][] rowHeights = new float[keys.Length][];
				// Row heights are computed, and the table scaled if needed, once per table before
				// any placement; `ShiftAndSplitElement` uses them to decide where rows break.
				// Tables and charts have their events re-registered here.
				for(int i = 0; i < keys.Length; i++)
				{
					int pageNumber = elementKeyToPageNumber[keys[i]];
					LayoutElement element = _pages[pageNumber].FindElement(keys[i]);
					if(element is TableElement)
					{
						TableElement table = (TableElement)element;
						rowHeights[i] = AdaptTableHeight(table, effectiveHeight, ta);
						table.DeregisterEvents();
						table.RegisterEvents();
					}
					else if(element.Type == LayoutElementType.Chart)
					{
						ChartElement chart = (ChartElement)element;
						chart.DeregisterEvents();
						chart.RegisterEvents();
					}
				}

				List<LayoutElement> parts = new List<LayoutElement>();
				List<RECTANGLE> partRectangles = new List<RECTANGLE>();
				// For each element in top order, `ShiftAndSplitElement` yields the element and any
				// new part tables with absolute target rectangles. `InsertPartElements` then moves
				// them onto pages and may update the tops of the elements still to come.
				for(int k = 0; k < tops.Length; k++)
				{
					LayoutElement element = FindElement(keys[k]);
					parts.Clear();
					partRectangles.Clear();
					ShiftAndSplitElement(element, tops[k], rowHeights[k], effectiveHeight, parts, partRectangles, ta);
					InsertPartElements(shiftFollowingElements, ta, parts, partRectangles, oldTableFollowingNotEmptyPage, keys, tops, k, elementsUnderTable, bottomBefore);
				}
				// Drops pages that were only needed for a table's former length; it receives the
				// map of pages that directly followed each table's last part.
				RemoveEmptyPagesLeftByShrinkingTables(ta, oldTableFollowingPage);
				foreach(Page page in _pages)
					page.ReorderLayoutElements(ta);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, LayoutExportCoverage exportCoverage, int[] sortedElementKeys, Dictionary<IBackendRenderer, object> rendererHints)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Size and margins are stored as attributes, which both XML constructors read back
			// with default 0.
			XmlElement sectionElement = xmlDoc.CreateElement("section");
			sectionElement.SetAttribute("width", XmlTools.Format(_size.Width));
			sectionElement.SetAttribute("height", XmlTools.Format(_size.Height));
			sectionElement.SetAttribute("headerMargin", XmlTools.Format(_headerMargin));
			sectionElement.SetAttribute("footerMargin", XmlTools.Format(_footerMargin));
			foreach(KeyValuePair<int, int> pair in _compositionKeys)
			{
				// With a filter, a compositionKey is written only when its main table is being
				// saved. `sortedElementKeys` must be sorted ascending for `Array.BinarySearch`.
				// `_partKeys` is not written; loading rebuilds it from these entries and the
				// pages.
				if(sortedElementKeys == null || Array.BinarySearch(sortedElementKeys, pair.Value) >= 0)
				{
					XmlElement compositionElement = xmlDoc.CreateElement("compositionKey");
					compositionElement.SetAttribute("part", XmlTools.Format(pair.Key));
					compositionElement.SetAttribute("main", XmlTools.Format(pair.Value));
					sectionElement.AppendChild(compositionElement);
				}
			}
			foreach(Page page in _pages)
				sectionElement.AppendChild(page.CreateXml(xmlDoc, saveBlocks, exportCoverage, sortedElementKeys, rendererHints));
			// The master page is written after the pages; the XML constructors accept it at any
			// position among the children.
			if(_masterPage != null)
				sectionElement.AppendChild(_masterPage.CreateXml(xmlDoc, saveBlocks, exportCoverage, sortedElementKeys, rendererHints));
			return sectionElement;
		}

		internal void AddPage(Page page, Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// A null transaction skips the memento, as used where no undo step is wanted.
			if(ta != null)
				ta.SaveObjectMemento(this);
			AddPageWithoutTransaction(page);
		}

		internal void AddPageWithoutTransaction(Page page)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Appends without a memento; the XML constructors use this while the section is being
			// built.
			_pages.Add(page);
		}

		internal void AddPage(int index, Page page, Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(ta != null)
				ta.SaveObjectMemento(this);
			// `List.Insert` throws `ArgumentOutOfRangeException` when `index` is negative or
			// greater than the page count.
			_pages.Insert(index, page);
		}

		internal void AddMasterPage(Page masterPage, Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(ta != null)
				ta.SaveObjectMemento(this);
			AddMasterPageWithoutTransaction(masterPage);
		}

		internal void AddMasterPageWithoutTransaction(Page masterPage)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Replaces any existing master page without disposing it.
			_masterPage = masterPage;
		}

		internal int[] GetPartKeys_Impl(int mainKey)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Returns a copy of the part key list, or null when the key is not a split main table.
			if(_partKeys != null && _partKeys.ContainsKey(mainKey))
				return _partKeys[mainKey].ToArray();
			return null;
		}

		internal bool ContainsCompositionKey(int key)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			return _compositionKeys.ContainsKey(key);
		}

		internal int GetCompositionKey(int key)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Returns -1 for a key that is not a part table; main table keys are not entries of
			// `_compositionKeys` and also give -1.
			if(!ContainsCompositionKey(key))
				return -1;
			return _compositionKeys[key];
		}

		internal bool ContainsMainKey(int key)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(_partKeys != null && _partKeys.ContainsKey(key))
				return true;
			return false;
		}

		internal void RemoveMainKey(int key, Transaction ta)
		{
			// No disposal check here. When the key is present, `ta` must not be null. All of its
			// part entries are removed together with the main entry, so the two maps stay in step.
			if(ContainsMainKey(key))
			{
				ta.SaveObjectMemento(this);
				foreach(int partKey in _partKeys[key])
					_compositionKeys.Remove(partKey);
				_partKeys.Remove(key);
			}
		}

		internal void AddCompositionKey(Transaction ta, int key, int mainKey)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// Only `_compositionKeys` changes here, and `Add` throws when the part key is already
			// registered. The matching `_partKeys` entry comes from `AddPartKeys` or
			// `RefreshPartKeys`.
			ta.SaveObjectMemento(this);
			if(_compositionKeys != null)
				_compositionKeys.Add(key, mainKey);
		}

		internal void AddPartKeys(Transaction ta, int mainKey, List<int> partKeys)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			ta.SaveObjectMemento(this);
			if(_partKeys != null)
			{
				// An existing main entry gets the keys appended. A new entry stores the caller's
				// list object itself, so later changes to that list show up in `_partKeys`.
				if(_partKeys.ContainsKey(mainKey))
				{
					foreach(int partKey in partKeys)
						_partKeys[mainKey].Add(partKey);
				}
				else
					_partKeys.Add(mainKey, partKeys);
			}
		}

		internal void ChangeCompositionKey(Transaction ta, int oldKey, int newKey)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// The memento is saved even when `oldKey` is unknown and nothing changes.
			ta.SaveObjectMemento(this);
			if(_compositionKeys != null && _compositionKeys.ContainsKey(oldKey))
			{
				int mainKey = _compositionKeys[oldKey];
				_compositionKeys.Remove(oldKey);
				_compositionKeys.Add(newKey, mainKey);
				// The new key takes the old key's position, so the rejoin order is kept: parts
				// [11, 12, 13] with 12 renamed to 20 become [11, 20, 13]. The part's main key must
				// have a `_partKeys` entry, or the lookup throws `KeyNotFoundException`.
				int position = _partKeys[mainKey].IndexOf(oldKey);
				_partKeys[mainKey].Remove(oldKey);
				_partKeys[mainKey].Insert(position, newKey);
			}
		}

		internal void ChangeMainKey(Transaction ta, int oldKey, int newKey)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			ta.SaveObjectMemento(this);
			if(_partKeys != null && _partKeys.ContainsKey(oldKey))
			{
				// The same list object moves to the new main key, and every part entry in
				// `_compositionKeys` is pointed at the new key.
				List<int> partKeys = _partKeys[oldKey];
				_partKeys.Remove(oldKey);
				_partKeys.Add(newKey, partKeys);
				foreach(int partKey in partKeys)
					_compositionKeys[partKey] = newKey;
			}
		}

		internal Layout Layout
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				return _owner;
			}
		}

		internal void AdaptWidth(int mainKey, float xScale, float yScale)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_AdaptWidth");
			try
			{
				_owner.WriteLock(ta);
				ta.SaveObjectMemento(this);
				// Repositions one main table for a rotated format. The current width becomes the
				// new height, x is scaled by `xScale`, and the distance below the header is scaled
				// by `yScale` with the height kept. With W=800, H=1000, header 50, top 900 and
				// yScale 0.8: top = 800 − 40 − (1000 − 50 − 900)·0.8 = 720.
				int rotatedHeight = _size.Width;
				int scaledHeaderMargin = (int)(_headerMargin * yScale);
				LayoutElement element = FindElement(mainKey);
				RECTANGLE rect = element.Rectangle;
				rect.Left = (int)(rect.Left * xScale);
				rect.Right = (int)(rect.Right * xScale);
				int height = rect.AbsHeight;
				rect.Top = rotatedHeight - scaledHeaderMargin - (int)((_size.Height - _headerMargin - rect.Top) * yScale);
				// Rectangles use y growing upward here, so the bottom lies `height` below the top.
				rect.Bottom = rect.Top - height;
				element.SetBoundingRectangle(rect);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal int PageCount
		{
			get
			{
				if(_disposed)
					throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

				// A null page list counts as zero pages.
				if(_pages == null)
					return 0;
				return _pages.Count;
			}
		}

		internal void SetHeaderMargin_Impl(int value, bool reArrange, bool arrangeImmediately)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_SetHeaderMargin");
			try
			{
				_owner.WriteLock(ta);
				ta.SaveObjectMemento(this);
				// A header margin is accepted when 0 ≤ value < 0.9·H − footer. With H=1000 and
				// footer 100, values up to 799 pass and 800 throws.
				if(value >= 0 && value < _size.Height * 0.9 - _footerMargin)
					_headerMargin = value;
				else
					throw new ArgumentOutOfRangeException("Err_MarginsNearOverlapping");

				if(reArrange)
				{
					foreach(Page page in _pages)
					{
						foreach(LayoutElement element in page.InternalElements)
						{
							// Main tables whose top lies above the new header line (top > H −
							// header) are moved down to start on it. With H=1000, header 80 and
							// top 950, the shift is 920 − 950 = −30.
							if(element is TableElement && ((TableElement)element).IsMainElement_Impl && element.Rectangle.Top > _size.Height - _headerMargin)
							{
								RECTANGLE rect = element.Rectangle;
								rect.Shift(0, _size.Height - _headerMargin - element.Rectangle.Top);
								element.SetBoundingRectangle(rect);
							}
						}
					}
				}
				// The layout pass re-splits the moved tables to fit the new usable height.
				if(arrangeImmediately)
					ArrangeElementsInSectionOnPages();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal void SetFooterMargin_Impl(int value, bool reArrange, bool arrangeImmediately)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction("TA_SetFooterMargin");
			try
			{
				_owner.WriteLock(ta);
				ta.SaveObjectMemento(this);
				// A footer margin is accepted when 0 ≤ value < 0.9·H − header, mirroring the
				// header check.
				if(value >= 0 && value < _size.Height * 0.9 - _headerMargin)
					_footerMargin = value;
				else
					throw new ArgumentOutOfRangeException("Err_MarginsNearOverlapping");

				if(reArrange)
				{
					foreach(Page page in _pages)
					{
						foreach(LayoutElement element in page.InternalElements)
						{
							// Main tables whose top lies at or below the footer margin are shifted
							// up by footer + 10% of the height. With H=1000, footer 60 and top 40,
							// the top moves up by 160, to 200.
							if(element is TableElement && ((TableElement)element).IsMainElement_Impl && element.Rectangle.Top <= _footerMargin)
							{
								RECTANGLE rect = element.Rectangle;
								rect.Shift(0, _footerMargin + (int)(_size.Height * 0.1));
								element.SetBoundingRectangle(rect);
							}
						}
					}
				}
				if(arrangeImmediately)
					ArrangeElementsInSectionOnPages();
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal void ClearCompositions(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			// A null transaction skips the memento, as `Revert` does while tearing down.
			if(ta != null)
				ta.SaveObjectMemento(this);
			if(_compositionKeys != null)
			{
				// Both maps are cleared in place, so they stay in step.
				_compositionKeys.Clear();
				_partKeys.Clear();
			}
		}

		internal void RefreshPartKeys(Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(ta != null)
				ta.SaveObjectMemento(this);
			// Rebuilt from scratch: pages in order and elements in page order give each main table
			// its parts in reading order. Composition entries whose part is on no page get no
			// entry, and the master page is not scanned.
			_partKeys = new Dictionary<int, List<int>>();
			foreach(Page page in _pages)
			{
				foreach(LayoutElement element in page.InternalElements)
				{
					if(_compositionKeys.ContainsKey(element.Key))
					{
						int mainKey = _compositionKeys[element.Key];
						if(_partKeys.ContainsKey(mainKey))
							_partKeys[mainKey].Add(element.Key);
						else
						{
							List<int> partKeys = new List<int>();
							partKeys.Add(element.Key);
							_partKeys.Add(mainKey, partKeys);
						}
					}
				}
			}
		}

		internal void TakeOverMasterElements(Transaction ta, Section section)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			ta.SaveObjectMemento(this);
			Page masterPage = (Page)section.MasterPage;
			if(masterPage != null)
			{
				// Each master element of the other section is written to its own stream by that
				// section's owner and read into this section's master page. Elements already there
				// are kept.
				foreach(LayoutElement element in masterPage.InternalElements)
				{
					using(MemoryStream stream = new MemoryStream())
					{
						section._owner.SaveElementsToStream(stream, new int[] {element.Key});
						stream.Position = 0;
						_owner.InsertElementsFromStream(_masterPage, stream);
					}
				}
			}
		}

		internal LayoutElement[] GetPartElements(int mainKey)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			List<LayoutElement> result = new List<LayoutElement>();
			if(ContainsMainKey(mainKey))
			{
				// Parts are searched in each page's `PartElements` in the order of `_partKeys`.
				// Parts not found are left out, and a key that is not a split main table gives an
				// empty array.
				foreach(int partKey in _partKeys[mainKey])
				{
					bool found = false;
					foreach(Page page in _pages)
					{
						foreach(LayoutElement element in page.PartElements)
						{
							if(element.Key == partKey)
							{
								result.Add(element);
								found = true;
								break;
							}
						}
						if(found)
							break;
					}
				}
			}
			return result.ToArray();
		}

		internal void RemovePageFromArray(Page page, Transaction ta)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			if(ta != null)
				ta.SaveObjectMemento(this);
			// Only the reference is dropped; the page is neither disposed nor put on the owner's
			// removed-page list.
			if(_pages.Contains(page))
				_pages.Remove(page);
		}

		internal LayoutElement FindElement(int key)
		{
			if(_disposed)
				return null;

			LayoutElement element = null;
			// Pages are searched in order before the master page, so the first match wins; a
			// disposed section finds nothing.
			foreach(Page page in _pages)
			{
				element = page.FindElement(key);
				if(element != null)
					return element;
			}
			if(_masterPage != null)
			{
				element = _masterPage.FindElement(key);
				if(element != null)
					return element;
			}
			return null;
		}

		internal int GetPagePosition(Page page)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				// Matches by page key rather than by reference, so another `Page` instance with
				// the same key is found too; -1 means the page is not in this section.
				_owner.ReadLock(ta);
				_owner.LoadNow();
				for(int i = 0; i < _pages.Count; i++)
				{
					if(_pages[i].Key == page.Key)
						return i;
				}
				return -1;
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal bool IsMasterPage(int pageKey)
		{
			// False when there is no master page or its key differs.
			if(_masterPage == null || _masterPage.Key != pageKey)
				return false;
			return true;
		}

		internal ISection DuplicateTo(ILayout ilayout, int index, bool onlyMasterPage)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_owner.LoadNow();
			Layout layout = (Layout)ilayout;
			// `index` may equal the target layout's section count, which appends the copy at the
			// end.
			if(index < 0 || index > layout.SectionCount)
				throw new ArgumentOutOfRangeException("Err_InvalidSectionIndex");

			// The new section is first inserted at this section's position (or at the end of a
			// layout with fewer sections) and then moved to index.
			int sectionPosition = _owner.GetSectionPosition(this);
			// One stream per page (each page's elements go to the copy's page of that index) and
			// the master page's stream.
			List<MemoryStream> pageStreams = new List<MemoryStream>();
			// Holds the master page's elements; the source layout's transaction only serializes,
			// and a second transaction on the target layout builds the copy.
			using(TempCacheStream stream = new TempCacheStream(Backend.CacheManager))
			{
				Transaction ta = _owner.StartAndGetTransaction("TA_CopySection");
				try
				{
					_owner.WriteLock(ta);
					ta.SaveObjectMemento(this);
					List<int> elementKeys = new List<int>();
					if(!onlyMasterPage)
					{
						foreach(Page page in _pages)
						{
							// A table part stands for its main table in Page.Elements; the main goes with its own page.
							List<int> pageKeys = new List<int>();
							foreach(LayoutElement element in page.Elements)
								if(element.ManagedPage == page)
									pageKeys.Add(element.Key);
							// One stream per source page keeps page boundaries, so page i of the
							// copy receives exactly the elements of page i here.
							pageStreams.Add(new MemoryStream());
							_owner.SaveElementsToStream(pageStreams[pageStreams.Count - 1], pageKeys.ToArray());
						}
					}
					if(_masterPage != null)
					{
						foreach(LayoutElement element in _masterPage.Elements)
							elementKeys.Add(element.Key);
					}
					// Written even with an empty key list, so the target always has a master
					// stream to read.
					_owner.SaveElementsToStream(stream, elementKeys.ToArray());
				}
				catch
				{
					_owner.RollbackTransaction();
					throw;
				}
				finally
				{
					_owner.CommitTransaction();
				}

				ta = layout.StartAndGetTransaction("TA_InsertSection");
				try
				{
					layout.WriteLock(ta);
					ta.SaveObjectMemento(layout);
					// `Math.Min` keeps the insert position valid when the target layout has fewer
					// sections than the source position.
					Section section = (Section)layout.InsertSection(Math.Min(sectionPosition, layout.SectionCount), _size, _headerMargin, _footerMargin);
					for(int i = 0; i < pageStreams.Count; i++)
					{
						pageStreams[i].Position = 0;
						// Pages that the new section already has are filled first, and further
						// pages are inserted as needed. With `onlyMasterPage` no page streams
						// exist, and the copy keeps the pages `InsertSection` gave it.
						layout.InsertElementsFromStream(i < section.PageCount ? section.GetPages()[i] : section.InsertPage(i), pageStreams[i]);
					}
					stream.Position = 0;
					layout.InsertElementsFromStream(section.MasterPage, stream);
					layout.SetSectionPosition(section, index);
					// Tables copied as whole main elements are split again over the copy's pages.
					section.ArrangeElementsInSectionOnPages();
					return section;
				}
				catch
				{
					layout.RollbackTransaction();
					throw;
				}
				finally
				{
					layout.CommitTransaction();
				}
			}
		}

		/// <summary>
		/// Setzt die Teile einer über mehrere Seiten geteilten Tabelle wieder zum Hauptelement zusammen.
		/// </summary>
		internal void AssembleTableElement(Transaction ta, Dictionary<int, int> elementKeyToPageNumber, TableElement mainElement)
		{
			// `elementKeyToPageNumber` may be null, in which case it is built here. The main key
			// must have a `_partKeys` entry, or the lookup throws.
			ta.SaveObjectMemento(this);
			if(elementKeyToPageNumber == null)
				elementKeyToPageNumber = CreateElementPageDictionary();

			// Starts from the main table's current height (top minus bottom, y upward); each part
			// adds its body rows to it.
			int height = mainElement.Rectangle.Top - mainElement.Rectangle.Bottom;
			foreach(int partKey in _partKeys[mainElement.Key])
			{
				Page partPage = _pages[elementKeyToPageNumber[partKey]];
				TableElement partTable = (TableElement)partPage.FindElement(partKey);
				// The main table grows with every part it takes in, so the row offset for each
				// part is the main's row count at that moment.
				int rowOffset = mainElement.RowNumber_Impl;

				// Selektion übernehmen
				foreach(long cellKey in partTable.SelectedCellKeys_Impl)
				{
					// Cell keys carry the row in the high 32 bits and the column in the low ones.
					// With a repeated title, part row 0 is the title copy and its selection is
					// dropped. For a main with 10 rows, part cell (3, 2) becomes row 3 − 1 + 10 =
					// 12, so the key is (12 << 32) + 2.
					int cellRow = (int)(cellKey >> 32);
					if(!partTable.RepeatsTitle || cellRow != 0)
					{
						if(partTable.RepeatsTitle)
							cellRow--;
						cellRow += rowOffset;
						int cellColumn = (int)cellKey;
						mainElement.SelectCell_Impl(((long)cellRow << 32) + cellColumn, ta);
					}
				}
				if(partTable.ActiveCell > -1L)
				{
					int activeRow = (int)(partTable.ActiveCell >> 32);
					if(!partTable.RepeatsTitle || activeRow != 0)
					{
						if(partTable.RepeatsTitle)
							activeRow--;
						activeRow += rowOffset;
						int activeColumn = (int)partTable.ActiveCell;
						mainElement.ActiveCell = ((long)activeRow << 32) + activeColumn;
					}
				}

				// Zeilen übernehmen
				int targetRow = mainElement.RowNumber_Impl;
				// Static and table-of-contents tables take over the part's cell strings,
				// transposed bound tables its column ids, and other bound tables its object keys.
				// In every case the part's repeated title row is skipped.
				if(mainElement.TableSourceMode == TableDataSourceMode.Static || mainElement.TableSourceMode == TableDataSourceMode.TableOfContents)
				{
					string[][] rowStrings;
					if(mainElement.RepeatsTitle)
					{
						rowStrings = new string[partTable.RowNumber_Impl - 1][];
						for(int r = 0; r < partTable.RowNumber_Impl - 1; r++)
							rowStrings[r] = partTable.GetRowStrings_Impl(r + 1);
					}
					else
					{
						rowStrings = new string[partTable.RowNumber_Impl][];
						for(int r = 0; r < partTable.RowNumber_Impl; r++)
							rowStrings[r] = partTable.GetRowStrings_Impl(r);
					}
					mainElement.AddRows_Impl(rowStrings, ta);
				}
				else if(mainElement.Transposed)
				{
					int[] columnIds;
					if(mainElement.RepeatsTitle)
					{
						columnIds = new int[partTable.RowNumber_Impl - 1];
						for(int r = 0; r < partTable.RowNumber_Impl - 1; r++)
							columnIds[r] = partTable.GetRowColumnID_Impl(r + 1);
					}
					else
					{
						columnIds = new int[partTable.RowNumber_Impl];
						for(int r = 0; r < partTable.RowNumber_Impl; r++)
							columnIds[r] = partTable.GetRowColumnID_Impl(r);
					}
					mainElement.AddRows_Impl(columnIds, ta);
				}
				else
				{
					int[] objectKeys;
					if(mainElement.RepeatsTitle)
					{
						objectKeys = new int[partTable.RowNumber_Impl - 1];
						for(int r = 0; r < partTable.RowNumber_Impl - 1; r++)
							objectKeys[r] = partTable.GetRowObjectKey_Impl(r + 1);
					}
					else
					{
						objectKeys = new int[partTable.RowNumber_Impl];
						for(int r = 0; r < partTable.RowNumber_Impl; r++)
							objectKeys[r] = partTable.GetRowObjectKey_Impl(r);
					}
					mainElement.AddRows_Impl(objectKeys, ta);
				}

				// Formate übernehmen
				int firstRow = 0;
				if(mainElement.RepeatsTitle)
					firstRow = 1;
				// Formats of part row r go to main row `targetRow`. Horizontal line r + 1 is the
				// line below row r. Each part format is turned into a number in the main table's
				// own format list before it is set.
				for(int r = firstRow; r < partTable.RowNumber_Impl; r++)
				{
					if(partTable.ContainsRowCellFormat_Impl(r))
						mainElement.SetLocalRowCellFormat_Impl(targetRow, mainElement.GetCellFormatNumber_Impl(partTable.GetLocalRowCellFormat_Impl(r)), ta);
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						if(partTable.ContainsSingleCellFormat_Impl(r, column))
							mainElement.SetSingleCellFormat_Impl(targetRow, column, mainElement.GetCellFormatNumber_Impl(partTable.GetLocalSingleCellFormat_Impl(r, column)), ta);
					}
					if(partTable.ContainsHorizontalLineFormat_Impl(r + 1))
						mainElement.SetLocalHorizontalLineFormat_Impl(targetRow + 1, partTable.GetHorizontalLineFormat_Impl(r + 1), ta);
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						if(partTable.ContainsSingleHorizontalLineFormat_Impl(r + 1, column))
							mainElement.SetHorizontalLineFormat_Impl(targetRow + 1, column, mainElement.GetLineFormatNumber_Impl(partTable.GetSingleHorizontalLineFormat_Impl(r + 1, column)), ta);
					}
					for(int line = 0; line < partTable.ColumnCount + 1; line++)
					{
						if(partTable.ContainsSingleVerticalLineFormat_Impl(r, line))
							mainElement.SetVerticalLineFormat_Impl(targetRow, line, mainElement.GetLineFormatNumber_Impl(partTable.GetSingleVerticalLineFormat_Impl(r, line)), ta);
					}
					targetRow++;
				}

				float[] partRowHeights = partTable.GetCurrentRowHeights_Impl();
				float partHeight = 0f;
				// Part height comes from its current row heights, without the title row when
				// repeated. Rows [20, 15, 15] add 30.
				for(int r = 0; r < partRowHeights.Length; r++)
				{
					if(r != 0 || !mainElement.RepeatsTitle)
						partHeight += partRowHeights[r];
				}
				height += (int)partHeight;
				// The rejoined part leaves its page; its key is dropped from both maps by
				// `RemoveMainKey` below.
				partPage.RemoveElement(partTable, ta);
			}
			// Keeps the main table's top and left/right edges and moves its bottom down by the
			// collected height.
			mainElement.SetBoundingRectangle(new RECTANGLE(mainElement.Rectangle.Left, mainElement.Rectangle.Top, mainElement.Rectangle.Right, mainElement.Rectangle.Top - height));
			RemoveMainKey(mainElement.Key, ta);
		}

		internal void DeletePageFromSection(int index)
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			_owner.LoadNow();
			Transaction ta = _owner.StartAndGetTransaction("TA_DeletePage");
			try
			{
				_owner.WriteLock(ta);
				// The memento comes before validation, so a failed delete is rolled back cleanly.
				ta.SaveObjectMemento(this);
				if(_pages == null || index >= _pages.Count || _pages[index] == null)
					throw new ArgumentOutOfRangeException();

				Page page = _pages[index];
				int pageKey = page.Key;
				// Refused when elements in other sections still refer to content on this page.
				int[] referencingKeys = page.GetExternalReferencingKeys();
				if(referencingKeys.Length > 0)
					throw new InvalidOperationException("Err_ExternalReferencesToPage");

				EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {pageKey});
				bool tableAssembled = false;
				Dictionary<int, int> elementKeyToPageNumber = null;
				foreach(LayoutElement element in page.InternalElements)
				{
					// Elements that have a z-value at the owner are deleted with the page. A part
					// table is instead rejoined into its main table on another page, so its rows
					// survive the delete.
					if(_owner.ContainsZValue_Impl(element.Key))
						element.Delete();
					else if(element is TableElement && ContainsCompositionKey(element.Key))
					{
						// The page map is built once, lazily, only if a part table is actually
						// found.
						if(elementKeyToPageNumber == null)
							elementKeyToPageNumber = CreateElementPageDictionary();
						int mainKey = GetCompositionKey(element.Key);
						TableElement mainTable = (TableElement)FindElement(mainKey);
						AssembleTableElement(ta, elementKeyToPageNumber, mainTable);
						tableAssembled = true;
					}
				}
				_pages.Remove(page);
				_owner.AddRemovedPage(page);
				// A rejoined table must be split again over the remaining pages.
				if(tableAssembled)
					ArrangeElementsInSectionOnPages();
				EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true, new object[] {pageKey});
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		internal IPage GetFirstPage()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			Transaction ta = _owner.StartAndGetTransaction(null);
			try
			{
				_owner.ReadLock(ta);
				// Throws `NullReferenceException` when the section has no pages or the first entry
				// is null.
				if(_pages == null || _pages.Count == 0 || _pages[0] == null)
					throw new NullReferenceException();
				return _pages[0];
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
		}

		/// <summary>
		/// Entfernt bis auf die erste alle leeren Seiten am Ende des Abschnittes.
		/// </summary>
		internal int[] RemoveEmptyPagesAtSectionEnd()
		{
			if(_disposed)
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);

			List<int> response = new List<int>();
			Transaction ta = _owner.StartAndGetTransaction("TA_RemoveEmptyPages");
			try
			{
				_owner.WriteLock(ta);
				// Fires a pre event for each trailing empty page, from the end down to index 1, so
				// page 0 is never announced. With [full, empty, empty], events go out for pages 2
				// and 1, both are removed, and the result lists their keys last first.
				for(int i = _pages.Count - 1; i > 0 && _pages[i].ElementCount == 0; i--)
					EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {_pages[i].Key});

				// Stops at the first non-empty page from the end and always leaves at least one
				// page. Empty pages in the middle stay, unlike in `RemoveEmptyPages`.
				while(_pages.Count > 1 && _pages[_pages.Count - 1].ElementCount == 0)
				{
					response.Add(_pages[_pages.Count - 1].Key);
					Page page = _pages[_pages.Count - 1];
					_pages.RemoveAt(_pages.Count - 1);
					_owner.AddRemovedPage(page);
				}
				// A single post event covers all removals and is skipped when nothing was removed.
				if(response.Count > 0)
					EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true);
			}
			catch
			{
				_owner.RollbackTransaction();
				throw;
			}
			finally
			{
				_owner.CommitTransaction();
			}
			return response.ToArray();
		}

		internal void CollectReferencingElements(int[] refKeys, List<int> result)
		{
			// Adds the keys of elements on any page or the master page that refer to one of the
			// sorted `refKeys`.
			foreach(Page page in _pages)
				page.CollectReferencingElements(refKeys, result);
			if(_masterPage != null)
				_masterPage.CollectReferencingElements(refKeys, result);
		}

		internal void CollectReferencingElements(int mapKey, int[] mapLayerKeys, List<int> result)
		{
			// Same walk as above, for references to one map and its layer keys.
			foreach(Page page in _pages)
				page.CollectReferencingElements(mapKey, mapLayerKeys, result);
			if(_masterPage != null)
				_masterPage.CollectReferencingElements(mapKey, mapLayerKeys, result);
		}

		internal TableElement[] GetDirtyTables()
		{
			List<TableElement> result = new List<TableElement>();
			foreach(Page page in _pages)
			{
				foreach(LayoutElement element in page.Elements)
				{
					if(element is TableElement)
					{
						TableElement table = (TableElement)element;
						// The `Contains` check keeps each table once even when it is listed on
						// more than one page.
						if(table.TableDirty && !result.Contains(table))
							result.Add(table);
					}
				}
			}
			return result.ToArray();
		}

		internal void UpdateLanguage(string languageCode)
		{
			// The master page is updated first, then every page in order.
			if(_masterPage != null)
				_masterPage.UpdateLanguage(languageCode);
			foreach(Page page in _pages)
				page.UpdateLanguage(languageCode);
		}

		#endregion

		#region Private Methoden

		private void Revert()
		{
			if(_disposed)
				return;

			// Disposes the pages and the master page and empties the composition maps. It does
			// nothing once the section is disposed, so it must run before `_disposed` is set.
			foreach(Page page in _pages)
				page.Dispose();
			_pages.Clear();
			if(_masterPage != null)
				_masterPage.Dispose();
			_masterPage = null;
			ClearCompositions(null);
		}

		private void HandleMyEvents(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
		{
			// Events from other senders, and all events while the owner is closed, are ignored.
			if(sender != this)
				return;
			if(!_owner.IsOpen)
				return;

			switch(type)
			{
				case EventHub.EventType.SizeChanged:
					if(postEvent)
					{
						// The redraw rectangle covers the whole page at the new size: left 0, top
						// H, right W, bottom 0.
						foreach(Page page in _pages)
							page.AddRedrawRectangle(new RECTANGLE(0, _size.Height, _size.Width, 0), true);
						if(_masterPage != null)
							_masterPage.AddRedrawRectangle(new RECTANGLE(0, _size.Height, _size.Width, 0), true);
					}
					break;
			}
		}

		/// <summary>
		/// Verteilt die Teile eines Elements auf die Seiten und verschiebt ggf. die Elemente unter einer Tabelle.
		/// </summary>
		private void InsertPartElements(bool shiftFollowingElements, Transaction ta, List<LayoutElement> parts, List<RECTANGLE> partRectangles, Dictionary<int, int> oldTableFollowingNotEmptyPage, int[] keys, int[] tops, int k, Dictionary<int, List<int>> elementsUnderTable, Dictionary<int, int> bottomBefore)
		{
			for(int i = 0; i < parts.Count; i++)
			{
				// Part rectangles arrive in absolute top-down coordinates, with page n starting at
				// n·H. Using (Bottom − 1) / H puts a part that ends exactly on a page boundary on
				// the earlier page. With H=1000, bottom 1500 gives page 1 and bottom 1000 gives
				// page 0.
				int pageNumber = (partRectangles[i].Bottom - 1) / _size.Height;
				if(i == 0 && parts[0] is TableElement)
				{
					// Only the first part of a table triggers page handling, and only when both
					// the call and the backend setting allow elements under the table to be
					// pushed.
					if(shiftFollowingElements && _owner.Project.Backend.ShiftElementsUnderTable)
					{
						for(int p = 0; p < parts.Count; p++)
						{
							// A page is inserted for each part slot that lies past the last page,
							// or that holds the first non-empty page which followed the table
							// before, so that page is pushed behind the grown table.
							if(pageNumber + p >= _pages.Count || _pages[pageNumber + p].Key == oldTableFollowingNotEmptyPage[parts[0].Key])
							{
								if(CanInsertPage(pageNumber + p))
									InsertPage(pageNumber + p);
							}
						}
						int[] underKeys = elementsUnderTable[parts[0].Key].ToArray();
						if(underKeys.Length > 0)
						{
							// Converts the last part's absolute bottom into y-up page coordinates.
							// With H=1000, the last part on page 2 and bottom 2600, it is 600 from
							// the page top, so `tableBottom` is 400. The shift is the new bottom
							// minus the bottom recorded before the pass.
							int tableBottom = _size.Height - (partRectangles[partRectangles.Count - 1].Bottom - (pageNumber + partRectangles.Count - 1) * _size.Height);
							int shift = tableBottom - bottomBefore[parts[0].Key];
							Page lastTablePage = _pages[pageNumber + partRectangles.Count - 1];
							int highestTop = -1;
							LayoutElement[] underElements = new LayoutElement[underKeys.Length];
							for(int u = 0; u < underKeys.Length; u++)
							{
								underElements[u] = FindElement(underKeys[u]);
								// `highestTop` is the top of the highest element below the table
								// that would drop below the page bottom once shifted. It stays -1
								// when nothing would.
								if(underElements[u].Rectangle.Top > tableBottom && underElements[u].Rectangle.Bottom + shift < 0 && underElements[u].Rectangle.Top > highestTop)
									highestTop = underElements[u].Rectangle.Top;
							}
							Page newPage = null;
							for(int u = 0; u < underElements.Length; u++)
							{
								LayoutElement under = underElements[u];
								// Tables and elements above `highestTop` move to the table's last
								// page and are shifted if their top lies above the new bottom. The
								// element that would fall off, and everything below it, goes
								// unshifted to one new page inserted after the table.
								if(under.Rectangle.Top > highestTop || under is TableElement)
								{
									if(under.ManagedPage.Key != lastTablePage.Key)
									{
										under.ManagedPage.RearrangeFromPage(under, ta);
										under.ManagedPage = lastTablePage;
										lastTablePage.ArrangeToPage(under, ta);
									}
									if(under.Rectangle.Top > tableBottom)
										under.Shift(new Vector(0, shift));
								}
								else
								{
									if(newPage == null)
										newPage = (Page)InsertPage(pageNumber + partRectangles.Count);
									if(under.ManagedPage.Key != newPage.Key)
									{
										under.ManagedPage.RearrangeFromPage(under, ta);
										under.ManagedPage = newPage;
										newPage.ArrangeToPage(under, ta);
									}
								}
							}
						}
						// Later elements may have moved, so their absolute tops are recomputed
						// from their current page and rectangle. The main loop then places them at
						// their new positions; the `tops` array is not re-sorted.
						for(int p = k + 1; p < keys.Length; p++)
						{
							LayoutElement following = FindElement(keys[p]);
							int position = GetPagePosition((Page)following.Page);
							tops[p] = _size.Height - following.Rectangle.Top + position * _size.Height;
						}
					}
					else
					{
						// Without shifting, pages are only appended when the table's parts run
						// past the last page.
						for(int p = 0; p < parts.Count; p++)
						{
							if(pageNumber + p >= _pages.Count)
								InsertPage(pageNumber + p);
						}
					}
				}
				// Converts to y-up coordinates of the target page. With H=1000 and page 1, top
				// 1100 and bottom 1400 become 100 and 400 within the page, then 900 and 600.
				RECTANGLE rect = partRectangles[i];
				rect.Top = rect.Top - pageNumber * _size.Height;
				rect.Bottom = rect.Bottom - pageNumber * _size.Height;
				rect.Top = _size.Height - rect.Top;
				rect.Bottom = _size.Height - rect.Bottom;
				partRectangles[i] = rect;
				// A part whose page differs is taken off its old page's arrangement and added to
				// the target page before it is positioned.
				if(parts[i].ManagedPage.Key != _pages[pageNumber].Key)
				{
					parts[i].ManagedPage.RearrangeFromPage(parts[i], ta);
					parts[i].ManagedPage = _pages[pageNumber];
					_pages[pageNumber].ArrangeToPage(parts[i], ta);
				}
				RECTANGLE target = partRectangles[i];
				RECTANGLE current = parts[i].Rectangle;
				// Moves the part by the offset of its left/top edge to the target, keeping its
				// size.
				parts[i].Shift(new Vector(target.Left - current.Left, target.Top - current.Top));
			}
			for(int i = 0; i < parts.Count; i++)
			{
				// All placed table parts are marked as no longer dirty, so `GetDirtyTables` does
				// not report them.
				if(parts[i] is TableElement)
				{
					TableElement table = (TableElement)parts[i];
					table.SetTableDirty_Impl(false, ta);
				}
			}
		}

		/// <summary>
		/// Teilt eine Tabelle, die nicht auf die Seite passt, in mehrere Teiltabellen auf.
		/// </summary>
		private void SplitTableElement(int top, float[] rowHeights, LayoutElement le, List<LayoutElement> parts, List<RECTANGLE> partRectangles, Transaction ta)
		{
			// `top` is absolute, measured downward from the top of the first page.
			ta.SaveObjectMemento(this);
			int effectiveHeight = EffectiveHeight;
			TableElement mainTable = (TableElement)le;
			List<int> partKeys = new List<int>();
			List<int> rowsPerPart = new List<int>();
			List<int> partHeights = new List<int>();
			int pageNumber = (int)((float)top / (float)_size.Height);
			// Room on the starting page runs from `top` down to the footer and is capped at the
			// usable height. With H=1000, margins of 50 and 50, and top 1300: page 1, offset 300,
			// so the room is min(900, 1000 − 300 − 50) = 650.
			int availableHeight = Math.Min(effectiveHeight, _size.Height - (top - pageNumber * _size.Height) - _footerMargin);
			int firstPage = (int)((float)top / (float)_size.Height);
			bool startOnNextPage = false;
			// If not even padding plus the first two rows fit, the whole table starts at the top
			// of the next page with the full usable height.
			if(rowHeights.Length > 1 && availableHeight < (int)(2f * mainTable.CellPadding_Impl + rowHeights[0] + rowHeights[1]))
			{
				availableHeight = effectiveHeight;
				firstPage++;
				startOnNextPage = true;
			}

			// Zeilen auf die Teile verteilen
			int row = 0;
			// Greedy fill: each part starts with 2·padding, and later parts with a repeated title
			// add the title once if it fits. Rows are then added while the truncated height stays
			// within the room. With padding 2, rows [30, 20, 20, 20, 20], a first room of 60 and
			// 100 after that, part 0 takes 2 rows (54) and part 1 takes title plus 3 rows (94).
			while(row < rowHeights.Length)
			{
				float height = 2f * mainTable.CellPadding_Impl;
				int rowCount = 0;
				int titleHeight = 0;
				while(true)
				{
					if(row > 0 && mainTable.RepeatsTitle && rowsPerPart.Count > 0 && titleHeight == 0 && height + rowHeights[0] < availableHeight)
					{
						height += rowHeights[0];
						titleHeight = (int)rowHeights[0];
					}
					// The loop can only advance when the next row fits. `AdaptTableHeight`
					// beforehand scales a table whose padding, title row and some other row
					// together exceed the usable height.
					if(row == rowHeights.Length || (int)(height + rowHeights[row]) > availableHeight)
						break;
					rowCount++;
					height += rowHeights[row];
					row++;
				}
				rowsPerPart.Add(rowCount);
				partHeights.Add((int)height);
				availableHeight = effectiveHeight;
			}

			// Teiltabellen erzeugen
			row = rowsPerPart[0];
			// Part 0 stays in the main table; `row` starts at the first row after it, and parts 1
			// and up become new tables with fresh keys.
			for(int part = 1; part < rowsPerPart.Count; part++)
			{
				TableElement partTable = null;
				// Rectangle in y-up page coordinates directly below the header line;
				// `InsertPartElements` moves the part to its actual page later.
				RECTANGLE partRectangle = new RECTANGLE(le.Rectangle.Left, _size.Height - _headerMargin, le.Rectangle.Right, _size.Height - _headerMargin - partHeights[part]);
				if(mainTable.TableSourceMode == TableDataSourceMode.Static || mainTable.TableSourceMode == TableDataSourceMode.TableOfContents)
				{
					List<string[]> rowStrings = new List<string[]>();
					List<float> partRowHeights = new List<float>();
					if(mainTable.RepeatsTitle)
					{
						rowStrings.Add(mainTable.GetRowStrings_Impl(0));
						partRowHeights.Add(rowHeights[0]);
					}
					for(int r = 0; r < rowsPerPart[part]; r++)
					{
						rowStrings.Add(mainTable.GetRowStrings_Impl(row + r));
						partRowHeights.Add(rowHeights[row + r]);
					}
					if(mainTable.TableSourceMode == TableDataSourceMode.Static)
					{
						partTable = new TableElement(_owner, le.ManagedPage, partRectangle, _owner.CreateElementKey(), rowStrings.ToArray(), mainTable.RelativeColumnWidths, mainTable.StatisticStrings, mainTable.GetTableCellFormat(), mainTable.GetHorizontalTableLineFormat(), mainTable.GetVerticalTableLineFormat(), -1, false, mainTable.RepeatsTitle, mainTable.SupportMultiLineText, mainTable.AutoWrap, mainTable.Transposed);
					}
					else if(mainTable.TableSourceMode == TableDataSourceMode.TableOfContents)
					{
						// Table-of-contents parts also receive the entries for their own body
						// rows.
						List<EntryInfo> entries = new List<EntryInfo>();
						for(int r = 0; r < rowsPerPart[part]; r++)
							entries.Add(mainTable.GetTOCEntry(row + r));
						partTable = new TableElement(_owner, le.ManagedPage, partRectangle, _owner.CreateElementKey(), mainTable.StatisticStrings, rowStrings.ToArray(), entries.ToArray(), mainTable.GetTableCellFormat(), mainTable.TOCFormat, -1, mainTable.SupportMultiLineText, mainTable.AutoWrap);
					}
					partTable.SetCurrentRowHeights(partRowHeights, ta);
				}
				else
				{
					List<float> partRowHeights = new List<float>();
					if(mainTable.Transposed)
					{
						List<int> columnIds = new List<int>();
						if(mainTable.RepeatsTitle)
						{
							partRowHeights.Add(rowHeights[0]);
							columnIds.Add(mainTable.GetRowColumnID_Impl(0));
						}
						for(int r = 0; r < rowsPerPart[part]; r++)
						{
							columnIds.Add(mainTable.GetRowColumnID_Impl(row + r));
							partRowHeights.Add(rowHeights[row + r]);
						}
						int[] columnObjectKeys = mainTable.GetColumnObjectKeys();
						partTable = new TableElement(_owner, le.ManagedPage, _owner.CreateElementKey(), partRectangle, mainTable.TableSourceMode, mainTable.SourceLayer, mainTable.SourceMapLayer, columnObjectKeys, columnIds.ToArray(), mainTable.RelativeColumnWidths, mainTable.Formula, mainTable.GetTableCellFormat(), mainTable.GetHorizontalTableLineFormat(), mainTable.GetVerticalTableLineFormat(), -1, mainTable.StatisticStrings, mainTable.ShowTitles, mainTable.RepeatsTitle, mainTable.SupportMultiLineText, false, mainTable.Transposed, null, mainTable.AutoWrap);
					}
					else
					{
						List<int> objectKeys = new List<int>();
						if(mainTable.RepeatsTitle)
						{
							// With visible titles, the title row needs no object key, so only its
							// height is added; otherwise the first object key is repeated as the
							// title row.
							if(mainTable.ShowTitles)
								partRowHeights.Add(rowHeights[0]);
							else
							{
								objectKeys.Add(mainTable.GetRowObjectKey_Impl(0));
								partRowHeights.Add(rowHeights[0]);
							}
						}
						for(int r = 0; r < rowsPerPart[part]; r++)
						{
							objectKeys.Add(mainTable.GetRowObjectKey_Impl(row + r));
							partRowHeights.Add(rowHeights[row + r]);
						}
						partTable = new TableElement(_owner, le.ManagedPage, _owner.CreateElementKey(), partRectangle, mainTable.TableSourceMode, mainTable.SourceLayer, mainTable.SourceMapLayer, objectKeys.ToArray(), mainTable.ColumnIDs, mainTable.RelativeColumnWidths, mainTable.Formula, mainTable.GetTableCellFormat(), mainTable.GetHorizontalTableLineFormat(), mainTable.GetVerticalTableLineFormat(), -1, mainTable.StatisticStrings, mainTable.ShowTitles, mainTable.RepeatsTitle, mainTable.SupportMultiLineText, false, mainTable.Transposed, null, mainTable.AutoWrap);
					}
					partTable.SetCurrentRowHeights(partRowHeights, ta);
				}

				// With a repeated title, every body row of the part sits one row lower than its
				// index within the part.
				int titleOffset = 0;
				if(mainTable.RepeatsTitle)
					titleOffset = 1;

				// Selektion übernehmen
				if(mainTable.RepeatsTitle)
				{
					for(int column = 0; column < mainTable.ColumnCount; column++)
					{
						long cellKey = column;
						if(mainTable.ContainsSelectedCell_Impl(cellKey))
							partTable.SelectCell_Impl(cellKey, ta);
					}
				}
				for(int r = 0; r < rowsPerPart[part]; r++)
				{
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						long cellKey = ((long)(row + r) << 32) + column;
						if(mainTable.ContainsSelectedCell_Impl(cellKey))
						{
							mainTable.RemoveSelectedCell_Impl(cellKey, ta);
							cellKey = ((long)(r + titleOffset) << 32) + column;
							partTable.SelectCell_Impl(cellKey, ta);
						}
					}
				}
				for(int r = 0; r < rowsPerPart[part]; r++)
				{
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						long cellKey = ((long)(row + r) << 32) + column;
						// The active cell moves to the part, and the main table's active cell is
						// set to `long.MinValue`.
						if(mainTable.ActiveCell == cellKey)
						{
							mainTable.ActiveCell = long.MinValue;
							cellKey = ((long)(r + titleOffset) << 32) + column;
							partTable.ActiveCell = cellKey;
						}
					}
				}

				// Formate übernehmen
				for(int r = 0; r < rowsPerPart[part]; r++)
				{
					if(mainTable.ContainsRowCellFormat_Impl(row + r))
						partTable.SetLocalRowCellFormat_Impl(r + titleOffset, partTable.GetCellFormatNumber_Impl(mainTable.GetLocalRowCellFormat_Impl(row + r)), ta);
				}
				for(int column = 0; column < partTable.ColumnCount; column++)
				{
					if(mainTable.ContainsColumnCellFormat_Impl(column))
						partTable.SetLocalColumnCellFormat_Impl(column, partTable.GetCellFormatNumber_Impl(mainTable.GetColumnCellFormat(column)), ta);
				}
				for(int r = 0; r < rowsPerPart[part]; r++)
				{
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						if(mainTable.ContainsSingleCellFormat_Impl(row + r, column))
							partTable.SetSingleCellFormat_Impl(r + titleOffset, column, partTable.GetCellFormatNumber_Impl(mainTable.GetLocalSingleCellFormat_Impl(row + r, column)), ta);
					}
				}
				for(int line = 0; line < rowsPerPart[part] + 1; line++)
				{
					if(mainTable.ContainsHorizontalLineFormat_Impl(row + line))
					{
						if(!mainTable.RepeatsTitle)
							partTable.SetLocalHorizontalLineFormat_Impl(line, mainTable.GetHorizontalLineFormat_Impl(row + line), ta);
						else if(line != 0)
							partTable.SetLocalHorizontalLineFormat_Impl(line + 1, mainTable.GetHorizontalLineFormat_Impl(row + line), ta);
					}
				}
				for(int line = 0; line < partTable.ColumnCount + 1; line++)
				{
					if(mainTable.ContainsVerticalLineFormat_Impl(line))
						partTable.SetLocalVerticalLineFormat_Impl(line, mainTable.GetVerticalLineFormat(line), ta);
				}
				for(int line = 0; line < rowsPerPart[part] + 1; line++)
				{
					for(int column = 0; column < partTable.ColumnCount; column++)
					{
						if(mainTable.ContainsSingleHorizontalLineFormat_Impl(row + line, column))
						{
							if(!mainTable.RepeatsTitle)
								partTable.SetHorizontalLineFormat_Impl(line, column, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleHorizontalLineFormat_Impl(row + line, column)), ta);
							else if(line != 0)
								partTable.SetHorizontalLineFormat_Impl(line + 1, column, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleHorizontalLineFormat_Impl(row + line, column)), ta);
						}
					}
				}
				for(int r = 0; r < rowsPerPart[part]; r++)
				{
					for(int line = 0; line < partTable.ColumnCount + 1; line++)
					{
						if(mainTable.ContainsSingleVerticalLineFormat_Impl(row + r, line))
							partTable.SetVerticalLineFormat_Impl(r + titleOffset, line, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleVerticalLineFormat_Impl(row + r, line)), ta);
					}
				}

				// Formate der Titelzeile übernehmen
				if(mainTable.RepeatsTitle)
				{
					if(mainTable.ContainsRowCellFormat_Impl(0))
						partTable.SetLocalRowCellFormat_Impl(0, partTable.GetCellFormatNumber_Impl(mainTable.GetLocalRowCellFormat_Impl(0)), ta);
					for(int column = 0; column < mainTable.ColumnCount; column++)
					{
						if(mainTable.ContainsSingleCellFormat_Impl(0, column))
							partTable.SetSingleCellFormat_Impl(0, column, partTable.GetCellFormatNumber_Impl(mainTable.GetLocalSingleCellFormat_Impl(0, column)), ta);
					}
					if(mainTable.ContainsHorizontalLineFormat_Impl(0))
						partTable.SetLocalHorizontalLineFormat_Impl(0, mainTable.GetHorizontalLineFormat_Impl(0), ta);
					for(int column = 0; column < mainTable.ColumnCount; column++)
					{
						if(mainTable.ContainsSingleHorizontalLineFormat_Impl(0, column))
							partTable.SetHorizontalLineFormat_Impl(0, column, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleHorizontalLineFormat_Impl(0, column)), ta);
					}
					if(mainTable.ContainsHorizontalLineFormat_Impl(1))
						partTable.SetLocalHorizontalLineFormat_Impl(1, mainTable.GetHorizontalLineFormat_Impl(1), ta);
					for(int column = 0; column < mainTable.ColumnCount; column++)
					{
						if(mainTable.ContainsSingleHorizontalLineFormat_Impl(1, column))
							partTable.SetHorizontalLineFormat_Impl(1, column, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleHorizontalLineFormat_Impl(1, column)), ta);
					}
					for(int line = 0; line < mainTable.ColumnCount + 1; line++)
					{
						if(mainTable.ContainsSingleVerticalLineFormat_Impl(0, line))
							partTable.SetVerticalLineFormat_Impl(0, line, partTable.GetLineFormatNumber_Impl(mainTable.GetSingleVerticalLineFormat_Impl(0, line)), ta);
					}
				}

				// The main table's shadow is copied to the part.
				partTable.SetLocalShadow_Impl(mainTable.Shadow, ShadowDescription.UpdateFlags.All, ta);
				// The part is first arranged onto the main table's page; `InsertPartElements`
				// later moves it to its target page.
				partTable.ManagedPage.ArrangeToPage(partTable, ta);
				// Registered directly in `_compositionKeys`; the memento for this change was saved
				// at the top of the method.
				_compositionKeys.Add(partTable.Key, le.Key);
				partKeys.Add(partTable.Key);
				parts.Add(partTable);
				// Absolute top-down rectangle on page `firstPage + part`, starting just below the
				// header. With H=1000, header 50 and firstPage 1, part 1 starts at 2050.
				partRectangles.Add(new RECTANGLE(le.Rectangle.Left, (firstPage + part) * _size.Height + _headerMargin, le.Rectangle.Right, (firstPage + part) * _size.Height + _headerMargin + partHeights[part]));
				row += rowsPerPart[part];
			}

			// Haupttabelle kürzen
			if(startOnNextPage)
				mainTable.SetBoundingRectangle(new RECTANGLE(mainTable.Rectangle.Left, _size.Height - _headerMargin, mainTable.Rectangle.Right, _size.Height - _headerMargin - partHeights[0]));
			else
				mainTable.SetBoundingRectangle(new RECTANGLE(mainTable.Rectangle.Left, mainTable.Rectangle.Top, mainTable.Rectangle.Right, mainTable.Rectangle.Top - partHeights[0]));
			if(mainTable.RowNumber_Impl > rowsPerPart[0])
				mainTable.RemoveLastRows_Impl(mainTable.RowNumber_Impl - rowsPerPart[0], ta);
			// Row heights and, for tables of contents, the entries are cut to the rows the main
			// table still has.
			List<float> mainRowHeights = new List<float>();
			for(int r = 0; r < mainTable.RowNumber_Impl; r++)
				mainRowHeights.Add(rowHeights[r]);
			mainTable.SetCurrentRowHeights(mainRowHeights, ta);
			if(mainTable.TableSourceMode == TableDataSourceMode.TableOfContents)
			{
				EntryInfo[] entries = new EntryInfo[mainTable.RowNumber_Impl];
				for(int r = 0; r < mainTable.RowNumber_Impl; r++)
					entries[r] = mainTable.GetTOCEntry(r);
				mainTable.SetCurrentTOCEntries_Impl(entries, ta);
			}
			// The main table comes first in `parts` and `partRectangles`, followed by its parts in
			// order.
			parts.Insert(0, mainTable);
			if(startOnNextPage)
				partRectangles.Insert(0, new RECTANGLE(le.Rectangle.Left, firstPage * _size.Height + _headerMargin, le.Rectangle.Right, firstPage * _size.Height + _headerMargin + partHeights[0]));
			else
				partRectangles.Insert(0, new RECTANGLE(le.Rectangle.Left, top, le.Rectangle.Right, top + partHeights[0]));
			// `Add` throws when the main table already had parts, so split tables are rejoined
			// before this is reached.
			if(partKeys.Count > 0)
				_partKeys.Add(le.Key, partKeys);
		}

		/// <summary>
		/// Sammelt die Informationen über die Seiten und Elemente nach einer Tabelle.
		/// </summary>
		private void CollectInfos(int key, LayoutElement lastPart, Page lastTablePage, int pagePositionOfLastTablePart, Dictionary<int, List<int>> elementsUnderTable, Dictionary<int, int> oldTableFollowingPage, Dictionary<int, int> oldTableFollowingNotEmptyPage, Dictionary<int, int> bottomBefore)
		{
			// Records the page directly after the table's last part, or -1 when it is the last
			// page.
			int position = pagePositionOfLastTablePart + 1;
			if(_pages.Count > position && _pages[position] != null)
				oldTableFollowingPage[key] = _pages[position].Key;
			else
				oldTableFollowingPage[key] = -1;

			// Skips pages that are empty or hold only part tables, to find the first page with
			// other content that follows the table.
			while(_pages.Count > position && (_pages[position].InternalElements.Count == 0 || OnlyFurtherTableParts(_pages[position])))
				position++;

			if(_pages != null && _pages.Count > position)
				oldTableFollowingNotEmptyPage[key] = _pages[position].Key;
			else
				oldTableFollowingNotEmptyPage[key] = -1;

			// The last part's bottom in y-up coordinates; `InsertPartElements` compares it with
			// the new bottom to get the shift.
			bottomBefore[key] = lastPart.Rectangle.Bottom;
			List<int> underKeys = new List<int>();
			// Elements on the last table page lie under the table when their top is below the
			// part's bottom and they overlap it horizontally; part tables are excluded. For a part
			// spanning 100..400, an element spanning 350..500 counts and one spanning 400..500
			// does not.
			foreach(LayoutElement element in lastTablePage.InternalElements)
			{
				if(element.Rectangle.Top < lastPart.Rectangle.Bottom)
				{
					if(!(element is TableElement) || ((TableElement)element).IsMainElement_Impl)
					{
						if(element.Rectangle.Left < lastPart.Rectangle.Right && element.Rectangle.Right > lastPart.Rectangle.Left)
							underKeys.Add(element.Key);
					}
				}
			}
			elementsUnderTable[key] = underKeys;
		}

		private bool OnlyFurtherTableParts(Page page)
		{
			foreach(ILayoutElement element in page.InternalElements)
			{
				// A page with no elements also gives true, since the loop never returns false.
				if(element.Type != LayoutElementType.Table && element.Type != LayoutElementType.TableOfContents)
					return false;
				if(!ContainsCompositionKey(element.Key))
					return false;
			}
			return true;
		}

		private Dictionary<int, int> CreateElementPageDictionary()
		{
			Dictionary<int, int> result = new Dictionary<int, int>();
			for(int i = 0; i < _pages.Count; i++)
			{
				// Only `InternalElements` are mapped; a key found on several pages keeps the last
				// page index.
				foreach(LayoutElement element in _pages[i].InternalElements)
					result[element.Key] = i;
			}
			return result;
		}

		private int EffectiveHeight
		{
			get
			{
				// Usable height between the margins. With H=1000, header 50 and footer 60, it is
				// 890.
				return _size.Height - _headerMargin - _footerMargin;
			}
		}

		private void CollectMapKeys(List<int> result)
		{
			// Adds the map keys of all pages and then of the master page to `result`.
			foreach(Page page in _pages)
				page.CollectMapKeys(result);
			if(_masterPage != null)
				_masterPage.CollectMapKeys(result);
		}

		private void RemoveEmptyPagesLeftByShrinkingTables(Transaction ta, Dictionary<int, int> oldTableFollowingNotEmptyPage)
		{
			foreach(KeyValuePair<int, int> pair in oldTableFollowingNotEmptyPage)
			{
				// With no following page, empty pages are removed from the end back until the page
				// holding the main table.
				if(pair.Value == -1)
				{
					// Removing at index i while walking downward leaves every index still to be
					// visited unchanged.
					for(int i = _pages.Count - 1; i >= 0; i--)
					{
						if(_pages[i].ElementCount == 0)
						{
							Page page = _pages[i];
							EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {page.Key});
							_pages.RemoveAt(i);
							_owner.AddRemovedPage(page);
							EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true, new object[] {page.Key});
						}
						else if(_pages[i].FindElement(pair.Key) != null)
							break;
					}
				}
				else
				{
					// Otherwise the page that followed the table before is found, and empty pages
					// just in front of it are removed back until the page holding the main table.
					int lastPosition = -1;
					for(int i = _pages.Count - 1; i >= 1; i--)
					{
						if(_pages[i].Key == pair.Value)
						{
							lastPosition = i - 1;
							break;
						}
					}
					if(lastPosition >= 0)
					{
						for(int i = lastPosition; i >= 0; i--)
						{
							if(_pages[i].ElementCount == 0)
							{
								Page page = _pages[i];
								EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, false, new object[] {page.Key});
								_pages.RemoveAt(i);
								_owner.AddRemovedPage(page);
								EventHub.FireEvent(ta, _owner, EventHub.EventType.PagesChanged, true, new object[] {page.Key});
							}
							else if(_pages[i].FindElement(pair.Key) != null)
								break;
						}
					}
				}
			}
		}

		private void CollectElementKeysAndPosition(out int[] keys, out int[] tops)
		{
			List<int> keyList = new List<int>();
			List<int> topList = new List<int>();
			int pageNumber = 0;
			foreach(Page page in _pages)
			{
				foreach(LayoutElement element in page.InternalElements)
				{
					// Only elements for which the owner's `ContainsZValue_Impl` holds take part in
					// the layout pass.
					if(_owner.ContainsZValue_Impl(element.Key))
					{
						keyList.Add(element.Key);
						// Absolute top-down position of the element's top. With H=1000 on page 2,
						// Top 900 gives 100 + 2000 = 2100.
						topList.Add(_size.Height - element.Rectangle.Top + pageNumber * _size.Height);
					}
				}
				pageNumber++;
			}
			keys = keyList.ToArray();
			tops = topList.ToArray();
			// Sorts `keys` along with `tops`. `Array.Sort` is not stable, so elements with equal
			// tops may come out in either order.
			Array.Sort(tops, keys);
		}

		/// <summary>
		/// Skaliert die Tabelle, falls Titel und eine Zeile nicht auf eine Seite passen, und passt ihre Höhe an.
		/// </summary>
		private static float[] AdaptTableHeight(TableElement tableElement, int effectiveHeight, Transaction ta)
		{
			float[] rowHeights = tableElement.ComputeRowHeights_Impl();
			float scale = 1f;
			// Row 0 counts as the title: each other row must fit together with it and the padding.
			// With a usable height of 500, padding 5, row 0 of 100 and a row of 600, 710 is
			// needed, giving a scale of about 0.704. The smallest such ratio is used.
			for(int i = 1; i < rowHeights.Length; i++)
			{
				float neededHeight = 2f * tableElement.CellPadding_Impl + rowHeights[0] + rowHeights[i];
				if(neededHeight > effectiveHeight && effectiveHeight / neededHeight < scale)
					scale = effectiveHeight / neededHeight;
			}
			if(scale < 1f)
			{
				// After scaling, the row heights are computed again from the scaled table.
				tableElement.ScaleLocalTable_Impl(scale, ta);
				rowHeights = tableElement.ComputeRowHeights_Impl();
			}
			float height = 0f;
			for(int i = 0; i < rowHeights.Length; i++)
				height += rowHeights[i];
			height += (int)(2f * tableElement.CellPadding_Impl);
			// The table keeps its top, and its bottom is set to the summed row heights plus
			// padding.
			if(tableElement.Rectangle.AbsHeight != (int)height)
			{
				RECTANGLE rect = tableElement.Rectangle;
				rect.Bottom = tableElement.Rectangle.Top - (int)height;
				tableElement.SetBoundingRectangle(rect);
			}
			return rowHeights;
		}

		private void ShiftAndSplitElement(LayoutElement le, int top, float[] heights, int effectiveHeight, List<LayoutElement> parts, List<RECTANGLE> partRectangles, Transaction ta)
		{
			// Available space on the page where `top` falls is computed as in `SplitTableElement`.
			// Only tables taller than that are split.
			int pageNumber = (int)((float)top / (float)_size.Height);
			int availableHeight = Math.Min(effectiveHeight, _size.Height - (top - pageNumber * _size.Height) - _footerMargin);
			if(le is TableElement && availableHeight < le.Rectangle.AbsHeight)
			{
				SplitTableElement(top, heights, le, parts, partRectangles, ta);
				return;
			}
			if(le is TableElement)
			{
				TableElement table = (TableElement)le;
				List<float> rowHeights = new List<float>();
				// Only as many heights as the table has rows are handed on, since the array may
				// come from before rows changed.
				for(int i = 0; i < table.RowNumber_Impl; i++)
					rowHeights.Add(heights[i]);
				table.SetCurrentRowHeights(rowHeights, ta);
			}
			// A non-split element is its own single part, placed at its absolute top with
			// unchanged height.
			parts.Add(le);
			RECTANGLE rect = new RECTANGLE(le.Rectangle);
			rect.Top = top;
			rect.Bottom = top + le.Rectangle.AbsHeight;
			partRectangles.Add(rect);
		}

		#endregion
	}
}
