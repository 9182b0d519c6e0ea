/*
 * Joins two sub-formulas as text, first turning a numeric operand into a string through
 * StringCastBrick. Both operands are collapsed, subscribed to and disposed together. Evaluate
 * joins their values for each row, and the display properties combine the two sides. Children
 * rebuilds the operand text and brackets any cast operand.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class ConcatBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _left;
        private FormulaBrick _right;

        #endregion  //  Declarations

        #region Constructor

        /// <summary>
        /// The span runs from the start of the left operand to the end of the right one, so left at
        /// 0 and right at 6 with length 3 give 9. Any type other than Numeric or String is rejected
        /// at that operand's position.
        /// </summary>
        public ConcatBrick(FormulaBrick left, FormulaBrick right)
            : base(left.Position, right.Position + right.Length - left.Position)
        {
            switch (left.Type())
            {
                case FormulaDataType.Numeric:
                    // A numeric operand is wrapped first, and the wrapper is the node that gets
                    // collapsed and stored.
                    _left = new StringCastBrick(left).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _left = left.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", left.Position);
            }
            switch (right.Type())
            {
                case FormulaDataType.Numeric:
                    _right = new StringCastBrick(right).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _right = right.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", right.Position);
            }

            // Both operands relay every event type.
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
            // Both sides are evaluated before the null checks. A null side is dropped, so "A"
            // joined with null gives "A", and two nulls give null.
            Object lValue = _left.Evaluate(unsortedIndex);
            Object rValue = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(lValue))
                return rValue;
            if (Convert.IsDBNull(rValue))
                return lValue;
            // The casts expect both operands to yield strings, which is why numeric sides are
            // wrapped in the constructor.
            return (String)lValue + (String)rValue;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.String;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            // Takes the larger of the two sides' decimals, so 2 and 4 give 4.
            get { return Math.Max(_left.Decimals, _right.Decimals); }
        }

        public override Boolean Separator
        {
            // A separator is shown if either side uses one.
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
                return "OP_CONCAT";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            // Cast operands use BracketedText rather than their plain original text.
            String lText = _left is StringCastBrick ? ((StringCastBrick)_left).BracketedText(originalFormula) : _left.OriginalText(originalFormula);
            String rText = _right is StringCastBrick ? ((StringCastBrick)_right).BracketedText(originalFormula) : _right.OriginalText(originalFormula);
            return new String[2] { lText, rText };
        }

        #endregion  //  Children
    }
}
