using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The ranges files of the presentation dialogs' Save and Load ranges: what the program saves
    /// loads again, and a file holding other types is refused before they are made.
    /// </summary>
    [Collection("Started program")]
    public class RangeFileLoadTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        readonly StartedProgram _started;

        public RangeFileLoadTests(StartedProgram started)
        {
            _started = started;
        }

        /// <summary>A harmless type that no ranges file holds; counts the objects read from a file.</summary>
        [Serializable]
        public class Stranger
        {
            public static int Made;
            [OnDeserialized] void Read(StreamingContext context) { Made++; }
        }

        // Runs the control's toolbar handler and answers its file dialog with the path (and closes
        // the error dialog if one is expected).
        static void WithFile(object control, string handler, string path, bool error = false)
        {
            Dictionary<string, Action<Form>> answers = new Dictionary<string, Action<Form>>
            {
                { "DialogForm", f => { while (!ModalDialogs.Choose((FileDialog)f.GetType().GetField("owner", Any).GetValue(f), path)) Application.DoEvents(); } }
            };
            if (error)
                answers.Add("frmUnexpectedException", f => f.Close());
            // Mono's dialog opens in the folder it last showed, a former run's that is gone, and then takes no path: start it in the file's
            object grid = control.GetType().GetField("rangeGridControl1", Any).GetValue(control);
            foreach (string name in new[] { "loadRangesDialog", "saveRangesDialog" })
                ((FileDialog)grid.GetType().GetField(name, Any).GetValue(grid)).InitialDirectory = Path.GetDirectoryName(path);
            Assert.Equal(error ? 2 : 1, ModalDialogs.Answer(() => control.GetType().GetMethod(handler, Any).Invoke(control, new object[] { control, EventArgs.Empty }), answers));
        }

        // The legend's title (and font) saved with the ranges come back on load (the Rubini dialog put
        // its default texts over them); an object of another type in the file, where the legend
        // columns or the bounds mode are read, is not made (each such load made it).
        [Theory]
        [InlineData("SymbolPresentationControl", 6)]
        [InlineData("RubiniDistControl", 16)]
        [InlineData("DelaunayPresentationControl", 19)]
        public void SavedRangesFile_LoadsAgain_AndOtherTypesAreNotRead(string controlType, ushort rendererType)
        {
            MapLayer mapLayer = new PresentationInnerControlTests(_started).ShopsLayer(rendererType);
            object control = Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Presentations." + controlType, true), true);
            Assert.True((bool)control.GetType().GetMethod("Init", new[] { typeof(MapLayer), typeof(bool) }).Invoke(control, new object[] { mapLayer, false }));
            // the description is a struct: each change is put back into the control
            FieldInfo descField = control.GetType().GetField("_presentationDescription", Any);
            Func<string, object> get = name => { object d = descField.GetValue(control); return d.GetType().GetField(name).GetValue(d); };
            Action<string, object> set = (name, value) => { object d = descField.GetValue(control); d.GetType().GetField(name).SetValue(d, value); descField.SetValue(control, d); };
            string file = Path.Combine(_started.Dir, "ranges-" + Guid.NewGuid().ToString("N") + ".ranges");

            // saved with the title and its font, loaded after both were changed
            set("UseDefaultLegendText", false);
            set("LegendTitle", "Saved title");
            bool font = descField.FieldType.GetField("LegendTitleFont") != null;
            if (font)
                set("LegendTitleFont", new RgFont(new System.Drawing.Font("Arial", 17)));
            WithFile(control, "handle_toolbar_SaveRangesClicked", file);
            set("LegendTitle", "Changed");
            if (font)
                set("LegendTitleFont", new RgFont(new System.Drawing.Font("Arial", 9)));
            WithFile(control, "handle_toolbar_LoadRangesClicked", file);
            Assert.Equal("Saved title", get("LegendTitle"));
            if (font)
                Assert.Equal(17f, ((RgFont)get("LegendTitleFont")).Size);

            // a stranger where the legend columns are, and one where the bounds mode is
            using (FileStream fs = File.Create(file))
            {
                new BinaryFormatter().Serialize(fs, get("RangeBoundsMode"));
                new BinaryFormatter().Serialize(fs, get("Ranges"));
                new BinaryFormatter().Serialize(fs, new Stranger());
            }
            Stranger.Made = 0;
            WithFile(control, "handle_toolbar_LoadRangesClicked", file);
            Assert.Equal(0, Stranger.Made);

            using (FileStream fs = File.Create(file))
                new BinaryFormatter().Serialize(fs, new Stranger());
            WithFile(control, "handle_toolbar_LoadRangesClicked", file, error: true);
            Assert.Equal(0, Stranger.Made);
        }
    }
}
