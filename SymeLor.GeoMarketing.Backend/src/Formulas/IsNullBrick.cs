/*
 * Formula function ISNULL: yields true when its single argument evaluates to DBNull for the row
 * and false otherwise, so unlike the other operators here it never returns DBNull itself. The
 * constructor checks for exactly one argument, keeps it after CollapseConstants and re-raises its
 * DataChanged and DataUpdatePending events as coming from this brick. The remaining members pass
 * through to the child or report fixed boolean settings.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class IsNullBrick : FormulaBrick
    {
        private FormulaBrick _child;

        public IsNullBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // A missing argument is reported at the end of the call, a surplus one at the second
            // argument's position.
            if (children.Count < 1)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            if (children.Count > 1)
            {
                throw new ParseException("Err_TooManyParameters", children[1].Position);
            }
            _child = children[0].CollapseConstants();
            EventHub.Register(HandleEvent, _child, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _child, EventHub.EventType.DataUpdatePending);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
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
            object childValue = _child.Evaluate(unsortedIndex);
            // Convert.IsDBNull tests for DBNull.Value only; any other value, such as an empty
            // string or zero, gives false.
            if (Convert.IsDBNull(childValue))
            {
                return true;
            }
            return false;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Boolean;
        }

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
            // Constant exactly when the child is, since the result depends on nothing else.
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
                // At least 3072, or the child's requirement if that is higher.
                return Math.Max(_child.MinimumVersion, (ushort)3072);
            }
        }
        public override string Name { get { return "ISNULL"; } }

        public override string[] Children(string originalFormula)
        {
            return new string[] { _child.OriginalText(originalFormula) };
        }
    }
}
