/*
 * Carries the editable properties of a layer table column in one mutable value type: kind and
 * flags, number formatting, colours and font, an optional formula, and link settings that tie it
 * to a column of another layer. CreateDefault fills it in for a new numeric value column, taking
 * the title from the string table and the colours and font from the application's report settings
 * for the layer table. ToString returns Name.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// As a struct it is copied on assignment, so a changed copy has to be written back; Column,
    /// LinkSourceColumn, LinkSourceLayer and TableFont are references and stay shared between
    /// copies.
    /// </summary>
    internal struct LayerColumnDescription
    {
        public string Name;
        public LayerColumnType Type;
        public bool IsIdColumn;
        public bool IsOwnerColumn;
        public bool MultiLine;
        public bool IsLocked;
        public bool IsNumeric;
        public bool ShowSeparator;
        public ColumnDisplayStyle DisplayStyle;
        public ColumnCalculationMode CalculationMode;
        public string Formula;
        public int DecimalPlaces;
        public int Length;
        public Color Textcolor;
        public Color Backcolor;
        public Color PositiveBarColor;
        public Color NegativeBarColor;
        public Font TableFont;
        public string Prefix;
        public string Suffix;
        public Column Column;

        public bool Indexed;
        //Linked-Felder:
        public bool Linked;
        public ColumnAggregationMode LinkAggregationMode;
        public string LinkPivotFormula;
        public Column LinkSourceColumn;
        public Layer LinkSourceLayer;
        public bool IsHyperLink;

        /// <summary>
        /// Erzeugt ein LayerColumnDescription-Struct mit Standard-Werten
        /// </summary>
        public static LayerColumnDescription CreateDefault()
        {
            // Every field is assigned below; a field added to the struct but not set here keeps
            // its zero or null value.
            LayerColumnDescription lcd = new LayerColumnDescription();
            lcd.Name = GuiManager.StringTable.Get("str_DefNewColumnTitle");
            lcd.Type = LayerColumnType.Values;
            lcd.IsIdColumn = false;
            lcd.IsOwnerColumn = false;
            lcd.MultiLine = false;
            lcd.IsLocked = false;
            lcd.IsNumeric = true;
            lcd.ShowSeparator = true;
            lcd.DisplayStyle = ColumnDisplayStyle.Absolute;
            lcd.CalculationMode = ColumnCalculationMode.Mathematical;
            lcd.Formula = "";
            lcd.DecimalPlaces = 2;
            lcd.Length = 0;
            // The report settings are fetched three times, once each for the back colour, the text
            // colour and the font.
            lcd.Backcolor = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().LayerTable.BackColor;
            lcd.Textcolor = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().LayerTable.ForeColor;
            lcd.PositiveBarColor = Color.Green;
            lcd.NegativeBarColor = Color.Red;
            lcd.TableFont = GuiComponentAccessor.Instance.RegioApplication.Settings.GetReportSettings().LayerTable.ToFont();
            lcd.Prefix = "";
            lcd.Suffix = "";
            lcd.Column = null;

            lcd.Indexed = false;
            lcd.Linked = false;
            lcd.LinkAggregationMode = ColumnAggregationMode.Sum;
            lcd.LinkPivotFormula = "";
            lcd.LinkSourceColumn = null;
            lcd.LinkSourceLayer = null;
            lcd.IsHyperLink = false;

            return lcd;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
