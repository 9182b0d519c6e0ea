/*
 * Turns a formula's tokens into a tree of formula bricks for one layer, using a recursive-descent
 * parser with one token of lookahead. Parse reads the first token and then descends through
 * Expression, Additive, Term, Unary and Primary. Each level returns a brick and leaves the next
 * unconsumed token in _la. While parsing, it records the id of every referenced column with the
 * position of its first use, and every column-code token with its id; UncodeColumns later uses
 * those tokens to rewrite the text. Parse clears both records, so they always describe the latest
 * parse only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /// <summary>
    /// Builds the brick tree of a formula over a layer.
    /// Expression := Additive [ ("==" | "=" | "&lt;&gt;" | "!=" | "&lt;" | "&lt;=" | "&gt;" | "&gt;=") Additive ]
    /// Additive := Term { ("+" | "-") Term }, Term := Unary { ("*" | "/") Unary },
    /// Unary := "-" Unary | Primary,
    /// Primary := number | string | "(" Expression ")" | FUNCTION "(" [ Expression { "," Expression } ] ")"
    ///          | Column [ "." MODE [ "(" Column ")" ] ],
    /// Column := column code (A..Z, AA, ...) | "[" column id "]".
    /// Errors are thrown as ParseException with a message key and the text position.
    /// </summary>
    public class Parser
    {
        private readonly Scanner _scanner;
        /// <summary>
        /// The lookahead token: every rule decides by its kind, and only Get or Expect advance it.
        /// </summary>
        private Token _la;
        private Layer _layer;
        /// <summary>
        /// Set only when Parse completes without an exception, so a failed parse leaves the
        /// previous result in place.
        /// </summary>
        private FormulaBrick _result;
        // column id -> position of its first reference
        private readonly Dictionary<int, int> _referencedColumns = new Dictionary<int, int>();
        // column code tokens and the id of the column they name
        private readonly List<KeyValuePair<Token, int>> _columnCodes = new List<KeyValuePair<Token, int>>();

        public Parser(Scanner scanner)
        {
            _scanner = scanner;
        }

        /// <summary>
        /// Passed as it stands into column, area and length bricks, so assign it before Parse.
        /// </summary>
        public Layer Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// Root of the parsed formula; null before Parse.
        /// </summary>
        public FormulaBrick Result
        {
            get { return _result; }
        }

        /// <summary>
        /// Columns the formula reads: column id and the position of its first reference.
        /// </summary>
        public Dictionary<int, int> ReferencedColumns
        {
            get { return _referencedColumns; }
        }

        public void Parse()
        {
            _referencedColumns.Clear();
            _columnCodes.Clear();
            // An empty formula gives EOF at once and fails at position 0.
            _la = _scanner.Scan();
            if (_la.kind == Scanner.EOF)
                throw new ParseException("Err_InvalidExpression", 0);
            FormulaBrick result = Expression();
            // Input left over after a complete expression is an error at that token; for "A 1",
            // parsing stops after A, and the number at position 2 is reported. The built tree is
            // disposed first.
            if (_la.kind != Scanner.EOF)
            {
                result.Dispose();
                throw new ParseException("Err_InvalidExpression", _la.pos);
            }
            _result = result;
        }

        /// <summary>
        /// The formula with every column code replaced by the stored reference [id] of its column,
        /// so that it stays valid when columns move. Call after Parse, with the parsed text.
        /// </summary>
        public string UncodeColumns(string formula)
        {
            // Replacing from the last token backwards keeps the stored positions of earlier tokens
            // valid. For "A+B" with ids 7 and 12, B at position 2 becomes "A+[12]", and then A at
            // position 0 gives "[7]+[12]". The positions refer to the parsed text, so the same
            // string must be passed.
            StringBuilder sb = new StringBuilder(formula);
            for (int i = _columnCodes.Count - 1; i >= 0; i--)
            {
                Token t = _columnCodes[i].Key;
                sb.Remove(t.pos, t.val.Length);
                sb.Insert(t.pos, "[" + _columnCodes[i].Value.ToString(CultureInfo.InvariantCulture) + "]");
            }
            return sb.ToString();
        }

        private Token Get()
        {
            // Returns the current lookahead and scans the next token into _la.
            Token t = _la;
            _la = _scanner.Scan();
            return t;
        }

        private Token Expect(int kind)
        {
            // A mismatch is reported at the position of the unexpected token, not of the expected
            // one.
            if (_la.kind != kind)
                throw new ParseException("Err_InvalidExpression", _la.pos);
            return Get();
        }

        private FormulaBrick Expression()
        {
            FormulaBrick left = Additive();
            // Relies on the comparison token kinds forming one range from Eq to Geq. At most one
            // comparison is taken, so in "a<b<c" the second "<" stays in _la and Parse rejects it,
            // while "(a<b)<c" is accepted.
            int op = _la.kind;
            if (op < Scanner.Eq || op > Scanner.Geq)
                return left;
            Get();
            FormulaBrick right = Additive();
            switch (op)
            {
                case Scanner.Eq: return new EqBrick(left, right);
                case Scanner.Neq: return new NeqBrick(left, right);
                case Scanner.Less: return new LessBrick(left, right);
                case Scanner.Leq: return new LeqBrick(left, right);
                // a > b is b < a, a >= b is b <= a
                case Scanner.Greater: return new LessBrick(right, left);
                // Only Geq remains here, so it becomes b <= a.
                default: return new LeqBrick(right, left);
            }
        }

        private FormulaBrick Additive()
        {
            FormulaBrick left = Term();
            // The loop makes the operators left-associative: a-b-c is built as (a-b)-c.
            while (_la.kind == Scanner.Plus || _la.kind == Scanner.Minus)
            {
                int op = Get().kind;
                FormulaBrick right = Term();
                // Minus is always a subtraction, but plus turns into concatenation when either
                // side is typed String at parse time, so "x" + 1 yields a ConcatBrick.
                if (op == Scanner.Minus)
                    left = new SubtractBrick(left, right);
                else if (left.Type() == FormulaDataType.String || right.Type() == FormulaDataType.String)
                    left = new ConcatBrick(left, right);
                else
                    left = new AddBrick(left, right);
            }
            return left;
        }

        private FormulaBrick Term()
        {
            FormulaBrick left = Unary();
            while (_la.kind == Scanner.Times || _la.kind == Scanner.Divide)
            {
                int op = Get().kind;
                FormulaBrick right = Unary();
                if (op == Scanner.Times)
                    left = new MultiplyBrick(left, right);
                else
                    left = new DivideBrick(left, right);
            }
            return left;
        }

        private FormulaBrick Unary()
        {
            // A unary plus is dropped, so +A parses exactly as A.
            if (_la.kind == Scanner.Plus)
            {
                Get();
                return Unary();
            }
            if (_la.kind == Scanner.Minus)
            {
                Token minus = Get();
                // A minus directly before a number literal is folded into that literal; any other
                // operand becomes 0 minus the operand, with the zero placed at the minus sign. For
                // example, -A parses as SubtractBrick(0, A).
                if (_la.kind == Scanner.Number)
                {
                    Token num = Get();
                    return new NumberBrick(num.val, true, num.pos);
                }
                FormulaBrick operand = Unary();
                return new SubtractBrick(new NumberBrick(0.0, minus.pos, 1), operand);
            }
            return Primary();
        }

        private FormulaBrick Primary()
        {
            Token t;
            switch (_la.kind)
            {
                case Scanner.Number:
                    t = Get();
                    return new NumberBrick(t.val, false, t.pos);
                case Scanner.String:
                    t = Get();
                    return new StringBrick(t.val, t.pos);
                case Scanner.LParen:
                    Get();
                    FormulaBrick inner = Expression();
                    Expect(Scanner.RParen);
                    return inner;
                case Scanner.ColumnId:
                    return ColumnStatistic(Column());
                case Scanner.Ident:
                    t = Get();
                    // An identifier is a function only when "(" follows; otherwise it is read as a
                    // column code, even if it spells a function name.
                    if (_la.kind == Scanner.LParen)
                        return Function(t);
                    return ColumnStatistic(ColumnCode(t));
                default:
                    throw new ParseException("Err_InvalidExpression", _la.pos);
            }
        }

        /// <summary>
        /// Column [ "." MODE [ "(" Column ")" ] ]
        /// </summary>
        private FormulaBrick ColumnStatistic(ColumnBrick column)
        {
            // Without a following dot, the column itself is the result.
            if (_la.kind != Scanner.Dot)
                return column;
            Get();
            Token mode = Expect(Scanner.Ident);
            // eol is the last character of the mode name. A mode token at position 2 with length 3
            // gives 4, and when a base column in parentheses follows, eol moves to the position of
            // ")".
            int eol = mode.pos + mode.val.Length - 1;
            ColumnBrick baseColumn = null;
            if (_la.kind == Scanner.LParen)
            {
                Get();
                baseColumn = Column();
                eol = Expect(Scanner.RParen).pos;
            }
            return new ColStatBrick(column, baseColumn, mode.val, mode.pos, eol);
        }

        private ColumnBrick Column()
        {
            // Accepts either a column code or a bracketed id, so the base column of a statistic
            // can be written either way.
            Token t = Get();
            if (t.kind == Scanner.Ident)
                return ColumnCode(t);
            if (t.kind != Scanner.ColumnId)
                throw new ParseException("Err_InvalidColumnID", t.pos);
            int id;
            // The brackets are stripped and NumberStyles.None admits digits only, so a sign,
            // spaces or a value above int.MaxValue fail with Err_InvalidColumnID.
            if (!int.TryParse(t.val.Substring(1, t.val.Length - 2), NumberStyles.None, CultureInfo.InvariantCulture, out id))
                throw new ParseException("Err_InvalidColumnID", t.pos);
            ColumnBrick cb = new ColumnBrick(id, _layer, t.pos);
            NoteColumn(cb.ColumnID, t.pos);
            return cb;
        }

        private ColumnBrick ColumnCode(Token t)
        {
            ColumnBrick cb = new ColumnBrick(t.val, _layer, t.pos);
            NoteColumn(cb.ColumnID, t.pos);
            // Only code references are listed for rewriting; a bracketed id is already in stored
            // form. The id is the one the brick resolved from the code.
            _columnCodes.Add(new KeyValuePair<Token, int>(t, cb.ColumnID));
            return cb;
        }

        private void NoteColumn(int id, int pos)
        {
            // The first reference wins, so a column used twice keeps the position where it first
            // appears.
            if (!_referencedColumns.ContainsKey(id))
                _referencedColumns[id] = pos;
        }

        private FormulaBrick Function(Token name)
        {
            Expect(Scanner.LParen);
            List<FormulaBrick> args = new List<FormulaBrick>();
            // An immediate ")" gives an empty argument list, as in PI().
            if (_la.kind != Scanner.RParen)
            {
                args.Add(Expression());
                while (_la.kind == Scanner.Comma)
                {
                    Get();
                    args.Add(Expression());
                }
            }
            int eol = Expect(Scanner.RParen).pos;
            int pos = name.pos;
            // Function names match regardless of case, because the name is upper-cased with the
            // invariant culture.
            switch (name.val.ToUpperInvariant())
            {
                case "IF": return new IfBrick(args, pos, eol);
                case "AND": return new AndBrick(args, pos, eol);
                case "OR": return new OrBrick(args, pos, eol);
                case "NOT": return new NotBrick(args, pos, eol);
                case "TRUE": return new TrueBrick(args, pos, eol);
                case "FALSE": return new FalseBrick(args, pos, eol);
                case "NULL": return new NullBrick(args, pos, eol);
                case "ISNULL": return new IsNullBrick(args, pos, eol);
                case "PI": return new PiBrick(args, pos, eol);
                case "E": return new EBrick(args, pos, eol);
                case "ABS": return new AbsBrick(args, pos, eol);
                case "SQRT": return new SqrtBrick(args, pos, eol);
                case "LOG": return new LogBrick(args, pos, eol);
                case "POW": return new PowBrick(args, pos, eol);
                case "ROUND": return new RoundBrick(args, pos, eol);
                case "AVERAGE": return new AverageBrick(args, pos, eol);
                case "MEDIAN": return new MedianBrick(args, pos, eol);
                case "MINIMUM": return new MinimumBrick(args, pos, eol);
                case "MAXIMUM": return new MaximumBrick(args, pos, eol);
                case "LINEARTREND": return new LinearTrendBrick(args, pos, eol);
                case "EXPTREND": return new ExponentialTrendBrick(args, pos, eol);
                case "GEOAREA": return new AreaBrick(args, _layer, pos, eol);
                case "GEOLENGTH": return new LengthBrick(args, _layer, pos, eol);
                case "SUBSTRING": return new SubstringBrick(args, pos, eol);
                case "LEFT": return new LeftBrick(args, pos, eol);
                case "RIGHT": return new RightBrick(args, pos, eol);
                case "FIRSTINDEX": return new FirstIndexBrick(args, pos, eol);
                case "CONTAINS": return new ContainsBrick(args, pos, eol);
                case "MATCHES": return new MatchesBrick(args, pos, eol);
                case "TOUPPER": return new ToUpperBrick(args, pos, eol);
                case "TOLOWER": return new ToLowerBrick(args, pos, eol);
                case "TOMIXED": return new ToMixedBrick(args, pos, eol);
                case "TONUMBER": return new ToNumberBrick(args, pos, eol);
                case "PARSENUMBER": return new ParseNumberBrick(args, pos, eol);
                case "FORMATVALUE": return new FormatValueBrick(args, pos, eol);
                case "STRINGLENGTH": return new StringLengthBrick(args, pos, eol);
                default:
                    // The arguments are already parsed bricks, so they are disposed before the
                    // error for an unknown name is thrown at the name's position.
                    foreach (FormulaBrick arg in args)
                        arg.Dispose();
                    throw new ParseException("Err_UnknownFunction", pos);
            }
        }
    }
}
