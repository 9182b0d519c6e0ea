using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The resources the main window reads while it starts: the string table with its
    /// placeholders, and the pipette cursor GuiManager.Initialize builds first.
    /// </summary>
    public class ResourceTests
    {
        private static readonly Assembly GuiAssembly = typeof(SymeLor.GeoMarketing.Gui.IntrinsicMenuController).Assembly;

        [Fact]
        public void StringTable_FormatsTheArgumentsItsCallersPass()
        {
            SymeLor.GeoMarketing.Shared.StringTable table = new SymeLor.GeoMarketing.Shared.StringTable("SymeLor.GeoMarketing.Gui.GuiStrings", GuiAssembly);
            Assert.Contains("a.rgp", table.Get("Msg_CannotOpenProject", "a.rgp"));
            // a file dialog filter read from the table must be "text|pattern" pairs, or the dialog refuses it
            using (OpenFileDialog dialog = new OpenFileDialog())
                foreach (string key in new[] { "DlgFilter_NewRegioProjects", "FileFilterDefault", "FileFilterExcel", "MapBookmarkExportFilter", "SaveErrorsFileFilter", "SaveErrorsFileFilterWithoutOldExcel" })
                    dialog.Filter = table.Get(key, "x");
        }

        [Fact]
        public void PipetteCursor_IsACursor()
        {
            ResourceManager rm = new ResourceManager("SymeLor.GeoMarketing.Gui.Properties.Resources", GuiAssembly);
            using (Cursor cursor = new Cursor(new MemoryStream((byte[])rm.GetObject("Cursor_Pipette"))))
                Assert.Equal(32, cursor.Size.Width);
        }
    }
}
