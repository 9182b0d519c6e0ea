// Stand-in for the Infragistics.Documents report library (not served by any registry), written
// from the program's calls. This file: the elements of namespace Infragistics.Documents.Report
// and their layout on pages (text wrapped to the width, grids split over pages with a repeated
// header, groups kept on one page, flows in columns, images scaled to fit, page breaks, headers,
// footers, page numbers and a table of contents); the pages are drawn with PDFsharp.
using System;
using System.Collections.Generic;
using Infragistics.Documents.Graphics;
using Infragistics.Documents.Report.Flow;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Infragistics.Documents.Report
{
	internal sealed class LayoutPage
	{
		public float Width, Height;
		public SectionElement Section;
		public int IndexInSection;
		// number of the page in the document, set before the pages are drawn
		public int Number;
		public readonly List<Action<XGraphics>> Ops = new List<Action<XGraphics>>();
	}

	/// <summary>The cursor of a layout: the band (X, Width), the position Y and the page bottom.</summary>
	internal sealed class Layouter
	{
		private readonly List<LayoutPage> _pages;
		private readonly SectionElement _section;
		public int PageIndex;
		public float X, Width, Y, Top, Bottom;
		public bool Measuring;
		public ContentAlignment Align = ContentAlignment.Left;

		public Layouter(List<LayoutPage> pages, SectionElement section) { _pages = pages; _section = section; }

		public static Layouter ForMeasure(float width)
		{
			return new Layouter(null, null) { Measuring = true, Width = width, Bottom = float.MaxValue };
		}

		/// <summary>A cursor on the same page that never breaks (cell contents, headers).</summary>
		public Layouter Sub(float x, float y, float width)
		{
			return new Layouter(_pages, _section) { PageIndex = PageIndex, Measuring = Measuring, X = x, Y = y, Width = width, Top = y, Bottom = float.MaxValue, Align = Align };
		}

		public void Draw(Action<XGraphics> op) { if (!Measuring) _pages[PageIndex].Ops.Add(op); }

		public LayoutPage CurrentPage { get { return _pages[PageIndex]; } }

		public void NewPage()
		{
			if (Measuring) return;
			PageIndex++;
			if (PageIndex == _pages.Count) _pages.Add(_section.CreatePage(_pages.Count));
			Y = Top;
		}

		public float PageHeight { get { return Bottom - Top; } }

		/// <summary>Starts a new page when h does not fit below Y (unless Y is already at the top).</summary>
		public void Ensure(float h)
		{
			if (Y + h > Bottom + 0.01f && Y > Top + 0.01f) NewPage();
		}

		public float AlignX(float width)
		{
			if (Align != null && Align.Horizontal == Alignment.Center) return X + (Width - width) / 2;
			if (Align != null && Align.Horizontal == Alignment.Right) return X + Width - width;
			return X;
		}
	}

	internal abstract class Element
	{
		public Margins Margins { get; set; }
		public Background Background { get; set; }
		public Borders Borders { get; set; }

		internal abstract void LayoutContent(Layouter l);

		/// <summary>Lays out the element inside its margins, with background and borders when it fits on one page.</summary>
		internal void Layout(Layouter l)
		{
			if (Margins == null && Background == null && Borders == null) { LayoutContent(l); return; }
			Margins m = Margins ?? new Margins();
			float x = l.X, width = l.Width;
			l.Y += m.Top;
			l.X += m.Left;
			l.Width = Math.Max(1, width - m.Left - m.Right);
			if ((Background != null || Borders != null) && !l.Measuring)
			{
				float h = MeasureContent(l.Width);
				if (h <= l.PageHeight) l.Ensure(h);
				float top = l.Y, left = l.X, w = l.Width;
				int page = l.PageIndex;
				if (Background != null)
				{
					XBrush brush = Background.Brush.ToXBrush();
					if (h <= l.PageHeight) l.Draw(g => g.DrawRectangle(brush, left, top, w, h));
				}
				LayoutContent(l);
				if (Borders != null && l.PageIndex == page) GridCell.DrawBorders(l, Borders, left, top, w, l.Y - top);
			}
			else
				LayoutContent(l);
			l.X = x;
			l.Width = width;
			l.Y += m.Bottom;
		}

		internal float Measure(float width)
		{
			Layouter l = Layouter.ForMeasure(width);
			Layout(l);
			return l.Y;
		}

		private float MeasureContent(float width)
		{
			Layouter l = Layouter.ForMeasure(width);
			LayoutContent(l);
			return l.Y;
		}

		/// <summary>Height in points of a fixed or relative height, or -1 for automatic.</summary>
		internal static float Resolve(Height height, Layouter l)
		{
			if (height is FixedHeight) return ((FixedHeight)height).Value;
			if (height is RelativeHeight) return (l.Measuring ? 0 : l.PageHeight) * ((RelativeHeight)height).Value / 100f;
			return -1;
		}
	}

	internal sealed class GapElement : Element, IGap
	{
		public Height Height { get; set; }

		internal override void LayoutContent(Layouter l)
		{
			float h = Math.Max(0, Resolve(Height, l));
			if (l.Y + h > l.Bottom) l.NewPage();
			else l.Y += h;
		}
	}

	internal sealed class PageBreakElement : Element
	{
		internal override void LayoutContent(Layouter l) { l.NewPage(); }
	}

	internal sealed class TextElement : Element, IText
	{
		private readonly List<string> _content = new List<string>();
		public Style Style { get; set; }
		public TextAlignment Alignment { get; set; }
		public Width Width { get; set; }
		public Height Height { get; set; }
		public Paddings Paddings { get; set; }
		public int TOCLevel { get; set; }
		// page the text starts on, for a table of contents
		internal LayoutPage Page;

		public TextElement()
		{
			Width = AutoWidth.Instance;
			Height = AutoHeight.Instance;
			Alignment = new TextAlignment(Infragistics.Documents.Report.Alignment.Left, Infragistics.Documents.Report.Alignment.Top);
		}

		public void AddContent(string text) { _content.Add(text); }
		public void AddLineBreak() { _content.Add("\n"); }

		internal string Content { get { return string.Concat(_content.ToArray()); } }

		internal static Style DefaultStyle()
		{
			return new Style(new Font("Arial", 10, FontStyle.Normal), new SolidColorBrush(new Infragistics.Documents.Graphics.Color(System.Drawing.Color.Black)));
		}

		internal override void LayoutContent(Layouter l)
		{
			Style style = Style ?? DefaultStyle();
			XFont font = (style.Font ?? DefaultStyle().Font).ToXFont();
			XBrush brush = style.Brush != null ? style.Brush.ToXBrush() : XBrushes.Black;
			Paddings p = Paddings ?? new Paddings();
			float boxWidth = Math.Min((Width ?? AutoWidth.Instance).Resolve(l.Width), l.Width);
			float inner = boxWidth - p.Left - p.Right;
			List<string> lines = PdfSupport.Wrap(Content, font, inner);
			float lineHeight = (float)font.GetHeight();
			float x0 = l.X;

			float fixedHeight = Resolve(Height, l);
			if (fixedHeight >= 0)
			{
				l.Ensure(fixedHeight);
				if (!l.Measuring) Page = l.CurrentPage;
				float contentHeight = lines.Count * lineHeight;
				float y = l.Y + p.Top;
				if (Alignment.Vertical == Infragistics.Documents.Report.Alignment.Middle) y = l.Y + (fixedHeight - contentHeight) / 2;
				else if (Alignment.Vertical == Infragistics.Documents.Report.Alignment.Bottom) y = l.Y + fixedHeight - p.Bottom - contentHeight;
				foreach (string line in lines)
				{
					DrawLine(l, line, font, brush, x0 + p.Left, inner, y);
					y += lineHeight;
				}
				l.Y += fixedHeight;
				return;
			}

			l.Y += p.Top;
			if (!l.Measuring && lines.Count > 0) { l.Ensure(lineHeight); Page = l.CurrentPage; }
			foreach (string line in lines)
			{
				l.Ensure(lineHeight);
				DrawLine(l, line, font, brush, x0 + p.Left, inner, l.Y);
				l.Y += lineHeight;
			}
			l.Y += p.Bottom;
		}

		private void DrawLine(Layouter l, string line, XFont font, XBrush brush, float left, float width, float y)
		{
			if (l.Measuring || line.Length == 0) return;
			float w = (float)PdfSupport.MeasureWidth(line, font);
			float x = left;
			if (Alignment.Horizontal == Infragistics.Documents.Report.Alignment.Center) x = left + (width - w) / 2;
			else if (Alignment.Horizontal == Infragistics.Documents.Report.Alignment.Right) x = left + width - w;
			l.Draw(g => g.DrawString(line, font, brush, x, y, XStringFormats.TopLeft));
		}
	}

	internal sealed class ImageElement : Element, IImage
	{
		private readonly Image _image;
		public bool KeepRatio { get; set; }
		public Width Width { get; set; }
		public Height Height { get; set; }
		public Paddings Paddings { get; set; }
		public float Alpha { get; set; }
		public Infragistics.Documents.Graphics.Color TransparentColor { get; set; }

		public ImageElement(Image image) { _image = image; Alpha = 1f; }

		/// <summary>The PNG to draw: with the transparent colour cleared and the alpha applied.</summary>
		private byte[] Png()
		{
			bool transparent = TransparentColor != null && TransparentColor.Value.A != 0;
			if (!transparent && (Alpha <= 0 || Alpha >= 1)) return _image.Png;
			using (System.Drawing.Bitmap source = new System.Drawing.Bitmap(new System.IO.MemoryStream(_image.Png)))
			using (System.Drawing.Bitmap result = new System.Drawing.Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				if (transparent) source.MakeTransparent(TransparentColor.Value);
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
				using (System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes())
				{
					if (Alpha > 0 && Alpha < 1)
						attributes.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix { Matrix33 = Alpha });
					g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
				}
				return PdfSupport.ToPng(result);
			}
		}

		internal override void LayoutContent(Layouter l)
		{
			float pw = Math.Max(1, _image.PixelWidth), ph = Math.Max(1, _image.PixelHeight);
			Paddings p = Paddings ?? new Paddings();
			float w = Width != null && !(Width is AutoWidth) ? Width.Resolve(l.Width) : pw * 0.75f;
			float h = Resolve(Height, l);
			if (h < 0) h = w * ph / pw;
			if (KeepRatio)
			{
				float scale = Math.Min(w / pw, h / ph);
				w = pw * scale;
				h = ph * scale;
			}
			if (w > l.Width) { h *= l.Width / w; w = l.Width; }
			if (!l.Measuring && h > l.PageHeight) { w *= l.PageHeight / h; h = l.PageHeight; }
			l.Ensure(h + p.Top + p.Bottom);
			float x = l.AlignX(w + p.Left + p.Right) + p.Left, y = l.Y + p.Top;
			if (!l.Measuring)
			{
				byte[] png = Png();
				l.Draw(g => g.DrawImage(PdfSupport.ToXImage(png), x, y, w, h));
			}
			l.Y += h + p.Top + p.Bottom;
		}
	}

	internal sealed class CanvasElement : Element, ICanvas
	{
		public Font Font { get; set; }
		public float GetStringWidth(string text) { return (float)PdfSupport.MeasureWidth(text, (Font ?? TextElement.DefaultStyle().Font).ToXFont()); }
		/// <summary>
		/// In this stub the canvas draws nothing and adds no height, so nothing set on it appears
		/// in the PDF; in Infragistics, what is drawn on a canvas shows in the report.
		/// </summary>
		internal override void LayoutContent(Layouter l) { }
	}

	/// <summary>Holds the children of a section, group or flow column.</summary>
	internal class ContainerElement : Element
	{
		internal readonly List<Element> Children = new List<Element>();

		internal T Add<T>(T element) where T : Element { Children.Add(element); return element; }

		public IGap AddGap() { return Add(new GapElement()); }
		public IText AddText() { return Add(new TextElement()); }
		public IImage AddImage(Image image) { return Add(new ImageElement(image)); }
		public IGroup AddGroup() { return Add(new GroupElement()); }
		public IGrid AddGrid() { return Add(new GridElement()); }
		public IFlow AddFlow() { return Add(new FlowElement()); }

		internal override void LayoutContent(Layouter l)
		{
			foreach (Element child in Children) child.Layout(l);
		}
	}

	internal sealed class GroupElement : ContainerElement, IGroup
	{
		public ContentAlignment Alignment { get; set; }
		public bool KeepSolid { get; set; }
		public Layout Layout { get; set; }
		public Width Width { get; set; }
		public Height Height { get; set; }
		public Paddings Paddings { get; set; }

		public GroupElement() { Alignment = ContentAlignment.Left; Width = AutoWidth.Instance; Height = AutoHeight.Instance; }

		internal override void LayoutContent(Layouter l)
		{
			if (KeepSolid && !l.Measuring)
			{
				float h = Measure(l.Width);
				if (h <= l.PageHeight) l.Ensure(h);
			}
			Paddings p = Paddings ?? new Paddings();
			float x = l.X, width = l.Width, top = l.Y, minHeight = Resolve(Height, l);
			int page = l.PageIndex;
			float own = Math.Min(Width.Resolve(width), width);
			l.X = l.AlignX(own) + p.Left;
			l.Width = Math.Max(1, own - p.Left - p.Right);
			l.Y += p.Top;
			ContentAlignment saved = l.Align;
			l.Align = Alignment;
			if (Layout == Infragistics.Documents.Report.Layout.Horizontal && Children.Count > 0)
			{
				// side by side, in equal shares of the width
				float share = l.Width / Children.Count, left = l.X, startY = l.Y, endY = l.Y;
				l.Width = share;
				for (int i = 0; i < Children.Count; i++)
				{
					l.PageIndex = page;
					l.X = left + i * share;
					l.Y = startY;
					Children[i].Layout(l);
					endY = Math.Max(endY, l.Y);
				}
				l.Y = endY;
			}
			else
				base.LayoutContent(l);
			l.Align = saved;
			l.Y += p.Bottom;
			if (minHeight > 0 && l.PageIndex == page && l.Y < top + minHeight) l.Y = top + minHeight;
			l.X = x;
			l.Width = width;
		}
	}

	internal sealed class ColumnBreakElement : Element
	{
		internal override void LayoutContent(Layouter l) { }
	}

	internal sealed class FlowColumn : IFlowColumn
	{
		public Width Width { get; set; }
		public Margins Margins { get; private set; }
		public FlowColumn() { Width = AutoWidth.Instance; Margins = new Margins(); }
	}

	/// <summary>Content in side-by-side columns; a column break moves on to the next column.</summary>
	internal sealed class FlowElement : ContainerElement, IFlow
	{
		private readonly List<FlowColumn> _columns = new List<FlowColumn>();

		public IFlowColumn AddColumn() { FlowColumn c = new FlowColumn(); _columns.Add(c); return c; }
		public void AddColumnBreak() { Add(new ColumnBreakElement()); }

		internal override void LayoutContent(Layouter l)
		{
			List<List<Element>> parts = new List<List<Element>> { new List<Element>() };
			foreach (Element child in Children)
			{
				if (child is ColumnBreakElement && parts.Count < Math.Max(1, _columns.Count)) parts.Add(new List<Element>());
				else if (!(child is ColumnBreakElement)) parts[parts.Count - 1].Add(child);
			}

			float x0 = l.X, width = l.Width, startY = l.Y, endY = l.Y;
			int startPage = l.PageIndex, endPage = l.PageIndex;
			float x = x0;
			for (int i = 0; i < parts.Count; i++)
			{
				FlowColumn column = i < _columns.Count ? _columns[i] : new FlowColumn();
				float columnWidth = _columns.Count == 0 ? width : column.Width.Resolve(width);
				l.PageIndex = startPage;
				l.Y = startY;
				l.X = x + column.Margins.Left;
				l.Width = columnWidth - column.Margins.Left - column.Margins.Right;
				foreach (Element child in parts[i]) child.Layout(l);
				if (l.PageIndex > endPage || (l.PageIndex == endPage && l.Y > endY)) { endPage = l.PageIndex; endY = l.Y; }
				x += columnWidth;
			}
			l.X = x0;
			l.Width = width;
			l.PageIndex = endPage;
			l.Y = endY;
		}
	}

	internal sealed class GridColumn : IGridColumn
	{
		public Width Width { get; set; }
		public GridColumn() { Width = AutoWidth.Instance; }
	}

	internal sealed class GridCell : ContainerElement, IGridCell
	{
		public Paddings Paddings { get; set; }
		public ContentAlignment Alignment { get; set; }
		public Height Height { get; set; }
		public int ColSpan { get; set; }

		public GridCell() { ColSpan = 1; Alignment = ContentAlignment.Left; }

		internal float MeasureCell(float width)
		{
			Paddings p = Paddings ?? new Paddings();
			float h = Measure(Math.Max(1, width - p.Left - p.Right)) + p.Top + p.Bottom;
			if (Height is FixedHeight) h = Math.Max(h, ((FixedHeight)Height).Value);
			return h;
		}

		internal void Draw(Layouter l, float x, float y, float w, float h)
		{
			if (Background != null)
			{
				XBrush brush = Background.Brush.ToXBrush();
				l.Draw(g => g.DrawRectangle(brush, x, y, w, h));
			}
			Paddings p = Paddings ?? new Paddings();
			Layouter inner = l.Sub(x + p.Left, y + p.Top, Math.Max(1, w - p.Left - p.Right));
			inner.Align = Alignment;
			base.LayoutContent(inner);
			if (Borders != null) DrawBorders(l, Borders, x, y, w, h);
		}

		internal static void DrawBorders(Layouter l, Borders b, float x, float y, float w, float h)
		{
			DrawSide(l, b.Top, x, y, x + w, y);
			DrawSide(l, b.Bottom, x, y + h, x + w, y + h);
			DrawSide(l, b.Left, x, y, x, y + h);
			DrawSide(l, b.Right, x + w, y, x + w, y + h);
		}

		private static void DrawSide(Layouter l, Border border, float x1, float y1, float x2, float y2)
		{
			if (border == null || border.Pen == null) return;
			XPen pen = border.Pen.ToXPen();
			l.Draw(g => g.DrawLine(pen, x1, y1, x2, y2));
		}
	}

	internal sealed class GridRow : IGridRow, IGridHeader
	{
		internal readonly List<GridCell> Cells = new List<GridCell>();
		public new VerticalMargins Margins { get; set; }
		public bool Repeat { get; set; }
		public bool KeepSolid { get; set; }
		public bool KeepWithNext { get; set; }
		public Height Height { get; set; }
		public IGridCell AddCell() { GridCell c = new GridCell(); Cells.Add(c); return c; }
	}

	/// <summary>A table: rows of cells over columns; rows that do not fit go to the next page, below the header again when it repeats.</summary>
	internal sealed class GridElement : Element, IGrid
	{
		private readonly List<GridColumn> _columns = new List<GridColumn>();
		private readonly List<GridRow> _rows = new List<GridRow>();
		private readonly GridRow _header = new GridRow();
		public Width Width { get; set; }
		public Height Height { get; set; }
		public Paddings Paddings { get; set; }
		public bool KeepSolid { get; set; }
		public bool Stretch { get; set; }
		public IGridHeader Header { get { return _header; } }

		public GridElement() { Width = AutoWidth.Instance; }

		public IGridColumn AddColumn() { GridColumn c = new GridColumn(); _columns.Add(c); return c; }
		public IGridRow AddRow() { GridRow r = new GridRow(); _rows.Add(r); return r; }

		private float[] ColumnWidths(float gridWidth)
		{
			int count = _columns.Count;
			if (count == 0)
				foreach (GridRow r in _rows) count = Math.Max(count, r.Cells.Count);
			float[] widths = new float[count];
			float used = 0;
			int auto = 0;
			for (int i = 0; i < count; i++)
			{
				Width w = i < _columns.Count ? _columns[i].Width : AutoWidth.Instance;
				if (w is AutoWidth) { auto++; continue; }
				widths[i] = w.Resolve(gridWidth);
				used += widths[i];
			}
			if (used > gridWidth && used > 0)
			{
				for (int i = 0; i < count; i++) widths[i] *= gridWidth / used;
				used = gridWidth;
			}
			for (int i = 0; i < count; i++)
				if ((i < _columns.Count ? _columns[i].Width : AutoWidth.Instance) is AutoWidth)
					widths[i] = Math.Max(0, gridWidth - used) / auto;
			return widths;
		}

		private static float RowHeight(GridRow row, float[] widths)
		{
			float h = row.Height is FixedHeight ? ((FixedHeight)row.Height).Value : 0;
			int column = 0;
			foreach (GridCell cell in row.Cells)
			{
				float w = 0;
				for (int i = 0; i < Math.Max(1, cell.ColSpan) && column < widths.Length; i++) w += widths[column++];
				h = Math.Max(h, cell.MeasureCell(w));
			}
			return h;
		}

		private static void DrawRow(Layouter l, GridRow row, float[] widths, float x, float h)
		{
			int column = 0;
			foreach (GridCell cell in row.Cells)
			{
				float w = 0;
				for (int i = 0; i < Math.Max(1, cell.ColSpan) && column < widths.Length; i++) w += widths[column++];
				cell.Draw(l, x, l.Y, w, h);
				x += w;
			}
		}

		internal override void LayoutContent(Layouter l)
		{
			if (KeepSolid && !l.Measuring)
			{
				float total = Measure(l.Width);
				if (total <= l.PageHeight) l.Ensure(total);
			}
			Paddings p = Paddings ?? new Paddings();
			l.Y += p.Top;
			float gridWidth = Math.Max(1, Math.Min((Width ?? AutoWidth.Instance).Resolve(l.Width), l.Width) - p.Left - p.Right);
			float[] widths = ColumnWidths(gridWidth);
			float x = l.AlignX(gridWidth + p.Left + p.Right) + p.Left;
			float headerHeight = _header.Cells.Count > 0 ? RowHeight(_header, widths) : 0;

			if (headerHeight > 0) l.Ensure(headerHeight);
			float segmentTop = l.Y;
			if (headerHeight > 0) { DrawRow(l, _header, widths, x, headerHeight); l.Y += headerHeight; }

			float[] heights = new float[_rows.Count];
			for (int i = 0; i < _rows.Count; i++) heights[i] = RowHeight(_rows[i], widths);
			for (int i = 0; i < _rows.Count; i++)
			{
				GridRow row = _rows[i];
				VerticalMargins m = row.Margins ?? new VerticalMargins(0, 0);
				float h = heights[i], together = h;
				// a row kept with the next one moves to the next page with it
				for (int j = i; j + 1 < _rows.Count && _rows[j].KeepWithNext && together + heights[j + 1] <= l.PageHeight; j++) together += heights[j + 1];
				if (l.Y + m.Top + together > l.Bottom + 0.01f && l.Y > l.Top + 0.01f)
				{
					DrawOuterBorder(l, x, segmentTop, gridWidth);
					l.NewPage();
					segmentTop = l.Y;
					if (_header.Repeat && headerHeight > 0) { DrawRow(l, _header, widths, x, headerHeight); l.Y += headerHeight; }
				}
				l.Y += m.Top;
				DrawRow(l, row, widths, x, h);
				l.Y += h + m.Bottom;
			}
			DrawOuterBorder(l, x, segmentTop, gridWidth);
			float minHeight = Resolve(Height, l);
			if (minHeight > 0 && l.Y < segmentTop + minHeight) l.Y = segmentTop + minHeight;
			l.Y += p.Bottom;
		}

		private void DrawOuterBorder(Layouter l, float x, float top, float width)
		{
			if (Borders != null && l.Y > top) GridCell.DrawBorders(l, Borders, x, top, width, l.Y - top);
		}
	}

	/// <summary>Header or footer: elements at positions inside the band.</summary>
	internal sealed class BandElement : ISectionHeader, ISectionFooter
	{
		private readonly List<KeyValuePair<System.Drawing.PointF, Element>> _items = new List<KeyValuePair<System.Drawing.PointF, Element>>();
		public float Height { get; set; }
		public bool Repeat { get; set; }

		private T Add<T>(T element, float x, float y) where T : Element
		{
			_items.Add(new KeyValuePair<System.Drawing.PointF, Element>(new System.Drawing.PointF(x, y), element));
			return element;
		}

		public IText AddText(float x, float y) { return Add(new TextElement(), x, y); }
		public IImage AddImage(Image image, float x, float y) { return Add(new ImageElement(image), x, y); }
		public IGroup AddGroup(float x, float y) { return Add(new GroupElement(), x, y); }

		internal void Draw(Layouter l, float left, float top, float width)
		{
			foreach (KeyValuePair<System.Drawing.PointF, Element> t in _items)
				t.Value.Layout(l.Sub(left + t.Key.X, top + t.Key.Y, Math.Max(1, width - t.Key.X)));
		}
	}

	/// <summary>
	/// A table of contents: one line per text of the report with a TOCLevel, indented by level,
	/// with the number of the page the text starts on at the right. The numbers are written when
	/// the pages are drawn, after the whole report is laid out.
	/// </summary>
	internal sealed class TOCElement : Element
	{
		private const float Indent = 12f;
		private readonly Report _report;

		public TOCElement(Report report) { _report = report; }

		private static void Collect(ContainerElement container, List<TextElement> entries)
		{
			foreach (Element child in container.Children)
			{
				TextElement text = child as TextElement;
				if (text != null && text.TOCLevel > 0) entries.Add(text);
				ContainerElement inner = child as ContainerElement;
				if (inner != null) Collect(inner, entries);
			}
		}

		internal override void LayoutContent(Layouter l)
		{
			List<TextElement> entries = new List<TextElement>();
			foreach (SectionElement section in _report.Sections) Collect(section, entries);
			Style style = TextElement.DefaultStyle();
			XFont font = style.Font.ToXFont();
			XBrush brush = style.Brush.ToXBrush();
			float lineHeight = (float)font.GetHeight() * 1.5f;
			foreach (TextElement entry in entries)
			{
				l.Ensure(lineHeight);
				float x = l.X + (entry.TOCLevel - 1) * Indent, y = l.Y, right = l.X + l.Width;
				string title = entry.Content;
				TextElement target = entry;
				l.Draw(g =>
				{
					string number = target.Page != null ? target.Page.Number.ToString() : "";
					double numberWidth = PdfSupport.MeasureWidth(number, font);
					g.DrawString(title, font, brush, x, y, XStringFormats.TopLeft);
					g.DrawString(number, font, brush, right - numberWidth, y, XStringFormats.TopLeft);
				});
				l.Y += lineHeight;
			}
		}
	}

	internal sealed class SectionElement : ContainerElement, ISection
	{
		internal Report Report;
		private BandElement _header, _footer;
		public PageSize PageSize { get; set; }
		public Margins PageMargins { get; set; }
		public Paddings PagePaddings { get; set; }
		public PageNumbering PageNumbering { get; set; }
		public PageOrientation PageOrientation { get; set; }
		public ContentAlignment PageAlignment { get; set; }
		public bool Flip { get; set; }

		public SectionElement()
		{
			PageSize = new PageSize(595.28f, 841.89f);
			PageMargins = new Margins();
			PagePaddings = new Paddings();
		}

		public ISectionHeader AddHeader() { return _header = new BandElement(); }
		public ISectionFooter AddFooter() { return _footer = new BandElement(); }
		public ICanvas AddCanvas() { return Add(new CanvasElement()); }
		public void AddPageBreak() { Add(new PageBreakElement()); }
		public void AddTOC() { Add(new TOCElement(Report)); }

		internal LayoutPage CreatePage(int index)
		{
			return new LayoutPage { Width = PageWidth, Height = PageHeight, Section = this, IndexInSection = index };
		}

		// Landscape turns the page so that its longer side is the width.
		private float PageWidth { get { return PageOrientation == PageOrientation.Landscape ? Math.Max(PageSize.Width, PageSize.Height) : PageSize.Width; } }
		private float PageHeight { get { return PageOrientation == PageOrientation.Landscape ? Math.Min(PageSize.Width, PageSize.Height) : PageSize.Height; } }

		/// <summary>Lays out the content on as many pages as it needs, with header and footer on each.</summary>
		internal List<LayoutPage> LayoutPages()
		{
			Margins m = PageMargins ?? new Margins();
			Paddings p = PagePaddings ?? new Paddings();
			float left = m.Left + p.Left, width = PageWidth - left - m.Right - p.Right;
			float bandTop = m.Top + p.Top, bandBottom = PageHeight - m.Bottom - p.Bottom;
			float top = bandTop + (_header != null ? _header.Height : 0);
			float bottom = bandBottom - (_footer != null ? _footer.Height : 0);

			List<LayoutPage> pages = new List<LayoutPage> { CreatePage(0) };
			Layouter l = new Layouter(pages, this) { X = left, Width = width, Y = top, Top = top, Bottom = bottom };
			Layout(l);

			for (int i = 0; i < pages.Count; i++)
			{
				Layouter band = new Layouter(pages, this) { PageIndex = i };
				if (_header != null && (_header.Repeat || i == 0)) _header.Draw(band, left, bandTop, width);
				if (_footer != null && (_footer.Repeat || i == pages.Count - 1)) _footer.Draw(band, left, bottom, width);
			}
			return pages;
		}
	}

	internal static class ReportLayout
	{
		internal static PdfDocument Render(Report report)
		{
			PdfSupport.EnsureFonts();
			List<LayoutPage> pages = new List<LayoutPage>();
			foreach (SectionElement section in report.Sections) pages.AddRange(section.LayoutPages());

			PdfDocument document = new PdfDocument();
			ReportInfo info = report.Info;
			document.Info.Author = info.Author ?? "";
			document.Info.Title = info.Title ?? "";
			document.Info.Subject = info.Subject ?? "";
			document.Info.Keywords = info.Keywords ?? "";
			document.Info.Creator = info.Creator ?? "";
			if (info.Created != DateTime.MinValue) document.Info.CreationDate = info.Created;
			if (info.Modified != DateTime.MinValue) document.Info.ModificationDate = info.Modified;
			for (int i = 0; i < pages.Count; i++) pages[i].Number = i + 1;
			int sectionStart = 0;
			for (int i = 0; i < pages.Count; i++)
			{
				LayoutPage page = pages[i];
				if (page.IndexInSection == 0) sectionStart = i;
				PdfPage pdfPage = document.AddPage();
				pdfPage.Width = XUnit.FromPoint(page.Width);
				pdfPage.Height = XUnit.FromPoint(page.Height);
				using (XGraphics g = XGraphics.FromPdfPage(pdfPage))
				{
					foreach (Action<XGraphics> op in page.Ops) op(g);
					DrawPageNumber(g, page, i - sectionStart, i, SectionPageCount(pages, sectionStart), pages.Count);
				}
			}
			return document;
		}

		private static int SectionPageCount(List<LayoutPage> pages, int start)
		{
			int n = 1;
			while (start + n < pages.Count && pages[start + n].IndexInSection != 0) n++;
			return n;
		}

		private static void DrawPageNumber(XGraphics g, LayoutPage page, int inSection, int inDocument, int sectionPages, int documentPages)
		{
			PageNumbering numbering = page.Section.PageNumbering;
			if (numbering == null || string.IsNullOrEmpty(numbering.Template) || (numbering.SkipFirst && inSection == 0)) return;
			int number = numbering.Continue ? inDocument + 1 : inSection + 1;
			int total = numbering.Continue ? documentPages : sectionPages;
			string text = numbering.Template.Replace("%PAGENUMBER%", number.ToString()).Replace("%TOTALPAGES%", total.ToString());
			Style style = numbering.Style ?? TextElement.DefaultStyle();
			XFont font = style.Font.ToXFont();
			XBrush brush = style.Brush != null ? style.Brush.ToXBrush() : XBrushes.Black;
			double w = PdfSupport.MeasureWidth(text, font);
			double x = numbering.Alignment == PageNumberAlignment.Right ? page.Width + numbering.OffsetX - w
				: numbering.Alignment == PageNumberAlignment.Center ? (page.Width - w) / 2 + numbering.OffsetX : numbering.OffsetX;
			double y = page.Height + numbering.OffsetY - font.GetHeight();
			g.DrawString(text, font, brush, x, y, XStringFormats.TopLeft);
		}
	}
}
