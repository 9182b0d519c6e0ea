using System;
using System.Collections;

namespace SymeLor.GeoMarketing.Gui.DynamicWizard
{
	/// <summary>
	/// Strongly typed dictionaries make your code more understandable and maintainable.
	/// </summary>
	internal class WizardStepDictionary : IDictionary, ICloneable 
	{
		#region fields

		/// <summary>
		/// The strongly typed type
		/// </summary>
		protected Hashtable innerHash;

		#endregion fields

		#region constructors

    	/// <summary>
		/// Initializes a new instance of the WizardStepDictionary class.
		/// </summary>
		public WizardStepDictionary() 
		{
			// The Hashtable compares string keys with their default ordinal, case-sensitive
			// equality, so "Step1" and "step1" are distinct steps.
			this.innerHash = new Hashtable();
		}
		
		/// <summary>
		/// Initializes a new instance of the WizardStepDictionary class.
		/// </summary>
		/// <param name="original">A strongly typed dictionary from which the initial values are copied.</param>
		public WizardStepDictionary(WizardStepDictionary original) 
		{
			// Copies the entries, not the steps: both dictionaries then share the same BaseStep
			// instances.
			this.innerHash = new Hashtable(original.innerHash);
		}

		/// <summary>
		/// Initializes a new instance of the WizardStepDictionary class.
		/// </summary>
		/// <param name="dictionary">An untyped IDictionary from which the initial values are copied.</param>
		public WizardStepDictionary(IDictionary dictionary)
		{
			this.innerHash = new Hashtable(dictionary);
		}
		
		/// <summary>
		/// Initializes a new instance of the WizardStepDictionary class that is empty and has the given
		/// initial capacity.
		/// </summary>
		/// <param name="capacity">The approximate number of elements that the WizardStepDictionary can store initially.
		/// The capacity grows automatically as entries are added.</param>
		public WizardStepDictionary(int capacity) 
		{
			this.innerHash = new Hashtable(capacity);
		}
	
		#endregion constructors

		#region properties

		/// <summary>
		/// Gets a value indicating whether the IDictionary is read-only.
		/// </summary>
		/// <returns>true if the WizardStepDictionary is read-only; otherwise, false.</returns>
		public bool IsReadOnly 
		{
			get {return innerHash.IsReadOnly;}
		}

		/// <summary>
		/// Indexer to get items within this collection using array index syntax
		/// </summary>
		/// <param name="key">The key for the entry within the hashtable</param>
		/// <returns>The object with the given key from the underlying hashtable</returns>
		public BaseStep this[string key] 
		{
			// A missing key yields null rather than an exception, because Hashtable returns null
			// for absent keys.
			get {return (BaseStep)innerHash[key];}
			// Assigning through the indexer replaces an existing step silently; use Add to reject
			// duplicate keys.
			set {innerHash[key] = value;}
		}

		object IDictionary.this[object key]
		{
			get {return this[(string)key];}
			// A non-BaseStep value throws InvalidCastException here before anything is stored.
			set {this[(string)key] = (BaseStep)value;}
		}

		/// <summary>
		/// Gets an ICollection containing the values of the WizardStepDictionary.
		/// </summary>
		public ICollection Values 
		{
			get {return innerHash.Values;}
		}
			
		/// <summary>
		/// Gets an ICollection containing the keys of the WizardStepDictionary.
		/// </summary>
		public ICollection Keys
		{
			get {return innerHash.Keys;}
		}

		/// <summary>
		/// Gets a value indicating whether the WizardStepDictionary has a fixed size.
		/// </summary>
		public bool IsFixedSize 
		{
			get {return innerHash.IsFixedSize;}
		}
		
		/// <summary>
		/// Gets a value indicating whether access to the WizardStepDictionary is synchronized (thread-safe).
		/// </summary>
		public bool IsSynchronized
		{
			get {return innerHash.IsSynchronized;}
		}

		/// <summary>
		/// Gets the number of key/value pairs contained in the WizardStepDictionary.
		/// </summary>
		public int Count
		{
			get {return innerHash.Count;}
		}
			
		/// <summary>
		/// Gets an object that can be used to synchronize access to the WizardStepDictionary.
		/// </summary>
		public object SyncRoot 
		{
			get {return innerHash.SyncRoot;}
		}

		#endregion properties

		#region methods

        #region public-methods

		/// <summary>
		/// Copies a wizardstepdictionary from a given index on
		/// </summary>
		/// <param name="wsc"></param>
		/// <param name="index"></param>
		public void CopyTo(WizardStepDictionary wsc, int index) 
		{
			// Keys and Values of the same unmodified Hashtable enumerate in matching order, which
			// is what pairs each key with its step below.
			IEnumerator ienumKeys = this.Keys.GetEnumerator();
			IEnumerator ienumValues = this.Values.GetEnumerator();
			
			int count = Count;

			// move the IEnumerators to the appropriate position
			for (int i=0; i<index; i++) 
			{
				ienumKeys.MoveNext();
				ienumValues.MoveNext();
			}
			
			// Entries before index are skipped, so copying from index 2 of 5 entries adds the last
			// 3 in hash order; Add throws if the target already holds one of those keys.
			for (int i=index; i<count; i++) 
			{
				ienumKeys.MoveNext();
				ienumValues.MoveNext();
				wsc.Add(ienumKeys.Current as string, ienumValues.Current as BaseStep);
			}
		}
		
