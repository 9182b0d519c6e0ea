using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// One formula brick in frmSetFormula's list: its name and description (the item's text and
    /// sub item), the composite format pattern the arguments are put into, and the type and name
    /// of each argument slot. A brick with a variable argument count gets all its arguments,
    /// joined by ", ", as the single format argument {0}.
    /// </summary>
    internal class FormulaItem : ListViewItem
    {
        public FormulaBricks Type;
        public string Formula = "";
        public FormulaParameterType[] ParameterTypes = new FormulaParameterType[0];
        public string[] ParameterNames = new string[0];
        public bool ParameterCountVariable;
    }
}
