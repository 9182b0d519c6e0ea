/*
 * Implements the project's block-level storage access, XML block persistence, relation creation,
 * transactions and translation shadow files. Each typed read, write, fill, copy, import, export,
 * save, revert and dirty marking first passes TestAccess, which checks the access against the
 * backend's access-check strategy and the block header. The call then goes to the shared cache
 * manager at the absolute address blockAddress + offset. XML blocks are serialized through a
 * BitFlipStream, written after the block header, padded, and read back through a CacheBlockStream.
 * Relation creation runs under the project's writer lock and fires its events only after the lock
 * is released. A language update can instead replay blocks saved in a shadow file under the user
 * data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Filters;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Project : IProject
	{
		/// <summary>
		/// Serializes the document and stores it in a block, reusing oldOffset when it fits and
		/// otherwise allocating or growing a block, then returns the offset actually used. Callers
		/// must keep the returned value because it can differ from oldOffset. A read-only project
		/// that is closing returns 0 without writing anything.
		/// </summary>
		public unsafe long SaveXmlBlock(XmlDocument xmlDoc, long oldOffset, string ownerKey)
		{
			if (this._closing && this.ReadOnly)
			{
				return 0;
			}

			// The stream chain writes the XML text as UTF-8 into the BitFlipStream, and the bytes
			// it produces land in the MemoryStream; data is taken only after the writers are
			// disposed so all buffered output is included.
			byte[] data;
			using (MemoryStream ms = new MemoryStream())
			{
				using (BitFlipStream bfs = new BitFlipStream(ms))
				{
					using (StreamWriter sw = new StreamWriter(bfs, Encoding.UTF8))
					{
						xmlDoc.Save(sw);
					}
				}
				data = ms.ToArray();
			}

			long newOffset;

			// A negative oldOffset means no block exists yet. New and grown blocks get 1024 bytes
			// of headroom so later, slightly larger saves can reuse them. For example, 3000 bytes
			// of XML requests header + 4024 bytes.
			if (oldOffset < 0)
			{
				newOffset = AllocateBlock(Tools.GetIntKey(ownerKey), sizeof(RGX_BlockHeader) + data.Length + 1024);
			}
			else
			{
				long oldSize = GetBlockSize(oldOffset);
				// Reuse needs room for the header plus the data only, not the headroom: an old
				// block of header + 3500 bytes takes 3000 bytes of XML in place, while header +
				// 2500 forces a reallocation to header + 4024.
				if (oldSize >= sizeof(RGX_BlockHeader) + data.Length)
				{
					newOffset = oldOffset;
				}
				else
				{
					newOffset = ReallocateBlock(oldOffset, sizeof(RGX_BlockHeader) + data.Length + 1024, false);
				}
			}

			// The size is read back from the block, so the padding below covers whatever the
			// allocator actually handed out, not only the requested size.
			long allocSize = GetBlockSize(newOffset);

			fixed (byte* pData = data)
			{
				WriteFrom(newOffset, sizeof(RGX_BlockHeader), pData, data.Length, ownerKey);
			}

			// Every byte after the XML up to the block end is set to FLIPPED_SPACE. LoadXmlBlock
			// later cuts the text after the last '>', so this padding and any shorter earlier
			// content it overwrote never reach the parser.
			FillBlock(newOffset,
				sizeof(RGX_BlockHeader) + data.Length,
				allocSize - sizeof(RGX_BlockHeader) - data.Length,
				BitFlipStream.FLIPPED_SPACE, ownerKey);

			// Persists the whole payload of the block through the optimistic-locking Save, after
			// the data and padding are in place.
			Save(newOffset, ownerKey);

			return newOffset;
		}

		/// <summary>
		/// Reads the whole block back through the same BitFlipStream layer used for writing and
		/// parses it. Text with no '&gt;' at all is passed to LoadXml unchanged, which then throws
		/// on invalid XML.
		/// </summary>
		public XmlDocument LoadXmlBlock(long offset, string ownerKey)
		{
			using (CacheBlockStream cbs = new CacheBlockStream(this, offset, ownerKey, true, null))
			{
				using (BitFlipStream bfs = new BitFlipStream(cbs))
				{
					using (StreamReader sr = new StreamReader(bfs, Encoding.UTF8))
					{
						XmlDocument xmlDoc = new XmlDocument();
						string buffer = sr.ReadToEnd(); // Floating blocks may add trailing spaces...
						int idx = buffer.LastIndexOf('>'); // ...so we can safely cut them off.
						if (idx >= 0)
						{
							buffer = buffer.Substring(0, idx + 1);
						}
						xmlDoc.LoadXml(buffer);
						return xmlDoc;
					}
				}
			}
		}

		/// <summary>
		/// Loads the XML block, sets the "offset" attribute as hex on each element found by an
		/// XPath key, and saves it again. Keys that match nothing are skipped. An empty dictionary
		/// returns before anything is loaded. The block is resaved at the same offset, and the
		/// offset SaveXmlBlock returns is not passed back, so callers rely on the content fitting
		/// the existing block.
		/// </summary>
		public void UpdateXmlOffsets(long offset, string ownerKey, Dictionary<string, long> updates)
		{
			if (updates.Count == 0)
			{
				return;
			}

			if (this._closing && this.ReadOnly)
			{
				return;
			}

			XmlDocument xmlDoc = LoadXmlBlock(offset, ownerKey);
			foreach (KeyValuePair<string, long> update in updates)
			{
				XmlElement elem = (XmlElement)xmlDoc.SelectSingleNode(update.Key);
				if (elem != null)
				{
					elem.SetAttribute("offset", XmlTools.OffsetToHex(update.Value));
				}
			}
			SaveXmlBlock(xmlDoc, offset, ownerKey);
		}

		/// <summary>
		/// Each relation factory follows the same order. It rejects a closed project, takes the
		/// writer lock with no timeout, creates the relation, adds it to Relations and saves the
		/// table of contents. After the lock is released it fires MembersChanged, then the generic
		/// commit event with false, then FireChanged, then the generic commit event with true.
		/// Events run outside the lock so handlers can take the lock again.
		/// </summary>
		public IRelation CreateGeoPositionRelation(string name, ILayer containingLayer, ILayer containedLayer)
		{
			if (_closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				// The layers are converted with "as", so an ILayer that is not a Layer reaches the
				// factory as null.
				res = Relation.CreateGeoRelation(this, containingLayer as Layer, containedLayer as Layer, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				// The table of contents is saved inside the lock so no other writer sees the new
				// relation in Relations before it is persisted.
				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}

		/// <summary>
		/// Same lock, persist and event sequence as CreateGeoPositionRelation, using the
		/// nearest-point factory.
		/// </summary>
		public IRelation CreateNearestPointRelation(string name, ILayer fromLayer, ILayer toLayer)
		{
			if (_closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				res = Relation.CreateNearestPointRelation(this, fromLayer as Layer, toLayer as Layer, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}

		/// <summary>
		/// Same lock, persist and event sequence as CreateGeoPositionRelation, using the hierarchy
		/// factory with the owner and member layers.
		/// </summary>
		public IRelation CreateHierarchyRelation(string name, ILayer ownerLayer, ILayer memberLayer)
		{
			if (_closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				res = Relation.CreateHierarchyRelation(this, ownerLayer as Layer, memberLayer as Layer, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}

		/// <summary>
		/// Same sequence as the other factories, but it passes columns cast with "as Column"
		/// together with the prefixAllowed flag.
		/// </summary>
		public IRelation CreateColumnValueRelation(string name, IColumn fromColumn, IColumn toColumn, bool prefixAllowed)
		{
			if (_closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				res = Relation.CreateColumnRelation(this, fromColumn as Column, toColumn as Column, prefixAllowed, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}


		/// <summary>
		/// Same lock, persist and event sequence as CreateGeoPositionRelation, using the
		/// custom-relation factory.
		/// </summary>
		public IRelation CreateCustomRelation(string name, ILayer fromLayer, ILayer toLayer)
		{
			if (_closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				res = Relation.CreateCustomRelation(this, fromLayer as Layer, toLayer as Layer, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}

		/// <summary>
		/// Builds a relation from existing relations, with the same lock, table-of-contents save
		/// and event order as the layer-based factories.
		/// </summary>
		public IRelation CreateInferredRelation(string name, IRelation[] baseRelations)
		{
			if (this._closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			this._lock.AcquireWriterLock(-1);
			Relation res;
			try
			{
				res = Relation.CreateInferredRelation(this, baseRelations, name);

				((ProjectMemberCollection)this.Relations).AddElement(res);

				this.SaveTOC_Impl();
			}
			finally
			{
				this._lock.ReleaseWriterLock();
			}

			EventHub.FireEvent(null, this, EventHub.EventType.MembersChanged, true, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(false);
			this.FireChanged(ProjectChangeTypes.Metadata, false, res.Key);
			SymeLor.GeoMarketing.Backend.Backend.FireGenericCommitEvent(true);
			return res;
		}

		public bool HasGuid
		{
			get
			{
				return this.Metadata.ContainsKey("Guid");
			}
		}
		
		/// <summary>
		/// Returns an all-zero Guid when the metadata has no "Guid" entry. Otherwise it parses the
		/// stored string, which throws if the text is not in a Guid format.
		/// </summary>
		public Guid Guid
		{
			get
			{
				if (!this.HasGuid)
				{
					return new Guid();
				}

				return new Guid((string)this.Metadata["Guid"]);
			}
		}

		/// <summary>
		/// The project's GUID as the shadow files of its translations are named by, read before
		/// any language is applied.
		/// </summary>
		private Guid GetGuidPreview()
		{
			return this.Guid;
		}

		/// <summary>
		/// Always replaces any existing Guid entry with a freshly generated value.
		/// </summary>
		public void CreateGuid()
		{
			this.Metadata["Guid"] = Guid.NewGuid().ToString();
		}

		public void StartTransaction(string description)
		{
			this.StartAndGetTransaction(description);
		}

		/// <summary>
		/// Only one transaction is current at a time, held by the backend. A second start does not
		/// create a new one but raises the level of the current one, so each start must be matched
		/// by a commit or a rollback.
		/// </summary>
		public virtual Transaction StartAndGetTransaction(string description)
		{
			if (this._closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction res = SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction;
			if (res == null)
			{
				res = new Transaction(description, this);
				SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction = res;
			}
			else
			{
				res.IncreaseTransactionLevel();
			}
			return res;
		}

		/// <summary>
		/// Does nothing without a current transaction. Only when Commit(false) returns true is the
		/// transaction cleared, its queue processed and the commit event fired. A false result
		/// leaves it current for an outer commit.
		/// </summary>
		public void CommitTransaction()
		{
			if (this._closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction currTrans = SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction;
			if (currTrans == null)
			{
				return;
			}
			if (currTrans.Commit(false))
			{
				// The current transaction is cleared before its queue is processed, so work done
				// by the queue or by event handlers starts a fresh transaction rather than nesting
				// into the finished one.
				SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction = null;
				currTrans.ProcessQueue();
				EventHub.FireEvent(currTrans, null, EventHub.EventType.TransactionCommit, true);
			}
		}

		/// <summary>
		/// Unlike commit, rollback ignores the nesting level: it rolls back and clears the current
		/// transaction at once. Rollback events fire before (false) and after (true), so handlers
		/// can see the state on both sides.
		/// </summary>
		public void RollbackTransaction()
		{
			if (this._closed)
			{
				throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
			}

			Transaction currTrans = SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction;
			if (currTrans == null)
			{
				return;
			}
			EventHub.FireEvent(currTrans, null, EventHub.EventType.TransactionRollback, false);
			currTrans.Rollback();
			SymeLor.GeoMarketing.Backend.Backend.CurrentTransaction = null;
			EventHub.FireEvent(currTrans, null, EventHub.EventType.TransactionRollback, true);
		}

		/// <summary>
		/// Uses the "ProjectName" metadata entry when present, otherwise the project's Name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (this._metadata.ContainsKey("ProjectName"))
				{
					return this._metadata["ProjectName"];
				}
				return this.Name;
			}
		}

		/// <summary>
		/// Applies a language by updating the project name translation, each folder name and every
		/// member inside one transaction. It keeps the project's Guid stable, and for read-only
		/// projects with a Guid it writes a shadow file so the same language can later be replayed.
		/// A null language code does nothing.
		/// </summary>
		private void UpdateLanguageWithoutShadowFile(string languageCode)
		{
			if (languageCode == null)
			{
				return;
			}

			// The Guid is captured before the update because it names the shadow files, and the
			// code below puts it back if the translation changed it.
			Guid? oldGuid = null;
			if (this.HasGuid)
			{
				oldGuid = this.Guid;
			}

			this.StartTransaction("TA_UpdateLanguage");
			try
			{
				if (this._metadata != null)
				{
					this._metadata.UpdateTranslation("ProjectName", languageCode);

					foreach(ProjectFolder folder in this._folderTable.Values)
					{
						// The folder's current name is passed as the fallback, so folders with no
						// "FolderName_" translation keep their name.
						folder.Name = this._metadata.GetTranslation("FolderName_"+folder.Key, languageCode, folder.Name);
					}
				}

				foreach (ProjectMemberCollection collection in this._memberCollections)
				{
					if (collection != null)
					{
						foreach (ProjectMember member in collection)
						{
							member.UpdateLanguage(languageCode);
						}
					}
				}
			}
			finally
			{
				// The commit runs in finally, so the transaction level opened above is released
				// even when a member update throws.
				this.CommitTransaction();
			}

			if (oldGuid != null && this.Guid != oldGuid)
			{
				this.Metadata["Guid"] = oldGuid.ToString();
			}

			// A project without a Guid gets no shadow file, since the file name is built from the
			// Guid.
			if (this.ReadOnly && oldGuid != null)
			{
				this.SaveTranslationShadowFile(languageCode);
			}
		}

		/// <summary>
		/// Tries to apply a language by replaying a shadow file of raw blocks into the cache and
		/// saving the whole project file range. It returns true only when the file existed and was
		/// read to its -1 terminator. Any failure deletes the shadow file, reverts the whole
		/// project range and returns false.
		/// </summary>
		private bool UpdateLanguageUsingShadowFile(string languageCode)
		{
			string tempDir = Path.Combine(Backend.UserAppDataPath, "TranslationCache");
			string projectGuid = this.GetGuidPreview().ToString();

			try
			{
				if (!System.IO.Directory.Exists(tempDir))
				{
					System.IO.Directory.CreateDirectory(tempDir);
				}

				// Sets the write time of every shadow file of this project, in any language, to
				// now. Errors creating the folder or touching the files are ignored and do not
				// stop the replay.
				foreach (string fileName in System.IO.Directory.GetFiles(tempDir, projectGuid + "_*.dat"))
				{
					File.SetLastWriteTime(fileName, DateTime.Now);
				}
			}
			catch
			{
			}

			{
				string shadowFileName = Path.Combine(tempDir, projectGuid + "_" + languageCode + ".dat");

				var cm = SymeLor.GeoMarketing.Backend.Backend.CacheManager;

				try
				{
					if (File.Exists(shadowFileName))
					{
						using (System.IO.FileStream shadowFile = new System.IO.FileStream(shadowFileName, FileMode.Open))
						{
							using (BinaryReader reader = new BinaryReader(shadowFile))
							{
								// The file is a sequence of a 32-bit block index followed by
								// exactly BlockSize bytes, ended by index -1. A file cut short
								// throws EndOfStreamException, either from ReadInt32 or from the
								// length check below, which leads to the cleanup path.
								while (true)
								{
									int idx = reader.ReadInt32();
									if (idx == -1)
									{
										break;
									}

									byte[] buffer = reader.ReadBytes(cm.BlockSize);
									if (buffer.Length != cm.BlockSize)
									{
										throw new EndOfStreamException();
									}
									// The index is widened to long before multiplying so large
									// files do not overflow int. For example, BlockSize 4096 and
									// index 3 give offset 12288.
									long offs = (long)cm.BlockSize * (long)idx;

									unsafe
									{
										fixed (byte* data = buffer)
										{
											cm.WriteFrom(this._projectID, (long)offs, data, cm.BlockSize);
										}
									}
								}
							}
						}

						// Saves the full project file range once after all blocks are written, not
						// per block.
						cm.Save(this._projectID, 0, cm.GetProjectFileSize(this._projectID));

						return true;
					}

					return false;
				}
				catch
				{
					try
					{
						File.Delete(shadowFileName);
						// Reverting the whole range discards any blocks already written from the
						// bad file. Errors during this cleanup are swallowed so the method still
						// returns false.
						cm.Revert(this._projectID, 0, cm.GetProjectFileSize(this._projectID));
					}
					catch
					{
					}
					return false;
				}

			}
		}

		/// <summary>
		/// Reads exactly length bytes into buffer, looping because FileStream.Read may return fewer
		/// bytes than asked. It returns false if the stream ends first and true at once for a
		/// length of 0.
		/// </summary>
		private static bool ReadComplete(FileStream fs, byte[] buffer, int offset, int length)
		{
			while(length > 0)
			{
				int read = fs.Read(buffer, offset, length);
				if (read == 0)
				{
					return false;
				}
				length -= read;
				offset += read;
			}
			return true;
		}

		/// <summary>
		/// Writes the project's shadow blocks to a per-Guid, per-language file in the format
		/// UpdateLanguageUsingShadowFile reads: each index followed by BlockSize bytes, then -1. It
		/// runs only for compressed projects. A failure while writing deletes the partial file and
		/// is otherwise ignored.
		/// </summary>
		private void SaveTranslationShadowFile(string languageCode)
		{
			var cm = SymeLor.GeoMarketing.Backend.Backend.CacheManager;

			if (!cm.IsCompressed(this._projectID))
			{
				return;
			}

			string tempDir = Path.Combine(Backend.UserAppDataPath, "TranslationCache");

			try
			{
				if (!System.IO.Directory.Exists(tempDir))
				{
					System.IO.Directory.CreateDirectory(tempDir);
				}
			}
			catch
			{
			}

			string projectGuid = this.Guid.ToString();

			string shadowFileName = Path.Combine(tempDir, projectGuid + "_" + languageCode + ".dat");

			try
			{
				using (System.IO.FileStream shadowFile = new System.IO.FileStream(shadowFileName, FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(shadowFile))
					{
						// One buffer is reused for every block because each ReadTo fills all
						// BlockSize bytes before it is written out.
						byte[] buffer = new byte[cm.BlockSize];
						foreach (int idx in cm.GetShadowBlocks(this._projectID))
						{
							writer.Write(idx);

							long offs = (long)cm.BlockSize * (long)idx;
							unsafe
							{
								fixed (byte* data = buffer)
								{
									cm.ReadTo(this._projectID, offs, data, cm.BlockSize);
								}
							}
							writer.Write(buffer);
						}
						writer.Write(-1);
					}
				}
			}
			catch
			{
				try
				{
					File.Delete(shadowFileName);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Checks one access before it reaches the cache. DontCheck skips all checks. Fast checks
		/// only the header and the sign of the length. CompleteOnWrite makes the full checks only
		/// for writes.
		/// </summary>
		internal unsafe void TestAccess(long blockAddress, long offset, long length, string ownerKey, bool forWriting)
		{
			// Checks run in this order. Never skips everything. Otherwise, the project header,
			// block header and negative-length checks always run. QuickMode stops after them, and
			// QuickModeWrite stops after them for reads only. All remaining modes go on to check
			// the file end, the owner, the block size and the block end against the header read
			// from the cache.
			AccessCheckStrategy ps = this._backend.AccessCheckStrategy;

			if (ps == AccessCheckStrategy.Never)
			{
				return;
			}

			var cm = SymeLor.GeoMarketing.Backend.Backend.CacheManager;

			// Addresses below the project header size, and offsets inside the block header, are
			// rejected because block payload starts after the header. Callers writing payload pass
			// sizeof(RGX_BlockHeader) as the offset.
			if (blockAddress < sizeof(RGX_ProjectHeader))
			{
				ThrowAccessException(
					"Invalid access to project file - accessing project file header!",
					blockAddress, offset, length, ownerKey, forWriting);
			}

			if (offset < sizeof(RGX_BlockHeader))
			{
				ThrowAccessException(
					"Invalid access to project file - accessing block header!",
					blockAddress, offset, length, ownerKey, forWriting);
			}

			if (length < 0)
			{
				ThrowAccessException(
					"Invalid access to project file - negative data size!",
					blockAddress, offset, length, ownerKey, forWriting);
			}

			if (ps == AccessCheckStrategy.QuickMode)
			{
				return;
			}

			if (ps == AccessCheckStrategy.QuickModeWrite && !forWriting)
			{
				return;
			}

			if (blockAddress + offset + length > cm.GetProjectFileSize(this._projectID))
			{
				ThrowAccessException(
					"Invalid access to project file - access after end of project!",
					blockAddress, offset, length, ownerKey, forWriting);
			}

			RGX_BlockHeader hdr = new RGX_BlockHeader();
			cm.ReadTo(this._projectID, blockAddress, &hdr, sizeof(RGX_BlockHeader));

			// With an owner key, the header's owner must equal the key's integer form. Without
			// one, any block is accepted except one whose owner is negative, which the message
			// treats as a free block.
			if (ownerKey != null)
			{
				if (hdr.Owner != Tools.GetIntKey(ownerKey))
				{
					ThrowAccessException(
						"Invalid access to project file - invalid block owner!",
						blockAddress, offset, length, ownerKey, forWriting);
				}
			}
			else
			{
				if (hdr.Owner < 0)
				{
					ThrowAccessException(
						"Invalid access to project file - accessing free block!",
						blockAddress, offset, length, ownerKey, forWriting);
				}
			}

			// A block smaller than its header plus 8 bytes is treated as corrupt.
			if (hdr.Size < sizeof(RGX_BlockHeader) + 8)
			{
				ThrowAccessException(
					"Invalid access to project file - invalid block size!",
					blockAddress, offset, length, ownerKey, forWriting);
			}

			// The offset is counted from the block start, header included. If hdr.Size is 1000 and
			// offset equals the header size H, any length above 1000 − H fails.
			if (offset + length > hdr.Size)
			{
				ThrowAccessException(
					"Invalid access to project file - access after end of block!",
					blockAddress, offset, length, ownerKey, forWriting);
			}
		}

		/// <summary>
		/// Always ends by throwing ProjectOutOfBoundsException with the log path. First, under the
		/// project's ThreadSync lock, it writes a log in the user data folder with the time, the
		/// assembly version, the message, the access parameters, the stack trace and the project
		/// structure. If the log file itself cannot be created, that I/O exception propagates
		/// instead.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
		private void ThrowAccessException(
			string msg,
			long blockAddress, long offset, long length, string ownerKey, bool forWriting)
		{
			string logPath = null;

			ThreadSync.Enter(this);
			try
			{
				string datViewerPath = this._backend.UserAppDataPath;
				string logName = "rg_access_violation_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".log";

				logPath = Path.Combine(datViewerPath, logName);
				using (StreamWriter sw = new StreamWriter(logPath))
				{
					sw.WriteLine(DateTime.Now.ToLongDateString() + ", " + DateTime.Now.ToLongTimeString());
					sw.WriteLine("RegioGraph build: " + Assembly.GetExecutingAssembly().GetName().Version);
					sw.WriteLine(msg);
					sw.WriteLine("Invalid access: Position " + blockAddress + ", offset " + offset + ", length " + length + ", ownerKey " + ownerKey);
					sw.WriteLine();
					sw.WriteLine("Stacktrace:");
					sw.WriteLine(Environment.StackTrace);
					sw.WriteLine();
					sw.WriteLine("Current project structure:");
					// Flushing here puts the diagnostic lines on disk before the project structure
					// is built. A failure while describing the structure is swallowed so the log
					// and the exception still follow.
					sw.Flush();
					try
					{
						sw.WriteLine(CreateProjectStructureDescription());
					}
					catch
					{
					}
				}
			}
			finally
			{
				ThreadSync.Exit(this);
			}

			throw new ProjectOutOfBoundsException(msg, forWriting, logPath);
		}

		/// <summary>
		/// Each typed accessor checks the exact byte width of its value (1, 2, 4, 8 or 16) as the
		/// length, then addresses the cache at blockAddress + offset, so offset is relative to the
		/// block start, header included.
		/// </summary>
		public byte ReadByte(long blockAddress, long offset, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 1, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadByte(this._projectID, blockAddress + offset);
		}

		public void WriteByte(long blockAddress, long offset, byte value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 1, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteByte(this._projectID, blockAddress + offset, value);
		}

		public ushort ReadUShort(long blockAddress, long offset, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 2, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadUShort(this._projectID, blockAddress + offset);
		}

		public void WriteUShort(long blockAddress, long offset, ushort value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 2, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteUShort(this._projectID, blockAddress + offset, value);
		}


		public int ReadInt(long blockAddress, long offset, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 4, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadInt(this._projectID, blockAddress + offset);
		}

		public void WriteInt(long blockAddress, long offset, int value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 4, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteInt(this._projectID, blockAddress + offset, value);
		}

		public long ReadLong(long blockAddress, long offset, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 8, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadLong(this._projectID, blockAddress + offset);
		}

		public void WriteLong(long blockAddress, long offset, long value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 8, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteLong(this._projectID, blockAddress + offset, value);
		}

		public double ReadDouble(long blockAddress, long offset, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 8, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadDouble(this._projectID, blockAddress + offset);
		}

		public void WriteDouble(long blockAddress, long offset, double value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, 8, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteDouble(this._projectID, blockAddress + offset, value);
		}

		/// <summary>
		/// Decimals occupy 16 bytes, which is the length checked here.
		/// </summary>
		public decimal ReadDecimal(long blockAddress, long offset, string ownerKey)
		{
			TestAccess(blockAddress, offset, 16, ownerKey, false);
			return SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadDecimal(this._projectID, blockAddress + offset);
		}

		public void WriteDecimal(long blockAddress, long offset, decimal value, string ownerKey)
		{
			TestAccess(blockAddress, offset, 16, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteDecimal(this._projectID, blockAddress + offset, value);
		}

		/// <summary>
		/// The caller owns the buffer and must provide at least length bytes. A negative length is
		/// rejected by TestAccess unless the strategy is Never.
		/// </summary>
		public unsafe void ReadTo(long blockAddress, long offset, void* buffer, int length, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, length, ownerKey, false);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.ReadTo(this._projectID, blockAddress + offset, buffer, length);
		}

		public unsafe void WriteFrom(long blockAddress, long offset, void* buffer, int length, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.WriteFrom(this._projectID, blockAddress + offset, buffer, length);
		}

		/// <summary>
		/// The source is checked as a read under this project's strategy and owner key, and the
		/// destination as a write under the target project's own strategy and key, before the cache
		/// copies between the two project IDs.
		/// </summary>
		public void CopyBlockTo(
			long srcBlockAddress, long srcOffset, 
			Project dstProject,
			long dstBlockAddress, long dstOffset, long length,
			bool includeProjectFile,
			string srcOwnerKey, string dstOwnerKey)
		{
			this.TestAccess(srcBlockAddress, srcOffset, length, srcOwnerKey, false);
			dstProject.TestAccess(dstBlockAddress, dstOffset, length, dstOwnerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.BlockCopy(
				this._projectID, srcBlockAddress + srcOffset,
				dstProject._projectID, dstBlockAddress + dstOffset,
				length, includeProjectFile);
		}

		/// <summary>
		/// Imports length bytes from the stream into the payload right after the block header, then
		/// fills the rest of the block. XML blocks are padded with FLIPPED_SPACE, matching
		/// SaveXmlBlock so LoadXmlBlock can cut the padding off, and other blocks with zeros. No
		/// fill happens when the data exactly fills the block.
		/// </summary>
		public unsafe void BlockImport(Stream source, long blockAddress, long length, string ownerKey, bool xml)
		{
			this.TestAccess(blockAddress, sizeof(RGX_BlockHeader), length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.BlockImport(source, this._projectID, blockAddress + sizeof(RGX_BlockHeader), length);

			long totalSize = GetBlockSize(blockAddress);
			long freeSpace = totalSize - length - sizeof(RGX_BlockHeader);

			if (freeSpace > 0)
			{
				if (xml)
				{
					SymeLor.GeoMarketing.Backend.Backend.CacheManager.FillBlock(
						this._projectID, blockAddress + sizeof(RGX_BlockHeader) + length,
						freeSpace, BitFlipStream.FLIPPED_SPACE);
				}
				else
				{
					SymeLor.GeoMarketing.Backend.Backend.CacheManager.FillBlock(
						this._projectID, blockAddress + sizeof(RGX_BlockHeader) + length,
						freeSpace, 0);
				}
			}
		}

		public void BlockExport(long blockAddress, long offset, Stream destination, long length, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, length, ownerKey, false);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.BlockExport(this._projectID, blockAddress + offset, destination, length);
		}

		public void FillBlock(long blockAddress, long offset, long length, byte value, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.FillBlock(this._projectID, blockAddress + offset, length, value);
		}

		#region Optimistic locking

		/// <summary>
		/// Persists the entire payload after the header. The size comes from the block, so a caller
		/// does not need to know it. A read-only project that is closing skips the save.
		/// </summary>
		public unsafe void Save(long blockAddress, string ownerKey)
		{
			if (this._closing && this.ReadOnly)
			{
				return;
			}

			long totalSize = GetBlockSize(blockAddress);
			this.TestAccess(blockAddress, sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader), ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.Save(this._projectID, blockAddress + sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader));
		}

		public void Save(long blockAddress, long offset, long length, string ownerKey)
		{
			if (this._closing && this.ReadOnly)
			{
				return;
			}

			this.TestAccess(blockAddress, offset, length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.Save(this._projectID, blockAddress + offset, length);
		}

		/// <summary>
		/// Unlike Save, revert is skipped whenever the project is closing, read-only or not.
		/// </summary>
		public unsafe void Revert(long blockAddress, string ownerKey)
		{
			if (this._closing)
			{
				return;
			}

			long totalSize = GetBlockSize(blockAddress);
			this.TestAccess(blockAddress, sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader), ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.Revert(this._projectID, blockAddress + sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader));
		}

		public void Revert(long blockAddress, long offset, long length, string ownerKey)
		{
			if (this._closing)
			{
				return;
			}

			this.TestAccess(blockAddress, offset, length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.Revert(this._projectID, blockAddress + offset, length);
		}

		/// <summary>
		/// Marks the whole payload after the header as dirty. There is no closing check here, so it
		/// runs in every project state once TestAccess passes.
		/// </summary>
		public unsafe void MarkDirty(long blockAddress, string ownerKey)
		{
			long totalSize = GetBlockSize(blockAddress);
			this.TestAccess(blockAddress, sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader), ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.MarkDirty(this._projectID, blockAddress + sizeof(RGX_BlockHeader), totalSize - sizeof(RGX_BlockHeader));
		}

		public void MarkDirty(long blockAddress, long offset, long length, string ownerKey)
		{
			this.TestAccess(blockAddress, offset, length, ownerKey, true);
			SymeLor.GeoMarketing.Backend.Backend.CacheManager.MarkDirty(this._projectID, blockAddress + offset, length);
		}
		#endregion
	}
}
