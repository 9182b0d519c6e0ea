using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class contains the additional meta data for a resource.
    /// 
    /// Changes need to be reported using the Changed attribute and written into the resource using the Save method.
    /// </summary>
    internal class ProjectMetaDataContainer
    {
        #region attributes

        /// <summary>
        /// The project is only read in the constructor and written in Save; the fields in between
        /// are edited freely and nothing is written back until Save runs.
        /// </summary>
        public Project Project;

        public string ProjectAuthor;
        public string ProjectCategory;
        public string ProjectComment;
        public string ProjectCompany;
        public string ProjectKeywords;
        public string ProjectStatus;
        public string ProjectThema;
        public string ProjectTitle;

        /// <summary>
        /// Callers must set this after editing any field, because Save writes nothing while it is
        /// false.
        /// </summary>
        public bool Changed;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="project">The project for which metadata should be displayed.</param>
        public ProjectMetaDataContainer(Project project)
        {
            // store resource information
            Project = project;

            // initialize the class attributes
            Changed = false;

            // Every key missing from the project metadata becomes an empty string, so no field is
            // ever null after construction.
            IDictionary<string, string> metaData = project.Metadata;

            if (metaData.ContainsKey("ProjectAuthor"))
                ProjectAuthor = metaData["ProjectAuthor"];
            else
                ProjectAuthor = "";

            if (metaData.ContainsKey("ProjectCategory"))
                ProjectCategory = metaData["ProjectCategory"];
            else
                ProjectCategory = "";

            if (metaData.ContainsKey("ProjectComment"))
                ProjectComment = metaData["ProjectComment"];
            else
                ProjectComment = "";

            if (metaData.ContainsKey("ProjectCompany"))
                ProjectCompany = metaData["ProjectCompany"];
            else
                ProjectCompany = "";

            if (metaData.ContainsKey("ProjectKeywords"))
                ProjectKeywords = metaData["ProjectKeywords"];
            else
                ProjectKeywords = "";

            if (metaData.ContainsKey("ProjectStatus"))
                ProjectStatus = metaData["ProjectStatus"];
            else
                ProjectStatus = "";

            if (metaData.ContainsKey("ProjectThema"))
                ProjectThema = metaData["ProjectThema"];
            else
                ProjectThema = "";

            if (metaData.ContainsKey("ProjectTitle"))
                ProjectTitle = metaData["ProjectTitle"];
            else
                ProjectTitle = "";
        }

        /// <summary>
        /// Saves the meta data to the project if changes were made
        /// </summary>
        public void Save()
        {
            // if changes were made
            if (Changed)
            {
                // write the values from the fields to the resource
                Project.Metadata["ProjectAuthor"]   = ProjectAuthor;
                // Save writes all eight keys together, so a key that was absent before is created
                // with an empty value once any field has changed.
                Project.Metadata["ProjectCategory"] = ProjectCategory;
                Project.Metadata["ProjectComment"]  = ProjectComment;
                Project.Metadata["ProjectCompany"]  = ProjectCompany;
                Project.Metadata["ProjectKeywords"] = ProjectKeywords;
                Project.Metadata["ProjectStatus"]   = ProjectStatus;
                Project.Metadata["ProjectThema"]    = ProjectThema;
                // Changed is not reset here, so a second call to Save writes the same values
                // again.
                Project.Metadata["ProjectTitle"]    = ProjectTitle;
            }
        }
    }
}
