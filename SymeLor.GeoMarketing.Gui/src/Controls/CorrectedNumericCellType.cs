using System.Globalization;
using FarPoint.Win.Spread.CellType;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// Celltype that solves some Problems of the Farpoint Numeric Cell
    /// </summary>
    class CorrectedNumericCellType : TextCellType
    {
        /// <summary>
        /// checks if Value fits int type
        /// Note: base-celltype provides no such checking
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsValid(object value)
        {
            // A null value is accepted as an empty cell; any non-string value is rejected.
            if (value is string)
            {
                int targetInt;
                // Parsing uses the current culture with NumberStyles.Number, so group separators
                // and a fraction of zeros are accepted. With a culture using "," for groups,
                // "1,234" gives 1234 and "1.5" fails. Values outside the int range also make
                // TryParse fail.
                bool ret = int.TryParse((string)value, NumberStyles.Number, CultureInfo.CurrentCulture.NumberFormat, out targetInt);
                if (ret == false)
                    return false;
                return (int.MinValue <= targetInt) && (int.MaxValue >= targetInt);
            }
            else if (value == null)
                return true;
            return false;
        }

        public override void SetEditorValue(object value)
        {
            // the value must be set as string
            base.SetEditorValue(value != null ? value.ToString() : null);
        }
    }
}
