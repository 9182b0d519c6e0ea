using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Reads projects or layers from an external format.
    /// </summary>
    public interface IImportFilter
    {

        /// <summary>
        /// The name "in the box"
        /// </summary>
        string Name { get; }

        /// <summary>
        /// File dialog filter for this format.
        /// </summary>
        string FileFilter { get; }

        /// <summary>
        /// Checks whether the stream is in this filter's format.
        /// </summary>
        bool CanImport(Stream stream);

        /// <summary>
        /// Used for test imports
        /// </summary>
        bool CanExport(ILayer layer);

        /// <summary>
        /// Imports a whole project.
        /// </summary>
        IProject Import(Stream inStream, string name, Guid id, Guid layoutTemplateID, IBackend backend, string sourceFilePath, object currentObject);

        /// <summary>
        /// Imports the requested layer
        /// </summary>
        /// <returns>The new Layer instance</returns>
        ILayer ImportLayer(Stream inStream, IProject project, string name, Guid id, string aliasFieldKey, string sourceFilePath, IBackend backend, Progress outerProgress, string[] attributeLabels, string[] attributeColumns, bool useRefLayerGeom, out LayerType recommendedToCreate);

        /// <summary>
        /// Used for test imports. Returns all layers available in the given file since this filter supports multiple layers (*.mif, *.tab...).
        /// </summary>
        /// <param name="counts">The count of samples in each layer</param>
        ILayer[] EnumLayers(Stream inStream, string sourceFilePath, IProject project, IBackend backend, out int[] counts);

        /// <summary>
        /// MIME types this filter handles, each mapped to a type.
        /// </summary>
        Dictionary<string, Type> MimeTypes { get;  }
    }
}
