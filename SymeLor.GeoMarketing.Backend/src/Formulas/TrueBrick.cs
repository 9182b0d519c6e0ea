/*
 * Formula literal TRUE: a leaf brick that takes no arguments and evaluates to true on every row,
 * with boolean type, no decimals, no referenced columns and no children.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class TrueBrick : FormulaBrick
    {
        /// <summary>
        /// Internal and writable, so code in the same assembly can change the value MinimumVersion
        /// reports.
        /// </summary>
        internal ushort _minimumVersion = 256; //default: barely nothing, so anything significant will override this.

        /// <summary>
        /// The length counts from position through eolPosition inclusive: position 3 and
        /// eolPosition 6 give a length of 4.
        /// </summary>
        public TrueBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Any argument is an error, reported at the first argument's position.
            if (children.Count != 0)
            {
                throw new ParseException("Err_TooManyParameters", children[0].Position);
            }
        }

        public override void Dispose()
        {
            // Holds no operands and registers no events, so only finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        public override object Evaluate(int unsortedIndex)
        {
            return true;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Boolean;
        }
        public override int Decimals
        {
            get { return 0; }
        }

        public override bool Separator
        {
            get { return false; }
        }

        public override bool IsConstant
        {
            // Always constant, so a parent that ANDs its operands' IsConstant stays constant when
            // its other operands are constant.
            get { return true; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
        }

        public override ushort MinimumVersion
        {
            get
            {
                return _minimumVersion;
            }
        }
        public override string Name { get { return "TRUE"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[0];
        }
    }
}
