using System;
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

        // J3/J4: the Open and Save As dialogs start in the default project folder, "Project" in
        // the program's folder of the user's documents.
        [Fact]
        public void ProjectPath_ByDefault_IsTheProjectFolderOfTheProgramsDocuments()
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal(documents + "\\" + AppConfig.ApplicationName + "\\Project\\", new Settings(null).ProjectPath);
        }
    }
}
