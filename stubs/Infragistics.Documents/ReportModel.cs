// Stand-in for the Infragistics.Documents report library (not served by any registry), written
// from the program's calls. This file: the report object model of namespace
// Infragistics.Documents.Report (sizes, margins, alignments, borders, texts, images, groups,
// flows, grids, sections); ReportLayout.cs lays it out on pages and writes the PDF with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using Infragistics.Documents.Graphics;
using Infragistics.Documents.Report.Flow;
using Infragistics.Documents.Report.Grid;
using Infragistics.Documents.Report.Section;
using Infragistics.Documents.Report.Text;

namespace Infragistics.Documents.Report
{
	/// <summary>
	/// Only PDF is declared in this stub, while the library's enum also offers other output formats
	/// such as XPS.
	/// </summary>
	public enum FileFormat { PDF }
	public enum Alignment { Left, Center, Right, Justify, Top, Middle, Bottom, Justified = Justify }
	public enum Layout { Vertical, Horizontal }
	public enum PageOrientation { Portrait, Landscape }

	public class ContentAlignment
	{
		public static readonly ContentAlignment Left = new ContentAlignment(Alignment.Left, Alignment.Top);
		public static readonly ContentAlignment Center = new ContentAlignment(Alignment.Center, Alignment.Top);
		public static readonly ContentAlignment Right = new ContentAlignment(Alignment.Right, Alignment.Top);
		public Alignment Horizontal { get; set; }
		public Alignment Vertical { get; set; }
		public ContentAlignment() { Horizontal = Alignment.Left; Vertical = Alignment.Top; }
		public ContentAlignment(Alignment horizontal, Alignment vertical) { Horizontal = horizontal; Vertical = vertical; }
	}

	public struct TextAlignment
	{
		public Alignment Horizontal;
		public Alignment Vertical;
		public TextAlignment(Alignment horizontal, Alignment vertical) { Horizontal = horizontal; Vertical = vertical; }
	}

	public abstract class Width
	{
		/// <summary>The width in points inside the given available width (Auto takes all of it).</summary>
		internal abstract float Resolve(float available);
	}
	public sealed class AutoWidth : Width
	{
		public static readonly AutoWidth Instance = new AutoWidth();
		private AutoWidth() { }
		internal override float Resolve(float available) { return available; }
	}
	public sealed class RelativeWidth : Width
	{
		public float Value { get; private set; }
		public RelativeWidth(double percent) { Value = (float)percent; }
		internal override float Resolve(float available) { return available * Value / 100f; }
	}
	public sealed class FixedWidth : Width
	{
		public float Value { get; private set; }
		public FixedWidth(double points) { Value = (float)points; }
		internal override float Resolve(float available) { return Value; }
	}

	public abstract class Height { }
	public sealed class AutoHeight : Height
	{
		public static readonly AutoHeight Instance = new AutoHeight();
		private AutoHeight() { }
	}
	public sealed class FixedHeight : Height
	{
		public float Value { get; private set; }
		public FixedHeight(double points) { Value = (float)points; }
	}
	/// <summary>A height in percent of the page's content height.</summary>
	public sealed class RelativeHeight : Height
	{
		public float Value { get; private set; }
		public RelativeHeight(double percent) { Value = (float)percent; }
	}

	public class PageSize
	{
		public float Width { get; private set; }
		public float Height { get; private set; }
		public PageSize(float width, float height) { Width = width; Height = height; }
	}

	public class Margins
	{
		public float Left, Right, Top, Bottom;
		public Margins() { }
		public Margins(double left, double right, double top, double bottom) { Left = (float)left; Right = (float)right; Top = (float)top; Bottom = (float)bottom; }
	}

	public class Paddings
	{
		public float Left, Right, Top, Bottom;
		public Paddings() { }
		public Paddings(double left, double right, double top, double bottom) { Left = (float)left; Right = (float)right; Top = (float)top; Bottom = (float)bottom; }
	}

	public class VerticalMargins
	{
		public float Top, Bottom;
		public VerticalMargins(float top, float bottom) { Top = top; Bottom = bottom; }
	}

	public class Background
	{
		public Brush Brush { get; private set; }
		public Background(Color color) { Brush = new SolidColorBrush(color); }
	}

	public class Border
	{
		public Pen Pen { get; private set; }
		public Border(Pen pen) { Pen = pen; }
	}

	public class Borders
	{
		public Border Left, Right, Top, Bottom;
		public Borders() { }
		public Borders(Pen pen) { Left = Right = Top = Bottom = new Border(pen); }
	}

	public interface IGap { Height Height { get; set; } }

	public interface IImage
	{
		bool KeepRatio { get; set; }
		Width Width { get; set; }
		Height Height { get; set; }
		Paddings Paddings { get; set; }
		Margins Margins { get; set; }
		Background Background { get; set; }
		Borders Borders { get; set; }
		float Alpha { get; set; }
		Color TransparentColor { get; set; }
	}

	/// <summary>Document properties written to the PDF.</summary>
	public class ReportInfo
	{
		public string Author, Category, Comments, Company, Copyright, Creator, Keywords, Manager, Subject, Title;
		public DateTime Created, Modified;
	}

	public interface ICanvas
	{
		Font Font { get; set; }
		float GetStringWidth(string text);
	}

	public interface IGroup
	{
		ContentAlignment Alignment { get; set; }
		bool KeepSolid { get; set; }
		Layout Layout { get; set; }
		Width Width { get; set; }
		Height Height { get; set; }
		Paddings Paddings { get; set; }
		Margins Margins { get; set; }
		Background Background { get; set; }
		Borders Borders { get; set; }
		IGap AddGap();
		IText AddText();
		IImage AddImage(Image image);
		IGroup AddGroup();
		IGrid AddGrid();
		IFlow AddFlow();
	}

