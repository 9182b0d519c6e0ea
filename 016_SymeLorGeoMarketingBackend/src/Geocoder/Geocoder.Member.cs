using System;
using System.Collections;
using System.Text;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
    /// <summary>
    /// The project member duties of the geocoder; it is read-only data, like GoToIndex, so it
    /// has no undo state of its own.
    /// </summary>
    public partial class Geocoder
    {
        internal override void DeleteData(bool clearUndoStack)
        {
            if (_disposed)
                return;
            // The index objects must be loaded before they can be destroyed.
            if (!_extendedDataCached)
                LoadExtendedData();
            _project.ClearMetadata(_key);
            _postcodeToIndex.Destroy();
            _cityMainWordToIndex.Destroy();
            _cityTrigramToIndex.Destroy();
            _citypartToPostcodeIndex.Destroy();
            _streetIdToIndex.Destroy();
            _localStreetIndexToSectionData.Destroy();
            _cityNameIdToName.Destroy();
            _pgToCentroid.Destroy();
            _pgToBBox.Destroy();
            if (_postCodeOffset >= 0)
            {
                _project.DeallocateBlock(_postCodeOffset);
                _postCodeOffset = -1;
            }
            if (_streetNameOffset >= 0)
            {
                _project.DeallocateBlock(_streetNameOffset);
                _streetNameOffset = -1;
            }
            if (clearUndoStack)
                ClearUndoStack();
            if (_dataOffset >= 0)
                _project.DeallocateBlock(_dataOffset);
            _dataOffset = -1;
            _extendedDataCached = false;
            base.Dispose(clearUndoStack);
            _disposed = true;
        }

        public override IMemento CreateMemento()
        {
            throw new NotSupportedException();
        }

        public override void RestoreState(IMemento memento)
        {
            throw new NotSupportedException();
        }

        public override long GetBaseOffset(int blockCode)
        {
            throw new NotSupportedException();
        }

        protected override void FireUndoStackChanged()
        {
        }

        public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
        }

        public override ushort GetMinimumVersion(bool forExport)
        {
            return 0x0B00;
        }

        private ushort GetMinimumVersion()
        {
            return GetMinimumVersion(false);
        }

        private partial struct String30
        {
            /// <summary>
            /// Bytewise over the 30 stored bytes, as the keys of the indices are ordered.
            /// </summary>
            public unsafe int CompareTo(String30 other)
            {
                fixed (byte* a = &FirstByte)
                {
                    byte* b = &other.FirstByte;
                    for (int i = 0; i < 30; i++)
                        if (a[i] != b[i])
                            return a[i].CompareTo(b[i]);
                }
                return 0;
            }
        }
    }
}
