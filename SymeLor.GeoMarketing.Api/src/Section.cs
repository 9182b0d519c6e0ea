/*
 * Wraps a backend section and keeps a list of Page wrappers, plus a dictionary from page key to
 * list position, matching the backend's pages; the master page has its own wrapper outside that
 * list. Structural changes (insert, delete, split, duplicate) go to the backend first and then ask
 * the owning Layout to refresh its object list. The resulting wrapper is then found through the
 * layout by page key or by comparing InternalSection. Refresh reconciles the wrappers with the
 * backend by page key and reuses existing ones, while ClearPages detaches every listener. Size
 * changes can rearrange objects on all pages relative to the old size before the backend lays
 * elements out again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;

using SymeLorGeo = SymeLor.GeoMarketing;
using SymeLorSha = SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Contains an array of pages
  /// </summary>
  public class Section
  {
    // instance data
    List<Page> _Pages;
    SymeLorGeo.Interfaces.ISection _Section;
    /// <summary>
    /// Maps page key to index in _Pages; it must be rebuilt whenever _Pages is replaced, as
    /// Initialize and Refresh do, or GetPageIndex and Refresh would pick the wrong pages.
    /// </summary>
    Dictionary<int, int> _pageFinder;
    Layout _Layout; //link to Layout
    Page _MasterPage;

    public int[] GetExternalReferencingKeys()
    {
      return InternalSection.GetExternalReferencingKeys();
    }

    public Size Size
    {
      get { return _Section.Size; }
      set
      {
        // The old size is captured before the backend changes so each page can rearrange its
        // objects relative to it; the final backend layout pass runs whether or not rearranging is
        // enabled.
        Size oldSize = _Section.Size;
        _Section.Size = value;
        if (_Layout.ReArrangeObjectsOnSizeChange)
        {
          foreach (Page page in _Pages)
            page.ReArrangeObjects(-3, oldSize);
          if (_MasterPage != null)
            _MasterPage.ReArrangeObjects(-3, oldSize);
        }
        _Section.ArrangeElementsInSectionOnPages();
      }
    }
    /// <summary>
    /// Both read the backend size on every call.
    /// </summary>
    public int Height { get { return Size.Height; } }
    public int Width { get { return Size.Width; } }
    
    /// <summary>
    /// Returns a new array, so changing its entries does not change the section's own list.
    /// </summary>
    public Page[] GetPages()
    {
      return _Pages.ToArray();
    }
    
    public int PageCount { get { return _Pages.Count; } }
    public int GetPageKey(int pageIndex) { return _Pages[pageIndex].Key; }
    /// <summary>
    /// Throws KeyNotFoundException for a page whose key is not in this section's dictionary, such
    /// as a page of another section.
    /// </summary>
    public int GetPageIndex(Page page) { return _pageFinder[page.Key]; }

    public SymeLorGeo.Interfaces.ISection InternalSection
    {
      get { return _Section; }
    }

    public int HeaderMargin
    {
      get { return _Section.HeaderMargin; }
      set { _Section.HeaderMargin = value; }
    }
    
    public int FooterMargin
    {
      get { return _Section.FooterMargin; }
      set { _Section.FooterMargin = value; }
    }

    public void RotateFormat()
    {
      InternalSection.RotateFormat();
    }
    public Page MasterPage { get { return _MasterPage; } }
    #region fake inheritance
    public Layout Layout
    {
      get { return _Layout; }
    }
    /// <summary>
    /// The source rectangle is built from the section's current Width and Height on each call and
    /// handed to the layout with the caller's destination.
    /// </summary>
    public LayoutDisplayContext CreateDisplayContext(Graphics g, SymeLorSha.RECTANGLE DestRect)
    {
      // Destination-Rectangle
      SymeLorSha.RECTANGLE SrcRect;
      SrcRect = new SymeLorSha.RECTANGLE(0, Height, Width, 0);

      return _Layout.CreateDisplayContext(g, SrcRect, DestRect);
    }
    #endregion

    /// <summary>
    /// Spaltet die Seite an der angegebenen Position in zwei Teile.
    /// Rückgabewert ist die Section, die die Objekte ab der Position
    /// </summary>
    public Section Split(int index)
    {
      // Splits in the backend, refreshes all wrappers through the layout, then finds the new
      // wrapper by comparing backend section references; returns null when no layout section wraps
      // it.
      SymeLorGeo.Interfaces.ISection iSection = _Section.Split(index);
      _Layout.RefreshObjectList();  //alle Pages
      //finde die Section in den Layout-Sections, und gib diese zurück
      Section[] binSections = _Layout.GetSections();
      foreach (Section api_section in binSections)
      {
        if (api_section.InternalSection == iSection)
          return api_section;
      }
      return null;
    }
    public Page InsertPage(int index)
    {
      // Valid indexes run from 0 to PageCount inclusive, where PageCount appends; anything else
      // throws IndexOutOfRangeException.
      if (index >= 0 && index <= _Pages.Count)
      {
        SymeLorGeo.Interfaces.IPage binPage = _Section.InsertPage(index);
        // When the backend returns no page, null is returned and no refresh happens.
        if (binPage == null)
          return null;
        _Layout.RefreshObjectList();//alle Pages
        // The new Page wrapper is looked up through the layout by key.
        return _Layout.SearchPage(binPage.Key);
      }
      else
        throw new System.IndexOutOfRangeException("Page index invalid");
    }
    public bool CanInsertPage(int index)
    {
      return _Section.CanInsertPage(index);
    }
    public int[] RemoveEmptyPages()
    {
      return _Section.RemoveEmptyPages();
    }
    public bool DeletePage(int index)
    {
      // Checks run in this order: index range, then the last-page rule, then the backend's
      // CanDeletePage, then the BeforeDeleteLayoutPage event, whose handlers can cancel. Only the
      // first two throw; the others return false. With three pages, DeletePage(3) throws, and a
      // cancelled event returns false with nothing deleted.
      if (index >= 0 && index < _Pages.Count)
      {
        if (PageCount > 1)
        {
          if (_Section.CanDeletePage(index))
          {
            CancelEventArgs ea = new CancelEventArgs(false);
            _Layout.Application.Raise_BeforeDeleteLayoutPage(this, index, ea);
            if (ea.Cancel)
              return false;

            _Section.DeletePage(index);
            _Layout.RefreshObjectList();//alle Pages
            return true;
          }
          else
            return false;
        }
        else
          throw new System.ArgumentException("Last remaining page must not be deleted. Delete section instead");
      }
      else
        throw new IndexOutOfRangeException("Index must be between 0 and " + _Pages.Count);
    }
    
    /// <summary>
    /// Duplicates the section to another layout.
    /// </summary>
    /// <param name="layout">The layout the clone should be added to.</param>
    /// <param name="index">Index where the clone should be inserted.</param>
    /// <returns>The duplicated section.</returns>
    public Section DuplicateTo(Layout layout, int index)
    {
      // The index is checked against the target layout's section count, end included, and the
      // target layout, not this section's own, is refreshed and searched.
      if (index >= 0 && index <= layout.SectionCount)
      {
        SymeLor.GeoMarketing.Interfaces.ISection iSection = _Section.DuplicateTo(layout.InternalLayout, index);
        layout.RefreshObjectList();  //alle Pages
        //finde die Section in den Layout-Sections, und gib diese zurück
        Section[] binSections = layout.GetSections();
        foreach (Section api_section in binSections)
        {
          if (api_section.InternalSection == iSection)
            return api_section;
        }
        return null;
      }
      else
        throw new System.IndexOutOfRangeException("Section index invalid");
    }

    public void SetSizeAndMargins(Size newSize, int headerMargin, int footerMargin)
    {
      Size oldSize = this.Size;
      // Returns before opening a transaction when the size and both margins are unchanged, so a
      // call that changes nothing records nothing.
      if (oldSize.Equals(newSize)
        && InternalSection.HeaderMargin == headerMargin
        && InternalSection.FooterMargin == footerMargin)
        return;
      // All changes happen inside one transaction with layout refresh switched off; the previous
      // refresh state returned here is restored before the commit. The steps in between match the
      // Size setter, with the margins set as well.
      _Layout.StartTransaction("TA_SetSectionSizeAndMargins");
      bool layoutLocked = _Layout.Application.GuiManager_EnableLayoutRefresh(_Layout, false);
      InternalSection.SetSizeAndMargins(newSize, headerMargin, footerMargin);
      if (_Layout.ReArrangeObjectsOnSizeChange)
      {
        foreach (Page page in _Pages)
          page.ReArrangeObjects(-3, oldSize);
        if (_MasterPage != null)
          _MasterPage.ReArrangeObjects(-3, oldSize);
      }
      InternalSection.ArrangeElementsInSectionOnPages();

      Layout.Application.GuiManager_EnableLayoutRefresh(_Layout, layoutLocked);
      _Layout.CommitTransaction();
    }

    public void Update()
    {
      InternalSection.ArrangeElementsInSectionOnPages();
    }

    /// <summary>
    /// Scans pages in order and returns the first match that is a TableElement; a page holding the
    /// key with another element type does not stop the scan. Returns null when no page has it.
    /// </summary>
    public TableElement FindTableElementOnFirstPage(int elementKey)
    {
      for (int i = 0; i < _Pages.Count; i++)
      {
        int index = _Pages[i].GetElementIndex(elementKey);
        if (index != -1)
        {
          LayoutElement tle = (LayoutElement)_Pages[i].Element(index);
          if (tle is TableElement)
          {
            return (TableElement)tle;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Scans the same way as FindTableElementOnFirstPage, but for a TOCElement.
    /// </summary>
    public TOCElement FindTocElementOnFirstPage(int elementKey)
    {
      for (int i = 0; i < _Pages.Count; i++)
      {
        int index = _Pages[i].GetElementIndex(elementKey);
        if (index != -1)
        {
          LayoutElement tle = (LayoutElement)_Pages[i].Element(index);
          if (tle is TOCElement)
          {
            return (TOCElement)tle;
          }
        }
      }
      return null;
    }
    //private functions:
    //----------- c'tor:    
    internal Section(Layout layout, SymeLorGeo.Interfaces.ISection isection) // bin_layout als Übergabe ist richtig
    {
      _Section = isection;
      _Layout = layout;
      Initialize();
    }
    /// <summary>
    /// Builds one wrapper per backend page in backend order and records each key's position; a
    /// duplicate page key would make Dictionary.Add throw ArgumentException. The master page gets
    /// its own wrapper outside the list.
    /// </summary>
    internal void Initialize()
    {
      _Pages = new List<Page>();
      _pageFinder = new Dictionary<int, int>();
      IList<SymeLorGeo.Interfaces.IPage> iPages = _Section.GetPages();
      Page newPage;
      foreach (SymeLorGeo.Interfaces.IPage iPage in iPages)
      {
        newPage = new Page(_Layout, this, iPage);
        _pageFinder.Add(newPage.Key, _Pages.Count);
        _Pages.Add(newPage);
      }
      _MasterPage = new Page(_Layout, this, _Section.MasterPage);
    }
    /// <summary>
    /// Reconciles wrappers with the backend by key: existing wrappers are reused and refresh their
    /// own object lists, unknown keys get new wrappers, and old wrappers that are not carried over
    /// have their listeners detached.
    /// </summary>
    internal void Refresh()
    {
      //Create and fill temporary list with new pages
      List<Page> newPageList = new List<Page>();
      List<Page> newPages = new List<Page>();
      IList<SymeLorGeo.Interfaces.IPage> iPages = InternalSection.GetPages();
      foreach (SymeLorGeo.Interfaces.IPage iPage in iPages)
      {
        if (_pageFinder.ContainsKey(iPage.Key))
        {
          Page np = _Pages[_pageFinder[iPage.Key]];
          newPageList.Add(np);
          np.RefreshObjectList();
        }
        else
        {
          Page newPage = new Page(_Layout, this, iPage);
          newPageList.Add(newPage);
          newPages.Add(newPage);
        }
      }
      //Detach listeners of pages that no longer exist
      foreach (Page oldPage in _Pages)
      {
        if (!newPageList.Contains(oldPage))
          oldPage.DetachListeners();
      }
      //Now overwrite old list by new list
      _Pages = newPageList;

      //Update temporary Lookup-Table (Dictionary)
      _pageFinder.Clear();
      // The dictionary is rebuilt from the new order because surviving pages can shift position
      // when pages are added or removed before them.
      for (int i = 0; i < _Pages.Count; i++)
      {
        _pageFinder.Add(_Pages[i].Key, i);
      }
      // Only newly created wrappers get AddLayerRefs(true), once the list and dictionary are
      // final; reused wrappers are not called again.
      foreach (Page page in newPages)
      {
        page.AddLayerRefs(true);
      }
      // The master page is refreshed on every call because it is not part of the page list.
      _MasterPage.RefreshObjectList();
    }

    /// <summary>
    /// Clears page list and detach listeners of pages.
    /// </summary>
    internal void ClearPages()
    {
      // Listeners are detached before the lists are cleared so no dropped wrapper is left
      // attached; afterwards the master page is null.
      foreach (Page page in _Pages)
      {
        page.DetachListeners();
      }
      _Pages.Clear();
      _pageFinder.Clear();
      if (_MasterPage != null)
      {
        _MasterPage.DetachListeners();
        _MasterPage = null;
      }
    }
  }

}
