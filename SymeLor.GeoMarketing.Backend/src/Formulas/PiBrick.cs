/*
 * Supplies the constant pi as a formula node with no arguments. It gives the same value for every
 * row, reads no columns and subscribes to nothing. It reports itself as constant, shown with 15
 * decimals and no separator.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class PiBrick : FormulaBrick
    {
        /// <summary>
        /// A call with any argument fails at the first argument's position; the node's span ends at
        /// eolPosition inclusive.
        /// </summary>
        public PiBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count > 0)
                throw new ParseException("Err_TooManyParameters", children[0].Position);
        }

        #region Public Methods

        public override void Dispose()
        {
            // Nothing but finalization needs handling, as the node owns no children or
            // subscriptions.
            GC.SuppressFinalize(this);
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // The row index is ignored, so -1 is as valid as any row.
            return Math.PI;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            get { return 15; }
        }

        public override Boolean Separator
        {
            get { return false; }
        }

        public override bool IsConstant
        {
            get { return true; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // Adds nothing, because no column is read.
            return;
        }

        public override ushort MinimumVersion 
        { 
            get 
            {
                return 256;
            }
        }

        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                return "PI";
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
