using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The source preview of the import wizard (SourceWorker) as the importer reports a changed
    /// preview.
    /// </summary>
    [Collection("Started program")]
    public class ImportSourcePreviewTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Gui = typeof(SymeLor.GeoMarketing.Gui.GuiComponentAccessor).Assembly;
        // How often a control's layout is suspended (Mono's and .NET's name of the counter).
        static readonly FieldInfo SuspendCount = typeof(Control).GetField("layout_suspended", Any) ?? typeof(Control).GetField("layoutSuspendCount", Any);

        public ImportSourcePreviewTests(StartedProgram started)
        {
        }

        // The preview changes while no source is chosen (the importer drops its source): afterwards
        // the preview grid's layout is no longer suspended and its column headers are selectable.
        [Fact]
        public void SourcePreviewChanged_WithoutSource_LeavesTheGridLaidOutAndSelectable()
        {
            object handler = Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.DynamicImportHandler", true), true);
            using (Control worker = (Control)Activator.CreateInstance(Gui.GetType("SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard.SourceWorker", true), true))
            {
                worker.GetType().GetMethod("Initialize").Invoke(worker, new[] { handler });
                Assert.Null(handler.GetType().GetProperty("Source").GetValue(handler));
                worker.GetType().GetMethod("Handle_DataImporter_SourcePreviewChanged", Any).Invoke(worker, new object[] { null, EventArgs.Empty });

                DataGridView grid = (DataGridView)worker.GetType().GetField("dataGridView1", Any).GetValue(worker);
                Assert.Equal(0, Convert.ToInt32(SuspendCount.GetValue(grid)));
                Assert.True(grid.ColumnHeadersVisible);
                Assert.Equal(DataGridViewSelectionMode.ColumnHeaderSelect, grid.SelectionMode);
            }
            ((IDisposable)handler).Dispose();
        }
    }
}
