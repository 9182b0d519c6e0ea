/*
 * Creates layouts that are saved and closed again, then removes one either through
 * Project.DeleteResource or through the Gui manager's delete with its confirmation dialog
 * answered, and checks that the layout key no longer exists. Each test works in its own new
 * project, which Dispose closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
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

        /// <summary>
        /// Saving before CloseResource leaves the layout in the project but not loaded, the state
        /// the explorer's delete has to cope with.
        /// </summary>
        Layout ClosedLayout(string name)
        {
            Layout layout = _project.NewLayout(name, null, new Size(21000, 29700), false);
            _project.LoadResource(layout);
            layout.Save();
            _project.CloseResource(layout);
            return layout;
        }

        [Fact]
        public void DeleteResource_RemovesANewLayout()
        {
            Layout layout = ClosedLayout("Gone");
            string key = layout.Key;
            _project.DeleteResource(layout);
            Assert.False(_project.Layouts.Exist(key));
        }

        // The explorer's delete (OK in its dialog) reads the layers of every layout, closed ones too.
        [Fact]
        public void DeleteInTheProjectExplorer_DeletesAClosedLayoutBesideAnotherClosedOne()
        {
            string key = ClosedLayout("Gone").Key;
            // A second closed layout gives the delete another unloaded layout to read.
            ClosedLayout("Kept");
            // The Gui manager instance is reached by reflection through its static Instance
            // property.
            object gm = typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.GuiManager", true).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
            // ModalDialogs.Answer runs the delete with the layout's key and answers the pre-delete
            // dialog by clicking its OK button.
            ModalDialogs.Answer(() => gm.GetType().GetMethod("mcDeleteResources", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(gm, new object[] { new[] { key } }),
                new Dictionary<string, Action<Form>> { { "frmPreDeleteResources", form => ((Button)form.Controls.Find("btnOK", true)[0]).PerformClick() } });
            Assert.False(_project.Layouts.Exist(key));
        }
    }
}
