using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    /// <summary>
    /// A RegioApplication started by its own constructor on a temporary user directory. The
    /// constructor loads the settings, the Backend by name and the plug-ins, then the Gui; the
    /// Gui's GuiManager is not in 005's build yet, so the start stops at Gui.Initialize and the
    /// application goes on with everything built before it (as the program has it then).
    /// </summary>
    public class StartedApplication : IDisposable
    {
        readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "api006-" + Guid.NewGuid().ToString("N"));
        public readonly RegioApplication App;

        public StartedApplication()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            // A plug-in folder (taken relative to the program folder) with this assembly, which
            // holds a plug-in, named by the configuration file as the program reads it.
            string plugins = Path.Combine(Dir, "plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(typeof(StartedApplication).Assembly.Location, Path.Combine(plugins, "TestPlugin.dll"));
            string relative = Uri.UnescapeDataString(new Uri(System.Windows.Forms.Application.StartupPath + "/").MakeRelativeUri(new Uri(plugins)).ToString());
            string config = Path.Combine(Dir, "app.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"PluginDirectory\" value=\"" + relative + "\"/></appSettings></configuration>");
            Assert.True(AppConfig.Load(config));
            App = (RegioApplication)FormatterServices.GetUninitializedObject(typeof(RegioApplication));
            try
            {
                typeof(RegioApplication).GetConstructor(Type.EmptyTypes).Invoke(App, null);
            }
            catch (TargetInvocationException e)
            {
                Assert.IsType<NullReferenceException>(e.InnerException);
                Assert.Null(App.Gui.MdiParent);
            }
        }

        public void Dispose()
        {
            Assert.True(App.Quit());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>One started application for the tests that need it, run one after the other.</summary>
    [CollectionDefinition("Started application")]
    public class StartedApplicationCollection : ICollectionFixture<StartedApplication>
    {
    }

    [Collection("Started application")]
    public class RegioApplicationTests
    {
        readonly StartedApplication _started;
        readonly RegioApplication _app;

        public RegioApplicationTests(StartedApplication started)
        {
            _started = started;
            _app = started.App;
        }

        [Fact]
        public void NewProject_CreatesTheFileThroughTheBackend_AndRaisesLoadedThenClosed()
        {
            Assert.StartsWith(_started.Dir, RegioApplication.UserDirectory);
            List<string> raised = new List<string>();
            DefaultHandler loaded = () => raised.Add("loaded " + _app.IsProjectOpen);
            DefaultHandler closed = () => raised.Add("closed " + _app.IsProjectOpen);
            _app.ProjectLoaded += loaded;
            _app.ProjectClosed += closed;
            try
            {
                string file = Path.Combine(_started.Dir, "new.rgx");
                Project project = _app.NewProject(file);
                Assert.Same(project, _app.Project);
                Assert.True(File.Exists(file));
                Assert.True(_app.CloseProject());
                Assert.Null(_app.Project);
            }
            finally
            {
                _app.ProjectLoaded -= loaded;
                _app.ProjectClosed -= closed;
            }
            Assert.Equal(new[] { "loaded True", "closed False" }, raised);
        }

        [Fact]
        public void PluginManager_HandsTheGuiCallsToThePluginsOfThePluginFolder_AndRecordsTheirFailures()
        {
            Assert.True(_app.IsPluginLoaded(FailingPlugin.Guid));
            _app.PluginManager.GuiInitialized();
            PluginCallError error = Assert.Single(_app.PluginLoadErrors);
            Assert.Equal("Failing plug-in", error.PluginName);
            Assert.Equal("GuiInitialized", error.MethodName);
            Assert.Equal("not ready", error.Description);
        }

        [Fact]
        public void ProjectCalls_TurnBackendFailuresIntoApiExceptionsWithTheirReason()
        {
            RegioApplicationException e = Assert.Throws<RegioApplicationException>(() => _app.NewProject(Path.Combine(_started.Dir, "missing", "new.rgx")));
            Assert.Equal(ExceptionReason.BadProjectFileFormat, e.Reason);
            Assert.Equal(ProjectFileExceptionReason.ProjectFileCannotLock, Assert.IsType<ProjectFileException>(e.InnerException).Reason);
            Assert.False(_app.IsProjectOpen);

            // Opening is told to the Gui, which shows the reason; the caller gets no project.
            string damaged = Path.Combine(_started.Dir, "damaged.rgx");
            File.WriteAllText(damaged, "no project");
            Assert.Null(_app.OpenProject(damaged));
            Assert.False(_app.IsProjectOpen);
        }
    }

    /// <summary>A plug-in that fails when the Gui is initialized.</summary>
    public class FailingPlugin : IRegioPlugin
    {
        public static readonly Guid Guid = new Guid("6f0c1d2e-3a4b-4c5d-8e9f-0a1b2c3d4e5f");
        public void SetApplication(RegioApplication app) { }
        public void Dispose() { }
        public Guid GetGuid() { return Guid; }
        public string GetName() { return "Failing plug-in"; }
        public void GuiInitialized() { throw new InvalidOperationException("not ready"); }
        public void SetDefaultWorkspace() { }
        public IDockableControl CreateDockableControl(string key) { return null; }
        public void DockableControlClosed(string key) { }
    }
}
