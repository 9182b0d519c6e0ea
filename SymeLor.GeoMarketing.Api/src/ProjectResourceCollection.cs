using System;
using System.Collections;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// Collection of ProjectResource objects.
	/// </summary>
	public class ProjectResourceCollection : IEnumerable
	{
		/// <summary>
		/// This is an untyped list. Every read casts to ProjectResource, so adding another type
		/// would make lookups throw.
		/// </summary>
		private ArrayList _list;
		private Project _Project;

		/// <summary>
		/// Returns a ProjectResourceEnumerator
		/// </summary>
		/// <returns>Returns a ProjectResourceEnumerator</returns>
		public IEnumerator GetEnumerator()
		{
			// The enumerator reads by index through Get on each step. It has no version check, so
			// changes during enumeration are not detected.
			return new ProjectResourceEnumerator(this);
		}

		/// <summary>
		/// Gets the number of ProjectResource objects in this collection.
		/// </summary>
		public int Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// Determines if a resource exists
		/// </summary>
		/// <param name="Key">Resource key</param>
		/// <returns>True if the resource exists</returns>
		public bool Exist(string Key)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				// Lookup by Key is linear and returns the first match. Duplicate keys are not
				// prevented by Add.
				if (((ProjectResource)_list[i]).Key == Key)
				{
					return true;
				}
			}
			return false;
		}
		internal ProjectResourceCollection(Project p)
		{
			_list = new ArrayList();
			_Project = p;
		}

		/// <summary>
		/// This matches on LocalKey, a separate identifier from Key.
		/// </summary>
		internal bool ExistLocal(string key)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (((ProjectResource)_list[i]).LocalKey == key)
				{
					return true;
				}
			}
			return false;
		}

		internal ProjectResource Get(int inx)
		{
			// Out-of-range indexes throw the application's IndexOutOfRange exception rather than
			// the ArgumentOutOfRangeException that ArrayList would throw.
			if (inx < 0 || inx >= _list.Count)
			{
				throw new RegioApplicationException(ExceptionReason.IndexOutOfRange);
			}
			return (ProjectResource)_list[inx];
		}

		internal ProjectResource Get(string Key)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (((ProjectResource)_list[i]).Key == Key)
				{
					return ((ProjectResource)_list[i]);
				}
			}
			// A missing key returns null. The string indexers of the subclasses pass this null
			// through.
			return null;
		}

		internal ProjectResource GetLocal(string Key)
		{
			for (int i = 0; i < _list.Count; i++)
			{
				if (((ProjectResource)_list[i]).LocalKey == Key)
				{
					return ((ProjectResource)_list[i]);
				}
			}
			return null;
		}

		internal void Add(ProjectResource S)
		{
			_list.Add(S);
		}

		internal void Remove(ProjectResource S)
		{
			_list.Remove(S);
		}

		internal void Clear()
		{
			_list.Clear();
		}

		internal class ProjectResourceEnumerator : IEnumerator
		{
			private int _Current;
			private ProjectResourceCollection _Collection;

			public ProjectResourceEnumerator(ProjectResourceCollection col)
			{
				_Collection = col;
				_Current = -1;
			}

			public bool MoveNext()
			{
				_Current++;
				// MoveNext compares against the live Count. Removing items while enumerating
				// shortens the run, and adding items lengthens it.
				return (_Current < _Collection.Count);
			}

			public object Current
			{
				get
				{
					// Reading Current before MoveNext, or after the end, throws through Get.
					return _Collection.Get(_Current);
				}
			}

			public void Reset()
			{
				_Current = -1;
			}
		}
	}

	/// <summary>
	/// Collection of Layout objects.
	/// </summary>
	public class LayoutCollection : ProjectResourceCollection, IEnumerable<Layout>
	{
		internal LayoutCollection(Project p)
			: base(p)
		{
		}

		/// <summary>
		/// Enumerates the layouts typed, so a foreach over the collection gets Layout items.
		/// </summary>
		public new IEnumerator<Layout> GetEnumerator()
		{
			IEnumerator e = base.GetEnumerator();
			while (e.MoveNext())
				yield return (Layout)e.Current;
		}

		/// <summary>
		/// Gets a Layout based on an index
		/// </summary>
		/// <param name="inx">Layout index</param>
		/// <returns>Layout</returns>
		public Layout this[int inx]
		{
			get
			{
				// The cast throws if this position holds a resource that is not a Layout.
				return (Layout)base.Get(inx);
			}
		}

		/// <summary>
		/// Gets en search for a Layout based on the layout key.
		/// </summary>
		/// <param name="Key">Layout key</param>
		/// <returns>Layout</returns>
		public Layout this[string Key]
		{
			get
			{
				return (Layout)base.Get(Key);
			}
		}
	}

	/// <summary>
	/// Collection of Layer objects.
	/// </summary>
	public class LayerCollection : ProjectResourceCollection
	{
		internal LayerCollection(Project p)
			: base(p)
		{
		}

		/// <summary>
		/// Gets a Layer based on an index
		/// </summary>
		public Layer this[int inx]
		{
			get
			{
				return (Layer)base.Get(inx);
			}
		}

		/// <summary>
		/// Gets a Layer based on a key
		/// </summary>
		/// <param name="Key"></param>
		/// <returns></returns>
		public Layer this[string Key]
		{
			get
			{
				return (Layer)base.Get(Key);
			}
		}
	}
}
