/*
 * Builds layout reports through ReportManager.CreateLayoutReport on a fresh project for each test,
 * inside the shared started program. The constructor opens a new project file under the fixture's
 * directory, and Dispose closes it, so tests share the running program but never a project. The
 * tests check how content is placed on pages: the cover and contents pages, headings, two-column
 * flows, and page and section breaks. They also check that the table of contents lists every
 * heading, including those after the last table, with the page each starts on. Finally they check
 * cell alignment in a table, the height it uses, and a map filling the rest of the page with a
 * template's layers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Reporting.Layout;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Reporting
{
    /// <summary>
    /// J: the Huff report built as a layout of the project through ReportManager.CreateLayoutReport,
    /// with cover page, table of contents, headings, a flow and page and section breaks.
    /// </summary>
    [Collection("Started program")]
    public class LayoutReportTests : IDisposable
    {
        /// <summary>
        /// The application comes from the collection fixture and outlives each test; only the
        /// project opened here belongs to this instance.
        /// </summary>
        readonly RegioApplication _app;

        public LayoutReportTests(StartedProgram started)
        {
            _app = started.App;
            // The Guid file name keeps each test's project distinct inside the shared directory.
            _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            // Closes the project this instance opened, so the next test's NewProject starts from
            // no open project.
            _app.CloseProject();
        }

        /// <summary>
        /// Collects only TextElement texts, in element order. Contents, table and map elements are
        /// skipped, so the equality checks below compare headings and plain texts alone.
        /// </summary>
        static List<string> Texts(Page page)
        {
            List<string> texts = new List<string>();
            for (int i = 0; i < page.ElementCount; i++)
                if (page.Element(i) is TextElement) texts.Add(((TextElement)page.Element(i)).Text);
            return texts;
        }

        [Fact]
        public void AHuffReport_IsLaidOutOnPagesBelowEachOtherAndInFlowColumns()
        {
            // A 29700 by 21000 page; the test later expects a cover page and a contents page ahead
            // of the content.
            LayoutReport report = ReportManager.Instance.CreateLayoutReport(_app, null, "Huff report", "Ann", new Size(29700, 21000), new Margins(500, 500, 2500, 2000), 500, true, true);
            report.AddFooter();
            report.AddSymeLorLogo();
            report.AddHeading("Overview", ReportAlignment.Left, true);
            // The full width is read before the flow, so it can be compared once the flow is
            // closed.
            int full = report.GetAvailableWidth();
            // Two equal shares with a 500 gap: each column gets (full - 500) / 2, so a full width
            // of 28700 would give 14100.
            report.CreateFlow(new[] { 0.5f, 0.5f }, 500);
            Assert.Equal((full - 500) / 2, report.GetAvailableWidth());
            report.AddHeading1("Map", ReportAlignment.Left, true);
            // The flow break moves on to the second column, so "Locations" lands beside "Map"
            // rather than below it.
            report.AddFlowBreak();
            report.AddText("Locations", ReportAlignment.Right);
            report.CloseFlow();
            // The flow was closed first, and after the section break the available width is back
            // to the full width.
            report.AddSectionBreak();
            report.AddHeading1("Details", ReportAlignment.Left, true);
            Assert.Equal(full, report.GetAvailableWidth());
            Layout layout = report.FinishReport();

            // Four pages: cover, contents, the overview page with the flow, and the page the
            // section break starts.
            Assert.Equal(4, layout.PageCount);
            Assert.Contains("Huff report", Texts(layout.GetPage(0)));
            // footer and logo stand on the master page, shown on every page of the section
            Assert.Equal(2, layout.GetPage(0).Section.MasterPage.ElementCount);
            // The contents page begins with the TOCElement itself.
            Assert.IsType<TOCElement>(layout.GetPage(1).Element(0));
            List<string> overview = Texts(layout.GetPage(2));
            Assert.Equal(new[] { "Overview", "Map", "Locations" }, overview);
            Page page = layout.GetPage(2);
            // Elements 1 and 2 are cast directly, so on this page they must be the two flow texts,
            // after the heading at 0.
            TextElement map = (TextElement)page.Element(1), locations = (TextElement)page.Element(2);
            // side by side: the second column starts at the top of the flow, right of the first
            Assert.Equal(map.Rectangle.Top, locations.Rectangle.Top);
            Assert.True(locations.Rectangle.Left > map.Rectangle.Right);
            Assert.Equal(new[] { "Details" }, Texts(layout.GetPage(3)));
        }

        // J44: the Huff report's last parts come after its last table (charts, the log): the table
        // of contents lists them too, each with the page it starts on, though the longer table of
        // contents takes more pages (it listed the headings up to the last table only).
        [Fact]
        public void TheTableOfContents_ListsTheHeadingsAfterTheLastTable_WithTheirPages()
        {
            // One table followed by 30 page breaks and headings makes a contents list long enough
            // to need more than one page, which pushes every later heading onto a later page.
            LayoutReport report = ReportManager.Instance.CreateLayoutReport(_app, null, "Huff report", "Ann", new Size(29700, 21000), new Margins(500, 500, 2500, 2000), 500, true, true);
            report.AddHeading("Locations", ReportAlignment.Left, true);
            report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, new[,] { { "Location", "Potential" }, { "North", "1,200" } }, new[] { 0.7f, 0.3f }, new[] { false, true }, true, true);
            for (int i = 1; i <= 30; i++)
            {
                report.AddPageBreak();
                report.AddHeading("Part " + i, ReportAlignment.Left, true);
            }
            Layout layout = report.FinishReport();

            // The expected list is built from where the headings really stand: each matching text
            // paired with its 1-based page number.
            List<string> headings = new List<string>(), entries = new List<string>();
            for (int p = 0; p < layout.PageCount; p++)
                foreach (string text in Texts(layout.GetPage(p)))
                    if (text == "Locations" || text.StartsWith("Part "))
                        headings.Add(text + " " + (p + 1));
            // The contents are read as a table, the first element of the internal page of page 1.
            SymeLor.GeoMarketing.Interfaces.ITableElement toc = (SymeLor.GeoMarketing.Interfaces.ITableElement)layout.GetPage(1).InternalPage.Elements[0];
            for (int r = 0; r < toc.GetRowCount(); r++)
                entries.Add(toc.GetText(r, 0).Substring(toc.GetText(r, 0).IndexOf(' ') + 1) + " " + toc.GetText(r, 1));
            // List equality checks both order and page numbers, so a missing heading or a shifted
            // page fails.
            Assert.Equal(headings, entries);
        }

        [Fact]
        public void ATable_AlignsTheMarkedColumnsRight_AndTakesTheSpaceOfItsRows()
        {
            LayoutReport report = ReportManager.Instance.CreateLayoutReport(_app, null, "Ranking", null, new Size(21000, 29700), new Margins(750, 750, 3000, 2500), 750, false, false);
            // The height is taken before the table, so the table's use of vertical space can be
            // measured.
            int height = report.GetAvailableHeight();
            TableElement table = report.AddTable(report.GetAvailableWidth(), ReportAlignment.Left, new[,] { { "Location", "Potential" }, { "North", "1,200" } }, new[] { 0.7f, 0.3f }, new[] { false, true }, true, true);

            Assert.Equal(2, table.GetRowCount());
            Assert.True(report.GetAvailableHeight() < height);
            // Only the data row of the marked second column is right-aligned; the heading row in
            // that column is not.
            Assert.Equal(ContentAlignment.MiddleRight, table.GetSingeCellFormat(1, 1).Alignment);
            Assert.NotEqual(ContentAlignment.MiddleRight, table.GetSingeCellFormat(0, 1).Alignment);

            // a map below the table, filling the rest of the page, with the template's layers
            Layout source = _app.Project.NewLayout("Template", null, new Size(21000, 29700), 0, 0);
            // The template layout is loaded before the transaction that adds its map and layer.
            _app.Project.LoadResource(source);
            Layer layer = _app.Project.NewLayer("Shops", SymeLor.GeoMarketing.Api.LayerType.Point, null);
            // The map and its layer are added inside the named transaction and committed before
            // the report copies the map.
            source.StartTransaction("TA_Map_AddLayer");
            Map template = source.GetFirstPage().AddMap(new RECTANGLE(500, 20000, 20000, 500), null);
            template.ElementRoot.InsertLayer(layer, -1);
            source.CommitTransaction();
            // The map is given the whole remaining width and height. Left 750 and Bottom 2500
            // match the first and last margin values, so it reaches those edges.
            Map map = report.AddMap(new Size(report.GetAvailableWidth(), report.GetAvailableHeight()), template, ReportAlignment.Left);
            Assert.Equal(750, map.Rectangle.Left);
            Assert.Equal(2500, map.Rectangle.Bottom);
            // Equal item counts in the root groups show the template's layers were carried over
            // into the report map.
            Assert.Equal(template.InternalMap.RootGroup.Items.Count, map.InternalMap.RootGroup.Items.Count);
        }
    }
}
