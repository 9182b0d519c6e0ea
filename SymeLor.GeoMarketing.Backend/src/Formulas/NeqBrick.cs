/*
 * Tests two operands of the same type for inequality, Boolean operands included, using Equals on
 * the evaluated values. The constructor checks that the types match, folds constants in both sides
 * and subscribes only to their DataChanged and DataUpdatePending events, which HandleEvent
 * re-fires unchanged. Evaluate returns DBNull when either side is DBNull.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class NeqBrick : FormulaBrick
    {
        FormulaBrick _left;
        FormulaBrick _right;

        /// <summary>
        /// The span runs from the left operand's start to the right operand's end: left at 5 and
        /// right at 11 with length 4 give length 10. A type mismatch is reported at the right
        /// operand.
        /// </summary>
        public NeqBrick(FormulaBrick left, FormulaBrick right) :
            base(left.Position, (right.Position + right.Length) - left.Position)
        {
            if (left.Type() != right.Type())
                throw new ParseException("Err_TypeMismatch", right.Position);
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();

            // Only value changes and pending updates of the operands are relayed.
            EventHub.Register(HandleEvent, _left, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _right, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _left, EventHub.EventType.DataUpdatePending);
            EventHub.Register(HandleEvent, _right, EventHub.EventType.DataUpdatePending);
        }

        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_left != null)
                _left.Dispose();
            if (_right != null)
                _right.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The right side is skipped when the left is DBNull. Otherwise Equals decides, so "abc"
        /// against "abc" gives false and 1 against 2 gives true.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            object left = _left.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(left))
                return left;
            object right = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(right))
                return right;
            return !left.Equals(right);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Boolean;
        }

        /// <summary>
        /// Decimals and separator are fixed because the result is Boolean.
        /// </summary>
        public override int Decimals
        {
            get { return 0; }
        }

        public override bool Separator
        {
            get { return false; }
        }

        /// <summary>
        /// Constant only when both sides are constant.
        /// </summary>
        public override bool IsConstant
        {
            get { return _left.IsConstant && _right.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// The higher of the two operands' requirements.
        /// </summary>
        public override ushort MinimumVersion
        {
            get { return Math.Max(_left.MinimumVersion, _right.MinimumVersion); }
        }

        public override string Name
        {
            get { return "OP_NEQ"; }
        }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _left.OriginalText(originalFormula), _right.OriginalText(originalFormula) };
        }
    }
}
