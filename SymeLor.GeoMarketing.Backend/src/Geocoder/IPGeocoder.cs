/*
 * Maps IP addresses to map points through two stored sorted indices, one keyed by IPv4 addresses
 * as unsigned integers and one by IPv6 values. Create sorts the given ranges and fills a temporary
 * cached B-tree with one key per range. Each key is one below the range's start address and
 * carries the preceding range's point packed into a long. The stored indices are then built from
 * that tree. Geocode parses an address, loads the index locations from the project's XML block on
 * first use, and unpacks the looked-up long back into a point. Save, DuplicateTo and DeleteData
 * all load that XML first, so the index fields reflect storage before they are written, copied or
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Geocoder
{
	public class IPGeocoder : ProjectMember, IIPGeocoder
	{
		// Attributes

		private static int
			BLOCKCODE_IPV4INDEX = 1,
			BLOCKCODE_IPV6INDEX = 2;

		/// <summary>
		/// Either stays null when Create got no data for that family or the XML has no matching
		/// dataBlock; Geocode then reports not found for that address family.
		/// </summary>
		private UintToLongIndex _ipV4Index = null;
		private IPv6ToLongIndex _ipV6Index = null;

		// Construction

		public IPGeocoder
			(
			Project project,
			int key,
			string name,
			ProjectFolder folder,
			long offset
			) : base(project, Tools.CreateResourceKey(ProjectResourceType.IPGeocoder, key), name, folder, offset, true)
		{
			// A member made by this constructor has its index locations in the project's XML
			// block, which LoadExtendedData reads on first use.
			_extendedDataCached = false;
			_disposed = false;
		}

		// Properties

		public override ProjectResourceType MemberType
		{
			get
			{
				return ProjectResourceType.IPGeocoder;
			}
		}

		// Normal Methods

		public override void LoadNow()
		{
			if (!_extendedDataCached)
				LoadExtendedData();
		}

		/// <summary>
		/// Throws ArgumentNullException only when both sequences are null; either one may be null
		/// alone, leaving that index null. A range whose start or end is of the wrong address
		/// family throws ArgumentOutOfRangeException inside the transaction.
		/// </summary>
		public static IPGeocoder Create(
			string name,
			Project project,
			IEnumerable<IPRange> ipV4Data,
			IEnumerable<IPRange> ipV6Data
			)
		{
			// important: this is not a constructor
			IPGeocoder newGeocoder = new IPGeocoder(project, name, Tools.CreateResourceKey(ProjectResourceType.IPGeocoder, project.CreateMemberKey()));
			GC.Collect();
			Transaction tDebug = newGeocoder.StartAndGetTransaction("TA_RebuildIndices");
			try
			{
				newGeocoder.WriteLock(tDebug);
				if (ipV4Data == null && ipV6Data == null) throw new ArgumentNullException();
				if (ipV4Data != null)
				{
					using (CachedBTree<uint, long> t = new CachedBTree<uint, long>(Backend.CacheManager, false))
					{
						List<IPRange> ranges = SortIPRanges(ipV4Data);
						bool first = true;
						Point prevPos = new Point();
						foreach (IPRange range in ranges)
						{
							if (range.StartIP.AddressFamily != AddressFamily.InterNetwork)
								throw new ArgumentOutOfRangeException();
							if (range.EndIP.AddressFamily != AddressFamily.InterNetwork)
								throw new ArgumentOutOfRangeException();
							byte[] startIpBytes = range.StartIP.GetAddressBytes();
							if (BitConverter.IsLittleEndian) Array.Reverse(startIpBytes);
							uint startIp = BitConverter.ToUInt32(startIpBytes, 0);
							if (first)
							{
								t.Insert(startIp - 1, long.MinValue);
								first = false;
							}
							else if (prevPos.X == int.MinValue && prevPos.Y == int.MinValue)
								t.Insert(startIp - 1, long.MinValue);
							else
								t.Insert(startIp - 1, ((long)(prevPos.X) << 32) + prevPos.Y);
							prevPos = range.Position;
						}
						// The sorted copy is dropped before the collection so its memory can be
						// reclaimed before the stored index is built.
						ranges = null;
						GC.Collect();
						// An index made with offset -1 is filled by BuildNew from the temporary
						// tree within the same transaction.
						newGeocoder._ipV4Index = new UintToLongIndex(
							newGeocoder,
							-1,
							BLOCKCODE_IPV4INDEX
							);
						newGeocoder._ipV4Index.BuildNew(
							new Geocoder.CacheCollection<uint, long>(t),
							tDebug
							);
					}
				}
				if (ipV6Data != null)
				{
					using (CachedBTree<IPv6, long> t = new CachedBTree<IPv6, long>(Backend.CacheManager, false))
					{
						List<IPRange> ranges = SortIPRanges(ipV6Data);
						bool first = true;
						Point prevPos = new Point();
						foreach (IPRange range in ranges)
						{
							if (range.StartIP.AddressFamily != AddressFamily.InterNetworkV6)
								throw new ArgumentOutOfRangeException();
							if (range.EndIP.AddressFamily != AddressFamily.InterNetworkV6)
								throw new ArgumentOutOfRangeException();
							byte[] startIpBytes = range.StartIP.GetAddressBytes();
							// set low bits to ff
							// this is needed to store upper bounds in b-tree
							int lowBit = 15;
							// Subtracts one from the 16-byte big-endian start address by hand:
							// trailing zero bytes become 255 and the last nonzero byte is
							// decremented, so ...:0001:0000 becomes ...:0000:ffff.
							while (startIpBytes[lowBit] == 0)
							{
								startIpBytes[lowBit] = 255;
								lowBit--;
								if (lowBit < 0)
									break;
							}
							// For the all-zero address :: there is nothing to borrow from, so the
							// original bytes are restored and the key is :: itself.
							if (lowBit < 0)
								startIpBytes = range.StartIP.GetAddressBytes();
							else
								startIpBytes[lowBit]--;
							if (first)
							{
								IPv6 tmpIP = new IPv6(startIpBytes);
								t.Insert(tmpIP, long.MinValue);
								first = false;
							}
							else
							{
								IPv6 tmpIP = new IPv6(startIpBytes);
								if (prevPos.X == int.MinValue && prevPos.Y == int.MinValue)
									t.Insert(tmpIP, long.MinValue);
								else
									t.Insert(tmpIP, ((long)(prevPos.X) << 32) + prevPos.Y);
							}
							prevPos = range.Position;
						}
						ranges = null;
						GC.Collect();
						newGeocoder._ipV6Index = new IPv6ToLongIndex(
							newGeocoder,
							-1,
							BLOCKCODE_IPV6INDEX
							);
						newGeocoder._ipV6Index.BuildNew(
							new Geocoder.CacheCollection<IPv6, long>(t),
							tDebug
							);
					}
				}
				// The indices are already in memory, so no XML load is needed before later use.
				newGeocoder._extendedDataCached = true;
				GC.Collect();
				return newGeocoder;
			}
			catch
			{
				newGeocoder.RollbackTransaction();
				throw;
			}
			finally
			{
				newGeocoder.CommitTransaction();
			}
		}

		/// <summary>
		/// Every failure path returns an empty Point with found false: unparsable text, an address
		/// family with no index, a family other than IPv4 or IPv6, a long.MinValue lookup result,
		/// or coordinates out of bounds.
		/// </summary>
		public Point Geocode(
			string ipAddress,
			out bool found
			)
		{
			if (_disposed)
				throw new ObjectDisposedException(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

			Transaction tDebug = StartAndGetTransaction(null);
			try
			{
				ReadLock(tDebug);

				found = false;
				IPAddress ip = null;
				if (!IPAddress.TryParse(ipAddress, out ip))
					return new Point();

				if (!_extendedDataCached)
					LoadExtendedData();

				long resultValue = long.MinValue;
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					if (_ipV4Index == null)
						return new Point();
					byte[] ipBytes = ip.GetAddressBytes();
					// Same big-endian-to-uint conversion as Create, so lookup keys match the
					// stored keys.
					if (BitConverter.IsLittleEndian) Array.Reverse(ipBytes);
					uint ipAsUint = BitConverter.ToUInt32(ipBytes, 0);
					resultValue = _ipV4Index.GetValue(ipAsUint);
				}
				else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
				{
					if (_ipV6Index == null)
						return new Point();
					byte[] ipBytes = ip.GetAddressBytes();
					IPv6 ipAsV6 = new IPv6(ipBytes);
					resultValue = _ipV6Index.GetValue(ipAsV6);
				}
				else
				{
					return new Point();
				}
				if (resultValue == long.MinValue)
					return new Point();

				// Reverses the packing in Create: the upper 32 bits are X and the lower 32 bits
				// are Y, so 13400000·2^32 + 52500000 gives (13400000, 52500000).
				int x = (int)(resultValue >> 32);
				int y = (int)(resultValue);
				// Y must lie within ±90,000,000 and X within ±180,000,000; a value outside either
				// bound counts as not found.
				if (y < -90000000 || y > +90000000)
					found = false;
				else if (x < -180000000 || x > +180000000)
					found = false;
				else
					found = true;

				if (found)
					return new Point(x, y);
				return new Point();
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
		/// Returns the same value whether or not forExport is set; Save and DuplicateTo force it on
		/// the target project.
		/// </summary>
		public override ushort GetMinimumVersion(bool forExport)
		{
			return 3584;
		}

		/// <summary>
		/// Loads the index locations first so that CreateXml can write them. It then saves both
		/// index blocks and writes the XML block, keeping the offset SaveXmlBlock returns as
		/// _dataOffset.
		/// </summary>
		public override void Save()
		{
			if (!_extendedDataCached)
				LoadExtendedData();
			ushort minimumVersion = GetMinimumVersion(false);
			_project.ForceMinimumVersion(minimumVersion);
			_project.ReactToSave();

			_storedInXml = true;
			XmlDocument xmlDoc = this.CreateXml(true);
			_dataOffset = _project.SaveXmlBlock(xmlDoc, _dataOffset, _key);

			_dirty = false;
			_project.SaveTOC();
		}

		/// <summary>
		/// Writes the key, then the XML, then the metadata; CreateXml(false) records index offsets
		/// without saving the index blocks.
		/// </summary>
		public override void SaveRecoveryInformation(BinaryWriter bw)
		{
			bw.Write(this.Key);
			XmlDocument xmlDoc = this.CreateXml(false);
			bw.Write(xmlDoc.OuterXml);
			this._metadata.WriteState(bw);
		}

		/// <summary>
		/// Reads only the XML and the metadata, so the caller must already have consumed the key
		/// that SaveRecoveryInformation writes first. Afterwards the member counts as loaded and is
		/// marked dirty.
		/// </summary>
		public override void Recover(BinaryReader br)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(br.ReadString());
			this.InitFromXml(xmlDoc);
			this._metadata.ReadState(br);
			this._extendedDataCached = true;
			this._dirty = true;
		}

		public override void Revert() {}

		public override IMemento CreateMemento()
		{
			throw new NotSupportedException();
		}

		public override void RestoreState(IMemento memento)
		{
			throw new NotSupportedException();
		}

		public override long GetBaseOffset(
			int blockCode
			)
		{
			throw new NotSupportedException();
		}

		public override void FireChangeEvents(
			Hashtable changes,
			bool onlyActiveUser
			)
		{
		}

		/// <summary>
		/// Returns at once once a first call has disposed the member. The XML is loaded first so
		/// both indices are known and destroyed before the data block is released and the offset
		/// set to -1.
		/// </summary>
		internal override void DeleteData(
			bool clearUndoStack
			)
		{
			if (_disposed)
				return;
			if (!_extendedDataCached)
				LoadExtendedData();

			_project.ClearMetadata(_key);
			if (_ipV4Index != null)
				_ipV4Index.Destroy();
			if (_ipV6Index != null)
				_ipV6Index.Destroy();
			if (clearUndoStack)
				ClearUndoStack();
			_project.DeallocateBlock(_dataOffset);
			_dataOffset = -1;
			_extendedDataCached = false;
			base.Dispose(clearUndoStack);
			_disposed = true;
		}

		// Private Methods

		private IPGeocoder(Project p, string name, string key)
			: base(p, key, name, null, -1)
		{
		}

		/// <summary>
		/// Checks the flag again inside the lock so that concurrent callers load the XML only once.
		/// </summary>
		private void LoadExtendedData()
		{
			ThreadSync.Enter(this);
			try
			{
				if (_extendedDataCached)
					return;
				XmlDocument xmlDoc = _project.LoadXmlBlock(_dataOffset, _key);
				InitFromXml(xmlDoc);
				_extendedDataCached = true;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}

		/// <summary>
		/// Each dataBlock whose type is ipV4Index or ipV6Index reopens that index at its hex
		/// offset. Other types, or a missing type attribute, are ignored.
		/// </summary>
		private void InitFromXml(XmlDocument xmlDoc)
		{
			XmlElement xmlTop = (XmlElement)xmlDoc.SelectSingleNode("/ipGeocoder");
			foreach (XmlElement xmlItem in xmlTop.SelectNodes("dataBlock"))
			{
				switch (XmlTools.GetStringAttribute(xmlItem, "type", ""))
				{
					case "ipV4Index":
						this._ipV4Index = new UintToLongIndex(
							this,
							XmlTools.HexToOffset(xmlItem.GetAttribute("offset")),
							BLOCKCODE_IPV4INDEX
							);
						break;
					case "ipV6Index":
						this._ipV6Index = new IPv6ToLongIndex(
							this,
							XmlTools.HexToOffset(xmlItem.GetAttribute("offset")),
							BLOCKCODE_IPV6INDEX
							);
						break;
				}
			}
		}

		/// <summary>
		/// With saveBlocks true, both index blocks are saved before their offsets are recorded; the
		/// recovery path passes false and records the offsets only.
		/// </summary>
		private XmlDocument CreateXml(bool saveBlocks)
		{
			if (saveBlocks)
			{
				if (_ipV4Index != null)
					this._project.Save(this._ipV4Index.DataOffset, this._key);
				if (_ipV6Index != null)
					this._project.Save(this._ipV6Index.DataOffset, this._key);
			}

			XmlDocument xmlDoc = new XmlDocument();
			XmlElement xmlTop = xmlDoc.CreateElement("ipGeocoder");
			xmlDoc.AppendChild(xmlTop);
			if (_ipV4Index != null)
				xmlTop.AppendChild(
					XmlTools.CreateDataBlockElement(
					xmlDoc,
					"ipV4Index",
					_ipV4Index.DataOffset
					)
					);		
			if (_ipV6Index != null)
				xmlTop.AppendChild(
					XmlTools.CreateDataBlockElement(
					xmlDoc,
					"ipV6Index",
					_ipV6Index.DataOffset
					)
					);
			return xmlDoc;
		}

		/// <summary>
		/// Copies the ranges into a list and sorts it with IPRange.Compare; Create depends on this
		/// order so that each key follows its predecessor.
		/// </summary>
		private static List<IPRange> SortIPRanges(IEnumerable<IPRange> ipData)
		{
			List<IPRange> sortedRanges = new List<IPRange>();
			foreach (IPRange range in ipData)
			{
				sortedRanges.Add(range);
			}
			sortedRanges.Sort(IPRange.Compare);
			return sortedRanges;
		}

		/// <summary>
		/// The copy keeps this geocoder's name and key, gets duplicated indices, is added to
		/// newProject and is saved there at once.
		/// </summary>
		internal void DuplicateTo(Project newProject)
		{
			Transaction tDebug = StartAndGetTransaction(null);
			try
			{
				ReadLock(tDebug);
				if (!_extendedDataCached)
					LoadExtendedData();
				newProject.ForceMinimumVersion(GetMinimumVersion(false));
				IPGeocoder dupGeocoder = new IPGeocoder(newProject, _name, _key);
				if (this._ipV4Index != null)
					dupGeocoder._ipV4Index = this._ipV4Index.DuplicateTo(dupGeocoder);
				else
					dupGeocoder._ipV4Index = null;
				if (this._ipV6Index != null)
					dupGeocoder._ipV6Index = this._ipV6Index.DuplicateTo(dupGeocoder);
				else
					dupGeocoder._ipV6Index = null;
				newProject.AddMember(dupGeocoder);
				dupGeocoder._extendedDataCached = true;
				dupGeocoder.Save();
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

		protected override void FireUndoStackChanged() { }
	}
}
