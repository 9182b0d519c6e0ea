/*
 * Builds a throwaway project in a fresh folder under the started program's directory, with a line
 * layer of three parallel streets, a geocoder over them and a layout map, then saves and closes
 * it. It then points the background-maps setting at that folder and refreshes the background tree;
 * Dispose restores the old path and refreshes again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using HouseNumberOrder = SymeLor.GeoMarketing.Backend.Geocoder.HouseNumberOrder;

namespace SymeLor.GeoMarketing.Tests
{
    /// <summary>
    /// The background map of a made-up town for the geocoding jobs: three streets of 12345 Musterstadt
    /// (Hauptstraße, Bahnhofstraße, Lindenweg; odd numbers 1-9 left, even 2-10 right) with their geocoder,
    /// in a map of a layout that has no LayoutKey. The started program's background-maps folder points at
    /// it until Dispose.
    /// </summary>
    public sealed class AddressTown : IDisposable
    {
        public static readonly string[] Streets = { "Hauptstraße", "Bahnhofstraße", "Lindenweg" };
        readonly StartedProgram _started;
        readonly string _backgroundMaps;

        public AddressTown(StartedProgram started)
        {
            _started = started;
            _backgroundMaps = started.App.Settings.BackgroundMapsPath;
            // A GUID folder keeps each instance's project apart from the others.
            string folder = Path.Combine(started.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IProject town = started.App.InternalApplication.CreateProject(Path.Combine(folder, "town.symelor"));
            ILayer streets = town.CreateLayer("Streets", LayerType.Line, town.GetProjectFolderTree(ProjectResourceType.Layer).Folder);
            // Street i runs vertically at x = 8000000 + 3000*i, from y 50000000 to 50002000; for i
            // = 2, x is 8006000. Its ID "S" + i matches the Id of the geocoder item below.
            for (int i = 0; i < Streets.Length; i++)
                streets.IDColumn[streets.InsertGeoObject(new UnboundGeoObject(new[] { new[] { new Point(8000000 + 3000 * i, 50000000), new Point(8000000 + 3000 * i, 50002000) } }, new Point(8000000 + 3000 * i, 50000000)))] = "S" + i;
            int matches, mismatches;
            town.CreateGeocoder("DE", new[] { streets }, null, "DE", Streets.Select((name, i) => new GeocoderSourceItem { Id = "S" + i, Name = name, CityCodeLeft = "1", CityCodeRight = "1",
                CityNameLeft = "Musterstadt", CityNameRight = "Musterstadt", PostcodeLeft = "12345", PostcodeRight = "12345", HouseNumberStructLeft = (byte)HouseNumberOrder.Odd, FromHouseNumberLeft = "1",
                ToHouseNumberLeft = "9", HouseNumberStructRight = (byte)HouseNumberOrder.Even, FromHouseNumberRight = "2", ToHouseNumberRight = "10" }), out matches, out mismatches);
            town.CreateLayout("Town", new Size(1000, 1000), town.GetProjectFolderTree(ProjectResourceType.Layout).Folder, 0, 0).AddMap(new RECTANGLE(0, 0, 1000, 1000), new[] { streets });
            town.Save();
            town.Close();
            // The setting is switched only after the project has been saved and closed.
            started.App.Settings.BackgroundMapsPath = folder;
            started.App.BackgroundProjectTree.Refresh();
        }

        public void Dispose()
        {
            _started.App.Settings.BackgroundMapsPath = _backgroundMaps;
            _started.App.BackgroundProjectTree.Refresh();
        }
    }
}
