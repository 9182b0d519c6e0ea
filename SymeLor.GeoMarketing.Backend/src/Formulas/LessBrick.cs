/*
 * Compares two operands of the same non-Boolean type and yields true only when the left one is
 * strictly less than the right. The constructor rejects mismatched and Boolean operands, folds
 * constants in both sides and subscribes only to their DataChanged and DataUpdatePending events,
 * which HandleEvent relays as this brick's own. Evaluate returns DBNull when either operand is
 * DBNull and otherwise compares through IComparable.CompareTo.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class LessBrick : FormulaBrick
    {
        FormulaBrick _left;
        FormulaBrick _right;

        /// <summary>
        /// The start is the smaller position and the length reaches the far end of either operand:
        /// left at 5 with length 3 and right at 11 with length 4 give start 5 and length 10. Type
        /// errors point at the later operand.
        /// </summary>
        public LessBrick(FormulaBrick left, FormulaBrick right) :
            base(Math.Min(left.Position, right.Position), Math.Max(right.Position - left.Position + right.Length, left.Position - right.Position + left.Length))
        {
            if (left.Type() != right.Type())
                throw new ParseException("Err_TypeMismatch", Math.Max(left.Position, right.Position));
            if (left.Type() == FormulaDataType.Boolean)
                throw new ParseException("Err_UnsupportedOperator", Math.Max(left.Position, right.Position));

            // Constants are collapsed after validation, on the checked operands.
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();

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
        /// A DBNull left side returns at once, so the right side is not evaluated. Equal values
        /// give false, e.g. 3 against 3, while 2 against 3 gives true.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            object left = _left.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(left))
                return left;
            object right = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(right))
                return right;
            return ((IComparable)left).CompareTo(right) < 0;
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
        /// The comparison is constant only when both sides are constant.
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

        public override ushort MinimumVersion
        {
            get { return Math.Max(_left.MinimumVersion, _right.MinimumVersion); }
        }

        public override string Name
        {
            get { return "OP_LESS"; }
        }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _left.OriginalText(originalFormula), _right.OriginalText(originalFormula) };
        }
    }
}
