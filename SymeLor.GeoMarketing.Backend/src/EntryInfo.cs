namespace SymeLor.GeoMarketing.Backend
{
	// Used as a temporary object for tree structure
	class EntryInfo
	{
		/// <summary>
		/// Plain mutable fields, so a holder shared between tree-building steps sees every change
		/// made by the others.
		/// </summary>
		public int Key;
		public int Level;
		public int LineNumber;

		public EntryInfo(int key, int level, int lineNumber)
		{
			Key = key;
			Level = level;
			LineNumber = lineNumber;
		}

		/// <summary>
		/// Returns a separate holder, so later changes to the copy's fields leave this entry
		/// untouched.
		/// </summary>
		public EntryInfo Clone()
		{
			return new EntryInfo(Key, Level,LineNumber); 
		}
	}
}
