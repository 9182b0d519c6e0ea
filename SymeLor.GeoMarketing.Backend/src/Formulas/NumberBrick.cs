/*
 * Holds a numeric literal as a constant node, either parsed from formula text or given directly as
 * a double. Parsing records how many digits follow the decimal point, and Name formats the value
 * back with that many decimals. The display decimals, separator and minimum version sit in
 * internal fields that other code in the assembly can set.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System.Globalization;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class NumberBrick : FormulaBrick
    {
        #region Declarations

        private double _number;

        internal int _decimals;
        internal bool _separator;
        /// <summary>
        /// Defaults to 256 unless set from elsewhere; MinimumVersion returns it unchanged.
        /// </summary>
        internal ushort _minimumVersion = 256;

        #endregion  //  Declarations

        #region Constructor

        /// <summary>
        /// The text is parsed with the invariant culture, so '.' is the decimal separator whatever
        /// the locale, and text that is not a number makes Double.Parse throw. The sign is applied
        /// after parsing, so the text "5" with negate set gives -5, while the length stays that of
        /// "5".
        /// </summary>
        public NumberBrick(String num, bool negate, int position)
            : base(position, num.Length)
        {
            _decimals = CalcDecimalPlaces(num);
            _number = Double.Parse(num, CultureInfo.InvariantCulture.NumberFormat);
            if (negate)
                _number = -_number;
        }

        /// <summary>
        /// A value built directly starts with 0 decimals, so Name shows it as a whole number unless
        /// _decimals is changed.
        /// </summary>
        public NumberBrick(double num, int position, int length)
            : base(position, length)
        {
            _number = num;
            _decimals = 0;
        }

        #endregion  //  Constructor

        #region Public Methods

        public override void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public override Object Evaluate(int unsortedIndex)
        {
            return _number;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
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

        public override FormulaType FormulaType
        {
            get { return FormulaType.Literal; }
        }

        #endregion  //  Properties

        #region Internal Functions

        /// <summary>
        /// Counts the characters after the first '.', so "3.140" gives 3 and "42" gives 0; trailing
        /// zeros count.
        /// </summary>
        private static int CalcDecimalPlaces(String num)
        {
            int dp = num.IndexOf('.');
            if (dp < 0)
                return 0;
            else
                return num.Length - dp - 1;
        }

        #endregion  //  Internal Functions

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

        #region Name

        public override String Name
        {
            get
            {
                // Builds a format such as "{0:f3}", so 3.14 with 3 decimals becomes "3.140".
                return String.Format(
                    CultureInfo.InvariantCulture, 
                    "{0:f" + _decimals + "}", 
                    _number);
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
