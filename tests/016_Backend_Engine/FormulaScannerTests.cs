/*
 * Checks the formula scanner. A helper pulls tokens from a Scanner until EOF. One test checks
 * token kinds, text and positions for a mixed formula; the other checks that an unterminated
 * string throws ParseException.
 */
using System.Collections.Generic;
using SymeLor.GeoMarketing.Backend.Formulas;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.BackendCore
{
    public class FormulaScannerTests
    {
        private static List<Token> Scan(string text)
        {
            Scanner s = new Scanner(text);
            List<Token> tokens = new List<Token>();
            // The EOF token ends the loop without being added, so the list holds only real tokens.
            for (Token t = s.Scan(); t.kind != Scanner.EOF; t = s.Scan())
                tokens.Add(t);
            return tokens;
        }

        [Fact]
        public void ColumnCodesNumbersStringsAndOperatorsAreTokens()
        {
            List<Token> t = Scan("IF(AA >= 1.5, \"a\"\"b\", [42]) <> B");
            Assert.Equal(new[] { Scanner.Ident, Scanner.LParen, Scanner.Ident, Scanner.Geq, Scanner.Number, Scanner.Comma,
                Scanner.String, Scanner.Comma, Scanner.ColumnId, Scanner.RParen, Scanner.Neq, Scanner.Ident },
                t.ConvertAll(x => x.kind).ToArray());
            Assert.Equal("AA", t[2].val);
            // Positions are zero-based: "IF(" fills 0 to 2, so AA starts at 3.
            Assert.Equal(3, t[2].pos);
            // The string keeps its outer quotes and its doubled inner quote.
            Assert.Equal("\"a\"\"b\"", t[6].val);
            Assert.Equal("[42]", t[8].val);
        }

        [Fact]
        public void UnterminatedStringIsAParseError()
        {
            ParseException e = Assert.Throws<ParseException>(() => Scan("A + \"abc"));
            // The error points at the opening quote: A, space, plus and space fill 0 to 3.
            Assert.Equal(4, e.Position);
        }
    }
}
