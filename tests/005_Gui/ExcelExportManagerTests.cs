/*
 * Tests write a workbook through the export manager, then open the saved .xlsx as a zip archive
 * and search its raw XML parts for cell references, stored values, number formats and sheet names.
 * Cells are placed by a cursor: each InsertCell moves one column right, and CurrentRow and
 * CurrentColumn set where the next row starts. A second test checks the sheet size limits picked
 * from the file extension.
 */
using System.Drawing;
using System.IO;
using System.IO.Compression;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The spreadsheet writer behind the distance table, composition list and import error
    /// exports: where cells land, which stay numbers, and what a saved workbook holds.
    /// </summary>
    public class ExcelExportManagerTests
    {
        /// <summary>
        /// Reads one XML part of the saved package as text; a missing part makes GetEntry return
        /// null, so the test fails with an exception.
        /// </summary>
        private static string ReadPart(string file, string part)
        {
            using (ZipArchive zip = ZipFile.OpenRead(file))
            using (StreamReader reader = new StreamReader(zip.GetEntry(part).Open()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Save_WritesCellsAtTheirPositions_NumbersOnlyWhereAsked()
        {
            // A fresh file name per run keeps runs apart, and the finally block deletes the file
            // even when an assert fails.
            string file = Path.Combine(Path.GetTempPath(), "eem_" + System.Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                ExcelExportManager eem = new ExcelExportManager(file);
                string first = eem.AddWorksheet("Distances [km]");
                // The same name twice: the asserts expect the brackets to become underscores and
                // the second sheet to get the suffix " (2)".
                string second = eem.AddWorksheet("Distances [km]");
                eem.ActivateWorksheet(first);
                eem.InsertCell("From", false, "#0", true);
                eem.InsertCell(12.5, true, "#,###", false);
                // Passed without the number flag, 7 is written as an inline string, not as a <v>
                // value.
                eem.InsertCell(7, false, "#0", false);
                // Moving to column 0 of the next row makes the row start at A2, so its second
                // value, 3, lands in B2.
                eem.CurrentRow = eem.CurrentRow + 1;
                eem.CurrentColumn = 0;
                eem.InsertRow(new object[] { "a", 3 }, new Font[] { new Font("Arial", 10) }, new Color[] { Color.Black },
                    new Color[] { Color.White, Color.LightGreen }, new bool[] { false, true }, new string[] { "#0", "#0" }, false);
                eem.Save(file);

                Assert.Equal("Distances _km_", first);
                Assert.Equal("Distances _km_ (2)", second);
                string sheet = ReadPart(file, "xl/worksheets/sheet1.xml");
                Assert.Contains("r=\"A1\"", sheet);
                Assert.Contains("<v>12.5</v>", sheet);
                Assert.Contains("<t xml:space=\"preserve\">7</t>", sheet);
                Assert.Contains("r=\"B2\"", sheet);
                Assert.Contains("<v>3</v>", sheet);
                Assert.Contains("formatCode=\"#,###\"", ReadPart(file, "xl/styles.xml"));
                Assert.Contains("name=\"Distances _km_ (2)\"", ReadPart(file, "xl/workbook.xml"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MaximumSheetSize_OldFormatIsSmaller()
        {
            // The extension is matched regardless of case, and .XLS gets the smaller limits of 256
            // columns by 65536 rows.
            Assert.Equal(new Size(256, 65536), ExcelExportManager.MaximumSheetSize("errors.XLS"));
            Assert.Equal(new Size(16384, 1048576), ExcelExportManager.MaximumSheetSize("errors.xlsx"));
        }
    }
}
