using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// What the column properties dialog (frmColumnProperties) hands back: each property of the
    /// column, and for each a Touched flag telling whether the user changed it, so that a
    /// dialog opened for several columns changes only what was edited. The Link values describe
    /// the source column a linked column takes its values from.
    /// </summary>
    internal class ColumnPropertiesDialogResult
    {
        public string Title { get; set; }
        public bool TitleTouched { get; set; }

        public LayerColumnType ColumnType { get; set; }
        public bool ColumnTypeTouched { get; set; }

        public int Length { get; set; }
        public bool LengthTouched { get; set; }

        public int DecimalPlaces { get; set; }
        public bool DecimalPlacesTouched { get; set; }

        public bool ShowSeparator { get; set; }
        public bool ShowSeparatorTouched { get; set; }

        public bool MultiLine { get; set; }
        public bool MultiLineTouched { get; set; }

        public string Prefix { get; set; }
        public bool PrefixTouched { get; set; }

        public string Suffix { get; set; }
        public bool SuffixTouched { get; set; }

        public Color Backcolor { get; set; }
        public bool BackcolorTouched { get; set; }

        public Color Textcolor { get; set; }
        public bool TextcolorTouched { get; set; }

        public Font ColumnFont { get; set; }
        public bool ColumnFontTouched { get; set; }

        public bool HyperLink { get; set; }
        public bool HyperLinkTouched { get; set; }

        public ColumnCalculationMode CalculationMode { get; set; }
        public bool CalculationModeTouched { get; set; }

        public string Formula { get; set; }

        public ColumnDisplayStyle DisplayStyle { get; set; }
        public bool DisplayStyleTouched { get; set; }

        public Color NegativeBarColor { get; set; }
        public bool NegativeBarColorTouched { get; set; }

        public Color PositiveBarColor { get; set; }
        public bool PositiveBarColorTouched { get; set; }

        public bool Indexed { get; set; }
        public bool IndexedTouched { get; set; }

        public bool IsLocked { get; set; }
        public bool IsLockedTouched { get; set; }

        public bool LinkTouched { get; set; }
        public ColumnCalculationMode LinkColumnCalculationMode { get; set; }
        public Layer LinkSourceLayer { get; set; }
        public string LinkSourceColumnKey { get; set; }
        public string LinkMatchColFromKey { get; set; }
        public string LinkMatchColToKey { get; set; }
        public string LinkPivotFormula { get; set; }
        public RelationType LinkRelationType { get; set; }
    }
}
