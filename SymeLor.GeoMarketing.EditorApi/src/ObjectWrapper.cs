namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// Stores objects for display in combo box.
    /// </summary>
    internal struct ObjectWrapper
    {
        /// <summary>
        /// Layout item index.
        /// </summary>
        public int Index;
        /// <summary>
        /// Layout item name.
        /// </summary>
        public string Name;
        /// <summary>
        /// Override.
        /// </summary>
        /// <returns>
        /// Layout name.
        /// </returns>
        public override string ToString()
        {
            // Combo boxes display an item through ToString, so Name is the text the user sees
            // while Index stays hidden.
            return Name;
        }
        /// <summary>
        /// Constructor for struct.
        /// </summary>
        /// <param name="idx">index</param>
        /// <param name="name">name</param>
        public ObjectWrapper(int idx, string name)
        {
            // A struct constructor must assign every field before it returns, so both Index and
            // Name are set here.
            Index = idx;
            Name = name;
        }
    }
}
