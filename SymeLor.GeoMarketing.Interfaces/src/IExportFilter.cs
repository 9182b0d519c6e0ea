using System;
using System.IO;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Writes map layers or layers to a file or stream for one external format.
    /// </summary>
    public interface IExportFilter
    {
        /// <summary>
        /// The name "in the box"
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Export File filter, FileFilter extension: e.g. gif|GIF
        /// </summary>
        string FileFilter { get; }

        /// <summary>
        /// Tells whether the export filter knows how to export this layer or not
        /// </summary>
        /// <param name="mapLayer">The map layer to test</param>
        /// <returns>True if the filter can export this layer</returns>
        bool CanExport(IMapLayer mapLayer);

        /// <summary>
        /// Tells whether the export filter knows how to export this layer or not
        /// </summary>
        /// <param name="layer">The layer to test</param>
        /// <returns>True if the filter can export this layer</returns>
        bool CanExport(ILayer layer);

        /// <summary>
        /// Whether the filter can write owner hierarchies. This matters for withOwners.
        /// </summary>
        bool SupportsHierarchies { get; }

        /// <summary>
        /// Whether this filter is selected by default for its format.
        /// </summary>
        bool IsDefault { get; }

        /// <summary>
        /// If false, the stream overloads of Export should not be called.
        /// </summary>
        bool SupportsStreams { get; }

        /// <summary>
        /// Whether logicalName is used as the name inside the export.
        /// </summary>
        bool SupportsLogicalNames { get; }

        /// <summary>
        /// Export the MapLayer to the destination specified by filename
        /// </summary>
        /// <param name="mapLayer">The layer to export</param>
        /// <param name="filename">The destination file name</param>
        /// <param name="backend">A reference to the main backend</param>
        /// <param name="project">A reference to the layer's associated project</param>
        /// <param name="outerProgress">The outer progress for progress notifications</param>
        void Export(IMapLayer mapLayer, string filename, IBackend backend, IProject project, Progress outerProgress, string logicalName);

        /// <summary>
        /// Export the MapLayer to the destination specified by targetStream
        /// </summary>
        /// <param name="mapLayer">The layer to export</param>
        /// <param name="targetStream">The destination stream</param>
        /// <param name="backend">A reference to the main backend</param>
        /// <param name="project">A reference to the layer's associated project</param>
        /// <param name="outerProgress">The outer progress for progress notifications</param>
        void Export(IMapLayer mapLayer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, string logicalName);
        
        /// <summary>
        /// Export the Layer to the destination specified by filename
        /// </summary>
        /// <param name="layer">The layer to export</param>
        /// <param name="filename">The destination file name</param>
        /// <param name="backend">A reference to the main backend</param>
        /// <param name="project">A reference to the layer's associated project</param>
        /// <param name="outerProgress">The outer progress for progress notifications</param>
        void Export(ILayer layer, string filename, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName);

        /// <summary>
        /// Export the Layer to the destination specified by targetStream
        /// </summary>
        /// <param name="layer">The layer to export</param>
        /// <param name="targetStream">The destination stream</param>
        /// <param name="backend">A reference to the main backend</param>
        /// <param name="project">A reference to the layer's associated project</param>
        /// <param name="outerProgress">The outer progress for progress notifications</param>
        void Export(ILayer layer, Stream targetStream, IBackend backend, IProject project, Progress outerProgress, bool withOwners, string logicalName);
    }
}
