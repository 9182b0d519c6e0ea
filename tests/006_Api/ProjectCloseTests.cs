using System.IO;
using SymeLor.GeoMarketing.Api;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    [Collection("Started program")]
    public class ProjectCloseTests
    {
        readonly StartedProgram _started;

        public ProjectCloseTests(StartedProgram started)
        {
            _started = started;
        }

        // A virtual map left open (its layout changed, never stored) is reverted by the project's
        // close; the close ends without an error.
        [Fact]
        public void CloseProject_WithAnOpenVirtualMap_Closes()
        {
            RegioApplication app = _started.App;
            if (app.Project != null)
                Assert.True(app.CloseProject());
            Project project = app.NewProject(Path.Combine(_started.Dir, "virtual-map.rgx"));
            project.CreateVirtualMap();
            try
            {
                Assert.True(app.CloseProject());
                Assert.Null(app.Project);
            }
            finally
            {
                _started.NewProject();
            }
        }
    }
}
