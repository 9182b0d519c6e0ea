using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DataApi
{
    /// <summary>
    /// Main class for the DataApi plugin, implements the IRegioPlugin3 interface.
    /// </summary>
    public class DataManager : IRegioPlugin3
    {
        /// <summary>
        /// Created in GuiInitialized; stays null until the GUI is up, so nothing may use it from
        /// the constructor or SetApplication.
        /// </summary>
        internal static GuiController GuiController = null;
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed instance.
        /// </summary>
        internal static DataManager DataManagerInstance = null;

        private RegioApplication _Application = null;

        private static StringTable _StringTable = new StringTable("SymeLor.GeoMarketing.DataApi.DataApiStrings", System.Reflection.Assembly.GetExecutingAssembly());
        public static StringTable StringTable
        {
            get
            {
                return _StringTable;
            }
        }

        /// <summary>
        /// At most one data browser exists at a time; FormClosed resets this to null so the next
        /// ShowDataBrowser builds a new form.
        /// </summary>
        private frmDataBrowser _DataForm = null;

        /// <summary>
        /// Constructor. Remember the instance for the IPluginInterface.
        /// </summary>
        public DataManager()
        {
            DataApi.DataManager.DataManagerInstance = this;
        }

        private static readonly Guid _Guid = new Guid("{746A0BFF-8415-4a23-8058-AED1C71F9A00}");
        /// <summary>
        /// The Guid identifying this plugin.
        /// </summary>
        public static Guid Guid 
        { 
            get 
            { 
                return _Guid; 
            }
        }

        private static readonly string _Name = "DataApi";


        #region IRegioPlugin2 Members
        /// <summary>
        /// When the user saves the geomarketing file, this method is called to find out if we have any session settes to save.
        /// </summary>
        /// <returns></returns>
        public bool HasSessionData()
        {
            return false;
        }

        /// <summary>
        /// Called to save session settings to the geomarketing file.
        /// </summary>
        /// <param name="writer">XmlWriter object that has already been properly prepared by GeoMarketing.</param>
        public void SaveSessionData(System.Xml.XmlWriter writer)
        {
            // We write no session data
        }

        /// <summary>
        /// Called after the API is loaded, so we can encapsulate the current session.
        /// </summary>
        /// <param name="reader">Reader object from which to read the session data using XmlReader.ReadSubtree().</param>
        public void LoadSessionData(System.Xml.XmlReader reader)
        {
            // We don't store any session data currently
        }

        public void RestoreWorkspaceItem(FormWindowState windowState, System.Drawing.Point windowLocation, System.Drawing.Size windowSize, System.IO.MemoryStream ms)
        {
            // Nothing to do here
        }

        /// <summary>
        /// Called when the application is quitting, before ProjectClosing is called.
        /// </summary>
        public void ProjectClosing()
        {
            // Nothing to do here
        }

        /// <summary>
        /// The application shell is closed. This occurs before ApplicationQuitting is called.
        /// </summary>
        public void MainWindowIsClosing()
        {
            // Nothing to do here
        }

        /// <summary>
        /// The regio application it quitting.
        /// </summary>
        public void ApplicationQuitting()
        {
            // Nothing to do here
        }

        /// <summary>
        /// Called at startup before the Gui is initialized. It must remember the application as it is used later on.
        /// </summary>
        /// <param name="app">The RegioApplication object.</param>
        public void SetApplication(RegioApplication app)
        {
            _Application = app;
        }

        public void Dispose()
        {
            // Nothing to do here
        }

        /// <summary>
        /// Returns the built-in Guid that identifies the plugin class.
        /// </summary>
        /// <returns></returns>
        public Guid GetGuid()
        {
            return _Guid;
        }

        /// <summary>
        /// Returns the unique plugin name.
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            return _Name;
        }

        /// <summary>
        /// Called after the GUI is initialized.
        /// </summary>
        public void GuiInitialized()
        {
            GuiController = new GuiController(this);
        }

        public void SetDefaultWorkspace()
        {
            // Nothing to do here
        }

        public IDockableControl CreateDockableControl(string key)
        {
            return null;
        }

        /// <summary>
        /// Called when a dockable control is closed through the user interface. This method cleans up
        /// the registered controls.
        /// </summary>
        /// <param name="key">The serialization key for the closed Dockable Control</param>
        public void DockableControlClosed(string key)
        {
            // Nothing to do here
        }
        #endregion

        public void ShowDataBrowser()
        {
            // Without the "Data" feature the browser is silently not opened.
            if (!FeatureManager.SupportsFeature("Data")) return;

            try
            {
                // A form that is still visible is only focused, so a second session is never
                // opened on top of it.
                if (_DataForm != null && _DataForm.Visible == true)
                {
                    _DataForm.Focus();
                    return;
                }
                // The activated map takes precedence over an activated layer table; when neither
                // is active nothing happens.
                if (GuiComponentAccessor.Instance.ActivatedMap != null)
                    CreateSession(GuiComponentAccessor.Instance.ActivatedMap, null);
                else if(GuiComponentAccessor.Instance.ActivatedLayerTable != null)
                {
                    CreateSession(GuiComponentAccessor.Instance.ActivatedLayerTable, null);
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening is passed to the application's handler instead of
                // propagating into the host.
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        public void ConfigureGroup()
        {
            // Without the "ConfigureDataGroups" feature the call does nothing.
            if (!FeatureManager.SupportsFeature("ConfigureDataGroups")) return;

            // An open data browser configures its own groups; otherwise the activated layer table
            // is edited directly.
            if (_DataForm != null)
            {
                // The primary data browser 
                ConfigureGroupsInDataBrowser();
            } else
            {
                ConfigureGroupsInLayerTable();
            }
        }

        /// <summary>
        /// Returns the layer's stored groups, or when there are none a single "GroupNameOthers"
        /// group holding every non-user column, so callers always get at least one group.
        /// </summary>
        internal ColumnGroupProperties[] GetGroupProperties(Layer layer)
        {
            ColumnGroupProperties[] props = ColumnGroupProperties.GetGroupProperties(layer);
            if (props != null && props.Length > 0) return props;
            
            ColumnGroupProperties cgp = new ColumnGroupProperties(System.Drawing.Color.White, StringTable.Get("GroupNameOthers"), "GroupNameOthers", new string[] { StringTable.Get("GroupNameOthers") }, "");
            cgp.Layer = layer;
            foreach (Column c in layer.Columns)
            {
                // Only non-user columns go into the fallback group; user columns stay out of it.
                if(c.Type != LayerColumnType.User)
                {
                    string desc = "";
                    if (c.Metadata.ContainsKey("ColumnDescription"))
                        desc = c.Metadata["ColumnDescription"];
                    cgp.AddColumn(c.Key, c.Name, desc);
                }
            }
            return new ColumnGroupProperties[] { cgp };
        }

        /// <summary>
        /// Builds the list for a layer chooser: project layers first, then a separator string, then
        /// background layers, so the result mixes Layer objects with one string.
        /// </summary>
        internal object[] GetDataLayers(Layer currentLayer)
        {
            List<object> layers = new List<object>();
            foreach (Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
            {
                // Table layers and the current layer are left out of the list.
                if (layer.Type == SymeLor.GeoMarketing.Api.LayerType.Table) continue;
                if (layer != currentLayer) layers.Add(layer);
            }

            layers.Add(StringTable.Get("DataBrowserExternalDataSeparator"));

            // Add background project layers
            foreach (BackgroundProject bp in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
            {
                foreach (Layer layer in bp.Layers)
                {
                    // The metadata flag is compared without regard to case, so "True" and "TRUE"
                    // also count.
                    if (layer.Metadata.ContainsKey("LayerProvidesBackgroundData")
                        && layer.Metadata["LayerProvidesBackgroundData"].ToLower(CultureInfo.InvariantCulture).Equals("true"))
                        layers.Add(layer);
                }
            }
            return layers.ToArray();
        }

        private void ConfigureGroupsInDataBrowser()
        {
            if (_DataForm != null)
            {
                _DataForm.ConfigureGroups();
            }
        }

        /// <summary>
        /// Edits go to a metadata container and are written back only when the dialog returns OK;
        /// Cancel discards them.
        /// </summary>
        private void ConfigureGroupsInLayerTable()
        {
            Layer layer = GuiComponentAccessor.Instance.ActivatedLayerTable;
            ColumnGroupMetaDataContainer cmdc = new ColumnGroupMetaDataContainer(layer);
            using (frmColumnMetaData frm = new frmColumnMetaData(cmdc))
            {
                if (frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent) == DialogResult.OK)
                {
                    frm.LayerData.Save();
                }
            }
        }

        /// <summary>
        /// Session as document case. Invoke the data browser.
        /// </summary>
        internal void CreateSession(Map map, CreateWindowParams cwp)
        {
            // Replaces the reference in _DataForm; callers check for a visible form before
            // calling.
            try
            {
                _DataForm = new frmDataBrowser(map);
                // The handler disposes the form and clears _DataForm, which ShowDataBrowser relies
                // on to reopen later.
                _DataForm.FormClosed += new FormClosedEventHandler(Handle_DataForm_FormClosed);
                if (cwp!=null)
                {
                    _DataForm.WindowState = cwp.WindowState;
                    _DataForm.Location = cwp.WindowPosition;
                    _DataForm.Size= cwp.WindowSize;
                    _DataForm.StartPosition = FormStartPosition.Manual;
                }
                // Set after the cwp values, so the form always opens maximized and the saved
                // window state is overridden; the saved location and size still apply once it is
                // restored.
                _DataForm.WindowState = FormWindowState.Maximized;
                _DataForm.Show();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        void Handle_DataForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribing before disposing keeps the handler from holding the disposed form.
            _DataForm.FormClosed -= this.Handle_DataForm_FormClosed;
            _DataForm.Dispose();
            _DataForm = null;
        }

        /// <summary>
        /// Same as the map overload but opens the browser on a layer table.
        /// </summary>
        internal void CreateSession(Layer layer, CreateWindowParams cwp)
        {
            try
            {
                _DataForm = new frmDataBrowser(layer);
                _DataForm.FormClosed += new FormClosedEventHandler(Handle_DataForm_FormClosed);
                if (cwp != null)
                {
                    _DataForm.WindowState = cwp.WindowState;
                    _DataForm.Location = cwp.WindowPosition;
                    _DataForm.Size = cwp.WindowSize;
                    _DataForm.StartPosition = FormStartPosition.Manual;
                }
                _DataForm.WindowState = FormWindowState.Maximized;
                _DataForm.Show();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        public bool BeforeCloseAllResources()
        {
            // With no browser open, closing may always go ahead; otherwise the form decides, for
            // example by asking about unsaved changes.
            return _DataForm == null || _DataForm.BeforeCloseResources();
        }

        public void CloseAllResources()
        {
            if(_DataForm != null)
            {
                // Setting this before Close keeps the form from asking to save when the
                // application closes all resources.
                _DataForm.CloseWithoutSaveRequest = true;
                _DataForm.Close();
            }
        }
    }

    /// <summary>
    /// Window placement to apply to a newly created data browser.
    /// </summary>
    internal class CreateWindowParams
    {
        public System.Drawing.Point WindowPosition;
        public System.Drawing.Size WindowSize;
        public FormWindowState WindowState;

        public CreateWindowParams(System.Drawing.Point position, System.Drawing.Size size, FormWindowState windowState)
        {
            WindowPosition = position;
            WindowSize = size;
            WindowState = windowState;
        }
    }

    class HelpTopics
    {
        public const string LinkDataGroup = "spaltengruppen.htm";
        public const string ConfigureGroups = "spaltengruppen.htm";
        public const string GroupProperties = "spaltengruppen.htm";
    }
}
