/*
 * Pairs an import compare type with a localized label that a combo box shows through ToString;
 * Numeric gets its own label and every other value gets the text label.
 */
using System;

namespace SymeLor.GeoMarketing.QuickStart {
  internal class ImportCompareTypeComboBoxEntry {
    public ImportCompareType CompareType;
    public string Description = "";

    public ImportCompareTypeComboBoxEntry(ImportCompareType type) {
      CompareType = type;

      if (CompareType == ImportCompareType.Numeric)
        Description = QuickStartTools.GetLocalString("ComboBoxEntry_ImportCompareType_Numeric");
      else
        Description = QuickStartTools.GetLocalString("ComboBoxEntry_ImportCompareType_Text");
    }

    public override string ToString() {
      return Description;
    }
  }
}
