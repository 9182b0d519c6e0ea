using System;
using System.Drawing;
using System.IO;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// Removing a layout (J26/J29) through the Api, as the Gui's explorer does.
    /// </summary>
    [Collection("Started program")]
    public class LayoutDeleteTests : IDisposable
    {
        readonly RegioApplication _app;
        readonly Project _project;

        public LayoutDeleteTests(StartedProgram started)
        {
            _app = started.App;
            _project = _app.NewProject(Path.Combine(started.Dir, Guid.NewGuid().ToString("N") + ".rgx"));
        }

        public void Dispose()
        {
            _app.CloseProject();
        }

        [Fact]
        public void DeleteResource_RemovesANewLayout()
        {
            Layout layout = _project.NewLayout("Gone", null, new Size(21000, 29700), false);
            string key = layout.Key;
            _project.LoadResource(layout);
            layout.Save();
            _project.CloseResource(layout);
            _project.DeleteResource(layout);
            Assert.False(_project.Layouts.Exist(key));
        }
    }
}
