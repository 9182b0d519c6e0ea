using System;
using System.Globalization;
using System.Text;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    public partial class Layer
    {
        /// <summary>
        /// The stored form of a formula (columns written [id], see Parser.UncodeColumns) with each
        /// column given by its current code (A, B, ... AA); a column no longer in the layer keeps
        /// its [id]. Text that does not scan is returned as it is.
        /// </summary>
        public string ResolveFormulaColumns(string formula)
        {
            if (string.IsNullOrEmpty(formula))
                return formula;
            StringBuilder sb = new StringBuilder(formula);
            try
            {
                Scanner scanner = new Scanner(formula);
                int shift = 0;
                for (Token t = scanner.Scan(); t.kind != Scanner.EOF; t = scanner.Scan())
                {
                    if (t.kind != Scanner.ColumnId)
                        continue;
                    int id = int.Parse(t.val.Substring(1, t.val.Length - 2), CultureInfo.InvariantCulture);
                    for (int i = 0; i < ColumnCount; i++)
                    {
                        if (GetColumn(i).ColumnID != id)
                            continue;
                        string code = Tools.ColumnIndexToCode(i);
                        sb.Remove(t.pos + shift, t.val.Length);
                        sb.Insert(t.pos + shift, code);
                        shift += code.Length - t.val.Length;
                        break;
                    }
                }
            }
            catch (ParseException)
            {
                return formula;
            }
            return sb.ToString();
        }
    }
}