	/// <summary>A document of sections, published as PDF.</summary>
	public class Report
	{
		internal readonly List<SectionElement> Sections = new List<SectionElement>();
		public ReportInfo Info { get; private set; }

		public Report() { Info = new ReportInfo(); }

		public ISection AddSection()
		{
			SectionElement section = new SectionElement { Report = this };
			Sections.Add(section);
			return section;
		}

		/// <summary>
		/// The format argument is ignored in this stub, and the report is always rendered through
		/// ReportLayout and saved as PDF to the stream; the library writes the document in the
		/// format it is given.
		/// </summary>
		public void Publish(Stream stream, FileFormat format)
		{
			using (PdfSharp.Pdf.PdfDocument document = ReportLayout.Render(this))
				document.Save(stream, false);
		}

		/// <summary>
		/// As with the stream overload, format is ignored here and the file is always written as
		/// PDF, unlike the library, which honours the format argument.
		/// </summary>
		public void Publish(string fileName, FileFormat format)
		{
			using (PdfSharp.Pdf.PdfDocument document = ReportLayout.Render(this))
				document.Save(fileName);
		}
	}
}

namespace Infragistics.Documents.Report.Text
{
	public class Style
	{
		public Font Font { get; set; }
		public Brush Brush { get; set; }
		public Style(Font font, Brush brush) { Font = font; Brush = brush; }
	}

	public interface IText
	{
		Style Style { get; set; }
		TextAlignment Alignment { get; set; }
		Width Width { get; set; }
		Height Height { get; set; }
		Paddings Paddings { get; set; }
		Margins Margins { get; set; }
		Borders Borders { get; set; }
		void AddContent(string text);
		void AddLineBreak();
		/// <summary>Level (1 and up) at which a table of contents lists the text; 0: not listed.</summary>
		int TOCLevel { get; set; }
	}
}

namespace Infragistics.Documents.Report.Flow
{
	public interface IFlowColumn
	{
		Width Width { get; set; }
		Margins Margins { get; }
	}

	public interface IFlow
	{
		IGap AddGap();
		IText AddText();
		IGroup AddGroup();
		IGrid AddGrid();
		IFlowColumn AddColumn();
		void AddColumnBreak();
	}
}

namespace Infragistics.Documents.Report.Grid
{
	public interface IGridColumn { Width Width { get; set; } }

	public interface IGridCell
	{
		Paddings Paddings { get; set; }
		Borders Borders { get; set; }
		Background Background { get; set; }
		ContentAlignment Alignment { get; set; }
		Height Height { get; set; }
		int ColSpan { get; set; }
		IText AddText();
	}

	public interface IGridRow
	{
		VerticalMargins Margins { get; set; }
		bool KeepSolid { get; set; }
		bool KeepWithNext { get; set; }
		IGridCell AddCell();
	}

	public interface IGridHeader
	{
		bool Repeat { get; set; }
		Height Height { get; set; }
		IGridCell AddCell();
	}

	public interface IGrid
	{
		Width Width { get; set; }
		Height Height { get; set; }
		Borders Borders { get; set; }
		Margins Margins { get; set; }
		Paddings Paddings { get; set; }
		bool KeepSolid { get; set; }
		bool Stretch { get; set; }
		IGridHeader Header { get; }
		IGridColumn AddColumn();
		IGridRow AddRow();
	}
}

namespace Infragistics.Documents.Report.Section
{
	public enum PageNumberAlignment { Left, Center, Right }

	/// <summary>Page numbers drawn on every page; the template holds %PAGENUMBER% and %TOTALPAGES%.</summary>
	public class PageNumbering
	{
		public Style Style { get; set; }
		public string Template { get; set; }
		public PageNumberAlignment Alignment { get; set; }
		public bool Continue { get; set; }
		public bool SkipFirst { get; set; }
		public float OffsetX { get; set; }
		public float OffsetY { get; set; }
	}

	public interface ISectionHeader
	{
		float Height { get; set; }
		bool Repeat { get; set; }
		IText AddText(float x, float y);
		IImage AddImage(Image image, float x, float y);
		IGroup AddGroup(float x, float y);
	}

	public interface ISectionFooter
	{
		float Height { get; set; }
		bool Repeat { get; set; }
		IText AddText(float x, float y);
		IImage AddImage(Image image, float x, float y);
		IGroup AddGroup(float x, float y);
	}

	public interface ISection
	{
		PageSize PageSize { get; set; }
		Margins PageMargins { get; set; }
		Paddings PagePaddings { get; set; }
		PageNumbering PageNumbering { get; set; }
		PageOrientation PageOrientation { get; set; }
		ContentAlignment PageAlignment { get; set; }
		bool Flip { get; set; }
		ISectionHeader AddHeader();
		ISectionFooter AddFooter();
		IGap AddGap();
		IText AddText();
		IImage AddImage(Image image);
		IGroup AddGroup();
		IGrid AddGrid();
		IFlow AddFlow();
		ICanvas AddCanvas();
		void AddPageBreak();
		/// <summary>Adds a table of contents: the texts of the whole report with a TOCLevel, each with its page number.</summary>
		void AddTOC();
	}
}

// Namespaces the program names in using directives only.
namespace Infragistics.Documents.Report.Document { internal static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Table { internal static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Header { internal static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Footer { internal static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Graphics { internal static class NamespaceMarker { } }
