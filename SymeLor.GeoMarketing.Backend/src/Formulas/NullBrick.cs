/*
 * Formula literal NULL: a leaf brick that evaluates to DBNull on every row while carrying a
 * formula data type, decimals, separator flag and minimum version fixed at construction. Parsed
 * with no arguments it is a numeric null, and the six-parameter constructor lets other code create
 * a null of any type.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class NullBrick : FormulaBrick
    {
        private FormulaDataType _type;
        private ushort _minimumVersion;
        private int _decimals;
        private bool _separator;

        /// <summary>
        /// Chains to the full constructor with numeric type, version 3072, 0 decimals and no
        /// separator, then rejects any argument at the first argument's position.
        /// </summary>
        public NullBrick(List<FormulaBrick> children, int position, int eolPosition)
            : this(FormulaDataType.Numeric, position, eolPosition, (ushort)3072, 0, false)
        {
            if (children.Count != 0)
            {
                throw new ParseException("Err_TooManyParameters", children[0].Position);
            }
        }

        /// <summary>
        /// As in the other bricks, the length covers position through eolPosition inclusive.
        /// </summary>
        public NullBrick(FormulaDataType type, int position, int eolPosition, ushort minVersion, int decimals, bool separator) : base(position, eolPosition - position + 1)
        {
            _type = type;
            _minimumVersion = minVersion;
            _decimals = decimals;
            _separator = separator;
        }

        public override void Dispose()
        {
            // Holds no operands and registers no events, so only finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        public override object Evaluate(int unsortedIndex)
        {
            // The operators in these files test with Convert.IsDBNull and pass this value on, so a
            // NULL operand makes their result DBNull.
            return DBNull.Value;
        }

        public override FormulaDataType Type()
        {
            return _type;
        }
        public override int Decimals
        {
            get { return _decimals; }
        }

        public override bool Separator
        {
            get { return _separator; }
        }

        public override bool IsConstant
        {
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
        public override string Name { get { return "NULL"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[0];
        }

    }
}
