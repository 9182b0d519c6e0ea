/*
 * Builds and queries a place-name lookup index over a set of layers. Create collects the non-empty
 * string values of each kept geo-object into three structures: a main-word index, a trigram index
 * over normalized names and a name-variant index from NameId back to name. It also writes one
 * bounding box per object into its own block. A small header, binary or XML, records where these
 * blocks live, their maximum string lengths and the country code, and LoadExtendedData reads it
 * lazily under a lock. Search gathers candidates by main word and then by trigram count, scores
 * each with a local alignment against the normalized address, and returns them best first with
 * their boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using SymeLor.GeoMarketing.Backend.Geocoder;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
   public class GoToIndex : ProjectMember, IGoToIndex
   {
      private static int BLOCKCODE_TRIGRAMS = 1;
      private static int BLOCKCODE_MAINWORDS = 2;
      private static int BLOCKCODE_NAMEVARIANTS = 3;

      private StringToNameIdIndex _mainWordIndex;
      private TrigramToNameIdIndex _trigramIndex;
      private NameIdToStringUniqueIndex _nameVariantIndex;
      /// <summary>
      /// -1 means no bounding-box block exists, which DeleteData and DuplicateTo test for.
      /// </summary>
      private long _bboxOffset;

      private string _countryCode;
      /// <summary>
      /// Resolved from _countryCode on load. It is null when the backend has no plugin for that
      /// code, which Supported reports.
      /// </summary>
      private ICountryPlugin _countryPlugin;

      public GoToIndex(Project project, int key, string name, ProjectFolder folder, long offset, bool asXml)
         : base(project, Tools.CreateResourceKey(ProjectResourceType.GOTOINDEX, key), name, folder, offset, asXml)
      {
         _extendedDataCached = false;
         _disposed = false;
      }

      /// <summary>
      /// Used by Create and DuplicateTo. The key is already formed, and offset -1 means no header
      /// block exists yet, so the first binary Save allocates one.
      /// </summary>
      private GoToIndex(Project p, string name, string key)
         : base(p, key, name, null, -1)
      {
      }

      public override ProjectResourceType MemberType
      {
         get { return ProjectResourceType.GOTOINDEX; }
      }

      /// <summary>
      /// Load the additional information of this index that is stored in _dataoffset.
      /// </summary>
      private void LoadExtendedData()
      {
         ThreadSync.Enter(this);
         try
         {
            // The flag is tested inside the lock so that concurrent callers load the data only
            // once.
            if (_extendedDataCached)
               return;
            if (StoredInXml)
            {
               XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
               InitFromXml(xmlDoc);
            }
            else
            {
               // The binary header is 42 bytes after the block header: Int64 offsets of the
               // main-word, trigram and name-variant indexes, the Int64 bounding-box offset, the
               // Int32 main-word and name-variant string lengths, and two ASCII country-code bytes
               // (4×8 + 2×4 + 2 = 42).
               using (BinaryReader br = new BinaryReader(new CacheBlockStream(_project, _dataOffset, _key, true, null)))
               {
                  long mainWordIndexOffset = br.ReadInt64();
                  long trigramIndexOffset = br.ReadInt64();
                  _trigramIndex = new TrigramToNameIdIndex(this, trigramIndexOffset, BLOCKCODE_TRIGRAMS);
                  long nameVariantIndexOffset = br.ReadInt64();
                  _bboxOffset = br.ReadInt64();
                  int mainWordLength = br.ReadInt32();
                  _mainWordIndex = new StringToNameIdIndex(this, mainWordIndexOffset, BLOCKCODE_MAINWORDS, mainWordLength);
                  int nameVariantLength = br.ReadInt32();
                  _nameVariantIndex = new NameIdToStringUniqueIndex(this, nameVariantIndexOffset, BLOCKCODE_NAMEVARIANTS, nameVariantLength);
                  byte[] cc = br.ReadBytes(2);
                  _countryCode = System.Text.Encoding.ASCII.GetString(cc);
                  _countryPlugin = _project.Backend.GetCountryPlugin(_countryCode);
               }
            }
            LoadMetadata();
            _extendedDataCached = true;
         }
         finally
         {
            ThreadSync.Exit(this);
         }
      }

      private void InitFromXml(XmlDocument xmlDoc)
      {
         XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("/goToIndex");
         // Defaults to "DE" when the attribute is absent; the country plugin is resolved as on the
         // binary path.
         _countryCode = XmlTools.GetStringAttribute(root, "countryCode", "DE");
         _countryPlugin = _project.Backend.GetCountryPlugin(_countryCode);
         // Elements of unknown type are ignored, and a missing element leaves its field unchanged.
         // stringLength falls back to 0.
         foreach (XmlElement dataBlockElem in root.SelectNodes("dataBlock"))
            switch (dataBlockElem.GetAttribute("type"))
            {
               case "mainWordIndex":
                  _mainWordIndex = new StringToNameIdIndex(this, XmlTools.HexToOffset(dataBlockElem.GetAttribute("offset")), BLOCKCODE_MAINWORDS, XmlTools.ParseIntAttribute(dataBlockElem, "stringLength", 0));
                  break;
               case "trigramIndex":
                  _trigramIndex = new TrigramToNameIdIndex(this, XmlTools.HexToOffset(dataBlockElem.GetAttribute("offset")), BLOCKCODE_TRIGRAMS);
                  break;
               case "nameVariantIndex":
                  _nameVariantIndex = new NameIdToStringUniqueIndex(this, XmlTools.HexToOffset(dataBlockElem.GetAttribute("offset")), BLOCKCODE_NAMEVARIANTS, XmlTools.ParseIntAttribute(dataBlockElem, "stringLength", 0));
                  break;
               case "bboxes":
                  _bboxOffset = XmlTools.HexToOffset(dataBlockElem.GetAttribute("offset"));
                  break;
            }
      }

      public override unsafe void Save()
      {
         ushort fileFormatVersion = GetMinimumVersion(false);
         _project.ForceMinimumVersion(fileFormatVersion);
         _project.ReactToSave();
         // GetMinimumVersion returns 0x0B00 here, so this comparison is false and the binary
         // layout is written. The XML branch runs only for a version above 0x0B00.
         bool saveAsXml = fileFormatVersion > 0x0B00;
         if (saveAsXml != StoredInXml)
            _storedInXml = saveAsXml;
         SaveMetadata();

         if (saveAsXml)
         {
            XmlDocument xmlDoc = CreateXml(true);
            _dataOffset = _project.SaveXmlBlock(xmlDoc, _dataOffset, _key);
         }
         else
         {
            // The header block must hold the 42-byte record, so it is allocated on the first save
            // and grown when it is too small.
            if (_dataOffset < 0)
               _dataOffset = _project.AllocateBlock(Tools.GetIntKey(_key), sizeof(RGX_BlockHeader) + 0x2A /* 42 */);
            else if (_project.GetBlockSize(_dataOffset) < sizeof(RGX_BlockHeader) + 0x2A /* 42 */)
               _dataOffset = _project.ReallocateBlock(_dataOffset, sizeof(RGX_BlockHeader) + 0x2A /* 42 */, false);

            using (BinaryWriter bw = new BinaryWriter(new CacheBlockStream(_project, _dataOffset, _key, false, null)))
            {
               bw.Write(_mainWordIndex.DataOffset);
               bw.Write(_trigramIndex.DataOffset);
               bw.Write(_nameVariantIndex.DataOffset);
               bw.Write(_bboxOffset);
               bw.Write(_mainWordIndex.StringLength);
               bw.Write(_nameVariantIndex.StringLength);
               // Load reads back exactly two bytes, so the layout depends on _countryCode being
               // two ASCII characters.
               byte[] cc = System.Text.Encoding.ASCII.GetBytes(_countryCode);
               bw.Write(cc);

               // Each sub-block is saved before the header block that points at it.
               _project.Save(_mainWordIndex.DataOffset, _key);
               _project.Save(_trigramIndex.DataOffset, _key);
               _project.Save(_nameVariantIndex.DataOffset, _key);
               _project.Save(_bboxOffset, _key);
            }
            _project.Save(_dataOffset, _key);
         }

         _dirty = false;
         _project.SaveTOC();
      }

      public override void SaveRecoveryInformation(BinaryWriter bw)
      {
         bw.Write(Key);
         // Recovery always uses the XML form, and the sub-blocks are not flushed here (saveBlocks
         // is false).
         XmlDocument xmlDoc = CreateXml(false);
         bw.Write(xmlDoc.OuterXml);
         _metadata.WriteState(bw);
      }

      public override void Recover(BinaryReader br)
      {
         XmlDocument xmlDoc = new XmlDocument();
         // Reads in the order SaveRecoveryInformation wrote, after the key. The member is marked
         // dirty so the recovered state counts as unsaved.
         xmlDoc.LoadXml(br.ReadString());
         InitFromXml(xmlDoc);
         _metadata.ReadState(br);
         _extendedDataCached = true;
         _dirty = true;
      }

      private XmlDocument CreateXml(bool saveBlocks)
      {
         // Flushing the sub-blocks first keeps the offsets recorded in the XML pointing at saved
         // data.
         if (saveBlocks)
         {
            _project.Save(_mainWordIndex.DataOffset, _key);
            _project.Save(_trigramIndex.DataOffset, _key);
            _project.Save(_nameVariantIndex.DataOffset, _key);
            _project.Save(_bboxOffset, _key);
         }
         XmlDocument xmlDoc = new XmlDocument();

         XmlElement root = xmlDoc.CreateElement("goToIndex");
         xmlDoc.AppendChild(root);

         root.SetAttribute("countryCode", _countryCode);

         XmlElement elem = XmlTools.CreateDataBlockElement(xmlDoc, "mainWordIndex", _mainWordIndex.DataOffset);
         elem.SetAttribute("stringLength", XmlTools.Format(_mainWordIndex.StringLength));
         root.AppendChild(elem);
         root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "trigramIndex", _trigramIndex.DataOffset));
         elem = XmlTools.CreateDataBlockElement(xmlDoc, "nameVariantIndex", _nameVariantIndex.DataOffset);
         elem.SetAttribute("stringLength", XmlTools.Format(_nameVariantIndex.StringLength));
         root.AppendChild(elem);
         root.AppendChild(XmlTools.CreateDataBlockElement(xmlDoc, "bboxes", _bboxOffset));

         return xmlDoc;
      }

      public override void Revert()
      {
      }

      internal override void DeleteData(bool clearUndoStack)
      {
         // Unlike the other members, a repeated delete returns quietly instead of throwing.
         if (_disposed)
            return;
         // The sub-index objects and _bboxOffset exist only after loading, so they are loaded
         // before anything is destroyed.
         if (!_extendedDataCached)
            LoadExtendedData();
         _project.ClearMetadata(_key);
         _mainWordIndex.Destroy();
         _trigramIndex.Destroy();
         _nameVariantIndex.Destroy();
         if (_bboxOffset >= 0)
         {
            _project.DeallocateBlock(_bboxOffset);
            _bboxOffset = -1;
         }
         if (clearUndoStack)
            ClearUndoStack();
         _project.DeallocateBlock(_dataOffset);
         _dataOffset = -1;
         _extendedDataCached = false;
         base.Dispose(clearUndoStack);
         _disposed = true;
      }

      internal unsafe void DuplicateTo(Project newProject)
      {
            // Reads under a read lock. The copy gets this index's name and key in newProject.
            Transaction trans = StartAndGetTransaction(null);
         try
         {
            ReadLock(trans);
            if (!_extendedDataCached)
               LoadExtendedData();
            newProject.ForceMinimumVersion(GetMinimumVersion(false));
            GoToIndex newGoToIndex = new GoToIndex(newProject, _name, _key);
            int newKey = SymeLor.GeoMarketing.Shared.Tools.GetIntKey(_key);
            if (_bboxOffset >= 0)
            {
               // The copy is sized like the source block, and only the bytes after the header are
               // copied.
               long bUsed = _project.GetBlockSize(_bboxOffset);
               newGoToIndex._bboxOffset = newProject.AllocateBlock(newKey, bUsed);
               _project.CopyBlockTo(_bboxOffset, sizeof(RGX_BlockHeader), newProject, newGoToIndex._bboxOffset,
                                    sizeof(RGX_BlockHeader), bUsed - sizeof(RGX_BlockHeader), true, _key,
                                    newGoToIndex._key);
               newProject.Save(newGoToIndex._bboxOffset, newGoToIndex.Key);
            }
            else
               newGoToIndex._bboxOffset = -1;
            newGoToIndex._mainWordIndex = _mainWordIndex.DuplicateTo(newGoToIndex);
            newGoToIndex._trigramIndex = _trigramIndex.DuplicateTo(newGoToIndex);
            newGoToIndex._nameVariantIndex = _nameVariantIndex.DuplicateTo(newGoToIndex);
            newGoToIndex._countryCode = _countryCode;
            newGoToIndex._countryPlugin = _countryPlugin;
            // The copy is added to newProject before its metadata is restored and before Save
            // writes its header block.
            newProject.AddMember(newGoToIndex);
            newGoToIndex._metadata.RestoreState(_metadata.GetSnapshot());
            newGoToIndex._extendedDataCached = true;
            newGoToIndex.Save();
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

      public static unsafe GoToIndex Create(string name, Layer[] layers, string countryCode)
      {
         // The project is taken from the first layer, so layers must not be empty.
         Project project = layers[0].Project as Project;
         ICountryPlugin cp = project.Backend.GetCountryPlugin(countryCode);
         // The plugin must report the requested code, compared case-insensitively, and the stored
         // code is upper-cased.
         if (cp == null || !cp.CountryCode.ToUpperInvariant().Equals(countryCode.ToUpperInvariant()))
            throw new ArgumentException("Err_UnsupportedCountryCode");
         GoToIndex index = new GoToIndex(project, name,
                                         Tools.CreateResourceKey(ProjectResourceType.GOTOINDEX, project.CreateMemberKey()));
         GC.Collect();
         Transaction trans = index.StartAndGetTransaction("TA_RebuildIndices");
         try
         {
            index.WriteLock(trans);
            //in any case, we need read locks on all layers
            for (int i = 0; i < layers.Length; i++)
               layers[i].ReadLock(trans);
            index._countryCode = countryCode.ToUpperInvariant();
            index._countryPlugin = cp;
            int nameLength = 0;
            int mainWordLength = 0;
            Dictionary<string, List<NameId>> names = new Dictionary<string, List<NameId>>();
            Dictionary<string, List<NameId>> trigrams = new Dictionary<string, List<NameId>>();
            Dictionary<string, List<NameId>> mainWords = new Dictionary<string, List<NameId>>();
            List<BoundingBox> bboxes = new List<BoundingBox>();
            // Progress counts every physical object, including deleted or grouped ones that are
            // skipped, so the step count still reaches maxDone.
            int maxDone = 0;
            foreach (Layer lyr in layers)
               maxDone += lyr.PhysicalObjectCount_Impl;
            Progress prg = new Progress("Progress_RebuildingIndices", 0, maxDone, 0, true);
            EventProgressParam prm = index._project.Backend.CreateProgress(prg);
            prm.FireStart();
            try
            {
               int done = 0;
               foreach (Layer lyr in layers)
               {
                  // Name columns are the string columns that are neither owner nor
                  // alternative-owner columns.
                  List<Column> nameCols = new List<Column>();
                  foreach (Column col in lyr.Columns)
                     if (!col.IsOwnerColumn && !col.IsAlternativeOwnerColumn && col.Type == ColumnType.STRING)
                        nameCols.Add(col);
                  for (int i = 0; i < lyr.PhysicalObjectCount_Impl; i++)
                  {
                     prm.FireStep(done++);
                     if (prm.Cancelled)
                        throw new TransactionCancelledException();
                     if (lyr.IsDeletedOrGrouped_Impl(i))
                        continue;
                     // Object indices are dense over kept objects across all layers. If layer A
                     // has three objects and its second is deleted, the others get 0 and 1, and
                     // layer B's first gets 2. The same number indexes the bounding-box block.
                     int objIndex = bboxes.Count;
                     BoundingBox b = lyr.GetGeoObjectBox_Unsorted_Impl(i);
                     bboxes.Add(b);
                     // subIndex counts only non-empty values, so for the values "Berlin", "" and
                     // "Mitte" the two names get sub-indices 0 and 1. An object with no names
                     // still gets a box but no index entry.
                     int subIndex = 0;
                     foreach (Column nameCol in nameCols)
                     {
                        string value = nameCol.GetFormattedValue(i);
                        if (!value.Equals(String.Empty))
                           RegisterName(value, objIndex, subIndex++, cp, names, trigrams, mainWords, ref nameLength,
                                        ref mainWordLength);
                     }
                  }
               }
            }
            finally
            {
               prm.FireReset();
            }
            GC.Collect();
            // Each index is built from its dictionary, and the dictionary is then dropped and
            // collected to limit peak memory.
            index._mainWordIndex = new StringToNameIdIndex(index, -1, BLOCKCODE_MAINWORDS, mainWordLength);
            index._mainWordIndex.BuildNew(new Geocoder.FlatCollection<string, NameId>(mainWords, null), trans);
            mainWords = null;
            GC.Collect();
            index._trigramIndex = new TrigramToNameIdIndex(index, -1, BLOCKCODE_TRIGRAMS);
            // Trigrams are ordered with Geocoder.TrigramCompare instead of the default string
            // order.
            index._trigramIndex.BuildNew(new Geocoder.FlatCollection<string, NameId>(trigrams, new ComparerFromComparison<string>(Geocoder.TrigramCompare)), trans);
            trigrams = null;
            GC.Collect();
            index._nameVariantIndex = new NameIdToStringUniqueIndex(index, -1, BLOCKCODE_NAMEVARIANTS, nameLength);
            // The name dictionary is inverted so that the name-variant index maps each NameId back
            // to its string.
            index._nameVariantIndex.BuildNew(Geocoder.InvertIndex(names), trans);
            names = null;
            GC.Collect();
            // One RGX_BoundingBox per kept object follows the header. The long casts keep large
            // counts from overflowing int arithmetic.
            index._bboxOffset = index._project.AllocateBlock(Tools.GetIntKey(index.Key),
                                                             bboxes.Count*(long)sizeof (RGX_BoundingBox) + sizeof (RGX_BlockHeader));
            for (int i = 0; i < bboxes.Count; i++)
            {
               RGX_BoundingBox b = new RGX_BoundingBox(bboxes[i]);
               index._project.WriteFrom(index._bboxOffset, sizeof (RGX_BlockHeader) + i*(long)sizeof (RGX_BoundingBox),
                                        &b, sizeof (RGX_BoundingBox), index._key);
            }
            index._project.Save(index._bboxOffset, index.Key);
            index._extendedDataCached = true;
            GC.Collect();
            return index;
         }
         catch
         {
            index.RollbackTransaction();
            throw;
         }
         finally
         {
            index.CommitTransaction();
         }
      }

      /// <summary>
      /// A repeated name appends another NameId to its existing list. nameLength tracks the longest
      /// name in UTF-8 bytes, so "Köln" counts 5. Main words come from the name as given, and
      /// trigrams from the plugin's normalized name.
      /// </summary>
      private static void RegisterName(string name, int objIndex, int subIndex, ICountryPlugin countryPlugin,
                                       Dictionary<string, List<NameId>> names,
                                       Dictionary<string, List<NameId>> trigrams,
                                       Dictionary<string, List<NameId>> mainWords, ref int nameLength,
                                       ref int mainWordLength)
      {
         if (!names.ContainsKey(name))
            names[name] = new List<NameId>();
         names[name].Add(new NameId(objIndex, -1, subIndex));
         int byteLen = System.Text.Encoding.UTF8.GetByteCount(name);
         nameLength = Math.Max(nameLength, byteLen);
         string[] mw = countryPlugin.GetCityMainWords(name);
         foreach (string word in mw)
            RegisterMainWord(word, objIndex, subIndex, mainWords, ref mainWordLength);
         string nrmName = countryPlugin.Normalize(name);
         AddTrigrams(trigrams, nrmName, new NameId(objIndex, -1, subIndex));
      }

      /// <summary>
      /// mainWordLength tracks the longest main word in UTF-8 bytes, and each occurrence appends a
      /// NameId.
      /// </summary>
      private static void RegisterMainWord(string word, int objIndex, int subIndex,
                                           Dictionary<string, List<NameId>> mainWords, ref int mainWordLength)
      {
         mainWordLength = Math.Max(mainWordLength, System.Text.Encoding.UTF8.GetByteCount(word));
         if (!mainWords.ContainsKey(word))
            mainWords[word] = new List<NameId>();
         mainWords[word].Add(new NameId(objIndex, -1, subIndex));
      }

      /// <summary>
      /// A name of length n yields n − 2 overlapping trigrams, and none when it is shorter than
      /// three characters. All trigrams of one name are added together, so checking only the last
      /// entry drops repeats within a name: "anana" gives "ana", "nan", "ana" and stores the id
      /// once under "ana".
      /// </summary>
      private static void AddTrigrams(Dictionary<string, List<NameId>> trigrams, string name, NameId nid)
      {
         for (int i = 0; i < name.Length - 2; i++)
         {
            string trgStr = name.Substring(i, 3);
            List<NameId> vals = null;
            if (!trigrams.ContainsKey(trgStr))
            {
               vals = new List<NameId>();
               trigrams[trgStr] = vals;
            }
            else
               vals = trigrams[trgStr];
            if ((vals.Count > 0) && vals[vals.Count - 1].Equals(nid))
               continue;
            vals.Add(nid);
         }
      }

      /*
       * Implementing IMemento.
       */

      public override SymeLor.GeoMarketing.Backend.IMemento CreateMemento()
      {
         // This member takes no undo snapshots, and RestoreState and GetBaseOffset also throw
         // NotSupportedException.
         throw new NotSupportedException();
      }

      public override void RestoreState(SymeLor.GeoMarketing.Backend.IMemento memento)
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

      public override void FireChangeEvents(System.Collections.Hashtable changes, bool onlyActiveUser)
      {
      }

      public override ushort GetMinimumVersion(bool forExport)
      {
         return 0x0B00;
      }

      public override void LoadNow()
      {
         if (!_extendedDataCached)
            LoadExtendedData();
      }

      public GoToResult[] Search(string address, Point position)
      {
         if (_disposed)
            throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
         Transaction trans = StartAndGetTransaction(null);
         try
         {
            ReadLock(trans);
            if (!_extendedDataCached)
               LoadExtendedData();
            List<int> objIndices = new List<int>();
            List<int> objFactors = new List<int>();
            // The address is normalized before its main words are taken, whereas Create took main
            // words from the unnormalized names.
            address = _countryPlugin.Normalize(address);
            string[] addressWords = _countryPlugin.GetCityMainWords(address);
            for (int i = 0; i < addressWords.Length; i++)
               foreach (NameId nid in _mainWordIndex.GetValues(addressWords[i]))
                  if (!objIndices.Contains(nid.ObjectIndex))
                  {
                     objIndices.Add(nid.ObjectIndex);
                     string checkAgainst = _countryPlugin.Normalize(GetName(nid));
                     int weight = LocalAlignmentCalculator.OptimalLocalAlignment(address, checkAgainst, true);
                     // A score of exactly checkAgainst.Length + 2 is raised by one, which puts it
                     // above other scores of that value.
                     if (weight == checkAgainst.Length + 2)
                        weight = checkAgainst.Length + 3;
                     objFactors.Add(weight);
                  }
            Dictionary<NameId, int> neededTrigrams = new Dictionary<NameId, int>();
            // Counts how many address trigrams each name variant shares. An address shorter than
            // three characters adds none.
            for (int i = 0; i + 2 < address.Length; i++)
               foreach (NameId nid in _trigramIndex.GetValues(address.Substring(i, 3)))
                  if (neededTrigrams.ContainsKey(nid))
                     neededTrigrams[nid]++;
                  else
                     neededTrigrams.Add(nid, 1);
            NameId[] trgNids = new NameId[neededTrigrams.Count];
            int[] trgFactors = new int[neededTrigrams.Count];
            neededTrigrams.Keys.CopyTo(trgNids, 0);
            neededTrigrams.Values.CopyTo(trgFactors, 0);
            // Sorting ascending by count and walking from the end visits the names with the most
            // shared trigrams first. Only these trigram candidates stop at 50 objects, and
            // main-word hits are not capped, so more than 50 results can come back.
            Array.Sort(trgFactors, trgNids);
            for (int i = trgFactors.Length - 1; (i >= 0) && (objIndices.Count < 50); i--)
               if (!objIndices.Contains(trgNids[i].ObjectIndex))
               {
                  objIndices.Add(trgNids[i].ObjectIndex);
                  // Trigram candidates are scored without the +1 adjustment that main-word hits
                  // may get.
                  objFactors.Add(LocalAlignmentCalculator.OptimalLocalAlignment(address,
                                                                                _countryPlugin.Normalize(
                                                                                   GetName(trgNids[i])), true));
               }
            int[] factors = objFactors.ToArray();
            int[] indices = objIndices.ToArray();
            // Both arrays are sorted by score and then reversed, giving best first. Ties have no
            // fixed order because Array.Sort is not stable.
            Array.Sort(factors, indices);
            Array.Reverse(factors);
            Array.Reverse(indices);
            GoToResult[] ret = new GoToResult[indices.Length];
            for (int i = 0; i < ret.Length; i++)
            {
               GoToResult r = new GoToResult();
               // The description is the object's first non-empty name (sub-index 0).
               r.Description = GetName(new NameId(indices[i], -1, 0));
               r.BoundingBox = GetBoundingBox(indices[i]);
               r.MatchQuality = factors[i];
               ret[i] = r;
            }
            return ret;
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
      /// GetName and GetBoundingBox neither check disposal nor load data, so extended data must be
      /// loaded before they are called.
      /// </summary>
      public string GetName(NameId nid)
      {
         return _nameVariantIndex.GetValue(nid);
      }

      public unsafe BoundingBox GetBoundingBox(int objectIndex)
      {
         RGX_BoundingBox bbox = new RGX_BoundingBox();
         // objectIndex is the dense index assigned in Create, and the box sits at the header size
         // plus objectIndex times the box size.
         _project.ReadTo(_bboxOffset, sizeof (RGX_BlockHeader) + objectIndex*(long)sizeof (RGX_BoundingBox),
                         &bbox, sizeof (RGX_BoundingBox), _key);
         return bbox.ToBoundingBox();
      }

      public string CountryCode
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction trans = StartAndGetTransaction(null);
            try
            {
               ReadLock(trans);
               if (!_extendedDataCached)
                  LoadExtendedData();
               return _countryCode;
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
      }

      /// <summary>
      /// Returns the field without loading, so it stays null until extended data has been loaded.
      /// </summary>
      internal ICountryPlugin CountryPlugin
      {
         get { return _countryPlugin; }
      }

      public bool Supported
      {
         get
         {
            if (_disposed)
               throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);
            Transaction trans = StartAndGetTransaction(null);
            try
            {
               ReadLock(trans);
               if (!_extendedDataCached)
                  LoadExtendedData();
               // False when the backend had no plugin for the stored code or when the plugin
               // reports a different code, ignoring case.
               return (_countryPlugin != null) &&
                      _countryPlugin.CountryCode.ToUpperInvariant().Equals(_countryCode.ToUpperInvariant());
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
      }
   }
}
