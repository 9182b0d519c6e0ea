/*
 * Tests TextDataSource on temporary files written in code page 1252, under the invariant culture.
 * Each test initialises a source from its file, then changes public settings such as the text
 * marker, fixed widths, header flag or column types, and reads the schema or GetData again. One
 * test saves the settings as a string and restores them into a new source. Dispose restores the
 * culture and deletes the file when it exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// Text files are one source of the table import (J8): the separator and the column types
    /// are guessed from the first lines, values are split with the text marker.
    /// </summary>
    public class TextDataSourceTests : IDisposable
    {
        /// <summary>
        /// A new Guid in the name gives each test instance its own file. The missing-file test
        /// depends on this file never being written.
        /// </summary>
        readonly string _file = Path.Combine(Path.GetTempPath(), "tds_" + Guid.NewGuid().ToString("N") + ".csv");
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public TextDataSourceTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            if (File.Exists(_file))
                File.Delete(_file);
        }

        void Write(params string[] lines)
        {
            File.WriteAllLines(_file, lines, Encoding.GetEncoding(1252));
        }

        [Fact]
        public void InitDataSource_GuessesSeparatorAndTypes_AndSplitsMarkedValues()
        {
            // The quotes keep "Berlin; Mitte" as one value despite its semicolon, and a doubled
            // quote inside them becomes one quote. GetData returns strings such as "1.5", while
            // the schema holds types guessed from the lines: 1 and 2 give Integer, 1.5 and 2 give
            // FloatingPoint.
            Write("Id;Name;Value", "1;\"Berlin; Mitte\";1.5", "2;\"Say \"\"hi\"\"\";2");
            TextDataSource source = new TextDataSource();
            string error;
            Assert.True(source.InitDataSource(_file, out error));
            Assert.Equal(';', source.Separator);
            Assert.Equal(new[] { "Id", "Name", "Value" }, source.Schema.Select(c => c.Name));
            Assert.Equal(new[] { "Integer", "String", "FloatingPoint" }, source.Schema.Select(c => c.Type.ToString()));

            List<object[]> rows = source.GetData().ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "1", "Berlin; Mitte", "1.5" }, rows[0]);
            Assert.Equal("Say \"hi\"", rows[1][1]);
        }

        // The import wizard's text marker "None" is a space: spaces stay in the values, which keep their types.
        [Fact]
        public void TextMarkerNone_KeepsTheSpacesOfTheValues()
        {
            Write("Name;Rating", "Mueller, Hans;3.5", "\"Ox\" Bar;2");
            TextDataSource source = new TextDataSource();
            string error;
            Assert.True(source.InitDataSource(_file, out error));
            // With a space as the marker, the first row keeps "Mueller, Hans" whole, space and
            // comma included. The Rating column stays FloatingPoint after the change.
            source.TextMarker = ' ';
            Assert.Equal(ColumnType.FloatingPoint, source.Schema[1].Type);
            Assert.Equal(new object[] { "Mueller, Hans", "3.5" }, source.GetData().First());
        }

        // The import wizard's text settings change a column's separators: each column has its own
        // writable number format, not the (read-only, shared) one of the culture.
        [Fact]
        public void InitDataSource_GivesEachColumnItsOwnWritableNumberFormat()
        {
            Write("Id;Value", "1;1.5");
            TextDataSource source = new TextDataSource();
            string error;
            Assert.True(source.InitDataSource(_file, out error));
            // The column's own format is writable, and setting its group separator leaves the
            // culture's "," unchanged. This shows the column holds a separate format object.
            Assert.False(source.Schema[1].NumberFormat.IsReadOnly);
            source.Schema[1].NumberFormat.NumberGroupSeparator = "'";
            Assert.Equal(",", CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator);
        }

        [Fact]
        public void InitDataSource_ReportsAMissingFile()
        {
            string error;
            Assert.False(new TextDataSource().InitDataSource(_file, out error));
            // A missing file returns false and gives the error as the identifier
            // "ErrorFileNotFound", not as a message text.
            Assert.Equal("ErrorFileNotFound", error);
        }

        [Fact]
        public void FixedWidth_SplitsAtTheColumnPositions()
        {
            Write("AB  12", "CD  34");
            TextDataSource source = new TextDataSource();
            string error;
            source.InitDataSource(_file, out error);
            source.FirstLineIsColumnHeader = false;
            // One column position, 4, splits "AB  12" into "AB" and "12", with the padding spaces
            // removed. With no header line, both lines are data, and the second column is typed
            // Integer.
            SortedList starts = new SortedList();
            starts.Add(4, 4);
            source.ColumnIndices = starts;
            source.UseFixedWidth = true;

            Assert.Equal(new object[] { "AB", "12" }, source.GetData().First());
            Assert.Equal(ColumnType.Integer, source.Schema[1].Type);
        }

        [Fact]
        public void Settings_RestoreFileSeparatorAndColumnTypes()
        {
            Write("a,b", "x,1", "y,2");
            TextDataSource source = new TextDataSource();
            string error;
            source.InitDataSource(_file, out error);
            // The changed type of column b goes into the settings string. A new source restored
            // from that string gets back the file path, the ',' separator, the header flag and the
            // String type.
            source.Schema[1].Type = ColumnType.String;
            string settings = source.GetSettings();

            TextDataSource restored = new TextDataSource();
            Assert.True(restored.InitializeFromSettings(settings, out error));
            Assert.Equal(_file, restored.SourceFile);
            Assert.Equal(',', restored.Separator);
            Assert.True(restored.FirstLineIsColumnHeader);
            Assert.Equal(ColumnType.String, restored.Schema[1].Type);
        }
    }
}
