/*
 * Callback type that receives a name, column type, position, length and a settable
 * CancelEventArgs.
 */
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Api {
    public delegate void BeforeInsertColumnHandler(string Name,
        LayerColumnType type, int position, int length, CancelEventArgs cea);
}
