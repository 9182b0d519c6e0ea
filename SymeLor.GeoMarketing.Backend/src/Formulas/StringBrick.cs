/*
 * Holds a quoted text literal from a formula as a constant string node that reads no columns. The
 * constructor strips the surrounding quotes and turns each doubled quote into a single one, and
 * both Evaluate and Name return that unquoted text. Decimals, Separator and MinimumVersion come
 * from internal fields that default to 0, false and 256 unless they are set elsewhere in the
 * assembly.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class StringBrick : FormulaBrick
    {
        #region Declarations

        private String _literal;

        internal int _decimals;
        internal bool _separator;
        internal ushort _minimumVersion = 256;

        #endregion  //  Declarations

        #region Constructor

        /// <summary>
        /// The length is that of the raw literal including its quotes. For the literal "say ""hi"""
        /// the stored text is say "hi". A literal shorter than two characters makes Substring
        /// throw.
        /// </summary>
        public StringBrick(String literal, int position)
            : base(position, literal.Length)
        {
            _literal = literal.Substring(1, literal.Length - 2).Replace("\"\"", "\"");
        }

        #endregion  //  Constructor

        #region Public Methods

        public override void Dispose()
        {
            // Only finalization is suppressed; the node holds no children or subscriptions.
            GC.SuppressFinalize(this);
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // The same text is returned for every row.
            return _literal;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            get { return _decimals; }
        }

        public override Boolean Separator
        {
            get { return _separator; }
        }

        public override bool IsConstant
        {
            get { return true; }
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.String;
        }

        public override FormulaType FormulaType
        {
            get { return FormulaType.Literal; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            return;
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return _minimumVersion; 
            }
        }

        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                // Returns the unescaped text without quotes, not the literal as written in the
                // formula.
                return _literal;
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            return new String[0];
        }

        #endregion  //  Children
    }
}
