/*
 * Implements nine text functions of the formula language as bricks: LEFT, RIGHT, FIRSTINDEX,
 * CONTAINS, MATCHES, TOUPPER, TOLOWER, TOMIXED and TONUMBER. Each constructor takes the parsed
 * argument bricks. It checks their count and type, throwing a ParseException with a message key
 * and a formula position, collapses them, and registers on EventHub so their events are fired
 * again with the brick as sender. Evaluate is called with a row index, evaluates the arguments
 * with that same index, and either passes DBNull on or maps it to a fixed result. Decimals,
 * Separator, IsConstant, MinimumVersion, GetReferencedColumns and Children are derived from the
 * arguments, and Dispose disposes the arguments before the base.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

#endregion

namespace SymeLor.GeoMarketing.Backend.Formulas {
    /// <summary>
    /// LEFT(text, length) returns the first characters of its text argument. The two argument
    /// bricks are disposed together with this brick, and its events follow theirs.
    /// </summary>
    public class LeftBrick : FormulaBrick {
        /// <summary>
        /// Text argument after collapsing. A numeric argument is wrapped in a StringCastBrick
        /// first, which is why Evaluate can cast its value to string.
        /// </summary>
        private FormulaBrick _origString;
        /// <summary>
        /// Character count, collapsed and then checked to be Numeric.
        /// </summary>
        private FormulaBrick _length;

        /// <summary>
        /// The span passed to the base runs from the function's position to its end-of-line
        /// position inclusive, so position 10 and eolPosition 24 give a length of 15.
        /// </summary>
        public LeftBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            // Missing arguments are reported at the end position, since there is no argument to
            // point at. Extra arguments are reported at the first surplus one.
            if (children.Count < 2) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2) throw new ParseException("Err_TooManyParameters", children[2].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    // A numeric first argument is wrapped in a cast so the result is always text.
                    // Any other type is a parse error.
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // The length is collapsed before its type is checked, so a type error points at the
            // collapsed brick's position.
            _length = children[1].CollapseConstants();
            if (_length.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _length.Position);

            // Handlers are registered only after both arguments pass validation, so a constructor
            // that throws leaves no handlers registered for this brick.
            EventHub.Register(HandleEvent, _origString);
            // Only data events of the length are forwarded. Every event of the string argument is
            // passed on, because Decimals and Separator are taken from it.
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataUpdatePending);
        }

        /// <summary>
        /// Fires the child's event again with this brick as sender and keeps the transaction, type,
        /// post flag and arguments unchanged. Anyone listening to this brick therefore hears about
        /// changes to either argument.
        /// </summary>
        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        /// <summary>
        /// The null checks guard fields that are still unassigned. Each argument is disposed before
        /// the base.
        /// </summary>
        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            if (_length != null) _length.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The text is evaluated first, and a null text returns DBNull without evaluating the
        /// length. For example, LEFT("abcdef", 3.6) rounds the length to 4 and gives "abcd".
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object origString = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(origString)) return origString;
            string s = (string) origString;

            object length = _length.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(length)) return length;
            // The length is rounded to the nearest integer before clamping. Math.Round uses
            // banker's rounding, so 2.5 gives 2 and 3.5 gives 4.
            int l = (int) Math.Round((double) length);

            // A negative length is clamped to 0 and a length past the end is clamped to the
            // string's length, so Substring never throws. For example, LEFT("abc", 5) gives "abc"
            // and LEFT("abc", -1) gives "".
            if (l < 0) l = 0;
            if (l > s.Length) l = s.Length;

            return s.Substring(0, l);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.String;
        }

        /// <summary>
        /// Decimals and Separator come from the text argument, so a number cast to text keeps its
        /// formatting hints through LEFT.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        /// <summary>
        /// The result is constant only when both arguments are; a column reference in either makes
        /// it vary per row.
        /// </summary>
        public override bool IsConstant {
            get { return _origString.IsConstant && _length.IsConstant; }
        }

        /// <summary>
        /// Both arguments add their column references to the shared dictionary, so the caller gets
        /// the union for the whole call.
        /// </summary>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
            _length.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// The required version is the higher of the two arguments' versions.
        /// </summary>
        public override ushort MinimumVersion {
            get { return Math.Max(_origString.MinimumVersion, _length.MinimumVersion); }
        }

        public override string Name {
            get { return "LEFT"; }
        }

        /// <summary>
        /// Returns each argument's source text, cut from the given formula, in argument order.
        /// </summary>
        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula), _length.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// RIGHT(text, length) returns the last characters of its text argument. Validation, numeric
    /// casting, event forwarding and disposal are the same as in LEFT.
    /// </summary>
    public class RightBrick : FormulaBrick {
        /// <summary>
        /// Text argument, collapsed and cast from numeric where needed.
        /// </summary>
        private FormulaBrick _origString;
        /// <summary>
        /// Count of trailing characters to keep, checked to be Numeric.
        /// </summary>
        private FormulaBrick _length;

        public RightBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 2) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2) throw new ParseException("Err_TooManyParameters", children[2].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            _length = children[1].CollapseConstants();
            if (_length.Type() != FormulaDataType.Numeric)
                throw new ParseException("Err_ExpressionMustBeNumeric", _length.Position);

            EventHub.Register(HandleEvent, _origString);
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataChanged);
            EventHub.Register(HandleEvent, _length, EventHub.EventType.DataUpdatePending);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            if (_length != null) _length.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A null text, and then a null length, each return DBNull, in that order. The length is
        /// rounded to the nearest integer in the same way as in LEFT.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object origString = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(origString)) return origString;
            string s = (string) origString;

            object length = _length.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(length)) return length;
            // Example: RIGHT("abcdef", 1.6) rounds the length to 2, so start is 6 - 2 = 4 and the
            // result is "ef".
            int l = (int) Math.Round((double) length);

            // Takes the last l characters. A length larger than the string drives start below
            // zero, which is clamped to 0 and returns the whole string. A negative length drives
            // start past the end, which is clamped to s.Length and returns "". For example,
            // RIGHT("abc", 2) gives "bc", and RIGHT("abc", -1) gives "".
            int start = s.Length - l;
            if (start < 0) start = 0;
            if (start > s.Length) start = s.Length;

            return s.Substring(start);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.String;
        }

        /// <summary>
        /// Formatting hints follow the text argument, as in LEFT.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        /// <summary>
        /// The result is constant only if both the text and the length are constant.
        /// </summary>
        public override bool IsConstant {
            get { return _origString.IsConstant && _length.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
            _length.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return Math.Max(_origString.MinimumVersion, _length.MinimumVersion); }
        }

        public override string Name {
            get { return "RIGHT"; }
        }

        /// <summary>
        /// Source text of the two arguments, in argument order.
        /// </summary>
        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula), _length.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// FIRSTINDEX(text, search) returns the position of the first occurrence of the search text as
    /// a number. Both arguments must be strings, and numeric ones are cast to text.
    /// </summary>
    public class FirstIndexBrick : FormulaBrick {
        /// <summary>
        /// Text that is searched in.
        /// </summary>
        private FormulaBrick _haystack;
        /// <summary>
        /// Text that is searched for.
        /// </summary>
        private FormulaBrick _needle;

        public FirstIndexBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 2) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2) throw new ParseException("Err_TooManyParameters", children[2].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _haystack = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _haystack = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // The second argument gets the same numeric-to-text cast as the first, so a number can
            // also be searched for.
            child = children[1];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _needle = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _needle = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // Both arguments register without an event type filter, unlike the length in LEFT and
            // RIGHT.
            EventHub.Register(HandleEvent, _haystack);
            EventHub.Register(HandleEvent, _needle);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_haystack != null) _haystack.Dispose();
            if (_needle != null) _needle.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// The result is always a double to match the Numeric type. For example,
        /// FIRSTINDEX("banana", "na") gives 2.0.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object haystackObj = _haystack.Evaluate(unsortedIndex);
            // A null on either side gives -1, the same as "not found", so callers cannot tell the
            // two apart.
            if (Convert.IsDBNull(haystackObj)) return -1.0;
            string haystack = (string) haystackObj;

            object needleObj = _needle.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(needleObj)) return -1.0;
            string needle = (string) needleObj;

            // The result is zero-based: FIRSTINDEX("abc", "b") gives 1. String.IndexOf(string)
            // compares with the current culture, and an empty needle gives 0.
            return (double) haystack.IndexOf(needle);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Numeric;
        }


        /// <summary>
        /// Decimals is 0 and Separator is false because the result is a whole-number index; it does
        /// not take the text's formatting.
        /// </summary>
        public override int Decimals {
            get { return 0; }
        }

        public override bool Separator {
            get { return false; }
        }

        /// <summary>
        /// The result is constant only when both the text and the search text are constant.
        /// </summary>
        public override bool IsConstant {
            get { return _haystack.IsConstant && _needle.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _haystack.GetReferencedColumns(colRefs);
            _needle.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// The result needs the highest version that either argument needs.
        /// </summary>
        public override ushort MinimumVersion {
            get { return Math.Max(_haystack.MinimumVersion, _needle.MinimumVersion); }
        }

        public override string Name {
            get { return "FIRSTINDEX"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_haystack.OriginalText(originalFormula), _needle.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// CONTAINS(text, search) is a Boolean test that the search text occurs in the text. The
    /// arguments are validated and cast in the same way as in FIRSTINDEX.
    /// </summary>
    public class ContainsBrick : FormulaBrick {
        private FormulaBrick _haystack;
        private FormulaBrick _needle;

        public ContainsBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 2) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2) throw new ParseException("Err_TooManyParameters", children[2].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _haystack = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _haystack = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            child = children[1];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _needle = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _needle = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // Both arguments register without an event type filter.
            EventHub.Register(HandleEvent, _haystack);
            EventHub.Register(HandleEvent, _needle);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_haystack != null) _haystack.Dispose();
            if (_needle != null) _needle.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Returns a boxed bool. CONTAINS("banana", "nan") is true, while CONTAINS("banana", "NA")
        /// is false because the comparison is case-sensitive.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object haystackObj = _haystack.Evaluate(unsortedIndex);
            // A null on either side counts as not contained.
            if (Convert.IsDBNull(haystackObj)) return false;
            string haystack = (string) haystackObj;

            object needleObj = _needle.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(needleObj)) return false;
            string needle = (string) needleObj;

            // An empty needle is always contained. The comparison uses the current culture, as in
            // FIRSTINDEX.
            return haystack.IndexOf(needle) >= 0;
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Boolean;
        }


        /// <summary>
        /// Decimals is 0 and there is no separator, since the result is a Boolean.
        /// </summary>
        public override int Decimals {
            get { return 0; }
        }

        public override bool Separator {
            get { return false; }
        }

        /// <summary>
        /// The result is constant only when both arguments are.
        /// </summary>
        public override bool IsConstant {
            get { return _haystack.IsConstant && _needle.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _haystack.GetReferencedColumns(colRefs);
            _needle.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return Math.Max(_haystack.MinimumVersion, _needle.MinimumVersion); }
        }

        public override string Name {
            get { return "CONTAINS"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_haystack.OriginalText(originalFormula), _needle.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// MATCHES(text, pattern) is a wildcard test. A * matches any run of characters, ? matches
    /// exactly one, every other character is literal, and the whole text must match.
    /// </summary>
    public class MatchesBrick : FormulaBrick {
        /// <summary>
        /// Text argument that is tested against the pattern.
        /// </summary>
        private FormulaBrick _string;
        /// <summary>
        /// Pattern argument. When it is constant, it is turned into _regex once in the constructor.
        /// </summary>
        private FormulaBrick _pattern;
        private Regex _regex; // assigned to only if the pattern is constant and not null

        public MatchesBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 2) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 2) throw new ParseException("Err_TooManyParameters", children[2].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _string = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _string = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            child = children[1];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _pattern = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _pattern = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // A constant pattern is compiled once here, so per-row evaluation only runs the match.
            // NullBrick is excluded because its value cannot be cast to a string; Evaluate returns
            // false for it before the cached regex is ever read.
            if (_pattern.IsConstant && !(_pattern is NullBrick)) {
                // This wild star converted to regex to evaluate a lot faster.
                _regex = new Regex(ToRegex((string) _pattern.Evaluate(0)),
                    RegexOptions.Compiled | RegexOptions.Singleline);
            }

            // Both arguments register without an event type filter.
            EventHub.Register(HandleEvent, _string);
            EventHub.Register(HandleEvent, _pattern);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_string != null) _string.Dispose();
            if (_pattern != null) _pattern.Dispose();
            base.Dispose();
        }

        // returns a regex string for the wild card on pattern
        private string ToRegex(string pattern) {
            // Escape turns regex metacharacters in the user text into literals, so "." or "(" in a
            // pattern match only themselves. A * and a ? come out as \* and \?, which the next
            // steps rewrite.
            pattern = System.Text.RegularExpressions.Regex.Escape(pattern);
            pattern = pattern.Replace("\\*", ".*");
            // Replace is run after the star rewrite. This order matters because "\\*" and "\\?"
            // are distinct escaped sequences, so neither rewrite can produce text that the other
            // would match.
            pattern = pattern.Replace("\\?", ".");
            // The anchors force a whole-text match. For example, "a*b?" escapes to a\*b\?, becomes
            // a.*b. and then ^a.*b.$, which matches "axxbz" but not "axxb". Without Multiline, $
            // also matches before a final newline, so "abc" matches "abc\n".
            return "^" + pattern + "$";
        }

        /// <summary>
        /// The text is evaluated first, and a null text returns false before the pattern is read.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object strObj = _string.Evaluate(unsortedIndex);
            // A null string never matches, even for a pattern of "*".
            if (Convert.IsDBNull(strObj)) return false;
            string str = (string) strObj;

            // Checked before the cached regex, because a null pattern leaves _regex unassigned and
            // would otherwise fall into the per-row path below.
            if (_pattern is NullBrick) return false;

            // A non-constant pattern is evaluated for each row, and its regex text is rebuilt on
            // every call.
            if (_regex == null) {
                object patternObj = _pattern.Evaluate(unsortedIndex);
                // A null pattern value for this row gives false, just as a null text does.
                if (Convert.IsDBNull(patternObj)) return false;
                string pattern = (string) patternObj;

                // Singleline lets "." match newlines, so a star spans line breaks just as it does
                // in the compiled regex.
                return Regex.IsMatch(str, ToRegex(pattern), RegexOptions.Singleline);
            }

            // Matching is case-sensitive because no IgnoreCase option is set, so "A*" does not
            // match "apple".
            return _regex.IsMatch(str);
        }

        public override FormulaDataType Type() {
            return FormulaDataType.Boolean;
        }

        /// <summary>
        /// The result is a Boolean, so it has no decimals and no separator.
        /// </summary>
        public override int Decimals {
            get { return 0; }
        }

        public override bool Separator {
            get { return false; }
        }

        /// <summary>
        /// The result is constant only when both the text and the pattern are constant.
        /// </summary>
        public override bool IsConstant {
            get { return _string.IsConstant && _pattern.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _string.GetReferencedColumns(colRefs);
            _pattern.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return Math.Max(_string.MinimumVersion, _pattern.MinimumVersion); }
        }

        public override string Name {
            get { return "MATCHES"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_string.OriginalText(originalFormula), _pattern.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// TOUPPER(text) upper-cases its single argument, which is either a string or a number cast to
    /// text.
    /// </summary>
    public class ToUpperBrick : FormulaBrick {
        private FormulaBrick _origString;

        public ToUpperBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            // Exactly one argument is accepted. Having none is reported at the end position; a
            // second argument is reported at its own position.
            if (children.Count < 1) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 1) throw new ParseException("Err_TooManyParameters", children[1].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            // The single argument registers without an event type filter.
            EventHub.Register(HandleEvent, _origString);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A null value stays DBNull instead of becoming empty text. For example, TOUPPER("abc")
        /// gives "ABC".
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object origString = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(origString)) return origString;
            // ToUpper and ToLower use the current culture, so the result can vary by machine
            // locale. For example, the letter i behaves differently under a Turkish locale.
            return ((string) origString).ToUpper();
        }

        public override FormulaDataType Type() {
            return FormulaDataType.String;
        }

        /// <summary>
        /// Decimals and Separator follow the argument, so a number cast to text keeps its hints.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        /// <summary>
        /// The result is constant exactly when the argument is.
        /// </summary>
        public override bool IsConstant {
            get { return _origString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return _origString.MinimumVersion; }
        }

        public override string Name {
            get { return "TOUPPER"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// TOLOWER(text) lower-cases its single argument. Validation, events and the derived properties
    /// are the same as in TOUPPER.
    /// </summary>
    public class ToLowerBrick : FormulaBrick {
        private FormulaBrick _origString;

        public ToLowerBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 1) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 1) throw new ParseException("Err_TooManyParameters", children[1].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            EventHub.Register(HandleEvent, _origString);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex) {
            object origString = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(origString)) return origString;
            // A null value passes through as DBNull. For example, TOLOWER("ABC") gives "abc".
            return ((string) origString).ToLower();
        }

        public override FormulaDataType Type() {
            return FormulaDataType.String;
        }

        /// <summary>
        /// Formatting hints follow the argument.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        public override bool IsConstant {
            get { return _origString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return _origString.MinimumVersion; }
        }

        public override string Name {
            get { return "TOLOWER"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// TOMIXED(text) capitalizes the first letter of each word and lower-cases the rest of it. The
    /// argument is handled in the same way as in TOUPPER.
    /// </summary>
    public class ToMixedBrick : FormulaBrick {
        private FormulaBrick _origString;

        /// <exception cref="ParseException"/>
        public ToMixedBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 1) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 1) throw new ParseException("Err_TooManyParameters", children[1].Position);

            FormulaBrick child = children[0];
            switch (child.Type()) {
                case FormulaDataType.Numeric:
                    _origString = new StringCastBrick(child).CollapseConstants();
                    break;
                case FormulaDataType.String:
                    _origString = child.CollapseConstants();
                    break;
                default:
                    throw new ParseException("Err_ExpressionMustBeString", child.Position);
            }

            EventHub.Register(HandleEvent, _origString);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            EventHub.FireEvent(ta, this, type, postEvent, args);
        }

        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// A null value passes through as DBNull before any normalization or case change.
        /// </summary>
        public override object Evaluate(int unsortedIndex) {
            object origString = _origString.Evaluate(unsortedIndex);
            if (Convert.IsDBNull(origString)) return origString;

            // The string is normalized first, so a letter followed by a combining accent becomes a
            // single character where possible, and it then counts as one letter below.
            string input = ((string) origString).Normalize();

            bool newWord = true; // Beginning of a sentence.
            // The builder is edited in place one char at a time. Each letter is replaced by
            // exactly one char, so the indexes stay aligned with the input.
            StringBuilder sb = new StringBuilder(input);
            // Trace for "hELLO wORLD": h is upper-cased and ELLO lower-cased; the space sets
            // newWord, W stays upper and ORLD is lower-cased, which gives "Hello World".
            for (int i = 0; i < sb.Length; i++) {
                char character = sb[i];
                // A word starts after any character that is neither a letter nor a digit, so
                // "o'neil mc-doe" becomes "O'Neil Mc-Doe". Digits continue a word, so "3rd" stays
                // "3rd" and is not turned into "3Rd".
                if (Char.IsLetter(character)) {
                    // Char.ToUpper and Char.ToLower use the current culture.
                    sb[i] = newWord ? Char.ToUpper(character) : Char.ToLower(character);
                    newWord = false;
                }
                else if (Char.IsDigit(character)) {
                    newWord = false;
                } else {
                    // Any char that is neither a letter nor a digit starts a new word, including a
                    // surrogate half. A letter right after a character outside the basic plane is
                    // therefore capitalized.
                    newWord = true;
                }
            }
            return sb.ToString();
        }

        public override FormulaDataType Type() {
            return FormulaDataType.String;
        }

        /// <summary>
        /// Formatting hints follow the argument.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        public override bool IsConstant {
            get { return _origString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
        }

        public override ushort MinimumVersion {
            get { return _origString.MinimumVersion; }
        }

        public override string Name {
            get { return "TOMIXED"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula)};
        }
    }

    /// <summary>
    /// TONUMBER(value) converts a number, a text or a Boolean into a number. Other types and text
    /// that cannot be parsed give DBNull.
    /// </summary>
    public class ToNumberBrick : FormulaBrick {
        /// <summary>
        /// The argument as collapsed; it can be of any type, despite the field's name.
        /// </summary>
        private FormulaBrick _origString;

        /// <exception cref="ParseException"/>
        public ToNumberBrick(List<FormulaBrick> children, int position, int eolPosition) : base(position,
            eolPosition - position + 1) {
            if (children.Count < 1) throw new ParseException("Err_TooFewParameters", eolPosition);
            if (children.Count > 1) throw new ParseException("Err_TooManyParameters", children[1].Position);

            // The argument type is not checked here. Number, String and Boolean are converted in
            // Evaluate, and any other type evaluates to null instead of failing the parse.
            _origString = children[0].CollapseConstants();

            // The single argument registers without an event type filter, and HandleEvent remaps
            // the event types.
            EventHub.Register(HandleEvent, _origString);
        }

        /// <summary>
        /// The child is not always a string, so every event other than DataUpdatePending is
        /// forwarded as DataChanged. A change of the child's type or format then shows up only as
        /// changed data.
        /// </summary>
        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent,
            object[] args) {
            if (type == EventHub.EventType.DataUpdatePending)
                EventHub.FireEvent(ta, this, EventHub.EventType.DataUpdatePending, postEvent, args);
            else
                EventHub.FireEvent(ta, this, EventHub.EventType.DataChanged, postEvent, args);
        }

        public override void Dispose() {
            if (_origString != null) _origString.Dispose();
            base.Dispose();
        }

        public override object Evaluate(int unsortedIndex) {
            // The switch is on the child's static type, so each branch can cast its result without
            // checking it.
            switch (_origString.Type()) {
                // A numeric argument passes through unchanged, and so does its DBNull.
                case FormulaDataType.Numeric:
                    return _origString.Evaluate(unsortedIndex);
                case FormulaDataType.String: {
                        double d = 0.0;
                        object origString = _origString.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(origString)) {
                            return DBNull.Value;
                        }

                        // NumberStyles.Any with the invariant culture accepts a dot as the decimal
                        // point, thousands separators, currency symbols, exponents and parentheses
                        // for negatives. For example, "(1,234.5)" gives -1234.5. Text that cannot
                        // be parsed yields null rather than 0.
                        if (Double.TryParse((string) origString, NumberStyles.Any, CultureInfo.InvariantCulture,
                            out d)) {
                            // The comma counts as a thousands separator under the invariant
                            // culture, so "12,5" parses as 125. Surrounding spaces are allowed, so
                            // " 42 " gives 42.
                            return d;
                        }
                        // Empty text also fails to parse and ends up here.
                        return DBNull.Value;
                    }
                case FormulaDataType.Boolean: {
                        object origString = _origString.Evaluate(unsortedIndex);
                        if (Convert.IsDBNull(origString)) {
                            return DBNull.Value;
                        }
                        // true maps to 1.0 and false to 0.0, so yes/no columns can be summed.
                        return (bool)origString ? 1.0 : 0.0;
                    }
                // Any other data type gives DBNull for every row.
                default:
                    return DBNull.Value;
            }
        }

        /// <summary>
        /// The type is Numeric whatever the argument's type, so enclosing bricks can treat the
        /// result as a number.
        /// </summary>
        public override FormulaDataType Type() {
            return FormulaDataType.Numeric;
        }

        /// <summary>
        /// Decimals and Separator are taken from the argument whatever its type; for a text
        /// argument, that means whatever the text brick reports.
        /// </summary>
        public override int Decimals {
            get { return _origString.Decimals; }
        }

        public override bool Separator {
            get { return _origString.Separator; }
        }

        /// <summary>
        /// The result is constant whenever the argument is, so TONUMBER("5") is constant.
        /// </summary>
        public override bool IsConstant {
            get { return _origString.IsConstant; }
        }

        public override void GetReferencedColumns(Dictionary<int, bool> colRefs) {
            _origString.GetReferencedColumns(colRefs);
        }

        /// <summary>
        /// The version requirement is the argument's own requirement.
        /// </summary>
        public override ushort MinimumVersion {
            get { return _origString.MinimumVersion; }
        }

        public override string Name {
            get { return "TONUMBER"; }
        }

        public override string[] Children(string originalFormula) {
            return new string[] {_origString.OriginalText(originalFormula)};
        }
    }
}
