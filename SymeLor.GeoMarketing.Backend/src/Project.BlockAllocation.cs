/*
 * Manages space inside a project file as a chain of blocks, each starting with an RGX_BlockHeader
 * (owner, size); a free block also carries an 8-byte link after its header to the next free block,
 * and the links run in ascending address order from the header's FirstFreeBlockOffset. A negative
 * link is the bitwise complement of the offset where the unused tail of the file begins, so it
 * both ends the list and marks where appends go. AllocateBlock takes the smallest fitting free
 * block or grows the tail, DeallocateBlock relinks and merges freed space, and ReallocateBlock
 * shrinks, grows in place or moves a block through those two. Each change is written through the
 * CacheManager and then saved, under the writer lock of _lock; FireChangeEvents hands a nested
 * change table down to the project's members and folders.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;
using System.Threading;
using Int32 = System.Int32;

namespace SymeLor.GeoMarketing.Backend
{
  #region class Project

  public partial class Project : IProject, IDisposable, IMetadataOwner, IEventSource
  {
    #region Methods

    #region File allocation
    /// <summary>
    /// Returns the offset of a block whose header records owner and size; the payload starts
    /// sizeof(RGX_BlockHeader) bytes later. The returned Size can exceed the request when a free
    /// block is taken whole.
    /// </summary>
    internal unsafe long AllocateBlock(Int32 owner, Int64 size, Int32 alignSize, Int32 negativeOffset)
    {
      if (_closed)
      {
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      // The lock is held until the finally block, so callers inside this class may nest calls
      // here, as ReallocateBlock does; ReaderWriterLock lets the owning thread take the writer
      // lock again.
      _lock.AcquireWriterLock(Timeout.Infinite);

      try
      {
        DeleteRecoveryFile();

        // Every block must be able to hold a header plus the 8-byte free-list link once it is
        // freed, so smaller requests are raised to that minimum.
        if (size < sizeof(RGX_BlockHeader) + 8)
        {
          size = sizeof(RGX_BlockHeader) + 8;
        }

        CacheManager cache = Backend.CacheManager;
        // The walk keeps prevFree as the entry that links to nextFree, so the chosen block can be
        // unlinked later; bestSize starts at long.MaxValue so any fitting block beats it.
        long nextFree = _header.FirstFreeBlockOffset;
        long prevFree = -1;
        long bestFree = -1;
        long bestPrev = -1;
        long bestSize = long.MaxValue;

        RGX_BlockHeader freeBlock = new RGX_BlockHeader();

        // find free block of appropriate size
        while (nextFree >= 0)
        {
          cache.ReadTo(this._projectID, nextFree, &freeBlock, sizeof(RGX_BlockHeader));

          // An entry in the free list that has an owner means the list cannot be trusted, so the
          // search stops and the block is appended at the end of the file instead.
          if (freeBlock.Owner >= 0)
          {
            return EmergencyAllocate(owner, size, alignSize, negativeOffset);
          }

          if (freeBlock.Size < sizeof(RGX_BlockHeader) + 8)
          {
            // block is too small, abort search
            return EmergencyAllocate(owner, size, alignSize, negativeOffset);
          }

          // Alignment padding depends on where the candidate sits, so the needed size is worked
          // out again for every free block.
          long newSize = AlignBlock(size, alignSize, negativeOffset, nextFree);
          // Best fit: the smallest free block still large enough wins, and on equal sizes the
          // first one found is kept.
          if ((freeBlock.Size >= newSize)
            && (freeBlock.Size < bestSize))
          {
            bestFree = nextFree;
            bestPrev = prevFree;
            bestSize = freeBlock.Size;
          }

          prevFree = nextFree;
          // The link sits right after the header. When it is negative the loop ends with nextFree
          // holding the complemented tail offset, which the append path below uses.
          nextFree = cache.ReadLong(_projectID, prevFree + sizeof(RGX_BlockHeader));

          // A block linking to itself would loop forever.
          if (prevFree == nextFree)
          {
            // errornous type 1
            return EmergencyAllocate(owner, size, alignSize, negativeOffset);
          }

          // Only positive links are checked here; a link beyond the file end stops allocation with
          // a file error.
          if (nextFree > cache.GetProjectFileSize(_projectID))
          {
            throw new ProjectFileException(_name, ProjectFileExceptionReason.ProjectFileError);
          }
        }

        // free block found => use and split if necessary
        long result = 0;
        if (bestFree >= 0)
        {
          long alignedSize = AlignBlock(size, alignSize, negativeOffset, bestFree);
          if (alignedSize > size)
          {
            // Splits the alignment padding off as its own free block. Afterwards bestFree is the
            // aligned remainder, bestPrev is the padding block that now links to it, and bestSize
            // has shrunk by the padding.
            SplitBlock(alignedSize - size, ref bestFree, ref bestPrev, ref bestSize, cache);
          }
          // The surplus is split off only when it is at least as large as the request. Otherwise
          // the whole free block is handed out, so small leftovers never end up in the list.
          if (bestSize >= 2 * size)
          {
            long leftSize = bestSize;
            long leftFree = bestFree;
            long leftPrev = bestPrev;

            // Copies are passed so bestFree stays at the allocated part. SplitBlock leaves the
            // surplus at bestFree + size, linked after the allocated part.
            SplitBlock(size, ref leftFree, ref leftPrev, ref leftSize, cache);

            nextFree = bestFree + size;
          }
          else
          {
            // manage unused free space
            nextFree = cache.ReadLong(this._projectID, bestFree + sizeof(RGX_BlockHeader));
            // The block keeps its full size, so the slack stays inside the allocation and its Size
            // in the header matches the space it covers.
            size = bestSize;
          }
        }
        else
        {
          // no free block found => enlarge project file
          bestFree = ~nextFree;
          // No fitting block: bestFree becomes the start of the unused tail, and the last free
          // block walked, or the header when there is none, must link past it.
          bestPrev = prevFree;

          long alignedSize = AlignBlock(size, alignSize, negativeOffset, bestFree);

          if (alignedSize > size)
          {
            // The padding at the tail becomes a free block whose link is the new tail terminator
            // just past the padding. It is linked from the previous entry or from the header, so
            // it can be reused later.
            long delta = alignedSize - size;

            cache.EnsureProjectFileSize(this._projectID, bestFree + alignedSize);

            RGX_BlockHeader block = new RGX_BlockHeader();
            block.Owner = -1;
            block.Size = delta;
            cache.WriteFrom(this._projectID, bestFree, &block, sizeof(RGX_BlockHeader));
            cache.WriteLong(this._projectID, bestFree + sizeof(RGX_BlockHeader), ~(bestFree + delta));
            cache.Save(this._projectID, bestFree, sizeof(RGX_BlockHeader) + 8);

            if (bestPrev >= 0)
            {
              cache.WriteLong(this._projectID, bestPrev + sizeof(RGX_BlockHeader), bestFree);
              cache.Save(this._projectID, bestPrev + sizeof(RGX_BlockHeader), 8);
            }
            else
            {
              _header.FirstFreeBlockOffset = bestFree;
              fixed (RGX_ProjectHeader* headerPtr = &_header)
              {
                cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
              }
              cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));
            }

            // The padding block now precedes the new block in the list, so the final relink below
            // writes the new terminator into the padding block's link.
            bestPrev = bestFree;
            bestFree += delta;
          }

          // The new tail begins right after the allocated block. Example: tail at 5000, size 300
          // and no padding give the terminator ~5300.
          nextFree = ~(bestFree + size);
        }

        // Unlinks the chosen block by pointing its predecessor, or the header, at whatever
        // followed it: the split-off surplus, the old successor, or the new tail terminator.
        if (bestPrev >= 0)
        {
          cache.WriteLong(this._projectID, bestPrev + sizeof(RGX_BlockHeader), nextFree);
          cache.Save(this._projectID, bestPrev + sizeof(RGX_BlockHeader), 8);
        }
        else
        {
          _header.FirstFreeBlockOffset = nextFree;
          fixed (RGX_ProjectHeader* headerPtr = &_header)
          {
            cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
          }
          cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));
        }

        result = bestFree;
        freeBlock.Owner = owner;
        freeBlock.Size = size;

        // The file is grown before the header is written, because a tail allocation may lie past
        // the current end.
        cache.EnsureProjectFileSize(this._projectID, bestFree + size);
        cache.WriteFrom(this._projectID, bestFree, &freeBlock, sizeof(RGX_BlockHeader));
        cache.Save(this._projectID, bestFree, sizeof(RGX_BlockHeader));

        return result;
      }
      finally
      {
        _lock.ReleaseWriterLock();
      }
    }


    /// <summary>
    /// Cuts the free block at offset into a head of splitSize and a tail that keeps the rest and
    /// the same owner; the head links to the tail, and the tail takes over the old link. splitSize
    /// must be at least sizeof(RGX_BlockHeader) + 8, because the tail header is written at offset +
    /// splitSize before the head's link is read. Example: a block at 1000 of size 600, split by
    /// 100, gives 1000 (size 100, link 1100) and 1100 (size 500, old link).
    /// </summary>
    private unsafe void SplitBlock(long splitSize, ref long offset, ref long prevOffset, ref long totalSize, CacheManager cacheManager)
    {
      RGX_BlockHeader newHeader = new RGX_BlockHeader();
      cacheManager.ReadTo(this._projectID, offset, &newHeader, sizeof(RGX_BlockHeader));
      long oldSize = newHeader.Size;

      newHeader.Size = splitSize;
      cacheManager.WriteFrom(this._projectID, offset, &newHeader, sizeof(RGX_BlockHeader));

      newHeader.Size = oldSize - splitSize;
      cacheManager.WriteFrom(this._projectID, offset + splitSize, &newHeader, sizeof(RGX_BlockHeader));

      // The old link is read before it is overwritten with the tail's offset.
      long savedPointer = cacheManager.ReadLong(this._projectID, offset + sizeof(RGX_BlockHeader));
      cacheManager.WriteLong(this._projectID, offset + sizeof(RGX_BlockHeader), offset + splitSize);
      cacheManager.WriteLong(this._projectID, offset + splitSize + sizeof(RGX_BlockHeader), savedPointer);

      cacheManager.Save(this._projectID, offset, sizeof(RGX_BlockHeader) + 8);
      cacheManager.Save(this._projectID, offset + splitSize, sizeof(RGX_BlockHeader) + 8);

      // The caller's references now describe the tail, with the head as its predecessor in the
      // list.
      prevOffset = offset;
      offset += splitSize;
      totalSize -= splitSize;
    }

    /*
     * Returns the size plus the necessary alignment in bytes
     * size : The deisred size of the block
     * alignSize: The desired alignment. E.g. give 512 for a disk optimized offset alignment
     * negativeOffset: Needed for variable length blocks of data having a fix length header of headerSize. 
     *                 Set it to 8 plus headerSize (or just to 8 if no own header exists)
     * currentOffset:  The current offset in the file where the block needs to be
     */
    private unsafe long AlignBlock(long size, Int32 alignSize, Int32 negativeOffset, long currentOffset)
    {
      // Returns size plus the padding to put in front of the block so that currentOffset + padding
      // + negativeOffset is a multiple of alignSize. Values of 1 or less mean no alignment.
      if (alignSize <= 1)
      {
        return size;
      }
      // Distance to the next multiple of alignSize, or 0 when currentOffset is already aligned.
      int delta = alignSize - (int)(currentOffset % alignSize);
      if (delta == alignSize)
      {
        delta = 0;
      }

      // Example with alignSize 512 and negativeOffset 24: from offset 900 the distance is 124 and
      // the padding is 100, so the block starts at 1000 and 1000 + 24 = 1024; from offset 1000 the
      // padding is 0.
      delta -= negativeOffset;
      if (delta < 0)
      {
        delta += alignSize;
      }
      // Any padding must later hold a free header and link, so a gap that is too small grows by
      // one alignSize step.
      if (delta > 0 && delta < sizeof(RGX_BlockHeader) + 8)
      {
        delta += alignSize;
      }
      return size + delta;
    }

    /// <summary>
    /// Appends the block at the current end of the file and does not walk the free list. It takes
    /// no lock of its own and is reached only from AllocateBlock, which holds the writer lock.
    /// </summary>
    private unsafe long EmergencyAllocate(Int32 owner, Int64 size, Int32 alignSize, Int32 negativeOffset)
    {
      CacheManager cache = Backend.CacheManager;
      var currentProjectSize = cache.GetProjectFileSize(this._projectID);
      var alignedSize = AlignBlock(size, alignSize, negativeOffset, currentProjectSize);
      RGX_BlockHeader block = new RGX_BlockHeader();
      if (alignedSize > size)
      {
        var delta = alignedSize - size;

        cache.EnsureProjectFileSize(this._projectID, currentProjectSize + alignedSize);

        block.Owner = -1;
        block.Size = delta;
        cache.WriteFrom(this._projectID, currentProjectSize, &block, sizeof(RGX_BlockHeader));
        // The padding block's link is the complemented offset just past the new block.
        cache.WriteLong(this._projectID, currentProjectSize + sizeof(RGX_BlockHeader), ~(currentProjectSize + alignedSize));
        cache.Save(this._projectID, currentProjectSize, sizeof(RGX_BlockHeader) + 8);

        currentProjectSize += delta;
      }

      cache.EnsureProjectFileSize(this._projectID, currentProjectSize + size);

      block.Owner = owner;
      block.Size = size;
      cache.WriteFrom(this._projectID, currentProjectSize, &block, sizeof(RGX_BlockHeader));
      cache.Save(this._projectID, currentProjectSize, sizeof(RGX_BlockHeader));

      // The header's list is reset to only a terminator at the new file end, so free blocks that
      // were listed before are no longer reachable from it.
      _header.FirstFreeBlockOffset = ~cache.GetProjectFileSize(this._projectID);

      fixed (RGX_ProjectHeader* headerPtr = &_header)
      {
        cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
      }
      cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));

      return currentProjectSize;
    }

    /// <summary>
    /// Puts the block at offset back into the free list, keeping address order and merging it with
    /// adjacent free space or with the tail.
    /// </summary>
    internal unsafe void DeallocateBlock(long offset)
    {
      if (_closed)
      {
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }
      // While a read-only project is closing, frees change nothing.
      if (_closing && ReadOnly)
      {
        // ignore everything for moaned projects
        return;
      }
      _lock.AcquireWriterLock(Timeout.Infinite);

      try
      {
        DeleteRecoveryFile();
        CacheManager cache = Backend.CacheManager;

        long prevFree = -1;
        long nextFree = -1;
        long nextFreeNext = _header.FirstFreeBlockOffset;

        RGX_BlockHeader bh = new RGX_BlockHeader();
        cache.ReadTo(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
        // Freeing a block that is already free does nothing, so a repeated call is harmless.
        if (bh.Owner < 0)
        {
          // block is already empty
          return;
        }

        // find places in free data section
        while (nextFreeNext >= 0 && nextFreeNext < offset)
        {
          // Afterwards nextFree is the last free block before offset, prevFree is the entry before
          // that, and nextFreeNext is the first entry after offset or the tail terminator.
          prevFree = nextFree;
          nextFree = nextFreeNext;
          nextFreeNext = cache.ReadLong(this._projectID, nextFree + sizeof(RGX_BlockHeader));
          if (nextFreeNext == nextFree)
          {
            throw new ProjectFileException(this._name, ProjectFileExceptionReason.ProjectFileError);
          }
        }

        // mark block as free
        cache.ReadTo(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
        #region combine free areas
        // The block ends exactly where the unused tail starts, so it joins the tail instead of
        // becoming a list entry; its header is not rewritten and the file is not shrunk.
        if (bh.Size + offset == ~nextFreeNext)
        {
          // combine with the next (last) free area
          if (nextFree >= 0)
          {
            cache.ReadTo(this._projectID, nextFree, &bh, sizeof(RGX_BlockHeader));
            if (nextFree + bh.Size == offset)
            {
              // combine with previous free area
              offset = ~nextFree;
              // The free block just before is also absorbed, so the tail now starts there and its
              // predecessor gets the new terminator. Example: terminator ~5000, block 4000 of size
              // 1000 and free block 3500 of size 500 give ~3500.
              nextFree = prevFree;
            }
            else
            {
              // set correct next free area in queue
              offset = ~offset;
            }
          }
          else
          {
            // set correct next free area in queue
            offset = ~offset;
          }
        }
        else // combine block with one or both free areas if possible
        {
          // A free block that follows directly is absorbed, and its link becomes the merged
          // block's link.
          if (bh.Size + offset == nextFreeNext)
          {
            // combine with next free area
            RGX_BlockHeader nfh = new RGX_BlockHeader();
            cache.ReadTo(this._projectID, nextFreeNext, &nfh, sizeof(RGX_BlockHeader));
            nextFreeNext = cache.ReadLong(this._projectID, nextFreeNext + sizeof(RGX_BlockHeader));
            bh.Size = bh.Size + nfh.Size;
          }

          // A free block that ends directly at offset absorbs this one, so the merged block starts
          // there and the entry before it is the one to relink.
          if (nextFree >= 0)
          {
            RGX_BlockHeader pfh = new RGX_BlockHeader();
            cache.ReadTo(this._projectID, nextFree, &pfh, sizeof(RGX_BlockHeader));
            if (nextFree + pfh.Size == offset)
            {
              // combine with previous free area
              offset = nextFree;
              nextFree = prevFree;
              bh.Size = bh.Size + pfh.Size;
            }
          }

          // Owner -1 marks the block free. The link must be written because the block is now part
          // of the list.
          bh.Owner = -1;
          cache.WriteFrom(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
          cache.WriteLong(this._projectID, offset + sizeof(RGX_BlockHeader), nextFreeNext);
          cache.Save(this._projectID, offset, sizeof(RGX_BlockHeader) + 8);
          long freedSize = bh.Size;
          // Called after Save, so the new header and link are already saved before the freed range
          // is cleared in the cache.
          cache.ClearDirty(this._projectID, offset, freedSize);
        }
        #endregion

        // offset is now either a free block or a complemented tail offset; either way it is stored
        // in the entry before it, or in the header when nothing comes before it.
        if (nextFree < 0)
        {
          _header.FirstFreeBlockOffset = offset;
          fixed (RGX_ProjectHeader* headerPtr = &_header)
          {
            cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
          }
          cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));
        }
        else
        {
          cache.WriteLong(this._projectID, nextFree + sizeof(RGX_BlockHeader), offset);
          cache.Save(this._projectID, nextFree + sizeof(RGX_BlockHeader), 8);
        }
      }
      finally
      {
        _lock.ReleaseWriterLock();
      }
    }

    /// <summary>
    /// Resizes a specified block. The data stays unchanged.
    /// </summary>
    internal long ReallocateBlock(long offset, long newSize, bool copyContents)
    {
      return ReallocateBlock(offset, newSize, 1, 0, copyContents);
    }

    /// <summary>
    /// Returns the block's offset after resizing, which moves only when no in-place change fits.
    /// With copyContents the old payload is copied to the new block before the old one is freed.
    /// </summary>
    internal unsafe long ReallocateBlock(long offset, long newSize, Int32 alignSize, Int32 negativeOffset, bool copyContents)
    {
      if (_closed)
      {
        throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
      }

      // The same minimum as in AllocateBlock, so a shrunken block can later hold a free link.
      if (newSize < sizeof(RGX_BlockHeader) + 8)
      {
        newSize = sizeof(RGX_BlockHeader) + 8;
      }

      _lock.AcquireWriterLock(Timeout.Infinite);

      try
      {
        DeleteRecoveryFile();
        CacheManager cache = Backend.CacheManager;

        long nextFree;
        long prevFree;

        RGX_BlockHeader bh = new RGX_BlockHeader();

        cache.ReadTo(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
        Int32 owner = bh.Owner;
        long oldSize = bh.Size;

        // smaller or equal size? -> decrease allocated memory if necessary
        oldSize = Math.Max(oldSize, sizeof(RGX_BlockHeader));
        // Shrinks only when the cut-off part can be a block of its own. It gets a header with the
        // same owner so that DeallocateBlock does not skip it, and it is then freed and merged.
        // Example: 1000 down to 400 frees 600 bytes at offset + 400.
        if (oldSize - newSize >= sizeof(RGX_BlockHeader) + 8)
        {
          // shorten/reduce block

          bh.Size = newSize;
          cache.WriteFrom(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
          cache.Save(this._projectID, offset, sizeof(RGX_BlockHeader));

          bh.Size = oldSize - newSize;
          cache.WriteFrom(this._projectID, offset + newSize, &bh, sizeof(RGX_BlockHeader));
          cache.Save(this._projectID, offset + newSize, sizeof(RGX_BlockHeader));

          DeallocateBlock(offset + newSize);
          return offset;
        }

        // same size?
        if (newSize <= oldSize)
        {
          // Smaller cuts leave the block unchanged, so its Size may stay above newSize.
          return offset;
        }

        // increase memory
        prevFree = -1;
        // Finds the first free entry at or after the block, or the tail terminator, and its
        // predecessor in the list.
        nextFree = _header.FirstFreeBlockOffset;
        while (nextFree >= 0 && nextFree < offset)
        {
          prevFree = nextFree;
          nextFree = cache.ReadLong(this._projectID, prevFree + sizeof(RGX_BlockHeader));
          if (nextFree == prevFree)
          {
            throw new ProjectFileException(this._name, ProjectFileExceptionReason.ProjectFileError);
          }
        }

        // increase in place possible?
        if (offset + oldSize == ~nextFree)
        {
          // combine blocks in last area
          nextFree = ~nextFree;
          // The block ends at the tail, so the tail moves by the growth. Example: a block at 4000
          // of size 1000 with terminator ~5000 grown to 1500 moves the tail to 5500.
          nextFree += newSize - oldSize;
          if (prevFree >= 0)
          {
            cache.WriteLong(this._projectID, prevFree + sizeof(RGX_BlockHeader), ~nextFree);
            cache.Save(this._projectID, prevFree + sizeof(RGX_BlockHeader), 8);
          }
          else
          {
            _header.FirstFreeBlockOffset = ~nextFree;
            fixed (RGX_ProjectHeader* headerPtr = &_header)
            {
              cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
            }
            cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));
          }
          bh.Owner = owner;
          bh.Size = newSize;
          cache.EnsureProjectFileSize(this._projectID, offset + newSize);
          cache.WriteFrom(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
          cache.Save(this._projectID, offset, sizeof(RGX_BlockHeader));
          return offset;
        }

        // possible forward blocks
        long forwardSize = oldSize;
        // A free block right after this one can be absorbed whole if together they reach newSize.
        if (offset + oldSize == nextFree)
        {
          // is next free space was found, iterate increase blocksize with this free block as long as possible
          cache.ReadTo(this._projectID, nextFree, &bh, sizeof(RGX_BlockHeader));
          if (oldSize + bh.Size >= newSize)
          {
            // new memory region found
            long newFreeSize = oldSize + bh.Size;
            // The absorbed block leaves the list: its successor is linked from the predecessor or
            // from the header.
            nextFree = cache.ReadLong(this._projectID, nextFree + sizeof(RGX_BlockHeader));
            // remove new memory region from free area
            if (prevFree >= 0)
            {
              cache.WriteLong(this._projectID, prevFree + sizeof(RGX_BlockHeader), nextFree);
              cache.Save(this._projectID, prevFree + sizeof(RGX_BlockHeader), 8);
            }
            else
            {
              _header.FirstFreeBlockOffset = nextFree;
              fixed (RGX_ProjectHeader* headerPtr = &_header)
              {
                cache.WriteFrom(this._projectID, 0, headerPtr, sizeof(RGX_ProjectHeader));
              }
              cache.Save(this._projectID, 0, sizeof(RGX_ProjectHeader));
            }
            // bh was reused to read the free neighbour, so the owner has to be restored before the
            // header is written.
            bh.Owner = owner;
            bh.Size = newFreeSize;
            cache.EnsureProjectFileSize(this._projectID, offset + newFreeSize);
            cache.WriteFrom(this._projectID, offset, &bh, sizeof(RGX_BlockHeader));
            cache.Save(this._projectID, offset, sizeof(RGX_BlockHeader));

            // rerun for fail safety
            return ReallocateBlock(offset, newSize, copyContents);
          }
          forwardSize = oldSize + bh.Size;
        }

        // new memory must be searched
        long oldOffset = offset;

        // The new block is allocated while the old one is still owned, so it cannot land on the
        // data still to be copied.
        offset = AllocateBlock(owner, newSize, alignSize, negativeOffset);

        // copy data
        if (copyContents)
        {
          TestAccess(oldOffset, sizeof(RGX_BlockHeader), oldSize - sizeof(RGX_BlockHeader), "XX" + owner, false);
          TestAccess(offset, sizeof(RGX_BlockHeader), oldSize - sizeof(RGX_BlockHeader), "XX" + owner, true);

          // Copies only the old payload, oldSize minus the header, which fits because the new
          // block is at least newSize and newSize is larger than oldSize.
          cache.BlockCopy(this._projectID, oldOffset + sizeof(RGX_BlockHeader), this._projectID, offset + sizeof(RGX_BlockHeader), oldSize - sizeof(RGX_BlockHeader), true);
        }

        // free block
        DeallocateBlock(oldOffset);

        return offset;
      }
      finally
      {
        _lock.ReleaseWriterLock();
      }
    }

    #endregion

    /// <summary>
    /// Fires the changes in a nested table. Keys are change types, with parameter arrays as values,
    /// or members and folders, with their own change tables as values.
    /// </summary>
    public void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
    {
      foreach (DictionaryEntry ce in changes)
      {
        if (ce.Key is ProjectChangeTypes)
        {
          ProjectChangeTypes cct = (ProjectChangeTypes)ce.Key;
          // Only ProjectHeaderChanged is fired here; other change types in the table are skipped.
          switch (cct)
          {
            case ProjectChangeTypes.ProjectHeaderChanged:
              object[] param = (object[])ce.Value;
              FireChanged(ProjectChangeTypes.ProjectHeaderChanged, onlyActiveUser, param);
              break;
          }
        }
      }

      // A second pass, so that every project-level event fires before any member or folder gets
      // its own table, whatever the Hashtable's enumeration order.
      foreach (DictionaryEntry ce in changes)
      {
        if (ce.Key is ProjectMember)
        {
          ProjectMember childMember = (ProjectMember)ce.Key;

          childMember.FireChangeEvents((Hashtable)ce.Value, onlyActiveUser);
        }
        else if (ce.Key is ProjectFolder)
        {
          ProjectFolder childFolder = (ProjectFolder)ce.Key;
          childFolder.FireChangeEvents((Hashtable)ce.Value, onlyActiveUser);
        }
      }
    }
    #endregion
  }

  #endregion
}
