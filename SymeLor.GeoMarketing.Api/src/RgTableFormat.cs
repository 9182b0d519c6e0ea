using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
  /// <summary>
  /// Implements common behaviour of table formats. This class is used for
  /// both preview and analysis table printing.
  /// </summary>
  [Serializable()]
  public class RgTableFormat
  {
    #region Fields
    /// <summary>
    /// Gets or sets a value indicating whether the column header will be drawn to the table.
    /// </summary>
    public bool ColumnHeaderVisible;
    /// <summary>
    /// Gets or sets the properties of the column header cells. The properties of the column header cells
    /// must be equal to those of the data cells, except for gridlines.
    /// </summary>
    public RgCellFormat ColumnHeaderFormat;
    /// <summary>
    /// Gets or sets the properties of the normal record cells.
    /// </summary>
    public RgCellFormat DataCellFormat;
    #endregion

    #region Constructor
    /// <summary>
    /// Creates a deep copy of the specified object.
    /// </summary>
    /// <param name="format">Object to copy.</param>
    public RgTableFormat(RgTableFormat format)
    {
      ColumnHeaderVisible = format.ColumnHeaderVisible;
      // The copy constructor needs both cell formats to be set; a null one throws.
      ColumnHeaderFormat = new RgCellFormat(format.ColumnHeaderFormat);
      DataCellFormat = new RgCellFormat(format.DataCellFormat);
    }

    /// <summary>
    /// Creates a new instance of an RgTableFormat object. All members receive
    /// default values.
    /// </summary>
    public RgTableFormat()
    {
    }
    #endregion

    #region Cloning
    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public object Clone()
    {
      return new RgTableFormat(this);
    }

    /// <summary>
    /// Creates a copy of this instance. Every member is replicated.
    /// </summary>
    /// <returns>The clone.</returns>
    public RgTableFormat DeepClone()
    {
      RgTableFormat n = new RgTableFormat();
      n.ColumnHeaderVisible = ColumnHeaderVisible;
      // Same as the copy constructor, built through DeepClone of each cell format.
      n.ColumnHeaderFormat = ColumnHeaderFormat.DeepClone();
      n.DataCellFormat = DataCellFormat.DeepClone();
      return n;
    }

    /// <summary>
    /// Creates a table format, which consists of a dark gray column header background,
    /// Arial Unicode MS font with size of 8 pt and a line border with width of 1 pt.
    /// The line border is printed for both columns and rows in this format.
    /// </summary>
    /// <returns>A new RgTableFormat object with default settings.</returns>
    public static RgTableFormat CreateDefault()
    {
      RgTableFormat format = new RgTableFormat();

      format.ColumnHeaderVisible = true;

      // styling for column headers:
      format.ColumnHeaderFormat = RgCellFormat.CreateDefault();
      format.ColumnHeaderFormat.Background = new RgBrush(Color.DarkGray);
      // Each cell font is built from a GDI+ Font that is not disposed.
      format.ColumnHeaderFormat.Font = new RgFont(new System.Drawing.Font("Arial Unicode MS", 8f), Color.White, Color.Transparent);

      // styling for data cells:
      format.DataCellFormat = RgCellFormat.CreateDefault();
      format.DataCellFormat.Background = new RgBrush(Color.White);
      format.DataCellFormat.Font = new RgFont(new System.Drawing.Font("Arial Unicode MS", 8f), Color.FromArgb(10, 10, 10), Color.Transparent);

      return format;
    }
    #endregion
    #region Methods
    /// <summary>
    /// Draws the table format to the specified graphics object. The table will be
    /// drawn to the bounds for a 2x3 table preview.
    /// </summary>
    /// <param name="g">Graphics to use for drawing.</param>
    /// <param name="bounds">Determines the position and size of the thumbnail.</param>
    /// <param name="header">If true, the column headers will be previewed.</param>
    public void DrawPreview(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, bool header)
    {
      // The bounds keep a 2 px margin on each side and are split into two columns and three rows,
      // e.g. 104x64 gives w=50 and h=20.
      int w = (int)((bounds.Width - 4) * 0.5f);
      int h = (int)((bounds.Height - 4) / 3f);
      
      // start position
      int y0 = bounds.Top + 2;
      int x0 = bounds.Left + 2;
      
      // Calculate preview area
      g.SetClip(new Rectangle(x0, y0, 2 * w, 3 * h));

      // Draw data cells:
      this.DataCellFormat.Background.DrawTo(g, PreviewBackground.None);

      // The top row is left for the header; the data text starts in the second row.
      g.SetClip(new Rectangle(x0, y0 + h, w, h));
      this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);

      g.SetClip(new Rectangle(x0 + w, y0 + h, w, h));
      this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);

      g.SetClip(new Rectangle(x0, y0 + 2 * h, w, h));
      this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);

      g.SetClip(new Rectangle(x0 + w, y0 + 2 * h, w, h));
      this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);

      // Draw column headers:
      if (header)
      {
        // The header background covers the first row after the data background, so it paints over
        // it.
        g.SetClip(new Rectangle(x0, y0, 2 * w, h));
        this.ColumnHeaderFormat.Background.DrawTo(g, PreviewBackground.None);

        g.SetClip(new Rectangle(x0, y0, w, h));
        this.ColumnHeaderFormat.Font.DrawTo(g, "A", PreviewBackground.None, ColumnHeaderFormat.Alignment);

        g.SetClip(new Rectangle(x0 + w, y0, w, h));
        this.ColumnHeaderFormat.Font.DrawTo(g, "B", PreviewBackground.None, ColumnHeaderFormat.Alignment);
      }
      else
      {
        // overdraw the column header space with data cell font:
        g.SetClip(new Rectangle(x0, y0, w, h));
        this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);
        g.SetClip(new Rectangle(x0 + w, y0, w, h));
        this.DataCellFormat.Font.DrawTo(g, "Text", PreviewBackground.None, this.DataCellFormat.Alignment);
      }

      // The clip is reset so gridlines can be drawn on the outer edges of the grid.
      g.ResetClip();
      // Draw gridlines in data cells with a set of horixonal and vertical lines:
      if (this.DataCellFormat.TopBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.TopBorder.GetDescription();
        // The data top border sits on the line between header and data rows, which the header
        // bottom border may draw over afterwards.
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0 + h), new Point(x0 + 2 * w, y0 + h) });
      }
      if (this.DataCellFormat.RowBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.RowBorder.GetDescription();
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0 + 2 * h), new Point(x0 + 2 * w, y0 + 2 * h) });
      }
      if (this.DataCellFormat.BottomBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.BottomBorder.GetDescription();
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0 + 3 * h), new Point(x0 + 2 * w, y0 + 3 * h) });
      }
      if (this.DataCellFormat.LeftBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.LeftBorder.GetDescription();
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0 + h), new Point(x0, y0 + 3 * h) });
      }
      if (this.DataCellFormat.ColumnBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.ColumnBorder.GetDescription();
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0 + w, y0 + h), new Point(x0 + w, y0 + 3 * h) });
      }
      if (this.DataCellFormat.RightBorder != null)
      {
        SymeLor.GeoMarketing.Shared.PenDescription pd = this.DataCellFormat.RightBorder.GetDescription();
        // Right borders start at the second row; the header's right edge is drawn separately.
        SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0 + 2 * w, y0 + 1 * h), new Point(x0 + 2 * w, y0 + 3 * h) });
      }
      // Draw gridlines in column header with a set of horixonal and vertical lines:
      if (header)
      {
        if (this.ColumnHeaderFormat.TopBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription pd = this.ColumnHeaderFormat.TopBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0), new Point(x0 + 2 * w, y0) });
        }
        if (this.ColumnHeaderFormat.BottomBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription pd = this.ColumnHeaderFormat.BottomBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0 + h), new Point(x0 + 2 * w, y0 + h) });
        }
        if (this.ColumnHeaderFormat.LeftBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription pd = this.ColumnHeaderFormat.LeftBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0, y0), new Point(x0, y0 + h) });
        }
        if (this.ColumnHeaderFormat.ColumnBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription pd = this.ColumnHeaderFormat.ColumnBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0 + w, y0), new Point(x0 + w, y0 + h) });
        }
        if (this.ColumnHeaderFormat.RightBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription pd = this.ColumnHeaderFormat.RightBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(pd, g, new Point[] { new Point(x0 + 2 * w, y0), new Point(x0 + 2 * w, y0 + h) });
        }
      }
      else
      {
        // The data borders are used here with the same null checks as above.
        if (this.DataCellFormat.TopBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription p1 = this.DataCellFormat.TopBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(p1, g, new Point[] { new Point(x0, y0), new Point(x0 + 2 * w, y0) });
        }
        if (this.DataCellFormat.BottomBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription p2 = this.DataCellFormat.BottomBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(p2, g, new Point[] { new Point(x0, y0 + h), new Point(x0 + 2 * w, y0 + h) });
        }
        if (this.DataCellFormat.LeftBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription p3 = this.DataCellFormat.LeftBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(p3, g, new Point[] { new Point(x0, y0), new Point(x0, y0 + h) });
        }
        if (this.DataCellFormat.ColumnBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription p4 = this.DataCellFormat.ColumnBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(p4, g, new Point[] { new Point(x0 + w, y0), new Point(x0 + w, y0 + h) });
        }
        if (this.DataCellFormat.RightBorder != null)
        {
          SymeLor.GeoMarketing.Shared.PenDescription p5 = this.DataCellFormat.RightBorder.GetDescription();
          SymeLor.GeoMarketing.Shared.AttributePreview.RenderPen(p5, g, new Point[] { new Point(x0 + 2 * w, y0), new Point(x0 + 2 * w, y0 + h) });
        }
      }
    }
    #endregion

    public override bool Equals(object obj)
    {
      // Both objects' ColumnHeaderVisible values are checked.
      if (obj is RgTableFormat)
      {
        if (this.ColumnHeaderVisible != ((RgTableFormat)obj).ColumnHeaderVisible)
          return false;

        // remove gridlines before comparing column header (just in case):
        RgCellFormat n1 = (RgCellFormat)((RgTableFormat)obj).ColumnHeaderFormat.Clone();
        RgCellFormat n2 = (RgCellFormat)this.ColumnHeaderFormat.Clone();

        RgCellFormat o1 = (RgCellFormat)((RgTableFormat)obj).DataCellFormat.Clone();
        RgCellFormat o2 = (RgCellFormat)this.DataCellFormat.Clone();

        // irrelevant member variables which should be discounted:
        if (this.ColumnHeaderVisible)
        {
          // The header row border is masked too, since the header has only one row.
          n1.RowBorder = new RgPen(Color.Transparent);
          n2.RowBorder = new RgPen(Color.Transparent);
          o1.TopBorder = new RgPen(Color.Transparent);
          o2.TopBorder = new RgPen(Color.Transparent);

        }

        if (o1.Equals(o2))
        {
          // When the header is hidden, the header format is not compared at all.
          if (this.ColumnHeaderVisible)
          {
            if (n1.Equals(n2))
            {
              return true;
            }
            else
              return false;
          }
          return true;
        }
        return false;
      }
      return false;
    }

    public override int GetHashCode()
    {
      // The hash uses only the header visibility, which Equals never masks out.
      return ColumnHeaderVisible.GetHashCode();
    }

    /// <summary>
    /// Gets a value indicating whether the member variables contained
    /// in the other RgTableFormat object are equal to those of this
    /// object.
    /// </summary>
    /// <param name="other">Another RgTableFormat object for testing equality.</param>
    /// <returns>Returns true, if the member variables are equal. Otherwise false.</returns>
    public bool MembersEqual(RgTableFormat other)
    {
      // Unlike Equals, a difference in header visibility makes the formats unequal here; a null
      // other throws.
      if (this.ColumnHeaderVisible != other.ColumnHeaderVisible)
        return false;

      // remove gridlines before comparing column header (just in case):
      RgCellFormat n1 = (RgCellFormat)other.ColumnHeaderFormat.Clone();
      RgCellFormat n2 = (RgCellFormat)this.ColumnHeaderFormat.Clone();

      RgCellFormat o1 = (RgCellFormat)other.DataCellFormat.Clone();
      RgCellFormat o2 = (RgCellFormat)this.DataCellFormat.Clone();

      // irrelevant member variables which should be discounted:
      if (this.ColumnHeaderVisible)
      {
        n1.RowBorder = new RgPen(Color.Transparent);
        n2.RowBorder = new RgPen(Color.Transparent);
        o1.TopBorder = new RgPen(Color.Transparent);
        o2.TopBorder = new RgPen(Color.Transparent);
      }

      if (o1.Equals(o2))
      {
        if (this.ColumnHeaderVisible)
        {
          if (n1.Equals(n2))
          {
            return true;
          }
          else
            return false;
        }
        return true;
      }
      return false;
    }
  }
}
