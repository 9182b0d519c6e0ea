namespace SymeLor.GeoMarketing.Shared.Huff
{
    /// <summary>
    /// Which locations a Huff result shows: all, only the selected ones (Selection) or the one
    /// with the key ChosenLocation (-1 for none); ColorPerLocation gives each its own colour.
    /// </summary>
    [System.Serializable]
    public class RepresentationType
    {
        public bool Selection;
        public bool ColorPerLocation;
        public int ChosenLocation = -1;
        public string Name;
    }
}
