/*
 * Takes the logarithm of a numeric argument in a numeric base for each row, with the argument
 * first and the base second. Both children are collapsed, type-checked and subscribed to. Every
 * event type from the argument is relayed, but from the base only DataChanged and
 * DataUpdatePending. Decimals and Separator follow the argument alone, while IsConstant and
 * MinimumVersion combine both children.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class LogBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _argument;
        private FormulaBrick _base;

        #endregion  //  Declarations

        #region Constructor

        public LogBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Exactly two arguments are required. A missing one is reported at eolPosition, and a
            // third one at that child's position.
            if (children.Count < 2)
                throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2)
                throw new ParseException("Err_TooManyParameters", children[2].Position);
            _argument = children[0].CollapseConstants();
            if (_argument.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _argument.Position);
            _base = children[1].CollapseConstants();
            if (_base.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _base.Position);

            EventHub.Register(HandleEvent, _argument);
            // Only data events pass through from the base, so a change in its decimals or
            // separator is not relayed; this matches Decimals and Separator, which read only the
            // argument.
            EventHub.Register(HandleEvent, _base, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _base, EventHub.EventType.DataUpdatePending);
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
            if (_base != null)
                _base.Dispose();
            base.Dispose();
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // The base is evaluated first, and a null base returns without evaluating the
            // argument.
            Object baseValue = _base.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(baseValue))
                return baseValue;
            Object argument = _argument.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(argument))
                return argument;

            // Math.Log(8, 2) gives 3. A negative argument or a base of 1 gives NaN, which becomes
            // null. An argument of 0 with a base above 1 gives negative infinity, which is
            // returned as is.
            double result = Math.Log((double)argument, (double)baseValue);
            if (Double.IsNaN(result))
                return DBNull.Value;
            return result;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            // The base's decimals are not taken into account.
            get { return _argument.Decimals; }
        }

        public override Boolean Separator
        {
            get { return _argument.Separator; }
        }

        public override bool IsConstant
        {
            get { return _argument.IsConstant && _base.IsConstant; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _argument.GetReferencedColumns(colRefs);
            _base.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return Math.Max(_argument.MinimumVersion, _base.MinimumVersion); 
            }
        }
 
        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                return "LOG";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            // The order matches the constructor: argument text, then base text.
            return new String[2] {
                _argument.OriginalText(originalFormula),
                _base.OriginalText(originalFormula)
                };
        }

        #endregion  //  Children
    }
}
