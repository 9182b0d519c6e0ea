using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>
    /// The program as Main starts it (RegioApplication: settings, Backend, plug-ins, Gui) on a
    /// temporary user directory, with the plug-ins (EditorApi, DataApi, DistrictApi and this
    /// assembly, which holds a test plug-in) in a plug-in folder named by the configuration file,
    /// as the start places them, and the skin and QuickStart files the Gui loads. The Gui starts once in a process: every test that needs the
    /// started program shares this one.
    /// </summary>
    public class StartedProgram : IDisposable
    {
        readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "program-" + Guid.NewGuid().ToString("N"));
        public readonly RegioApplication App;
        /// <summary>How often the start showed the plug-ins' load errors (the user closes the dialog).</summary>
        public readonly int PluginErrorDialogs;
        // Closes the unexpected-error dialogs met outside ModalDialogs' calls, so no test waits on one.
        readonly Timer _errorDialogs = ModalDialogs.WatchErrors();

        public StartedProgram()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            string plugins = Path.Combine(Dir, "plugins");
            Directory.CreateDirectory(plugins);
            foreach (string name in new[] { "SymeLor.GeoMarketing.EditorApi", "SymeLor.GeoMarketing.DataApi", "SymeLor.GeoMarketing.DistrictApi" })
            {
                string dll = Assembly.Load(name).Location;
                File.Copy(dll, Path.Combine(plugins, Path.GetFileName(dll)));
            }
            File.Copy(typeof(StartedProgram).Assembly.Location, Path.Combine(plugins, "TestPlugin.dll"));
            // All are taken relative to the program folder, which is the test runner's here.
            string bin = Path.GetDirectoryName(typeof(StartedProgram).Assembly.Location);
            string config = Path.Combine(Dir, "app.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"PluginDirectory\" value=\"" + Relative(plugins) + "\"/>"
                + "<add key=\"SkinLibrary\" value=\"" + Relative(Path.Combine(bin, "SymeLor.GeoMarketing.Skin.dll")) + "\"/>"
                + "<add key=\"QuickStartAssembly\" value=\"" + Relative(Path.Combine(bin, "SymeLor.GeoMarketing.QuickStart.dll")) + "\"/></appSettings></configuration>");
            Assert.True(AppConfig.Load(config));
            RegioApplication app = null;
            PluginErrorDialogs = ModalDialogs.Close("frmPluginLoadErrors", () => app = new RegioApplication());
            App = app;
        }

        /// <summary>
        /// Closes the project and opens a new one as the FileNewProject tool does, its default map
        /// shown: the state the program starts in, which a test that changes it leaves behind.
        /// </summary>
        public void NewProject()
        {
            ModalDialogs.Answer(() =>
            {
                if (App.Project != null)
                    Assert.True(App.CloseProject());
                object gm = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
                gm.GetType().GetMethod("Handle_Toolbar_Click", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(gm, new object[] { "FileNewProject", new object[0] });
            }, new Dictionary<string, Action<Form>>());
        }

        static string Relative(string path)
        {
            return Uri.UnescapeDataString(new Uri(Application.StartupPath + "/").MakeRelativeUri(new Uri(path)).ToString());
        }

        public void Dispose()
        {
            App.Quit();
            _errorDialogs.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
            // the error dialogs that no test's call claimed fail the run
            ModalDialogs.FailOnErrors(0);
        }
    }

    [CollectionDefinition("Started program")]
    public class StartedProgramCollection : ICollectionFixture<StartedProgram>
    {
    }
}
