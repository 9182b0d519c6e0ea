/*
 * Converts any operand to the String formula type: numbers are formatted with the invariant
 * culture using the child's decimals and separator flag, booleans become "1" or "0", strings pass
 * through and DBNull stays DBNull. The cast takes the child's position and length and passes Name,
 * FormulaType, Children, Decimals, Separator and MinimumVersion through to it, so only the
 * reported value type differs from the child. Events from the child are re-raised with this brick
 * as sender. FormatValueBrick and ParseNumberBrick insert it around a culture operand that is not
 * a string.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

using System.Globalization;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class StringCastBrick : FormulaBrick
    {
        private FormulaBrick _child;

        /// <summary>
        /// Takes the child's span, so error positions and OriginalText refer to the same formula
        /// text as the child.
        /// </summary>
        public StringCastBrick(FormulaBrick child) : base(child.Position, child.Length)
        {
            _child = child.CollapseConstants();
            // Registered without an event type filter; HandleEvent fires DataUpdatePending as is
            // and every other type as DataChanged.
            EventHub.Register(HandleEvent, _child);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            if (type == EventHub.EventType.DataUpdatePending)
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.DataUpdatePending, postEvent, args);
            }
            else
            {
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, args);
            }
        }

        public override void Dispose()
        {
            if (_child != null)
            {
                _child.Dispose();
            }
            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            object result = _child.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(result))
            {
                return result;
            }
            switch (_child.Type())
            {
                case FormulaDataType.Numeric:
                    // The invariant culture makes the text independent of the machine's culture
                    // settings.
                    return Column.Format(result, ColumnType.DOUBLE, Decimals, Separator, CultureInfo.InvariantCulture);
                case FormulaDataType.String:
                    return result;
                case FormulaDataType.Boolean:
                    // A non-DBNull value of a Boolean-typed child is cast to bool.
                    return ((bool) result) ? "1" : "0";
                default:
                    return result.ToString();
            }
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.String;
        }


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

        public override ushort MinimumVersion
        {
            get
            {
                return _child.MinimumVersion;
            }
        }

        public override FormulaType FormulaType
        {
            get
            {
                return _child.FormulaType;
            }
        }

        public override string Name { get { return _child.Name; } }

        public override string[] Children(string originalFormula)
        {
            return _child.Children(originalFormula);
        }

        internal string BracketedText(string originalFormula)
        {
            // The text of an addition or subtraction child is put in parentheses, so its operands
            // stay grouped when the text is placed inside a larger expression; other children
            // return their text unchanged.
            if (_child is AddBrick || _child is SubtractBrick)
            {
                return "(" + OriginalText(originalFormula) + ")";
            }
            return OriginalText(originalFormula);
        }
    }
}
