/*
 * Abstract base for the nodes of a parsed formula. Each node records the span of formula text it
 * came from, evaluates to a value for a row index, reports its data type and the columns it reads,
 * and can be replaced by a literal node when it is constant. CollapseConstants and MakeConstant do
 * that replacement, carrying position, decimals, separator and minimum version over to a
 * StringBrick, NumberBrick, TrueBrick, FalseBrick or NullBrick, and they dispose the node that was
 * replaced. Disposing a node, directly or through the finalizer, deregisters it from EventHub.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Backend;

namespace SymeLor.GeoMarketing.Backend.Formulas {
    public abstract class FormulaBrick : IEventSource, IDisposable
    {    
        /// <summary>
        /// Start offset and character count of this node's text in the formula string; OriginalText
        /// needs both to lie inside the string it is given, or Substring throws.
        /// </summary>
        private int _position;
        private int _length;
        
        public abstract int Decimals { get; }

        public abstract bool Separator { get; }

        public abstract object Evaluate(int unsortedIndex);
        public abstract FormulaDataType Type();
        public abstract string Name { get; }
        public abstract string[] Children(string originalFormula);
        public abstract bool IsConstant { get; }
        public abstract void GetReferencedColumns(Dictionary<int, bool> colRefs);
        public abstract ushort MinimumVersion { get; }

        public FormulaBrick(int position, int length) {
            _position = position; _length = length;
        }

        public virtual int Position {
            get {
                return _position;
            }
        }

        public virtual int Length {
            get {
                return _length;
            }
        }

        public virtual string OriginalText(string formulaString) {
            return formulaString.Substring(_position, _length);
        }

        public virtual FormulaType FormulaType { get { return FormulaType.Expression; } }

        public FormulaBrick CollapseConstants() {
            if (IsConstant)
                return MakeConstant(this);
            return this;
        }

        /// <summary>
        /// Once a column is marked as a global reference it stays true, because a non-global
        /// reference only writes false when the id is absent. For example, the calls (5,false),
        /// (5,true), (5,false) leave colRefs[5] as true.
        /// </summary>
        protected static void AddColRef(Dictionary<int, bool> colRefs, int colId, bool globalRef) {
            if (globalRef)
                colRefs[colId] = true;
            else {
                if (!colRefs.ContainsKey(colId))
                    colRefs[colId] = false;
            }
        }

        public static FormulaBrick MakeConstant(FormulaBrick fb) {
            string str;
            object obj;
            // The index -1 is passed in place of a row, so this is only meaningful for nodes whose
            // value does not depend on a row.
            obj = fb.Evaluate(-1);
            if (Convert.IsDBNull(obj) == false) {
                switch (fb.Type()) {
                    case FormulaDataType.String:
                        // An existing literal is returned as it is, so it is not rebuilt and then
                        // disposed.
                        if ((fb is StringBrick)) {
                            return fb;
                        }
                        // Rebuilds the literal text with its inner quotes doubled, so the value
                        // a"b becomes "a""b". The new StringBrick gets only the start position.
                        str = "\"" + ((string)obj).Replace("\"", "\"\"").ToString() + "\"";
                        StringBrick sb = new StringBrick(str, fb.Position);
                        sb._decimals = fb.Decimals;
                        sb._minimumVersion = fb.MinimumVersion;
                        sb._separator = fb.Separator;
                        // The old node is disposed only after its properties have been copied.
                        fb.Dispose();
                        return sb;
                    case FormulaDataType.Numeric:
                        if ((fb is NumberBrick)) {
                            return fb;
                        }
                        // The cast requires Evaluate to return a boxed double for numeric nodes;
                        // any other boxed type throws InvalidCastException.
                        NumberBrick nb = new NumberBrick((double)obj, fb.Position, fb.Length);
                        nb._decimals = fb.Decimals;
                        nb._minimumVersion = fb.MinimumVersion;
                        nb._separator = fb.Separator;
                        fb.Dispose();
                        return nb;
                    case FormulaDataType.Boolean:
                        if (fb is TrueBrick || fb is FalseBrick) return fb;
                        if ((bool)obj) {
                            TrueBrick tb = new TrueBrick(new List<FormulaBrick>(), fb.Position, fb.Length);
                            tb._minimumVersion = fb.MinimumVersion;
                            fb.Dispose();
                            return tb;
                        }
                        else {
                            FalseBrick fasb = new FalseBrick(new List<FormulaBrick>(), fb.Position, fb.Length);
                            fasb._minimumVersion = fb.MinimumVersion;
                            fb.Dispose();
                            return fasb;
                        }
                }
            }
            else if (fb is NullBrick) {
                return fb;
            } else {
                // A DBNull result becomes a NullBrick that keeps the original data type and
                // formatting settings.
                NullBrick nb2 = new NullBrick(fb.Type(), fb.Position, fb.Length, fb.MinimumVersion, fb.Decimals, fb.Separator);
                fb.Dispose();
                return nb2;
            }
            // Reached when the data type matches none of the three cases, which leaves the node
            // unchanged.
            return fb;
        }

        // part of interface IEventSource
        public object[] ChangePath
        {
            get { return null; }
        }

        // part if interface IEventSource
        public bool SaveForReplay(EventHub.EventType type)
        {
            return false;
        }

        public virtual void Dispose()
        {
            // Deregisters this node from every EventHub subscription, then suppresses finalization
            // so the finalizer does not run Dispose a second time.
            EventHub.DeregisterAllForListener(this);
            GC.SuppressFinalize(this);
        }

        ~FormulaBrick()
        {
            // Only reached when Dispose was never called, so an undisposed node still deregisters
            // when it is collected.
            Dispose();
        }
}
}
