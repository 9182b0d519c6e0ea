/*
 * Raises a numeric base to a numeric exponent for each row, with the base first and the exponent
 * second. Both children are collapsed, type-checked and subscribed to. Every event type from the
 * base is relayed, but from the exponent only DataChanged and DataUpdatePending. Decimals and
 * Separator follow the base only, while IsConstant and MinimumVersion combine both children.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class PowBrick : FormulaBrick
    {
        #region Declarations

        private FormulaBrick _base;
        private FormulaBrick _exp;

        #endregion  //  Declarations

        #region Constructor

        public PowBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Exactly two arguments are accepted. A missing one is reported at eolPosition, and a
            // third one at that child's position.
            if (children.Count < 2)
                throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2)
                throw new ParseException("Err_TooManyParameters", children[2].Position);
            _base = children[0].CollapseConstants();
            if (_base.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _base.Position);
            _exp = children[1].CollapseConstants();
            if (_exp.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _exp.Position);

            EventHub.Register(HandleEvent, _base);
            // Formatting events from the exponent are not relayed, which matches Decimals and
            // Separator reading only the base.
            EventHub.Register(HandleEvent, _exp, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _exp, EventHub.EventType.DataUpdatePending);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, Object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        #endregion  //  Constructor

        #region Public Methods

        public override void Dispose()
        {
            if (_base != null)
                _base.Dispose();
            if (_exp != null)
                _exp.Dispose();
            base.Dispose();
        }

        public override Object Evaluate(int unsortedIndex)
        {
            // A null base returns before the exponent is evaluated, and a null exponent also
            // yields null.
            Object baseValue = _base.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(baseValue))
                return baseValue;
            Object expValue = _exp.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(expValue))
                return expValue;

            // Math.Pow(2, 3) gives 8. A negative base with a fractional exponent, such as -8 to
            // the 0.5, gives NaN and so null, while 0 to the power -1 gives infinity, which is
            // returned unchanged.
            double r = Math.Pow((double)baseValue, (double)expValue);
            if (Double.IsNaN(r))
                return DBNull.Value;
            return r;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Numeric;
        }

        #endregion  //  Public Methods

        #region Properties

        public override int Decimals
        {
            // A base with 2 decimals gives a result shown with 2 decimals, whatever the exponent.
            get { return _base.Decimals; }
        }

        public override Boolean Separator
        {
            get { return _base.Separator; }
        }

        public override bool IsConstant
        {
            get { return _base.IsConstant && _exp.IsConstant; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            _base.GetReferencedColumns(colRefs);
            _exp.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion 
        { 
            get 
            { 
                return Math.Max(_base.MinimumVersion, _exp.MinimumVersion); 
            }
        }
 
        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                return "POW";
            }
        }

        #endregion  //  Name

        #region Children

        public override String[] Children(String originalFormula)
        {
            return new String[2] {
                _base.OriginalText(originalFormula),
                _exp.OriginalText(originalFormula)
                };
        }

        #endregion  //  Children
    }
}