		/// <summary>
		/// Creates a shallow copy of the WizardStepDictionary.
		/// </summary>
		public WizardStepDictionary Clone() 
		{
			WizardStepDictionary sc = new WizardStepDictionary();
			// Shallow copy: the new dictionary has its own table but the same BaseStep objects.
			sc.innerHash = (Hashtable)this.innerHash.Clone();
			return sc;
		}
		
		object ICloneable.Clone() 
		{
			return Clone();
		}

		/// <summary>
		/// Determines whether the WizardStepDictionary contains a specific key.
		/// </summary>
		/// <param name="key">The key to locate in the WizardStepDictionary.</param>
		/// <returns>true if the WizardStepDictionary contains an element with the specified key; otherwise, false.</returns>
		public bool Contains(string key) 
		{
			return innerHash.Contains (key);
		}

		bool IDictionary.Contains(object key)
		{
			return Contains((string)key);
		}

		/// <summary>
		/// Determines whether the WizardStepDictionary contains a specific key.
		/// </summary>
		/// <param name="key">The key to locate in the WizardStepDictionary.</param>
		/// <returns>true if the WizardStepDictionary contains an element with the specified key; otherwise, false.</returns>
		public bool ContainsKey(string key) 
		{
			return innerHash.ContainsKey(key);
		}
		
		/// <summary>
		/// Determines whether the WizardStepDictionary contains a specific value.
		/// </summary>
		/// <param name="value">The value to locate in the WizardStepDictionary.</param>
		/// <returns>true if the WizardStepDictionary contains an element with the specified value; otherwise, false.</returns>
		public bool ContainsValue(BaseStep value) 
		{
			return innerHash.ContainsValue (value);
		}
		
		public void CopyTo(Array array, int index) 
		{
			innerHash.CopyTo(array, index);
		}

		/// <summary>
		/// Returns a synchronized (thread-safe) wrapper for the WizardStepDictionary.
		/// </summary>
		public WizardStepDictionary Synchronized() 
		{
			WizardStepDictionary sc = new WizardStepDictionary();
			// Only access through the returned instance is synchronized; this instance still uses
			// the unwrapped table.
			sc.innerHash = Hashtable.Synchronized(this.innerHash);
			return sc;
		}

		/// <summary>
		/// Returns an enumerator that iterates through the WizardStepDictionary.
		/// </summary>
		public WizardStepDictionaryEnumerator GetEnumerator()
		{
			return new WizardStepDictionaryEnumerator (this);
		}

		IDictionaryEnumerator IDictionary.GetEnumerator() 
		{
			return new WizardStepDictionaryEnumerator (this);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Removes the element with the specified key from the WizardStepDictionary.
		/// </summary>
		/// <param name="key">The key of the element to remove.</param>
		public void Remove(string key) 
		{
			innerHash.Remove (key);
		}

		void IDictionary.Remove(object key) 
		{
			Remove((string)key);
		}

		///<summary>Adds an element with the specified key and value into the WizardStepDictionary.</summary>
		/// <param name="key">The key of the element to add.</param>
		/// <param name="value">The value of the element to add.</param>
		public void Add(string key, BaseStep value) 
		{
			innerHash.Add(key, value);
		}
		
		void IDictionary.Add(object key, object value) 
		{
			Add((string)key, (BaseStep)value);
		}

		///<summary>Removes all elements from the WizardStepDictionary.</summary>
		public void Clear() 
		{
			innerHash.Clear();
		}
        #endregion public-methods

        #region internal-methods

		internal BaseStep[] GetAllSteps()
		{
			BaseStep[] bsarray = new BaseStep[innerHash.Count];
			// The array order follows hash order, not the order the steps were added.
			innerHash.Values.CopyTo(bsarray, 0);
			return bsarray;
		}

		internal string GetKey(BaseStep step)
		{
			// Returns null when the step is absent; otherwise the first key found that maps to
			// this exact instance, compared by reference.
			if(innerHash.ContainsValue(step)) 
			{
				foreach(string key in innerHash.Keys) 
				{
					if(innerHash[key] == step)
						return key;
				}
			}
			return null;
		}

		#endregion internal-methods

        #endregion methods

		#region nested-types

		/// <summary>
		/// Wraps the Hashtable enumerator so Key and Value come back as string and BaseStep.
		/// </summary>
		internal class WizardStepDictionaryEnumerator : IDictionaryEnumerator 
		{
            #region fields

			private IDictionaryEnumerator innerEnumerator;
    
			#endregion fields

            #region constructors

			internal WizardStepDictionaryEnumerator(WizardStepDictionary enumerable) 
			{
				this.innerEnumerator = enumerable.innerHash.GetEnumerator();
			}
	
			#endregion constructors

            #region properties

			public string Key 
			{
				get {return (string) innerEnumerator.Key;}
			}

			object IDictionaryEnumerator.Key 
			{
				get {return this.Key;}
			}

			public BaseStep Value 
			{
				get {return (BaseStep) innerEnumerator.Value;}
			}

			object IDictionaryEnumerator.Value 
			{
				get {return this.Value;}
			}

			public DictionaryEntry Entry 
			{
				get {return innerEnumerator.Entry;}
			}

			public DictionaryEntry Current 
			{
				get {return this.Entry;}
			}

			object IEnumerator.Current 
			{
				// Returns the boxed DictionaryEntry of the inner enumerator, the same data as
				// Entry.
				get {return innerEnumerator.Current;}
			}

			#endregion properties

            #region methods

			public void Reset() 
			{
				innerEnumerator.Reset();
			}

			public bool MoveNext() 
			{
				return innerEnumerator.MoveNext();
			}

			#endregion methods
		}

		#endregion nested-types
	}
}
