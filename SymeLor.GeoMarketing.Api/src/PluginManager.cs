using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Loads the plug-ins (every assembly of the plug-in folders that holds an IRegioPlugin) and
    /// passes the calls of the Gui on to them. A plug-in that throws is recorded in Errors and
    /// the others are still called.
    /// </summary>
    internal class PluginManager : IGuiPluginManager
    {
        RegioApplication _Application;
        List<IRegioPlugin> _Plugins = new List<IRegioPlugin>();
        Collection<PluginCallError> _Errors = new Collection<PluginCallError>();

        internal PluginManager(RegioApplication app)
        {
            _Application = app;
        }

        internal Collection<PluginCallError> Errors
        {
            get { return _Errors; }
        }

        /// <summary>
        /// Loads the plug-ins of the default plug-in folder and of the folders the configuration
        /// names. Folders are taken relative to the program folder, as ModuleLoader expects.
        /// </summary>
        internal void LoadPlugins()
        {
            List<string> folders = new List<string>();
            folders.Add(RegioApplication.StringTable.Get("DefaultPluginFolderName"));
            folders.AddRange(AppConfig.PluginDirectories);
            foreach (string folder in folders)
            {
                if (String.IsNullOrEmpty(folder))
                    continue;
                string dir = Path.Combine(Application.StartupPath, folder);
                if (!Directory.Exists(dir))
                    continue;
                foreach (string file in Directory.GetFiles(dir, "*.dll"))
                {
                    string relative = Path.Combine(folder, Path.GetFileName(file));
                    IRegioPlugin plugin = ModuleLoader.LoadModule(typeof(IRegioPlugin), relative, null) as IRegioPlugin;
                    if (plugin == null)
                        continue;
                    if (IsLoaded(plugin.GetGuid()))
                        continue;
                    _Plugins.Add(plugin);
                }
            }
        }

        internal bool IsLoaded(Guid guid)
        {
            foreach (IRegioPlugin plugin in _Plugins)
            {
                if (plugin.GetGuid() == guid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calls the action on every plug-in of type T; a plug-in that throws is recorded.
        /// </summary>
        void CallAll<T>(string methodName, Action<T> action) where T : class, IRegioPlugin
        {
            foreach (IRegioPlugin plugin in _Plugins.ToArray())
            {
                T p = plugin as T;
                if (p == null)
                    continue;
                try
                {
                    action(p);
                }
                catch (Exception e)
                {
                    RecordError(plugin, methodName, e);
                }
            }
        }

        void RecordError(IRegioPlugin plugin, string methodName, Exception e)
        {
            string name;
            try
            {
                name = plugin.GetName();
            }
            catch
            {
                name = plugin.GetType().FullName;
            }
            _Errors.Add(new PluginCallError(name, methodName, e.Message));
            RegioApplication.StartupLog("Plug-in " + name + " failed in " + methodName + ":", e);
        }

        /// <summary>
        /// Hands the application to every plug-in once the Gui is initialized.
        /// </summary>
        internal void SetApplication()
        {
            CallAll<IRegioPlugin>("SetApplication", p => p.SetApplication(_Application));
        }

        internal void ProjectClosing()
        {
            CallAll<IRegioPlugin2>("ProjectClosing", p => p.ProjectClosing());
        }

        internal void ApplicationQuitting()
        {
            CallAll<IRegioPlugin2>("ApplicationQuitting", p => p.ApplicationQuitting());
        }

        internal void Dispose()
        {
            CallAll<IRegioPlugin>("Dispose", p => p.Dispose());
            _Plugins.Clear();
        }

        #region IGuiPluginManager
        public IDockableControl CreateDockableControl(Guid PluginGuid, string key)
        {
            foreach (IRegioPlugin plugin in _Plugins)
            {
                if (plugin.GetGuid() != PluginGuid)
                    continue;
                try
                {
                    return plugin.CreateDockableControl(key);
                }
                catch (Exception e)
                {
                    RecordError(plugin, "CreateDockableControl", e);
                }
            }
            return null;
        }

        /// <summary>
        /// Only a plug-in of that guid that implements IRegioPlugin4 can refuse.
        /// </summary>
        public bool BeforeCloseDockableControl(Guid PluginGuid, string key)
        {
            bool result = true;
            CallAll<IRegioPlugin4>("BeforeCloseDockableControl", p =>
            {
                if (p.GetGuid() == PluginGuid && !p.BeforeCloseDockableControl(key))
                    result = false;
            });
            return result;
        }

        public void DockableControlClosed(Guid PluginGuid, string key)
        {
            CallAll<IRegioPlugin>("DockableControlClosed", p =>
            {
                if (p.GetGuid() == PluginGuid)
                    p.DockableControlClosed(key);
            });
        }

        public void SetDefaultWorkspace()
        {
            CallAll<IRegioPlugin>("SetDefaultWorkspace", p => p.SetDefaultWorkspace());
        }

        public void GuiInitialized()
        {
            CallAll<IRegioPlugin>("GuiInitialized", p => p.GuiInitialized());
        }

        /// <summary>
        /// Reads the session data: one element &lt;plugin name="GUID"&gt; per plug-in, each
        /// handed to the plug-in of that GUID. The reader stands on the PluginSessionData element;
        /// each plug-in gets a reader positioned on its own &lt;plugin&gt; element.
        /// </summary>
        public void LoadSessionData(XmlReader reader)
        {
            XmlReader plugins = reader.ReadSubtree();
            while (plugins.ReadToFollowing("plugin"))
            {
                string guid = plugins.GetAttribute("name");
                XmlReader data = plugins.ReadSubtree();
                data.Read();
                CallAll<IRegioPlugin2>("LoadSessionData", p =>
                {
                    if (p.GetGuid().ToString() == guid)
                        p.LoadSessionData(data);
                });
                data.Close();
            }
            plugins.Close();
        }

        public void SaveSessionData(XmlWriter writer)
        {
            CallAll<IRegioPlugin2>("SaveSessionData", p =>
            {
                if (!p.HasSessionData())
                    return;
                writer.WriteStartElement("plugin");
                writer.WriteAttributeString("name", p.GetGuid().ToString());
                p.SaveSessionData(writer);
                writer.WriteEndElement();
            });
        }

        public void MainWindowIsClosing()
        {
            CallAll<IRegioPlugin2>("MainWindowIsClosing", p => p.MainWindowIsClosing());
        }

        public void RestoreWorkspaceItem(Guid PluginGuid, FormWindowState windowState, Point windowLocation, Size windowSize, MemoryStream ms)
        {
            CallAll<IRegioPlugin2>("RestoreWorkspaceItem", p =>
            {
                if (p.GetGuid() == PluginGuid)
                    p.RestoreWorkspaceItem(windowState, windowLocation, windowSize, ms);
            });
        }

        /// <summary>
        /// False as soon as one plug-in refuses to close its resources.
        /// </summary>
        public bool BeforeCloseAllResources()
        {
            bool result = true;
            CallAll<IRegioPlugin3>("BeforeCloseAllResources", p =>
            {
                if (!p.BeforeCloseAllResources())
                    result = false;
            });
            return result;
        }

        public void CloseAllResources()
        {
            CallAll<IRegioPlugin3>("CloseAllResources", p => p.CloseAllResources());
        }
        #endregion
    }
}
