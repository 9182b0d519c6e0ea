/*
 * Negates a single boolean operand and keeps DBNull as an unknown value. The constructor requires
 * exactly one operand, folds it, checks that it is boolean and registers HandleEvent on it so its
 * events are relayed with this brick as sender. The metadata properties pass the operand's values
 * through.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class NotBrick : FormulaBrick
    {
        private FormulaBrick _child;

        /// <summary>
        /// The span runs from position to eolPosition, both included. A missing operand is reported
        /// at eolPosition, and a second operand at its own position.
        /// </summary>
        public NotBrick(List<FormulaBrick> children, int position, int eolPosition)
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
            // The type is checked after folding, so the error points at the folded operand.
            _child = children[0].CollapseConstants();
            if (_child.Type() != FormulaDataType.Boolean)
            {
                throw new ParseException("Err_ExpressionMustBeBoolean", _child.Position);
            }
            EventHub.Register(HandleEvent, _child);
        }

        /// <summary>
        /// Relays the operand's events with type and arguments unchanged, so listeners of NOT see
        /// every change in its operand.
        /// </summary>
        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        /// <summary>
        /// The brick owns its folded operand and disposes it before the base.
        /// </summary>
        public override void Dispose()
        {
            if (_child != null)
            {
                _child.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Null stays null; only a definite value is negated.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            object childValue = _child.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(childValue))
            {
                return childValue;
            }
            // Example: true gives false and false gives true; a DBNull value has already been
            // returned above.
            return !(bool)childValue;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Boolean;
        }

        /// <summary>
        /// Decimals and Separator come from the operand, even though the result is boolean.
        /// </summary>
        public override int Decimals
        {
            get { return _child.Decimals; }
        }

        public override bool Separator
        {
            get { return _child.Separator; }
        }

        public override bool IsConstant
        {
            get { return _child.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _child.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// Adds no minimum of its own; the operand's minimum version is passed through.
        /// </summary>
        public override ushort MinimumVersion
        {
            get
            {
                return _child.MinimumVersion;
            }
        }
        public override string Name { get { return "NOT"; } }

        /// <summary>
        /// A one-element array holding the operand's source text.
        /// </summary>
        public override string[] Children(string originalFormula)
        {
            return new string[] { _child.OriginalText(originalFormula) };
        }

    }
}
