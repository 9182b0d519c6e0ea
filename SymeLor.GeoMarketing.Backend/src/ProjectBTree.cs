using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
    /// <summary>
    /// Base class for B+tree representations stored inside a project. Takes care of the low-level operations in the project blocks.
    /// The lowest level of B+tree, which need to know the data types being plugged in.
    /// </summary>
    public abstract class ProjectBTree
    {
        /// <summary>
        /// Header storing the root page and the first empty page.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        protected internal struct TreeHeader
        {
            /// <summary>Page number of the B+tree's root.</summary>
            [FieldOffset(0)]
            public int RootPage;
            /// <summary>Page number of the first empty page.</summary>
            [FieldOffset(4)]
            public int FirstEmptyPage;

            /// <summary>
            /// Writes the raw representation of the header to a stream.
            /// </summary>
            public void WriteTo(System.IO.BinaryWriter bw)
            {
                // The fields are written in the same order and width as their explicit offsets, 0
                // and 4, so the stream matches the in-block layout.
                bw.Write(RootPage);
                bw.Write(FirstEmptyPage);
            }
        }


        /// <summary>
        /// Binary header of a B+tree page.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        protected struct TreePageHeader
        {
            /// <summary>
            /// Page number of the parent page, or -1 if this is the root.
            /// </summary>
            [FieldOffset(0)]
            public int ParentPage;

            /// <summary>
            /// Page number of the previous page for the same tree level, or -1 if this is the head for that level.
            /// </summary>
            [FieldOffset(4)]
            public int PrevPage;

            /// <summary>
            /// Page number of the next page for the same tree level, or -1 if this is the tail for that level.
            /// </summary>
            [FieldOffset(8)]
            public int NextPage;

            /// <summary>
            /// Number of entries on this page.
            /// </summary>
            [FieldOffset(12)]
            public short Count;

            /// <summary>
            /// Type of the page (leaf, root/internal, or empty).
            /// </summary>
            [FieldOffset(14)]
            public byte PageType;

            /// <summary>
            /// Unused.
            /// </summary>
            [FieldOffset(15)]
            public byte Reserved;
        }

        /// <summary>
        /// Size (in bytes) of the child page number stored in an inner page record.
        /// </summary>
        private const int IndexSize = 4;

        /// <summary>
        /// The associated tree owner.
        /// </summary>
        protected ProjectMember _owner;

        protected IUndoSubject _undoSubject;

        /// <summary>
        /// Block size used for the B+tree representation. Will be the default cache manager page size unless we change the algorithm for partition/transposed files.
        /// </summary>
        protected static int _blockSize = Backend.CacheManager.BlockSize;

        /// <summary>
        /// The associated project.
        /// </summary>
        protected Project _project;

        /// <summary>
        /// The offset of the block where the representation is stored within the project.
        /// </summary>
        protected long _offset;


        /// <summary>
        /// Size (in bytes) of a linearized search key.
        /// </summary>
        protected int _keySize;

        /// <summary>
        /// Size (in bytes) of a data record.
        /// </summary>
        protected int _valueSize;

        /// <summary>
        /// Maximum number of data records in a leaf page.
        /// </summary>
        protected int _recordsPerLeafPage;

        /// <summary>
        /// Maximum number of sub keys in an inner page.
        /// </summary>
        protected int _recordsPerInternalPage;

        /// <summary>
        /// The Undo block code.
        /// </summary>
        protected int _blockCode;


        /// <summary>
        /// Compares two linearized keys.
        /// </summary>
        protected abstract unsafe int CompareKeys(void* a, void* b);


        /// <summary>
        /// Base constructor, called from BTreeMap.
        /// </summary>
        /// <param name="owner">Associated tree owner.</param>
        /// <param name="offset">Block offset.</param>
        /// <param name="keySize">Key size.</param>
        /// <param name="valueSize">Data record size.</param>
        /// <param name="blockCode">Undo block code.</param>
        protected unsafe ProjectBTree(ProjectMember owner, IUndoSubject undoSubject, long offset, int keySize, int valueSize, int blockCode)
        {
            _owner = owner;
            _undoSubject = undoSubject;
            _offset = offset;
            _blockCode = blockCode;

            _keySize = keySize;
            _valueSize = valueSize;

            // Capacity is whatever fits after the 16-byte page header. For example, a 4096-byte
            // block with 8-byte keys holds (4096 - 16) / (8 + 4) = 340 inner entries, and with
            // 8-byte values (4096 - 16) / 16 = 255 leaf records.
            _recordsPerInternalPage = (_blockSize - sizeof(TreePageHeader)) / (_keySize + IndexSize);
            _recordsPerLeafPage = (_blockSize - sizeof(TreePageHeader)) / (_keySize + _valueSize);
            _project = (Project)_owner.Project;
        }


        public long DataOffset
        {
            get { return _offset; }
        }

        /// <summary>
        /// Keeps track of the position when filling a tree or iterating through it.
        /// </summary>
        protected struct TreeEntryID
        {
            public int PageIndex;
            public int RecordIndex;

            public TreeEntryID(int page, int record)
            {
                PageIndex = page;
                RecordIndex = record;
            }
        }


        /// <summary>
        /// Returns the number of elements stored.
        /// </summary>
        public int Count()
        {
            // Counting walks every record through the leaf chain, so the cost grows linearly with
            // the number of entries and each step reads a page header.
            int count = 0;
            var pos = First();
            while (IsValid(pos))
            {
                count++;
                pos = Next(pos);
            }

            return count;
        }

        /// <summary>
        /// Function delegate used to enumerate the element to be inserted into the B+tree. Has the signature (nextKey, nextValue).
        /// </summary>
        protected unsafe delegate bool NextElementDelegate(void* keyBuffer, void* valueBuffer);

        /// <summary>
        /// Fills a B-tree with presorted values. Lowest-level counterpart of the typed variants (BTreeSet and BTreeMap).
        /// Note that this uses a lowest common denominator logic working on bytes. Typed wrappers include performance hacks using generics/type-safe code when possible.
        /// </summary>
        /// <param name="entryCount">Count of key-value pairs (not byte size).</param>
        /// <param name="fillCapacity">Level of filling a page (see BTreeMap.Build()).</param>
        /// <param name="nextElement">The function to be called to enumerate the next element. Must match NextElementDelegate.</param>
        /// <param name="ta">The transaction if undo information shall be saved.</param>
        protected unsafe long BuildNew(int entryCount, float fillCapacity, NextElementDelegate nextElement, Transaction ta)
        {
            // An empty input leaves a block holding only the headers. Both root and free-page
            // fields are -1, so the first Insert creates a root and AllocatePage starts at page 0
            // (~-1 = 0).
            if (entryCount == 0)
            {
                // This is the offset where the tree header follows the block lead-in. It is used
                // both as the minimum size and as the offset argument for the new block.
                int tableOffset = sizeof(TreeHeader) + sizeof(RGX_BlockHeader); //offset of the B+tree actual data is the header + block lead-in

                if (_offset < 0)
                    _offset = _project.AllocateBlock(Tools.GetIntKey(_owner.Key), tableOffset, _blockSize, tableOffset);

                SetFirstEmptyPage(-1, ta);
                SetRootPage(-1, ta);

                _project.Save(_offset, _owner.Key);

                return _offset;
            }

            ////utilise to compute postion for (child or equal row) to split only on a level

            int itemsPerPage = (int)(_recordsPerLeafPage * fillCapacity);
            // A fill small enough to make either figure 0 would make the page count divide by
            // zero, so fillCapacity times the page capacity must be at least 1.
            int childPerPageForInternalNodes = (int)(_recordsPerInternalPage * fillCapacity);


            int treeDepth = 1; //init to one for the root = "higher level" whereas leaf pages are "lower level"
            // Leaf page count, rounded up. For example, 1000 entries at 80 per page give (1000 +
            // 79) / 80 = 13 leaves.
            int pageCount = (entryCount + itemsPerPage - 1) / itemsPerPage; //Page count for lower level == leaf pages number.
            int tempPageCount = pageCount;


            // Each pass adds one parent level until a single page is left. With 13 leaves and 160
            // children per inner page, one pass yields 1 page, so pageCount = 14 and treeDepth =
            // 2.
            while (tempPageCount > 1)
            {
                tempPageCount = (tempPageCount + childPerPageForInternalNodes - 1) / childPerPageForInternalNodes;
                pageCount += tempPageCount;

                treeDepth++;
            }

            //now compute B++Tree size from pageCount
            long tableSize = pageCount * (long)_blockSize + sizeof(TreeHeader) + sizeof(RGX_BlockHeader);

            if (_offset < 0)
                _offset = _project.AllocateBlock(Tools.GetIntKey(_owner.Key), tableSize, _blockSize, sizeof(TreeHeader) + sizeof(RGX_BlockHeader));
            else if (tableSize > _project.GetBlockSize(_offset))
            {
                // Growing the block can move it, so _offset is taken from the result. The whole
                // page area is then recorded for undo.
                _offset = _project.ReallocateBlock(_offset, tableSize, _blockSize, sizeof(TreeHeader) + sizeof(RGX_BlockHeader), true);
                if (ta != null)
                    ta.SaveRawUndoData(_owner, _blockCode, _offset, sizeof(RGX_BlockHeader), tableSize - sizeof(RGX_BlockHeader));
            }

            TreeEntryID[] currentEntry = new TreeEntryID[treeDepth];
            int[] recordsPerPage = new int[treeDepth];

            int j;
            for (j = 0; j < treeDepth; j++)
            {
                // RecordIndex starts at Int32.MaxValue so that every level counts as full. The
                // first element therefore opens one page on each level, from the root down.
                currentEntry[j] = new TreeEntryID(-1, Int32.MaxValue);
                recordsPerPage[j] = childPerPageForInternalNodes;
            }

            // Level 0 is the leaf level. All higher levels use the inner-page fill.
            recordsPerPage[0] = itemsPerPage;

            int idx = 0; //page index

            byte[] _key = new byte[_keySize];
            byte[] _value = new byte[_valueSize];
            fixed (byte* pkey = _key)
            fixed (byte* pvalue = _value)
            {
                // Elements must arrive in ascending key order with no duplicates. Nothing here
                // sorts or checks them. The pages are written in arrival order.
                while (nextElement(pkey, pvalue))
                {
                    //check which level has to be slit						
                    int levelToSplit = 0;

                    // Climb only while the level below is full. A new page at level i needs a new
                    // entry in level i + 1, and that entry only fits if level i + 1 is not full as
                    // well. The top level never splits because the depth was sized in advance.
                    while (levelToSplit < treeDepth - 1 && currentEntry[levelToSplit].RecordIndex >= recordsPerPage[levelToSplit])
                        levelToSplit++;


                    // Go from the highest level to split down to the leaf. Each new page then gets
                    // as its parent the page just opened, or still current, on the level above.
                    for (int i = levelToSplit; i >= 0; i--) //move up the tree -leaf is the 'lowest level'
                    {
                        if (currentEntry[i].RecordIndex >= recordsPerPage[i])
                        {
                            int newPage = idx++;

                            TreePageHeader preSplitPage = new TreePageHeader();
                            // A page index of -1 means this level has not opened a page yet. In
                            // that case there is no previous page to finish.
                            if (currentEntry[i].PageIndex >= 0) //if page index has been Split
                            {
                                //update preSplitPage.NextPage = newPage, "preSplitPage" is a just-filled page

                                _project.ReadTo(_offset, CalcPageOffset(currentEntry[i].PageIndex), &preSplitPage, sizeof(TreePageHeader), _owner.Key);

                                preSplitPage.NextPage = newPage;
                                // The finished page's Count is only written when it is closed
                                // here, or in the final loop after all elements.
                                preSplitPage.Count = (short)currentEntry[i].RecordIndex;

                                _project.WriteFrom(_offset, CalcPageOffset(currentEntry[i].PageIndex), &preSplitPage, sizeof(TreePageHeader), _owner.Key);
                            }

                            //if parent to "levelToSplit" created a new Parent != currenEntry[i+1].PageIndex)
                            //if parent to "levelToSplit" created a new Parent, keep the same newPage, nextPage and prevPage (because we may be aligned with the previous child if we are on the same line)
                            //but new Page becomes the new parent
                            //if parent not created == currenEntry[i+1].PageIndex)
                            //all fields of 'newpage' may differ
                            preSplitPage.ParentPage = i == treeDepth - 1 ? -1 : currentEntry[i + 1].PageIndex; //DECLARE POINTER TO NEW FATHER
                            preSplitPage.NextPage = -1;
                            preSplitPage.PrevPage = currentEntry[i].PageIndex;
                            // Page type 1 is a leaf and 0 is an inner page. Type 2, set in
                            // DeallocatePage, marks a freed page.
                            preSplitPage.PageType = (byte)(i > 0 ? 0 : 1);
                            preSplitPage.Count = 0;
                            preSplitPage.Reserved = 0;

                            _project.WriteFrom(_offset, CalcPageOffset(newPage), &preSplitPage, sizeof(TreePageHeader), _owner.Key);

                            currentEntry[i].PageIndex = newPage;
                            currentEntry[i].RecordIndex = 0;
                        }
                    }

                    //insert current triplet into a Page (obtained because [0].RecordIndex >= recordsPerPage[0]) ,currentEntry[0] is leaf,the lowest level
                    long ptr = CalcLeafOffset(currentEntry[0]);

                    // Leaf records are the key immediately followed by the value, each record
                    // (_keySize + _valueSize) bytes long.
                    _project.WriteFrom(_offset, ptr, pkey, _keySize, _owner.Key);
                    _project.WriteFrom(_offset, ptr + _keySize, pvalue, _valueSize, _owner.Key);

                    //increment each "lowerlevel" Record Index
                    currentEntry[0].RecordIndex++;

                    //update pageindex and recordindex for upper levels
                    for (int i = 1; i <= levelToSplit; i++)
                    {
                        ptr = CalcInnerOffset(currentEntry[i]);

                        _project.WriteFrom(_offset, ptr, pkey, _keySize, _owner.Key);
                        _project.WriteInt(_offset, ptr + _keySize, currentEntry[i - 1].PageIndex, _owner.Key);

                        //increment each "UpperLevels" Record Index
                        currentEntry[i].RecordIndex++;
                    }
                }

                // The last page on each level is never closed inside the loop, so its Count is
                // written here.
                for (int i = 0; i < currentEntry.Length; i++)
                {
                    TreePageHeader preSplitPage = new TreePageHeader();

                    if (currentEntry[i].PageIndex >= 0)
                    {
                        //update Count, "preSplitPage" is the last page filled

                        _project.ReadTo(_offset, CalcPageOffset(currentEntry[i].PageIndex), &preSplitPage, sizeof(TreePageHeader), _owner.Key);

                        preSplitPage.Count = (short)currentEntry[i].RecordIndex;

                        _project.WriteFrom(_offset, CalcPageOffset(currentEntry[i].PageIndex), &preSplitPage, sizeof(TreePageHeader), _owner.Key);
                    }
                }


                ////update Root + First empty page index
                SetRootPage(0, ta);

                if (idx < pageCount)
                    SetFirstEmptyPage(~idx, ta);
                else
                    SetFirstEmptyPage(~pageCount, ta);

                _project.Save(_offset, _owner.Key);
            }
            return _offset;
        }

        /// <summary>
        /// Inserts a key and data while preserving the required constraints on the B+tree.
        /// </summary>
        /// <param name="key">Ptr to search key.</param>
        /// <param name="value">Ptr to data record.</param>
        /// <param name="ta">Transaction if undo is going to be required, or null otherwise.</param>
        protected unsafe void Insert(void* key, void* value, Transaction ta)
        {
            if (RootPage < 0)
            {
                // An empty tree gets a single leaf, which serves as the root, holding this one
                // record.
                CreateRoot(key, value, ta);
                return;
            }

            bool found = false;
            // GetPosition returns either the matching record or the slot where the key belongs.
            // That slot can be one past the last record of the last leaf.
            TreeEntryID pos = GetPosition(key, out found);

            if (found)
                throw new ArgumentException("Err_DuplicateKey");

            if (pos.PageIndex < 0)
                throw new Exception("Err_IndexCorrupt");

            // Making room can move records to a sibling or to a new page, so pos is adjusted by
            // reference and has to be read again afterwards.
            BalanceLeafBeforeInsert(ref pos, ta);

            int count = GetCount(pos.PageIndex);

            // The whole target page is saved before the records shift, so undo restores it in one
            // piece.
            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(pos.PageIndex), _blockSize);

            // Shift the records from pos onward up by one slot to open a gap for the new record.
            LeafCopy(pos, new TreeEntryID(pos.PageIndex, pos.RecordIndex + 1), count - pos.RecordIndex);

            long offset = CalcLeafOffset(pos);

            _project.WriteFrom(_offset, offset, key, _keySize, _owner.Key);
            _project.WriteFrom(_offset, offset + _keySize, value, _valueSize, _owner.Key);
            SetCount(pos.PageIndex, count + 1);

            // A new first record changes the key the parent holds for this page, so the parent
            // must be updated to keep inner keys equal to their child's first key.
            if (pos.RecordIndex == 0)
                UpdateInternalKey(GetParent(pos.PageIndex), pos.PageIndex, ta);
        }

        /// <summary>
        /// Creates the root when the B+tree is empty.
        /// </summary>
        private unsafe void CreateRoot(void* key, void* value, Transaction ta)
        {
            // Allocating can grow the block and move _offset, so offsets are computed only after
            // the root page exists.
            SetRootPage(AllocatePage(-1, -1, true, ta), ta);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(RootPage), _blockSize);

            long offset = CalcLeafOffset(new TreeEntryID(RootPage, 0));

            _project.WriteFrom(_offset, offset, key, _keySize, _owner.Key);
            _project.WriteFrom(_offset, offset + _keySize, value, _valueSize, _owner.Key);
            SetCount(RootPage, 1);
        }


        /// <summary>
        /// Checks whether the leaf where the key will be inserted must be balanced before the insertion. The function can also decide to add a new leaf.
        /// </summary>
        private void BalanceLeafBeforeInsert(ref TreeEntryID insertPosition, Transaction ta)
        {
            int count = GetCount(insertPosition.PageIndex);

            // A leaf with a free slot takes the record directly. Otherwise a sibling must take
            // some records, or the leaf must split.
            if (count < _recordsPerLeafPage) //space still available, insert directly without balancing
                return;

            int prevPage = GetPrevious(insertPosition.PageIndex);
            int nextPage = GetNext(insertPosition.PageIndex);

            if (prevPage < 0)
            {
                if (nextPage < 0)
                {
                    SplitLeaf(ref insertPosition, ta);
                    return;
                }

                int nextCount = GetCount(nextPage);

                // Move records only when the difference is larger than 2, so each move frees at
                // least one slot. Otherwise split.
                if (count - nextCount > 2) //number of records against next page, balance them
                {
                    BalanceLeaves(insertPosition.PageIndex, nextPage, ref insertPosition, ta);
                    return;
                }

                SplitLeaf(ref insertPosition, ta);
                return;
            }

            if (nextPage < 0)
            {
                int prevCount = GetCount(prevPage);

                if (count - prevCount > 2) //number of records against prev page, balance them
                {
                    BalanceLeaves(prevPage, insertPosition.PageIndex, ref insertPosition, ta);

                    return;
                }

                SplitLeaf(ref insertPosition, ta);
                return;
            }

            int prevCount2 = GetCount(prevPage);

            int nextCount2 = GetCount(nextPage);

            // With siblings on both sides, try the emptier one first, and split if it is not
            // emptier by more than 2.
            if (prevCount2 < nextCount2)
            {
                if (count - prevCount2 > 2)
                {
                    BalanceLeaves(prevPage, insertPosition.PageIndex, ref insertPosition, ta);
                    return;
                }
            }
            else if (count - nextCount2 > 2)
            {
                BalanceLeaves(insertPosition.PageIndex, nextPage, ref insertPosition, ta);
                return;
            }

            SplitLeaf(ref insertPosition, ta);
        }


        /// <summary>
        /// Moves records from one leaf to another so that they both use the same amount of space.
        /// </summary>
        /// <param name="left">Left page to balance.</param>
        /// <param name="right">Right page to balance.</param>
        /// <param name="insertPosition">Adjusted insert position.</param>
        /// <param name="ta">The transaction.</param>
        private void BalanceLeaves(int left, int right, ref TreeEntryID insertPosition, Transaction ta)
        {
            ////NOTE don't create new iterator/treeEntryID
            ////if needed (in case of insertion) return the new insert position

            int leftCount = GetCount(left);
            int rightCount = GetCount(right);

            //save undo data
            if (ta != null)
            {
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(left), _blockSize);
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(right), _blockSize);
            }

            if (leftCount < rightCount)
            {
                // Move half the difference. For example, left 10 and right 20 move 5, giving 15
                // and 15. An odd difference leaves the right page one record heavier.
                int moveCount = (rightCount - leftCount) / 2;
                LeafCopy(new TreeEntryID(right, 0), new TreeEntryID(left, leftCount), moveCount);
                LeafCopy(new TreeEntryID(right, moveCount), new TreeEntryID(right, 0), rightCount - moveCount);

                SetCount(left, leftCount + moveCount);
                SetCount(right, rightCount - moveCount);

                // The right page's first key changed, so its parent entry is refreshed. The left
                // page's first record stays, so its key does not change.
                UpdateInternalKey(GetParent(right), right, ta);

                if (insertPosition.PageIndex == right) //target insert on right page
                {
                    // A slot among the first moveCount records of the right page now lies at the
                    // end of the left page. A slot exactly at moveCount goes to the left page too,
                    // where it lands at the new end, after the moved records.
                    if (insertPosition.RecordIndex <= moveCount)
                    {
                        insertPosition.PageIndex = left;
                        insertPosition.RecordIndex += leftCount;
                    }
                    else
                        insertPosition.RecordIndex -= moveCount;
                }
            }
            else //leftCount >= rightCount
            {
                int moveCount = (leftCount - rightCount) / 2;
                // Make room at the start of the right page first, and then copy the top records of
                // the left page into that gap. In the other order the incoming records would be
                // overwritten.
                LeafCopy(new TreeEntryID(right, 0), new TreeEntryID(right, moveCount), rightCount);
                LeafCopy(new TreeEntryID(left, leftCount - moveCount), new TreeEntryID(right, 0), moveCount);

                SetCount(left, leftCount - moveCount);
                SetCount(right, rightCount + moveCount);

                UpdateInternalKey(GetParent(right), right, ta);

                if (insertPosition.PageIndex == right) //target insert on right page
                    insertPosition.RecordIndex += moveCount;
                else if (insertPosition.RecordIndex > leftCount - moveCount)
                {
                    insertPosition.PageIndex = right;
                    insertPosition.RecordIndex -= leftCount - moveCount;
                }
            }
        }

        /// <summary>
        /// Updates the first entry of a page if it differs from the first key of one of its children.
        /// </summary>
        private void UpdateInternalKey(int parent, int child, Transaction ta)
        {
            // A root has no parent entry to update, which ends the recursion.
            if (parent < 0)
                return;

            TreeEntryID pp = FindInnerRecord(parent, child);
            long dst = CalcInnerOffset(pp);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, dst, _keySize);

            bool isLeaf = IsLeaf(child);
            // Leaf and inner records differ in size, so the child's first key is at a different
            // offset depending on the page type.
            long src = isLeaf ? CalcLeafOffset(new TreeEntryID(child, 0)) : CalcInnerOffset(new TreeEntryID(child, 0));

            _project.CopyBlockTo(_offset, src, _project, _offset, dst, _keySize, false, _owner.Key, _owner.Key);

            // If this child is the first entry of its parent, the parent's own first key changed
            // as well, so the update continues upward.
            if (pp.RecordIndex == 0)
                UpdateInternalKey(GetParent(parent), parent, ta);
        }

        /// <summary>
        /// Copies a number of records inside the same leaf.
        /// </summary>
        /// <param name="from">Source record.</param>
        /// <param name="to">Target record.</param>
        /// <param name="recordCount">Number of records to move.</param>
        private void LeafCopy(TreeEntryID from, TreeEntryID to, int recordCount)
        {
            _project.CopyBlockTo(_offset, CalcLeafOffset(from), _project, _offset, CalcLeafOffset(to), recordCount * (_keySize + _valueSize), false, _owner.Key, _owner.Key);
        }


        /// <summary>
        /// Copies a number of records inside the same internal page.
        /// </summary>
        /// <param name="from">Source record.</param>
        /// <param name="to">Target record.</param>
        /// <param name="recordCount">Number of records to move.</param>
        private void InternalCopy(TreeEntryID from, TreeEntryID to, int recordCount)
        {
            _project.CopyBlockTo(_offset, CalcInnerOffset(from), _project, _offset, CalcInnerOffset(to), recordCount * (_keySize + IndexSize), false, _owner.Key, _owner.Key);
        }

        /// <summary>
        /// Splits a leaf in two, creating a new page. The insert position might be changed as a consequence.
        /// </summary>
        /// <param name="insertPosition">Potential insert position, adjusted after a split.</param>
        /// <param name="ta">The transaction.</param>
        private void SplitLeaf(ref TreeEntryID insertPosition, Transaction ta)
        {
            int count = GetCount(insertPosition.PageIndex);
            // The upper half moves to the new page. For example, 101 records keep 51 and move 50.
            int moveCount = count / 2;
            // The new page is linked right after the split page on the same level.
            int newPage = AllocatePage(insertPosition.PageIndex, GetNext(insertPosition.PageIndex), true, ta);

            if (ta != null)
            {
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(newPage), _blockSize);
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(insertPosition.PageIndex), _blockSize);
            }

            LeafCopy(new TreeEntryID(insertPosition.PageIndex, count - moveCount), new TreeEntryID(newPage, 0), moveCount);

            SetCount(newPage, moveCount);
            SetCount(insertPosition.PageIndex, count - moveCount);

            // Give the parent an entry for the new right page. This can split pages further up and
            // can create a new root.
            InsertInternalKey(GetParent(insertPosition.PageIndex), insertPosition.PageIndex, newPage, ta);

            // A slot past the records that stayed belongs to the new page. The slot right at their
            // end stays on the old page as an append.
            if (insertPosition.RecordIndex > count - moveCount)
            {
                insertPosition.PageIndex = newPage;
                // For example, with count 101 the old page keeps 51 records, and slot 60 becomes
                // slot 9 on the new page.
                insertPosition.RecordIndex -= count - moveCount;
            }
        }

        /// <summary>
        /// Gets the number of pages allocated in the B+tree block.
        /// </summary>
        private unsafe int AllocatedPageCount
        {
            get
            {
                long allocatedBytes = _project.GetBlockSize(_offset);
                // Only whole pages count. Any trailing part of a page in the block is ignored.
                return (int)((allocatedBytes - sizeof(RGX_BlockHeader) - sizeof(TreeHeader)) / _blockSize);
            }
        }

        /// <summary>
        /// Obtains a free page to the B+tree.
        /// </summary>
        /// <param name="prev">Index of the preceding page in the B+.</param>
        /// <param name="next">Index of the next page in the B+</param>
        /// <param name="isLeaf">Indicates that the page is a leaf.</param>
        /// <param name="ta">The transaction.</param>
        /// <returns>Index of the new page.</returns>
        private unsafe int AllocatePage(int prev, int next, bool isLeaf, Transaction ta)
        {
            // FirstEmptyPage holds one of two encodings. A value of 0 or more is the head of a
            // chain of freed pages linked through NextPage. A negative value is the bitwise
            // complement of the next never-used page index, so -1 (~0) means page 0 is next and -4
            // (~3) means page 3 is next. The complement keeps "no free chain" and "page 0" apart.
            int newPage = FirstEmptyPage;

            if (newPage < 0) //no deallocated pages, must allocate a new one
            {
                // Undo the complement to get the first page index that has never been used. For
                // example, a header value of -6 gives page 5.
                newPage = ~newPage;

                // The fresh page lies past the end of the block. The block must grow before the
                // page can be written, and growing is only possible when the derived type allows
                // it.
                if (newPage >= AllocatedPageCount)
                {
                    if (!ReallocationAllowed)
                        throw new NotSupportedException("Err_ReallocationUnsupported");

                    ReallocateBlock();
                }

                // Point the complement at the following fresh page. Handing out page 5 stores ~6,
                // which is -7.
                SetFirstEmptyPage(~(newPage + 1), ta);
            }
            else //reuse deallocated pages
                SetFirstEmptyPage(GetNext(newPage), ta);


            // A new head of a non-empty free chain must not keep a PrevPage link to the page just
            // handed out.
            if (FirstEmptyPage >= 0)
                SetPrevious(FirstEmptyPage, -1, ta);

            long offset = CalcPageOffset(newPage);

            // The old header bytes are saved before the new header replaces them, so undo restores
            // the page exactly as it was.
            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, offset, sizeof(TreePageHeader));

            TreePageHeader header = new TreePageHeader();
            header.Count = 0;
            header.NextPage = next;
            header.PageType = (byte)(isLeaf ? 1 : 0);
            header.ParentPage = -1;
            header.PrevPage = prev;
            header.Reserved = 0;

            _project.WriteFrom(_offset, offset, &header, sizeof(TreePageHeader), _owner.Key);

            // Link the new page into its level's doubly linked list on both sides. Next, Previous
            // and the sibling balancing all walk these links.
            if (next >= 0)
                SetPrevious(next, newPage, ta);

            if (prev >= 0)
                SetNext(prev, newPage, ta);

            return newPage;
        }


        protected virtual bool ReallocationAllowed
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Allocate the B+tree table with a given number of pages. Needs to be Deallocated first if already existing.
        /// </summary>
        public unsafe void AllocateBlock(int startPages)
        {
            ThreadSync.Enter(this);

            try
            {
                // The block has room for startPages pages. The header marks the tree empty, with
                // -1 for no root and -1 (~0) for page 0 as the first fresh page.
                long tableSize = startPages * (long)_blockSize + sizeof(RGX_BlockHeader) + sizeof(TreeHeader);

                _offset = _project.AllocateBlock(Tools.GetIntKey(_owner.Key), tableSize, _blockSize, sizeof(RGX_BlockHeader) + sizeof(TreeHeader));
                TreeHeader header = new TreeHeader();

                header.FirstEmptyPage = -1;
                header.RootPage = -1;

                _project.WriteFrom(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);
                _project.Save(_offset, sizeof(RGX_BlockHeader), sizeof(TreeHeader), _owner.Key);
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }


        /// <summary>
        /// Reallocates the B+tree block by multiplying the current size by approximately 50%.
        /// </summary>
        private unsafe void ReallocateBlock()
        {
            ThreadSync.Enter(this);

            try
            {
                long allocatedPages = AllocatedPageCount;
                // Grow to about 1.5 times the current page count, with a minimum of 3 pages. For
                // example, 2 pages become 3 and 10 become 15.
                long totalPageCount = allocatedPages <= 2 ? 3 : (3 * allocatedPages) / 2;
                long newSize = totalPageCount * _blockSize + sizeof(RGX_BlockHeader) + sizeof(TreeHeader);

                // The block can move when it grows, so _offset is replaced. The tree header and
                // pages are copied with it, which is why no header update follows.
                _offset = _project.ReallocateBlock(_offset, newSize, _blockSize, sizeof(RGX_BlockHeader) + sizeof(TreeHeader), true);

                //no need to update tree header data as it will not change in the new block
                FireReallocated();
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// Method called by the Reallocate function after a reallocation. Inherited types may override this to update auxiliary fields (i.e. duplicate block offsets).
        /// </summary>
        protected virtual void FireReallocated()
        {

        }


        /// <summary>
        /// Insert a new page to the free pages list. To be used in a Remove operation.
        /// </summary>
        /// <param name="page">Index of the page to release.</param>
        /// <param name="ta">The transaction.</param>
        private unsafe void DeallocatePage(int page, Transaction ta)
        {
            // A freed page becomes the new head of the free chain, and its NextPage points at the
            // old head.
            int old = FirstEmptyPage;

            if (old >= 0)
                SetPrevious(old, page, ta);

            SetFirstEmptyPage(page, ta);

            // Unlink the page from its level list before its header is overwritten, because the
            // neighbours are read from that header.
            int next = GetNext(page);
            int prev = GetPrevious(page);

            if (next >= 0)
                SetPrevious(next, prev, ta);

            if (prev >= 0)
                SetNext(prev, next, ta);

            long offs = CalcPageOffset(page);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, offs, sizeof(TreePageHeader));

            TreePageHeader header = new TreePageHeader();
            header.Count = 0;
            header.NextPage = old;
            // Type 2 marks a freed page, which is neither a leaf (1) nor an inner page (0).
            header.PageType = 2;
            header.ParentPage = -1;
            header.PrevPage = -1;
            header.Reserved = 0;

            _project.WriteFrom(_offset, offs, &header, sizeof(TreePageHeader), _owner.Key);
        }


        /// <summary>
        /// Inserts a key to an inner page. If no parent exists to insert it, creates a new root level with that key.
        /// </summary>
        /// <param name="parent">Page number of the parent.</param>
        /// <param name="leftChild">Left child of the split that needs to push an index key.</param>
        /// <param name="newChild">Right child of the split that needs to push an index key.</param>
        /// <param name="ta">The transaction.</param>
        private void InsertInternalKey(int parent, int leftChild, int newChild, Transaction ta)
        {
            // Splitting the root adds a level. The new root gets exactly two entries, one for the
            // old page and one for its new right sibling.
            if (parent < 0) //no parent exists - create one
            {
                int newRoot = AllocatePage(-1, -1, false, ta);
                SetRootPage(newRoot, ta);

                // The count is written before the entries. This order does not matter because the
                // copies below only touch records 0 and 1.
                SetCount(newRoot, 2);

                long dstPtr = CalcInnerOffset(new TreeEntryID(newRoot, 0));

                if (ta != null)
                    ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, dstPtr, 2 * (_keySize + IndexSize));

                //first key of left child becomes index key
                bool isLeaf = IsLeaf(leftChild);
                long selectedOffset = isLeaf ? CalcLeafOffset(new TreeEntryID(leftChild, 0)) : CalcInnerOffset(new TreeEntryID(leftChild, 0));

                _project.CopyBlockTo(_offset, selectedOffset, _project, _offset, dstPtr, _keySize, false, _owner.Key, _owner.Key);
                _project.WriteInt(_offset, dstPtr + _keySize, leftChild, _owner.Key);
                SetParent(leftChild, newRoot, ta);

                //first key of new right child becomes index key
                dstPtr += _keySize + IndexSize;
                isLeaf = IsLeaf(newChild);
                selectedOffset = isLeaf ? CalcLeafOffset(new TreeEntryID(newChild, 0)) : CalcInnerOffset(new TreeEntryID(newChild, 0));

                _project.CopyBlockTo(_offset, selectedOffset, _project, _offset, dstPtr, _keySize, false, _owner.Key, _owner.Key);
                _project.WriteInt(_offset, dstPtr + _keySize, newChild, _owner.Key);
                SetParent(newChild, newRoot, ta);
            }
            else
            {
                // The new child's entry goes right after the entry of the page it split from,
                // which keeps children in key order.
                TreeEntryID insertPosition = FindInnerRecord(parent, leftChild);

                // Balancing can move the left child's entry to another page, so the position has
                // to be read from the result.
                BalanceInternalBeforeInsert(ref insertPosition, ta);

                int parentCount = GetCount(insertPosition.PageIndex);

                if (ta != null)
                    ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(insertPosition.PageIndex), _blockSize);

                TreeEntryID sourcePosition = new TreeEntryID(insertPosition.PageIndex, insertPosition.RecordIndex + 1);
                // Shift every entry after the insert slot up by one to open the slot at
                // RecordIndex + 1.
                InternalCopy(sourcePosition, new TreeEntryID(sourcePosition.PageIndex, sourcePosition.RecordIndex + 1), parentCount - sourcePosition.RecordIndex);

                long dstPtr = CalcInnerOffset(sourcePosition);
                bool isLeaf = IsLeaf(newChild);
                long selectedOffset = isLeaf ? CalcLeafOffset(new TreeEntryID(newChild, 0)) : CalcInnerOffset(new TreeEntryID(newChild, 0));

                _project.CopyBlockTo(_offset, selectedOffset, _project, _offset, dstPtr, _keySize, false, _owner.Key, _owner.Key);
                _project.WriteInt(_offset, dstPtr + _keySize, newChild, _owner.Key);

                SetCount(insertPosition.PageIndex, parentCount + 1);
                // The new child may have been given a different parent by AllocatePage or by a
                // split, so the page actually holding its entry becomes its parent.
                SetParent(newChild, insertPosition.PageIndex, ta);

                if (insertPosition.RecordIndex == 0)
                    UpdateInternalKey(GetParent(insertPosition.PageIndex), insertPosition.PageIndex, ta);
            }
        }

        /// <summary>
        /// Locates a child pointer in an inner page.
        /// </summary>
        private TreeEntryID FindInnerRecord(int parent, int child)
        {
            int parentCount = GetCount(parent);
            // Start at the child page number of entry 0, which sits after the key, and step one
            // inner entry at a time.
            long dstPtr = CalcInnerOffset(new TreeEntryID(parent, 0)) + _keySize;

            for (int j = 0; j < parentCount; j++)
            {
                int childFound = _project.ReadInt(_offset, dstPtr, _owner.Key);

                if (childFound == child)
                    return new TreeEntryID(parent, j);

                dstPtr += _keySize + IndexSize;
            }

            // (-1, -1) means the child is not listed under this parent. RemoveInternalKey checks
            // RecordIndex for that.
            return new TreeEntryID(-1, -1);
        }


        /// <summary>
        /// Checks whether the internal page where the key will be inserted must be balanced before the insertion. The function can also decide to add a new leaf.
        /// </summary>
        private void BalanceInternalBeforeInsert(ref TreeEntryID insertPosition, Transaction ta)
        {
            int count = GetCount(insertPosition.PageIndex);

            if (count < _recordsPerInternalPage) //space still available, insert directly without balancing
                return;

            int prevPage = GetPrevious(insertPosition.PageIndex);
            int nextPage = GetNext(insertPosition.PageIndex);

            if (prevPage < 0)
            {
                if (nextPage < 0)
                {
                    SplitInternal(ref insertPosition, ta);
                    return;
                }

                int nextCount = GetCount(nextPage);

                // Inner pages move entries only when the difference is larger than 4. Otherwise
                // they split.
                if (count - nextCount > 4) //number of records against next page, balance them
                {
                    BalanceInnerPages(insertPosition.PageIndex, nextPage, ref insertPosition, ta);
                    return;
                }

                SplitInternal(ref insertPosition, ta);
                return;
            }

            if (nextPage < 0)
            {
                int prevCount = GetCount(prevPage);

                if (count - prevCount > 4) //number of records against prev page, balance them
                {
                    BalanceInnerPages(prevPage, insertPosition.PageIndex, ref insertPosition, ta);
                    return;
                }

                SplitInternal(ref insertPosition, ta);
                return;
            }

            int prevCount2 = GetCount(prevPage);

            int nextCount2 = GetCount(nextPage);

            if (prevCount2 < nextCount2)
            {
                if (count - prevCount2 > 4)
                {
                    BalanceInnerPages(prevPage, insertPosition.PageIndex, ref insertPosition, ta);
                    return;
                }
            }
            else if (count - nextCount2 > 4)
            {
                BalanceInnerPages(insertPosition.PageIndex, nextPage, ref insertPosition, ta);
                return;
            }

            SplitInternal(ref insertPosition, ta);
        }


        /// <summary>
        /// Splits an internal page in two, creating a new page. The insert position might be changed as a consequence.
        /// </summary>
        /// <param name="insertPosition">Potential insert position, adjusted after a split.</param>
        /// <param name="ta">The transaction.</param>
        private void SplitInternal(ref TreeEntryID insertPosition, Transaction ta)
        {
            int count = GetCount(insertPosition.PageIndex);
            int moveCount = count / 2;
            int newPage = AllocatePage(insertPosition.PageIndex, GetNext(insertPosition.PageIndex), false, ta);

            if (ta != null)
            {
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(newPage), _blockSize);
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(insertPosition.PageIndex), _blockSize);
            }

            InternalCopy(new TreeEntryID(insertPosition.PageIndex, count - moveCount), new TreeEntryID(newPage, 0), moveCount);

            SetCount(newPage, moveCount);
            SetCount(insertPosition.PageIndex, count - moveCount);

            // The moved entries' children now live under the new page, so their ParentPage links
            // must follow. Otherwise later updates would go to the wrong parent.
            for (int i = 0; i < moveCount; i++)
            {
                // Down reads the child page number stored after the key of entry i.
                int ch = Down(new TreeEntryID(newPage, i));
                SetParent(ch, newPage, ta);
            }

            InsertInternalKey(GetParent(insertPosition.PageIndex), insertPosition.PageIndex, newPage, ta);

            if (insertPosition.RecordIndex >= count - moveCount)
            {
                insertPosition.PageIndex = newPage;
                // For example, with count 101 the old page keeps 51 entries, and slot 60 becomes
                // slot 9 on the new page.
                insertPosition.RecordIndex -= count - moveCount;
            }
        }


        /// <summary>
        /// Moves records from one internal page to another so that they both use the same amount of space.
        /// </summary>
        /// <param name="left">Page number of left node.</param>
        /// <param name="right">Page number of right node.</param>
        /// <param name="insertPosition">TreeEntryID used to mark the key to be inserted in this page.</param>
        /// <param name="ta">The transaction.</param>
        private void BalanceInnerPages(int left, int right, ref TreeEntryID insertPosition, Transaction ta)
        {
            int leftCount = GetCount(left);
            int rightCount = GetCount(right);

            if (ta != null)
            {
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(left), _blockSize);
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(right), _blockSize);
            }

            if (leftCount < rightCount)
            {
                int moveCount = (rightCount - leftCount) / 2;

                InternalCopy(new TreeEntryID(right, 0), new TreeEntryID(left, leftCount), moveCount);
                InternalCopy(new TreeEntryID(right, moveCount), new TreeEntryID(right, 0), rightCount - moveCount);

                SetCount(left, leftCount + moveCount);
                SetCount(right, rightCount - moveCount);

                // Only the entries appended to the left page, leftCount to leftCount + moveCount -
                // 1, changed parent.
                for (int i = leftCount; i < leftCount + moveCount; i++)
                {
                    int ch = Down(new TreeEntryID(left, i));
                    SetParent(ch, left, ta);
                }

                UpdateInternalKey(GetParent(right), right, ta);

                if (insertPosition.PageIndex == right) //target insert on right page
                {
                    if (insertPosition.RecordIndex < moveCount)
                    {
                        insertPosition.PageIndex = left;
                        insertPosition.RecordIndex += leftCount;
                    }
                    else
                        insertPosition.RecordIndex -= moveCount;
                }
            }
            else //leftCount >= rightCount
            {
                int moveCount = (leftCount - rightCount) / 2;

                // The right page's entries are shifted up before the left page's top entries are
                // copied into the gap, the same order as for leaves.
                InternalCopy(new TreeEntryID(right, 0), new TreeEntryID(right, moveCount), rightCount);
                InternalCopy(new TreeEntryID(left, leftCount - moveCount), new TreeEntryID(right, 0), moveCount);

                SetCount(left, leftCount - moveCount);
                SetCount(right, rightCount + moveCount);

                for (int i = 0; i < moveCount; i++)
                {
                    int ch = Down(new TreeEntryID(right, i));
                    SetParent(ch, right, ta);
                }

                UpdateInternalKey(GetParent(right), right, ta);

                if (insertPosition.PageIndex == right) //target insert on right page
                    insertPosition.RecordIndex += moveCount;
                else if (insertPosition.RecordIndex >= leftCount - moveCount)
                {
                    insertPosition.PageIndex = right;
                    insertPosition.RecordIndex -= leftCount - moveCount;
                }
            }
        }


        /*      End of B+tree insertion implementation;  below is deletion implementation.  */


        /// <summary>
        /// Removes a key from the B+tree, preserving its consistency.
        /// </summary>
        /// <param name="key">Key to remove.</param>
        /// <returns>Result of the operation.</returns>
        protected unsafe bool Remove(void* key, Transaction ta)
        {
            bool found = false;
            TreeEntryID pos = GetPosition(key, out found);

            if (!found)
                return false;

            int count = GetCount(pos.PageIndex);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(pos.PageIndex), _blockSize);

            // Shift the later records down one slot over the removed one.
            LeafCopy(new TreeEntryID(pos.PageIndex, pos.RecordIndex + 1), pos, count - pos.RecordIndex - 1);
            SetCount(pos.PageIndex, count - 1);

            // Removing the first record changes the page's first key, so the parent entry is
            // refreshed before any merge.
            if (pos.RecordIndex == 0)
                UpdateInternalKey(GetParent(pos.PageIndex), pos.PageIndex, ta);

            BalanceLeafAfterRemoval(pos.PageIndex, ta);
            return true;
        }

        /// <summary>
        /// Balances the current leaf after a key removal.
        /// </summary>
        /// <param name="page">The leaf page.</param>
        /// <param name="ta">The transaction.</param>
        private void BalanceLeafAfterRemoval(int page, Transaction ta)
        {
            int count = GetCount(page);
            int prev = GetPrevious(page);
            int next = GetNext(page);

            if (prev < 0)
            {
                if (next < 0)
                {
                    // The root leaf has become empty, so its page is freed and the tree returns to
                    // the state where RootPage is -1.
                    if (count == 0)
                    {
                        // With no siblings this page is the root, so freeing RootPage frees this
                        // page.
                        DeallocatePage(RootPage, ta);
                        SetRootPage(-1, ta);
                    }
                }
                else
                {
                    int nextCount = GetCount(next);

                    // Merge when the two pages fit together with more than 4 slots to spare.
                    // Otherwise rebalance only when fewer than 4 records are left, so small
                    // changes do not cause moves.
                    if (count + nextCount < _recordsPerLeafPage - 4)
                        MergeLeaves(page, next, ta);
                    else if (count < 4)
                    {
                        TreeEntryID pp = new TreeEntryID(-1, -1);
                        // (-1, -1) matches no page, so BalanceLeaves changes no insert position
                        // here.
                        BalanceLeaves(page, next, ref pp, ta);
                    }
                }
            }
            else
            {
                if (next < 0)
                {
                    int prevCount = GetCount(prev);

                    if (count + prevCount < _recordsPerLeafPage - 4)
                        MergeLeaves(prev, page, ta);
                    else if (count < 4)
                    {
                        TreeEntryID pp = new TreeEntryID(-1, -1);
                        BalanceLeaves(prev, page, ref pp, ta);
                    }
                }
                else
                {
                    int prevCount = GetCount(prev);
                    int nextCount = GetCount(next);

                    // With siblings on both sides, merge with the emptier one. If that is not
                    // possible, the fallback balances against the other sibling.
                    if (prevCount < nextCount)
                    {
                        if (count + prevCount < _recordsPerLeafPage - 4)
                            MergeLeaves(prev, page, ta);
                        else if (count < 4)
                        {
                            TreeEntryID pp = new TreeEntryID(-1, -1);
                            BalanceLeaves(page, next, ref pp, ta);
                        }
                    }
                    else
                    {
                        if (count + nextCount < _recordsPerLeafPage - 4)
                            MergeLeaves(page, next, ta);
                        else if (count < 4)
                        {
                            TreeEntryID pp = new TreeEntryID(-1, -1);
                            BalanceLeaves(prev, page, ref pp, ta);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges two leaves, deallocating the right one and removing an index key.
        /// </summary>
        /// <param name="left">Left leaf.</param>
        /// <param name="right">Right leaf.</param>
        /// <param name="ta">The transaction.</param>
        private void MergeLeaves(int left, int right, Transaction ta)
        {
            int leftCount = GetCount(left);
            int rightCount = GetCount(right);
            long leftOffset = CalcPageOffset(left);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, leftOffset, _blockSize);

            // The right page's records are appended after the left page's records. The caller only
            // merges when the total fits.
            LeafCopy(new TreeEntryID(right, 0), new TreeEntryID(left, leftCount), rightCount);
            SetCount(left, leftCount + rightCount);

            // The parent entry of the right page is removed before the page is freed, because
            // FindInnerRecord looks the entry up by the right page's number.
            RemoveInternalKey(GetParent(right), right, ta);
            DeallocatePage(right, ta);
        }


        /// <summary>
        /// Removes an index key from a (parent) internal page. If no more keys remain, shrink the tree.
        /// </summary>
        /// <param name="parent">Page where the index key is pushed in.</param>
        /// <param name="child">Child whose index will be removed from its parent.</param>
        /// <param name="ta">The transaction.</param>
        private void RemoveInternalKey(int parent, int child, Transaction ta)
        {
            if (parent < 0)
                return;

            int count = GetCount(parent);
            TreeEntryID pp = FindInnerRecord(parent, child);

            if (pp.RecordIndex < 0)
                return;

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, CalcPageOffset(parent), _blockSize);

            // Close the gap left by the removed entry. The count after the entry is count -
            // RecordIndex - 1.
            InternalCopy(new TreeEntryID(pp.PageIndex, pp.RecordIndex + 1), pp, count - pp.RecordIndex - 1);
            count--;
            SetCount(parent, count);
            BalanceInternalAfterRemoval(parent, ta);
        }

        /// <summary>
        /// Balances the current page after a key / index key removal.
        /// </summary>
        /// <param name="page">The internal page.</param>
        /// <param name="ta">The transaction.</param>
        private void BalanceInternalAfterRemoval(int page, Transaction ta)
        {
            int count = GetCount(page);
            int prev = GetPrevious(page);
            int next = GetNext(page);

            if (prev < 0)
            {
                if (next < 0)
                {
                    // A root left with one child is no longer needed. The child becomes the root,
                    // and the tree loses a level.
                    if (count == 1)
                    {
                        // The only remaining entry points to the child that takes over as root.
                        int down = Down(new TreeEntryID(page, 0));

                        DeallocatePage(page, ta);
                        SetRootPage(down, ta);
                        SetParent(down, -1, ta);
                    }
                }
                else
                {
                    int nextCount = GetCount(next);

                    // Inner merges use the same thresholds, measured against the inner capacity
                    // _recordsPerInternalPage.
                    if (count + nextCount < _recordsPerInternalPage - 4)
                        MergeInternal(page, next, ta);
                    else if (count < 4)
                    {
                        TreeEntryID pp = new TreeEntryID(-1, -1);
                        BalanceInnerPages(page, next, ref pp, ta);
                    }
                }
            }
            else
            {
                if (next < 0)
                {
                    int prevCount = GetCount(prev);

                    if (count + prevCount < _recordsPerInternalPage - 4)
                        MergeInternal(prev, page, ta);
                    else if (count < 4)
                    {
                        TreeEntryID pp = new TreeEntryID(-1, -1);
                        BalanceInnerPages(prev, page, ref pp, ta);
                    }
                }
                else
                {
                    int prevCount = GetCount(prev);
                    int nextCount = GetCount(next);

                    if (prevCount < nextCount)
                    {
                        if (count + prevCount < _recordsPerInternalPage - 4)
                            MergeInternal(prev, page, ta);
                        else if (count < 4)
                        {
                            TreeEntryID pp = new TreeEntryID(-1, -1);
                            BalanceInnerPages(page, next, ref pp, ta);
                        }
                    }
                    else
                    {
                        if (count + nextCount < _recordsPerInternalPage - 4)
                            MergeInternal(page, next, ta);
                        else if (count < 4)
                        {
                            TreeEntryID pp = new TreeEntryID(-1, -1);
                            BalanceInnerPages(prev, page, ref pp, ta);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Merges two internal pages, deallocating the right one and removing an index key.
        /// </summary>
        /// <param name="left">Left page.</param>
        /// <param name="right">Right page.</param>
        /// <param name="ta">The transaction.</param>
        private void MergeInternal(int left, int right, Transaction ta)
        {
            int leftCount = GetCount(left);
            int rightCount = GetCount(right);
            long leftOffset = CalcPageOffset(left);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, leftOffset, _blockSize);

            // The right page's entries are appended after the left page's. Their keys are already
            // in order because the pages are neighbours on the same level.
            InternalCopy(new TreeEntryID(right, 0), new TreeEntryID(left, leftCount), rightCount);
            SetCount(left, leftCount + rightCount);

            // Every entry moved from the right page must point its child back at the left page
            // before the right page is freed.
            for (int i = 0; i < rightCount; i++)
            {
                int ch = Down(new TreeEntryID(right, i));
                SetParent(ch, left, ta);
            }

            RemoveInternalKey(GetParent(right), right, ta);
            DeallocatePage(right, ta);
        }

        /*      End of B+tree deletion implementation.  */

        protected unsafe delegate int KeyComparer(void* externalKey, void* internalRecord);

        protected unsafe delegate int KeyComparer_String(string externalKey, void* internalRecord);

        /// <summary>
        /// Computes the absolute offset of a B+tree page header.
        /// </summary>
        /// <param name="pageIndex">Index of the page inside the B+.</param>
        /// <returns>Absolute offset of the new page within the B+tree block.</returns>
        protected unsafe long CalcPageOffset(int pageIndex)
        {
            // Pages follow the block lead-in and the 8-byte tree header. For example, page 2
            // starts at lead-in + 8 + 2 * _blockSize.
            long offset = sizeof(RGX_BlockHeader) + sizeof(TreeHeader);
            offset += (long)_blockSize * pageIndex;
            return offset;
        }


        /// <summary>
        /// Computes the absolute offset of a leaf item.
        /// </summary>
        /// <param name="treeEntryID">Page and item index in the B+.</param>
        /// <returns>Absolute offset within the B+tree block.</returns>
        protected unsafe long CalcLeafOffset(TreeEntryID treeEntryID)
        {
            // Leaf records start after the page header. Record r of page p is at lead-in + 8 + 16
            // + p * _blockSize + r * (_keySize + _valueSize).
            long offset = sizeof(RGX_BlockHeader) + sizeof(TreeHeader) + sizeof(TreePageHeader);
            offset += (long)_blockSize * treeEntryID.PageIndex;
            offset += (_keySize + _valueSize) * treeEntryID.RecordIndex;

            return offset;
        }


        /// <summary>
        /// Computes the absolute offset of an internal page item.
        /// </summary>
        /// <param name="treeEntryID">Page and item index in the B+.</param>
        /// <returns>Absolute offset within the B+tree block.</returns>
        protected unsafe long CalcInnerOffset(TreeEntryID treeEntryID)
        {
            // Inner entries are a key followed by a 4-byte child page number.
            long offset = sizeof(RGX_BlockHeader) + sizeof(TreeHeader) + sizeof(TreePageHeader);
            offset += (long)_blockSize * treeEntryID.PageIndex;
            offset += (_keySize + IndexSize) * treeEntryID.RecordIndex;

            return offset;
        }

        private ReallocDelegate _reallocDelegate;

        public ReallocDelegate ReallocDelegate
        {
            get { return _reallocDelegate; }
            set
            {
                _reallocDelegate = value;

            }
        }


        /// <summary>
        /// Gets the page number of the B+tree's root.
        /// </summary>
        private unsafe int RootPage
        {
            get
            {
                TreeHeader header = new TreeHeader();
                _project.ReadTo(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);

                return header.RootPage;
            }
        }


        /// <summary>
        /// Writes the page number of the new B+tree's root.
        /// </summary>
        /// <param name="newRoot">Indes of the new root page.</param>
        /// <param name="ta">The transaction.</param>
        protected unsafe void SetRootPage(int newRoot, Transaction ta)
        {
            // The whole tree header is saved for undo, not just the root field, because the write
            // below rewrites all of it.
            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, sizeof(RGX_BlockHeader), sizeof(TreeHeader));

            TreeHeader header = new TreeHeader();
            _project.ReadTo(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);

            header.RootPage = newRoot;

            _project.WriteFrom(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);
        }


        /// <summary>
        /// Gets the page number of the B+tree's first empty page.
        /// </summary>
        private unsafe int FirstEmptyPage
        {
            get
            {
                TreeHeader header = new TreeHeader();
                _project.ReadTo(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);

                return header.FirstEmptyPage;
            }
        }


        /// <summary>
        /// Writes the page number of the B+tree's first empty page.
        /// </summary>
        protected unsafe void SetFirstEmptyPage(int newPage, Transaction ta)
        {
            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, sizeof(RGX_BlockHeader), sizeof(TreeHeader));

            TreeHeader header = new TreeHeader();
            _project.ReadTo(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);

            header.FirstEmptyPage = newPage;

            _project.WriteFrom(_offset, sizeof(RGX_BlockHeader), &header, sizeof(TreeHeader), _owner.Key);
        }


        /// <summary>
        /// Make a copy of the referenced block into the new project.
        /// </summary>
        protected unsafe long DuplicateBlock(ProjectMember newOwner)
        {
            // A tree without a block has nothing to copy and reports -1 as its offset.
            if (_offset < 0)
                return -1;

            Project dest = newOwner.Project as Project;

            int intKey = Tools.GetIntKey(newOwner.Key);
            long oldSize = _project.GetBlockSize(_offset);
            long newOffset = dest.AllocateBlock(intKey, oldSize, _blockSize, sizeof(RGX_BlockHeader) + sizeof(TreeHeader));

            // The copy starts after the block lead-in, so the new block keeps its own lead-in and
            // gets the tree header and all pages, including freed ones. Page numbers stay valid
            // because page offsets are relative to the block.
            _project.CopyBlockTo(_offset, sizeof(RGX_BlockHeader), dest, newOffset, sizeof(RGX_BlockHeader), oldSize - sizeof(RGX_BlockHeader), true, _owner.Key, newOwner.Key);
            dest.Save(newOffset, newOwner.Key);

            return newOffset;
        }


        /// <summary>
        /// Checks whether the B+tree contains a key.
        /// </summary>
        /// <param name="key">Key to be checked.</param>
        /// <returns></returns>
        protected unsafe bool ContainsKey(void* key)
        {
            bool found = false;
            GetPosition(key, out found);

            return found;
        }

        /// <summary>
        /// Gets the value stored for a key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <param name="valueBuffer">Ptr to where the item should be written. May be null to skip value retrieval.</param>
        /// <returns>True if the key was found.</returns>
        protected unsafe bool GetValue(void* key, void* valueBuffer)
        {
            bool found = false;
            TreeEntryID pos = GetPosition(key, out found);

            if (found)
            {
                long offs = CalcLeafOffset(pos);

                // A set, where values are 0 bytes, or a null buffer skips the read.
                if (_valueSize > 0 && valueBuffer != null)
                    _project.ReadTo(_offset, offs + _keySize, valueBuffer, _valueSize, _owner.Key);
            }

            return found;
        }


        /// <summary>
        /// Gets the entry at the specified position.
        /// </summary>
        /// <param name="position">Entry to look for.</param>
        /// <param name="keyBuffer">Ptr to where the key should be written. May be null to skip key rretrieval.</param>
        /// <param name="valueBuffer">Ptr to where the item should be written. May be null to skip value retrieval.</param>
        protected unsafe void GetValue(TreeEntryID position, void* keyBuffer, void* valueBuffer)
        {
            long offs = CalcLeafOffset(position);

            if (_keySize > 0 && keyBuffer != null)
                _project.ReadTo(_offset, offs, keyBuffer, _keySize, _owner.Key);

            if (_valueSize > 0 && valueBuffer != null)
                _project.ReadTo(_offset, offs + _keySize, valueBuffer, _valueSize, _owner.Key);
        }


        /// <summary>
        /// Sets the value of the specific entry based on Position.
        /// </summary>
        /// <param name="position">Entry to set.</param>
        /// <param name="valueBuffer">Ptr to where the item should be read from.</param>
        protected unsafe void SetValue(TreeEntryID position, void* valueBuffer)
        {
            long offs = CalcLeafOffset(position);

            if (_valueSize > 0 && valueBuffer != null)
                _project.WriteFrom(_offset, offs + _keySize, valueBuffer, _valueSize, _owner.Key);
        }


        /// <summary>
        /// Returns a position pointer for the element with the requested key(or nearest).
        /// </summary>
        /// <param name="key">Key used as comparison parameter.</param>
        /// <param name="recordFound">True if key is present, false otherwise.</param>
        /// <returns>Position of the item found or nearest match.</returns>
        protected unsafe TreeEntryID GetPosition(void* key, out bool recordFound)
        {
            int page = RootPage;

            if (page < 0) //empty tree
            {
                recordFound = false;
                return new TreeEntryID(-1, -1);
            }

            TreePageHeader ph = new TreePageHeader();

            while (true)
            {
                _project.ReadTo(_offset, CalcPageOffset(page), &ph, sizeof(TreePageHeader), _owner.Key);

                // A page with no records ends the search at slot 0 of that page.
                if (ph.Count == 0) //empty root page
                {
                    recordFound = false;
                    return new TreeEntryID(page, 0);
                }

                bool isLeaf = ph.PageType == 1;

                int firstRecord = 0;
                int lastRecord = ph.Count;

                bool foundChild = false;

                while (firstRecord < lastRecord)
                {
                    int current = (firstRecord + lastRecord) / 2;

                    // Binary search over the page. On an inner page, a key equal to an entry goes
                    // into that entry's child, because every inner key equals its child's first
                    // key.
                    int comparison = CompareKeys(key, new TreeEntryID(page, current), isLeaf);

                    if (comparison < 0)
                        lastRecord = current;
                    else if (comparison > 0)
                        firstRecord = current + 1;
                    else //comparison == 0
                    {
                        if (isLeaf)
                        {
                            recordFound = true;
                            return new TreeEntryID(page, current); //from zero to RecordIndex - 1
                        }
                        else
                        {
                            foundChild = true;
                            // Both children of a matching inner key can hold the key, but inner
                            // keys equal their child's first key, so the match is in this child.
                            page = Down(new TreeEntryID(page, current));
                            break;
                        }
                    }
                }

                if (!foundChild)
                {
                    if (isLeaf)
                    {
                        recordFound = false;

                        // A key past the last record of this leaf belongs at the start of the next
                        // leaf. On the last leaf the result is one past the last record, which is
                        // the append slot Insert uses.
                        if (firstRecord >= GetCount(page)) //not found among the records in the page, jump to the next
                        {
                            int nextPage = GetNext(page);

                            if (nextPage < 0)
                                return new TreeEntryID(page, ph.Count);
                            else
                                return new TreeEntryID(nextPage, 0);
                        }

                        return new TreeEntryID(page, firstRecord);
                    }

                    //no match at current page, jump to the subtree
                    if (firstRecord == 0)
                    {
                        recordFound = false;
                        while (!isLeaf)
                        {
                            page = Down(new TreeEntryID(page, 0)); //go to internal page on left
                            isLeaf = IsLeaf(page);
                        }

                        return new TreeEntryID(page, 0);
                    }

                    //search inside the subtree at (firstRecord - 1) index
                    page = Down(new TreeEntryID(page, firstRecord - 1));
                }
            }

        }

        /// <summary>
        /// Collects all records matching a given key.
        /// </summary>
        /// <param name="key">Key to compare the records contents against.</param>
        /// <param name="result">List where matches are added.</param>
        /// <param name="comparer">Comparer function used to check matches.</param>
        /// <remarks>The result is not guaranteed to be sorted.</remarks>
        protected unsafe void CollectMatches(void* key, List<TreeEntryID> result, KeyComparer comparer)
        {
            int page = RootPage;

            if (page < 0) //empty tree
                return;

            TreePageHeader ph = new TreePageHeader();

            while (true)
            {
                _project.ReadTo(_offset, CalcPageOffset(page), &ph, sizeof(TreePageHeader), _owner.Key);

                if (ph.Count == 0) //empty root page
                    return;

                bool isLeaf = ph.PageType == 1;

                int firstRecord = 0;
                int lastRecord = ph.Count;

                bool foundChild = false;

                while (firstRecord < lastRecord)
                {
                    int current = (firstRecord + lastRecord) / 2;

                    int comparison = CompareKeys(key, new TreeEntryID(page, current), isLeaf, comparer);

                    if (comparison < 0)
                        lastRecord = current;
                    else if (comparison > 0)
                        firstRecord = current + 1;
                    else //comparison == 0
                    {
                        if (isLeaf)
                        {
                            // Entries that match the comparer can extend across pages on both
                            // sides of the hit, so the collection continues in both directions
                            // from there.
                            CollectAround(key, new TreeEntryID(page, current), result, comparer);
                            return;
                        }
                        else
                        {
                            foundChild = true;
                            page = Down(new TreeEntryID(page, current));
                            break;
                        }
                    }
                }

                if (!foundChild)
                {
                    if (isLeaf)
                        return;

                    //no match at current page
                    if (firstRecord == 0)
                        return;

                    page = Down(new TreeEntryID(page, firstRecord - 1));
                }
            }
        }


        /// <summary>
        /// Collects all records matching a given key.
        /// </summary>
        /// <param name="startEntry">Initial entry to collect.</param>
        /// <param name="key">Key to compare the records contents against.</param>
        /// <param name="result">List where matches are added.</param>
        /// <param name="comparer">Comparer function used to check matches.</param>
        private unsafe void CollectAround(void* key, TreeEntryID startEntry, List<TreeEntryID> result, KeyComparer comparer)
        {
            result.Add(startEntry);

            // Walk backward first and then forward. The backward matches are added in reverse
            // order, which is why the result is not sorted.
            TreeEntryID current1 = Previous(startEntry);

            while (current1.PageIndex >= 0)
            {
                if (CompareKeys(key, current1, true, comparer) != 0)
                    break;

                result.Add(current1);
                current1 = Previous(current1);
            }

            TreeEntryID current2 = Next(startEntry);

            while (current2.PageIndex >= 0)
            {
                if (CompareKeys(key, current2, true, comparer) != 0)
                    break;

                result.Add(current2);
                current2 = Next(current2);
            }
        }


        protected unsafe void CollectMatches(string key, List<TreeEntryID> result, KeyComparer_String comparer)
        {
            int page = RootPage;

            if (page < 0) //empty tree
                return;

            TreePageHeader ph = new TreePageHeader();

            while (true)
            {
                _project.ReadTo(_offset, CalcPageOffset(page), &ph, sizeof(TreePageHeader), _owner.Key);

                if (ph.Count == 0) //empty root page
                    return;

                bool isLeaf = ph.PageType == 1;

                int firstRecord = 0;
                int lastRecord = ph.Count;

                bool foundChild = false;

                while (firstRecord < lastRecord)
                {
                    int current = (firstRecord + lastRecord) / 2;

                    int comparison = CompareKeys(key, new TreeEntryID(page, current), isLeaf, comparer);

                    if (comparison < 0)
                        lastRecord = current;
                    else if (comparison > 0)
                        firstRecord = current + 1;
                    else //comparison == 0
                    {
                        if (isLeaf)
                        {
                            CollectAround(key, new TreeEntryID(page, current), result, comparer);
                            return;
                        }
                        else
                        {
                            foundChild = true;
                            page = Down(new TreeEntryID(page, current));
                            break;
                        }
                    }
                }

                if (!foundChild)
                {
                    if (isLeaf)
                        return;

                    //no match at current page
                    if (firstRecord == 0)
                        return;

                    page = Down(new TreeEntryID(page, firstRecord - 1));
                }
            }
        }


        protected unsafe TreeEntryID FindMatch(string externalKey, KeyComparer_String comparer, out bool found)
        {
            int page = RootPage;

            found = false;

            if (page < 0) //empty tree
                return new TreeEntryID(-1, -1);

            TreePageHeader ph = new TreePageHeader();

            while (true)
            {
                _project.ReadTo(_offset, CalcPageOffset(page), &ph, sizeof(TreePageHeader), _owner.Key);

                if (ph.Count == 0) //empty root page
                    return new TreeEntryID(-1, -1);

                bool isLeaf = ph.PageType == 1;

                int firstRecord = 0;
                int lastRecord = ph.Count;

                found = false;

                while (firstRecord < lastRecord)
                {
                    int current = (firstRecord + lastRecord) / 2;

                    int comparison = CompareKeys(externalKey, new TreeEntryID(page, current), isLeaf, comparer);

                    if (comparison < 0)
                        lastRecord = current;
                    else if (comparison > 0)
                        firstRecord = current + 1;
                    else //comparison == 0
                    {
                        if (isLeaf)
                        {
                            found = true;
                            return new TreeEntryID(page, current);
                        }
                        else
                        {
                            found = true;
                            page = Down(new TreeEntryID(page, current));
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // This is the slot where the key would go. It can equal the page count, which
                    // is one past the last record, and IsValid rejects that.
                    if (isLeaf)
                        return new TreeEntryID(page, firstRecord);

                    //no match at current page, jump to the subtree
                    if (firstRecord == 0)
                        return First(); //External key smaller than all keys

                    page = Down(new TreeEntryID(page, firstRecord - 1));
                }
            }
        }


        protected unsafe TreeEntryID FindMatch(void* externalKey, KeyComparer comparer, out bool found)
        {
            int page = RootPage;

            found = false;

            if (page < 0) //empty tree
                return new TreeEntryID(-1, -1);

            TreePageHeader ph = new TreePageHeader();

            while (true)
            {
                _project.ReadTo(_offset, CalcPageOffset(page), &ph, sizeof(TreePageHeader), _owner.Key);

                if (ph.Count == 0) //empty root page
                    return new TreeEntryID(-1, -1);

                bool isLeaf = ph.PageType == 1;

                int firstRecord = 0;
                int lastRecord = ph.Count;

                found = false;

                while (firstRecord < lastRecord)
                {
                    int current = (firstRecord + lastRecord) / 2;

                    int comparison = CompareKeys(externalKey, new TreeEntryID(page, current), isLeaf, comparer);

                    if (comparison < 0)
                        lastRecord = current;
                    else if (comparison > 0)
                        firstRecord = current + 1;
                    else //comparison == 0
                    {
                        if (isLeaf)
                        {
                            found = true;
                            return new TreeEntryID(page, current);
                        }
                        else
                        {
                            found = true;
                            page = Down(new TreeEntryID(page, current));
                            break;
                        }
                    }
                }

                if (!found)
                {
                    if (isLeaf)
                        return new TreeEntryID(page, firstRecord);

                    //no match at current page, jump to the subtree
                    if (firstRecord == 0)
                        return First(); //External key smaller than all keys

                    page = Down(new TreeEntryID(page, firstRecord - 1));
                }
            }
        }



        /// <summary>
        /// Collects all records matching a given key.
        /// </summary>
        /// <param name="startEntry">Initial entry to collect.</param>
        /// <param name="key">Key to compare the records contents against.</param>
        /// <param name="result">List where matches are added.</param>
        /// <param name="comparer">Comparer function used to check matches.</param>
        private void CollectAround(string key, TreeEntryID startEntry, List<TreeEntryID> result, KeyComparer_String comparer)
        {
            result.Add(startEntry);

            TreeEntryID current1 = Previous(startEntry);

            while (current1.PageIndex >= 0)
            {
                if (CompareKeys(key, current1, true, comparer) != 0)
                    break;

                result.Add(current1);
                current1 = Previous(current1);
            }

            TreeEntryID current2 = Next(startEntry);

            while (current2.PageIndex >= 0)
            {
                if (CompareKeys(key, current2, true, comparer) != 0)
                    break;

                result.Add(current2);
                current2 = Next(current2);
            }
        }


        /// <summary>
        /// Compares a key with the key stored inside the B+.
        /// </summary>
        /// <param name="key">Key to compare with B+ data.</param>
        /// <param name="record">Record identified inside that contains the internal key.</param>
        /// <param name="isLeaf">True to compare with a leaf item, false to compare with an internal page item.</param>
        /// <returns></returns>
        private unsafe int CompareKeys(void* key, TreeEntryID record, bool isLeaf)
        {
            // The stored key is read into a stack buffer of _keySize bytes, because the comparer
            // works on pointers and the record lives in the project block.
            byte* storedKey = stackalloc byte[_keySize];
            long offset = isLeaf ? CalcLeafOffset(record) : CalcInnerOffset(record);

            _project.ReadTo(_offset, offset, storedKey, _keySize, _owner.Key);

            return CompareKeys(key, storedKey);
        }



        /// <summary>
        /// Compares a key with the key stored inside the B+.
        /// </summary>
        /// <param name="key">Key to compare with B+ data.</param>
        /// <param name="record">Record identified inside that contains the internal key.</param>
        /// <param name="isLeaf">True to compare with a leaf item, false to compare with an internal page item.</param>
        /// <param name="comparer">Comparer delegate to use.</param>
        /// <returns></returns>
        private unsafe int CompareKeys(void* key, TreeEntryID record, bool isLeaf, KeyComparer comparer)
        {
            byte* storedKey = stackalloc byte[_keySize];
            long offset = isLeaf ? CalcLeafOffset(record) : CalcInnerOffset(record);

            _project.ReadTo(_offset, offset, storedKey, _keySize, _owner.Key);

            return comparer(key, storedKey);
        }

        private unsafe int CompareKeys(string key, TreeEntryID record, bool isLeaf, KeyComparer_String comparer)
        {
            byte* storedKey = stackalloc byte[_keySize];
            long offset = isLeaf ? CalcLeafOffset(record) : CalcInnerOffset(record);

            _project.ReadTo(_offset, offset, storedKey, _keySize, _owner.Key);

            return comparer(key, storedKey);
        }


        /// <summary>
        /// Gets the preceding page number of the page identified by its index.
        /// </summary>
        private unsafe int GetPrevious(int pageIndex)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            return ph.PrevPage;
        }


        /// <summary>
        /// Sets the preceding page number of the page identified by its index.
        /// </summary>
        private unsafe void SetPrevious(int pageIndex, int newValue, Transaction ta)
        {
            TreePageHeader ph = new TreePageHeader();
            long offs = CalcPageOffset(pageIndex);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, offs, sizeof(TreePageHeader));

            _project.ReadTo(_offset, offs, &ph, sizeof(TreePageHeader), _owner.Key);

            ph.PrevPage = newValue;

            _project.WriteFrom(_offset, offs, &ph, sizeof(TreePageHeader), _owner.Key);
        }


        /// <summary>
        /// Locates the record preceding this one in the B+ tree. If no preceding record exists, the one returned has invalid indexes.
        /// </summary>
        protected TreeEntryID Previous(TreeEntryID id)
        {
            if (id.RecordIndex > 0)
                return new TreeEntryID(id.PageIndex, id.RecordIndex - 1);

            int prev = GetPrevious(id.PageIndex);

            if (prev < 0)
                return new TreeEntryID(-1, -1);

            // The last record of the previous page on the same level. Leaf pages form one ordered
            // chain across the whole tree.
            return new TreeEntryID(prev, GetCount(prev) - 1);
        }


        /// <summary>
        /// Gets the next page number of the page identified by its index.
        /// </summary>
        private unsafe int GetNext(int pageIndex)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            return ph.NextPage;
        }



        /// <summary>
        /// Sets the next page number of the page identified by its index.
        /// </summary>
        private unsafe void SetNext(int pageIndex, int newValue, Transaction ta)
        {
            TreePageHeader ph = new TreePageHeader();
            long offs = CalcPageOffset(pageIndex);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, offs, sizeof(TreePageHeader));

            _project.ReadTo(_offset, offs, &ph, sizeof(TreePageHeader), _owner.Key);

            ph.NextPage = newValue;

            _project.WriteFrom(_offset, offs, &ph, sizeof(TreePageHeader), _owner.Key);
        }


        /// <summary>
        /// Gets the position of the first (lowest) element of the B+tree.
        /// </summary>
        protected TreeEntryID First()
        {
            TreeEntryID current = new TreeEntryID(RootPage, 0);

            // An empty tree has no first element, so (-1, -1) is returned.
            if (current.PageIndex < 0)
                return new TreeEntryID(-1, -1);

            // Follow entry 0 down to the leftmost leaf.
            while (!IsLeaf(current.PageIndex))
                current = new TreeEntryID(Down(current), 0);

            return current;
        }


        /// <summary>
        /// Locates the record following this this one in the B+tree. If no next record exists, the one returned has invalid indexes.
        /// </summary>
        protected unsafe TreeEntryID Next(TreeEntryID id)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(id.PageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            // Past the last record of a page, go to slot 0 of the next page. Beyond the last page
            // the result is (-1, -1).
            if (id.RecordIndex < ph.Count - 1)
                return new TreeEntryID(id.PageIndex, id.RecordIndex + 1);

            if (ph.NextPage < 0)
                return new TreeEntryID(-1, -1);

            return new TreeEntryID(ph.NextPage, 0);
        }


        /// <summary>
        /// Checks whether a B+tree id references an existing B+tree item.
        /// </summary>
        /// <param name="id">TreeEntryID used to reference the B+tree item.</param>
        /// <returns>True if the index is valie, false otherwise.</returns>
        protected bool IsValid(TreeEntryID id)
        {
            if (id.PageIndex < 0)
                return false;

            if (id.RecordIndex < 0)
                return false;

            // Record indexes at or beyond the page count, such as the append slot from
            // GetPosition, are not valid entries.
            int count = GetCount(id.PageIndex);

            return id.RecordIndex < count;
        }


        /// <summary>
        /// Gets the page number of the specified page's parent.
        /// </summary>
        private unsafe int GetParent(int pageIndex)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            return ph.ParentPage;
        }



        /// <summary>
        /// Sets the page number of the specified page's parent.
        /// </summary>
        private unsafe void SetParent(int pageIndex, int newParent, Transaction ta)
        {
            TreePageHeader ph = new TreePageHeader();
            long pageOffset = CalcPageOffset(pageIndex);

            if (ta != null)
                ta.SaveRawUndoData(_undoSubject, _blockCode, _offset, pageOffset, sizeof(TreePageHeader));

            _project.ReadTo(_offset, pageOffset, &ph, sizeof(TreePageHeader), _owner.Key);

            ph.ParentPage = newParent;

            _project.WriteFrom(_offset, pageOffset, &ph, sizeof(TreePageHeader), _owner.Key);
        }


        /// <summary>
        /// Gets whether the page number is a leaf or not.
        /// </summary>
        private unsafe bool IsLeaf(int pageIndex)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            return ph.PageType == 1;
        }



        /// <summary>
        /// Gets the element pointed to by an internal node (root / inner page).
        /// </summary>
        /// <param name="id">TreeEntryID used to reference an internal item.</param>
        /// <returns>Page number of the child the item in which id points to.</returns>
        private int Down(TreeEntryID id)
        {
            // Leaves have no children, so -1 is returned instead of reading a value as a page
            // number.
            if (IsLeaf(id.PageIndex))
                return -1;

            return _project.ReadInt(_offset, CalcInnerOffset(id) + _keySize, _owner.Key);
        }


        /// <summary>
        /// Gets the count (number of entries) of the specific page.
        /// </summary>
        private unsafe int GetCount(int pageIndex)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            return ph.Count;
        }



        /// <summary>
        /// Sets the count (number of entries) of the specific page.
        /// </summary>
        private unsafe void SetCount(int pageIndex, int count)
        {
            TreePageHeader ph = new TreePageHeader();
            _project.ReadTo(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);

            // Counts are stored as 16-bit values, so a page can never hold more than 32767
            // entries.
            ph.Count = (short)count;

            _project.WriteFrom(_offset, CalcPageOffset(pageIndex), &ph, sizeof(TreePageHeader), _owner.Key);
        }

        /// <summary>
        /// Marks the B+tree block unused.
        /// </summary>
        public void Destroy()
        {
            // An offset of -1 means there is no block. Resetting it to -1 makes a second call do
            // nothing.
            if (_offset >= 0)
            {
                _project.DeallocateBlock(_offset);
                _offset = -1;
            }
        }
    }
}
