/*
 * Runs the CopyData installer custom action against a fresh temporary folder tree, with its flags
 * and quoted paths set in an InstallContext. The first test runs Install and Commit with one
 * Hashtable state and checks which files were copied, which existing file was kept and which
 * UserDef.config paths were filled in. It then sets the remove flags and runs Uninstall with that
 * same state. The second test copies into target folders that do not exist yet.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using SymeLor.GeoMarketing.CACopyData;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.CACopyData
{
    /// <summary>
    /// Runs the custom action as the setup does: the parameters as the installer hands them on
    /// (paths in quotes), Install and Commit with one saved state, then Uninstall with that state.
    /// </summary>
    public class CopyDataTests
    {
        [Fact]
        public void Install_CopiesSelectedDataAndSetsUserDefPaths_UninstallRemovesWhatItCopied()
        {
            // A random folder name keeps runs apart, and everything the test creates lives under
            // it so the final delete clears it.
            string dir = Path.Combine(Path.GetTempPath(), "cacopydata-" + Path.GetRandomFileName());
            string src = Path.Combine(dir, "src");
            // The source layout the action reads under source_path. The nested Germany folder
            // checks that subfolders of Templates are copied with their path.
            Write(Path.Combine(src, "Templates", "Germany", "plz.lay"), "layer");
            Write(Path.Combine(src, "Templates", "top.lay"), "top");
            Write(Path.Combine(src, "BackgroundMaps", "bg.map"), "map");
            Write(Path.Combine(src, "Data", "market.dat"), "new");
            Write(Path.Combine(src, "Projects", "p.rgx"), "project");
            Write(Path.Combine(src, "Plugins", "plug.dll"), "plugin");
            // A market data file already sits at the target with other content. After Install it
            // must still read "kept", and DataFilesCopied must stay empty.
            Write(Path.Combine(dir, "data", "market.dat"), "kept");
            Directory.CreateDirectory(Path.Combine(dir, "bg"));
            Directory.CreateDirectory(Path.Combine(dir, "prog", "plugins"));
            // All five settings start empty. Install is expected to set TemplatePath to the layers
            // folder and ImportPath to the data folder.
            Write(Path.Combine(dir, "prog", "UserDef.config"), "<configuration><Settings>" +
                "<Setting key=\"TemplatePath\" value=\"\" /><Setting key=\"BackgroundMapsPath\" value=\"\" />" +
                "<Setting key=\"ProjectPath\" value=\"\" /><Setting key=\"ExportPath\" value=\"\" />" +
                "<Setting key=\"ImportPath\" value=\"\" /></Settings></configuration>");

            CopyData action = new CopyData();
            action.Context = new InstallContext();
            foreach (string key in new[] { "copy_layers", "copy_data", "copy_projects", "copy_background", "fastoem" })
                action.Context.Parameters[key] = "1";
            // Each path reaches the action wrapped in double quotes.
            foreach (string[] p in new[] { new[] { "source_path", "src" }, new[] { "layer_path", "layers" }, new[] { "marketdata_path", "data" },
                new[] { "project_path", "projects" }, new[] { "background_path", "bg" }, new[] { "export_path", "export" }, new[] { "program_path", "prog" } })
                action.Context.Parameters[p[0]] = "\"" + Path.Combine(dir, p[1]) + "\"";
            // The same table goes to Install, Commit and later Uninstall, and Uninstall works from
            // what Install recorded in it.
            Hashtable state = new Hashtable();
            action.Install(state);
            action.Commit(state);

            Assert.Equal("layer", File.ReadAllText(Path.Combine(dir, "layers", "Germany", "plz.lay")));
            Assert.Equal("top", File.ReadAllText(Path.Combine(dir, "layers", "top.lay")));
            Assert.Equal("map", File.ReadAllText(Path.Combine(dir, "bg", "bg.map")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "data", "market.dat")));
            Assert.Equal("project", File.ReadAllText(Path.Combine(dir, "projects", "p.rgx")));
            Assert.Equal("plugin", File.ReadAllText(Path.Combine(dir, "prog", "plugins", "plug.dll")));
            // This pins only the number of entries recorded under LayersCopied, not which ones
            // they are.
            Assert.Equal(3, ((string[])state["LayersCopied"]).Length);
            Assert.Empty((string[])state["DataFilesCopied"]);
            string config = File.ReadAllText(Path.Combine(dir, "prog", "UserDef.config"));
            Assert.Contains("key=\"TemplatePath\" value=\"" + Path.Combine(dir, "layers"), config);
            Assert.Contains("key=\"ImportPath\" value=\"" + Path.Combine(dir, "data"), config);

            // The remove flags go on the same context only now, just before Uninstall.
            foreach (string key in new[] { "remove_layers", "remove_data", "remove_projects" })
                action.Context.Parameters[key] = "1";
            action.Uninstall(state);
            // the file that was there before stays; the copied ones, the user config and the created folders go
            Assert.Equal(new[] { Path.Combine(dir, "data", "market.dat") }, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.StartsWith(src)));
            Assert.False(Directory.Exists(Path.Combine(dir, "layers", "Germany")) || Directory.Exists(Path.Combine(dir, "projects")));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A fresh install, where the background maps folder is not there yet: the layers and the background maps are copied
        /// (it checked that the target, not the source, of the background maps exists, and so copied neither).
        /// </summary>
        [Fact]
        public void Install_IntoNewFolders_CopiesLayersAndBackgroundMaps()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cacopydata-" + Path.GetRandomFileName());
            Write(Path.Combine(dir, "src", "Templates", "top.lay"), "top");
            Write(Path.Combine(dir, "src", "BackgroundMaps", "Europe", "bg.map"), "map");
            CopyData action = new CopyData();
            action.Context = new InstallContext();
            // Only the flags and paths this case needs are set. The bg folder is not created
            // beforehand, and the Europe subfolder checks that nested background maps arrive.
            foreach (string key in new[] { "copy_layers", "copy_background", "fastoem" })
                action.Context.Parameters[key] = "1";
            foreach (string[] p in new[] { new[] { "source_path", "src" }, new[] { "layer_path", "layers" }, new[] { "background_path", "bg" } })
                action.Context.Parameters[p[0]] = "\"" + Path.Combine(dir, p[1]) + "\"";
            Hashtable state = new Hashtable();
            action.Install(state);
            action.Commit(state);

            Assert.Equal("top", File.ReadAllText(Path.Combine(dir, "layers", "top.lay")));
            Assert.Equal("map", File.ReadAllText(Path.Combine(dir, "bg", "Europe", "bg.map")));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Creates the parent folders first, because File.WriteAllText does not create them.
        /// </summary>
        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
