/*
 * Wraps a ColumnValueType so it can be listed in a combo box, where ToString shows a localized
 * description for Categories and Values.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;

namespace SymeLor.GeoMarketing.QuickStart {
  internal class ColumnValueTypeComboEntry {
    public ColumnValueType ValueType;
    public string Description = "";

    public ColumnValueTypeComboEntry(ColumnValueType type) {
      ValueType = type;

      // Any other value type keeps the empty Description, so it appears as a blank combo entry.
      if (ValueType == ColumnValueType.Categories)
        Description = QuickStartTools.GetLocalString("frmLayerPresentation_ColumnValueType_Categories");
      else if (ValueType == ColumnValueType.Values)
        Description = QuickStartTools.GetLocalString("frmLayerPresentation_ColumnValueType_Values");
    }

    public override string ToString() {
      return Description;
    }
  }


}
