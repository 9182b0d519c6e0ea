/*
 * Handles the geocoder's duties as a project member: deleting its stored data, copying it into
 * another project, and stubbing out the undo, memento and event hooks, since its data is
 * read-only. DeleteData and DuplicateTo both call LoadExtendedData first when the index objects
 * are not yet cached, because each needs those objects in memory. DuplicateTo works inside a
 * transaction under a read lock. It duplicates each index into the new geocoder, copies the two
 * raw name blocks through DuplicateRawBlock, registers the copy, restores its metadata and then
 * saves it. String30 compares its fixed 30 bytes in the same byte order the index keys use.
 */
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
        /// <summary>
        /// A second call returns at once because of _disposed. Otherwise the steps run in this
        /// order: clear metadata, destroy every index object, free the two name blocks, optionally
        /// clear the undo stack, free the data block, then call the base Dispose.
        /// </summary>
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
            // A negative offset means no block is allocated. Resetting the offset to -1 after
            // freeing keeps a later pass from freeing the same block twice.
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
            // The offset is set to -1 even when no data block existed. Clearing
            // _extendedDataCached means nothing treats the destroyed indexes as loaded.
            _dataOffset = -1;
            _extendedDataCached = false;
            base.Dispose(clearUndoStack);
            // The flag is set only after base.Dispose returns.
            _disposed = true;
        }

        /// <summary>
        /// With no undo state of its own, mementos, state restores and base offsets all throw.
        /// </summary>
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

        /// <summary>
        /// Left empty because read-only data produces no undo or change notifications.
        /// </summary>
        protected override void FireUndoStackChanged()
        {
        }

        public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
        {
        }

        /// <summary>
        /// Returns the same value whether or not forExport is set.
        /// </summary>
        public override ushort GetMinimumVersion(bool forExport)
        {
            return 0x0B00;
        }

        /// <summary>
        /// DuplicateTo uses this to raise the target project's minimum version before the copy is
        /// built.
        /// </summary>
        private ushort GetMinimumVersion()
        {
            return GetMinimumVersion(false);
        }

        /// <summary>
        /// Copies the geocoder under the same key into newProject, whose folders must already
        /// exist. Every index and the two name tables get blocks of their own there.
        /// </summary>
        internal void DuplicateTo(Project newProject)
        {
            Transaction ta = StartAndGetTransaction(null);
            try
            {
                ReadLock(ta);
                if (!_extendedDataCached)
                    LoadExtendedData();
                newProject.ForceMinimumVersion(GetMinimumVersion());
                // The copy goes into the folder with the same key in the new project. Without a
                // parent folder it gets null.
                ProjectFolder folder = _parentFolder == null ? null : newProject.GetFolder(_parentFolder.Key);
                Geocoder copy = new Geocoder(newProject, SymeLor.GeoMarketing.Shared.Tools.GetIntKey(_key), _name, folder, -1, StoredInXml);
                copy._countryCode = _countryCode;
                copy._countryPlugin = _countryPlugin;
                copy._postcodeToIndex = _postcodeToIndex.DuplicateTo(copy);
                copy._cityMainWordToIndex = _cityMainWordToIndex.DuplicateTo(copy);
                copy._cityTrigramToIndex = _cityTrigramToIndex.DuplicateTo(copy);
                copy._citypartToPostcodeIndex = _citypartToPostcodeIndex.DuplicateTo(copy);
                copy._streetIdToIndex = _streetIdToIndex.DuplicateTo(copy);
                copy._localStreetIndexToSectionData = _localStreetIndexToSectionData.DuplicateTo(copy);
                copy._pgToCentroid = _pgToCentroid.DuplicateTo(copy);
                copy._pgToBBox = _pgToBBox.DuplicateTo(copy);
                copy._cityNameIdToName = _cityNameIdToName.DuplicateTo(copy);
                copy._postCodeLength = _postCodeLength;
                // A negative source offset returns -1, so the copy keeps the same "no block"
                // marker.
                copy._postCodeOffset = DuplicateRawBlock(_postCodeOffset, newProject, copy._key);
                copy._streetNameLength = _streetNameLength;
                copy._streetNameOffset = DuplicateRawBlock(_streetNameOffset, newProject, copy._key);
                newProject.AddMember(copy);
                copy._metadata.RestoreState(_metadata.GetSnapshot());
                // Marked as loaded, so Save writes the new offsets instead of reading them.
                copy._extendedDataCached = true;
                copy.Save();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }
            finally
            {
                CommitTransaction();
            }
        }

        /// <summary>
        /// Copies the payload of a plain block (after its header) into a new block of newProject.
        /// </summary>
        private unsafe long DuplicateRawBlock(long offset, Project newProject, string newKey)
        {
            if (offset < 0)
                return -1;
            long size = _project.GetBlockSize(offset);
            long newOffset = newProject.AllocateBlock(SymeLor.GeoMarketing.Shared.Tools.GetIntKey(newKey), size);
            // Both sides skip the header. Only size minus the header is copied, and the new
            // block's header is left as allocated.
            _project.CopyBlockTo(offset, sizeof(RGX_BlockHeader), newProject, newOffset, sizeof(RGX_BlockHeader),
                size - sizeof(RGX_BlockHeader), true, _key, newKey);
            return newOffset;
        }

        private partial struct String30
        {
            /// <summary>
            /// Bytewise over the 30 stored bytes, as the keys of the indices are ordered.
            /// </summary>
            public unsafe int CompareTo(String30 other)
            {
                // Only this instance's bytes need pinning. The parameter is a by-value local copy,
                // so its address can be taken directly.
                fixed (byte* a = &FirstByte)
                {
                    byte* b = &other.FirstByte;
                    // The first differing byte decides, compared as unsigned values. For example,
                    // 0x41 against 0x61 gives a negative result. Zero means all 30 bytes are
                    // equal.
                    for (int i = 0; i < 30; i++)
                        if (a[i] != b[i])
                            return a[i].CompareTo(b[i]);
                }
                return 0;
            }
        }
    }
}
