/*
 * Pairs CreateMemento with RestoreState for undo, and adds block offsets and reference count
 * changes per memento.
 */
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Backend
{
    public interface IUndoSubject
    {
        IMemento CreateMemento();

        void RestoreState(IMemento memento);

        long GetBaseOffset(int blockCode);

        void GetUndoReferenceCountChanges(IMemento memento, Dictionary<string, int> changes);
    }
}
