/*
 * Checks what Layer.PushData_WeightedPointDistribution hands to its backend layer. BackgroundTown
 * builds a background project with three point layers: metadata flags two of them as providing a
 * distribution, and one of those two also has a flagged weight column. Reflection swaps the Api
 * layer's private backend for a RealProxy that records the call it receives. The finally block
 * restores the real backend so later tests in the shared started program use it.
 */
using System;
using System.Drawing;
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
            // The collection shares one application, so a project is created only when no earlier
            // test left one open.
            if (_started.App.Project == null)
                started.NewProject();
        }

        /// <summary>
        /// Stands in for ILayer: every call on its transparent proxy reaches Invoke, which keeps
        /// only the latest message in Call and answers with an empty ImportResult array, no out
        /// arguments and no exception.
        /// </summary>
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
            // Other is not flagged, so the distribution should leave it out. Only Households gets
            // a flagged Weight column, so Streets is counted and appears as a null column.
            string[] flagged = { "Households", "Streets" };
            Action<IProject> addLayers = town =>
            {
                foreach (string name in new[] { "Households", "Streets", "Other" })
                {
                    ILayer points = town.CreateLayer(name, SymeLor.GeoMarketing.Shared.LayerType.Point, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
                    IColumn weight = points.AddColumn(1, "Weight", ColumnType.Integer, 0);
                    points.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(5000, 5000) } }, new Point(5000, 5000)));
                    if (flagged.Contains(name))
                        points.Metadata["LayerProvidesDataDistribution"] = "True";
                    if (name == "Households")
                        weight.Metadata["ColumnProvidesDataDistribution"] = "True";
                }
            };
            Layer areas = _started.App.Project.NewLayer("Areas", LayerType.Polygon, null);
            _started.App.Project.LoadResource(areas);
            FieldInfo backend = typeof(Layer).GetField("_backendLayer", BindingFlags.Instance | BindingFlags.NonPublic);
            // Kept so the finally block can put the real backend back.
            object areasBackend = backend.GetValue(areas);
            BackendLayer recorder = new BackendLayer();
            using (new BackgroundTown(_started, addLayers))
            try
            {
                // The expected layers in the background project's order. transfer[0] must be
                // Households, because the expected columns pair its Weight column with the first
                // layer.
                Layer[] transfer = _started.App.BackgroundProjectTree.AvailableBackgroundProjects[0].Layers.Cast<Layer>().Where(l => flagged.Contains(l.Name)).ToArray();
                Column weight = transfer[0].Columns.Cast<Column>().Single(c => c.Name == "Weight");
                ImportAdapter adapter = _started.App.Project.NewLayer("Zones", LayerType.Polygon, null).CreateImportAdapter();
                // Call holds only the latest message, so the asserts below see the last call made
                // on the Areas backend, which is the one the distribution forwards.
                backend.SetValue(areas, recorder.GetTransparentProxy());
                areas.PushData_WeightedPointDistribution(adapter);
                Assert.Equal("PushData_PointDistribution", recorder.Call.MethodName);
                // Argument 1 carries the layers and argument 2 one column per layer, with null for
                // a layer that is counted rather than weighted.
                Assert.Equal(transfer.Select(l => l.InternalLayer), (ILayer[])recorder.Call.Args[1]);
                Assert.Equal(new[] { weight.InternalColumn, null }, (IColumn[])recorder.Call.Args[2]);
            }
            finally
            {
                backend.SetValue(areas, areasBackend);
            }
        }
    }
}
