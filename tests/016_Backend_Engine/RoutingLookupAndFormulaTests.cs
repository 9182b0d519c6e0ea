using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using SymeLor.GeoMarketing.Backend;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using TextDataSource = SymeLor.GeoMarketing.Api.Import.TextDataSource;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    /// <summary>
    /// The routed zones' point potentials, the import's error list and its near-match lookup in an
    /// indexed column, and the isochrones of a line layer.
    /// </summary>
    [Collection("Backend")]
    public class RoutingLookupAndFormulaTests : IDisposable
    {
        const int Km = 8993; // micro-degrees of latitude in one km
        readonly string _dir = Path.Combine(Path.GetTempPath(), "rl016-" + Guid.NewGuid().ToString("N"));
        readonly IBackend _backend;
        readonly IProject _project;
        readonly IProjectFolder _folder;

        public RoutingLookupAndFormulaTests()
        {
            Directory.CreateDirectory(_dir);
            _backend = new SymeLor.GeoMarketing.Backend.Backend(Path.Combine(_dir, "templates"), null, false);
            _project = _backend.CreateProject(Path.Combine(_dir, "r.rgx"));
            _folder = _project.GetProjectFolderTree(ProjectResourceType.Layer).Folder;
        }

        static Point At(double km) { return new Point(8000000, 50000000 + (int)(km * Km)); }

        public void Dispose()
        {
            _project.Close();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            _backend.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // A 4 km road north in 1 km segments with a speed column of 60 km/h.
        ILayer Road()
        {
            ILayer roads = _project.CreateLayer("Roads", LayerType.Line, _folder);
            IColumn speed = roads.AddColumn(roads.ColumnCount, "km/h", ColumnType.Integer, 0);
            for (int i = 0; i < 4; i++)
                speed[roads.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i), At(i + 1) } }, At(i)))] = 60;
            return roads;
        }

        // J42 with potentials: the zone of a center at km 0.5 routed over the road, a shop at km 2.5
        // bound to it with the two potentials A 10 and B 20 (a coupling index of single points): the
        // shop is written once into the center's result, with both potentials, and the zone holds
        // them once (it was written once per potential, twice here).
        [Fact]
        public void RoutedZone_APointPotentialOfTwoDimensions_IsWrittenOnce()
        {
            IRoutingIndex net = _project.CreateRoutingIndex("Net", new[] { Road() }, 100);
            ILayer shops = _project.CreateLayer("Shops", LayerType.Point, _folder);
            IColumn a = shops.AddColumn(shops.ColumnCount, "A", ColumnType.FloatingPoint, 0);
            IColumn b = shops.AddColumn(shops.ColumnCount, "B", ColumnType.FloatingPoint, 0);
            int shop = shops.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(2.5) } }, At(2.5)));
            a[shop] = 10.0;
            b[shop] = 20.0;
            RouteCouplingIndex coupling = (RouteCouplingIndex)_project.CreateRouteCouplingIndex("Shops", new[] { shops }, net, false);
            IsochronBounds bounds = new IsochronBounds(1, 2);
            bounds.SetDistanceBound(0, 10);
            bounds.SetPotentialColumnName(0, "A");
            bounds.SetPotentialColumnName(1, "B");
            SymeLor.GeoMarketing.Backend.Backend backend = (SymeLor.GeoMarketing.Backend.Backend)_backend;
            double[,,] zonePotentials = new double[1, 1, 2];
            using (TempCacheStream result = new TempCacheStream(SymeLor.GeoMarketing.Backend.Backend.CacheManager))
            {
                typeof(SymeLor.GeoMarketing.Backend.Backend).GetMethod("CalcRouting_WithOverlap_Impl", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(backend, new object[]
                {
                    new[] { net }, new RoutingIndex.RoadSnap?[] { RoutingIndex.SnapOnRoad(new[] { net }, At(0.5), 0.02f, 10f) }, IsochronCalcMode.Kilometers,
                    IsochronDirection.FromCenter, bounds, new SpeedProfile(), new[] { result }, new[] { new BoundingBox(At(0.5)) }, null,
                    new Progress("Zones", 0, 100), new[] { coupling }, new float[1, 1], zonePotentials, null
                });

                List<double[]> points = new List<double[]>();
                result.Position = 0;
                BinaryReader br = new BinaryReader(result);
                while (result.Position < result.Length)
                {
                    int router = br.ReadInt32();
                    br.ReadInt64();
                    br.ReadInt32();
                    br.ReadInt32();
                    br.ReadSingle();
                    br.ReadSingle();
                    double[] potentials = { br.ReadDouble(), br.ReadDouble() };
                    if (router < 0)
                        points.Add(potentials);
                }
                Assert.Single(points);
                Assert.Equal(new[] { 10.0, 20.0 }, points[0]);
            }
            Assert.Equal(10.0, zonePotentials[0, 0, 0]);
            Assert.Equal(20.0, zonePotentials[0, 0, 1]);
        }

        // J8, the error page of the import wizard: a row that matched no shop is an error; after
        // the target columns were changed (the error table is rebuilt on demand) the user ignores
        // it: the error goes, and the importer answers afterwards from another thread (a null
        // reference left the error list locked, and every later call waited for ever).
        [Fact]
        public void ImportErrors_IgnoredAfterTheTargetColumnsChanged_AreRemoved()
        {
            File.WriteAllLines(Path.Combine(_dir, "sales.csv"), new[] { "Shop;Revenue", "north;120", "nowhere;5" });
            ILayer shops = _project.CreateLayer("Shops", LayerType.Point, _folder);
            IColumn name = shops.AddColumn(shops.ColumnCount, "Name", ColumnType.String, 20);
            name[shops.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(1) } }, At(1)))] = "north";
            TextDataSource source = new TextDataSource();
            string error;
            Assert.True(source.InitDataSource(Path.Combine(_dir, "sales.csv"), out error));
            using (IDataImporter importer = _backend.CreateDataImporter())
            {
                importer.Source = source;
                importer.ImportMode = DataImportMode.AttributesData;
                importer.TargetLayer = shops;
                MatchColumnConfiguration key = new MatchColumnConfiguration();
                key.LayerColumn = name;
                key.SourceColumnIndex = 0;
                key.CompareAsText = true;
                key.MatchType = ImportMatchType.Exact;
                MatchConfiguration match = new MatchConfiguration();
                match.MatchMode = ImportPositionMode.Match;
                match.MatchColumns = new[] { key };
                importer.FirstPointConfiguration = match;
                TargetColumnConfiguration revenue = new TargetColumnConfiguration();
                revenue.SourceColumnIndex = 1;
                revenue.TargetColumnName = "Revenue";
                importer.TargetColumns = new[] { revenue };
                importer.StartMatching();
                for (int i = 0; i < 600 && importer.ImportInProgress; i++)
                    Thread.Sleep(50);
                Assert.False(importer.ImportInProgress);
                Assert.NotNull(importer.ImportErrors);
                Assert.Equal(1, importer.Counts.ActiveMatchErrors);

                revenue.TargetColumnName = "Sales";
                importer.TargetColumns = new[] { revenue };
                importer.RemoveErrors(new[] { 1 }); // the row "nowhere"

                System.Data.DataSet rebuilt = null;
                Thread other = new Thread(() => rebuilt = importer.ImportErrors);
                other.Start();
                Assert.True(other.Join(10000), "the error list stayed locked");
                Assert.NotNull(rebuilt);
                importer.WriteResult();
                Assert.Equal(0, importer.FullErrorCount);
            }
        }

        // J8, matching to the next or previous value of an indexed number column (10, 20, 30): 25
        // goes to 20 with the previous and to 30 with the next value, as in a column without index
        // (the index swapped them); beyond the ends there is none.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void IndexedColumn_PreviousAndNextValue_AreTheSmallerAndTheLarger(bool indexed)
        {
            ILayer layer = _project.CreateLayer("Values", LayerType.Point, _folder);
            IColumn value = layer.AddColumn(layer.ColumnCount, "Value", ColumnType.Integer, 0);
            for (int i = 0; i < 3; i++)
                value[layer.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i) } }, At(i)))] = 10 * (i + 1);
            value.Indexed = indexed;
            int column = layer.ColumnCount - 1;

            Assert.Equal(1, layer.FindValue(column, 25, ImportMatchType.ChoosePrev));
            Assert.Equal(2, layer.FindValue(column, 25, ImportMatchType.ChooseNext));
            Assert.Equal(1, layer.FindValue(column, 20, ImportMatchType.ChooseNext));
            Assert.Equal(-1, layer.FindValue(column, 5, ImportMatchType.ChoosePrev));
            Assert.Equal(0, layer.FindValue(column, 5, ImportMatchType.ChooseNext));
            Assert.Equal(2, layer.FindValue(column, 35, ImportMatchType.ChoosePrev));
            Assert.Equal(-1, layer.FindValue(column, 35, ImportMatchType.ChooseNext));
        }

        // J8, matching to the next, previous or nearest value of an indexed number column that is
        // still empty: there is none (the lookup stepped back from no entry and read outside the
        // index: an access violation).
        [Theory]
        [InlineData(ImportMatchType.ChoosePrev)]
        [InlineData(ImportMatchType.ChooseNext)]
        [InlineData(ImportMatchType.ChooseNearest)]
        public void EmptyIndexedColumn_NearValue_IsNone(ImportMatchType matchType)
        {
            ILayer layer = _project.CreateLayer("Values", LayerType.Point, _folder);
            IColumn value = layer.AddColumn(layer.ColumnCount, "Value", ColumnType.Integer, 0);
            value.Indexed = true;

            Assert.Equal(-1, layer.FindValue(layer.ColumnCount - 1, 25, matchType));
        }

        // J8, matching an empty source value to an indexed number column (10, no value, 30): the
        // empty value is no value and matches the object without one exactly, whatever the match
        // type, also when the search starts at that object (the lookup unboxed it as a number and
        // threw).
        [Fact]
        public void IndexedColumn_EmptyValue_MatchesTheObjectWithoutAValue()
        {
            ILayer layer = _project.CreateLayer("Values", LayerType.Point, _folder);
            IColumn value = layer.AddColumn(layer.ColumnCount, "Value", ColumnType.Integer, 0);
            for (int i = 0; i < 3; i++)
            {
                int index = layer.InsertGeoObject(new UnboundGeoObject(new[] { new[] { At(i) } }, At(i)));
                if (i != 1)
                    value[index] = 10 * (i + 1);
            }
            value.Indexed = true;
            int column = layer.ColumnCount - 1;

            Assert.Equal(1, layer.FindValue(column, "", ImportMatchType.Exact));
            Assert.Equal(1, layer.FindValue(column, "", ImportMatchType.ChooseNext));
            Assert.Equal(1, ((Column)value).FindValue("", ImportMatchType.Exact, 1));
        }

        // The isochrones of the road by drive time from a shop 100 m beside km 0.5, the speeds
        // taken from the column only (default speed 0): the road is reached, and every segment gets
        // a finite time that grows along the road (the walk to the road divided by the zero default
        // made every time infinite).
        [Fact]
        public void Isochrones_BySpeedColumnWithoutADefaultSpeed_GiveFiniteTimes()
        {
            ILayer roads = Road();
            IColumn minutes = roads.AddColumn(roads.ColumnCount, "min", ColumnType.FloatingPoint, 2);
            ILayer shops = _project.CreateLayer("Shops", LayerType.Point, _folder);
            Point beside = new Point(At(0.5).X + 1400, At(0.5).Y);
            shops.InsertGeoObject(new UnboundGeoObject(new[] { new[] { beside } }, beside));
            IsochronesLayerData data = new IsochronesLayerData();
            data.LayerKey = roads.Key;
            data.SpeedColumnID = roads.GetColumn(roads.ColumnCount - 2).ColumnID;
            data.DataSourceColumnID = data.ZoneTargetColumnID = data.LocationTargetColumnID = data.DataTargetColumnID = int.MinValue;
            data.StartLevelColumnID = data.EndLevelColumnID = data.OneWayColumnID = int.MinValue;
            data.DistanceTargetColumnID = minutes.ColumnID;
            data.SnapLocations = true;
            data.DefaultSpeed = 0;

            shops.CalculateIsochrones(new[] { data }, true, false, GeoLengthUnit.Kilometer, new[] { 10.0 }, int.MinValue, null, -1, -1);

            double[] got = new double[4];
            for (int i = 0; i < 4; i++)
                got[i] = Convert.ToDouble(minutes[i]);
            for (int i = 0; i < 4; i++)
                Assert.False(double.IsInfinity(got[i]) || double.IsNaN(got[i]) || got[i] > 1000, "segment " + i + ": " + got[i]);
            Assert.True(got[1] < got[2] && got[2] < got[3]);
            Assert.Equal(1.0, got[2] - got[1], 2);
        }

        // The isochrones of the road by length from a shop beside km 0.2, the segment from km 1 to
        // km 2 open only southwards ("TF"): the road from km 1 on is out of reach, distance -1 (the
        // one-way value was read for "N" only, and every segment was driven both ways).
        [Fact]
        public void Isochrones_PastASegmentOpenOnlyTowardsTheShop_AreNotReached()
        {
            ILayer roads = Road();
            IColumn oneWay = roads.AddColumn(roads.ColumnCount, "oneway", ColumnType.String, 2);
            oneWay[1] = "TF";
            IColumn km = roads.AddColumn(roads.ColumnCount, "km", ColumnType.FloatingPoint, 2);
            ILayer shops = _project.CreateLayer("Shops", LayerType.Point, _folder);
            Point beside = new Point(At(0.2).X + 1400, At(0.2).Y);
            shops.InsertGeoObject(new UnboundGeoObject(new[] { new[] { beside } }, beside));
            IsochronesLayerData data = new IsochronesLayerData();
            data.LayerKey = roads.Key;
            data.SpeedColumnID = data.DataSourceColumnID = data.ZoneTargetColumnID = data.LocationTargetColumnID = data.DataTargetColumnID = int.MinValue;
            data.StartLevelColumnID = data.EndLevelColumnID = int.MinValue;
            data.OneWayColumnID = oneWay.ColumnID;
            data.DistanceTargetColumnID = km.ColumnID;
            data.SnapLocations = true;

            shops.CalculateIsochrones(new[] { data }, false, false, GeoLengthUnit.Kilometer, new[] { 10.0 }, int.MinValue, null, -1, -1);

            bool[] unreached = new bool[4];
            for (int i = 0; i < 4; i++)
                unreached[i] = Convert.ToDouble(km[i]) == -1;
            Assert.Equal(new[] { false, true, true, true }, unreached);
        }
    }
}
