/*
 * Checks, against the program started once for the whole collection, the order in which handlers
 * and column deletion run. Each test opens a new project in its own file in that program's folder.
 * Dispose unhooks the handler and closes the project, so later tests start without either.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Api;
using Xunit;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// BeforeDeleteColumns, as the growth options report uses it to keep its column: raised before
    /// Layer.DeleteColumns removes anything, and a cancel keeps every given column.
    /// </summary>
    [Collection("Started program")]
    public class BeforeDeleteColumnsTests : IDisposable
    {
        readonly RegioApplication _app;
        readonly Project _project;
        BeforeDeleteColumnsHandler _handler;

        public BeforeDeleteColumnsTests(StartedProgram started)
        {
            _app = started.App;
            // Guid format "N" gives 32 hex digits, so each test gets a fresh project file name.
            _project = _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            // The application is shared, so a handler left attached would still run in later
            // tests.
            _app.BeforeDeleteColumns -= _handler;
            _app.CloseProject();
        }

        [Fact]
        public void DeleteColumns_AsksTheHandlersFirst_AndACancelKeepsAllTheColumns()
        {
            Layer layer = _project.NewLayer("Areas", LayerType.Polygon, null);
            _project.LoadResource(layer);
            Column remax = layer.InsertColumn("Remax", LayerColumnType.FloatingPoint, -1, 0);
            Column growth = layer.InsertColumn("Growth", LayerColumnType.FloatingPoint, -1, 0);
            List<string> seen = new List<string>();
            bool refuse = true;
            _handler = (columns, cea) =>
            {
                foreach (Column column in columns)
                    seen.Add(column.Name + (layer.Columns.GetFirstColumnWithName(column.Name) != null ? " present" : " gone"));
                cea.Cancel = refuse;
            };
            _app.BeforeDeleteColumns += _handler;

            layer.DeleteColumns(remax, growth);
            Assert.Equal(new[] { "Remax present", "Growth present" }, seen);
            Assert.NotNull(layer.Columns.GetFirstColumnWithName("Remax"));
            Assert.NotNull(layer.Columns.GetFirstColumnWithName("Growth"));

            refuse = false;
            layer.DeleteColumns(growth);
            // Index 2 is the only entry from this call, which passed Growth alone. Remax stays
            // because it was not passed.
            Assert.Equal("Growth present", seen[2]);
            Assert.Null(layer.Columns.GetFirstColumnWithName("Growth"));
            Assert.NotNull(layer.Columns.GetFirstColumnWithName("Remax"));
        }
    }
}
