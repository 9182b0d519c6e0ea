using System.Collections.Generic;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class contains the additional meta data for a resource.
    /// 
    /// Changes need to be reported using the Changed attribute and written into the resource using the Save method.
    /// </summary>
    internal class LayoutMetaDataContainer
    {
        #region attributes
        
        /// <summary>
        /// One public field per layout metadata key; all start as empty strings when the key is
        /// missing.
        /// </summary>
        public Layout Layout;

        public string LayoutKey;
        public string LayoutVersion;
        public string LayoutThema;
        public string LayoutStatus;
        public string LayoutCategory;
        public string LayoutKeywords;
        public string LayoutComment;
        public string LayoutCreated;
        public string LayoutSaved;
        public string LayoutPreview;

        /// <summary>
        /// Must be set by the caller after editing, otherwise Save writes nothing.
        /// </summary>
        public bool Changed;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="layout">The layout for which metadata should be displayed.</param>
        public LayoutMetaDataContainer(Layout layout)
        {
            // store resource information
            Layout = layout;

            // initialize the class attributes
            Changed = false;

            IDictionary<string, string> metaData = layout.Metadata;

            if (metaData.ContainsKey("LayoutKey"))
                LayoutKey = metaData["LayoutKey"];
            else
                LayoutKey = "";

            if (metaData.ContainsKey("LayoutVersion"))
                LayoutVersion = metaData["LayoutVersion"];
            else
                LayoutVersion = "";

            if (metaData.ContainsKey("LayoutCategory"))
                LayoutCategory = metaData["LayoutCategory"];
            else
                LayoutCategory = "";

            if (metaData.ContainsKey("LayoutComment"))
                LayoutComment = metaData["LayoutComment"];
            else
                LayoutComment = "";

            if (metaData.ContainsKey("LayoutCreated"))
                LayoutCreated = metaData["LayoutCreated"];
            else
                LayoutCreated = "";

            if (metaData.ContainsKey("LayoutKeywords"))
                LayoutKeywords = metaData["LayoutKeywords"];
            else
                LayoutKeywords = "";

            if (metaData.ContainsKey("LayoutPreview"))
                LayoutPreview = metaData["LayoutPreview"];
            else
                LayoutPreview = "";

            if (metaData.ContainsKey("LayoutSaved"))
                LayoutSaved = metaData["LayoutSaved"];
            else
                LayoutSaved = "";

            if (metaData.ContainsKey("LayoutStatus"))
                LayoutStatus = metaData["LayoutStatus"];
            else
                LayoutStatus = "";

            if (metaData.ContainsKey("LayoutThema"))
                LayoutThema = metaData["LayoutThema"];
            else
                LayoutThema = "";
        }

        /// <summary>
        /// Saves the meta data to the resource if changes were made
        /// </summary>
        public void Save()
        {
            // is there a change?
            if (!Changed)
                return;

            // check if layout is open and open it if not
            bool closeLayout = false;
            // If the layout is not open it is loaded here, and at the end it is saved and closed
            // again so its open state is unchanged.
            if (!Layout.IsLocalOpen)
            {
                Layout.Project.LoadResource(Layout);
                closeLayout = true;
            }


            // start a transaction
            Layout.StartTransaction(
              GuiManager.StringTable.Get("SetMetaData"));
            // Every key is written as a whole, empty values included, so after the first save all
            // ten keys exist.
            try
            {
                // write the values from the fields to the resource
                Layout.Metadata["LayoutKey"] = LayoutKey;
                Layout.Metadata["LayoutVersion"] = LayoutVersion;
                Layout.Metadata["LayoutCategory"] = LayoutCategory;
                Layout.Metadata["LayoutComment"] = LayoutComment;
                Layout.Metadata["LayoutCreated"] = LayoutCreated;
                Layout.Metadata["LayoutKeywords"] = LayoutKeywords;
                Layout.Metadata["LayoutPreview"] = LayoutPreview;
                Layout.Metadata["LayoutSaved"] = LayoutSaved;
                Layout.Metadata["LayoutStatus"] = LayoutStatus;
                Layout.Metadata["LayoutThema"] = LayoutThema;
            }
            catch
            {
                // A failed write undoes the whole transaction and the exception goes on to the
                // caller.
                Layout.RollbackTransaction();
                throw;
            }

            // commit the transaction
            Layout.CommitTransaction();

            // unload and close the resource
            if (closeLayout)
            {
                // Saving before closing keeps the committed metadata of a layout that was opened
                // only for this call.
                Layout.Save();
                Layout.Project.CloseResource(Layout);
            }
        }
    }
}
