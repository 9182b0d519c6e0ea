using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using ProjectResourceType = SymeLor.GeoMarketing.Shared.ProjectResourceType;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// The weighted point distribution the location ranking calls with the
    /// DataDistribution_Infrastructure feature (Layer.PushData_WeightedPointDistribution(adapter),
    /// behind the ranking's check). The Backend's distribution stands behind its own licence check,
    /// so the Backend layer is a recorder of what the Api hands it.
    /// </summary>
    [Collection("Started program")]
    public class WeightedPointDistributionTests
    {
        readonly StartedProgram _started;

        public WeightedPointDistributionTests(StartedProgram started)
        {
            _started = started;
            if (_started.App.Project == null)
                started.NewProject();
        }

        class BackendLayer : RealProxy
        {
            public IMethodCallMessage Call;
            public BackendLayer() : base(typeof(ILayer)) { }
            public override IMessage Invoke(IMessage msg)
            {
                Call = (IMethodCallMessage)msg;
                return new ReturnMessage(new ImportResult[0], null, 0, Call.LogicalCallContext, Call);
            }
        }

        // J65: the distribution goes over the background maps' layers that provide a data
        // distribution, each weighted by its column that provides it, or counted when it has none,
        // as the zone and circle wizards gather them.
        [Fact]
        public void WeightedPointDistribution_SpreadsOverTheBackgroundLayersThatProvideADistribution()
        {
            string folder = Path.Combine(_started.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IProject town = _started.App.InternalApplication.CreateProject(Path.Combine(folder, "town.symelor"));
            ILayer points = null;
            foreach (string name in new[] { "Households", "Streets", "Other" })
            {
                points = town.CreateLayer(name, SymeLor.GeoMarketing.Shared.LayerType.Point, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                points.AddColumn(1, "Weight", ColumnType.Integer, 0);
                points.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(5000, 5000) } }, new Point(5000, 5000)));
                if (name != "Other")
                    points.Metadata["LayerProvidesDataDistribution"] = "True";
            }
            town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { points });
            town.Save();
            town.Close();
            string backgroundMaps = _started.App.Settings.BackgroundMapsPath;
            _started.App.Settings.BackgroundMapsPath = folder;
            // the background projects' language is the UI language the program starts in
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            _started.App.BackgroundProjectTree.Refresh();
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            Layer areas = _started.App.Project.NewLayer("Areas", LayerType.Polygon, null);
            _started.App.Project.LoadResource(areas);
            FieldInfo backend = typeof(Layer).GetField("_backendLayer", BindingFlags.Instance | BindingFlags.NonPublic);
            object areasBackend = backend.GetValue(areas);
            BackendLayer recorder = new BackendLayer();
            try
            {
                Layer[] transfer = _started.App.BackgroundProjectTree.AvailableBackgroundProjects[0].Layers.Cast<Layer>().Where(l => l.Name != "Other").ToArray();
                Column weight = transfer[0].Columns.Cast<Column>().Single(c => c.Name == "Weight");
                // (a Backend project file keeps no column metadata: the flag is set on the loaded column)
                weight.Metadata["ColumnProvidesDataDistribution"] = "True";
                ImportAdapter adapter = _started.App.Project.NewLayer("Zones", LayerType.Polygon, null).CreateImportAdapter();
                backend.SetValue(areas, recorder.GetTransparentProxy());
                areas.PushData_WeightedPointDistribution(adapter);
                Assert.Equal("PushData_PointDistribution", recorder.Call.MethodName);
                Assert.Equal(transfer.Select(l => l.InternalLayer), (ILayer[])recorder.Call.Args[1]);
                Assert.Equal(new[] { weight.InternalColumn, null }, (IColumn[])recorder.Call.Args[2]);
            }
            finally
            {
                backend.SetValue(areas, areasBackend);
                _started.App.Settings.BackgroundMapsPath = backgroundMaps;
                _started.App.BackgroundProjectTree.Refresh();
            }
        }
    }
}
