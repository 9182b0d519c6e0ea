/*
 * Divides one numeric sub-formula by another for each row, and returns null instead of failing
 * when either side is null or the divisor is zero. Both operands are collapsed, checked to be
 * numeric, subscribed to and disposed together. The display properties merge both sides, and
 * Children rebuilds the operand text with the brackets needed to keep its meaning.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class DivideBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _left;
        private FormulaBrick _right;

        #endregion  //  Declarations

        #region Constructor

        /// <summary>
        /// The span runs from the start of the left operand to the end of the right one. Both sides
        /// are collapsed before the type checks, so an error points at the collapsed node's
        /// position.
        /// </summary>
        public DivideBrick(FormulaBrick left, FormulaBrick right)
            : base(left.Position, right.Position + right.Length - left.Position)
        {
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();
            if (_left.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _left.Position);
            if (_right.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _right.Position);

            // Every event type from either operand is relayed.
            EventHub.Register(HandleEvent, _left);
            EventHub.Register(HandleEvent, _right);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, Object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        #endregion  //  Constructor

        #region Public Methods

        public override void Dispose()
        {
            if (_left != null)
                _left.Dispose();
            if (_right != null)
                _right.Dispose();
            base.Dispose();
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // A null left operand returns before the right operand is evaluated at all.
            Object lValue = _left.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(lValue))
                return lValue;
            Object rValue = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(rValue))
                return rValue;

            double r = (double)rValue;
            // Division by zero gives null, so 6 / 0 yields DBNull rather than infinity.
            if (r == 0.0)
                return DBNull.Value;
            // The casts expect both operands to yield boxed doubles; 7 / 2 gives 3.5.
            return (double)lValue / r;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            // The result shows as many decimals as the more precise side, so 2 and 3 give 3.
            get { return Math.Max(_left.Decimals, _right.Decimals); }
        }

        public override Boolean Separator
        {
            get { return _left.Separator || _right.Separator; }
        }

        public override bool IsConstant
        {
            get { return _left.IsConstant && _right.IsConstant; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return Math.Max(_left.MinimumVersion, _right.MinimumVersion); 
            }
        }
 
        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                return "OP_DIV";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            String lText = _left.OriginalText(originalFormula);
            // A left sum or difference needs brackets, as in (a+b)/c. A left product or quotient
            // does not, because a*b/c already reads left to right.
            if (_left is AddBrick || _left is SubtractBrick)
                lText = "(" + lText + ")";
            String rText = _right.OriginalText(originalFormula);
            // On the right, any addition, subtraction, multiplication or division is bracketed,
            // because 8/(4/2) is 4 while 8/4/2 is 1.
            if (_right is AddBrick || _right is SubtractBrick || _right is MultiplyBrick || _right is DivideBrick)
                rText = "(" + rText + ")";
            return new String[2] { lText, rText };
        }

        #endregion  //  Children
    }
}
