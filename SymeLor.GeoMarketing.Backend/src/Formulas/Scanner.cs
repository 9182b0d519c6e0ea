/*
 * Splits formula text into tokens, one per call to Scan, which the Parser pulls in sequence. The
 * only state is the text and the read position, which each call moves past one token. Scan skips
 * whitespace, notes where the token starts and picks a branch by the first character. It then sets
 * the token's value to the exact slice it consumed, or throws a ParseException carrying that start
 * position.
 */
using System;
using System.Text;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    /// <summary>
    /// Splits a formula string into tokens for the Parser. Names (functions and column codes such
    /// as A, Z, AA) are read as identifiers; a stored column reference is written [id].
    /// </summary>
    public class Scanner
    {
        /// <summary>
        /// Token kinds are plain ints; EOF is 0.
        /// </summary>
        public const int EOF = 0;
        public const int Ident = 1;
        public const int Number = 2;
        public const int String = 3;
        public const int ColumnId = 4;
        public const int LParen = 5;
        public const int RParen = 6;
        public const int Comma = 7;
        public const int Dot = 8;
        public const int Plus = 9;
        public const int Minus = 10;
        public const int Times = 11;
        public const int Divide = 12;
        public const int Eq = 13;
        public const int Neq = 14;
        public const int Less = 15;
        public const int Leq = 16;
        public const int Greater = 17;
        public const int Geq = 18;

        private readonly string _text;
        /// <summary>
        /// Index of the next unread character; it only moves forward, and only Scan moves it.
        /// </summary>
        private int _pos;

        public Scanner(string text)
        {
            // A null text is scanned as empty, so the first Scan returns EOF at position 0.
            _text = text ?? "";
            _pos = 0;
        }

        /// <summary>
        /// Next token; at the end of the text a token of kind EOF at the text length.
        /// </summary>
        public Token Scan()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                _pos++;

            Token t = new Token();
            t.pos = _pos;
            // The text is treated as a single line, so the column always equals the position.
            t.col = _pos;
            t.line = 1;
            // Once the end is reached, every further call returns EOF again without advancing.
            if (_pos >= _text.Length)
            {
                t.kind = EOF;
                t.val = "";
                return t;
            }

            char c = _text[_pos];
            int start = _pos;
            // An identifier starts with a letter or underscore and continues over letters, digits
            // and underscores, so "AA1" is one Ident.
            if (char.IsLetter(c) || c == '_')
            {
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
                    _pos++;
                t.kind = Ident;
            }
            else if (char.IsDigit(c) || (c == '.' && _pos + 1 < _text.Length && char.IsDigit(_text[_pos + 1])))
            {
                while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                    _pos++;
                if (_pos < _text.Length && _text[_pos] == '.')
                {
                    _pos++;
                    while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                        _pos++;
                }
                // an exponent, as a double written with the invariant culture has it (1E-06)
                int digit = _pos + 1 < _text.Length && (_text[_pos + 1] == '-' || _text[_pos + 1] == '+') ? _pos + 2 : _pos + 1;
                // The exponent is taken only if a digit follows 'E'/'e' and its optional sign. For
                // "1E-06", _pos stops at 'E' (1), '-' is skipped, digit is 3 and the loop consumes
                // to the end. In "2E" the 'E' is left for the next token.
                if (digit < _text.Length && (_text[_pos] == 'E' || _text[_pos] == 'e') && char.IsDigit(_text[digit]))
                    for (_pos = digit; _pos < _text.Length && char.IsDigit(_text[_pos]); _pos++) { }
                t.kind = Number;
            }
            else if (c == '"')
            {
                _pos++;
                while (true)
                {
                    // An unclosed literal throws at the opening quote's position.
                    if (_pos >= _text.Length)
                        throw new ParseException("Err_InvalidExpression", start);
                    if (_text[_pos] == '"')
                    {
                        // a doubled quote stands for one quote inside the literal
                        if (_pos + 1 < _text.Length && _text[_pos + 1] == '"')
                            _pos += 2;
                        else
                        {
                            _pos++;
                            break;
                        }
                    }
                    else
                        _pos++;
                }
                // The value keeps the enclosing quotes and any doubled quotes exactly as written.
                t.kind = String;
            }
            else if (c == '[')
            {
                _pos++;
                while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                    _pos++;
                // At least one digit and a closing ']' are required, so "[]" and "[1" throw, while
                // "[12]" gives value "[12]".
                if (_pos >= _text.Length || _text[_pos] != ']' || _pos == start + 1)
                    throw new ParseException("Err_InvalidColumnID", start);
                _pos++;
                t.kind = ColumnId;
            }
            else
            {
                _pos++;
                // One character of lookahead; '\0' past the end keeps two-character operators from
                // matching beyond the text.
                char n = _pos < _text.Length ? _text[_pos] : '\0';
                switch (c)
                {
                    case '(': t.kind = LParen; break;
                    case ')': t.kind = RParen; break;
                    case ',': t.kind = Comma; break;
                    case '.': t.kind = Dot; break;
                    case '+': t.kind = Plus; break;
                    case '-': t.kind = Minus; break;
                    case '*': t.kind = Times; break;
                    case '/': t.kind = Divide; break;
                    case '=':
                        // Both "=" and "==" give Eq.
                        if (n == '=') _pos++;
                        t.kind = Eq;
                        break;
                    case '!':
                        // A lone '!' is invalid; only "!=" is accepted.
                        if (n != '=')
                            throw new ParseException("Err_InvalidExpression", start);
                        _pos++;
                        t.kind = Neq;
                        break;
                    case '<':
                        // "<>" gives Neq as well, the same kind as "!=".
                        if (n == '=') { _pos++; t.kind = Leq; }
                        else if (n == '>') { _pos++; t.kind = Neq; }
                        else t.kind = Less;
                        break;
                    case '>':
                        if (n == '=') { _pos++; t.kind = Geq; }
                        else t.kind = Greater;
                        break;
                    // Any other character is rejected at its own position.
                    default:
                        throw new ParseException("Err_InvalidExpression", start);
                }
            }
            t.val = _text.Substring(start, _pos - start);
            return t;
        }
    }
}
