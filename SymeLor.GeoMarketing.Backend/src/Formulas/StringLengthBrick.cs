/*
 * Counts the characters of a text operand and returns the count as a number; DBNull passes
 * through. The constructor accepts exactly one operand, turns a numeric operand into text through
 * StringCastBrick and rejects any other non-string type. It then registers HandleEvent on the
 * stored operand so its events are relayed with this brick as sender.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class StringLengthBrick : FormulaBrick
    {
        private FormulaBrick _origString;

        /// <summary>
        /// The span is inclusive, so position 3 and eolPosition 20 give 18. A missing operand is
        /// reported at eolPosition, and a second operand at its own position.
        /// </summary>
        public StringLengthBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 1)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            if (children.Count > 1)
            {
                throw new ParseException("Err_TooManyParameters", children[1].Position);
            }
            // Numbers are cast to text first, so the length counts the characters of the
            // invariant-culture text with the operand's decimals.
            FormulaBrick origString = children[0];
            switch (origString.Type())
            {
                case FormulaDataType.Numeric:
                    // The cast is built before folding, so folding applies to the cast as a whole.
                    _origString = new StringCastBrick(origString).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = origString.CollapseConstants();
                    break;
                // Booleans and other types are rejected while parsing, not at evaluation.
                default:
                    throw new ParseException("Err_ExpressionMustBeString", origString.Position);
            }
            // Registers on the stored brick, which is the cast for numbers, so events come from
            // the brick that Evaluate reads.
            EventHub.Register(HandleEvent, _origString);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_origString != null)
                _origString.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Length counts UTF-16 code units, so a character outside the basic plane counts as 2.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            object result = _origString.Evaluate(unsortedIndex);
            // Example: "abc" gives 3.0. The count is returned as a double to match the Numeric
            // type.
            if (Convert.IsDBNull(result))
                return result;
            else
                return (double)(((string)result).Length);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        /// <summary>
        /// A length is a whole number without separators, so Decimals is 0 and Separator is false
        /// whatever the operand.
        /// </summary>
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
            get { return _origString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _origString.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// Unlike AND and OR there is no floor; the operand's minimum version is passed through.
        /// </summary>
        public override ushort MinimumVersion
        {
            get
            {
                return _origString.MinimumVersion;
            }
        }
        public override string Name { get { return "STRINGLENGTH"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _origString.OriginalText(originalFormula) };
        }
    }
}
