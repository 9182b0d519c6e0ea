using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Represents a binary resource file stored within the project stream itself. 
    /// </summary>
    public interface IEmbeddedResource : IProjectMember
    {
        /// <summary>
        /// Gets the resource file stream. Do not store this object, always fetch it from the backend object
        /// when required.
        /// </summary>
        Stream ResourceStream { get; }

        /// <summary>
        /// Content hash and size in bytes. Compare hashes rather than streams.
        /// </summary>
        byte[] Hash { get; }

        int Size { get; }
    }
}
