/*
 * Formula function FORMATVALUE: turns a value into a string using a culture named by a second
 * operand. The constructor checks for exactly two arguments. When the culture operand is constant,
 * it resolves the CultureInfo once, so an unknown name fails at parse time; otherwise the culture
 * is looked up per row, and an unknown name gives DBNull for that row. Events from both operands
 * are forwarded with this brick as sender, with DataUpdatePending kept and every other type sent
 * on as DataChanged. Evaluate reads the value first and consults the culture only for numeric
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /* The first operand is formatted as a string, using the culture
     * named by the second operand. Strings are passed through,
     * boolean operands become "1" or "0". An unknown culture yields
     * a null value.
     */
    public class FormatValueBrick : FormulaBrick
    {
        private FormulaBrick _origValue;
        private FormulaBrick _cultureString;
        /// <summary>
        /// Set only when the culture operand is constant; null means Evaluate looks the culture up
        /// for each row.
        /// </summary>
        private CultureInfo _cultureInfo;

        public FormatValueBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 2)
            {
                // Too few arguments are reported at the end of the call, too many at the third
                // argument.
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            if (children.Count > 2)
            {
                throw new ParseException("Err_TooManyParameters", children[2].Position);
            }
            _origValue = children[0].CollapseConstants();
            _cultureString = children[1].CollapseConstants();
            if (_cultureString.IsConstant)
            {
                try
                {
                    // A constant operand does not depend on the row, so -1 is passed as the row
                    // index.
                    _cultureInfo = new CultureInfo(_cultureString.Evaluate(-1).ToString());
                }
                catch
                {
                    // Any failure, whether in evaluating the operand or in building the
                    // CultureInfo, becomes a ParseException at the culture operand's position.
                    throw new ParseException("Err_UnknownCulture", _cultureString.Position);
                }
            }
            else
            {
                // A non-string culture operand is wrapped in StringCastBrick, so the per-row
                // lookup receives its invariant-culture text.
                if (_cultureString.Type() != FormulaDataType.String)
                {
                    _cultureString = new StringCastBrick(_cultureString);
                    _cultureInfo = null;
                }
            }
            // Registered without an event type filter; HandleEvent folds every incoming type into
            // one of the two types it fires.
            EventHub.Register(HandleEvent, _origValue);
            EventHub.Register(HandleEvent, _cultureString);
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
            if (_origValue != null)
                _origValue.Dispose();
            if (_cultureString != null)
                _cultureString.Dispose();

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            object result = _origValue.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(result))
            {
                return result;
            }

            // Dispatches on the operand's declared formula type, not on the runtime type of the
            // value.
            switch (_origValue.Type())
            {
                case FormulaDataType.Numeric:
                    CultureInfo thisCulture;
                    try
                    {
                        // Reuses the cached culture when there is one; otherwise it evaluates the
                        // culture operand for this row, and an unknown name returns DBNull instead
                        // of throwing.
                        thisCulture = _cultureInfo ?? new CultureInfo(_cultureString.Evaluate(unsortedIndex).ToString());
                    }
                    catch
                    {
                        return DBNull.Value;
                    }
                    // Numbers are formatted as DOUBLE with the operand's own Decimals and
                    // Separator, which this brick passes through.
                    return Column.Format(result, ColumnType.DOUBLE, Decimals, Separator, thisCulture);

                case FormulaDataType.String:
                    return result;

                case FormulaDataType.Boolean:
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
            get { return _origValue.Decimals; }
        }

        public override bool Separator
        {
            get { return _origValue.Separator; }
        }

        public override bool IsConstant
        {
            // Constant only when both the value and the culture are constant.
            get { return _origValue.IsConstant && _cultureString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _origValue.GetReferencedColumns(colRefs);
            _cultureString.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion
        {
            get
            {
                // The result is never below 3328 or below either operand's requirement.
                return Math.Max((ushort)3328, Math.Max(_origValue.MinimumVersion, _cultureString.MinimumVersion));
            }
        }

        public override string Name { get { return "FORMATVALUE"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _origValue.OriginalText(originalFormula), _cultureString.OriginalText(originalFormula) };
        }
    }
}
