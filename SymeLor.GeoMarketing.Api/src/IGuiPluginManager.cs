using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Xml;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Callbacks from the user interface to the plugins, identified by the plugin guid.
    /// </summary>
    public interface IGuiPluginManager
    {
        IDockableControl CreateDockableControl(System.Guid PluginGuid, string key);
        /// <summary>
        /// False when the plugin refuses to close its dockable control.
        /// </summary>
        bool BeforeCloseDockableControl(System.Guid PluginGuid, string key);
        void DockableControlClosed(System.Guid PluginGuid, string key);
        void SetDefaultWorkspace();
        void GuiInitialized();
        /// <summary>
        /// Session data is read and written as XML, so the two methods must use matching formats.
        /// </summary>
        void LoadSessionData(XmlReader reader);
        void SaveSessionData(XmlWriter writer);
        void MainWindowIsClosing();
        /// <summary>
        /// The workspace item's window state is restored together with the plugin's own data from
        /// the stream.
        /// </summary>
        void RestoreWorkspaceItem(System.Guid PluginGuid, FormWindowState windowState,
            Point windowLocation, Size windowSize, MemoryStream ms);

        /// <summary>
        /// Notifies extensions about the near shutdown of the application.
        /// </summary>
        /// <returns></returns>
        bool BeforeCloseAllResources();

        /// <summary>
        /// Notifies extensions about the shutdown of the application.
        /// </summary>
        void CloseAllResources();
    }
}
