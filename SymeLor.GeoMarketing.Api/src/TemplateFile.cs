using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    using System.Drawing;

	/// <summary>
	/// Represents a job file resource that serves as a template for creating a layout 
	/// </summary>
	public class TemplateFile
	{
        /// <summary>
        /// This is a read-only wrapper that passes every member through to the interface instance
        /// it was given.
        /// </summary>
        private SymeLor.GeoMarketing.Interfaces.ITemplateFile _Origin;

        internal TemplateFile(SymeLor.GeoMarketing.Interfaces.ITemplateFile origin)
        {
            _Origin = origin;
        }

        internal SymeLor.GeoMarketing.Interfaces.ITemplateFile Origin
        {
            get { return _Origin; }
        }

        /// <summary>
        /// Gets a small preview image of the template file
        /// </summary>
        public Image PreviewImage
        {
            get { return _Origin.PreviewImage; }
        }

        /// <summary>
        /// Gets the name of the template file
        /// </summary>
        public string FileName
        {
            get { return _Origin.FileName; }
        }

        /// <summary>
        /// Gets the complet path of the template file
        /// </summary>
        public string FullFileName
        {
            get { return _Origin.FullFileName; }
        }

        /// <summary>
        /// Gets the type of the preview map
        /// </summary>
        public LayerType PreviewType
        {
            // The interface's preview type is converted to the API's LayerType enum.
            get { return ApiTools.ToApi(_Origin.PreviewType); }
        }

        /// <summary>
        /// Gets a value identifying if the object that will be created from the template will be a Map instance with more than one part
        /// </summary>
        public bool PreviewSegmented
        {
            get { return _Origin.PreviewSegmented; }
        }

        /// <summary>
        /// Gets a value identifying if the object that will be created from the template is not a valid file, contains more than one map or the map is not the primary object to be created
        /// </summary>
        public bool IsIncomplete
        {
            get { return _Origin.IsIncomplete; }
        }

        /// <summary>
        /// Gets the name of the template
        /// </summary>
        public string Name
        {
            get { return _Origin.Name; }
        }

        /// <summary>
        /// Gets the bounding box that would be required to show the full extension of the preview map object
        /// </summary>
        public GeoBox BoundingBox
        {
            // A new GeoBox is created on every read, so changing the returned box does not alter
            // the template.
            get { return new GeoBox(_Origin.BoundingBox); }
        }

        /// <summary>
        /// Returns a collection of metadata that is stored in the template file
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, string> GetMetaData()
        {
            // The dictionary is returned as the interface provides it and is not copied here.
            return _Origin.GetMetaData();
        }

        /// <summary>
        /// Returns the name of the template file
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }
	}
}
