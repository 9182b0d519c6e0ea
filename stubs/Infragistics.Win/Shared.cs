// Stand-in for the Infragistics WinForms library (namespace Infragistics.Shared: the base of the
// suite's sub-objects and keyed collections, resource customizer), written from the program's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Infragistics.Shared
{
    /// <summary>Base of every settings object (appearances, tabs, tools): a tag and the resource hint.</summary>
    public class SubObjectBase
    {
        public object Tag { get; set; }
        public string ForceApplyResources { get; set; }
    }

    /// <summary>A sub-object that a collection finds by its key.</summary>
    public class KeyedSubObjectBase : SubObjectBase
    {
        public virtual string Key { get; set; }
    }

    /// <summary>A list of keyed sub-objects, found by index or by key (case-insensitive).</summary>
    public class KeyedSubObjectsCollectionBase : IEnumerable
    {
        protected readonly List<KeyedSubObjectBase> List = new List<KeyedSubObjectBase>();
        public int Count { get { return List.Count; } }
        public bool Exists(string key) { return IndexOf(key) >= 0; }
        public int IndexOf(string key)
        {
            if (key == null) return -1;
            for (int i = 0; i < List.Count; i++)
                if (string.Equals(List[i].Key, key, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        public int IndexOf(object item) { return List.IndexOf(item as KeyedSubObjectBase); }
        public bool Contains(object item) { return List.Contains(item as KeyedSubObjectBase); }
        protected KeyedSubObjectBase GetItem(string key)
        {
            int i = IndexOf(key);
            if (i < 0) throw new KeyNotFoundException("Key not found: " + key);
            return List[i];
        }
        public IEnumerator GetEnumerator() { return List.ToArray().GetEnumerator(); }
        protected IEnumerable<T> Typed<T>() { return List.ToArray().Cast<T>(); }
    }

    /// <summary>Walks a snapshot of a collection, typed.</summary>
    public class SubObjectEnumerator<T> : IEnumerator<T>
    {
        readonly T[] _items;
        int _index = -1;
        public SubObjectEnumerator(IEnumerable<T> items) { _items = items.ToArray(); }
        public T Current { get { return _items[_index]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++_index < _items.Length; }
        public void Reset() { _index = -1; }
        public void Dispose() { }
    }

    /// <summary>Replaces the texts a control of the suite shows (captions of its dialogs and menus).</summary>
    public class ResourceCustomizer
    {
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        public void SetCustomizedString(string name, string value) { _strings[name] = value; }
        public string GetCustomizedString(string name) { string s; return _strings.TryGetValue(name, out s) ? s : null; }
        public void ResetCustomizedString(string name) { _strings.Remove(name); }
        public void ResetAllCustomizedStrings() { _strings.Clear(); }
    }
}
