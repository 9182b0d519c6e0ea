/*
 * Holds per-layout state in public fields: display context, undo and change handlers, one map, and
 * a map rectangle created at construction.
 */
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;

namespace SymeLor.GeoMarketing.Backend
{
    internal class LayoutUserData
    {
        public Shared.LayoutDisplayContext LDC;
        public Interfaces.UndoEventHandler UndoDelegate;
        public Map MapOnlyMap;
        public RECTANGLE ExtendedMapRectangle = new RECTANGLE();
        public Interfaces.ChangeEventHandler ChangedDelegate;
    }
}
