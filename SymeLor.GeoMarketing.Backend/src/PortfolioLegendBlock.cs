/*
 * Lays out and renders a legend block shaped as a grid of cells with label blocks on the row and
 * column boundaries and an optional title block per axis. Child blocks are attached through the
 * setters, and each setter makes this block their parent. DoLayout sizes every child, places the
 * children top to bottom (y-axis title, row labels and grid, column labels, x-axis title), and
 * keeps the grid origin and cell size in fields. Draw, DrawPdf and ConvertToLayoutElement read
 * those fields to outline the cells, so layout must run before any of them. Vertical coordinates
 * decrease downward, since every bottom is computed as a top minus a height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using Infragistics.Documents.Reports.Graphics;
using Point = System.Drawing.Point;
using Infragistics.Documents.Reports.Utils;
using IGPen = Infragistics.Documents.Reports.Graphics.Pen;

namespace SymeLor.GeoMarketing.Backend
{
	public class PortfolioLegendBlock : MapLegendBlock
	{
		/// <summary>
		/// Cell blocks indexed [column, row]; a null slot leaves its cell empty but the cell
		/// outline is still drawn.
		/// </summary>
		private MapLegendBlock[,] _innerChildren;
		/// <summary>
		/// Column labels sit on column boundaries, so there is one more slot than columns; the same
		/// holds for row labels.
		/// </summary>
		private MapLegendBlock[] _xChildren;
		private MapLegendBlock[] _yChildren;
		private MapLegendBlock _xAxis;
		private MapLegendBlock _yAxis;

		/// <summary>
		/// Negative counts make the array creation throw; zero counts give an empty grid with a
		/// single label slot per axis.
		/// </summary>
		public PortfolioLegendBlock(int xCount, int yCount)
		{
			_innerChildren = new MapLegendBlock[xCount, yCount];
			_xChildren = new MapLegendBlock[xCount + 1];
			_yChildren = new MapLegendBlock[yCount + 1];
			_xAxis = null;
			_yAxis = null;
		}

		/// <summary>
		/// A null child clears the slot without touching any parent; indexes outside the
		/// constructor's counts throw.
		/// </summary>
		public void SetInnerChild(int x, int y, MapLegendBlock child)
		{
			if (child != null)
				child.SetParent(this);
			_innerChildren[x, y] = child;
		}

		public void SetXChild(int x, MapLegendBlock child)
		{
			if (child != null)
				child.SetParent(this);
			_xChildren[x] = child;
		}

		public void SetYChild(int y, MapLegendBlock child)
		{
			if (child != null)
				child.SetParent(this);
			_yChildren[y] = child;
		}

		public void SetXAxis(MapLegendBlock child)
		{
			if (child != null)
				child.SetParent(this);
			_xAxis = child;
		}

		public void SetYAxis(MapLegendBlock child)
		{
			if (child != null)
				child.SetParent(this);
			_yAxis = child;
		}

		/// <summary>
		/// Sizing runs the full layout, so every child is both sized and positioned as a side
		/// effect.
		/// </summary>
		public override void CalcSize(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
		{
			DoLayout(legend, rect, signatureWidth);
		}

		/// <summary>
		/// Filled by DoLayout and shifted by PushRight; until layout runs both are zero and the
		/// cell outlines collapse to a point.
		/// </summary>
		private Point _gridTopLeft = new Point();
		private Size _cellSize = new Size();

		public override void DoLayout(MapLegendElement legend, RECTANGLE rect, int signatureWidth)
		{
			FontDescription fd = legend.GetFont(LegendTextStyle.Title);
			// Padding is derived from the title font size and is used in halves and multiples
			// below, so odd values lose a unit to integer division.
			int padding = (int)Math.Ceiling(legend.LayoutSize(fd.Size, fd.Fixation));

			if (_xAxis != null)
				_xAxis.CalcSize(legend, rect, 0);
			if (_yAxis != null)
				_yAxis.CalcSize(legend, rect, 0);

			int maxX = 0;
			foreach (MapLegendBlock block in _xChildren)
			{
				if (block == null)
					continue;
				block.CalcSize(legend, rect, 0);
				maxX = Math.Max(maxX, block.Size.Width);
			}

			// Row labels stand side by side with the grid, so only their width matters here; maxY
			// becomes the width of the label column left of the grid.
			int maxY = 0;
			foreach (MapLegendBlock block in _yChildren)
			{
				if (block == null)
					continue;
				block.CalcSize(legend, rect, 0);
				maxY = Math.Max(maxY, block.Size.Width);
			}

			maxY += padding / 2;

			int maxW = 0;
			int maxH = 0;
			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
				{
					if (_innerChildren[i, j] == null)
						continue;
					_innerChildren[i, j].CalcSize(legend, rect, 0);
					maxW = Math.Max(maxW, _innerChildren[i, j].Size.Width);
					maxH = Math.Max(maxH, _innerChildren[i, j].Size.Height);
				}

			maxW += padding;
			maxH += padding;

			// Labels are centred on column boundaries, so each cell must be at least half the
			// widest label; narrower spacing is handled by staggering below.
			maxW = Math.Max(maxW, maxX / 2);

			int top = rect.Top;
			int right = 0;
			// The y-axis title goes at the top: flush with the left edge if the label column is
			// narrower than half the title, otherwise centred on the grid's left edge.
			if (_yAxis != null)
			{
				if (maxY < _yAxis.Size.Width / 2)
				{
					_yAxis.DoLayout(legend, new RECTANGLE(rect.Left, rect.Top, rect.Left + _yAxis.Size.Width, rect.Top - _yAxis.Size.Height), 0);
					right = Math.Max(right, _yAxis.Size.Width);
				}
				else
				{
					_yAxis.DoLayout(legend, new RECTANGLE(rect.Left + maxY - _yAxis.Size.Width / 2, rect.Top, rect.Left + maxY + _yAxis.Size.Width / 2, rect.Top - _yAxis.Size.Height), 0);
					right = Math.Max(right, maxY + _yAxis.Size.Width / 2);
				}
				top -= _yAxis.Size.Height + padding / 2;
			}
			// Row label 0 is centred on the grid's top edge, so the grid moves down by half its
			// height to keep it below the title.
			if (_yChildren[0] != null)
				top -= _yChildren[0].Size.Height / 2;

			right = Math.Max(right, maxY - padding);

			for (int j = 0; j < _yChildren.Length; j++)
			{
				if (_yChildren[j] == null)
					continue;
				// Row label j is vertically centred on the boundary line between rows j-1 and j,
				// right-aligned to the label column.
				int y = top - j * maxH;
				RECTANGLE final = new RECTANGLE(rect.Left, y + _yChildren[j].Size.Height / 2, rect.Left + maxY - padding / 2, y - _yChildren[j].Size.Height / 2);
				_yChildren[j].DoLayout(legend, final, 0);
			}

			_gridTopLeft = new Point(rect.Left + maxY, top);
			_cellSize = new Size(maxW, maxH);
			right = Math.Max(right, maxY + _innerChildren.GetLength(0) * maxW);
			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
				{
					if (_innerChildren[i, j] == null)
						continue;
					// Vertical placement comes from centring in the cell; the horizontal extent is
					// then forced to the cell width minus half the padding on each side.
					RECTANGLE rectCell = new RECTANGLE(rect.Left + maxY + i * maxW, top - j * maxH, rect.Left + maxY + (i + 1) * maxW, top - (j + 1) * maxH);
					rectCell = _innerChildren[i, j].GetFinalPosition(legend, rectCell, StringAlignment.Center, StringAlignment.Center);
					rectCell.Left = rect.Left + maxY + i * maxW + padding / 2;
					rectCell.Right = rect.Left + maxY + (i + 1) * maxW - padding / 2;
					_innerChildren[i, j].DoLayout(legend, rectCell, 0);
				}

			top -= maxH * _innerChildren.GetLength(1) + padding / 2;
			// Right edge of the last label kept on the first line; int.MinValue means the next
			// label cannot overlap it.
			int rightChildX = int.MinValue; 
			int bottom = top - padding / 2;
			for (int i = 0; i < _xChildren.Length; i++)
			{
				if (_xChildren[i] == null)
					continue;
				int x = rect.Left + maxY + i * maxW;
				RECTANGLE final = new RECTANGLE(x - _xChildren[i].Size.Width / 2, top, x + _xChildren[i].Size.Width / 2, top - _xChildren[i].Size.Height);
				// A label that would overlap the previous one drops 1.5 paddings lower, and the
				// reset lets the following one return to the first line. Example: padding 10,
				// labels 60 wide, maxW 30: label 0 spans -30..30, label 1 spans 0..60 and drops,
				// label 2 spans 30..90 and stays up.
				if (final.Left <= rightChildX)
				{
					final.Top = final.Top - padding * 3 / 2;
					final.Bottom = final.Bottom - padding * 3 / 2;
					rightChildX = int.MinValue;
				}
				else
					rightChildX = final.Right;
				// Right is tracked as a width relative to rect.Left, not as an absolute
				// coordinate.
				right = Math.Max(right, final.Right - rect.Left);
				bottom = Math.Min(bottom, final.Bottom);
				_xChildren[i].DoLayout(legend, final, 0);
			}
			// Continues below the lowest label, including any dropped one.
			top = bottom;
			
			if (_xAxis != null)
			{
				top -= padding / 2;
				RECTANGLE final = new RECTANGLE(rect.Left + maxY, top, rect.Left + maxY + _innerChildren.GetLength(0) * maxW, top - _xAxis.Size.Height);
				final = _xAxis.GetFinalPosition(legend, final, StringAlignment.Center, StringAlignment.Near);
				// A title centred under the grid could extend past the block's left edge; it is
				// then placed left-aligned starting at rect.Left.
				if (final.Left < rect.Left)
				{
					final = new RECTANGLE(rect.Left, top, rect.Left + maxY + _innerChildren.GetLength(0) * maxW, top - _xAxis.Size.Height);
					final = _xAxis.GetFinalPosition(legend, final, StringAlignment.Near, StringAlignment.Near);
				}
				_xAxis.DoLayout(legend, final, 0);
				top = final.Bottom;
				right = Math.Max(right, final.Right - rect.Left);
			}

			// Size and position below use rect as it stands after this call.
			AdjustAlignment(legend, right, ref rect);
			this._size = new Size(right, rect.Top - top);
			this._position = new RECTANGLE(rect.Left, rect.Top, rect.Left + right, top);
		}

		/// <summary>
		/// Every child and the grid origin shift together; cell size is unchanged, so the outlines
		/// drawn later stay aligned with the cells.
		/// </summary>
		public override void PushRight(int offset)
		{
			foreach (MapLegendBlock block in _innerChildren)
			{
				if (block != null)
					block.PushRight(offset);
			}
			foreach (MapLegendBlock block in _xChildren)
			{
				if (block != null)
					block.PushRight(offset);
			}
			foreach (MapLegendBlock block in _yChildren)
			{
				if (block != null)
					block.PushRight(offset);
			}
			if (_xAxis != null)
				_xAxis.PushRight(offset);
			if (_yAxis != null)
				_yAxis.PushRight(offset);
			_gridTopLeft.X += offset;
			base.PushRight(offset);
		}

		/// <summary>
		/// The block reports no signature width, and DoLayout passes 0 to each child.
		/// </summary>
		public override int SignatureWidth
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Cell outlines are drawn first as one polygon object with a single default pen, then
		/// axes, labels and cells on top of them.
		/// </summary>
		public override void Draw(MapLegendElement legend, DrawManager drawManager, DrawManagerBuffer buffer)
		{
			drawManager.InitPens(1);
			drawManager.SetupPen(0, PenDescription.CreateDefault());
			drawManager.ClearObject(buffer);
			drawManager.LayerType = LayerType.Polygon;

			// Every cell gets an outline, including those whose child is null.
			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
				{
					drawManager.AddLayoutBox(new RECTANGLE(_gridTopLeft.X + i * _cellSize.Width, _gridTopLeft.Y - j * _cellSize.Height, _gridTopLeft.X + (i + 1) * _cellSize.Width, _gridTopLeft.Y - (j + 1) * _cellSize.Height), buffer);
					drawManager.EndPart(buffer);
				}
			drawManager.DrawObject(0, -1, -1, buffer);


			if (_xAxis != null)
				_xAxis.Draw(legend, drawManager, buffer);
			if (_yAxis != null)
				_yAxis.Draw(legend, drawManager, buffer);

			for (int i = 0; i < _xChildren.Length; i++)
				if (_xChildren[i] != null)
					_xChildren[i].Draw(legend, drawManager, buffer);

			for (int i = 0; i < _yChildren.Length; i++)
				if (_yChildren[i] != null)
					_yChildren[i].Draw(legend, drawManager, buffer);

			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
					if (_innerChildren[i,j] != null)
						_innerChildren[i,j].Draw(legend, drawManager, buffer);
		}

		/// <summary>
		/// Mirrors Draw for PDF output: cells are stroked as rectangles after converting layout
		/// coordinates to page coordinates.
		/// </summary>
		public override void DrawPdf(MapLegendElement legend, Map map, IGraphics igraphics, int dpi, FileBuffer fileBuffer)
		{
			igraphics.Pen = PdfHelper.ToPdfPens(PenDescription.CreateDefault())[0];
			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
				{
					RECTANGLE rect = new RECTANGLE(_gridTopLeft.X + i * _cellSize.Width, _gridTopLeft.Y - j * _cellSize.Height, _gridTopLeft.X + (i + 1) * _cellSize.Width, _gridTopLeft.Y - (j + 1) * _cellSize.Height);
					RectangleF r = PdfHelper.ToPdfCoords(rect, legend.Page);
					igraphics.DrawRectangle(r.X, r.Y, r.Width, r.Height, PaintMode.Stroke);
				}


			if (_xAxis != null)
				_xAxis.DrawPdf(legend, map, igraphics, dpi, fileBuffer);
			if (_yAxis != null)
				_yAxis.DrawPdf(legend, map, igraphics, dpi, fileBuffer);

			for (int i = 0; i < _xChildren.Length; i++)
				if (_xChildren[i] != null)
					_xChildren[i].DrawPdf(legend, map, igraphics, dpi, fileBuffer);

			for (int i = 0; i < _yChildren.Length; i++)
				if (_yChildren[i] != null)
					_yChildren[i].DrawPdf(legend, map, igraphics, dpi, fileBuffer);

			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
					if (_innerChildren[i, j] != null)
						_innerChildren[i, j].DrawPdf(legend, map, igraphics, dpi, fileBuffer);
		}

		/// <summary>
		/// Builds a group whose first entries are one default-styled rectangle per cell, followed
		/// by the axes, labels and cells, in the same order as Draw.
		/// </summary>
		public override LayoutElement ConvertToLayoutElement(MapLegendElement legend)
		{
			List<ILayoutElement> block = new List<ILayoutElement>();

			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
				{
					RECTANGLE rect = new RECTANGLE(_gridTopLeft.X + i * _cellSize.Width, _gridTopLeft.Y - j * _cellSize.Height, _gridTopLeft.X + (i + 1) * _cellSize.Width, _gridTopLeft.Y - (j + 1) * _cellSize.Height);
					RectangleElement bg = new RectangleElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, rect, -1);
					bg.Brush = BrushDescription.CreateDefault();
					bg.Pen = PenDescription.CreateDefault();
					bg.Shadow = ShadowDescription.CreateDefault();
					block.Add(bg);
				}

			if (_xAxis != null)
				block.Add(_xAxis.ConvertToLayoutElement(legend));
			if (_yAxis != null)
				block.Add(_yAxis.ConvertToLayoutElement(legend));

			for (int i = 0; i < _xChildren.Length; i++)
				if (_xChildren[i] != null)
					block.Add(_xChildren[i].ConvertToLayoutElement(legend));

			for (int i = 0; i < _yChildren.Length; i++)
				if (_yChildren[i] != null)
					block.Add(_yChildren[i].ConvertToLayoutElement(legend));

			for (int i = 0; i < _innerChildren.GetLength(0); i++)
				for (int j = 0; j < _innerChildren.GetLength(1); j++)
					if (_innerChildren[i, j] != null)
						block.Add(_innerChildren[i, j].ConvertToLayoutElement(legend));

			return new GroupElement((ProjectMember)legend.Owner, legend.ManagedPage, null, -1, block.ToArray(), -1);
		}

		/// <summary>
		/// Hit-tests the axis titles first, then the cells, and returns the first block containing
		/// the point; row and column labels are not checked, and a miss returns null.
		/// </summary>
		internal override MapLegendTextEditInfo GetTextEditInfo(Point layoutPos, MapLegendElement mapLegendElement)
		{
			if (_xAxis != null)
			{
				RECTANGLE rect = _xAxis.Position;
				if (rect.IsPointInsideL(layoutPos))
				{
					return _xAxis.GetTextEditInfo(layoutPos, mapLegendElement);
				}
			}
			if (_yAxis != null)
			{
				RECTANGLE rect = _yAxis.Position;
				if (rect.IsPointInsideL(layoutPos))
				{
					return _yAxis.GetTextEditInfo(layoutPos, mapLegendElement);
				}
			}

			foreach (MapLegendBlock block in _innerChildren)
			{
				if (block != null)
				{
					if (block.Position.IsPointInsideL(layoutPos))
					{
						return block.GetTextEditInfo(layoutPos, mapLegendElement);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Passes the call to the axis titles and the cells only, the same blocks GetTextEditInfo
		/// checks.
		/// </summary>
		internal override void DisableEditing()
		{
			if (_xAxis != null)
				_xAxis.DisableEditing();
			if (_yAxis != null)
				_yAxis.DisableEditing();

			foreach (MapLegendBlock block in _innerChildren)
			{
				if (block != null)
				{
					block.DisableEditing();
				}
			}
		}
	}
}
