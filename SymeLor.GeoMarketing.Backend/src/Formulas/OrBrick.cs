/*
 * Joins two or more boolean operands with a three-valued OR, in which DBNull marks an unknown
 * value. Construction checks the count and types on the raw operands, then folds each one and
 * hooks HandleEvent to it so operand events reappear with this brick as sender. Evaluate stops at
 * the first true operand. The metadata properties merge the operands: the largest Decimals and
 * MinimumVersion, any Separator, and constant only when all operands are constant.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class OrBrick : FormulaBrick
    {
        /// <summary>
        /// Folded operands in source order; the brick owns them and disposes them with itself.
        /// </summary>
        private FormulaBrick[] _children;

        /// <summary>
        /// Length spans position to eolPosition inclusive, so 5 and 12 give 8. Too few operands are
        /// reported at eolPosition.
        /// </summary>
        public OrBrick(List<FormulaBrick> children, int position, int eolPosition)
            : base(position, eolPosition - position + 1)
        {
            // Fewer than two operands is a parse error; there is no upper limit.
            if (children.Count < 2)
            {
                throw new ParseException("Err_TooFewParameters", eolPosition);
            }
            _children = children.ToArray();
            // Types are checked before folding, so a type error points at the operand as written.
            foreach (FormulaBrick child in _children)
            {
                if (child.Type() != FormulaDataType.Boolean)
                {
                    throw new ParseException("Err_ExpressionMustBeBoolean", child.Position);
                }
            }
            // Folding comes before registration, so the events heard come from the bricks that
            // Evaluate actually reads.
            for (int i = 0; i < _children.Length; ++i)
            {
                _children[i] = _children[i].CollapseConstants();
                EventHub.Register(HandleEvent, _children[i]);
            }
        }

        /// <summary>
        /// Passes on every operand event with its type and arguments unchanged; only the sender
        /// becomes this brick.
        /// </summary>
        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, object[] args)
        {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose()
        {
            if (_children != null)
            {
                foreach (FormulaBrick child in _children)
                {
                    child.Dispose();
                }
            }
            base.Dispose();
        }

        /// <summary>
        /// Three-valued OR: any true gives true even with nulls elsewhere; otherwise any null gives
        /// null, and false only if all are false. Example: (null, true) gives true, (null, false)
        /// gives null.
        /// </summary>
        public override object Evaluate(int unsortedIndex)
        {
            // Records that some operand was null, which matters only if no operand is true.
            // Example: (false, null, false) reaches the end with the flag set and gives DBNull.
            bool nullRefs = false;
            for (int i = 0; i < _children.Length; ++i)
            {
                object childValue = _children[i].Evaluate(unsortedIndex);
                if (Convert.IsDBNull(childValue))
                {
                    nullRefs = true;
                    continue;
                }
                // Returning at the first true skips evaluation of the operands after it.
                if ((bool)childValue)
                {
                    return true;
                }
            }
            if (nullRefs)
            {
                return DBNull.Value;
            }
            // Reached only when every operand was non-null and false.
            return false;
        }

        public override FormulaDataType Type()
        {
            return FormulaDataType.Boolean;
        }

        public override int Decimals
        {
            get
            {
                // The largest Decimals of any operand, starting from 0.
                int retVal = 0;
                foreach (FormulaBrick child in _children)
                {
                    retVal = Math.Max(retVal, child.Decimals);
                }
                return retVal;
            }
        }

        public override bool Separator
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (child.Separator)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The first non-constant operand makes the whole OR non-constant.
        /// </summary>
        public override bool IsConstant
        {
            get
            {
                foreach (FormulaBrick child in _children)
                {
                    if (!child.IsConstant)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            foreach (FormulaBrick child in _children)
            {
                child.GetReferencedColumns(colRefs);
            }
        }

        public override ushort MinimumVersion
        {
            get
            {
                // The result is never below 256.
                ushort retVal = 256;
                foreach (FormulaBrick child in _children)
                {
                    // Example: operands needing 512 and 0 give 512, while operands that all need
                    // less than 256 give 256.
                    retVal = Math.Max(retVal, child.MinimumVersion);
                }
                return retVal;
            }
        }
        public override string Name { get { return "OR"; } }

        /// <summary>
        /// Source text of each folded operand, one entry per operand in order.
        /// </summary>
        public override string[] Children(string originalFormula)
        {
            string[] childStrings = new string[_children.Length];
            for (int i = 0; i < _children.Length; ++i)
            {
                childStrings[i] = _children[i].OriginalText(originalFormula);
            }
            return childStrings;
        }
    }
}
