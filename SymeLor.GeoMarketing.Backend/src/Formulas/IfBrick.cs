/*
 * Evaluates a three-argument conditional in a formula: a Boolean condition chooses, per row,
 * between a then and an else expression. The constructor checks the argument count and the
 * condition's type, folds constants in each argument and reconciles differing branch types by
 * wrapping the numeric branch in a StringCastBrick, which makes the result a String. Every event
 * from the three children is relayed unchanged as this brick's own event. Evaluate computes the
 * condition first and then only the branch it selects.
 */
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class IfBrick : FormulaBrick
    {
        FormulaBrick _condition;
        FormulaBrick _thenExpression;
        FormulaBrick _elseExpression;
        FormulaDataType _type;

        public IfBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Too few arguments are reported at the end of the call and too many at the fourth
            // argument's position.
            if (children.Count < 3)
                throw new ParseException("Err_TooFewParameters", eolPosition);
            else if (children.Count > 3)
                throw new ParseException("Err_TooManyParameters", children[3].Position);

            // Constants are collapsed before the Boolean check, so the check applies to the folded
            // expression.
            _condition = children[0].CollapseConstants();
            if (_condition.Type() != FormulaDataType.Boolean)
                throw new ParseException("Err_ExpressionMustBeBoolean", _condition.Position);
            _thenExpression = children[1].CollapseConstants();
            _elseExpression = children[2].CollapseConstants();

            _type = _thenExpression.Type();
            // Mixed numeric and string branches become String: with a numeric then and a string
            // else, the then branch is wrapped; otherwise the else branch is. A Boolean on either
            // side of a mismatch is rejected at the then branch's position.
            if (_thenExpression.Type() != _elseExpression.Type())
            {
                if (_thenExpression.Type() == FormulaDataType.Boolean || _elseExpression.Type() == FormulaDataType.Boolean)
                    throw new ParseException("Err_TypeMismatch", _thenExpression.Position);

                if (_thenExpression.Type() == FormulaDataType.Numeric)
                    _thenExpression = new StringCastBrick(_thenExpression).CollapseConstants();
                else
                    _elseExpression = new StringCastBrick(_elseExpression).CollapseConstants();

                _type = FormulaDataType.String;
            }

            // Registration comes after any wrapping, so HandleEvent listens to the StringCastBrick
            // rather than the brick it replaced.
            EventHub.Register(HandleEvent, _condition);
            EventHub.Register(HandleEvent, _thenExpression);
            EventHub.Register(HandleEvent, _elseExpression);
        }

        void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, params object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_condition != null)
                _condition.Dispose();
            if (_thenExpression != null)
                _thenExpression.Dispose();
            if (_elseExpression != null)
                _elseExpression.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A DBNull condition yields DBNull without evaluating either branch; otherwise only the
        /// chosen branch is evaluated.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            object cond = _condition.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(cond))
                return cond;
            else if ((bool)cond)
                return _thenExpression.Evaluate(unsortedIndex);
            return _elseExpression.Evaluate(unsortedIndex);
        }

        public override FormulaDataType Type()
        {
            return _type;
        }

        /// <summary>
        /// Either branch may be returned, so the wider setting wins: 2 and 0 decimals give 2.
        /// </summary>
        public override int Decimals
        {
            get { return Math.Max(_thenExpression.Decimals, _elseExpression.Decimals); }
        }

        /// <summary>
        /// Shown if either branch shows a thousand separator.
        /// </summary>
        public override bool Separator
        {
            get { return _thenExpression.Separator | _elseExpression.Separator; }
        }

        /// <summary>
        /// Index -1 is used to evaluate children outside any row. With a non-constant condition,
        /// the result is constant only when both branches are constant DBNull, since the answer is
        /// then DBNull for every row. With a constant condition, a DBNull condition makes the
        /// result constant DBNull; otherwise only the chosen branch's constancy counts.
        /// </summary>
        public override bool IsConstant
        {
            get
            {
                if (!_condition.IsConstant)
                {
                    // Type must be convertible both to text and to number
                    if (_thenExpression.IsConstant && _elseExpression.IsConstant &&
                        Convert.IsDBNull(_thenExpression.Evaluate(-1)) && Convert.IsDBNull(_elseExpression.Evaluate(-1)))
                        return true;
                    return false;
                }
                object cond = _condition.Evaluate(-1);
                if (Convert.IsDBNull(cond))
                    return true;
                if ((bool)cond)
                    return _thenExpression.IsConstant;
                return _elseExpression.IsConstant;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _condition.GetReferencedColumns(colRefs);
            _thenExpression.GetReferencedColumns(colRefs);
            _elseExpression.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// The highest requirement among the three children.
        /// </summary>
        public override ushort MinimumVersion
        {
            get { return Math.Max(_condition.MinimumVersion, Math.Max(_thenExpression.MinimumVersion, _elseExpression.MinimumVersion)); }
        }

        public override string Name
        {
            get { return "IF"; }
        }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _condition.OriginalText(originalFormula), _thenExpression.OriginalText(originalFormula), 
                _elseExpression.OriginalText(originalFormula) };
        }
    }
}
