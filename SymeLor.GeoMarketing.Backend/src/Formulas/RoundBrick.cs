/*
 * Rounds a numeric argument, for each row, to a number of decimal places given by a second numeric
 * sub-formula. The place count is truncated to an integer and clamped to 0 through 15, both in
 * Evaluate and in Decimals, so a constant place count also sets the display precision. Every event
 * type from the argument is relayed, but from the place count only DataChanged and
 * DataUpdatePending.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class RoundBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _argument;
        private FormulaBrick _roundDecimals;

        #endregion  //  Declarations

        #region Constructor

        public RoundBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Two arguments are required. A missing one is reported at eolPosition, and a third
            // one at that child's position.
            if (children.Count < 2)
                throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2)
                throw new ParseException("Err_TooManyParameters", children[2].Position);
            _argument = children[0].CollapseConstants();
            if (_argument.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _argument.Position);
            _roundDecimals = children[1].CollapseConstants();
            if (_roundDecimals.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _roundDecimals.Position);

            EventHub.Register(HandleEvent, _argument);
            EventHub.Register(HandleEvent, _roundDecimals, EventHub.EventType.DataChanged);
            // Formatting events from the place count are not relayed; only its data changes affect
            // the result.
            EventHub.Register(HandleEvent, _roundDecimals, EventHub.EventType.DataUpdatePending);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, Object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        #endregion  //  Constructor

        #region Public Methods

        public override void Dispose()
        {
            if (_argument != null)
                _argument.Dispose();
            if (_roundDecimals != null)
                _roundDecimals.Dispose();
            base.Dispose();
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // A null argument returns before the place count is evaluated, and a null place count
            // also yields null.
            Object argument = _argument.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(argument))
                return argument;
            Object roundDecimals = _roundDecimals.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(roundDecimals))
                return roundDecimals;

            // The cast truncates toward zero, so a place count of 2.7 becomes 2 and -0.5 becomes
            // 0.
            int rd = (int)(double)roundDecimals;
            // Math.Round accepts only 0 to 15 digits, so 20 is clamped to 15 and -3 to 0.
            if (rd < 0) rd = 0;
            if (rd > 15) rd = 15;
            // Midpoints round away from zero rather than to even, so 2.5 at 0 places gives 3 and
            // -2.5 gives -3.
            return Math.Round((double)argument, rd, MidpointRounding.AwayFromZero);
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            get
            {
                // With a constant place count, the display decimals equal the clamped count, so
                // ROUND(x, 2) shows 2 decimals whatever x has; otherwise the argument's decimals
                // are used.
                if (_roundDecimals.IsConstant)
                {
                    // The constant subtree is evaluated with -1 as the row index, since no
                    // particular row applies.
                    int constRounding =  (int)(double)_roundDecimals.Evaluate(-1);
                    if (constRounding < 0) constRounding = 0;
                    if (constRounding > 15) constRounding = 15;
                    return constRounding;
                }
                return _argument.Decimals;
            }
        }

        public override Boolean Separator
        {
            get { return _argument.Separator; }
        }

        public override bool IsConstant
        {
            get { return _argument.IsConstant && _roundDecimals.IsConstant; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _argument.GetReferencedColumns(colRefs);
            _roundDecimals.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return Math.Max(_argument.MinimumVersion, _roundDecimals.MinimumVersion); 
            }
        }
 
        #endregion  //  Properties
 
        #region Name

        public override String Name
        {
            get
            {
                return "ROUND";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            return new String[2] {
                _argument.OriginalText(originalFormula),
                _roundDecimals.OriginalText(originalFormula)
                };
        }

        #endregion  //  Children
    }
}
