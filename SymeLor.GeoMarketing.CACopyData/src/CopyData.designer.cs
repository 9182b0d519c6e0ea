namespace SymeLor.GeoMarketing.CACopyData 
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System;
    using System.Windows.Forms;

    using System.IO;
    using System.Security.Principal;
    using System.Security.AccessControl;
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// This custom action copies additional data (layers, background maps, market data, projects and plugins) during the installation. 
    /// </summary>
    [RunInstaller(true)]
	public class CopyData : Installer
	{
		private const string CopyLayers = "copy_layers";
        private const string CopyProjects = "copy_projects";
        private const string CopyMarketData = "copy_data";
        private const string CopyBackground = "copy_background";
		
        private const string LayerTargetPath = "layer_path";
        private const string ProjectTargetPath = "project_path";
        private const string MarketDataTargetPath = "marketdata_path";
        private const string ExportTargetPath = "export_path";
        private const string BackgroundTargetPath = "background_path";

		private const string SourcePath = "source_path";
		private const string ProgramPath = "program_path";
        private const string PluginPath = "plugin_path";

		private const string RemoveLayers = "remove_layers";
        private const string RemoveProjects = "remove_projects";
        private const string RemoveMarketData = "remove_data";

		private const string FastOEM = "fastoem";

		private int _CopiedLayers = 0;
		private int _FileCount = 0;
		private bool _CopyCancelled = false;

		/// <summary>
		/// install
		/// </summary>
		/// <param name="stateSaver">not used</param>
		public override void Install(System.Collections.IDictionary stateSaver)
		{
			if(stateSaver == null)
				return;								
			try
			{																
				bool copyLayers = false;
                bool copyProjects = false;
                bool copyMarketData = false;
                bool copyBackground = false;
				

                string layerTargetPath = "";
                string projectTargetPath = "";
                string marketdataTargetPath = "";
                string exportTargetPath = "";
                string backgroundTargetPath = "";

                string sourcepath = "";
				string programpath = "";
                string pluginPath = "";

				bool fastoem = false;

				if(Context.Parameters.ContainsKey(CopyLayers))
					copyLayers = Context.Parameters[CopyLayers] == "1";							                
				
                if (Context.Parameters.ContainsKey(CopyProjects))
                    copyProjects = Context.Parameters[CopyProjects] == "1";

                if (Context.Parameters.ContainsKey(CopyMarketData))
                    copyMarketData = Context.Parameters[CopyMarketData] == "1";

                if (Context.Parameters.ContainsKey(CopyBackground))
                    copyBackground = Context.Parameters[CopyBackground] == "1";
                
				if(Context.Parameters.ContainsKey(LayerTargetPath))
				{					
                    layerTargetPath = GetBuggyStringParameter(Context.Parameters[LayerTargetPath], true);
                    if (layerTargetPath.Contains("~"))
						layerTargetPath = new System.IO.DirectoryInfo(layerTargetPath).FullName;
				}

                if (Context.Parameters.ContainsKey(ProjectTargetPath))
                {
                    projectTargetPath = GetBuggyStringParameter(Context.Parameters[ProjectTargetPath], true);
                    if (projectTargetPath.Contains("~"))
                        projectTargetPath = new System.IO.DirectoryInfo(projectTargetPath).FullName;
                }

                if (Context.Parameters.ContainsKey(MarketDataTargetPath))
                {
                    marketdataTargetPath = GetBuggyStringParameter(Context.Parameters[MarketDataTargetPath], true);
                    if (marketdataTargetPath.Contains("~"))
                        marketdataTargetPath = new System.IO.DirectoryInfo(marketdataTargetPath).FullName;
                }

                if (Context.Parameters.ContainsKey(ExportTargetPath))
                {
                    exportTargetPath = GetBuggyStringParameter(Context.Parameters[ExportTargetPath], true);
                    if (exportTargetPath.Contains("~"))
                        exportTargetPath = new System.IO.DirectoryInfo(exportTargetPath).FullName;
                }

                if (Context.Parameters.ContainsKey(BackgroundTargetPath))
                {
                    backgroundTargetPath = GetBuggyStringParameter(Context.Parameters[BackgroundTargetPath], true);
                    if (backgroundTargetPath.Contains("~"))
                        backgroundTargetPath = new System.IO.DirectoryInfo(backgroundTargetPath).FullName;
                }
					
                if (Context.Parameters.ContainsKey(SourcePath))
				{
					sourcepath = GetBuggyStringParameter(Context.Parameters[SourcePath], true);
					if(sourcepath.Contains("~"))
						sourcepath = new System.IO.DirectoryInfo(sourcepath).FullName;
				}
										
				if(Context.Parameters.ContainsKey(ProgramPath))
				{
					programpath = GetBuggyStringParameter(Context.Parameters[ProgramPath], true);
					if(programpath.Contains("~"))
						programpath = new System.IO.DirectoryInfo(programpath).FullName;
                    pluginPath = programpath;
                    if(!pluginPath.EndsWith("\\"))
                        pluginPath += "\\";
                    pluginPath += "plugins\\";
				}								

				if(Context.Parameters.ContainsKey(FastOEM))
					fastoem = Context.Parameters[FastOEM] == "1";
				
				stateSaver.Add(CopyLayers, copyLayers.ToString());
                stateSaver.Add(CopyProjects, copyProjects.ToString());
                stateSaver.Add(CopyMarketData, copyMarketData.ToString());
                stateSaver.Add(CopyBackground, copyBackground.ToString());

                stateSaver.Add(LayerTargetPath, layerTargetPath);
                stateSaver.Add(ProjectTargetPath, projectTargetPath);
                stateSaver.Add(MarketDataTargetPath, marketdataTargetPath);
                stateSaver.Add(ExportTargetPath, exportTargetPath);
                stateSaver.Add(BackgroundTargetPath, backgroundTargetPath);
                
                stateSaver.Add(SourcePath, sourcepath);
				stateSaver.Add(ProgramPath, programpath);
                stateSaver.Add(PluginPath, pluginPath);
                
				stateSaver.Add(FastOEM, fastoem);

				Context.LogMessage("   Copying additional data:");
				Context.LogMessage("      Layers: " + copyLayers.ToString());
                Context.LogMessage("      Projects: " + copyProjects.ToString());
                Context.LogMessage("      MarketData: " + copyMarketData.ToString());
                Context.LogMessage("      Layer Target Path: " + layerTargetPath);
                Context.LogMessage("      Projects Target Path: " + projectTargetPath);
                Context.LogMessage("      Market Data Path: " + marketdataTargetPath);
                Context.LogMessage("      Export Path: " + exportTargetPath);
                Context.LogMessage("      Background Path: " + backgroundTargetPath);
                Context.LogMessage("      Source Path: " + sourcepath);
				Context.LogMessage("      Program Path: " + programpath);
				Context.LogMessage("      Plugin Path: " + pluginPath);
				Context.LogMessage("      FastOEM: " + fastoem.ToString());

				Progress p = new Progress();
                p.CancelAction += new EventHandler(p_CancelAction);

                if (copyLayers || copyBackground)
                    InstallLayers(sourcepath, layerTargetPath, copyLayers, backgroundTargetPath, copyBackground, stateSaver, !fastoem, p);
                
                if(copyMarketData)
                    InstallData(sourcepath, marketdataTargetPath, stateSaver, p);

                if (copyProjects)
                    InstallProjects(sourcepath, projectTargetPath, stateSaver, p);

                // close the progress
                p.Close();
                p.Dispose();
                p = null;

				if(System.IO.Directory.Exists(programpath))
					ChangeUserDef(layerTargetPath, backgroundTargetPath, projectTargetPath, exportTargetPath, marketdataTargetPath, programpath, stateSaver, fastoem);

                CopyCustomPlugins(sourcepath, pluginPath, stateSaver);
                
                base.Install(stateSaver);						
			}																	
			catch(Exception e)
			{
				try
				{						
			        Context.LogMessage("   Exception while copying data: \n" + e.Message + "\n" + e.StackTrace);
					CleanUp(stateSaver, true, true, true,true);
				}
				catch
				{
				}
                throw new System.Configuration.Install.InstallException("Fehler bei der Installation", e);
            }
            
            if (this._CopyCancelled)
            {
                Context.LogMessage("   User cancelled copying data.");                
                CleanUp(stateSaver, true, true, true,true);                             
                    throw new System.Configuration.Install.InstallException("Die Installation wurde abgebrochen");                
            }
            
		}
		
		/// <summary>
		/// Cleans up installed data
		/// </summary>
		/// <param name="savedState">hashtable with data to uninstall/cleanup</param>
		/// <param name="removeLayers"></param>
		/// <param name="removeMarketData"></param>
		private void CleanUp(System.Collections.IDictionary savedState, bool removeLayers, bool removeMarketData, bool removeProjects, bool removeUserConfig)
		{									
			if(removeLayers)
			    RemoveInstalledLayers(savedState);

			if(removeMarketData)
			    RemoveInstalledMarketData(savedState);
			
            if (removeProjects)
                RemoveInstalledProjects(savedState);

            if (removeUserConfig)
                RemoveUserConfig(savedState);

            RemoveInstalledPlugins(savedState);
		}
				
		/// <summary>
		/// Removes User Config (zur Zeit in jedem Uninstall, nur die layers kopiert werden)
		/// </summary>
		/// <param name="savedState"></param>
		private void RemoveUserConfig(System.Collections.IDictionary savedState)
		{
			if(bool.Parse(savedState[CopyLayers] as string))
			{
				// delete user config from program dir
				string configPath = savedState[ProgramPath] as string + "UserDef.config";
				if(System.IO.File.Exists(configPath))
				{
					try
					{
						System.IO.File.Delete(configPath);
						Context.LogMessage("  Userdef.conig deleted.");
					}
					catch(Exception e)
					{
						Context.LogMessage("  Failed to delete Userdef.conig.\n" + e.Message + "\n" + e.StackTrace);
					}					
				}
			}
			
		}

        /// <summary>
        /// Removes all projects as specified by the savedState
        /// </summary>
        /// <param name="savedState"></param>
        private void RemoveInstalledProjects(System.Collections.IDictionary savedState)
        {
            string projectTargetPath = savedState[ProjectTargetPath] as string;

            if (bool.Parse(savedState[CopyProjects] as string) && System.IO.Directory.Exists(projectTargetPath))
            {
                try
                {
                    Context.LogMessage("  Deleting Projects...");                    
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(projectTargetPath);                    
                    
                    List<string> savedFiles = new List<string>();
                    savedFiles.AddRange((string[])savedState["ProjectsCopied"]);

                    System.IO.FileInfo[] fis = di.GetFiles();
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        if (savedFiles.Contains(fi.FullName))
                        {
                            fi.Delete();
                            Context.LogMessage("  Deleted " + fi.FullName);                            
                        }
                    }

                    if (bool.Parse((string)(savedState["ProjectTargetCreated"])))
                    {
                        if (di.GetDirectories().Length == 0 && di.GetFiles().Length == 0)
                        {
                            di.Delete();
                            Context.LogMessage("  Deleted " + di.FullName);
                        }
                    }

                }
                catch (Exception e)
                {
                    Context.LogMessage("  Failed to delete projects:\n" + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Removes all market data as specified by the savedState
        /// </summary>
        /// <param name="savedState"></param>
        private void RemoveInstalledMarketData(System.Collections.IDictionary savedState)
        {
            string dataTargetPath = savedState[MarketDataTargetPath] as string;

            if (bool.Parse(savedState[CopyMarketData] as string) && System.IO.Directory.Exists(dataTargetPath))
            {
                try
                {
                    Context.LogMessage("  Deleting market data...");
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(dataTargetPath);

                    List<string> savedFiles = new List<string>();
                    savedFiles.AddRange((string[])savedState["DataFilesCopied"]);

                    System.IO.FileInfo[] fis = di.GetFiles();
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        if (savedFiles.Contains(fi.FullName))
                        {
                            fi.Delete();
                            Context.LogMessage("  Deleted " + fi.FullName);
                        }
                    }

                    if (bool.Parse((string)(savedState["DataTargetCreated"])))
                    {
                        if (di.GetDirectories().Length == 0 && di.GetFiles().Length == 0)
                        {
                            di.Delete();
                            Context.LogMessage("  Deleted " + di.FullName);
                        }
                    }

                }
                catch (Exception e)
                {
                    Context.LogMessage("  Failed to delete data files:\n" + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Removes all custom plugins as specified in the savedState
        /// </summary>
        /// <param name="savedState"></param>
        private void RemoveInstalledPlugins(System.Collections.IDictionary savedState)
        {
            string pluginTargetPath = (string)savedState[PluginPath];
            if (System.IO.Directory.Exists(pluginTargetPath))
            {
                try
                {
                    Context.LogMessage("  Deleting plugins...");
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(pluginTargetPath);

                    List<string> savedFiles = new List<string>();
                    savedFiles.AddRange((string[])savedState["PluginFilesCopied"]);

                    System.IO.FileInfo[] fis = di.GetFiles();
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        if (savedFiles.Contains(fi.FullName))
                        {
                            fi.Delete();
                            Context.LogMessage("  Deleted " + fi.FullName);
                        }
                    }

                }
                catch (Exception e)
                {
                    Context.LogMessage("  Failed to delete plugin files:\n" + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// deletes layers and background projects according to the saved state
        /// </summary>
        /// <param name="savedState"></param>
        private void RemoveInstalledLayers(System.Collections.IDictionary savedState)
		{
			string targetpath = (string)savedState[LayerTargetPath];

            if (bool.Parse(savedState[CopyLayers] as string) && System.IO.Directory.Exists(targetpath))			
			{                
				try
				{					
					Context.LogMessage("  Deleting layer templates...");
					System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(targetpath);
					List<string> savedfiles = new List<string>();
					List<string> saveddirs = new List<string>();
					savedfiles.AddRange((string[])savedState["LayersCopied"]);
					saveddirs.AddRange((string[])savedState["LayerDirsCreated"]);

					RemoveLayersRecursive(di, savedfiles, saveddirs);										
				}
				catch(Exception e)
				{
					Context.LogMessage("  Failed to delete layer templates:\n" + e.Message + "\n" + e.StackTrace);
				}				
			}

            string backgroundTargetPath = (string)savedState[BackgroundTargetPath];
            if (bool.Parse(savedState[CopyBackground] as string) && System.IO.Directory.Exists(backgroundTargetPath))            
            {
                try
                {
                    Context.LogMessage("  Deleting background projects...");
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(backgroundTargetPath);
                    List<string> savedfiles = new List<string>();
                    List<string> saveddirs = new List<string>();
                    savedfiles.AddRange((string[])savedState["LayersCopied"]);
                    saveddirs.AddRange((string[])savedState["LayerDirsCreated"]);

                    RemoveLayersRecursive(di, savedfiles, saveddirs);
                }
                catch (Exception e)
                {
                    Context.LogMessage("  Failed to delete background projects:\n" + e.Message + "\n" + e.StackTrace);
                }				
			}			
		}

        /// <summary>
        /// Removes (recursive) layers according to the saved state (copied files + created dirs)
        /// </summary>
        /// <param name="di"></param>
        /// <param name="layersCopied"></param>
        /// <param name="dirsCreated"></param>
		private void RemoveLayersRecursive(System.IO.DirectoryInfo di, List<string> layersCopied, List<string> dirsCreated)
		{			
			System.IO.DirectoryInfo[] dis = di.GetDirectories();
			foreach(System.IO.DirectoryInfo d in dis)			
				RemoveLayersRecursive(d, layersCopied, dirsCreated);

			System.IO.FileInfo[] fis = di.GetFiles();
			foreach(System.IO.FileInfo fi in fis)
			{
				if(layersCopied.Contains(fi.FullName))
				{
					fi.Delete();
					Context.LogMessage("   Deleted " + fi.FullName);
				}
			}

			string path = di.FullName.TrimEnd(Path.DirectorySeparatorChar);
			if(!path.EndsWith("\\"))
				path += "\\";
			if(dirsCreated.Contains(path))
			{
				if(di.GetFiles().Length == 0 && di.GetDirectories().Length == 0)
				{
					di.Delete();
					Context.LogMessage("   Deleted " + path);
				}
			}
		}

        /// <summary>
        /// Changes the template, background map, project, export and import paths in the userdef.config in the program directory
        /// </summary>
        /// <param name="layerpath">layer target path</param>
        /// <param name="backgroundpath">background target path</param>
        /// <param name="programpath">the program path</param>
        /// <param name="fastoem">caption whether the application will be started silently (and without a splash despite it would be possible for fast oem) or not. used for message box,</param>
        /// <param name="stateSaver">the dictionary to save changes</param>
        private void ChangeUserDef(string layerpath, string backgroundpath, string projectPath, string exportPath, string importPath, string programpath, System.Collections.IDictionary stateSaver, bool fastoem)
        {
            // FastOEM: change config in program dir since currently userdef.config isn't saved in profile dir in silent mode
            FileInfo userconfig = new FileInfo(programpath + "UserDef.config");
            if (userconfig.Exists)
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(userconfig.FullName);
                    
                    XmlElement el = (XmlElement)doc.SelectSingleNode("*//Setting[@key='TemplatePath']");
                    el.Attributes["value"].Value = layerpath;
                    el = (XmlElement)doc.SelectSingleNode("*//Setting[@key='BackgroundMapsPath']");
                    el.Attributes["value"].Value = backgroundpath;
                    el = (XmlElement)doc.SelectSingleNode("*//Setting[@key='ProjectPath']");
                    el.Attributes["value"].Value = projectPath;
                    el = (XmlElement)doc.SelectSingleNode("*//Setting[@key='ExportPath']");
                    el.Attributes["value"].Value = exportPath;
                    el = (XmlElement)doc.SelectSingleNode("*//Setting[@key='ImportPath']");
                    el.Attributes["value"].Value = importPath;

                    doc.Save(userconfig.FullName);                    
                    stateSaver.Add("userdef_changed", true.ToString());
                }
                catch (Exception e)
                {
                    if (fastoem == false)
                        MessageBox.Show("Kartenverzeichnis konnte in der userdef.config nicht eingetragen werden.\nSetzen Sie das Kartenverzeichnis manuell.");

                    Context.LogMessage("  Unable to save template path to userdef.config: " + e.Message + "\n" + e.StackTrace);
                }
            }
        }
        
        /// <summary>
        /// commit
        /// </summary>
        /// <param name="savedState">not used</param>
        public override void Commit(System.Collections.IDictionary savedState)
		{
			if(savedState == null)
				return;
			base.Commit(savedState);			
        }

        /// <summary>
        /// Cleans up installed items
        /// </summary>
        /// <param name="savedState">not used, but cleanup is working via the savedState of the install method</param>
        public override void Rollback(System.Collections.IDictionary savedState)
        {			
			if(savedState == null)
				return;
			CleanUp(savedState, true, true, true, true);
			base.Rollback(savedState);
		}
		
		/// <summary>
		/// uninstall
		/// </summary>
		/// <param name="savedState">not used</param>
		public override void Uninstall(System.Collections.IDictionary savedState)
		{
			if(savedState == null)
				return;								
			try
			{																
				bool removeLayers = false;
                bool removeProjects = false;
                bool removeMarketData = false;

				if(Context.Parameters.ContainsKey(RemoveLayers))
					removeLayers = Context.Parameters[RemoveLayers] == "1";	

                if (Context.Parameters.ContainsKey(RemoveMarketData))
                    removeMarketData = Context.Parameters[RemoveMarketData] == "1";

                if (Context.Parameters.ContainsKey(RemoveProjects))
                    removeProjects = Context.Parameters[RemoveProjects] == "1";


                CleanUp(savedState, removeLayers, removeMarketData, removeProjects, true);					
                     		
                base.Uninstall(savedState);
			}
			catch(Exception e)
			{
				try
				{						
					Context.LogMessage("   Exception while removing data: \n" + e.Message + "\n" + e.StackTrace);					
				}
				catch
				{
				}
			}
		}

        void p_CancelAction(object sender, EventArgs e)
        {            
            this._CopyCancelled = true;            
        }

        #region copy methods

        /// <summary>
        /// installs market data and shows it on the progress window
        /// </summary>
        /// <param name="sourcepath"></param>
        /// <param name="targetPath"></param>
        /// <param name="stateSaver"></param>
        /// <remarks>sets savestate[DataFilesCopied] to array[string] of copied files</remarks>
        private void InstallData(string sourcepath, string targetPath, System.Collections.IDictionary stateSaver, Progress p)
        {
            if (_CopyCancelled)
                return;

            List<string> copiedFiles = new List<string>();

            try
            {
                string datapath = sourcepath + "Data\\";
                if (!System.IO.Directory.Exists(datapath))
                    return;

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(datapath);
                System.IO.FileInfo[] fiToInstall = di.GetFiles();

                p.Set(fiToInstall.Length, 0, "Weitere Daten kopieren...", "");
                
                System.IO.DirectoryInfo targetdir = new System.IO.DirectoryInfo(targetPath);
                if (!targetdir.Exists)
                {
                    Context.LogMessage("      Creating target directory " + targetdir.FullName + "...");
                    targetdir.Create();
                    stateSaver.Add("DataTargetCreated", true.ToString());
                    Context.LogMessage("      done.");
                }
                else
                    stateSaver.Add("DataTargetCreated", false.ToString());

                int i = 0;
                foreach (System.IO.FileInfo fi in fiToInstall)
                {
                    if (_CopyCancelled)
                        break;
                    
                    i++;
                    p.Set(fiToInstall.Length, i, "Weitere Daten kopieren", fi.Name);

                    if (!System.IO.File.Exists(targetPath + fi.Name))
                    {
                        Context.LogMessage("      Copying file " + fi.FullName + " to " + datapath + fi.Name + "...");
                        fi.CopyTo(targetPath + fi.Name, false);

                        // allow read & write acces for all 
                        System.IO.FileInfo newFi = new System.IO.FileInfo(targetPath + fi.Name);
                        newFi.Attributes = newFi.Attributes & ~FileAttributes.ReadOnly;
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) // file access rules exist on Windows only
                        {
                        System.Security.AccessControl.FileSecurity fSecurity = newFi.GetAccessControl();
                        SecurityIdentifier allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        NTAccount allAccount = (NTAccount)allUsers.Translate(typeof(NTAccount));
                        fSecurity.AddAccessRule(new FileSystemAccessRule(allAccount, FileSystemRights.FullControl, AccessControlType.Allow));
                        newFi.SetAccessControl(fSecurity);
                        }
                        
                        copiedFiles.Add(newFi.FullName);
                        Context.LogMessage("      done.");
                    }
                }
            }
            finally
            {
                stateSaver.Add("DataFilesCopied", copiedFiles.ToArray());
            }
        }

        /// <summary>
        /// Copies custom plugins specified in Sourcepath\Plugins to programpath\plugins
        /// </summary>
        /// <param name="sourcepath"></param>
        /// <param name="pluginTargetPath"></param>
        /// <param name="stateSaver"></param>
        private void CopyCustomPlugins(string sourcepath, string pluginTargetPath, System.Collections.IDictionary stateSaver)
        {
            List<string> copiedFiles = new List<string>();

            try
            {
                string pluginPath = sourcepath + "Plugins\\";
                if (!System.IO.Directory.Exists(pluginPath))
                    return;                

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(pluginPath);
                System.IO.FileInfo[] fiToInstall = di.GetFiles();

                System.IO.DirectoryInfo targetdir = new System.IO.DirectoryInfo(pluginTargetPath);
                if (!targetdir.Exists)
                {
                    Context.LogMessage("      plugin directory not found");
                    return;
                }
                
                foreach (System.IO.FileInfo fi in fiToInstall)
                {                    
                    if (!System.IO.File.Exists(pluginTargetPath + fi.Name))
                    {
                        Context.LogMessage("      Copying file " + fi.FullName + " to " + pluginPath + fi.Name + "...");
                        fi.CopyTo(pluginTargetPath + fi.Name, false);

                        // allow read & execute access for all 
                        System.IO.FileInfo newFi = new System.IO.FileInfo(pluginTargetPath + fi.Name);
                        newFi.Attributes = newFi.Attributes & ~FileAttributes.ReadOnly;
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) // file access rules exist on Windows only
                        {
                        System.Security.AccessControl.FileSecurity fSecurity = newFi.GetAccessControl();
                        SecurityIdentifier allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        NTAccount allAccount = (NTAccount)allUsers.Translate(typeof(NTAccount));
                        fSecurity.AddAccessRule(new FileSystemAccessRule(allAccount, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
                        newFi.SetAccessControl(fSecurity);
                        }
                        
                        copiedFiles.Add(newFi.FullName);
                        Context.LogMessage("      done.");
                    }
                }
            }
            finally
            {
                stateSaver.Add("PluginFilesCopied", copiedFiles.ToArray());
            }
        }

        /// <summary>
        /// installs projects
        /// </summary>
        /// <param name="sourcepath"></param>
        /// <param name="targetPath"></param>
        /// <param name="stateSaver"></param>
        /// <remarks>sets savestate[ProjectsCopied] to array[string] of copied files</remarks>
        private void InstallProjects(string sourcepath, string targetPath, System.Collections.IDictionary stateSaver, Progress p)
        {
            List<string> copiedFiles = new List<string>();

            try
            {
                // first install projects
                string projectpath = sourcepath + "Projects\\";
                if (!System.IO.Directory.Exists(projectpath))
                    return;

                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(projectpath);
                System.IO.FileInfo[] fiToInstall = di.GetFiles();

                p.Set(fiToInstall.Length, 0, "Weitere Daten kopieren...", "");

                System.IO.DirectoryInfo targetdir = new System.IO.DirectoryInfo(targetPath);
                if (!targetdir.Exists)
                {
                    Context.LogMessage("      Creating target directory " + targetdir.FullName + "...");
                    targetdir.Create();
                    stateSaver.Add("ProjectTargetCreated", true.ToString());
                    Context.LogMessage("      done.");
                }
                else
                    stateSaver.Add("ProjectTargetCreated", false.ToString());

                int i = 0;
                foreach (System.IO.FileInfo fi in fiToInstall)
                {
                    i++;
                    p.Set(fiToInstall.Length, i, "Weitere Daten kopieren", fi.Name);

                    if (!System.IO.File.Exists(targetPath + fi.Name))
                    {
                        Context.LogMessage("      Copying file " + fi.FullName + " to " +
                            projectpath + fi.Name + "...");
                        fi.CopyTo(targetPath + fi.Name, false);

                        // allow read & write acces for all 
                        System.IO.FileInfo newFi = new System.IO.FileInfo(targetPath + fi.Name);
                        newFi.Attributes = newFi.Attributes & ~FileAttributes.ReadOnly;
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) // file access rules exist on Windows only
                        {
                        System.Security.AccessControl.FileSecurity fSecurity = newFi.GetAccessControl();
                        SecurityIdentifier allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        NTAccount allAccount = (NTAccount)allUsers.Translate(typeof(NTAccount));
                        fSecurity.AddAccessRule(new FileSystemAccessRule(allAccount, FileSystemRights.FullControl, AccessControlType.Allow));
                        newFi.SetAccessControl(fSecurity);
                        }
                        
                        copiedFiles.Add(newFi.FullName);
                        Context.LogMessage("      done.");
                    }
                }
            }
            finally
            {
                stateSaver.Add("ProjectsCopied", copiedFiles.ToArray());
            }
        }

        /// <summary>
        /// installs layers and backgroundmaps (depending on selection) and shows it on the progress form
        /// </summary>
        /// <param name="sourcepath">install datapath</param>
        /// <param name="layerpath">datapath on user system</param>
        /// <param name="backgroundpath"></param>
        /// <param name="stateSaver">dictionary to save changes to current installer</param>
        /// <param name="showDialog">true to select which layers to install, false to just install all</param>
        /// <remarks>sets savestate[LayersCopied] to array[string] of copied files
        /// sets savestate[LayerDirsCreated] to array[string] of created dirs</remarks>
        private void InstallLayers(string sourcepath, string layerpath, bool copyLayers, string backgroundpath, bool copyBackground, System.Collections.IDictionary stateSaver, bool showDialog, Progress p)
        {
            List<string> copiedFiles = new List<string>();
            List<string> copiedDirs = new List<string>();
            
            List<string> selectedBackgroundMaps = null;
            List<string> selectedLayers = null;

            // get templates                         
            string datapath = null;
            if (copyLayers)
                datapath = sourcepath + "Templates\\";
            string backgrounddatapath = null;
            if (copyBackground)
                backgrounddatapath = sourcepath + "BackgroundMaps\\";

            if(!System.IO.Directory.Exists(datapath))
            {
                if (copyLayers)
                    return;
            }
            if (!System.IO.Directory.Exists(backgrounddatapath))
            {                
                if (copyBackground)
                    return;
            }

            // show template select form
            LayerSelector form = new LayerSelector(datapath, layerpath, backgrounddatapath, backgroundpath);                                   
            form.TopLevel = true;
            form.TopMost = true;            
            if (showDialog)
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    if(copyLayers)
                        selectedLayers = form.SelectedLayers;
                    if (copyBackground)
                        selectedBackgroundMaps = form.SelectedBackgroundMaps;
                }
                else                
                    return;                
            }
            else
            {
                if (copyLayers)
                    selectedLayers = form.SelectedLayers;
                if (copyBackground)
                    selectedBackgroundMaps = form.SelectedBackgroundMaps;
            }

            // start installing and status message
            try
            {
                if (showDialog)
                {
                    p.Show();
                    p.BringToFront();
                }

                this._FileCount = 0;
                if(selectedLayers != null)
                    _FileCount += selectedLayers.Count;
                if(selectedBackgroundMaps != null)
                    _FileCount += selectedBackgroundMaps.Count;
                p.Set(_FileCount, 0, "Weitere Daten kopieren...", "");

                // install templates
                System.IO.DirectoryInfo di;
                if (copyLayers)
                {
                    di = new System.IO.DirectoryInfo(datapath);
                    CopyLayersRecursive(di, copiedFiles, copiedDirs, datapath, layerpath, selectedLayers, p);
                }
                if (copyBackground)
                {
                    di = new System.IO.DirectoryInfo(backgrounddatapath);
                    CopyLayersRecursive(di, copiedFiles, copiedDirs, backgrounddatapath, backgroundpath, selectedBackgroundMaps, p);
                }                
            }
            finally
            {
                stateSaver.Add("LayersCopied", copiedFiles.ToArray());
                stateSaver.Add("LayerDirsCreated", copiedDirs.ToArray());
            }
        }
        
        /// <summary>
        /// recursively installs layers and background maps
        /// </summary>
        /// <param name="di"></param>
        /// <param name="copiedFiles">list[string] of copied files</param>
        /// <param name="createdDirs">list[string] of created dirs</param>
        /// <param name="datapath"></param>
        /// <param name="layerpath"></param>
        /// <param name="filesToInstall"></param>
        private void CopyLayersRecursive(System.IO.DirectoryInfo di, List<string> copiedFiles, List<string> createdDirs, string datapath, string layerpath, List<string> filesToInstall, Progress p)
        {
            if (_CopyCancelled)
                return;

            string currentpath = di.FullName;
            if (!currentpath.EndsWith("\\"))
                currentpath += "\\";
            if (!datapath.EndsWith("\\"))
                datapath += "\\";

            System.IO.DirectoryInfo targetdir = new System.IO.DirectoryInfo(layerpath + currentpath.Substring(datapath.Length, currentpath.Length - datapath.Length));
            if (!targetdir.Exists)
            {
                if(filesToInstall.Contains(di.FullName))
                {
                    _CopiedLayers++;
                    p.Set(_FileCount, _CopiedLayers, "Weitere Daten kopieren...", targetdir.Name);
                    Context.LogMessage("      Creating target directory " + targetdir.FullName + "...");
					targetdir.Create();
					string tempstring = targetdir.FullName.TrimEnd(Path.DirectorySeparatorChar);
					if(!tempstring.EndsWith("\\"))
						tempstring += "\\";
					createdDirs.Add(tempstring);
					Context.LogMessage("      done.");
                }
            }

            System.IO.DirectoryInfo[] dis = di.GetDirectories();            
            foreach(System.IO.DirectoryInfo d in dis)
                CopyLayersRecursive(d, copiedFiles, createdDirs, datapath, layerpath, filesToInstall, p);
            
            System.IO.FileInfo[] fis = di.GetFiles();
            foreach(System.IO.FileInfo fi in fis)
            {
                string ttarget = targetdir.FullName;
                if (!ttarget.EndsWith("\\"))
                    ttarget += "\\";

                if (!System.IO.File.Exists(ttarget + fi.Name))
                {
                    if(filesToInstall.Contains(fi.FullName))
                    {
                        if (this._CopyCancelled)
                            return;
                        _CopiedLayers++;
                        p.Set(_FileCount, _CopiedLayers, "Weitere Daten kopieren...", fi.Name);
                        Context.LogMessage("      Copying file " + fi.FullName + " to " + targetdir.FullName + "\\" + fi.Name + "...");
                        fi.CopyTo(ttarget + fi.Name, false);

                        // remove the read-only attribute
                        System.IO.FileInfo newFi = new System.IO.FileInfo(ttarget + fi.Name);
                        newFi.Attributes = newFi.Attributes & ~FileAttributes.ReadOnly;
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) // file access rules exist on Windows only
                        {
                        System.Security.AccessControl.FileSecurity fSecurity = newFi.GetAccessControl();
                        SecurityIdentifier allUsers = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        NTAccount allAccount = (NTAccount)allUsers.Translate(typeof(NTAccount));
                        fSecurity.AddAccessRule(new FileSystemAccessRule(allAccount, FileSystemRights.FullControl, AccessControlType.Allow));
                        }

                        copiedFiles.Add(newFi.FullName);
                        Context.LogMessage("      done.");
                    }
                }
            }
        }

        #endregion 

        /// <summary>
        /// Removes Quotation marks (if there are quotation marks) and terminating backslash from path
        /// </summary>
        /// <param name="s"></param>
        /// <param name="IsPath"></param>
        /// <returns></returns>
        private string GetBuggyStringParameter(string s, bool IsPath)
        {
            string res = s.Substring(1, s.Length - 2);
            if (IsPath)
            {
                if (res.StartsWith("\\") && !res.StartsWith("\\\\"))
                    res = "\\" + res;
                
                if (!res.EndsWith("\\"))
                    res = res + "\\";
            }
            return res;
        }
	}	
}
