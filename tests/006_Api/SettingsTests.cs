using System;
using System.Linq;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Api
{
    public class SettingsTests
    {
        [Fact]
        public void CopyWithCheck_CarriesTheEditedOptionsOver()
        {
            Settings edited = new Settings(null);
            Settings current = new Settings(null);
            edited.SnapOnGrid = !current.SnapOnGrid;
            edited.LayoutSnapSize = current.LayoutSnapSize + 100;
            edited.TerritoryLayerNames_de = new string[] { "Gebiete", "Bezirke" };

            edited.CopyWithCheck(current);

            Assert.Equal(edited.SnapOnGrid, current.SnapOnGrid);
            Assert.Equal(edited.LayoutSnapSize, current.LayoutSnapSize);
            Assert.Equal(new string[] { "Gebiete", "Bezirke" }, current.TerritoryLayerNames_de);
        }

        // J3/J4, J66/J70: the default folders take their names: the project (the Open and Save As dialogs), import and
        // export folders in the program's folder of the user's documents, the template and background map folders in its
        // common folder, the palette folder in its user folder and the plug-in folder beside the program.
        [Fact]
        public void DefaultFolders_ByDefault_TakeTheirNames()
        {
            Settings settings = new Settings(null);
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/" + AppConfig.ApplicationName + "/";
            string[] expected = { documents + "Project/", documents + "Import & Convert/", documents + "Export & Print/",
                RegioApplication.CommonDirectory + "Templates/", RegioApplication.CommonDirectory + "Backgrounds/",
                RegioApplication.UserDirectory + "Palettes/", Application.StartupPath + "/Plugins" };
            string[] folders = { settings.ProjectPath, settings.ImportPath, settings.ExportPath, settings.TemplatePath,
                settings.BackgroundMapsPath, ApiTools.GetDefaultPaletteDirectory(), ApiTools.GetDefaultPluginDirectory() };
            Assert.Equal(expected.Select(f => f.Replace('\\', '/')), folders.Select(f => f.Replace('\\', '/')));
        }
    }
}
