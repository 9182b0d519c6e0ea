#region Using Directives


#endregion

namespace SymeLor.GeoMarketing.Shared
{
    /// <summary>
    /// Represents the case when a disk (either local or a network share) is full.
    /// </summary>
    public class DiskFullException : System.IO.IOException
    {
        /// <summary>
        /// The message is a fixed text, the same for every instance.
        /// </summary>
        public DiskFullException()
			: base("Err_DiskFull")
		{
		}
    }
}
