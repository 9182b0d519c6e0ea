namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// One choice of an argument combo in frmSetFormula: a column (its code), TRUE()/FALSE(), a
    /// "not used" entry (Empty), or an entry whose value is a sub-formula or a constant the user
    /// enters (the flags tell which). CodeInternal holds the value as entered or parsed;
    /// CodeExternal is what goes into the formula text.
    /// </summary>
    internal class ColumnDataWrapper
    {
        public string Name = "";
        public string CodeInternal = "";
        public bool Empty;
        public bool BoolFormula;
        public bool NumericFormula;
        public bool TextFormula;
        public bool NumericConstant;
        public bool TextConstant;

        /// <summary>
        /// A text constant from the constant dialog is written as a formula literal: in quotes,
        /// with each quote doubled. One parsed from a formula still has its quotes and stays as it
        /// is.
        /// </summary>
        public string CodeExternal
        {
            get
            {
                string code = CodeInternal ?? "";
                if (TextConstant && !(code.Length >= 2 && code.StartsWith("\"") && code.EndsWith("\"")))
                    return "\"" + code.Replace("\"", "\"\"") + "\"";
                return code;
            }
        }

        /// <summary>
        /// The combo shows the name; an entry holding a sub-formula or a constant shows its value
        /// too.
        /// </summary>
        public override string ToString()
        {
            if ((BoolFormula || NumericFormula || TextFormula || NumericConstant || TextConstant) && !string.IsNullOrEmpty(CodeInternal))
                return Name + ": " + CodeExternal;
            return Name;
        }
    }
}
