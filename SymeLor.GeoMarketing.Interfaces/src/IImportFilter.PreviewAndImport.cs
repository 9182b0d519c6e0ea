using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Shared;
using System.IO;

namespace SymeLor.GeoMarketing.Interfaces
{
    /// <summary>
    /// Each import filter handles one file format and is chosen through Name, FileFilter and
    /// CanImport.
    /// </summary>
    public interface IImportFilter
    {
        /// <summary>
        /// gets an identifier for the format this class handles
        /// </summary>
        string Name
        {
            // Identifies the format this filter handles.
            get;
        }

        /// <summary>
        /// gets a file dialog filter string for the format this class handles
        /// </summary>
        string FileFilter
        {
            // Used in file dialogs, so it must follow the dialog filter syntax.
            get;
        }

        /// <summary>
        /// whether Import(Stream) works.
        /// </summary>
        bool SupportsStreams
        {
            // Callers should check this before calling the Stream overloads of CanImport and
            // Import.
            get;
        }

		/// <summary>
		/// checks if a certain file name is handlable
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>true if the file can be imported</returns>
		bool CanImport(string filename);

		/// <summary>
		/// checks if a certain data stream is handlable
		/// </summary>
		/// <param name="sourceStream">data stream</param>
		/// <returns>true if the stream can be imported</returns>
		bool CanImport(Stream sourceStream);

		/// <summary>
		/// Returns the layer type to be expected when importing this file.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>expected layer type</returns>
		LayerType PreviewType(string filename);

		/// <summary>
		/// Returns whether the file needs zone building when it is imported.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>true if the imported data is segmented</returns>
		bool PreviewSegmented(string filename);

		/// <summary>
		/// Returns the layer name that is suggested on import.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>suggested layer name</returns>
		string GetName(string filename);

		/// <summary>
		/// Returns file meta information.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>metadata keys and values</returns>
		IDictionary<string, string> GetMetadataPreview(string filename);

		/// <summary>
		/// Returns if a file is valid for import or is incompletely exported.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>true if the file is incomplete</returns>
		bool IsIncomplete(string filename);

		/// <summary>
		/// Returns a bouning box of the file data.
		/// </summary>
		/// <param name="filename">file name</param>
		/// <returns>bounding box of the file data</returns>
		BoundingBox GetBoundingBox(string filename);

		/// <summary>
		/// Imports a file into the project and places the resulting layers in it.
		/// Returns an ILayer array containing the created layers.
		/// </summary>
		/// <param name="backend">backend receiving the data</param>
		/// <param name="project">target project</param>
		/// <param name="filename">file name to import</param>
		/// <param name="outerProgress">progress reporting</param>
		/// <param name="targetFolder">folder receiving the layers</param>
		/// <returns>created layers</returns>
		ILayer[] Import(IBackend backend, IProject project, string filename, Progress outerProgress, IProjectFolder targetFolder);

		/// <summary>
		/// Imports a data stream into the project and places the resulting layers in it.
		/// Returns an ILayer array containing the created layers.
		/// </summary>
		/// <param name="backend">backend receiving the data</param>
		/// <param name="project">target project</param>
		/// <param name="sourceStream">data stream to import</param>
		/// <param name="outerProgress">progress reporting</param>
		/// <param name="targetFolder">folder receiving the layers</param>
		/// <returns>created layers</returns>
		ILayer[] Import(IBackend backend, IProject project, Stream sourceStream, Progress outerProgress, IProjectFolder targetFolder);

		/// <summary>
		/// gets the list of files that might be referenced by the main file but is not referenced explicitely
		/// e.g. when importing a definition file of a data source, you need to create an IImportGeoDataSource pointing to the designated data file.
		/// this function finds these data files.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		string[] GetTouchedFiles(string filename);
    }
}
