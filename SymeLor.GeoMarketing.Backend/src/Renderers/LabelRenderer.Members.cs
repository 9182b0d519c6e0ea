using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Renderers {
    public partial class LabelRenderer {
        /// <summary>
        /// Stores the complete record block of this label rule in the undo buffer, one record per
        /// physical object, under the block code FixReferences uses. Backend use only.
        /// </summary>
        internal unsafe void StoreAllForUndo(Transaction ta) {
            TestRealloc(false);
            if (_dataOffset >= 0)
                ta.SaveRawUndoData(this, 0, _dataOffset, sizeof(RGX_BlockHeader), (long)sizeof(RGX_LabelRendererRecord) * _layer.PhysicalObjectCount_Impl);
        }
    }
}
