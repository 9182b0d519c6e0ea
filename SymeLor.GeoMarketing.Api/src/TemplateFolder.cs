using System;
using System.Collections;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// This class holds information about a template folder. A template folder can contain either
    /// further folders or template files.
    /// </summary>
    public class TemplateFolder
    {
	    /// <summary>
	    /// The wrapper holds no state of its own. Every property reads through to the original
	    /// folder.
	    /// </summary>
	    private ITemplateFolder _Origin;

	    /// <summary>
	    /// This internal constructor prevents third parties from directly an instance.
	    /// </summary>
	    /// <param name="origin">The original folder</param>
	    internal TemplateFolder(ITemplateFolder origin)
	    {
		    _Origin = origin;
	    }



        /// <summary>
        /// This property is a collleciton of template files.
        /// </summary>
	    public ICollection Templates
	    {
		    get
		    {
			    // Each call builds a new list of new wrappers. Adding to it does not change the
			    // folder, and repeated calls give different wrapper instances.
			    ArrayList templates = new ArrayList(_Origin.Templates.Count);
			    foreach (ITemplateFile templateFile in _Origin.Templates)
			    {
				    templates.Add(new TemplateFile(templateFile));
			    }
			    return templates;
		    }
	    }

        /// <summary>
        /// This collection holds all sub folders.
        /// </summary>
	    public ICollection Folders
	    {
		    get
		    {
			    ArrayList subfolders = new ArrayList(_Origin.Folders.Count);
			    // Only the direct subfolders are returned. Use GetTemplatesRecursive to go deeper.
			    foreach (ITemplateFolder folder in _Origin.Folders)
			    {
				    subfolders.Add(new TemplateFolder(folder));
			    }
			    return subfolders;
		    }
	    }
	
	    /// <summary>
	    /// This property holds the name of the folder.
	    /// </summary>
	    public string Name
	    {
		    get { return _Origin.Name; }
	    }

	    /// <summary>
	    /// With this method you can refresh the current folder.
	    /// </summary>
	    public void Refresh()
	    {
		    _Origin.Refresh();
	    }

	    /// <summary>
	    /// With this method you can get all template files recursively viewed from the current position
	    /// down, filtered by the given meta information.
	    /// </summary>
	    /// <param name="metaFilters">A list with meta filters.</param>
        /// <param name="matchAll">False if only one meta value has to match.</param>
	    /// <returns>A collection with template files.</returns>
	    public ICollection<TemplateFile> GetTemplatesRecursive(IDictionary<string, string>[] metaFilters, bool matchAll)
	    {
		    List<TemplateFile> templateFiles = new List<TemplateFile>();

			// The filtering and the recursion are done by the original folder, and the results are
			// only wrapped here.
			ICollection<ITemplateFile> allTemplates = _Origin.GetTemplatesRecursive(metaFilters, matchAll);
		    foreach (ITemplateFile templateFile in allTemplates)
		    {
			    templateFiles.Add(new TemplateFile(templateFile));
		    }

		    return templateFiles;
	    }
    }
}
