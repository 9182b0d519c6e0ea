/*
 * Builds report containers on an application that holds only its settings, renders each to a
 * temporary PDF, and reads every page's text back with PDFsharp's content reader. Collect flattens
 * each page into one string with a '|' after every string operand, so the tests match pieces such
 * as "North|" as substrings. The tests cover one page with a header, table, image and footer, a
 * wide data table split into blocks, contents page numbers, and a page break refused while a group
 * is open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Reporting;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Reporting
{
    /// <summary>
    /// J40: a report container built through ReportManager.CreateReport and published as PDF,
    /// read back with PDFsharp.
    /// </summary>
    public class ReportContainerTests
    {
        /// <summary>A RegioApplication holding only its settings (the report reads its styles there).</summary>
        static ReportContainer NewReport()
        {
            // The constructor is skipped, and only _Settings is set, to Settings built over the
            // same application.
            RegioApplication app = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            typeof(RegioApplication).GetField("_Settings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app, new Settings(app));
            ReportContainer report = ReportManager.Instance.CreateReport(app);
            // A section must exist before content is added; every test starts with a 210 by 297
            // one.
            report.CreateNewSection(210, 297);
            return report;
        }

        /// <summary>The text drawn on each page of the PDF.</summary>
        static List<string> Publish(ReportContainer report)
        {
            // GetTempFileName creates an empty file that RenderReport writes into, and the finally
            // block deletes it even if reading fails.
            string file = Path.GetTempFileName();
            try
            {
                report.RenderReport(file);
                List<string> pages = new List<string>();
                // Import mode opens the PDF for reading its pages only.
                using (PdfDocument pdf = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                    foreach (PdfPage page in pdf.Pages)
                    {
                        StringBuilder text = new StringBuilder();
                        Collect(ContentReader.ReadContent(page), text);
                        pages.Add(text.ToString());
                    }
                return pages;
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// String operands are appended with a trailing '|', and operator operands and sequences
        /// are walked recursively; any other content object is ignored. A text drawn as several
        /// strings therefore shows up as several pieces.
        /// </summary>
        static void Collect(CObject item, StringBuilder text)
        {
            if (item is CString) text.Append(((CString)item).Value).Append('|');
            else if (item is COperator) Collect(((COperator)item).Operands, text);
            else if (item is CSequence) foreach (CObject child in (CSequence)item) Collect(child, text);
        }

        [Fact]
        public void AReportWithHeadingTableAndImage_IsPublishedAsOnePdfPage()
        {
            ReportContainer report = NewReport();
            report.AddSymeLorHeader("Regional report", null);
            report.AddFooter();
            report.AddHeading1("Sales by region");
            report.AddTable(new[] { "Region", "Sales" }, new[] { false, true }, null, 80);
            report.AddTableRow(new[] { "North", "1200" }, null, false);
            report.AddTableRow(new[] { "South", "800" }, null, false);
            // The null cell in the West row is not checked; only "West|" must appear.
            report.AddTableRow(new[] { "West", null }, null, false);
            report.CloseTable();
            using (Bitmap map = new Bitmap(300, 150))
                report.AddBitmap(map, 150, "Map of the regions");

            List<string> pages = Publish(report);

            string page = Assert.Single(pages);
            // The footer reading "Report page 1 of 1" confirms the total page count of one.
            foreach (string expected in new[] { "Regional report|", "Sales by region|", "Region|", "Sales|", "North|", "1200|", "South|", "800|", "West|", "Map of the regions|", "Report page 1 of 1|" })
                Assert.Contains(expected, page);
        }

        [Fact]
        public void AWideDataTable_IsSplitIntoBlocksThatEachRepeatTheFixedColumn()
        {
            // Twelve columns: "K", "N", then "Quarterly revenue 2" to "Quarterly revenue 11". The
            // long headings make the table too wide for one block.
            DataTable data = new DataTable();
            string[] names = new string[12];
            for (int i = 0; i < names.Length; i++)
                data.Columns.Add(names[i] = i == 0 ? "K" : i == 1 ? "N" : "Quarterly revenue " + i);
            // "N" is wider than its empty value: a one-letter heading has no space to wrap at
            data.Rows.Add(new object[] { "Key row", DBNull.Value, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 });
            ReportContainer report = NewReport();

            report.AddTable(names, data, 1, true, new bool[12], null, 100, false);

            // The leading '|' gives the first string a delimiter on both sides. Splitting on "|Key
            // row|" then yields one piece more than there are occurrences, hence the minus one.
            string text = "|" + string.Concat(Publish(report).ToArray());
            int blocks = text.Split(new[] { "|Key row|" }, StringSplitOptions.None).Length - 1;
            Assert.True(blocks > 1, text);
            // Every block must repeat the "K" heading once for each "Key row" value it repeats.
            Assert.Equal(blocks, text.Split(new[] { "|K|" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("|N|", text);
            // Each value 2 to 11 must appear in some block, so no column is lost by the split.
            for (int i = 2; i < names.Length; i++)
                Assert.Contains("|" + i + "|", text);
        }

        [Fact]
        public void ATableOfContents_ListsTheHeadingsWithThePagesTheyStartOn()
        {
            ReportContainer report = NewReport();
            // The contents come first, so "Overview" is on page 2 and "Details" on page 3.
            report.AddTOC();
            report.AddPageBreak();
            report.AddHeading1("Overview");
            report.AddText("not listed");
            report.AddPageBreak();
            report.AddHeading2("Details");

            List<string> pages = Publish(report);

            Assert.Equal(3, pages.Count);
            // An exact match: the contents page holds only the two headings and their pages, not
            // the "not listed" text.
            Assert.Equal("Overview|2|Details|3|", pages[0]);
        }

        [Fact]
        public void APageBreak_IsRefusedWhileAGroupIsOpen()
        {
            ReportContainer report = NewReport();
            report.CreateGroup();

            // Assert.Throws requires exactly Exception, not a derived type.
            Assert.Throws<Exception>(() => report.AddPageBreak());

            report.CloseGroup();
            // Once the group is closed the break is accepted and the report runs to two pages.
            report.AddPageBreak();
            report.AddText("after the break");
            List<string> pages = Publish(report);
            Assert.Equal(2, pages.Count);
            Assert.Contains("after the break|", pages[1]);
        }
    }
}
