/*
 * Stores an opaque byte payload inside a project block and exposes it as a byte array, a stream
 * and a hash. Create writes the bytes just after a block header and records that block's offset,
 * and Data, ResourceStream and ReallocBlock all address the payload at that offset plus the header
 * size. _size holds the payload length only, never the header. Non-exclusive resources get a
 * content hash and a weakly cached copy of their bytes, while exclusive ones skip both. Saving,
 * reverting, deleting and duplicating hand the work to the owning Project, passing this resource's
 * key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
   public class EmbeddedResource : ProjectMember, IEmbeddedResource
   {
      public EmbeddedResource(Project p, int key, string name, long offset, byte[] hash, int size, bool exclusive)
         : base(p, Tools.CreateResourceKey(ProjectResourceType.EMBEDDEDRESOURCE, key), name, null, offset)
      {
         _hash = hash;
         _size = size;
         _exclusive = exclusive;
      }

      public override ProjectResourceType MemberType
      {
         get { return ProjectResourceType.EMBEDDEDRESOURCE; }
      }

      internal static unsafe EmbeddedResource Create(Project project, byte[] rawData, string name, int key, bool exclusive)
      {
         // Exclusive resources get a fresh 16-byte array instead of a computed hash, so their Hash
         // is not derived from their content.
         byte[] hash = exclusive ? new byte[16] : Tools.CalcHashcode(rawData);
         // The block is sized for the payload plus one header, and the payload is written at the
         // header size.
         long offset = project.AllocateBlock(key, rawData.LongLength + sizeof(RGX_BlockHeader));
         fixed (byte* ptr = rawData)
            project.WriteFrom(offset, sizeof(RGX_BlockHeader), ptr, rawData.Length, Tools.CreateResourceKey(ProjectResourceType.EMBEDDEDRESOURCE, key));
         project.Save(offset, Tools.CreateResourceKey(ProjectResourceType.EMBEDDEDRESOURCE, key));
         return new EmbeddedResource(project, key, name, offset, hash, rawData.Length, exclusive);
      }

      private const int BLOCKCODE_DATA = 0;

      private byte[] _hash;
      private int _size;
      private bool _exclusive;
      /// <summary>
      /// Holds the last array read by Data for non-exclusive resources. Being weak, it may be
      /// collected at any time, and Data then reads the block again.
      /// </summary>
      private WeakReference _cachedData = new WeakReference(null, false);

      public Stream ResourceStream
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // Each access creates a new stream over the block. ReallocBlock is handed to it as the
            // callback for moving or resizing the block, which keeps _dataOffset and _size
            // current.
            CacheBlockStream bStream = new CacheBlockStream(_project, _dataOffset, _key, !_exclusive, ReallocBlock);
            // Limits the stream to the payload length rather than the whole block.
            bStream.SetLength(_size);
            return bStream;
         }
      }

      internal unsafe byte[] Data
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            ThreadSync.Enter(this);
            try
            {
               byte[] targ = null;
               // For non-exclusive resources, every caller gets the same cached array while it
               // stays alive, so callers must not modify it.
               if (!_exclusive)
               {
                  targ = (byte[]) _cachedData.Target;
                  if (targ != null)
                     return targ;
               }
               // Exclusive resources, and non-exclusive ones whose cache was collected, read _size
               // bytes starting at the header size.
               targ = new byte[_size];
               fixed (byte* ptr = targ)
                  _project.ReadTo(_dataOffset, sizeof(RGX_BlockHeader), ptr, _size, _key);
               if (!_exclusive)
                  _cachedData.Target = targ;
               return targ;
            }
            finally
            {
               ThreadSync.Exit(this);
            }
         }
      }

      /// <summary>
      /// newLength includes the header, so _size becomes the payload length: for newLength = 1000 +
      /// sizeof(RGX_BlockHeader), _size is 1000. The table of contents is saved so the moved offset
      /// is persisted before it goes back to the stream.
      /// </summary>
      private unsafe long ReallocBlock(long oldOffset, long newLength)
      {
         if (_disposed)
            throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
         ThreadSync.Enter(this);
         try
         {
            _dataOffset = _project.ReallocateBlock(oldOffset, newLength, true);
            _size = (int) (newLength - sizeof (RGX_BlockHeader));
            _project.SaveTOC();
            return _dataOffset;
         }
         finally
         {
            ThreadSync.Exit(this);
         }
      }

      /// <summary>
      /// Perform the real work of deleting the object and the data beneath it.
      /// </summary>
      internal override void DeleteData(bool clearUndoStack)
      {
         if (_disposed)
            throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
         // clearUndoStack is not used here. Metadata is cleared first, then the block is freed,
         // and -1 marks the offset as released.
         _project.ClearMetadata(_key);
         _project.DeallocateBlock(_dataOffset);
         _dataOffset = -1;
      }

      public byte[] Hash
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            // A copy is returned so callers cannot change the stored hash. InternalHash hands out
            // the stored array itself.
            return (byte[]) _hash.Clone();
         }
      }

      public byte[] InternalHash
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            return _hash;
         }
      }

      public int Size
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            return _size;
         }
      }

      public bool Exclusive
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            return _exclusive;
         }
      }

      public override long GetBaseOffset(int blockCode)
      {
         switch (blockCode)
         {
            // Block code 0 is the only valid code, and any other throws ArgumentException.
            case BLOCKCODE_DATA:
               return _dataOffset;
            default:
               throw new ArgumentException();
         }
      }

      /*
       * Implementing IMemento.
       */

      public override IMemento CreateMemento()
      {
         Memento m = new Memento();
         m.Metadata = _metadata.GetSnapshot();
         return m;
      }

      public override void RestoreState(IMemento memento)
      {
         Memento m = (Memento) memento;
         _metadata.RestoreState(m.Metadata);
      }

      public override void Save()
      {
         // The project's minimum format version is raised first. Then the data block, the table of
         // contents and the metadata are written, in that order.
         _project.ForceMinimumVersion(GetMinimumVersion(false));
         _project.ReactToSave();
         _project.Save(_dataOffset, _key);
         _project.SaveTOC();
            SaveMetadata();
      }

      public override void SaveRecoveryInformation(BinaryWriter bw)
      {
         // Writes the key and then the metadata state, which is the part Recover reads back.
         bw.Write(Key);
         _metadata.WriteState(bw);
      }

      public override void Recover(BinaryReader br)
      {
         _metadata.ReadState(br);
      }

      public struct Memento : IMemento
      {
         public KeyValuePair<string, string>[] Metadata;

         public int MemorySize
         {
            // Estimates 8 bytes plus 32 per metadata entry, so 3 entries give 104. Metadata must
            // not be null.
            get { return 8 + 32 * Metadata.Length; }
         }
      }

      protected override void FireUndoStackChanged()
      {
      }

      public override void FireChangeEvents(Hashtable changes, bool onlyActiveUser)
      {
      }

      public override void Revert()
      {
         // Listeners get Reverted before the project restores the block (false) and again after it
         // (true).
         EventHub.FireEvent(null, this, EventHub.EventType.Reverted, false, new object[0]);
         _project.Revert(_dataOffset, _key);
         EventHub.FireEvent(null, this, EventHub.EventType.Reverted, true, new object[0]);
      }

      internal void DuplicateTo(Project newProject)
      {
         newProject.ForceMinimumVersion(GetMinimumVersion(false));
         // The new project receives the source project and offset together with the size,
         // exclusivity, hash, key and name.
         newProject.AddResource(_project, _dataOffset, _size, _exclusive, _hash, _key, _name);
      }

      public override ushort GetMinimumVersion(bool forExport)
      {
         return 0x100;
      }

      public override void LoadNow()
      {
      }
   }
}
