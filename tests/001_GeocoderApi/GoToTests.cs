using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Shared.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;

namespace SymeLor.GeoMarketing.Tests.GeocoderApi
{
    /// <summary>J62 as GoToManager runs it: the map's go-to search over the reference town's geocoder, then the view it moves to.</summary>
    public class GoToTests : IClassFixture<MusterstadtReference>
    {
        readonly MusterstadtReference _reference;

        public GoToTests(MusterstadtReference reference)
        {
            _reference = reference;
        }

        [Fact]
        public void GoToAnAddress_FindsItsStreet_AndTheMapIsCentredOnIt()
        {
            string file = Path.Combine(Path.GetTempPath(), "goto-" + Guid.NewGuid().ToString("N") + ".rgx");
            IProject project = _reference.App.InternalApplication.CreateProject(file);
            try
            {
                ILayer layer = project.CreateLayer("Points", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                IMap map = project.CreateLayout("L", new Size(1000, 1000), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0)
                    .AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { layer });

                GoToResult found = map.GoToSearch("Hauptstraße 5, 12345 Musterstadt")[0];
                Assert.Equal("Hauptstraße 5, 12345 Musterstadt", found.Description);
                Point center;
                float scale;
                map.ConvertToMapSettings(found.BoundingBox, out center, out scale);
                // The street runs north from Start to End: the view is centred half way along it.
                Assert.Equal(MusterstadtReference.Start.X, center.X);
                Assert.InRange(center.Y, MusterstadtReference.Start.Y + 900, MusterstadtReference.End.Y - 900);
            }
            finally
            {
                project.Close();
                File.Delete(file);
            }
        }

        /// <summary>J62 a street searched without a house number is described without one (it was "Hauptstraße 1").</summary>
        [Fact]
        public void GoToAStreetWithoutANumber_DescribesItWithoutANumber()
        {
            string file = Path.Combine(Path.GetTempPath(), "goto-" + Guid.NewGuid().ToString("N") + ".rgx");
            IProject project = _reference.App.InternalApplication.CreateProject(file);
            try
            {
                ILayer layer = project.CreateLayer("Points", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                IMap map = project.CreateLayout("L", new Size(1000, 1000), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0)
                    .AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { layer });

                Assert.Equal("Hauptstraße, 12345 Musterstadt", map.GoToSearch("Hauptstraße, 12345 Musterstadt")[0].Description);
            }
            finally
            {
                project.Close();
                File.Delete(file);
            }
        }
    }

    /// <summary>The reference town with a second background project: a layer of named places and its go-to index.</summary>
    public class MusterstadtPlaces : IDisposable
    {
        public readonly MusterstadtReference Town = new MusterstadtReference();
        readonly string _file = Path.Combine(Path.GetTempPath(), "places-" + Guid.NewGuid().ToString("N") + ".rgx");

        public MusterstadtPlaces()
        {
            IBackend backend = Town.App.InternalApplication;
            IProject places = backend.CreateProject(_file);
            ILayer layer = places.CreateLayer("Places", LayerType.Point, places.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            IColumn name = layer.AddColumn(layer.ColumnCount, "Name", ColumnType.String, 50);
            Point at = new Point(8100000, 50100000);
            name[layer.InsertGeoObject(new UnboundGeoObject(new[] { new[] { at } }, at))] = "Musterstadt";
            // A go-to index needs a country plugin of its own code; the made-up town's "DE" has none.
            places.CreateGoToIndex("Places", new[] { layer }, "AT");
            places.Close();
            backend.AddReferenceProject(_file);
        }

        public void Dispose()
        {
            Town.Dispose();
            File.Delete(_file);
        }
    }

    /// <summary>J62 with a go-to index in the background maps besides the geocoder.</summary>
    public class GoToIndexTests : IClassFixture<MusterstadtPlaces>
    {
        readonly MusterstadtPlaces _places;

        public GoToIndexTests(MusterstadtPlaces places)
        {
            _places = places;
        }

        // The index's place is offered beside the geocoder's town (its raw alignment score, 14, was
        // merged unscaled against the geocoder's 0-100 and fell below 75% of the best).
        [Fact]
        public void GoToAPlaceName_OffersTheIndexedPlaceBesideTheTown()
        {
            string file = Path.Combine(Path.GetTempPath(), "goto-" + Guid.NewGuid().ToString("N") + ".rgx");
            IProject project = _places.Town.App.InternalApplication.CreateProject(file);
            try
            {
                ILayer layer = project.CreateLayer("Points", LayerType.Point, project.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                IMap map = project.CreateLayout("L", new Size(1000, 1000), project.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0)
                    .AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { layer });

                GoToResult[] found = map.GoToSearch("Musterstadt");
                Assert.Equal(new[] { "12345 Musterstadt", "Musterstadt" }, Array.ConvertAll(found, r => r.Description));
                Assert.Equal(100, found[1].MatchQuality);
            }
            finally
            {
                project.Close();
                File.Delete(file);
            }
        }
    }
}
