/*
 * Binary arithmetic nodes of the formula tree for addition, subtraction and multiplication. Each
 * constructor folds constant operands through CollapseConstants and rejects any operand that is
 * not numeric with a ParseException. It then subscribes to both operands through EventHub, so
 * their events rise to whoever listens to the parent. Evaluation recurses into the operands for
 * one row, passes DBNull through, and otherwise combines both results as doubles. Decimals,
 * separator, constness, minimum version and referenced columns are all derived from the two
 * operands, and disposing a node disposes both operands before it deregisters itself.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /// <summary>
    /// Numeric addition. Both operands must be of double type after constant folding, otherwise a
    /// ParseException points at the offending operand.
    /// </summary>
    public class AddBrick : FormulaBrick
    {
        /// <summary>
        /// Holds the folded operands, which this brick owns from here on: Dispose disposes both of
        /// them.
        /// </summary>
        private FormulaBrick _left;
        private FormulaBrick _right;

        /// <summary>
        /// The span runs from the start of left to the end of right. Because the operands may be
        /// replaced during folding, it is computed from the originals before folding.
        /// </summary>
        public AddBrick(FormulaBrick left, FormulaBrick right) :
            base(left.Position, right.Position + right.Length - left.Position) {
            // CollapseConstants may dispose the brick it was given and return a new literal, so
            // only the returned brick is kept and left and right must not be used afterwards. A
            // left operand 2*3 becomes a single NumberBrick holding 6.
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();
            // The check runs on the folded operand. MakeConstant copies Position from the brick it
            // replaces, so the error still points at the operand's text.
            if (_left.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _left.Position);
            if (_right.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _right.Position);
            // Events from either operand are re-fired with this brick as the sender, so whoever
            // listens to the parent sees changes below it.
            EventHub.Register(new EventHub.Listener(HandleEvent), _left);
            // Registration happens only after both type checks have passed, so a brick that failed
            // to parse never listens to its operands.
            EventHub.Register(new EventHub.Listener(HandleEvent), _right);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }    

        /// <summary>
        /// The null checks cover a constructor that threw before both fields were set, because the
        /// finalizer still reaches this override through the virtual Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (_left != null)
                _left.Dispose();
            if (_right != null)
                _right.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// unsortedIndex is the row passed unchanged to both operands. MakeConstant calls this with
        /// -1 when folding, which only works because constant operands ignore the row.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object r1 = _left.Evaluate(unsortedIndex);
            // A DBNull operand makes the whole result DBNull, and the right side is not evaluated
            // in that case.
            if (Convert.IsDBNull(r1)) return r1;
            object r2 = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(r2)) return r2;
            // The casts rely on the constructor's Numeric checks, under which each operand yields
            // a boxed double or DBNull. With 1.5 and 2 the result is 3.5.
            return ((double)r1 + (double)r2);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Numeric;
        }

        public override int Decimals {
            get {
                // The result shows as many decimals as the more precise operand.
                return Math.Max(_left.Decimals, _right.Decimals);
            }
        }

        public override bool Separator {
            get {
                // True when either operand is true. The non-short-circuit | reads both properties,
                // which gives the same result here as ||.
                return _left.Separator | _right.Separator;
            }
        }

        public override bool IsConstant {
            get {
                // True only when both operands are constant. This is what lets a parent's
                // CollapseConstants fold the whole expression into one literal.
                return _left.IsConstant && _right.IsConstant;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            // Both operands write into the same dictionary. Because AddColRef never turns true
            // back into false, the order of the two calls does not change the result.
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get {
                // Math.Max widens the two ushort values to int. The maximum still fits a ushort,
                // which is why the cast back loses nothing.
                return (ushort)Math.Max(_left.MinimumVersion, _right.MinimumVersion);
            }
        }

        public override string Name {
            get {
                return "OP_PLUS";
            }
        }

        public override string[] Children(string originalFormula) {
            // Each operand's text is cut from the formula by its Position and Length. No
            // parentheses are added, because a+(b+c) and a+(b-c) mean the same as the unbracketed
            // text.
            return new string[] { _left.OriginalText(originalFormula), _right.OriginalText(originalFormula) };
        }

    } // class AddBrick


    /// <summary>
    /// Numeric subtraction, with the same typing, event and null rules as AddBrick.
    /// </summary>
    public class SubtractBrick : FormulaBrick
    {
        private FormulaBrick _left;
        private FormulaBrick _right;

        /// <summary>
        /// The base span covers both operands: with left at 0 and length 1 and right at 2 and
        /// length 3, it is (0, 5), the whole of "a-b*c".
        /// </summary>
        public SubtractBrick(FormulaBrick left, FormulaBrick right) :
            base(left.Position, right.Position + right.Length - left.Position) {
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();
            if (_left.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _left.Position);
            if (_right.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _right.Position);
            EventHub.Register(new EventHub.Listener(HandleEvent), _left);
            EventHub.Register(new EventHub.Listener(HandleEvent), _right);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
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

        public override object Evaluate(int unsortedIndex) {
            object r1 = _left.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(r1)) return r1;
            object r2 = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(r2)) return r2;
            // The operand order matters here: r1 is the left side, so 5 and 2 give 3, not -3.
            return ((double)r1 - (double)r2);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Numeric;
        }

        public override int Decimals {
            get {
                return Math.Max(_left.Decimals, _right.Decimals);
            }
        }

        public override bool Separator {
            get {
                return _left.Separator | _right.Separator;
            }
        }

        public override bool IsConstant {
            get {
                return _left.IsConstant && _right.IsConstant;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get {
                return (ushort)Math.Max(_left.MinimumVersion, _right.MinimumVersion);
            }
        }

        public override string Name {
            get {
                return "OP_MINUS";
            }
        }

        public override string[] Children(string originalFormula) {
            // Only the right side can need parentheses, because (a-b)-c reads the same without
            // them, while a-(b-c) does not.
            string s = _right.OriginalText(originalFormula);
            // A sum or difference on the right is put in parentheses so that a-(b+c) is not shown
            // as a-b+c.
            if (_right is AddBrick || _right is SubtractBrick)
                s = "(" + s + ")";
            return new string[] { _left.OriginalText(originalFormula), s };
        }

    } // class SubtractBrick


    /// <summary>
    /// Numeric multiplication, with the same typing, event and null rules as AddBrick.
    /// </summary>
    public class MultiplyBrick : FormulaBrick {
        private FormulaBrick _left;
        private FormulaBrick _right;

        /// <summary>
        /// The constructor follows the same order as AddBrick: fold, type-check, then register for
        /// both operands' events.
        /// </summary>
        public MultiplyBrick(FormulaBrick left, FormulaBrick right) :
            base(left.Position, right.Position + right.Length - left.Position) {
            _left = left.CollapseConstants();
            _right = right.CollapseConstants();
            if (_left.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _left.Position);
            if (_right.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _right.Position);
            EventHub.Register(new EventHub.Listener(HandleEvent), _left);
            EventHub.Register(new EventHub.Listener(HandleEvent), _right);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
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

        public override object Evaluate(int unsortedIndex) {
            object r1 = _left.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(r1)) return r1;
            object r2 = _right.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(r2)) return r2;
            // The product is returned unrounded. Decimals only reports how many places to show.
            return ((double)r1 * (double)r2);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Numeric;
        }

        public override int Decimals {
            get {
                // Like a sum, a product takes the larger decimal count of its operands. For 1.5 (1
                // decimal) and 1.25 (2 decimals) this gives 2, although the exact product 1.875
                // has three.
                return Math.Max(_left.Decimals, _right.Decimals);
            }
        }

        public override bool Separator {
            get {
                return _left.Separator | _right.Separator;
            }
        }

        public override bool IsConstant {
            get {
                return _left.IsConstant && _right.IsConstant;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _left.GetReferencedColumns(colRefs);
            _right.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get {
                return (ushort)Math.Max(_left.MinimumVersion, _right.MinimumVersion);
            }
        }

        public override string Name {
            get {
                return "OP_TIMES";
            }
        }

        public override string[] Children(string originalFormula) {
            // A product or a plain literal on either side is shown without parentheses, since
            // a*(b*c) reads the same as a*b*c.
            string left = _left.OriginalText(originalFormula);
            // A sum or difference on either side is put in parentheses so that (a+b)*c keeps its
            // grouping when shown.
            if (_left is AddBrick || _left is SubtractBrick)
                left = "(" + left + ")";
            string right = _right.OriginalText(originalFormula);
            if (_right is AddBrick || _right is SubtractBrick)
                right = "(" + right + ")";
            // The texts are returned left first and right second, matching the operand order in
            // the formula.
            return new string[] { left, right };
        }
    }
}
