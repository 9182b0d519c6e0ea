/*
 * A combo-box item that pairs a layer's column key with a font, and whose ToString gives the text
 * the list displays.
 */
namespace SymeLor.GeoMarketing.Gui.Properties {
	internal  class LabelColumnsComboBoxEntry {
		private SymeLor.GeoMarketing.Api.Layer _layer;
		private string _columnKey="";
		private SymeLor.GeoMarketing.Api.RgFont _font;
		public LabelColumnsComboBoxEntry(SymeLor.GeoMarketing.Api.Layer layer, string columnKey, SymeLor.GeoMarketing.Api.RgFont font ){
			_layer=layer;
			_columnKey=columnKey;
			_font=font;
		}
		public string ColumnKey{
			get{
				return _columnKey;
			}
		}
		public SymeLor.GeoMarketing.Api.RgFont Font{
			get{
				return _font;
			}
		}
		public override string ToString() {
			// A null layer marks the all-columns entry, so the column key is not looked up.
			if (_layer==null)
				return GuiStrings.str_AllColumns;
			// The key must exist in the layer's Columns.
			return _layer.Columns[_columnKey].Name;
		}
	}
}
