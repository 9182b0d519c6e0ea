using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	/// <summary>
	/// The key/value metadata of a project, a project member or a column. Every change through the
	/// dictionary interface runs inside a metadata access of the owner (a transaction with undo
	/// and the MetadataChanged events); SetInternal, RestoreState and ReadState change the
	/// contents without one. Translations of a value are stored under "key_languageCode".
	/// </summary>
	public class MetadataDictionary : IMetadataDictionary
	{
		private readonly IMetadataOwner _owner;
		private readonly Dictionary<string, string> _items = new Dictionary<string, string>();

		public MetadataDictionary(IMetadataOwner owner)
		{
			_owner = owner;
		}

		#region reading
		public string this[string key]
		{
			get
			{
				lock (_items)
					return _items[key];
			}
			set
			{
				Change(key, delegate { _items[key] = value; });
			}
		}

		public bool Empty
		{
			get
			{
				lock (_items)
					return _items.Count == 0;
			}
		}

		public int Count
		{
			get
			{
				lock (_items)
					return _items.Count;
			}
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public ICollection<string> Keys
		{
			get
			{
				lock (_items)
					return new List<string>(_items.Keys);
			}
		}

		public ICollection<string> Values
		{
			get
			{
				lock (_items)
					return new List<string>(_items.Values);
			}
		}

		public bool ContainsKey(string key)
		{
			lock (_items)
				return _items.ContainsKey(key);
		}

		public bool TryGetValue(string key, out string value)
		{
			lock (_items)
				return _items.TryGetValue(key, out value);
		}

		public bool Contains(KeyValuePair<string, string> item)
		{
			lock (_items)
				return ((ICollection<KeyValuePair<string, string>>)_items).Contains(item);
		}

		public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
		{
			GetSnapshot().CopyTo(array, arrayIndex);
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return ((IEnumerable<KeyValuePair<string, string>>)GetSnapshot()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

		#region changing
		public void Add(string key, string value)
		{
			Change(key, delegate { _items.Add(key, value); });
		}

		public void Add(KeyValuePair<string, string> item)
		{
			Add(item.Key, item.Value);
		}

		public bool Remove(string key)
		{
			if (!ContainsKey(key))
				return false;
			Change(key, delegate { _items.Remove(key); });
			return true;
		}

		public bool Remove(KeyValuePair<string, string> item)
		{
			if (!Contains(item))
				return false;
			return Remove(item.Key);
		}

		public void Clear()
		{
			if (Empty)
				return;
			Change(null, delegate { _items.Clear(); });
		}

		/// <summary>
		/// Sets a value without a metadata access (while the owner is built or copied).
		/// </summary>
		internal void SetInternal(string key, string value)
		{
			lock (_items)
				_items[key] = value;
		}

		private void Change(string key, Action change)
		{
			if (_owner != null)
				_owner.BeginMetadataAccess(key, true);
			try
			{
				lock (_items)
					change();
			}
			catch
			{
				if (_owner != null)
					_owner.CancelMetadataAccess(key, true);
				throw;
			}
			if (_owner != null)
				_owner.EndMetadataAccess(key, true);
		}
		#endregion

		#region translations
		/// <summary>
		/// The value stored for the language (under "key_languageCode"), or defaultValue.
		/// </summary>
		internal string GetTranslation(string key, string languageCode, string defaultValue)
		{
			string value;
			lock (_items)
			{
				if (!String.IsNullOrEmpty(languageCode) && _items.TryGetValue(key + "_" + languageCode, out value))
					return value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Makes the translation for the language the current value of the key, if there is one.
		/// </summary>
		internal void UpdateTranslation(string key, string languageCode)
		{
			string value;
			lock (_items)
			{
				if (!String.IsNullOrEmpty(languageCode) && _items.TryGetValue(key + "_" + languageCode, out value))
					_items[key] = value;
			}
		}
		#endregion

		#region state
		public KeyValuePair<string, string>[] GetSnapshot()
		{
			lock (_items)
			{
				KeyValuePair<string, string>[] result = new KeyValuePair<string, string>[_items.Count];
				((ICollection<KeyValuePair<string, string>>)_items).CopyTo(result, 0);
				return result;
			}
		}

		public void RestoreState(KeyValuePair<string, string>[] snapshot)
		{
			lock (_items)
			{
				_items.Clear();
				if (snapshot != null)
				{
					foreach (KeyValuePair<string, string> item in snapshot)
						_items[item.Key] = item.Value;
				}
			}
		}

		/// <summary>
		/// Reads the count and the key/value pairs that WriteState wrote.
		/// </summary>
		public void ReadState(BinaryReader src)
		{
			lock (_items)
			{
				_items.Clear();
				ReadState(src, _items);
			}
		}

		/// <summary>
		/// Reads the count and the key/value pairs that WriteState wrote into items.
		/// </summary>
		public static void ReadState(BinaryReader src, IDictionary<string, string> items)
		{
			int count = src.ReadInt32();
			if (count < 0)
				throw new InvalidDataException();
			for (int i = 0; i < count; i++)
			{
				string key = ReadString(src);
				items[key] = ReadString(src);
			}
		}

		/// <summary>
		/// The strings are an Int32 byte length and the UTF-8 bytes, as the layer file's META
		/// section is read (the native import filter).
		/// </summary>
		private static string ReadString(BinaryReader src)
		{
			return Encoding.UTF8.GetString(src.ReadBytes(src.ReadInt32()));
		}

		private static void WriteString(BinaryWriter dst, string s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			dst.Write(bytes.Length);
			dst.Write(bytes);
		}

		public void WriteState(BinaryWriter dst)
		{
			KeyValuePair<string, string>[] items = GetSnapshot();
			dst.Write(items.Length);
			foreach (KeyValuePair<string, string> item in items)
			{
				WriteString(dst, item.Key);
				WriteString(dst, item.Value ?? String.Empty);
			}
		}

		public int GetStateSize()
		{
			int size = 4;
			foreach (KeyValuePair<string, string> item in GetSnapshot())
				size += StringSize(item.Key) + StringSize(item.Value ?? String.Empty);
			return size;
		}

		/// <summary>
		/// Bytes WriteString writes: the Int32 length and the UTF-8 bytes.
		/// </summary>
		private static int StringSize(string s)
		{
			return 4 + Encoding.UTF8.GetByteCount(s);
		}
		#endregion
	}
}
