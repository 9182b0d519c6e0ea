using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class Token
    {
        /// <summary>
        /// token kind
        /// </summary>
        public int kind; // token kind
        public int pos; // token position in the source text (starting at 0)
        public int col; // token column (starting at 0)
        public int line; // token line (starting at 1)
        public string val; // token value
        public Token next; // Tokens are kept in linked list
    }
}
