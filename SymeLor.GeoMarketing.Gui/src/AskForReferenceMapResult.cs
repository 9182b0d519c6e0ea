/*
 * Carries the outcome of asking for a reference map: whether the document had no map, whether the
 * request was cancelled, and the map chosen.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    internal struct AskForReferenceMapResult
    {
        public bool NoMapInDocument;
        public bool Cancelled;
        public Map ReferenceMap;

        public AskForReferenceMapResult(bool noMapInDocument, bool cancelled, Map referenceMap)
        {
            NoMapInDocument = noMapInDocument;
            Cancelled = cancelled;
            ReferenceMap = referenceMap;
        }
    }
}
