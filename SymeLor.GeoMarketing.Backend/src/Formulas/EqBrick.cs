/*
 * Equality operator node in a formula tree: for each row it compares the values of two operands of
 * the same formula data type and yields a boolean, or DBNull when either side is DBNull. The
 * constructor checks the two types, keeps the operands after CollapseConstants and subscribes to
 * their DataChanged and DataUpdatePending events. HandleEvent re-raises those events with this
 * brick as sender, so listeners on the comparison hear about changes in either operand. Dispose
 * releases both operands before the base.
 */
using System;

using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class EqBrick : FormulaBrick
    {
        private FormulaBrick _left;
        private FormulaBrick _right;
        
        /// <summary>
        /// The span runs from the start of the left operand to the end of the right one: left at 4
        /// and right at 9 with length 3 give position 4 and length 8.
        /// </summary>
        public EqBrick(FormulaBrick left, FormulaBrick right) : base(left.Position, right.Position + right.Length - left.Position)
        {
            // Types are compared on the operands as passed in, before collapsing, and a mismatch
            // is reported at the right operand's position.
            if (left.Type() != right.Type())
            { 
                throw new ParseException("Err_TypeMismatch", right.Position);
            }
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();
            EventHub.Register(HandleEvent, _left, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _right, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _left, EventHub.EventType.DataUpdatePending);
            EventHub.Register(HandleEvent, _right, EventHub.EventType.DataUpdatePending);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_left != null)
            {
                _left.Dispose();
            }
            if (_right != null)
            {
                _right.Dispose();
            }
            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            object left = _left.Evaluate(unsortedIndex);
            // A DBNull left side is returned at once, so the right operand is not evaluated for
            // that row.
            if (Convert.IsDBNull(left))
            {
                return left;
            }
            object right = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(right))
            {
                return right;
            }
            // Object Equals on the two evaluated values, so the result is a boxed bool.
            return left.Equals(right);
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

        /// <summary>
        /// Constant only when both operands are constant.
        /// </summary>
        public override bool IsConstant
        {
            get { return _left.IsConstant && _right.IsConstant; }
        }

        public override void GetReferencedColumns(System.Collections.Generic.Dictionary<int, bool> colRefs)
        {
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion
        {
            get
            {
                // Reports the higher requirement of the two operands.
                return Math.Max(_left.MinimumVersion, _right.MinimumVersion);
            }
        }
        public override string Name { get { return "OP_EQ"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _left.OriginalText(originalFormula), _right.OriginalText(originalFormula) };
        }


    }
}
