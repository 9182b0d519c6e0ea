/*
 * Formula function PARSENUMBER: turns its first operand into a double, parsing text with the
 * culture named by the second operand. Construction follows FORMATVALUE: it requires exactly two
 * arguments and resolves a constant culture once, failing with a ParseException on an unknown
 * name. A non-constant, non-string culture is wrapped in StringCastBrick, and events from both
 * operands are forwarded as DataUpdatePending or DataChanged with this brick as sender. Evaluate
 * dispatches on the first operand's declared formula type and evaluates the culture only for
 * string operands.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /* The first operand is parsed as a number, using the culture named
     * by the second operand. Numeric operands are passed through,
     * boolean operands become 1 or 0. Strings that cannot be parsed,
     * or an unknown culture, yield a null value.
     */
    public class ParseNumberBrick : FormulaBrick
    {
        private FormulaBrick _origString;
        private FormulaBrick _cultureString;
        /// <summary>
        /// Set only when the culture operand is constant; null means the string branch of Evaluate
        /// looks the culture up for each row.
        /// </summary>
        private CultureInfo _cultureInfo;

        public ParseNumberBrick(List<FormulaBrick> children, int position, int eolPosition)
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
            _origString = children[0].CollapseConstants();
            _cultureString = children[1].CollapseConstants();
            if (_cultureString.IsConstant)
            {
                try
                {
                    // The constant culture is evaluated once with row index -1, since it cannot
                    // differ between rows.
                    _cultureInfo = new CultureInfo(_cultureString.Evaluate(-1).ToString());
                }
                catch
                {
                    // Any failure while evaluating the operand or building the CultureInfo is
                    // reported at the culture operand's position.
                    throw new ParseException("Err_UnknownCulture", _cultureString.Position);
                }
            }
            else
            {
                if (_cultureString.Type() != FormulaDataType.String)
                {
                    // Wrapping makes the per-row lookup receive the invariant-culture text of a
                    // numeric or boolean culture operand.
                    _cultureString = new StringCastBrick(_cultureString);
                    _cultureInfo = null;
                }
            }
            // Registered without an event type filter; HandleEvent folds every incoming type into
            // DataUpdatePending or DataChanged.
            EventHub.Register(HandleEvent, _origString);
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
            if (_origString != null)
                _origString.Dispose();
            if (_cultureString != null)
                _cultureString.Dispose();

            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex)
        {
            // Dispatches on the declared formula type; each branch evaluates the operand itself.
            switch (_origString.Type())
            {
                case FormulaDataType.Numeric:
                    // Numeric values, DBNull included, are returned unchanged without touching the
                    // culture.
                    return _origString.Evaluate(unsortedIndex);

                case FormulaDataType.String:
                    {
                        CultureInfo thisCulture;
                        try
                        {
                            // The culture is resolved before the string is read, so an unknown
                            // culture name returns DBNull for the row whatever the string holds.
                            thisCulture = _cultureInfo ?? new CultureInfo(_cultureString.Evaluate(unsortedIndex).ToString());
                        }
                        catch
                        {
                            return DBNull.Value;
                        }
                        // NumberStyles.Any allows whitespace, signs, parentheses, a decimal point,
                        // thousands separators, an exponent and the culture's currency symbol; for
                        // example, "1.234,5" under "de-DE" parses to 1234.5.
                        NumberStyles numStyles = NumberStyles.Any;
                        double doubleResult = 0.0;
                        object stringResult = _origString.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(stringResult))
                            return DBNull.Value;
                        // The cast relies on a non-DBNull value of a String-typed operand being a
                        // string; text that does not parse yields DBNull.
                        if (double.TryParse((string)stringResult, numStyles, thisCulture, out doubleResult))
                        {
                            return doubleResult;
                        }
                        else
                        {
                            return DBNull.Value;
                        }
                    }

                case FormulaDataType.Boolean:
                    object boolObject = _origString.Evaluate(unsortedIndex);
                    if (Convert.IsDBNull(boolObject))
                        return DBNull.Value;
                    else
                        return ((bool)boolObject) ? 1.0 : 0.0;

                default:
                    // Any other formula type yields DBNull.
                    return DBNull.Value;
            }
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        public override int Decimals
        {
            get { return _origString.Decimals; }
        }

        public override bool Separator
        {
            get { return _origString.Separator; }
        }

        public override bool IsConstant
        {
            // Constant only when both the text and the culture are constant.
            get { return _origString.IsConstant && _cultureString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _origString.GetReferencedColumns(colRefs);
            _cultureString.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion
        {
            get
            {
                // The result is never below 3328 or below either operand's requirement.
                return Math.Max((ushort)3328, Math.Max(_origString.MinimumVersion, _cultureString.MinimumVersion));
            }
        }
        public override string Name { get { return "PARSENUMBER"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _origString.OriginalText(originalFormula), _cultureString.OriginalText(originalFormula) };
        }
    }
}
