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
}
