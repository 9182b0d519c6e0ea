/*
 * Defines a text element placed on a layout page. The element can be loaded from a binary stream
 * or XML, saved back to either, drawn on screen, drawn into a PDF, or drawn as a map-layer object
 * in map coordinates. Every public accessor runs inside an owner transaction under a read or write
 * lock. Each setter fires a pre-event, saves a memento for undo, changes the field and fires a
 * post-event. The element registers for redraw events according to the bracketed placeholders in
 * its text, and re-registers whenever the text is replaced or restored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SymeLor.GeoMarketing.Shared;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Data;
using Infragistics.Documents.Reports.Graphics;
using Color = System.Drawing.Color;
using Infragistics.Documents.Reports.Utils;
using System.Globalization;
using System.Reflection;
using SymeLor.GeoMarketing.Backend.Renderers;

namespace SymeLor.GeoMarketing.Backend
{
  /// <summary>
  /// This class represents a filled text element on a layout
  /// </summary>
  public class TextElement : FilledLayoutElement, ITextElement
  {
    #region members

    /// <summary>
    /// Font used for drawing and for measuring the text; its Size also sets the padding between the
    /// box edge and the text.
    /// </summary>
    FontDescription _font;
    /// <summary>
    /// Chooses which point of the padded box anchors the text, and is also passed to the text
    /// drawing calls.
    /// </summary>
    ContentAlignment _alignment;
    /// <summary>
    /// Raw text, possibly with bracketed placeholders; these are only replaced by Substitute at
    /// draw or measure time, never in the stored value.
    /// </summary>
    string _text;
    /// <summary>
    /// The binary and XML loaders default this to -1; the HeadingLevel setter accepts only -1 to 4.
    /// </summary>
    int _headingLevel;
    /// <summary>
    /// When true, the substituted text gets extra line breaks to fit the box width before every
    /// draw.
    /// </summary>
    bool _breaksLines;

    #endregion members
    #region constructors
    /// <summary>
    /// construct <see cref="TextElement"/> by loading the data from a binary stream
    /// </summary>
    public TextElement(ProjectMember owner, Page page, GroupElement group, BinaryReader br, long offset)
      : base(owner, page, group, br, LayoutElementType.TEXT, offset)
    {
      // The read order here (base data, font struct, one alignment byte, Int32 byte count, UTF-8
      // bytes) must match StoreTo and GetStorageSize exactly, or every following element in the
      // stream is misread.
      _font = RGX_FontDescription.ReadFrom(br).ToFontDescription();
      _alignment = Tools.FromByteCode(br.ReadByte());
      int i_cnt = br.ReadInt32();
      // A count of 0 gives an empty byte array and so an empty text, which matches StoreTo writing
      // no bytes for empty text.
      byte[] a_bytes = br.ReadBytes(i_cnt);
      _text = Encoding.UTF8.GetString(a_bytes);
      // The binary layout carries no heading level or line-break flag, so elements loaded this way
      // always start with -1 and false.
      _headingLevel = -1;
      _breaksLines = false;

      // Must run after _text is set, because the registrations depend on which placeholders the
      // text contains.
      RegisterEvents();
    }
    /// <summary>
    /// contruct a new <see cref="TextElement"/> with the given data
    /// </summary>
    public TextElement(ProjectMember owner, Page page, GroupElement group, int key, RECTANGLE rect, string text,
      FontDescription font, int unsortedIndex, int headingLevel)
      : base(owner, page, group, LayoutElementType.TEXT, rect, key, unsortedIndex)
    {
      _font = font;
      _alignment = System.Drawing.ContentAlignment.TopLeft;
      _text = text;
      // New elements get a white fill at alpha 128, which is half transparent.
      _brush.Foreground = Color.FromArgb(128, Color.White);
      _headingLevel = headingLevel;
      // Newly created elements wrap by default, unlike elements loaded from binary or XML without
      // the attribute.
      _breaksLines = true;

      RegisterEvents();
    }
    /// <summary>
    /// construct <see cref="LayoutElement"/> by loading the data from an xml text file
    /// </summary>
    public TextElement(XmlElement element, ProjectMember owner, Page page, GroupElement group)
      : base(element, owner, page, group, LayoutElementType.TEXT)
    {
      // Missing attributes fall back to TopLeft, -1 and false, the same values the binary loader
      // uses.
      _font = XmlTools.ParseFontElement((XmlElement)element.SelectSingleNode("font"));
      _alignment = XmlTools.ParseEnumAttribute<ContentAlignment>(element, "alignment", ContentAlignment.TopLeft);
      // InnerText concatenates the text of all descendant nodes of the element.
      _text = element.InnerText;
      _headingLevel = XmlTools.ParseIntAttribute(element, "headingLevel", -1);
      _breaksLines = XmlTools.ParseBooleanAttribute(element, "breaksLines", false);

      RegisterEvents();
    }
    #endregion constructors

    #region BackendObject interface implementation

    protected internal override void Dispose()
    {
      // Event registrations are dropped before base disposal so the hub no longer calls back into
      // a disposed element.
      DeregisterEvents();
      base.Dispose();
    }

    #endregion

//================================================================
    // eventhandling support

    /// <summary>
    /// register for events if conditions are met
    /// </summary>
    public void RegisterEvents()
    {
      // Lower-casing with the invariant culture makes placeholder detection case-insensitive, so
      // "[Author]" and "[AUTHOR]" both match.
      string textLower = _text.ToLower(CultureInfo.InvariantCulture);

      // Each placeholder group subscribes ScheduleRedraw to the object whose change alters that
      // placeholder's value: the project, the owner, the page's section or the owner as a Layout.
      if (textLower.Contains("[author]") ||
          textLower.Contains("[company]") ||
          textLower.Contains("[topic]"))
      {
        EventHub.Register(ScheduleRedraw, _owner.Project as Project, EventHub.EventType.MetadataChanged);
      }
      if (textLower.Contains("[layoutsaveddate]") ||
          textLower.Contains("[layoutsavedtime]"))
      {
        EventHub.Register(ScheduleRedraw, _owner, EventHub.EventType.MetadataChanged);
      }
      if (textLower.Contains("[layoutname]"))
      {
        EventHub.Register(ScheduleRedraw, _owner, EventHub.EventType.NameChanged);
      }
      if (textLower.Contains("[path]") ||
          textLower.Contains("[projectname]"))
      {
        EventHub.Register(ScheduleRedraw, _owner.Project as Project, EventHub.EventType.NameChanged);
      }
      if (textLower.Contains("[pagepositioninsection]") ||
          textLower.Contains("[pagecountinsection]"))
      {
        EventHub.Register(ScheduleRedraw, _page.Section, EventHub.EventType.PagesChanged);
      }
      if (textLower.Contains("[pagepositioninlayout]") ||
          textLower.Contains("[pagecountinlayout]"))
      {
        EventHub.Register(ScheduleRedraw, _owner as Layout, EventHub.EventType.PagesChanged);
      }
      if (textLower.Contains("[sectionposition]") ||
          textLower.Contains("[sectioncount]"))
      {
        EventHub.Register(ScheduleRedraw, _owner as Layout, EventHub.EventType.SectionsChanged);
      }
      // This registration is made for every element, whatever its text; every call adds
      // registrations, so callers pair it with DeregisterEvents as the Text setter does.
      EventHub.Register(HandleMyEvents, this);
    }
    /// <summary>
    /// deregister any formerly registered events for the element
    /// needs to be performed before detaching the element from a project
    /// </summary>
    public void DeregisterEvents()
    {
      // Removes every registration with this element as listener, including the unconditional
      // HandleMyEvents one.
      EventHub.DeregisterAllForListener(this);
    }
    /// <summary>
    /// handle any scheduled redraws of the rectangle
    /// </summary>
    public void ScheduleRedraw(Transaction ta, object sender, EventHub.EventType type, bool postEvent, object[] args)
    {
      // Only post-change notifications trigger a redraw; the pre-change call fired before the data
      // changes is ignored.
      if (!postEvent) { return; }
      // handle only some events
      if (type == EventHub.EventType.MetadataChanged)
      {
        // MetadataChanged with no arguments is ignored. The foreach casts each argument to string,
        // so every entry must be a string.
        if (args == null || args.Length <= 0) { return; }
        bool interesting = false;
        foreach (string arg in args)
        {
          // Only these metadata names redraw; any other metadata change leaves the element
          // untouched.
          if (arg.Equals("ProjectAuthor") ||
            arg.Equals("ProjectCompany") ||
            arg.Equals("ProjectThema") ||
            arg.Equals("LayoutSaved"))
          {
            interesting = true;
            break;
          }
        }
        if (!interesting) { return; }
      }
      // Elements whose owner is not a Layout never queue a redraw here.
      if (_owner is Layout)
      {
        _page.AddRedrawRectangle(FormattedRectangle, true);
      }
    }
    //================================================================
    /// <summary>
    /// sets the bounding rectangle of the object to r
    /// </summary>
    public void SetRectangle(RECTANGLE r)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      // Each accessor follows this pattern: open a transaction on the owner, take a lock, do the
      // work, roll back and rethrow on any exception, and always end with CommitTransaction in the
      // finally block.
      Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
      try
      {
        _owner.WriteLock(ta);
        SetBoundingRectangle(r);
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
    /// gets or sets the element's font
    /// </summary>
    public FontDescription Font
    {
      get
      {
        if (_disposed)
        {
          // Read accessors pass a null transaction name, whereas every write path names its
          // transaction.
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction(null);
        try
        {
          _owner.ReadLock(ta);
          return _font;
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
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
        try
        {
          _owner.WriteLock(ta);
          // The pre-event fires before the memento is saved and the value changed, so listeners
          // see the old font; the post-event follows the change.
          EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
          // The memento is captured before the assignment so undo restores the previous font.
          ta.SaveObjectMemento(this);
          _font = value;
          EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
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
    /// <summary>
    /// update the given attributes of the element's font
    /// </summary>
    public void SetFont(FontDescription font, FontDescription.UpdateFlags flags)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementFont");
      try
      {
        _owner.WriteLock(ta);
        EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
        ta.SaveObjectMemento(this);
        // Update merges only the attributes selected by flags from the given font into the current
        // one; the rest stay as they were.
        _font = _font.Update(font, flags);
        EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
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
    /// gets or sets the element's text
    /// </summary>
    public string Text
    {
      get
      {
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction(null);
        try
        {
          _owner.ReadLock(ta);
          return _text;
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
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementText");
        try
        {
          _owner.WriteLock(ta);
          EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
          ta.SaveObjectMemento(this);
          // The old placeholder subscriptions are dropped and new ones built for the new text, so
          // an element whose text loses "[author]" stops redrawing on author changes.
          DeregisterEvents();
          _text = value;
          RegisterEvents();
          EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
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

    public int HeadingLevel 
    {
      get
      {
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction(null);
        try
        {
          _owner.ReadLock(ta);
          return _headingLevel;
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
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        // Out-of-range values throw before any transaction is opened, so nothing is locked or
        // recorded.
        if ((value < -1) || (value > 4)) 
        {
          throw new ArgumentOutOfRangeException();
        }

        Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTOCLevel");
        try
        {
          _owner.WriteLock(ta);
          EventHub.FireEvent(ta, this, EventHub.EventType.HeadingLevelChanged, false);
          ta.SaveObjectMemento(this);
          _headingLevel = value;
          EventHub.FireEvent(ta, this, EventHub.EventType.HeadingLevelChanged, true);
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

    /// <summary>
    /// gets or sets whether the element's text is broken into additional lines
    /// to fit the rect's width
    /// </summary>
    public bool AutoWrap 
    {
      get
      {
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction(null);
        try
        {
          _owner.ReadLock(ta);
          return _breaksLines;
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
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextLineBreak");
        try
        {
          _owner.WriteLock(ta);
          // Toggling wrap fires TextChanged rather than its own event, since it changes how the
          // text is laid out.
          EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, false);
          ta.SaveObjectMemento(this);
          _breaksLines = value;
          EventHub.FireEvent(ta, this, EventHub.EventType.TextChanged, true);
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

    /// <summary>
    /// gets or sets the element's alignment
    /// </summary>
    public ContentAlignment Alignment
    {
      get
      {
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction(null);
        try
        {
          _owner.ReadLock(ta);
          return _alignment;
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
        if (_disposed)
        {
          throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        }
        Transaction ta = _owner.StartAndGetTransaction("TA_ChangeTextAlignment");
        try
        {
          _owner.WriteLock(ta);
          EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, false);
          ta.SaveObjectMemento(this);
          _alignment = value;
          EventHub.FireEvent(ta, this, EventHub.EventType.AlignmentChanged, true);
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

    /// <summary>
    /// draw the element into the dmBuffer
    /// </summary>
    /// <param name="directDraw">flag to indicate that the elements are drawn directly on to the page and not into the paint buffer</param>
    /// <param name="drawInteractiveExtras">flag to indicate that the interactive representative of the element shall be drawn, e.g. rotation center, nodes, etc</param>
    /// <param name="activePage">the page that is displayed during interactive work</param>
    protected internal override void Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, RECTANGLE clipBox, LayoutDisplayContext dc,
      bool directDraw, bool drawInteractiveExtras, Page activePage)
    {
      // Drawing runs in three passes: the box with shadow and fill, then the text, then the box
      // again.
      drawManager.ClearObject(dmBuffer);
      drawManager.LayerType = LayerType.Polygon;

      drawManager.InitShadows(1);
      drawManager.SetupShadow(0, _shadow);
      drawManager.InitBrushes(1);
      drawManager.SetupBrush(0, _brush);
      drawManager.InitPens(1);
      drawManager.SetupPen(0, _pen);
      RECTANGLE rect = _rect;
      drawManager.AddLayoutBox(rect, dmBuffer);
      drawManager.EndPart(dmBuffer);
      drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
      drawManager.DrawObject(-1, -1, 0, dmBuffer);

      drawManager.InitFonts(1);
      drawManager.SetupFont(0, _font);
      RECTANGLE rectInner = rect;
      // The text area is inset by a fifth of the font size on the sides and a tenth at top and
      // bottom, truncated to int. For size 12 that is 2 and 1 units. Top is decreased and Bottom
      // increased because layout Y grows upward.
      rectInner.Left += (int)(_font.Size / 5);
      rectInner.Right -= (int)(_font.Size / 5);
      rectInner.Top -= (int)(_font.Size / 10);
      rectInner.Bottom += (int)(_font.Size / 10);
      // The clip is the outer rectangle, not the inset one, so text may spill into the padding but
      // not past the box.
      drawManager.SetInternalLayoutClip(rect);
      System.Drawing.Point p = new System.Drawing.Point(0, 0);
      // Picks the anchor on the inset rectangle that matches the alignment. A value outside the
      // nine cases leaves the anchor at (0,0).
      switch (_alignment)
      {
        case ContentAlignment.TopLeft:
          p.X = rectInner.Left;
          p.Y = rectInner.Top;
          break;
        case ContentAlignment.TopRight:
          p.X = rectInner.Right;
          p.Y = rectInner.Top;
          break;
        case ContentAlignment.TopCenter:
          p.X = (rectInner.Left + rectInner.Right) / 2;
          p.Y = rectInner.Top;
          break;
        case ContentAlignment.MiddleLeft:
          p.X = rectInner.Left;
          p.Y = (rectInner.Top + rectInner.Bottom) / 2;
          break;
        case ContentAlignment.MiddleRight:
          p.X = rectInner.Right;
          p.Y = (rectInner.Top + rectInner.Bottom) / 2;
          break;
        case ContentAlignment.MiddleCenter:
          p.X = (rectInner.Left + rectInner.Right) / 2;
          p.Y = (rectInner.Top + rectInner.Bottom) / 2;
          break;
        case ContentAlignment.BottomLeft:
          p.X = rectInner.Left;
          p.Y = rectInner.Bottom;
          break;
        case ContentAlignment.BottomRight:
          p.X = rectInner.Right;
          p.Y = rectInner.Bottom;
          break;
        case ContentAlignment.BottomCenter:
          p.X = (rectInner.Left + rectInner.Right) / 2;
          p.Y = rectInner.Bottom;
          break;
      }
      // Placeholders are resolved against the page being displayed, so page-position fields show
      // the active page's values.
      string text = Substitute(_text, activePage);
      if (_breaksLines)
      {
        // Wrapping uses the outer rectangle's width.
        TextHelperClass.InsertAdditionalLineBreaks(ref text, _font, rect.AbsWidth);
      }
      drawManager.DrawTextAtLayoutPoint(p, 0.0f, text, _alignment, 0);
      drawManager.ClearInternalLayoutClip();

      // The box is rebuilt after the text and drawn again with other index arguments, so that
      // drawing lies above the text.
      drawManager.ClearObject(dmBuffer);
      drawManager.AddLayoutBox(rect, dmBuffer);
      drawManager.EndPart(dmBuffer);
      drawManager.DrawObject(0, -1, -1, dmBuffer);
    }
    //================================================================
    /// <summary>
    /// draw the element into the graphics object the buffers are used to store and retrieve something we can find in the FileBuffer
    /// </summary>
    protected internal override void DrawPdf(IGraphics igraphics, Page activePage, int mapDpi, FileBuffer fileBuffer, EventProgressParam epp)
    {
      epp.FireStep();
      // A cancelled export returns before drawing, and DrawPdf_After is then not called for this
      // element.
      if (epp.Cancelled)
      {
        return;
      }
      epp.Progress.Value += 1;

      RectangleF rectf = DrawPdf_Before(igraphics, fileBuffer, mapDpi);
      igraphics.SaveState();
      // Saved state and clip are restored in reverse order after the text is drawn, so later
      // elements are not clipped to this box.
      igraphics.SaveClip(rectf.X, rectf.Y, rectf.Width, rectf.Height);

      RectangleF rectfInner = rectf;

      Infragistics.Documents.Reports.Graphics.Font font = PdfHelper.ToPdfFont(_font);
      // Same padding as the screen path but in float without truncation and with Y growing
      // downward. For size 12: X += 2.4, Width -= 4.8, Y += 1.2, Height -= 2.4.
      rectfInner.X += font.Size / 5.0f;
      rectfInner.Width -= font.Size / 5.0f + font.Size / 5.0f;
      rectfInner.Y += font.Size / 10.0f;
      rectfInner.Height -= font.Size / 10.0f + font.Size / 10.0f;
      string text = Substitute(_text, activePage);
      if (_breaksLines)
      {
        // Wrapping uses the layout rectangle's width in layout units, as on screen, not the PDF
        // rectangle.
        TextHelperClass.InsertAdditionalLineBreaks(ref text, _font, _rect.AbsWidth);
      }
      Infragistics.Documents.Reports.Graphics.Point p = new Infragistics.Documents.Reports.Graphics.Point();
      switch (_alignment)
      {
        case ContentAlignment.TopLeft:
          p.X = rectfInner.Left;
          p.Y = rectfInner.Top;
          break;
        case ContentAlignment.TopRight:
          p.X = rectfInner.Right;
          p.Y = rectfInner.Top;
          break;
        case ContentAlignment.TopCenter:
          p.X = (rectfInner.Left + rectfInner.Right) / 2.0f;
          p.Y = rectfInner.Top;
          break;
        case ContentAlignment.MiddleLeft:
          p.X = rectfInner.Left;
          p.Y = (rectfInner.Top + rectfInner.Bottom) / 2.0f;
          break;
        case ContentAlignment.MiddleRight:
          p.X = rectfInner.Right;
          p.Y = (rectfInner.Top + rectfInner.Bottom) / 2.0f;
          break;
        case ContentAlignment.MiddleCenter:
          p.X = (rectfInner.Left + rectfInner.Right) / 2.0f;
          p.Y = (rectfInner.Top + rectfInner.Bottom) / 2.0f;
          break;
        case ContentAlignment.BottomLeft:
          p.X = rectfInner.Left;
          p.Y = rectfInner.Bottom;
          break;
        case ContentAlignment.BottomRight:
          p.X = rectfInner.Right;
          p.Y = rectfInner.Bottom;
          break;
        case ContentAlignment.BottomCenter:
          p.X = (rectfInner.Left + rectfInner.Right) / 2.0f;
          p.Y = rectfInner.Bottom;
          break;
      }
      igraphics.Font = font;
      // The brush is derived from the font description, so the text colour comes from the font.
      igraphics.Brush = PdfHelper.ToPdfBrush(_font);
      PdfHelper.DrawText(igraphics, font, text, p, _alignment);
      igraphics.RestoreClip();
      igraphics.RestoreState();

      DrawPdf_After(rectf, igraphics, activePage, mapDpi, fileBuffer);
    }
    //================================================================
    // text formatting
    string Substitute(string text, Page activePage)
    {
      // Resolves placeholders using the owner, this element's page and the page being shown; a
      // null activePage is passed where no page is displayed.
      return TextHelperClass.Substitute(text, _owner, _page, activePage);
    }
    //================================================================

    unsafe protected internal override void ObjLayer_Draw(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
    {
      // Objects hidden on this map layer draw nothing, not even their box.
      if (!ml.IsObjectVisible_Impl(_unsortedIndex))
      {
        return;
      }
      drawManager.LayerType = LayerType.Polygon;

      // ensure drawing style
      ObjectRenderer r = (ObjectRenderer)ml.ActiveRenderer;
      // Style comes from the layer's renderer for this object's index, not from the element's own
      // brush, pen and font.
      r.InitAttributes(drawManager, _unsortedIndex, this);

      // draw the object
      drawManager.ClearObject(dmBuffer);

      // fetch projection
      IProjection proj = drawManager.Projection;

      RECTANGLE rect = _rect;

      // transform layout coordinates into map coordinates
      PointF[] mapPoints = new PointF[4];
      Transformation trafo = drawManager.Transformation;
      System.Drawing.Point centerLayout = new System.Drawing.Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);

      // The box is rebuilt in map coordinates around the projected centre, with width and height
      // obtained by projecting the layout extents as distances at that centre.
      PointF centerMap = proj.Project(centerLayout);
      RectF mapBoundingRect = new RectF(centerMap.X, centerMap.Y, centerMap.X, centerMap.Y);
      // estimate extent of the box in map coordinates
      int extentLongitude = rect.Right - rect.Left; // in layout coordinates
      float mapWidth = proj.Project(extentLongitude / 1.8e8 * Math.PI * 6378.137f, centerLayout);

      int extentLatitude = rect.Top - rect.Bottom; // in layout coordinates
      float mapHeight = proj.Project(extentLatitude / 1.8e8 * Math.PI * 6378.137f, centerLayout);

      mapBoundingRect.Left -= mapWidth / 2.0f;
      mapBoundingRect.Right += mapWidth / 2.0f;
      mapBoundingRect.Top += mapHeight / 2.0f;
      mapBoundingRect.Bottom -= mapHeight / 2.0f;

      // now calculate font size in map coordinates
      Debug.Assert(ml.ActiveRenderer is ObjectRenderer, "No ObjectRenderer!");
      object o = ml.ActiveRenderer.GetParameter("FONT_I", _unsortedIndex);
      FontDescription fontDescription = (FontDescription)o;
      float fontSize = fontDescription.Size;
      // Layout-fixed font sizes are converted to geo units so the padding below is in the same
      // units as the map box.
      if (fontDescription.Fixation == SizeFixationType.Layout)
      {
        fontSize = (float)Map.LayoutToGeo(trafo, fontSize);
      }


      // inset the box by a fraction of the font size on each side
      RectF mapBackRect = mapBoundingRect;
      mapBackRect.Left += fontSize / 5.0f;
      mapBackRect.Right -= fontSize / 5.0f;
      // As in Draw, Top is lowered and Bottom raised to inset the box, since Top is the larger Y
      // value.
      mapBackRect.Top -= fontSize / 10.0f;
      mapBackRect.Bottom += fontSize / 10.0f;

      mapPoints[0] = trafo.ApplyForward(new PointF(mapBoundingRect.Left, mapBoundingRect.Top));
      mapPoints[1] = trafo.ApplyForward(new PointF(mapBoundingRect.Right, mapBoundingRect.Top));
      mapPoints[2] = trafo.ApplyForward(new PointF(mapBoundingRect.Right, mapBoundingRect.Bottom));
      mapPoints[3] = trafo.ApplyForward(new PointF(mapBoundingRect.Left, mapBoundingRect.Bottom));

      // c is the centroid of the four transformed corners.
      PointF c = new PointF(0.0f, 0.0f);
      for (int i = 0; i < 4; ++i)
      {
        c.X += mapPoints[i].X;
        c.Y += mapPoints[i].Y;
      }
      c.X /= 4.0f;
      c.Y /= 4.0f;

      // Each diagonal pair (0,2) and (1,3) is re-centred on c, keeping its half-length, so the
      // four corners are symmetric about the centroid.
      SizeF dims = new SizeF((mapPoints[0].X - mapPoints[2].X) / 2.0f, (mapPoints[0].Y - mapPoints[2].Y) / 2.0f);
      mapPoints[0] = new PointF(c.X + dims.Width, c.Y + dims.Height);
      mapPoints[2] = new PointF(c.X - dims.Width, c.Y - dims.Height);
      dims = new SizeF((mapPoints[1].X - mapPoints[3].X) / 2.0f, (mapPoints[1].Y - mapPoints[3].Y) / 2.0f);
      mapPoints[1] = new PointF(c.X + dims.Width, c.Y + dims.Height);
      mapPoints[3] = new PointF(c.X - dims.Width, c.Y - dims.Height);

      fixed (PointF* p = &mapPoints[0])
      {
        drawManager.AddLayoutPoints(p, 4, dmBuffer);
      }

      // expose list and center points
      drawManager.EndPart(dmBuffer);
      drawManager.DrawObjectShadow(0, 0, 0, dmBuffer);
      drawManager.DrawObject(-1, -1, 0, dmBuffer);

      /************************************************************
      * draw the text into the parallelogram
      * this is quite simple, as we know that map- and layout- coordinates are coupled over the transformation object
      */
      // prepare backRect in map coordinates
      PointF[] mapBackPoints = new PointF[4];
      mapBackPoints[0] = trafo.ApplyForward(new PointF(mapBackRect.Left, mapBackRect.Top));
      mapBackPoints[1] = trafo.ApplyForward(new PointF(mapBackRect.Right, mapBackRect.Top));
      mapBackPoints[2] = trafo.ApplyForward(new PointF(mapBackRect.Right, mapBackRect.Bottom));
      mapBackPoints[3] = trafo.ApplyForward(new PointF(mapBackRect.Left, mapBackRect.Bottom));


      SizeF backDims = new SizeF((mapBackPoints[0].X - mapBackPoints[2].X) / 2.0f, (mapBackPoints[0].Y - mapBackPoints[2].Y) / 2.0f);
      // The inset corners are re-centred on the same centroid c as the outer box so text and box
      // share a centre.
      mapBackPoints[0] = new PointF(c.X + backDims.Width, c.Y + backDims.Height);
      mapBackPoints[2] = new PointF(c.X - backDims.Width, c.Y - backDims.Height);
      backDims = new SizeF((mapBackPoints[1].X - mapBackPoints[3].X) / 2.0f, (mapBackPoints[1].Y - mapBackPoints[3].Y) / 2.0f);
      mapBackPoints[1] = new PointF(c.X + backDims.Width, c.Y + backDims.Height);
      mapBackPoints[3] = new PointF(c.X - backDims.Width, c.Y - backDims.Height);

      // transform into display pixel coordinates
      PointF[] displayPoints = new PointF[3];
      // Three corners (top-left, top-right, bottom-left) are enough to fix the parallelogram the
      // text is drawn into.
      displayPoints[0] = dc.FromLayoutToClipBoxPixel_Float(mapBackPoints[0]);
      displayPoints[1] = dc.FromLayoutToClipBoxPixel_Float(mapBackPoints[1]);
      displayPoints[2] = dc.FromLayoutToClipBoxPixel_Float(mapBackPoints[3]);

      string text = String.Empty;
      try
      {
        // Placeholders are resolved without an active page; if substitution throws, the text stays
        // empty and only the box is drawn.
        text = Substitute(_text, null);
      }
      catch
      {
      }
      if (_breaksLines)
      {
        // dims here holds the (1,3) half-differences, so the wrap width is the X span of that
        // diagonal in transformed coordinates.
        TextHelperClass.InsertAdditionalLineBreaks(ref text, fontDescription, (int)(2.0f * dims.Width));
      }
      // The last argument is the height-to-width ratio of the map bounding box.
      drawManager.DrawTextInPixelParallelogram(text, _alignment, 0, displayPoints, mapBoundingRect.AbsHeight / mapBoundingRect.AbsWidth);


      // The outline is redrawn over the text with the same four points.
      drawManager.ClearObject(dmBuffer);
      fixed (PointF* p = &mapPoints[0])
      {
        drawManager.AddLayoutPoints(p, 4, dmBuffer);
      }
      drawManager.EndPart(dmBuffer);
      drawManager.DrawObject(0, -1, -1, dmBuffer);
    }

    protected internal override void ObjLayer_DrawIndex(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml, int id)
    {
      // Builds the same outer map box as ObjLayer_Draw, without insets, re-centring or visibility
      // check, and draws it with the given id.
      drawManager.LayerType = LayerType.Polygon;

      // ensure drawing style
      ObjectRenderer r = (ObjectRenderer)ml.ActiveRenderer;
      r.InitAttributes(drawManager, _unsortedIndex, this);

      // draw the object
      drawManager.ClearObject(dmBuffer);

      // fetch projection
      IProjection proj = drawManager.Projection;

      RECTANGLE rect = _rect;

      System.Drawing.Point centerLayout = new System.Drawing.Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);

      PointF centerMap = proj.Project(centerLayout);
      RectF mapBoundingRect = new RectF(centerMap.X, centerMap.Y, centerMap.X, centerMap.Y);
      // estimate extent of the box in map coordinates
      int extentLongitude = rect.Right - rect.Left; // in layout coordinates
      float mapWidth = proj.Project(extentLongitude / 1.8e8 * Math.PI * 6378.137f, centerLayout);

      int extentLatitude = rect.Top - rect.Bottom; // in layout coordinates
      float mapHeight = proj.Project(extentLatitude / 1.8e8 * Math.PI * 6378.137f, centerLayout);

      mapBoundingRect.Left -= mapWidth / 2.0f;
      mapBoundingRect.Right += mapWidth / 2.0f;
      mapBoundingRect.Top += mapHeight / 2.0f;
      mapBoundingRect.Bottom -= mapHeight / 2.0f;

      drawManager.AddMapBox(mapBoundingRect, dmBuffer);
      drawManager.EndPart(dmBuffer);
      drawManager.DrawObjectID(0, id, dmBuffer);
    }
    //================================================================
    protected internal override bool ObjLayer_IsInsideRegion(DrawManager drawManager, DrawManagerBuffer dmBuffer, LayoutDisplayContext dc, MapLayer ml)
    {
      RECTANGLE rect = _rect;
      System.Drawing.Point rectcenter = new System.Drawing.Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
      // Only the box centre is tested, so a box partly inside the region counts as outside when
      // its centre is not.
      return drawManager.GeoPointInsideRegion(rectcenter);
    }
    //================================================================
    internal override unsafe int GetStorageSize()
    {
      // Must match StoreTo: base size, the font struct, 4 bytes of Int32 length plus 1 alignment
      // byte, and the UTF-8 byte count of the text.
      int i_size = base.GetStorageSize();
      i_size += sizeof(RGX_FontDescription);
      i_size += 5; // int + byte
      // UTF-8 byte count, not character count; "é" counts as 2 bytes.
      i_size += Encoding.UTF8.GetByteCount(_text);
      return i_size;
    }
    internal override void StoreTo(BinaryWriter bw, long offset)
    {
      base.StoreTo(bw, offset);

      new RGX_FontDescription(_font).WriteTo(bw);
      bw.Write(Tools.ToByteCode(_alignment));
      byte[] aText = Encoding.UTF8.GetBytes(_text);
      bw.Write((Int32)aText.Length);
      // Empty text writes only the zero length, which the binary constructor reads back as an
      // empty string.
      if (aText.Length > 0)
      {
        bw.Write(aText);
      }
    }
    //================================================================
    internal override void Export(BinaryWriter bw, ObjectRenderer objRenderer)
    {
      // Without a renderer the element is stored exactly as in the project file, at
      // _writeBackInternalOffset.
      if (objRenderer == null)
      {
        StoreTo(bw, _writeBackInternalOffset);
      }
      else
      {
        base.Export(bw, objRenderer);
        // With a renderer the same layout is written but the font comes from the renderer's FONT_I
        // parameter for this object.
        FontDescription font = (FontDescription)objRenderer.GetParameter("FONT_I", _unsortedIndex);
        new RGX_FontDescription(font).WriteTo(bw);
        bw.Write(Tools.ToByteCode(_alignment));
        byte[] aText = Encoding.UTF8.GetBytes(_text);
        bw.Write((Int32)aText.Length);
        if (aText.Length > 0)
        {
          bw.Write(aText);
        }
      }
    }
    //================================================================
    internal override XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, ObjectRenderer objRenderer, 
      LayoutExportCoverage coverage, System.Collections.Generic.Dictionary<IBackendRenderer, object> rendererHints)
    {
      XmlElement xe = base.CreateXml(xmlDoc, saveBlocks, objRenderer, coverage, rendererHints);
      if (objRenderer != null)
      {
        // The font element comes from the renderer when one is given, otherwise from the element's
        // own font.
        xe.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", (FontDescription)objRenderer.GetParameter("FONT_I", _unsortedIndex)));
      }
      else
      {
        xe.AppendChild(XmlTools.CreateFontElement(xmlDoc, "font", _font));
      }
      // Written as the enum name so the XML loader's enum parse can read it back.
      xe.SetAttribute("alignment", _alignment.ToString());

      xe.SetAttribute("headingLevel", XmlTools.Format(_headingLevel));
      xe.SetAttribute("breaksLines", XmlTools.Format(_breaksLines));

      XmlElement xeText = xmlDoc.CreateElement("text");
      // A null text still produces an empty text element.
      if (_text != null)
      {
        xeText.AppendChild(xmlDoc.CreateTextNode(_text));
      }
      xe.AppendChild(xeText);

      return xe;
    }
    //================================================================
    // inner class to support undo of editing
    class Memento : IMemento
    {
      public BrushDescription Brush;
      public PenDescription Pen;
      public ShadowDescription Shadow;
      public FontDescription Font;
      public RECTANGLE Position;
      public string Text;
      public ContentAlignment Alignment;
      public GroupElement Group;
      public string Hyperlink;
      public int HeadingLevel;
      public bool BreaksLines;
      public int MemorySize
      {
        get
        {
          int sizeOfString = 0; // getting reference object heap size is impossible in C#
          if (Text != null)
          {
            sizeOfString = 2 * Text.Length;
          }
          // Estimate of the snapshot's memory use: a fixed 336 plus 2 bytes per text character,
          // one per UTF-16 code unit.
          return 336 + sizeOfString;
        }
      }
    }
    //================================================================ 

    public override ushort GetMinimumVersion(bool branchIntoLayers, bool branchIntoMapLayers, bool forExport)
    {
      // fields headingLevel and breaksLines need a newer file format
      if (_headingLevel > -1 || _breaksLines) 
      {
        // Returns 3584 as soon as either the heading level or the wrap flag differs from the
        // loader defaults; otherwise 256.
        return 3584;
      }
  
      // nothing exotic: the basic format is viable 
      return 256;
    }

    public override IMemento CreateMemento()
    {
      Memento m = new Memento();
      
      m.Brush = _brush;
      // The pen is cloned, whereas the other values are assigned directly.
      m.Pen = (PenDescription)_pen.Clone();
      m.Shadow = _shadow;
      m.Font = _font;
      m.Position = _rect;
      m.Text = _text;
      m.Alignment = _alignment;
      m.Group = _group;
      m.Hyperlink = _hyperlink;
      m.HeadingLevel = _headingLevel;
      m.BreaksLines = _breaksLines;

      return m;
    }
    public override void RestoreState(IMemento memento)
    {
      Memento m = (Memento)memento;

      _brush = m.Brush;
      _pen = m.Pen;
      _shadow = m.Shadow;
      _font = m.Font;
      _rect = m.Position;
      // Registrations are rebuilt around the text restore so placeholder subscriptions follow the
      // restored text; _text must be assigned before RegisterEvents runs.
      DeregisterEvents();
      _text = m.Text;
      RegisterEvents();
      _alignment = m.Alignment;
      _group = m.Group;
      _hyperlink = m.Hyperlink;
      _headingLevel = m.HeadingLevel;
      _breaksLines = m.BreaksLines;
    }
    //================================================================
    //================================================================
    /// <summary>
    /// calculate the bounding rectangle of a text element from the given text rectangle
    /// </summary>
    public static RECTANGLE TextBoxToElementBox(RECTANGLE textBox, FontDescription layoutFixedFont)
    {
      // Inverse of the draw inset: grows the box by the padding. For size 10 and a text box L=100,
      // R=300, T=500, B=400 the result is L=98, R=302, T=501, B=399.
      textBox.Top += (int)(layoutFixedFont.Size / 10);
      textBox.Bottom -= (int)(layoutFixedFont.Size / 10);
      textBox.Left -= (int)(layoutFixedFont.Size / 5);
      textBox.Right += (int)(layoutFixedFont.Size / 5);
      return textBox;
    }
    internal override void CloneFormat(LayoutElement original, Transaction ta)
    {
      // Beyond the base format only font, heading level and wrap flag are copied; text and
      // alignment stay unchanged.
      base.CloneFormat(original, ta);

      EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, false);
      ta.SaveObjectMemento(this);

      TextElement o = (TextElement)original;
      _font = o._font;
      _headingLevel = o._headingLevel;
      _breaksLines = o._breaksLines;
      EventHub.FireEvent(ta, this, EventHub.EventType.FontChanged, true);
    }

    //================================================================
    Size TextSize(RECTANGLE outerRect)
    {
      // Measures within the rectangle inset exactly as Draw does.
      RECTANGLE rectInner = outerRect;
      rectInner.Left += (int)(_font.Size / 5);
      rectInner.Right -= (int)(_font.Size / 5);
      rectInner.Top -= (int)(_font.Size / 10);
      rectInner.Bottom += (int)(_font.Size / 10);
      string text;
      // On a master page placeholders are resolved with no active page; otherwise with the
      // element's own page.
      if (_page != null && _page.Section.IsMasterPage(_page.Key))
      {
        text = Substitute(_text, null);
      }
      else
      {
        text = Substitute(_text, _page);
      }
      RectF rectfText = DrawManager.GetLayoutTextBoundingRect(rectInner, text, _font);
      Size sizText = new Size((int)Math.Ceiling(rectfText.AbsWidth), (int)Math.Ceiling(rectfText.AbsHeight));
        // Adds the two-sided padding back. For size 10, text measured at 80 by 20 gives 84 by 22.
        sizText.Width += (int)(_font.Size * 2 / 5);
        sizText.Height += (int)(_font.Size / 5);

        return sizText;
    }
    public RECTANGLE OptimizeSize(ContentAlignment changeCorner)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      Transaction ta = _owner.StartAndGetTransaction("TA_ChangeElementPosition");
      try
      {
        _owner.WriteLock(ta);
        // Only layout-owned elements are resized; for other owners the current rectangle is
        // returned unchanged.
        if (_owner is Layout)
        {
          // The edges on the changeCorner side are first pushed to the section border (Bottom 0,
          // Top section height, Left 0, Right section width) so the measurement gets the widest
          // possible area.
          RECTANGLE newRect = _rect;
          // make adjustment of box
          if (changeCorner == ContentAlignment.BottomCenter ||
          changeCorner == ContentAlignment.BottomLeft ||
          changeCorner == ContentAlignment.BottomRight)
          {
            newRect.Bottom = 0;
          }
          else if (changeCorner == ContentAlignment.TopCenter ||
                    changeCorner == ContentAlignment.TopLeft ||
                    changeCorner == ContentAlignment.TopRight)
          {
            Size size = _page.Section.Size;
            newRect.Top = size.Height;
          }
          if (changeCorner == ContentAlignment.BottomLeft ||
                changeCorner == ContentAlignment.MiddleLeft ||
                changeCorner == ContentAlignment.TopLeft)
          {
            newRect.Left = 0;
          }
          else if (changeCorner == ContentAlignment.BottomRight ||
                    changeCorner == ContentAlignment.MiddleRight ||
                    changeCorner == ContentAlignment.TopRight)
          {
            newRect.Right = _page.Section.Size.Width;
          }

          Size sizText = TextSize(newRect);
          // Adds one more padding on top of TextSize's. For size 10, an 84 by 22 text size becomes
          // 88 by 24.
          Size size1 = new Size(sizText.Width + (int)Math.Ceiling((double)(2 * _font.Size / 5)),
                                sizText.Height + (int)Math.Ceiling((double)(_font.Size / 5)));
          if (changeCorner == ContentAlignment.BottomCenter ||
                changeCorner == ContentAlignment.BottomLeft ||
                changeCorner == ContentAlignment.BottomRight)
          {
            // The moved edge is set from the edge opposite it, which stays fixed. Middle rows keep
            // Top and Bottom, and Center columns keep Left and Right, so MiddleCenter leaves the
            // rectangle as it was.
            newRect.Bottom = newRect.Top - size1.Height;
          }
          else if (changeCorner == ContentAlignment.TopCenter ||
                    changeCorner == ContentAlignment.TopLeft ||
                    changeCorner == ContentAlignment.TopRight)
          {
            newRect.Top = newRect.Bottom + size1.Height;
          }

          if (changeCorner == ContentAlignment.BottomLeft ||
                changeCorner == ContentAlignment.MiddleLeft ||
                changeCorner == ContentAlignment.TopLeft)
          {
            newRect.Left = newRect.Right - size1.Width;
          }
          if (changeCorner == ContentAlignment.BottomRight ||
                changeCorner == ContentAlignment.MiddleRight ||
                changeCorner == ContentAlignment.TopRight)
          {
            newRect.Right = newRect.Left + size1.Width;
          }

          // SetRectangle opens its own transaction while this one is still open.
          SetRectangle(newRect);
        }
        return _rect;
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
    //================================================================
    internal override void ReArrange_PageSizeChanged(Size size, System.Drawing.Point centerOld, System.Drawing.Point centerNew, double dScale)
    {
      // The font size is scaled with the page and rounded to a whole number; Math.Round uses
      // banker's rounding, so 10 scaled by 1.25 gives 12, not 13.
      base.ReArrange_PageSizeChanged(size, centerOld, centerNew, dScale);
      // The font is copied into a local, its size changed and the local assigned back to _font.
      FontDescription f = _font;
      f.Size = (float)Math.Round(f.Size * dScale);
      _font = f;
    }
    //================================================================
  }
}
