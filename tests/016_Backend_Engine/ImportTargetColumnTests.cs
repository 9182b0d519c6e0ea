using System;
using System.IO;
using TextDataSource = SymeLor.GeoMarketing.Api.Import.TextDataSource;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    [Collection("Backend")]
    public class ImportTargetColumnTests
    {
        // J8 as the import wizard sets it up: a CSV file with longitude and latitude imported as a new
        // point layer; the chosen source columns (the first and the fourth) become new columns of their
        // own names, each with its own source column's values; a new number column takes its decimals from the
        // values (J8/J13: the text source left them at 0, Sales 80.5 showed 81).
        [Fact]
        public void ChosenColumnsOfANewPointLayerKeepTheirNamesAndValues()
        {
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            TextDataSource source = new TextDataSource();
            ImportPoints(new[] { "Name;Lon;Lat;Sales", "North;8.5;50.1;120" + sep + "25", "South;8.6;49.9;80" + sep + "5" }, source, importer =>
            {
                TargetColumnConfiguration[] columns = new TargetColumnConfiguration[2];
                for (int i = 0; i < 2; i++)
                {
                    columns[i].SourceColumnIndex = 3 * i;
                    columns[i].TargetColumnName = source.Schema[3 * i].Name;
                }
                importer.TargetColumns = columns;
                importer.WriteResult();
            }, layer =>
            {
                Assert.Equal(2, layer.ObjectCount);
                int first = layer.ColumnCount - 2;
                Assert.Equal(new[] { "Name", "Sales" }, new[] { layer.GetColumn(first).Name, layer.GetColumn(first + 1).Name });
                Assert.Equal("South", Convert.ToString(layer[first, 1]));
                Assert.Equal(80.5, Convert.ToDouble(layer[first + 1, 1]));
                Assert.Equal(2, layer.GetColumn(first + 1).DecimalPlaces);
            });
        }

        // J8 with the longitude a text column written in German ("8,5") and the latitude in English
        // ("50.1"): each coordinate is read with its own column's number format (the longitude took
        // the latitude's and became 85).
        [Fact]
        public void LongitudeIsReadWithItsOwnColumnsNumberFormat()
        {
            TextDataSource source = new TextDataSource();
            ImportPoints(new[] { "Name;Lon;Lat", "North;8,5;50.1", "South;8,625;49.9" }, source, importer =>
            {
                TargetColumnConfiguration[] columns = new TargetColumnConfiguration[1];
                columns[0].SourceColumnIndex = 0;
                columns[0].TargetColumnName = "Name";
                importer.TargetColumns = columns;
                importer.WriteResult();
            }, layer =>
            {
                Assert.Equal(2, layer.ObjectCount);
                int name = layer.ColumnCount - 1;
                for (int i = 0; i < 2; i++)
                {
                    bool north = Convert.ToString(layer[name, i]) == "North";
                    System.Drawing.Point at = layer.GetGeoObject(i).GetCoords()[0][0];
                    Assert.Equal(north ? 8500000 : 8625000, at.X, 1.0);
                    Assert.Equal(north ? 50100000 : 49900000, at.Y, 1.0);
                }
            }, delegate
            {
                source.Schema[1].NumberFormat = (System.Globalization.NumberFormatInfo)new System.Globalization.CultureInfo("de-DE").NumberFormat.Clone();
                source.Schema[2].NumberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
                source.Schema[1].Type = ColumnType.String;
            });
        }

        // A source that fails partway through reading: WriteResult reports the failure and writes no
        // part of the rows (the failure was dropped and the first row was imported alone as success).
        [Fact]
        public void ASourceFailingWhileReadIsReportedAndNothingIsWritten()
        {
            ImportPoints(new[] { "Name;Lon;Lat", "North;8.5;50.1", "South;8.6;49.9" }, new FailingTextDataSource(), importer =>
            {
                Exception thrown = Assert.ThrowsAny<Exception>(() => importer.WriteResult());
                Assert.IsType<IOException>(thrown.InnerException);
            }, layer => Assert.Equal(0, layer.ObjectCount));
        }

        // The lines, as shops.csv, read by the source (then adjusted by adjustSource) and imported
        // by longitude (column 1) and latitude (column 2) into a new point layer of a new project,
        // as the import wizard sets it up: import chooses the columns and writes, check reads the layer.
        static void ImportPoints(string[] lines, TextDataSource source, Action<IDataImporter> import, Action<ILayer> check, Action adjustSource = null)
        {
            string dir = Path.Combine(Path.GetTempPath(), "tc016-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "shops.csv"), lines);
            IBackend backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(dir, "templates"), null, false);
            IProject project = null;
            try
            {
                project = backend.CreateProject(Path.Combine(dir, "p.rgx"));
                ILayer layer = project.CreateLayer("Imported", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                string error;
                Assert.True(source.InitDataSource(Path.Combine(dir, "shops.csv"), out error));
                if (adjustSource != null)
                    adjustSource();
                using (IDataImporter importer = backend.CreateDataImporter())
                {
                    importer.Source = source;
                    importer.ImportMode = DataImportMode.PointPosition;
                    importer.TargetLayer = layer;
                    MatchConfiguration position = new MatchConfiguration();
                    position.MatchMode = ImportPositionMode.LatLon;
                    position.SourceLongitudeColumnIndex = 1;
                    position.SourceLatitudeColumnIndex = 2;
                    position.SourceIPColumnIndex = position.SourceStreetColumnIndex = position.SourcePostcodeColumnIndex = position.SourceCityColumnIndex = -1;
                    importer.FirstPointConfiguration = position;
                    import(importer);
                }
                check(layer);
            }
            finally
            {
                if (project != null)
                    project.Close();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                backend.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // A text source that loses its file after the first row, as a dropped network share does.
        class FailingTextDataSource : TextDataSource
        {
            public override System.Collections.Generic.IEnumerable<object[]> GetData()
            {
                foreach (object[] row in base.GetData())
                {
                    yield return row;
                    throw new IOException("The network path was not found.");
                }
            }
        }
    }
}
