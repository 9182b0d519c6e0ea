/*
 * Takes the square root of one numeric sub-formula for each row. A null input stays null, and a
 * NaN result is also turned into null. The constructor checks for exactly one numeric argument,
 * keeps its collapsed form and relays all of its events. Every display property defers to that
 * argument.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class SqrtBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _argument;

        #endregion  //  Declarations

        #region Constructor

        /// <summary>
        /// The span covers position through eolPosition inclusive. A missing argument is reported
        /// at eolPosition, and an extra one at the second child.
        /// </summary>
        public SqrtBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            if (children.Count < 1)
                throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 1)
                throw new ParseException("Err_TooManyParameters", children[1].Position);
            _argument = children[0].CollapseConstants();
            if (_argument.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _argument.Position);

            // Every event type from the argument is relayed.
            EventHub.Register(HandleEvent, _argument);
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
            base.Dispose();
        }

        public override Object Evaluate(int unsortedIndex)
        {
            Object value = _argument.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(value))
                return value;

            // An input of 9 gives 3, and a negative input such as -4 gives NaN and therefore null.
            // The cast expects the child to yield a boxed double.
            double d = Math.Sqrt((double)value);
            if (Double.IsNaN(d))
                return DBNull.Value;
            return d;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            // An argument shown with 2 decimals gives a root shown with 2 decimals.
            get { return _argument.Decimals; }
        }

        public override Boolean Separator
        {
            get { return _argument.Separator; }
        }

        public override bool IsConstant
        {
            get { return _argument.IsConstant; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _argument.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return _argument.MinimumVersion; 
            }
        }
 
        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                return "SQRT";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            return new String[1] { _argument.OriginalText(originalFormula) };
        }

        #endregion  //  Children
    }
}
