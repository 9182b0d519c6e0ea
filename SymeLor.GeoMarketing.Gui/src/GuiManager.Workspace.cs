/*
 * Reads and writes the user's workspace file, which stores the ribbon toolbar, dock layout,
 * navigation settings, status bar, open-document-tab flag, dialog manager state and full screen
 * toolbar data. The file begins with a header of an identifier string and a version number,
 * followed by sections in a fixed order. Most sections are preceded by a 4-byte length, while the
 * status bar writes and reads its own bytes and the tab flag is a single byte. SaveWorkspace
 * writes the sections in the same order that LoadWorkspace(string) reads them, and ReloadWorkspace
 * reads only the first three. The remaining members toggle feature-gated tools, create unique
 * folder names, hold the fly-out auto-hide delay during modal dialogs, pass progress calls to
 * sinks and refresh toolbar state.
 */
using System;
using System.Text;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.IO;
using Infragistics.Win.UltraWinDock;
using SymeLor.GeoMarketing.RegioControls;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// This class is used to access GUI related properties and functions of the SymeLor RegioApplication.
    /// </summary>
    internal partial class GuiManager : IGuiManager, IGuiContext
    {
        /// <summary>
        /// Startup entry point for the workspace. It tries the user file first, then the default
        /// file, then a built-in toolbar initialization. Each load failure drops to the next
        /// fallback. After the chosen branch, the dock defaults, feature visibility and quick
        /// access images are applied in every case.
        /// </summary>
        private void LoadWorkspace()
        {
            FileInfo fiUser = new FileInfo(GuiTools.GetUserWorkspaceFile());
            FileInfo fiDefault = new FileInfo(GuiTools.GetDefaultWorkspaceFile());

            // Starts as false and stays false only when the user's own workspace loads
            // successfully. Every fallback path sets it to true, so the format control is placed
            // at its default location whenever no user layout was restored.
            _mainForm.ShowFormatControlAtDefaultLocation = false;

            // If the user file exists but fails to load and the default file is missing, the inner
            // call logs that the file does not exist and returns false, so the toolbar is still
            // initialized from code.
            if (fiUser.Exists)
            {
                RegioApplication.StartupLog("Loading workspace file " + GuiTools.GetUserWorkspaceFile(), (Exception)null);
                if ( !LoadWorkspace(GuiTools.GetUserWorkspaceFile()) )
                {
                    RegioApplication.StartupLog("Error: Loading default workspace file " + GuiTools.GetUserWorkspaceFile(), (Exception)null);
                    if ( !LoadWorkspace(GuiTools.GetDefaultWorkspaceFile()) )
                    {
                        RegioApplication.StartupLog("Error: default initialization of toolbar.", (Exception)null);
                        _Toolbar.Initialize();
                    }
                    // Set even when the default file loaded fine, because the user's layout was
                    // not restored.
                    _mainForm.ShowFormatControlAtDefaultLocation = true;
                }
            }
            else if (fiDefault.Exists)
            {
                // The default file is only tried here when no user file exists at all.
                RegioApplication.StartupLog("Loading default workspace file " + GuiTools.GetUserWorkspaceFile(), (Exception)null);
                if (!LoadWorkspace(GuiTools.GetDefaultWorkspaceFile()))
                {
                    RegioApplication.StartupLog("Error: default initialization of toolbar.", (Exception)null);
                    _Toolbar.Initialize();
                }
                _mainForm.ShowFormatControlAtDefaultLocation = true;
            }
            else
            {
                // Neither file exists, for example on a first run with no default workspace
                // shipped, so the toolbar is built in code with no dock or navigation data loaded.
                RegioApplication.StartupLog("Default initialization of toolbar.", (Exception)null);
                _Toolbar.Initialize();
                _mainForm.ShowFormatControlAtDefaultLocation = true;
            }

            // Runs after any load, so these dock defaults are applied on top of a layout restored
            // from a file.
            _mainForm.SetDockManagerDefaults();

            // toggle available features
            RegioApplication.StartupLog("Setting available features.", (Exception)null);
            // Runs after the toolbar has been loaded or initialized, so feature-based visibility
            // is applied to whichever tool set the branch above produced.
            SetAvailableFeatures();

            // update quick access toolbar images, note: the available tools are loaded via _Toolbar.LoadFrom
            RegioApplication.StartupLog("Updating quick access toolbar.", (Exception)null);
            _mainForm.UpdateQuickAccessToolbarImages();
        }

        /// <summary>
        /// Reapplies only the toolbar, dock and navigation sections of a workspace file to the
        /// running window. It returns false if the file is missing, the header does not match, or
        /// any read throws. It ignores the status bar, tab flag, dialog manager and full screen
        /// sections that follow. On success, the navigation is also brought to its current state,
        /// which LoadWorkspace(string) does not do.
        /// </summary>
        private bool ReloadWorkspace(string filename)
        {
            // adjust navigation settings to inifile
            RegioApplication.Settings.AdjustNavigation = true;

            FileStream fs = null;
            MemoryStream ms = null;
            byte[] buffer = null;
            int nSize = 0;

            FileInfo fi = new FileInfo(filename);

            // A missing file returns false before AdjustNavigation is read back, but the setting
            // has already been switched on above.
            if (!fi.Exists)
                return false;

            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                // Reading must start at byte 0 because the header check expects the identifier to
                // come first.
                fs.Seek(0, SeekOrigin.Begin);

                // file header 
                if (!ReadWorkspaceFileHeader(fs))
                {
                    // A wrong identifier or version rejects the whole file before any UI state is
                    // changed.
                    fs.Close();
                    return false;
                }

                // toolbar
                buffer = new byte[4];
                // Each section is a 4-byte length from BitConverter in the machine's byte order,
                // followed by that many bytes. The three reads here must match SaveWorkspace's
                // first three writes.
                fs.Read(buffer, 0, 4);
                nSize = System.BitConverter.ToInt32(buffer, 0);
                byte[] bytes = new byte[nSize];
                fs.Read(bytes, 0, nSize);
                ms = new MemoryStream(bytes, false);
                // This path loads the raw Infragistics toolbar data directly and then syncs tool
                // states. LoadWorkspace goes through _Toolbar.LoadFrom instead. The loaded data
                // holds no window list entries, so the list of the open windows is built again.
                _mainForm.UltraToolbar.LoadFromBinary(ms);
                UpdateToolbarState();
                RefreshToolbar();

                // docking windows 
                fs.Read(buffer, 0, 4);
                nSize = System.BitConverter.ToInt32(buffer, 0);
                bytes = new byte[nSize];
                fs.Read(bytes, 0, nSize);
                ms = new MemoryStream(bytes, false);
                // Replaces the current dock pane layout with the one stored in the file.
                _mainForm.UltraDockManager.LoadFromBinary(ms);
                ms.Close();
                ms = null;
                _mainForm.InitDockControlStrings();

                // navigation
                fs.Read(buffer, 0, 4);
                nSize = System.BitConverter.ToInt32(buffer, 0);
                bytes = new byte[nSize];
                fs.Read(bytes, 0, nSize);
                ms = new MemoryStream(bytes, false);
                _mainForm.Navigation.LoadSettings(ms);
                // Unlike LoadWorkspace(string), this method also reapplies the navigation's
                // current state after the settings are loaded, since the window is already
                // running.
                _mainForm.Navigation.ReloadCurrentState();
                ms.Close();
                ms = null;
                fs.Close();
                fs = null;
            }
            catch ( Exception )
            {
                if ( ms != null )
                    ms.Close();

                if ( fs != null )
                    fs.Close();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Fully loads one workspace file into the UI during startup and returns true only when
        /// every section has been read without an exception. Sections are read strictly in the
        /// order SaveWorkspace writes them, so adding or reordering a section requires changing
        /// both methods together. A false result leaves any sections already applied in place, and
        /// the caller then tries the next fallback on top of that state.
        /// </summary>
        private bool LoadWorkspace(string filename)
        {
            FileStream fs = null;
            MemoryStream ms = null;
            byte[] buffer = null;
            int nSize = 0;

            FileInfo fi = new FileInfo(filename);

            // A missing file is logged and reported as a failure, which lets the caller fall
            // through to the default file or to code initialization.
            if ( !fi.Exists )
            {
                RegioApplication.StartupLog("File does not exist: " + filename, (Exception)null);
                return false;
            }

            try
            {
                fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                fs.Seek(0, SeekOrigin.Begin);

                // file header 
                RegioApplication.StartupLog("Checking file header.", (Exception)null);
                // A file with another identifier or an older or newer version number is rejected
                // here, so after a version change every existing user file falls back to the
                // default workspace.
                if ( !ReadWorkspaceFileHeader(fs) )
                {
                    fs.Close();
                    return false;
                }

                // toolbar
                RegioApplication.StartupLog("Reading toolbar data.", (Exception)null);
                buffer = new byte[4];
                fs.Read(buffer, 0, 4);
                // Length prefix of the toolbar section. The byte array is sized from this value,
                // so the prefix must equal exactly the number of bytes SaveWorkspace wrote.
                nSize = System.BitConverter.ToInt32(buffer, 0);
                byte[] bytes = new byte[nSize];
                fs.Read(bytes, 0, nSize);
                ms = new MemoryStream(bytes, false);
                RegioApplication.StartupLog("Loading toolbar data.", (Exception)null);
                // The toolbar's own loader can reject the data. That aborts the load before any
                // dock or navigation state is touched.
                if ( !_Toolbar.LoadFrom(ms) )
                {
                    ms.Close();
                    fs.Close();
                    return false;
                }

                ms.Close();
                ms = null;

                // docking windows
                RegioApplication.StartupLog("Reading docking window data.", (Exception)null);
                fs.Read( buffer, 0, 4 );
                nSize = System.BitConverter.ToInt32( buffer, 0 );
                bytes = new byte[nSize];
                fs.Read( bytes, 0, nSize );
                ms = new MemoryStream( bytes, false );
                RegioApplication.StartupLog("Applying docking window data.", (Exception)null);
                _mainForm.UltraDockManager.LoadFromBinary( ms );
                ms.Close();
                ms = null;
                // Called only after the dock layout has been applied, on the dock controls as
                // loaded.
                _mainForm.InitDockControlStrings();

                // navigation
                RegioApplication.StartupLog("Reading navigation data.", (Exception)null);
                fs.Read( buffer, 0, 4 );
                nSize = System.BitConverter.ToInt32( buffer, 0 );
                bytes = new byte[nSize];
                fs.Read( bytes, 0, nSize );
                ms = new MemoryStream( bytes, false );
                RegioApplication.StartupLog("Applying navigation data.", (Exception)null);
                // Only the settings are loaded here. Unlike ReloadWorkspace, the current
                // navigation state is not reapplied.
                _mainForm.Navigation.LoadSettings( ms );
                ms.Close();
                ms = null;

                // statusbar
                RegioApplication.StartupLog("Loading status bar data.", (Exception)null);
                // The status bar reads straight from the file stream with no length prefix, so it
                // must consume exactly what _StatusBar.Save wrote, or every later section is read
                // from the wrong offset.
                _StatusBar.Load(fs);

                // open doc tab
                bytes = new byte[1];
                fs.Read(bytes, 0, 1);
                // One byte: 1 means the open document tabs are shown, and any other value,
                // including 0, hides them.
                _mainForm.OpenDocTabsVisible = (bytes[0] == 1);

                // dialog manager
                RegioApplication.StartupLog("Loading dialog manager data.", (Exception)null);
                DialogManager dm = DialogManager.Instance;
                fs.Read( buffer, 0, 4 );
                nSize = System.BitConverter.ToInt32( buffer, 0 );
                bytes = new byte[nSize];
                fs.Read( bytes, 0, nSize );
                ms = new MemoryStream( bytes, false );
                // The dialog manager data is read through the DialogManager.Instance singleton, so
                // state loaded here is shared application-wide.
                dm.LoadFromStream( ms );
                ms.Close();
                ms = null;

                // full screen toolbar
                RegioApplication.StartupLog("Loading full screen toolbar data.", (Exception)null);
                fs.Read(buffer, 0, 4);
                nSize = System.BitConverter.ToInt32(buffer, 0);
                // A length of 0 is what SaveWorkspace writes when there is no full screen toolbar
                // data. In that case nothing is read and SetToolbarData is not called.
                if ( nSize > 0 )
                {
                    bytes = new byte[nSize];
                    fs.Read( bytes, 0, nSize );
                    RegioApplication.StartupLog("Applying full screen toolbar data.", (Exception)null);
                    FullScreenManager.SetToolbarData( bytes );
                }


                fs.Close();
                fs = null;
            }
            catch (Exception ex)
            {
                // Any exception from a section reader, for example a corrupt length that makes the
                // array allocation or a component loader throw, is logged with the file name. The
                // streams are closed and the caller treats the file as unusable.
                RegioApplication.StartupLog("Error reading " + filename, ex);

                if (ms != null)
                    ms.Close();

                if (fs != null)
                    fs.Close();

                return false;
            }

            return true;
        }


        /// <summary>
        /// Writes the current UI state to the user workspace file in the section order that
        /// LoadWorkspace(string) reads it. The header comes first, followed by length-prefixed
        /// toolbar, dock and navigation sections, the raw status bar bytes, one tab flag byte, the
        /// dialog manager section and the full screen toolbar section. Every failure is swallowed
        /// without a message. The file then holds only the sections written before the failure, and
        /// any later load of it fails or falls back.
        /// </summary>
        private void SaveWorkspace()
        {
            FileStream fs = null;
            MemoryStream ms = null;
            byte[] buffer1 = null;
            byte[] buffer2 = null;

            try
            {
                string fn = GuiTools.GetUserWorkspaceFile();
                // OpenOrCreate does not truncate an existing file. Loading stops after the full
                // screen toolbar section, so any bytes from a longer earlier file that remain
                // beyond that point are not read.
                fs = new FileStream(fn, FileMode.OpenOrCreate);
                fs.Seek(0, SeekOrigin.Begin);

                // file header 
                SaveWorkspaceFileHeader(fs);

                // toolbar
                ms = new MemoryStream();

                // If the toolbar cannot serialize itself, saving stops after the header has
                // already been written.
                if (!_Toolbar.SaveTo(ms))
                {
                    ms.Close();
                    fs.Close();
                    return;
                }

                buffer1 = ms.ToArray();
                // The length prefix is the stream length cast to int, the same number of bytes
                // that ToArray returns, so the loader allocates exactly this size. For example, a
                // 1200-byte toolbar blob is written as the 4-byte value 1200 followed by 1200
                // bytes.
                buffer2 = System.BitConverter.GetBytes((int)ms.Length);
                fs.Write(buffer2, 0, buffer2.Length);
                fs.Write(buffer1, 0, (int)ms.Length);
                ms.Close();
                ms = null;

                // docking windows 
                ms = new MemoryStream();
                _mainForm.UltraDockManager.SaveAsBinary(ms);
                buffer1 = ms.ToArray();
                buffer2 = System.BitConverter.GetBytes((int)ms.Length);
                fs.Write(buffer2, 0, buffer2.Length);
                fs.Write(buffer1, 0, (int)ms.Length);
                ms.Close();
                ms = null;

                // navigation
                ms = new MemoryStream();

                // Navigation gets its own try so a failure there closes the file and stops without
                // writing the status bar, tab flag, dialog manager or full screen sections.
                try
                {
                    _mainForm.Navigation.SaveSettings(ms);

                    buffer1 = ms.ToArray();
                    buffer2 = System.BitConverter.GetBytes((int)ms.Length);
                    fs.Write(buffer2, 0, buffer2.Length);
                    fs.Write(buffer1, 0, (int)ms.Length);
                    ms.Close();
                    ms = null;
                }
                catch
                {
                    if ( ms != null )
                        ms.Close();
                    fs.Close();
                    return;
                }

                // statusbar
                _StatusBar.Save(fs);

                // open doc tab
                buffer1 = new byte[1];
                // Stored as exactly 1 or 0, matching the loader's test for bytes[0] == 1.
                buffer1[0] = ((_mainForm).OpenDocTabsVisible)?(byte)1:(byte)0;
                fs.Write(buffer1, 0, 1);

                // dialog manager
                DialogManager dm = DialogManager.Instance;
                ms = new MemoryStream();
                // Saved from the same DialogManager singleton that LoadWorkspace(string) restores
                // into.
                dm.SaveToStream(ms);
                buffer1 = ms.ToArray();
                buffer2 = System.BitConverter.GetBytes((int)ms.Length);
                fs.Write(buffer2, 0, buffer2.Length);
                fs.Write(buffer1, 0, (int)ms.Length);
                ms.Close();
                ms = null;

                // full screen toolbar
                buffer1 = FullScreenManager.GetToolbarData();
                // When there is no full screen toolbar data, a zero length is still written, so
                // the loader always finds a 4-byte prefix at the end of the file.
                if ( buffer1 == null )
                {
                    buffer2 = System.BitConverter.GetBytes(0);
                    fs.Write(buffer2, 0, buffer2.Length);
                }
                else
                {
                    buffer2 = System.BitConverter.GetBytes(buffer1.Length);
                    fs.Write(buffer2, 0, buffer2.Length);
                    fs.Write(buffer1, 0, buffer1.Length);
                }
                    
                // Closing here flushes the stream. Setting fs to null tells the catch block that
                // nothing remains open.
                fs.Close();
                fs = null;
            }
            catch
            {
                // Cleans up whichever streams are still open at the moment of failure. No error is
                // reported to the caller.
                if ( ms != null )
                {
                    ms.Close();
                    ms = null;
                }
                if ( fs != null )
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Returns true only when the file starts with WORKSPACE_FILE_ID encoded as UTF-16 followed
        /// by a 4-byte WORKSPACE_FILE_VERSION. A read error also returns false. On success, the
        /// stream is left positioned just after the header, where the first section's length prefix
        /// begins.
        /// </summary>
        private bool ReadWorkspaceFileHeader(FileStream fs)
        {
            // Encoding.Unicode uses two bytes per character, so an identifier of 10 characters
            // makes the header's identifier part 20 bytes.
            byte[] bid = new byte[WORKSPACE_FILE_ID.Length * 2];
            byte[] bversion = System.BitConverter.GetBytes(0);

            try
            {
                fs.Read(bid, 0, bid.Length);
                string id = System.Text.Encoding.Unicode.GetString(bid);

                // A short or foreign file decodes to a different string and is rejected here,
                // before the version bytes are read.
                if (id != WORKSPACE_FILE_ID)
                    return false;

                fs.Read(bversion, 0, bversion.Length);
                int nVersion = System.BitConverter.ToInt32(bversion, 0);

                // An exact match is required. No older or newer version is accepted.
                if (nVersion != WORKSPACE_FILE_VERSION)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the header that ReadWorkspaceFileHeader expects: the identifier as UTF-16 bytes,
        /// then the version as a 4-byte integer in the machine's byte order.
        /// </summary>
        private void SaveWorkspaceFileHeader(FileStream fs)
        {
            // Must use the same encoding as the reader, or the identifier comparison fails on
            // every load.
            byte[] bid = System.Text.Encoding.Unicode.GetBytes(WORKSPACE_FILE_ID);
            byte[] bversion = System.BitConverter.GetBytes(WORKSPACE_FILE_VERSION);

            fs.Write(bid, 0, bid.Length);
            fs.Write(bversion, 0, bversion.Length);
        }

        /// <summary>
        /// Shows or hides feature-gated ribbon tools, the Reports tab and the district report group
        /// according to FeatureManager. Each tool is set twice from the same flag, once for the
        /// ribbon and once for the customizer list, so an unlicensed tool can neither be seen nor
        /// added back by the user. Several tools share one flag. For example, RubiniRenderer gates
        /// ShadingRubini, ShadingRubiniChar and ShadingRubiniDist, and Huff gates both
        /// CalculateHuff and CalculateLocalPotential. The district report group is shown only when
        /// it holds at least one visible tool, so this step must come after the tool toggles.
        /// </summary>
        private void SetAvailableFeatures()
        {
            #region switch available tools

            //ShadingABC
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingABC", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("AbcRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingABC", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("AbcRenderer"));

            //ShadingRegABC
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRegABC", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("AbcRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRegABC", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("AbcRenderer"));

            //ShadingCategory
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingCategory", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("ValueBasedRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingCategory", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("ValueBasedRenderer"));

            //ShadingChart
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingChart", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("ChartRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingChart", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("ChartRenderer"));

            //ShadingDelaunay
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingDelaunay", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DelaunayRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingDelaunay", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DelaunayRenderer"));

            //ShadingDist2AssLoc
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingDist2AssLoc", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationDistanceRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingDist2AssLoc", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationDistanceRenderer"));

            //ShadingDist2Loc
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingDist2Loc", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationDistanceRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingDist2Loc", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationDistanceRenderer"));

            //ShadingDotDensity
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingDotDensity", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DotDensityRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingDotDensity", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DotDensityRenderer"));

            //ShadingGrid
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingGrid", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("GridRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingGrid", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("GridRenderer"));

            //ShadingPictogram
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingPictogram", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PictogramRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingPictogram", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PictogramRenderer"));

            //ShadingPortfolio
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PortfolioRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PortfolioRenderer"));

            //ShadingSymbolPortfolio
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingSymbolPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("SymbolPortfolioRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingSymbolPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("SymbolPortfolioRenderer"));

            //ShadingPrism
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingPrism", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PrismRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingPrism", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("PrismRenderer"));

            //ShadingRadial
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRadial", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RadialRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRadial", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RadialRenderer"));

            //ShadingRegRadial
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRegRadial", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RadialRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRegRadial", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RadialRenderer"));

            //ShadingRubini
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRubini", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRubini", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));

            //ShadingRubiniChar
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRubiniChar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRubiniChar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));

            //ShadingRubiniDist
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingRubiniDist", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingRubiniDist", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("RubiniRenderer"));

            //ShadingSimple
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingSimple", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("CategoryRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingSimple", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("CategoryRenderer"));

            //ShadingStar
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingStar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingStar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));

            //ShadingStarChar
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingStarChar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingStarChar", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));

            //ShadingStarDist
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingStarDist", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingStarDist", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("StarRenderer"));

            //ShadingStream
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingStream", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("FlowRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingStream", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("FlowRenderer"));

            //ShadingSymbol
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingSymbol", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("SymbolCategoryRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingSymbol", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("SymbolCategoryRenderer"));

            //ShadingSymbol3DPortfolio
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ShadingSymbol3DPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ShadingSymbol3DPortfolio", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Symbol3DPortfolioRenderer"));

            //CalculateHuff
            this._Toolbar.IntrinsicMenuController.SetToolVisible("CalculateHuff", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Huff"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("CalculateHuff", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Huff"));

            //CalculateLocationAllocation
            this._Toolbar.IntrinsicMenuController.SetToolVisible("CalculateLocationAllocation", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationAllocation"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("CalculateLocationAllocation", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("LocationAllocation"));

            //CalculateLocalPotential
            this._Toolbar.IntrinsicMenuController.SetToolVisible("CalculateLocalPotential", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Huff"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("CalculateLocalPotential", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Huff"));

            //CalculateRoutedDistances
            this._Toolbar.IntrinsicMenuController.SetToolVisible("CalculateRoutedDistances", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DistanceMatrix"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("CalculateRoutedDistances", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("DistanceMatrix"));

            //TableDataBrowser
            this._Toolbar.IntrinsicMenuController.SetToolVisible("TableDataBrowser", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Data"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("TableDataBrowser", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Data"));

            //TableConfigureGroups
            this._Toolbar.IntrinsicMenuController.SetToolVisible("TableConfigureGroups", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Data"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("TableConfigureGroups", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Data"));

            //ReportDistrict
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ReportDistrict", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("District"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ReportDistrict", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("District"));

            //ReportLayerStatistics
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ReportLayerStatistics", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("District"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ReportLayerStatistics", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("District"));

            //FileWebApplication
            this._Toolbar.IntrinsicMenuController.SetToolVisible("FileWebApplication", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("WebApplicationExport"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("FileWebApplication", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("WebApplicationExport"));

            //ReportCompositionList
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ReportCompositionList", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_CompositionList"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ReportCompositionList", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_CompositionList"));

            //ReportGrowthOptions
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ReportGrowthOptions", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_CalcGrowthOptions"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ReportGrowthOptions", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_CalcGrowthOptions"));

            //ReportLocationRanking
            this._Toolbar.IntrinsicMenuController.SetToolVisible("ReportLocationRanking", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_LocationRanking"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("ReportLocationRanking", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("QuickStartTask_LocationRanking"));

            //InsertAddress
            this._Toolbar.IntrinsicMenuController.SetToolVisible("InsertAddress", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Geocoder"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("InsertAddress", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Geocoder"));

            //InsertGrid
            this._Toolbar.IntrinsicMenuController.SetToolVisible("InsertGrid", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("BuildGrid"));
            this._Toolbar.IntrinsicMenuController.SetToolVisibleInCustomizer("InsertGrid", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("BuildGrid"));

            //tabReports
            this._Toolbar.IntrinsicMenuController.SetTabVisible("Reports", SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("Data"));

            // District buttons for Report
            this._Toolbar.IntrinsicMenuController.SetTabGroupVisible("District", RibbonGroupKeys.DistrictReports, !this._Toolbar.IntrinsicMenuController.IsTabGroupEmpty("District", RibbonGroupKeys.DistrictReports));
            
            #endregion
        }

        /// <summary>
        /// Shows the collected plugin load errors in a modal dialog centered on the main form, and
        /// only when there is at least one error. The form is disposed right after it closes, since
        /// ShowDialog does not dispose it.
        /// </summary>
        private void ShowPluginLoadingErrors()
        {
            if (_Application.PluginLoadErrors.Count > 0)
            {
                frmPluginLoadErrors frm = new frmPluginLoadErrors(_Application.PluginLoadErrors);
                frm.StartPosition = FormStartPosition.CenterParent;
                frm.ShowDialog(_mainForm);
                frm.Dispose();
            }
        }

        /// <summary>
        /// Delegates the start dialog to the current Skin instance.
        /// </summary>
        private void ShowAppStartDialog()
        {
            Skin.Instance.ShowApplicationStartDialog();
        }

        static internal IGuiPluginManager GuiPluginManager
        {
            get { return _GuiPluginManager; }
        }

        /// <summary>
        /// Returns the localized default folder name if it is unused in pfc, otherwise the first
        /// free "name (n)" with n counting up from 1. For example, if the base name and "base (1)"
        /// both exist, the loop tries "base (1)" with counter 1, then "base (2)" with counter 2,
        /// and returns "base (2)". An empty string is returned if the counter reaches
        /// Int32.MaxValue.
        /// </summary>
        static internal string CreateNewFolderName(ProjectFolderCollection pfc)
        {
            int counter = 1;
            string tmp = StringTable.Get("DefaultNewFolderName");
            string fn = tmp;

            // Each pass tests the candidate built in the previous pass, so the unnumbered name is
            // always checked first.
            while (pfc.Exist(fn))
            {
                fn = tmp + " (" + counter.ToString() + ")";
                counter++;

                // Upper bound on the search, so the loop ends even when pfc reports every
                // candidate as taken.
                if (counter == Int32.MaxValue)
                    return "";
            }

            return fn;
        }

        /// <summary>
        /// Same search as CreateNewFolderName but starting from the caller's name. For example, for
        /// "Sales" with "Sales" already present and "Sales (1)" free, it returns "Sales (1)". The
        /// same empty-string result applies when the counter runs out.
        /// </summary>
        static internal string CreateUniqueFolderName(string RequiredName, ProjectFolderCollection pfc)
        {
            int counter = 1;
            string tmp = RequiredName;
            string fn = tmp;

            while (pfc.Exist(fn))
            {
                fn = tmp + " (" + counter.ToString() + ")";
                counter++;

                if (counter == Int32.MaxValue)
                    return "";
            }

            return fn;
        }

        static internal RegioApplication RegioApplication
        {
            get { return _Application; }
        }

        internal Toolbar Toolbar
        {
            get { return _Toolbar; }
        }

        internal frmMain MainForm
        {
            get { return _mainForm; }
        }

        /// <summary>
        /// Must be paired with AfterShowModalDialog around a modal dialog. While a fly-out dock
        /// pane is open, the current auto-hide delay is saved and replaced by int.MaxValue, so the
        /// pane is effectively kept from hiding while the dialog has focus.
        /// </summary>
        internal void BeforeShowModalDialog()
        {
            if (this.MainForm.IsFlyoutPaneDisplayed)
            {
                this._defDockControlsAutoHideDelay = this.MainForm.UltraDockManager.AutoHideDelay;
                // The saved delay is only overwritten when a fly-out is displayed, so a dialog
                // opened with no fly-out leaves the previously saved value in the field.
                this.MainForm.UltraDockManager.AutoHideDelay = int.MaxValue;
            }
        }

        /// <summary>
        /// Restores the delay saved by BeforeShowModalDialog, but only if a fly-out pane is still
        /// displayed when the dialog closes.
        /// </summary>
        internal void AfterShowModalDialog()
        {
            if (this.MainForm.IsFlyoutPaneDisplayed)
            {
                this.MainForm.UltraDockManager.AutoHideDelay = this._defDockControlsAutoHideDelay;
            }
        }

        /// <summary>
        /// Offers a progress event to every registered sink. Every sink whose IsAcceptable returns
        /// true receives the Start, Step or Reset call, not just the first one. Returns true if at
        /// least one sink accepted the event, so the caller can skip its own progress display.
        /// </summary>
        private bool isProgressRedirected(Progress prg, SymeLor.GeoMarketing.Gui.ProgressRedirctionType type)
        {
            bool isRedirected = false;

            foreach (IProgressSink ipgs in _progressSinks)
            {
                if (ipgs.IsAcceptable(prg))
                {
                    switch (type)
                    { 
                        case SymeLor.GeoMarketing.Gui.ProgressRedirctionType.Start:
                            ipgs.Start(prg);
                            break;
                        case SymeLor.GeoMarketing.Gui.ProgressRedirctionType.Step:
                            ipgs.Step(prg);
                            break;
                        case SymeLor.GeoMarketing.Gui.ProgressRedirctionType.Reset:
                            ipgs.Reset(prg);
                            break;
                    }
                    // Set for any accepting sink, even for a type value that matches none of the
                    // three cases and so makes no call.
                    isRedirected = true;
                }
            }

            return isRedirected;
        }

        /// <summary>
        /// Rebuilds the toolbar's dynamic content from the current window state: the zoom, font and
        /// paragraph style combos, the list of open windows, and the zoom selection for the active
        /// layout. It then updates all state-dependent tools through CurrentStateChanged.
        /// ReloadWorkspace calls it after loading raw toolbar data.
        /// </summary>
        internal void RefreshToolbar()
        {
            // Does nothing until both the toolbar and the main form exist, for example before
            // startup has created them.
            if (_Toolbar == null || _mainForm == null)
                return;

            _Toolbar.InitZoomCombo();
            _Toolbar.InitFontFamilyCombo();
            _Toolbar.InitParagraphStyleCombo();

            // The old list is cleared first so that closed windows do not remain and reopened ones
            // are not listed twice.
            _Toolbar.RemoveWindowList();

            for (int n = 0; n < _mainForm.MdiChildren.Length; n++)
            {
                // Every MDI child of the main form is expected to be a frmResource. Any other
                // child type makes this cast throw.
                frmResource child = (frmResource)_mainForm.MdiChildren[n];
                _Toolbar.AddToWindowList(child.InternalKey, child.DisplayText, child.DisplayImage);
            }

            LayoutControl lc = GetActiveLayoutControl();

            if (lc != null)
            {
                // With Custom, the percentage is rounded, so 99.6 selects 100. For other zoom
                // types, the enum value itself is passed to SelectZoom.
                if (lc.ZoomType == LayoutZoomType.Custom)
                {
                    _Toolbar.SelectZoom((int)Math.Round(lc.Zoom));
                }
                else
                {
                    _Toolbar.SelectZoom((int)lc.ZoomType);
                }
            }

            // Runs after the zoom selection, so the tool states it computes see the refreshed
            // combos and window list.
            CurrentStateChanged();
        }

        /// <summary>
        /// Brings the toolbar, map perspective and detail windows, format tools, presentations
        /// control, status bar layer info and the distance or time form in line with the current
        /// state. Any exception is swallowed, and the steps after the failing one are skipped for
        /// that call.
        /// </summary>
        internal void CurrentStateChanged()
        {
            try
            {
                UpdateToolbarState();

                UpdateMapPrespectiveWindow();
                UpdateMapDetailWindow();
                updateFormatTools();
                _mainForm.PresentationsControl.SetState(GetCurrentToolbarState(), IsActiveMapLayerTransparent());

                ShowLayerStatusInStatusbar();
                
                UpdateDistanceOrTimeForm();
            } catch
            {
            }
        }
    }
}
