using System.Drawing;
using Infragistics.Win.UltraWinToolbars;


namespace SymeLor.GeoMarketing.Gui
{
    internal class GuiConstants
    {
        // hier landen Konstanten, für die es begründende Gründe gibt, sie im Code festzulegen,
        // die also später nicht mit in Settings (XML-Datei) landen werden
        public static Font DefaultTableFont = new Font("Arial", 9);
        public static Font AllUnicodeDialogFont = new Font("Arial Unicode MS", 9.25f);
        /// <summary>
        /// The editor needs a monospaced font so that the distance table columns line up.
        /// </summary>
        public static Font FixedWidthFont = new Font("Courier New", 9.25f);       // nötig für Distanztabellen-Editor
        /// <summary>
        /// Whoever puts layer templates on the clipboard and whoever reads them must use this exact
        /// string as the clipboard format name.
        /// </summary>
        public static string ClipboardFormat_LayerTemplate = "ClpFmt_LayerTemplate";
        /// <summary>
        /// The style is set as a raw enum value, so its meaning depends on the numbering of the
        /// toolbar library's enum.
        /// </summary>
        public static ToolbarStyle ContextMenuStyle = (ToolbarStyle)9;
    }
}
