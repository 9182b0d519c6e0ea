/*
 * Shows a small preview of a cell grid's six borders (top, bottom, left, right, and the inner row
 * and column lines) and lets the user toggle each one by clicking near it. The pens live in six
 * fields. The property setters, both SetBorders overloads and mouse clicks all update them, record
 * in PensSet which ones changed, raise PensChanged and repaint. Painting draws each pen, then a
 * translucent gray overlay on any whose PensValid flag is false, then gray alignment ticks and
 * placeholder text for one, two or four cells. GetBorderPosition maps a click to a border band,
 * and the click toggles that border between the pen from the GetPen event and a transparent one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
  public class CellFormatBox : UserControl
  {
    /// <summary>
    /// The six border pens start as light green. Each may hold null: painting skips a null pen, and
    /// its getter returns _InvisibleBorder instead.
    /// </summary>
    private RgPen _TopBorder = new RgPen(Color.LightGreen);
    private RgPen _BottomBorder = new RgPen(Color.LightGreen);
    private RgPen _LeftBorder = new RgPen(Color.LightGreen);
    private RgPen _RightBorder = new RgPen(Color.LightGreen);
    private RgPen _RowBorder = new RgPen(Color.LightGreen);
    private RgPen _ColumnBorder = new RgPen(Color.LightGreen);

    /// <summary>
    /// Returned by the border getters in place of a null field, so reading a border property never
    /// yields null.
    /// </summary>
    private RgPen _InvisibleBorder = new RgPen(Color.Transparent);

    /// <summary>
    /// Draws the short gray alignment ticks at the corners and midpoints, independent of any border
    /// pen.
    /// </summary>
    private Pen _MarksPen = new Pen(SystemColors.ControlDark);

    /// <summary>
    /// Gap in pixels between the control edge and the start of the ticks. Border lines sit at
    /// _Border + _MarksLength, which is 10 px in from each edge with the defaults.
    /// </summary>
    private int _Border = 5;
    /// <summary>
    /// Tick length. It also sizes the click bands in GetBorderPosition: the edge bands reach 5 + 4
    /// × 5 = 25 px in from the edges, and the inner bands reach 2 × 5 = 10 px either side of the
    /// centre lines.
    /// </summary>
    private int _MarksLength = 5;

    /// <summary>
    /// When set, the inner row line, its ticks and its click band are left out, and the placeholder
    /// text is not split into top and bottom cells.
    /// </summary>
    private bool _SingleRow;
    private bool _SingleColumn;

    /// <summary>
    /// Indexed 0 row, 1 column, 2 top, 3 bottom, 4 left, 5 right; _PensSet and the paint and setter
    /// code use the same order. All six start valid, so no overlay is drawn until a caller clears a
    /// flag.
    /// </summary>
    private bool[] _PensValid = new bool[] { true, true, true, true, true, true };
    /// <summary>
    /// Same index order as _PensValid. True means the matching pen was given a value that differs
    /// (by !=) from the one it replaced.
    /// </summary>
    private bool[] _PensSet = new bool[6];

    private IContainer components;

    /// <summary>
    /// Asked for the pen to apply when a click turns a border on; see GetCurrentPen.
    /// </summary>
    internal event GetPenEventHandler GetPen;
    /// <summary>
    /// Raised after each border change, before the repaint.
    /// </summary>
    public event EventHandler PensChanged;

    public CellFormatBox()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Each of the 6 pens has to be marked as valid or invalid.
    /// If a pen is invalid it is drawn differently because there
    /// are different pens in the area that are affected by a change.
    /// </summary>
    public bool[] PensValid
    {
      get { return _PensValid; }
      set
      {
        // Enforces the six-slot layout that the paint code indexes into; a null value throws
        // NullReferenceException here instead. The array is kept by reference, so later changes
        // the caller makes to it show at the next repaint. The setter itself does not call
        // Refresh.
        if (value.Length != 6) { throw new ArgumentException("Invalid number of flags"); }
        _PensValid = value;
      }
    }

    /// <summary>
    /// Exposes the live array. Both SetBorders overloads replace it with a new one, so a reference
    /// taken earlier stops tracking changes after either of them runs.
    /// </summary>
    public bool[] PensSet
    {
      get { return _PensSet; }
    }

    public bool SingleRow
    {
      get { return _SingleRow; }
      set
      {
        _SingleRow = value;
        // Repaints at once, because the inner line, the ticks and the text layout all depend on
        // this flag.
        Refresh();
      }
    }

    public bool SingleColumn
    {
      get { return _SingleColumn; }
      set
      {
        _SingleColumn = value;
        Refresh();
      }
    }

    /// <summary>
    /// Each border setter follows the same steps. It flags the slot as changed when the new pen
    /// differs from the old one, marks the slot valid so its overlay disappears, stores the pen,
    /// raises PensChanged and repaints. Top uses slot 2.
    /// </summary>
    public RgPen TopBorder
    {
      get { return _TopBorder ?? _InvisibleBorder; }
      set
      {
        // Compared before the assignment below, since afterwards the old and new values would be
        // the same.
        _PensSet[2] = _TopBorder != value;
        _PensValid[2] = true;
        _TopBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    public RgPen BottomBorder
    {
      get { return _BottomBorder ?? _InvisibleBorder; }
      set
      {
        _PensSet[3] = _BottomBorder != value;
        _PensValid[3] = true;
        _BottomBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    public RgPen LeftBorder
    {
      get { return _LeftBorder ?? _InvisibleBorder; }
      set
      {
        _PensSet[4] = _LeftBorder != value;
        _PensValid[4] = true;
        _LeftBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    public RgPen RightBorder
    {
      get { return _RightBorder ?? _InvisibleBorder; }
      set
      {
        _PensSet[5] = _RightBorder != value;
        _PensValid[5] = true;
        _RightBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    /// <summary>
    /// RowBorder uses slot 0 although it is declared after the outer edges; the indices follow the
    /// PensValid order, not declaration order.
    /// </summary>
    public RgPen RowBorder
    {
      get { return _RowBorder ?? _InvisibleBorder; }
      set
      {
        _PensSet[0] = _RowBorder != value;
        _PensValid[0] = true;
        _RowBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    public RgPen ColumnBorder
    {
      get { return _ColumnBorder ?? _InvisibleBorder; }
      set
      {
        _PensSet[1] = _ColumnBorder != value;
        _PensValid[1] = true;
        _ColumnBorder = value;
        FirePensChanged();
        Refresh();
      }
    }

    /// <summary>
    /// Assigns all six pens in one step, with a single PensChanged and a single repaint. Unlike the
    /// property setters, it leaves PensValid untouched, so an overlay set earlier stays. Nulls are
    /// stored as given.
    /// </summary>
    public void SetBorders(RgPen topBorder, RgPen bottomBorder, RgPen leftBorder, RgPen rightBorder, RgPen rowBorder, RgPen columnBorder)
    {
      // Built from the old fields before they are overwritten. The array order (row, column, top,
      // bottom, left, right) differs from the parameter order.
      _PensSet = new[] {
        _RowBorder != rowBorder,
        _ColumnBorder != columnBorder,
        _TopBorder != topBorder,
        _BottomBorder != bottomBorder,
        _LeftBorder != leftBorder,
        _RightBorder != rightBorder
      };

      _TopBorder = topBorder;
      _BottomBorder = bottomBorder;
      _LeftBorder = leftBorder;
      _RightBorder = rightBorder;
      _RowBorder = rowBorder;
      _ColumnBorder = columnBorder;
      FirePensChanged();
      Refresh();
    }

    /// <summary>
    /// Loads a format's pens as the new baseline. PensSet is cleared to all false, so nothing
    /// counts as changed, and PensValid is left as it was. A null format throws on the first member
    /// access.
    /// </summary>
    public void SetBorders(RgCellFormat format)
    {
      _PensSet = new bool[6];
      // Stores the result of Clone rather than the format's own pen. A missing pen becomes a fresh
      // transparent one rather than null.
      _BottomBorder = format.BottomBorder != null ? (RgPen)format.BottomBorder.Clone() : new RgPen(Color.Transparent);
      _TopBorder = format.TopBorder != null ? (RgPen)format.TopBorder.Clone() : new RgPen(Color.Transparent);
      _LeftBorder = format.LeftBorder != null ? (RgPen)format.LeftBorder.Clone() : new RgPen(Color.Transparent);
      _RightBorder = format.RightBorder != null ? (RgPen)format.RightBorder.Clone() : new RgPen(Color.Transparent);
      _RowBorder = format.RowBorder != null ? (RgPen)format.RowBorder.Clone() : new RgPen(Color.Transparent);
      _ColumnBorder = format.ColumnBorder != null ? (RgPen)format.ColumnBorder.Clone() : new RgPen(Color.Transparent);

      FirePensChanged();
      Refresh();
    }

    private void CellFormatBox_Paint(object sender, PaintEventArgs e)
    {
      // Half-transparent gray (alpha 128 of 255), 4 units wide. It is drawn over any border whose
      // PensValid flag is false, so the pen beneath stays partly visible. It is created anew on
      // every paint.
      RgPen invalidationPen = new RgPen(Color.FromArgb(128, Color.Gray));
      invalidationPen.Size = 4f;

      // Each line is drawn with its own pen first and its overlay second, so the overlay lands on
      // top. The top line runs from (10,10) to (Width-10,10), which is (10,10)–(104,10) at the
      // default 114 × 85.
      if (_TopBorder != null)
      {
        Shared.AttributePreview.RenderPen(_TopBorder.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, _Border + _MarksLength), new Point(Width - (_Border + _MarksLength), _Border + _MarksLength) });
      }

      // Invalid borders over specified borders:
      if (!_PensValid[2])
      {
        Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, _Border + _MarksLength), new Point(Width - (_Border + _MarksLength), _Border + _MarksLength) });
      }

      if (_BottomBorder != null)
      {
        // The bottom line sits at Height - 10, which is y = 75 at the default size.
        Shared.AttributePreview.RenderPen(_BottomBorder.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)) });
      }

      // Invalid borders over specified borders:
      if (!_PensValid[3])
      {
        Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)) });
      }

      if (_LeftBorder != null)
      {
        Shared.AttributePreview.RenderPen(_LeftBorder.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, _Border + _MarksLength), new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)) });
      }

      if (!_PensValid[4])
      {
        Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, _Border + _MarksLength), new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)) });
      }

      if (_RightBorder != null)
      {
        Shared.AttributePreview.RenderPen(_RightBorder.GetDescription(), e.Graphics, new[] { new Point(Width - (_Border + _MarksLength), _Border + _MarksLength), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)) });
      }

      if (!_PensValid[5])
      {
        Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(Width - (_Border + _MarksLength), _Border + _MarksLength), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)) });
      }

      // The inner lines run through the middle using integer division: at 114 × 85 the row line is
      // at y = 42 and the column line at x = 57.
      if (!_SingleRow)
      {
        if (_RowBorder != null)
        {
          Shared.AttributePreview.RenderPen(_RowBorder.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, Height / 2), new Point(Width - (_Border + _MarksLength), Height / 2) });
        }

        if (!_PensValid[0])
        {
          Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(_Border + _MarksLength, Height / 2), new Point(Width - (_Border + _MarksLength), Height / 2) });
        }
      }

      if (!_SingleColumn)
      {
        if (_ColumnBorder != null)
        {
          Shared.AttributePreview.RenderPen(_ColumnBorder.GetDescription(), e.Graphics, new[] { new Point(Width / 2, _Border + _MarksLength), new Point(Width / 2, Height - (_Border + _MarksLength)) });
        }

        if (!_PensValid[1])
        {
          Shared.AttributePreview.RenderPen(invalidationPen.GetDescription(), e.Graphics, new[] { new Point(Width / 2, _Border + _MarksLength), new Point(Width / 2, Height - (_Border + _MarksLength)) });
        }
      }

      // At each corner, one horizontal and one vertical tick run from the 5 px inset to the 10 px
      // inset and meet at the end of the border lines. For the top-left corner these are
      // (5,10)–(10,10) and (10,5)–(10,10).
      e.Graphics.DrawLine(_MarksPen, new Point(_Border, _Border + _MarksLength), new Point(_Border + _MarksLength, _Border + _MarksLength));
      e.Graphics.DrawLine(_MarksPen, new Point(_Border + _MarksLength, _Border), new Point(_Border + _MarksLength, _Border + _MarksLength));
      e.Graphics.DrawLine(_MarksPen, new Point(_Border, Height - (_Border + _MarksLength)), new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)));
      e.Graphics.DrawLine(_MarksPen, new Point(_Border + _MarksLength, Height - _Border), new Point(_Border + _MarksLength, Height - (_Border + _MarksLength)));

      e.Graphics.DrawLine(_MarksPen, new Point(Width - _Border, _Border + _MarksLength), new Point(Width - (_Border + _MarksLength), _Border + _MarksLength));
      e.Graphics.DrawLine(_MarksPen, new Point(Width - (_Border + _MarksLength), _Border), new Point(Width - (_Border + _MarksLength), _Border + _MarksLength));
      e.Graphics.DrawLine(_MarksPen, new Point(Width - _Border, Height - (_Border + _MarksLength)), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)));
      e.Graphics.DrawLine(_MarksPen, new Point(Width - (_Border + _MarksLength), Height - _Border), new Point(Width - (_Border + _MarksLength), Height - (_Border + _MarksLength)));

      // Row-line marks on each side: a tick out toward the edge, plus a cross-bar of 2 ×
      // _MarksLength where the row line ends.
      if (!_SingleRow)
      {
        e.Graphics.DrawLine(_MarksPen, new Point(_Border, Height / 2), new Point(_Border + _MarksLength, Height / 2));
        e.Graphics.DrawLine(_MarksPen, new Point(_Border + _MarksLength, Height / 2 - _MarksLength), new Point(_Border + _MarksLength, Height / 2 + _MarksLength));

        e.Graphics.DrawLine(_MarksPen, new Point(Width - _Border, Height / 2), new Point(Width - (_Border + _MarksLength), Height / 2));
        e.Graphics.DrawLine(_MarksPen, new Point(Width - (_Border + _MarksLength), Height / 2 - _MarksLength), new Point(Width - (_Border + _MarksLength), Height / 2 + _MarksLength));
      }

      if (!_SingleColumn)
      {
        e.Graphics.DrawLine(_MarksPen, new Point(Width / 2 - _MarksLength, _Border + _MarksLength), new Point(Width / 2 + _MarksLength, _Border + _MarksLength));
        e.Graphics.DrawLine(_MarksPen, new Point(Width / 2, _Border), new Point(Width / 2, _Border + _MarksLength));

        e.Graphics.DrawLine(_MarksPen, new Point(Width / 2 - _MarksLength, Height - (_Border + _MarksLength)), new Point(Width / 2 + _MarksLength, Height - (_Border + _MarksLength)));
        e.Graphics.DrawLine(_MarksPen, new Point(Width / 2, Height - _Border), new Point(Width / 2, Height - (_Border + _MarksLength)));
      }

      // Placeholder "Text" is drawn centred both ways into each visible cell: one, two or four
      // cells depending on SingleRow and SingleColumn.
      StringFormat sf = new StringFormat();
      sf.Alignment = StringAlignment.Center;
      sf.LineAlignment = StringAlignment.Center;

      using(sf)
      using(Brush forebrush = new SolidBrush(ForeColor))
      {
        // The inner area is Width - 20 by Height - 20, which is 94 × 65 at the default size.
        // Halves use integer division (47 and 32), and the second half starts at Width/2 = 57 = 10
        // + 47 or Height/2 = 42 = 10 + 32.
        if (_SingleColumn && _SingleRow)
        {
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, _Border + _MarksLength, Width - 2 * _Border - 2 * _MarksLength, Height - 2 * _Border - 2 * _MarksLength), sf);
        }
        else if (_SingleColumn)
        {
          // SingleColumn only: the area is split at the row line into a top and a bottom cell.
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, _Border + _MarksLength, Width - 2 * _Border - 2 * _MarksLength, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, Height / 2, Width - 2 * _Border - 2 * _MarksLength, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
        }
        else if (_SingleRow)
        {
          // SingleRow only: the area is split at the column line into a left and a right cell.
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, _Border + _MarksLength, (Width - 2 * _Border - 2 * _MarksLength) / 2, Height - 2 * _Border - 2 * _MarksLength), sf);
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(Width / 2, _Border + _MarksLength, (Width - 2 * _Border - 2 * _MarksLength) / 2, Height - 2 * _Border - 2 * _MarksLength), sf);
        }
        else
        {
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, _Border + _MarksLength, (Width - 2 * _Border - 2 * _MarksLength) / 2, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(Width / 2, _Border + _MarksLength, (Width - 2 * _Border - 2 * _MarksLength) / 2, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(_Border + _MarksLength, Height / 2, (Width - 2 * _Border - 2 * _MarksLength) / 2, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
          e.Graphics.DrawString("Text", Font, forebrush, new RectangleF(Width / 2, Height / 2, (Width - 2 * _Border - 2 * _MarksLength) / 2, (Height - 2 * _Border - 2 * _MarksLength) / 2), sf);
        }
      }
    }

    internal delegate void GetPenEventHandler(GetPenEventData getPen);

    /// <summary>
    /// With no GetPen subscriber, the result is a new light green pen. With subscribers, one shared
    /// data object is passed to each handler in turn. Whatever Pen holds afterwards is returned, so
    /// the last handler to assign wins, and the result is null if none assigns it.
    /// </summary>
    private RgPen GetCurrentPen()
    {
      if (GetPen != null)
      {
        GetPenEventData data = new GetPenEventData();
        GetPen(data);
        return data.Pen;
      }

      return new RgPen(Color.LightGreen);
    }

    private void FirePensChanged()
    {
      // The sender is this control. Handlers learn nothing about which pen changed and can read
      // PensSet for that.
      if (PensChanged != null) { PensChanged(this, new EventArgs()); }
    }

    /// <summary>
    /// A border that is null or reports IsInvisible gets the current pen; any other border is
    /// replaced by a new transparent pen. Assigning through the property runs the setter's
    /// bookkeeping, event and repaint. A click outside every band gives None, which matches no case
    /// and does nothing.
    /// </summary>
    private void CellFormatBox_MouseDown(object sender, MouseEventArgs e)
    {
      BorderPosition position = GetBorderPosition(e.X, e.Y);

      switch (position)
      {
        case BorderPosition.Top:
          if (TopBorder == null || TopBorder.IsInvisible)
          {
            TopBorder = GetCurrentPen();
          }
          else
          {
            TopBorder = new RgPen(Color.Transparent);
          }
          break;
        case BorderPosition.Bottom:
          if (BottomBorder == null || BottomBorder.IsInvisible)
          {
            BottomBorder = GetCurrentPen();
          }
          else
          {
            BottomBorder = new RgPen(Color.Transparent);
          }
          break;
        case BorderPosition.Left:
          if (LeftBorder == null || LeftBorder.IsInvisible)
          {
            LeftBorder = GetCurrentPen();
          }
          else
          {
            LeftBorder = new RgPen(Color.Transparent);
          }
          break;
        case BorderPosition.Right:
          if (RightBorder == null || RightBorder.IsInvisible)
          {
            RightBorder = GetCurrentPen();
          }
          else
          {
            RightBorder = new RgPen(Color.Transparent);
          }
          break;
        case BorderPosition.CenterHorizontal:
          if (RowBorder == null || RowBorder.IsInvisible)
          {
            RowBorder = GetCurrentPen();
          }
          else
          {
            RowBorder = new RgPen(Color.Transparent);
          }
          break;
        case BorderPosition.CenterVertical:
          if (ColumnBorder == null || ColumnBorder.IsInvisible)
          {
            ColumnBorder = GetCurrentPen();
          }
          else
          {
            ColumnBorder = new RgPen(Color.Transparent);
          }
          break;
      }
    }

    /// <summary>
    /// Tests the bands in a fixed order (top, inner row, bottom, left, inner column, right) and
    /// returns the first match, so horizontal bands win at corners and wherever bands overlap. At
    /// 114 × 85 the bands are: top 0 &lt; y &lt; 25, row 32 &lt; y &lt; 52, bottom 60 &lt; y &lt;
    /// 85, left 0 &lt; x &lt; 25, column 47 &lt; x &lt; 67, right 89 &lt; x &lt; 114.
    /// </summary>
    private BorderPosition GetBorderPosition(int x, int y)
    {
      //Top
      if ((y > 0) && (y < _Border + 4 * _MarksLength))
      {
        return BorderPosition.Top;
      }
      else if (!_SingleRow && (y > Height / 2 - 2 * _MarksLength) && (y < Height / 2 + 2 * _MarksLength))
      {
        // The row band is skipped when SingleRow is set. On a short control, say 40 px high, the
        // row band 10 < y < 30 overlaps the top band, and points with y below 25 still go to Top.
        return BorderPosition.CenterHorizontal;
      }
      else if (y > Height - _Border - 4 * _MarksLength && y < Height)
      {
        return BorderPosition.Bottom;
      }
      else if (x > 0 && x < _Border + 4 * _MarksLength)
      {
        return BorderPosition.Left;
      }
      else if (!_SingleColumn && (x > Width / 2 - 2 * _MarksLength) && (x < Width / 2 + 2 * _MarksLength))
      {
        return BorderPosition.CenterVertical;
      }
      else if (x > Width - _Border - 4 * _MarksLength && x < Width)
      {
        return BorderPosition.Right;
      }
      else
      {
        return BorderPosition.None;
      }
    }

    /// <summary>
    /// Disposes the designer container only on an explicit Dispose call, then lets the base class
    /// release the control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Sets the default 114 × 85 size used in the examples above and hooks the paint and click
    /// handlers; without them the control neither draws borders nor reacts to clicks.
    /// </summary>
    private void InitializeComponent()
    {
      SuspendLayout();
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Name = "CellFormatBox";
      Size = new Size(114, 85);
      Paint += new PaintEventHandler(CellFormatBox_Paint);
      MouseDown += new MouseEventHandler(CellFormatBox_MouseDown);
      ResumeLayout(false);
    }

    /// <summary>
    /// None is returned for points outside every band; MouseDown has no case for it.
    /// </summary>
    enum BorderPosition
    {
      Top,
      Bottom,
      Left,
      Right,
      CenterVertical,
      CenterHorizontal,
      None
    }
  }

  /// <summary>
  /// Carrier passed to GetPen handlers, which fill in Pen. One instance is shared by all handlers
  /// of a single request.
  /// </summary>
  internal class GetPenEventData
  {
    public RgPen Pen;
  }
}
