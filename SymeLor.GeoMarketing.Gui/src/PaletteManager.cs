/*
 * Keeps one shared set of drawing palettes for the GUI and keeps the user's working folders
 * stocked with the files the program ships. On first use of the type, the single instance copies
 * palettes, the world map, layout templates, skins and, when that feature is enabled, web
 * application templates from the executable's folder into the user folders, mostly without
 * overwriting. It then loads palette.pal. LoadPalette walks the XML once and hands each section to
 * an init method that refills one in-memory list, while WritePalette writes those lists back as
 * elements the readers expect in the same order. Callers get the live lists through the getters,
 * and GetDefaultBrushes, GetDefaultPens and GetDefaultSymbols derive default styles from the first
 * color combination entry.
 */
namespace SymeLor.GeoMarketing.Gui
{
    using SymeLor.GeoMarketing.Api;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;

    public class PaletteManager
    {
        /// <summary>
        /// Holds the color grid as rows: each entry is an ArrayList of ColorContainer objects,
        /// built by initColorPalette and written back row by row by writeColorPalette.
        /// </summary>
        private ArrayList _colorPalette = new ArrayList();
        /// <summary>
        /// Assigned once by the static constructor, and returned by GetManager to every caller; the
        /// instance constructor is private, so this is the only instance.
        /// </summary>
        private static readonly PaletteManager _singletonManager;

        // To speed up calls backends and to share the same Ramps throught all available frmColorGradient objects
        // Empty, like the other palettes, until a palette file is loaded (a fresh user folder has none).
        private ColorCombinationPalette _colorCombinationPalette = new ColorCombinationPalette(new ArrayList());
        /// <summary>
        /// Palette directory. File names are appended to it by plain string concatenation (for
        /// example _palettePath + "palette.pal"), so the value must end with a directory separator
        /// for those paths to land inside the directory.
        /// </summary>
        private string _palettePath = "";

        private frmColorGradient _frmColorGradient = new frmColorGradient();
        /// <summary>
        /// Each list below is cleared and refilled by its own init method while a palette file is
        /// loaded: gradients, patterns and textures hold RgBrush objects, pens hold RgPen, symbols
        /// hold RgSymbol, ramps hold RgColorRamp and table formats hold RgTableFormat.
        /// </summary>
        private ArrayList _gradientPalette = new ArrayList();
        private ArrayList _patternPalette = new ArrayList();
        private ArrayList _penPalette = new ArrayList();
        private ArrayList _symbolPalette = new ArrayList();
        private ArrayList _texturePalette = new ArrayList();
        private ArrayList _colorRampPalette = new ArrayList();
        private ArrayList _tableFormatPalette = new ArrayList();

        /// <summary>
        /// Always hands out the same object; loads refill it through updateColorCombinationPalette
        /// rather than replacing it, so holders of this reference see new content without being
        /// told.
        /// </summary>
        public ColorCombinationPalette ColorCombinationPalette
        {
            get { return _colorCombinationPalette; }
        }

        /// <summary>
        /// Runs once, on the first access to the type; because the instance constructor copies
        /// files and loads palettes, that first GetManager call does all of that work and may show
        /// error dialogs.
        /// </summary>
        static PaletteManager()
        {
            _singletonManager = new PaletteManager();
        }

        /// <summary>
        /// The order matters: the palette files must be copied into the user's palette directory
        /// before initPalettes looks for palette.pal there, so that a fresh user folder starts with
        /// the shipped palette.
        /// </summary>
        private PaletteManager()
        {
            // This path is used both as the copy target and as the prefix for palette.pal in
            // initPalettes and SavePaletteOnExit.
            _palettePath = ApiTools.GetDefaultPaletteDirectory();
            CopyPalettes();
            CopyWorldmap();
            // CopyLayoutTemplates and CopySkins reach
            // GuiComponentAccessor.Instance.RegioApplication, so that object must exist before the
            // first GetManager call.
            CopyLayoutTemplates();
            CopySkins();
            CopySvgFiles();
            initPalettes();
        }

        /// <summary>
        /// Copies every file from the palettes folder beside the executable into the palette
        /// directory, creating the directory if needed. Any failure, including a missing source
        /// folder or a copy error, is ignored, so the program continues with whatever files are
        /// already present.
        /// </summary>
        private void CopyPalettes()
        {

            DirectoryInfo dirInfoTarget = new DirectoryInfo(_palettePath);
            try
            {
                if (!dirInfoTarget.Exists)
                    dirInfoTarget.Create();

                FileInfo exeInfo = new FileInfo(Application.ExecutablePath);
                DirectoryInfo dirInfoSource = new DirectoryInfo(exeInfo.DirectoryName + "\\palettes");
                if (dirInfoSource.Exists)
                {
                    foreach (FileInfo f in dirInfoSource.GetFiles())
                    {
                        // The target name is the directory's full name plus the file name; with a
                        // palette path that ends in a separator this yields a path inside the
                        // directory.
                        FileInfo fileInfoTarget = new FileInfo(dirInfoTarget.FullName + f.Name);
                        // Existing files are never replaced, so user edits to a palette survive
                        // restarts; only files absent from the user folder are added.
                        if (!fileInfoTarget.Exists)
                        {
                            f.CopyTo(dirInfoTarget.FullName + f.Name, false);
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Installs the web application templates into the user's SVG template folder. The
        /// installed version is compared with two candidates: the template folder shipped beside
        /// the program and the templates embedded as resources. Whichever candidate wins is
        /// installed only if it is newer than what the user has, after the old content has been
        /// backed up and removed.
        /// </summary>
        private void CopySvgFiles()
        {
            // Nothing is copied, and no folders are created, when the feature is not enabled.
            if (!SymeLor.GeoMarketing.Shared.FeatureManager.SupportsFeature("WebApplicationExport"))
                return;

            DirectoryInfo target = new DirectoryInfo(RegioApplication.SvgTemplateDirectory);
            try
            {
                if (target.Exists == false)
                    target.Create();

                DirectoryInfo source = new DirectoryInfo(RegioApplication.DefaultSvgTemplateDirectory);
                if (source.Exists)
                {
                    // Each version is the integer on the first line of a version.txt file or
                    // resource, or -1 when there is none; a fresh target therefore has -1 and
                    // loses to any readable version of 0 or more.
                    int targetVersion = GetWebAppVersion(target);
                    int sourceVersion = GetWebAppVersion(source);
                    int resourceVersion = GetResourceVersion();

                    // The disk folder is used only when it is strictly newer than the embedded
                    // resources. Example: source 5, resources 4, target 3 copies the folder;
                    // source 4, resources 4, target 3 installs the resources; source 4, resources
                    // 4, target 4 does nothing.
                    if (sourceVersion > resourceVersion)
                    {
                        if (sourceVersion > targetVersion)
                        {
                            // Backup has to come first: it moves the subdirectories away, and the
                            // deletion step that follows removes only top-level files, so after
                            // these two calls the target is empty apart from backup folders and
                            // the copy can proceed.
                            BackupExistingVersion(target);
                            this.DeleteExistingVersion(target);
                            this.CopyFiles(source, target);
                        }
                    }
                    else
                    {
                        // This branch also runs when both versions are equal. When both are -1,
                        // nothing is installed, because -1 is not greater than any target value.
                        if (resourceVersion > targetVersion)
                        {
                            BackupExistingVersion(target);
                            this.DeleteExistingVersion(target);
                            this.CopySvgResources();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Recursively mirrors the source tree into dest: subdirectories are created when absent
        /// and reused when present, and each one is filled before the files at the current level
        /// are copied.
        /// </summary>
        private void CopyFiles(DirectoryInfo source, DirectoryInfo dest)
        {
            DirectoryInfo[] subDirs = source.GetDirectories();

            foreach (DirectoryInfo subDir in subDirs)
            {
                string newDir = System.IO.Path.Combine(dest.FullName, subDir.Name);
                DirectoryInfo newDirInfo = null;
                if (!System.IO.Directory.Exists(newDir))
                {
                    newDirInfo = System.IO.Directory.CreateDirectory(newDir);
                }
                else
                {
                    newDirInfo = new DirectoryInfo(newDir);
                }

                CopyFiles(subDir, newDirInfo);
            }

            FileInfo[] files = source.GetFiles();

            foreach (FileInfo file in files)
            {
                // CopyTo without the overwrite flag throws IOException if the file already exists;
                // such an exception leaves this method and is absorbed by the catch in
                // CopySvgFiles, which ends the update.
                file.CopyTo(System.IO.Path.Combine(dest.FullName, file.Name));
            }
        }

        /// <summary>
        /// Recreates a directory tree from the embedded resources under the root namespace.
        /// Manifest resource names encode folders with dots, so each name is turned back into a
        /// relative path under the SVG template directory, and every matching resource is written
        /// through CopySvgResource.
        /// </summary>
        private void CopySvgResources()
        {
            // NOTE: this means the embedded resource name must start with SymeLor.GeoMarketing.Gui.Wizards.WebApplication.html
            // and all files below this name will be copied to 
            // GeoMarketingUserSettings\templates\html

            const string rootNamespaceName = "SymeLor.GeoMarketing.Gui.Wizards.WebApplication.html.";
            Regex rxDot = new Regex(Regex.Escape("."));

            // The resources are read from the assembly that contains this code, which is the same
            // assembly GetResourceVersion reads version.txt from.
            var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            foreach (var embeddedResourceName in names)
            {
                // Both sides are lower-cased before comparing, so resource names whose case
                // differs from the constant still match; Substring then cuts exactly the
                // constant's length from the original name.
                if (embeddedResourceName.ToLower().StartsWith(rootNamespaceName.ToLower())) // name match case insensitive
                {
                    var strippedOfNamespace = embeddedResourceName.Substring(rootNamespaceName.Length);

                    // the string is a full resource name that's still using dots instead of path delims
                    // so we remove the the root namespace and the extension (all but the last segment is a dir, and the last segment is the file name)
                    // now we count the remaining dots to figure out how many slashes we need to put back.
                    // The number of slashes is the number of dots - the resource file name's own dot - 1)
                    var numPathSegments = strippedOfNamespace.Length - strippedOfNamespace.Replace(".", "").Length;
                    // Example: the stripped name "css.site.css" has two dots, so only the first
                    // one is replaced and the path becomes css\site.css under the template
                    // directory. A name with a single dot, such as "index.html", gets a count of 0
                    // and stays a plain file name in the root.
                    strippedOfNamespace = Path.Combine(RegioApplication.SvgTemplateDirectory, rxDot.Replace(strippedOfNamespace, "\\", numPathSegments - 1));
                    CopySvgResource(embeddedResourceName, strippedOfNamespace);
                }
            }
        }

        /// <summary>
        /// Writes one embedded resource stream to targetPath, creating the parent directory first.
        /// Failures are ignored, so one unreadable resource or locked file does not stop the others
        /// from being copied.
        /// </summary>
        private void CopySvgResource(string embeddedResourceName, string targetPath)
        {
            try
            {
                using (Stream resourceToSave = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedResourceName))
                {
                    // ensure directory for file name exists
                    var dirName = Path.GetDirectoryName(targetPath);
                    if (!Directory.Exists(dirName))
                        Directory.CreateDirectory(dirName);
                    // FileMode.Create truncates an existing file, so resource files always replace
                    // what is on disk.
                    using (var output = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                    {
                        resourceToSave.CopyTo(output);
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Deletes each top-level file of the folder one by one, ignoring individual failures, and
        /// then removes the subdirectories whose name does not start with "backup", compared
        /// case-insensitively.
        /// </summary>
        private void DeleteExistingVersion(DirectoryInfo di)
        {
            System.IO.FileInfo[] files = di.GetFiles();

            foreach (System.IO.FileInfo f in files)
            {
                try
                {
                    f.Delete();
                }
                catch { }
            }

            System.IO.DirectoryInfo[] dirs = di.GetDirectories();

            foreach (System.IO.DirectoryInfo d in dirs)
            {
                if (!d.Name.ToLower().StartsWith("backup"))
                {
                    // Directory.Delete without the recursive flag removes only empty directories
                    // and throws otherwise. BackupExistingVersion runs first and moves every
                    // non-backup subdirectory away, so at this point none should remain.
                    System.IO.Directory.Delete(d.FullName);
                }
            }
        }

        /// <summary>
        /// Saves the current content of the folder into a new backup subfolder inside it. Top-level
        /// files are copied, and every subdirectory not named backup* is moved, so after the call
        /// only files and backup folders remain at the top level.
        /// </summary>
        private void BackupExistingVersion(DirectoryInfo di)
        {
            string backupName = "backup";
            int i = 0;

            string backupDir = System.IO.Path.Combine(di.FullName, backupName);
            // Picks the first free name: backup, then backup_1, backup_2 and so on. Example: if
            // backup and backup_1 exist, the new folder is backup_2, so earlier backups are never
            // overwritten.
            while (Directory.Exists(backupDir))
            {
                i++;
                backupDir = System.IO.Path.Combine(di.FullName, backupName + "_" + i);
            }
            
            System.IO.DirectoryInfo dirBackup = new System.IO.DirectoryInfo(backupDir);

            if (!dirBackup.Exists)
                dirBackup.Create();

            System.IO.FileInfo[] files = di.GetFiles();

            foreach (System.IO.FileInfo f in files)
            {
                try
                {
                    // Files are copied rather than moved; DeleteExistingVersion removes the
                    // originals afterwards. Each failed copy is skipped on its own.
                    f.CopyTo(System.IO.Path.Combine(backupDir, f.Name));
                }
                catch { }
            }

            System.IO.DirectoryInfo[] dirs = di.GetDirectories();

            foreach (System.IO.DirectoryInfo d in dirs)
            {
                // The prefix test also excludes the backup folder just created, which would
                // otherwise be moved into itself, and keeps older backups where they are.
                if (!d.Name.ToLower().StartsWith("backup"))
                {
                    System.IO.Directory.Move(d.FullName, Path.Combine(backupDir, d.Name));
                }
            }
        }

        /// <summary>
        /// Returns the integer on the first line of version.txt in the given folder. It returns -1
        /// when the file is absent, when the line does not parse as an integer, or when reading
        /// fails.
        /// </summary>
        private int GetWebAppVersion(DirectoryInfo dir)
        {
            int version = -1;

            try
            {
                string fileName = System.IO.Path.Combine(dir.FullName, "version.txt");

                if (System.IO.File.Exists(fileName))
                {
                    System.IO.FileInfo fileInfoTarget = new System.IO.FileInfo(fileName);

                    using (StreamReader sr = fileInfoTarget.OpenText())
                    {
                        string versionAsString = sr.ReadLine();
                        int versionAsInt = -1;
                        if (int.TryParse(versionAsString, out versionAsInt))
                        {
                            version = versionAsInt;
                        }
                    }
                }
            }
            catch { }

            return version;
        }

        /// <summary>
        /// Returns the integer on the first line of the embedded version.txt, or -1. If the
        /// resource does not exist, the stream is null, the StreamReader constructor throws, and
        /// the catch turns that into -1.
        /// </summary>
        private int GetResourceVersion()
        {
            int version = -1;

            try
            {
                using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("SymeLor.GeoMarketing.Gui.Wizards.WebApplication.html.version.txt")))
                {
                    string versionAsString = sr.ReadLine();
                    int versionAsInt = -1;
                    if (int.TryParse(versionAsString, out versionAsInt))
                    {
                        version = versionAsInt;
                    }
                }
            }
            catch { }

            return version;
        }

        /// <summary>
        /// Copies world.zgfk from the executable's folder into the user directory, creating that
        /// directory if needed; it only acts when the user does not yet have the file.
        /// </summary>
        private void CopyWorldmap()
        {

            DirectoryInfo dirInfoTarget = new DirectoryInfo(RegioApplication.UserDirectory);
            try
            {
                if (!dirInfoTarget.Exists)
                    dirInfoTarget.Create();

                FileInfo exeInfo = new FileInfo(Application.ExecutablePath);

                FileInfo fileInfoSource = new FileInfo(exeInfo.DirectoryName + "\\world.zgfk");
                FileInfo fileInfoTarget = new FileInfo(RegioApplication.UserDirectory + "\\world.zgfk");

                // The existing user copy is never replaced, even by a newer shipped file.
                if (!fileInfoTarget.Exists)
                {
                    if (fileInfoSource.Exists)
                    {
                        fileInfoSource.CopyTo(RegioApplication.UserDirectory + "\\world.zgfk", false);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the shipped layout template files into the root of the user directory, and then,
        /// when default templates are enabled, points the landscape and portrait template settings
        /// at the copied files.
        /// </summary>
        private void CopyLayoutTemplates()
        {
            DirectoryInfo dirInfoTarget = new DirectoryInfo(RegioApplication.UserDirectory);
            try
            {
                if (!dirInfoTarget.Exists)
                    dirInfoTarget.Create();

                FileInfo exeInfo = new FileInfo(Application.ExecutablePath);
                DirectoryInfo dirInfoSource = new DirectoryInfo(exeInfo.DirectoryName + "\\layouttemplates");
                if (dirInfoSource.Exists)
                {
                    foreach (FileInfo f in dirInfoSource.GetFiles())
                    {
                        // Like the palettes, the templates are added only when absent, so files
                        // the user has changed stay untouched.
                        FileInfo fileInfoTarget = new FileInfo(dirInfoTarget.FullName + f.Name);
                        if (!fileInfoTarget.Exists)
                        {
                            f.CopyTo(dirInfoTarget.FullName + f.Name, false);
                        }
                    }

                    // The settings update sits inside the source-exists block, so without a
                    // shipped layouttemplates folder the settings are left as they are.
                    if (GuiComponentAccessor.Instance.RegioApplication.Settings.UseDefaultTemplates)
                    {
                        // A setting is changed only if the file it names no longer exists and the
                        // copied default does. A valid template chosen by the user therefore
                        // always wins.
                        if (!File.Exists(GuiComponentAccessor.Instance.RegioApplication.Settings.LandscapeLayoutTemplate) &&
                            File.Exists(dirInfoTarget.FullName + "landscape.fra"))
                        {
                            GuiComponentAccessor.Instance.RegioApplication.Settings.LandscapeLayoutTemplate = dirInfoTarget.FullName + "landscape.fra";
                        }

                        if (!File.Exists(GuiComponentAccessor.Instance.RegioApplication.Settings.PortraitLayoutTemplate) &&
                            File.Exists(dirInfoTarget.FullName + "portrait.fra"))
                        {
                            GuiComponentAccessor.Instance.RegioApplication.Settings.PortraitLayoutTemplate = dirInfoTarget.FullName + "portrait.fra";
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Ensures a skins folder exists in the user directory, adds any shipped skin file the user
        /// lacks, and then registers every file in the user's skins folder with the application,
        /// including files the user added alone.
        /// </summary>
        private void CopySkins()
        {

            DirectoryInfo dirInfoTarget = new DirectoryInfo(RegioApplication.UserDirectory);
            try
            {
                if (!dirInfoTarget.Exists)
                    dirInfoTarget.Create();

                FileInfo exeInfo = new FileInfo(Application.ExecutablePath);

                DirectoryInfo dirInfoSource = new DirectoryInfo(exeInfo.DirectoryName + "\\skins");

                // The user skins folder is created even when no shipped skins exist, so the
                // enumeration below always has a directory to list.
                DirectoryInfo dirInfoUser = new DirectoryInfo(dirInfoTarget.FullName + "skins");
                if (!dirInfoUser.Exists)
                    dirInfoUser.Create();

                if (dirInfoSource.Exists)
                {
                    foreach (FileInfo f in dirInfoSource.GetFiles())
                    {
                        FileInfo fileInfoTarget = new FileInfo(dirInfoUser.FullName + "\\" + f.Name);
                        if (!fileInfoTarget.Exists)
                        {
                            f.CopyTo(dirInfoUser.FullName + "\\" + f.Name, false);
                        }
                    }
                }

                DirectoryInfo di = new DirectoryInfo(dirInfoTarget.FullName + "skins\\");

                foreach (FileInfo f in di.GetFiles())
                {

                    try
                    {
                        // Each registration is guarded on its own, so one unreadable skin file
                        // does not keep the remaining skins from being added.
                        GuiComponentAccessor.Instance.RegioApplication.AddMapSkin(f.FullName);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the instance built by the static constructor; every call returns that same
        /// object.
        /// </summary>
        public static PaletteManager GetManager()
        {
            return _singletonManager;
        }

        /// <summary>
        /// Restores the shipped default palette. It copies the default file over the user's copy,
        /// overwriting it, and loads it. Any exception in this sequence shows the default-palette
        /// error. A false result from LoadPalette does not raise that error here: LoadPalette
        /// reports section failures itself and returns false silently when the file cannot be read
        /// at all.
        /// </summary>
        public void ResetPalette()
        {
            //Load Default Palette
            string toFile = "";
            try
            {
                FileInfo exeInfo = new FileInfo(Application.ExecutablePath);
                // The string table supplies the path of the default palette relative to the
                // program folder, and its first character is dropped. If the value starts with a
                // separator, Path.Combine would otherwise treat it as rooted and return it without
                // the executable directory.
                FileInfo fileInfoSource = new FileInfo(System.IO.Path.Combine(exeInfo.DirectoryName, GuiManager.StringTable.Get("RelativePalettePath").Substring(1)));

                DirectoryInfo dirInfoTarget = new DirectoryInfo(_palettePath);
                toFile = System.IO.Path.Combine(dirInfoTarget.FullName, fileInfoSource.Name);
                // The target keeps the source's file name inside the palette directory.
                fileInfoSource.CopyTo(toFile, true); //Copy File and overwrite existing one
                LoadPalette(toFile);
            }
            catch
            {
                GuiMessages.ShowError(GuiStrings.DefaultPaletteFileInvalid);
            }
        }

        /// <summary>
        /// The getters return the manager's own lists rather than copies, so changes made by
        /// callers change the shared palette and are written out by the next WritePalette or
        /// SavePaletteOnExit.
        /// </summary>
        public ArrayList GetColorPalette()
        {
            return _colorPalette;
        }

        public ArrayList GetPenPalette()
        {
            return _penPalette;
        }

        public ArrayList GetSymbolPalette()
        {
            return _symbolPalette;
        }

        public ArrayList GetTexturePalette()
        {
            return _texturePalette;
        }

        public ArrayList GetGradientPalette()
        {
            return _gradientPalette;
        }

        public ArrayList GetPatternPalette()
        {
            return _patternPalette;
        }

        public ArrayList GetTableFormatPalette()
        {
            return _tableFormatPalette;
        }

        public ArrayList GetColorRampPalette()
        {
            return _colorRampPalette;
        }

        /// <summary>
        /// Writes every palette to a UTF-8 XML file with a Palette root. Exceptions propagate to
        /// the caller, and the writer is closed in every case. Color ramps are stored only inside
        /// the ColorCombinationPalette section; no separate ColorRampPalette element is written.
        /// </summary>
        public void WritePalette(string aFileName)
        {
            XmlTextWriter xtw = null;
            try
            {
                // create the file in UTF-8 encoding
                xtw = new XmlTextWriter(aFileName, Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                //write the start of the document and root element
                xtw.WriteStartDocument(true);
                xtw.WriteStartElement("Palette");
                //write the palettes
                writeColorPalette(xtw);
                writeGradientPalette(xtw);
                writePatternPalette(xtw);
                writeTexturePalette(xtw);
                writePenPalette(xtw);
                writeSymbolPalette(xtw);
                writeColorCombinationPalette(xtw);
                writeTableFormatPalette(xtw);
                xtw.WriteEndElement();
            }
            finally
            {
                if (xtw != null)
                {
                    // Close flushes and releases the file even when a section writer threw, so the
                    // file is not left locked.
                    xtw.Close();
                    xtw = null;
                }
            }
        }

        /// <summary>
        /// Saves the palettes to palette.pal in the palette directory and ignores any failure, so
        /// closing the program never stops on a write error.
        /// </summary>
        public void SavePaletteOnExit()
        {
            try
            {
                WritePalette(this._palettePath + "palette.pal");
            }
            catch { }
        }

        /// <summary>
        /// Fills the caller's array in place with default brushes taken from the first color
        /// combination entry, asking it for exactly as many brushes as the array holds. A null or
        /// empty array leaves nothing to do. GetPens in GetDefaultPens mirrors this logic for pens.
        /// </summary>
        public void GetDefaultBrushes(RgBrush[] brushes)
        {
            RgBrush[] defaultBrushes = null;

            if ((brushes == null) || (brushes.Length == 0))
                return;

            // With no combinations loaded, a two-color ramp from red to green with HLS
            // interpolation supplies the brushes; for an array of 5 the ramp is asked for 5
            // brushes.
            if ((_colorCombinationPalette == null) || (_colorCombinationPalette.Count == 0)) //Fall back to old style Colormix
            {
                RgColorRamp cr = new RgColorRamp();
                cr.Colors = new Color[] { Color.Red, Color.Green };
                cr.ColorRampType = ColorRampType.CalcHls;
                defaultBrushes = cr.GetBrushes(brushes.Length);
            }
            else
            {
                // Only the first entry of the combination palette decides the defaults; later
                // entries are not consulted.
                if (_colorCombinationPalette[0] is RgColorRamp)
                {
                    defaultBrushes = ((RgColorRamp)_colorCombinationPalette[0]).GetBrushes(brushes.Length);
                }
                else if (_colorCombinationPalette[0] is RgColorCombination)
                {
                    defaultBrushes = ((RgColorCombination)_colorCombinationPalette[0]).GetBrushes(brushes.Length);
                }
                else
                {
                    // If the first entry is neither a ramp nor an individual combination, the
                    // array is left exactly as the caller passed it.
                    return;
                }
            }

            // This copy relies on GetBrushes returning at least as many brushes as were requested.
            for (int i = 0; i < brushes.Length; i++)
            {
                brushes[i] = defaultBrushes[i];
            }
        }

        /// <summary>
        /// Same rules as GetDefaultBrushes but for pens: the caller's array is filled in place from
        /// the first combination entry, or from the red-to-green HLS ramp when there is none.
        /// </summary>
        public void GetDefaultPens(RgPen[] pens)
        {
            RgPen[] Pens = null;

            if ((pens == null) || (pens.Length == 0))
                return;

            if ((_colorCombinationPalette == null) || (_colorCombinationPalette.Count == 0)) //Fall back to old style Colormix
            {
                RgColorRamp cr = new RgColorRamp();
                cr.Colors = new Color[] { Color.Red, Color.Green };
                cr.ColorRampType = ColorRampType.CalcHls;
                Pens = cr.GetPens(pens.Length);
            }
            else
            {
                if (_colorCombinationPalette[0] is RgColorRamp)
                {
                    Pens = ((RgColorRamp)_colorCombinationPalette[0]).GetPens(pens.Length);
                }
                else if (_colorCombinationPalette[0] is RgColorCombination)
                {
                    Pens = ((RgColorCombination)_colorCombinationPalette[0]).GetPens(pens.Length);
                }
                else
                {
                    return;
                }
            }

            for (int i = 0; i < pens.Length; i++)
            {
                pens[i] = Pens[i];
            }
        }

        /// <summary>
        /// Builds one symbol per slot from the default brushes: each symbol takes the foreground
        /// color of the brush at the same index. It depends on GetDefaultBrushes having filled
        /// every slot.
        /// </summary>
        public void GetDefaultSymbols(RgSymbol[] symbols)
        {
            if ((symbols == null) || (symbols.Length == 0))
                return;

            RgBrush[] brushes = new RgBrush[symbols.Length];
            GetDefaultBrushes(brushes);
            for (int i = 0; i < symbols.Length; i++)
            {
                symbols[i] = new RgSymbol(brushes[i].ForeColor);
                // Every default symbol gets the same fixed size of 200, whatever the palette says.
                symbols[i].Size = 200;
            }
        }

        //pal file related functions
        private void writeColorCombinationPalette(XmlTextWriter writer)
        {
            // The DefCountForColorRampDisplay attribute is parsed with int.Parse when this section
            // is loaded, so it has to be written on every save for the section to load again.
            writer.WriteStartElement("ColorCombinationPalette");
            writer.WriteAttributeString("version", "1.0");
            writer.WriteAttributeString("DefCountForColorRampDisplay", ColorCombinationPalette.DefaultCountForColorRampDisplay.ToString());

            // Entries are written in list order, and that order is kept on reload; entry 0 is the
            // one GetDefaultBrushes and GetDefaultPens use.
            for (int i = 0; i < _colorCombinationPalette.Count; i++)
            {
                writeColorCombinationToXml(writer, _colorCombinationPalette[i]);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes each table format through WriteTableFormatToXml; initTableFormatPalette reads
        /// them back in the same order.
        /// </summary>
        private void writeTableFormatPalette(XmlTextWriter x)
        {
            x.WriteStartElement("TableFormatPalette");
            x.WriteAttributeString("version", "1.0");

            foreach (RgTableFormat tf in _tableFormatPalette)
            {
                WriteTableFormatToXml(x, tf);
            }

            x.WriteEndElement();
        }

        /// <summary>
        /// Chooses the element by brush type: solid brushes become a single Color element, and the
        /// others delegate to the gradient, pattern or texture writers. These are the four names
        /// GetBrushFromXml and findNextBrush recognise. Any other type writes nothing.
        /// </summary>
        private void writeBrushToXml(XmlTextWriter x, RgBrush b)
        {
            switch (b.Type)
            {
                case RegioBrushType.Solid:
                    writeColorToXml(x, b.ForeColor);
                    break;
                case RegioBrushType.Gradient:
                    writeGradientToXml(x, b);
                    break;
                case RegioBrushType.Pattern:
                    writePatternToXml(x, b);
                    break;
                case RegioBrushType.Texture:
                    writeTextureToXml(x, b);
                    break;
            }
        }

        /// <summary>
        /// The element layout written here is what GetSymbolFromXml and initSymbolPalette parse.
        /// Color channels here use the attribute name "a", whereas brush and palette colors use
        /// "alpha", and each reader expects the name its writer uses.
        /// </summary>
        private void writeSymbolToXml(XmlTextWriter x, RgSymbol s)
        {
            x.WriteStartElement("Symbol");
            x.WriteAttributeString("alpha", s.Alpha.ToString());
            // Numbers are written with the invariant culture so a palette saved under one locale
            // parses under another; the readers parse with the same culture.
            x.WriteAttributeString("size", s.Size.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("usesoriginalcolor", s.UsesOriginalColor.ToString());
            x.WriteAttributeString("usesvariablecolor", s.UsesVariableColor.ToString());
            x.WriteStartElement("Color");
            x.WriteAttributeString("a", s.Color.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", s.Color.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", s.Color.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", s.Color.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteStartElement("Hotspot");
            x.WriteAttributeString("x", s.HotSpot.X.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("y", s.HotSpot.Y.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteStartElement("Rawimage");
            // The symbol bitmap is stored as hexadecimal text, two uppercase digits per byte,
            // which string2raw turns back into bytes.
            x.WriteString(raw2string(s.RawImage));
            x.WriteEndElement();
            x.WriteStartElement("Transparentcolor");
            x.WriteAttributeString("a", s.TransparentColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", s.TransparentColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", s.TransparentColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", s.TransparentColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteStartElement("Variablecolor");
            x.WriteAttributeString("a", s.VariableColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", s.VariableColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", s.VariableColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", s.VariableColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteEndElement();
        }

        /// <summary>
        /// Writes a pen as its polygon position and size, then exactly three PenPart elements with
        /// colors and dash style, then the start and end arrows. Readers assign colors to a part by
        /// counting PenPart end tags, so the parts have to stay nested as written.
        /// </summary>
        private void writePenToXml(XmlTextWriter x, RgPen p)
        {
            x.WriteStartElement("Pen");
            x.WriteAttributeString("polygonposition", p.PolygonPenStyle.ToString());
            x.WriteAttributeString("size", p.Size.ToString(CultureInfo.InvariantCulture));
            // The pen is indexed 0 to 2 here, and the readers fill parts in that order; this loop
            // assumes every RgPen has three parts.
            for (int i = 0; i < 3; ++i)
            {
                x.WriteStartElement("PenPart");
                x.WriteAttributeString("percentwidth", p[i].PercentWidth.ToString(CultureInfo.InvariantCulture));
                x.WriteStartElement("BackgroundColor");
                x.WriteAttributeString("r", p[i].BackColor.R.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("g", p[i].BackColor.G.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("b", p[i].BackColor.B.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("alpha", p[i].BackColor.A.ToString(CultureInfo.InvariantCulture));
                x.WriteEndElement();
                x.WriteStartElement("ForegroundColor");
                x.WriteAttributeString("r", p[i].ForeColor.R.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("g", p[i].ForeColor.G.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("b", p[i].ForeColor.B.ToString(CultureInfo.InvariantCulture));
                x.WriteAttributeString("alpha", p[i].ForeColor.A.ToString(CultureInfo.InvariantCulture));
                x.WriteEndElement();
                x.WriteStartElement("DashStyle");
                x.WriteAttributeString("style", p[i].DashStyle.ToString());
                x.WriteEndElement();

                x.WriteEndElement();
            }

            // Enum values are written by name with ToString and read back with Enum.Parse, so
            // renaming an ArrowType member would make older files fail to load.
            x.WriteStartElement("StartArrow");
            x.WriteAttributeString("length", p.StartArrow.Length.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("width", p.StartArrow.Width.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("style", p.StartArrow.Style.ToString());
            x.WriteEndElement();

            x.WriteStartElement("EndArrow");
            x.WriteAttributeString("length", p.EndArrow.Length.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("width", p.EndArrow.Width.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("style", p.EndArrow.Style.ToString());
            x.WriteEndElement();


            x.WriteEndElement();
        }

        /// <summary>
        /// A ramp serialises itself; the element it writes must match the ColorRamp, Colors and
        /// Color layout that initColorCombinationPalette parses.
        /// </summary>
        private void writeColorRampToXml(XmlTextWriter x, RgColorRamp cr)
        {
            cr.WriteToXml(x);
        }

        /// <summary>
        /// Entries of any type other than a ramp or an individual combination are skipped without
        /// output.
        /// </summary>
        private void writeColorCombinationToXml(XmlTextWriter writer, object colorCombination)
        {
            if (colorCombination is RgColorRamp)
            {
                writeColorRampToXml(writer, (RgColorRamp)colorCombination);
                return;
            }
            if (colorCombination is RgColorCombination)
            {
                RgColorCombination RgColorCombination = (RgColorCombination)colorCombination;

                // The count attribute tells the reader how many brushes to pull out with
                // findNextBrush before the end tag, so it must equal the number of brushes written
                // below.
                writer.WriteStartElement("IndividualCombination");
                writer.WriteAttributeString("count", RgColorCombination.Brushes.Length.ToString(CultureInfo.InvariantCulture));

                foreach (RgBrush rgBrush in RgColorCombination.Brushes)
                    this.writeBrushToXml(writer, rgBrush);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The column header format is written before the data cell format; initTableFormatPalette
        /// reads the first CellFormat as the header and the second as data cells.
        /// </summary>
        private void WriteTableFormatToXml(XmlTextWriter x, RgTableFormat tf)
        {
            x.WriteStartElement("TableFormat");
            x.WriteAttributeString("columnHeader", tf.ColumnHeaderVisible.ToString());
            WriteCellFormatToXml(x, tf.ColumnHeaderFormat);
            WriteCellFormatToXml(x, tf.DataCellFormat);
            x.WriteEndElement();
        }

        private void WriteCellFormatToXml(XmlTextWriter x, RgCellFormat cf)
        {
            x.WriteStartElement("CellFormat");
            x.WriteAttributeString("Alignment", cf.Alignment.ToString());

            // initColumnFormat finds these children by position: a brush first, then the next six
            // Pen elements in the order top, bottom, left, right, row, column, then an optional
            // Font. Reordering these calls would swap borders on reload.
            this.writeBrushToXml(x, cf.Background);
            this.writePenToXml(x, cf.TopBorder);
            this.writePenToXml(x, cf.BottomBorder);
            this.writePenToXml(x, cf.LeftBorder);
            this.writePenToXml(x, cf.RightBorder);
            this.writePenToXml(x, cf.RowBorder);
            this.writePenToXml(x, cf.ColumnBorder);


            //17.08.2009: Added the font to user defined table formats.
            this.WriteFontToXml(x, cf.Font);


            x.WriteEndElement();
        }

        //17.08.2009: New method to write the font to the palette
        private void WriteFontToXml(XmlTextWriter x, RgFont rgFont)
        {
            x.WriteStartElement("Font");

            // Colors are stored as HTML color strings and read back with ColorTranslator.FromHtml
            // in GetFontFromXml.
            x.WriteAttributeString("Family", rgFont.FontFamily);
            x.WriteAttributeString("Effect", rgFont.Effect.ToString());
            x.WriteAttributeString("Size", rgFont.Size.ToString(NumberFormatInfo.InvariantInfo));
            x.WriteAttributeString("Style", rgFont.Style.ToString());
            x.WriteAttributeString("ForeColor", rgFont.ForeColorHtml);
            x.WriteAttributeString("BackColor", rgFont.BackColorHtml);

            x.WriteEndElement();
        }

        /// <summary>
        /// Reads a palette file in one forward pass. Each recognised section start is handed to its
        /// init method, which consumes the section up to its end tag and replaces the matching
        /// list. The method returns false, and shows the invalid-palette message, as soon as one
        /// section fails; sections read before that keep their new content. Other exceptions also
        /// return false, but without a message.
        /// </summary>
        public bool LoadPalette(string aFileName)
        {
            XmlTextReader xtr = null;
            bool colorcomboloaded = false;
            try
            {
                xtr = new XmlTextReader(aFileName);
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                xtr.XmlResolver = null;
                // Once the end of input is reached Read returns false and Name is empty, so the
                // switch falls to the default branch and the loop ends.
                while (!xtr.EOF)
                {
                    xtr.Read();
                    // Section names match in any letter case. The switch also sees end tags, but
                    // every init method stops on its own section's end tag, and the next Read
                    // moves past it.
                    switch (xtr.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "COLORPALETTE":
                            // A self-closing section such as <ColorPalette/> has no end tag, so
                            // its init method would read on into the following sections; skipping
                            // it leaves the current list unchanged instead of emptying it.
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initColorPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "GRADIENTPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initGradientPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "PATTERNPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initPatternPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "TEXTUREPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initTexturePalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "PENPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initPenPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "SYMBOLPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initSymbolPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "COLORRAMPPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initColorRampPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        case "COLORCOMBINATIONPALETTE":
                            // The attribute is required: when it is absent, int.Parse throws, and
                            // the outer catch returns false without showing a message.
                            if (!xtr.IsEmptyElement)
                            {
                                // note: This setting is necessary to match the PresentationLayer setting            
                                int defCountForColorRampDisplay = int.Parse(xtr.GetAttribute("DefCountForColorRampDisplay"));
                                ColorCombinationPalette.DefaultCountForColorRampDisplay = defCountForColorRampDisplay;
                                if (!initColorCombinationPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                                // Marks that combinations came from this file, so the ramp-based
                                // fallback below does not overwrite them.
                                colorcomboloaded = true;
                            }
                            break;
                        case "TABLEFORMATPALETTE":
                            if (!xtr.IsEmptyElement)
                            {
                                if (!initTableFormatPalette(xtr))
                                {
                                    GuiMessages.ShowError(GuiStrings.PaletteFileInvalid);
                                    return false;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // if we didnt have a combo palette, we'll build one out of the color ramps
                // note that all we have is a color ramp with 2 colors, wich Um.. isnt much
                if (!colorcomboloaded)
                {
                    // The fallback takes whatever is in the ramp list at this moment: ramps from
                    // this file if it had a ColorRampPalette section, otherwise those from an
                    // earlier load.
                    var ramps = new ArrayList();
                    foreach (RgColorRamp cr in _colorRampPalette)
                        ramps.Add(cr);
                    updateColorCombinationPalette(ramps);
                }
            }
            catch
            {
                // Reader errors such as malformed XML or an unreadable file end up here and return
                // false without a dialog; callers such as initPalettes react to that result.
                return false;
            }
            finally
            {
                if (xtr != null)
                {
                    xtr.Close();
                }
                xtr = null;
            }

            return true;
        }

        // convenience functions avoiding type conversion
        public RgPen GetRgPen(int penIndex)
        {
            // Casts the entry at the index; an index outside the list throws
            // ArgumentOutOfRangeException.
            return (RgPen)_penPalette[penIndex];
        }

        public RgSymbol GetRgSymbol(int idx)
        {
            return (RgSymbol)_symbolPalette[idx];
        }


        // Get-Functions to read XML-Snippets
        public RgSymbol GetSymbolFromXml(XmlTextReader x)
        {
            // The reader must stand on a Symbol start element. The attributes are read first, and
            // the loop then walks the children until it reaches the next node named Symbol, the
            // closing tag, leaving the reader there for the caller.
            int a, r, g, b;
            RgSymbol res = new RgSymbol();
            res.Alpha = (byte)int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
            res.Size = float.Parse(x.GetAttribute("size"), CultureInfo.InvariantCulture);
            res.UsesOriginalColor = (x.GetAttribute("usesoriginalcolor").Equals("True"));
            res.UsesVariableColor = (x.GetAttribute("usesvariablecolor").Equals("True"));
            x.Read();
            // Children are recognised by name only; unknown nodes, whitespace and text are skipped
            // by the default branch so the loop always advances.
            while (!(x.Name.ToUpper(CultureInfo.InvariantCulture) == "SYMBOL"))
            {
                switch (x.Name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "COLOR":
                        a = int.Parse(x.GetAttribute("a"), CultureInfo.InvariantCulture);
                        r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                        g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                        b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                        res.Color = Color.FromArgb(a, r, g, b);
                        x.Read();
                        break;
                    case "TRANSPARENTCOLOR":
                        a = int.Parse(x.GetAttribute("a"), CultureInfo.InvariantCulture);
                        r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                        g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                        b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                        res.TransparentColor = Color.FromArgb(a, r, g, b);
                        x.Read();
                        break;
                    case "VARIABLECOLOR":
                        a = int.Parse(x.GetAttribute("a"), CultureInfo.InvariantCulture);
                        r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                        g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                        b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                        res.VariableColor = Color.FromArgb(a, r, g, b);
                        x.Read();
                        break;
                    case "RAWIMAGE":
                        // ReadString stops on the Rawimage end tag, and the following Read moves
                        // past it.
                        res.RawImage = string2raw(x.ReadString());
                        x.Read();
                        break;
                    case "HOTSPOT":
                        PointF p = new PointF(float.Parse(x.GetAttribute("x"), CultureInfo.InvariantCulture), float.Parse(x.GetAttribute("y"), CultureInfo.InvariantCulture));
                        res.HotSpot = p;
                        x.Read();
                        break;
                    default:
                        x.Read();
                        break;
                }
            }
            return res;
        }

        /// <summary>
        /// The reader must stand on a Pen start element; the method returns with the reader on the
        /// closing Pen tag. penCount starts at 0 and rises by one at each PenPart end tag, so
        /// colors and dash styles go to the part they are nested in.
        /// </summary>
        public RgPen GetPenFromXml(XmlTextReader x)
        {
            RgPen result = new RgPen();
            result.PolygonPenStyle = (PolygonPenStyle)Enum.Parse(typeof(PolygonPenStyle), x.GetAttribute("polygonposition"));
            result.Size = float.Parse(x.GetAttribute("size"), CultureInfo.InvariantCulture);
            int penCount = 0;
            x.Read();
            while (!(x.Name.ToUpper(CultureInfo.InvariantCulture) == "PEN"))
            {
                switch (x.Name.ToUpper(CultureInfo.InvariantCulture))
                {
                    case "PENPART":
                        if (x.IsStartElement())
                        {
                            result[penCount].PercentWidth = float.Parse(x.GetAttribute("percentwidth"), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Only end tags reach this branch, because IsStartElement returns
                            // false on an end element.
                            ++penCount;
                        }
                        x.Read();
                        break;
                    case "BACKGROUNDCOLOR":
                        if (x.IsStartElement())
                        {
                            int r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                            int a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            result[penCount].BackColor = Color.FromArgb(a, r, g, b);
                        }
                        x.Read();
                        break;
                    case "FOREGROUNDCOLOR":
                        if (x.IsStartElement())
                        {
                            int r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                            int a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            result[penCount].ForeColor = Color.FromArgb(a, r, g, b);
                        }
                        x.Read();
                        break;
                    case "DASHSTYLE":
                        if (x.IsStartElement())
                        {
                            result[penCount].DashStyle = (PenDashStyle)Enum.Parse(typeof(PenDashStyle), x.GetAttribute("style"));
                        }
                        x.Read();
                        break;

                    case "STARTARROW":
                        if (x.IsStartElement())
                        {
                            result.StartArrow.Style = (ArrowType)Enum.Parse(typeof(ArrowType), x.GetAttribute("style"));
                            result.StartArrow.Length = float.Parse(x.GetAttribute("length"), CultureInfo.InvariantCulture);
                            result.StartArrow.Width = float.Parse(x.GetAttribute("width"), CultureInfo.InvariantCulture);
                        }
                        x.Read();
                        break;

                    case "ENDARROW":
                        if (x.IsStartElement())
                        {
                            result.EndArrow.Style = (ArrowType)Enum.Parse(typeof(ArrowType), x.GetAttribute("style"));
                            result.EndArrow.Length = float.Parse(x.GetAttribute("length"), CultureInfo.InvariantCulture);
                            result.EndArrow.Width = float.Parse(x.GetAttribute("width"), CultureInfo.InvariantCulture);
                        }
                        x.Read();
                        break;

                    default:
                        x.Read();
                        break;
                }
            }
            return result;
        }

        //17.08.2009: Added the method for reading the font from the palette
        RgFont GetFontFromXml(XmlTextReader paletteReader)
        {
            // Reads only the attributes of the current Font element and does not move the reader;
            // initColumnFormat advances past it afterwards.
            RgFont result = new RgFont();
            result.FontFamily = paletteReader.GetAttribute("Family");
            result.Effect = (RegioFontEffect)Enum.Parse(typeof(RegioFontEffect), paletteReader.GetAttribute("Effect"));
            result.Size = float.Parse(paletteReader.GetAttribute("Size"), CultureInfo.InvariantCulture);
            // FontStyle is a flags enum: a combined value is written as a comma-separated list
            // such as "Bold, Italic", which Enum.Parse accepts.
            result.Style = (FontStyle)Enum.Parse(typeof(FontStyle), paletteReader.GetAttribute("Style"));
            result.ForeColor = ColorTranslator.FromHtml(paletteReader.GetAttribute("ForeColor"));
            result.BackColor = ColorTranslator.FromHtml(paletteReader.GetAttribute("BackColor"));
            return result;
        }

        /// <summary>
        /// Builds a brush from the element the reader is on and returns null for any other element
        /// name. Color and Texture are single elements, and the reader stays on them. Gradient and
        /// Pattern read their child colors until the closing tag with the same name, where the
        /// reader is left.
        /// </summary>
        public RgBrush GetBrushFromXml(XmlTextReader x)
        {
            int a, r, g, b;
            RgBrush res = new RgBrush();
            switch (x.Name.ToUpper(CultureInfo.InvariantCulture))
            {
                case "COLOR":
                    a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                    r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                    g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                    b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                    Color col = Color.FromArgb(a, r, g, b);
                    res.Type = RegioBrushType.Solid;
                    res.ForeColor = col;
                    return res;
                case "GRADIENT":
                    res.Type = RegioBrushType.Gradient;
                    res.GradientType = (RegioBrushGradientType)Enum.Parse(typeof(RegioBrushGradientType), x.GetAttribute("style"));
                    // The angle attribute is read only for the two gradient styles the writer
                    // stores it for; other styles keep the default angle.
                    if ((res.GradientType == RegioBrushGradientType.Linear) || (res.GradientType == RegioBrushGradientType.CenterToCorner))
                        res.GradientAngle = float.Parse(x.GetAttribute("linearangle"), CultureInfo.InvariantCulture);
                    x.Read();
                    // The loop stops on the next node named Gradient, which is the closing tag
                    // because gradients do not nest.
                    while (!(x.Name.ToUpper(CultureInfo.InvariantCulture) == "GRADIENT"))
                    {
                        switch (x.Name.ToUpper(CultureInfo.InvariantCulture))
                        {
                            case "STARTCOLOR":
                                a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                                g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                                b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                                res.ForeColor = Color.FromArgb(a, r, g, b);
                                x.Read();
                                break;
                            case "ENDCOLOR":
                                a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                                g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                                b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                                res.BackColor = Color.FromArgb(a, r, g, b);
                                x.Read();
                                break;
                            default:
                                x.Read();
                                break;
                        }
                    }
                    return res;

                case "PATTERN":
                    res.Type = RegioBrushType.Pattern;
                    // The pattern is a 64-bit value written as a decimal string with the invariant
                    // culture, so ulong.Parse reads back exactly what writePatternToXml wrote.
                    res.TextureStyle = ulong.Parse(x.GetAttribute("TextureStyle"), CultureInfo.InvariantCulture);
                    x.Read();
                    while (!(x.Name.ToUpper(CultureInfo.InvariantCulture) == "PATTERN"))
                    {
                        switch (x.Name.ToUpper(CultureInfo.InvariantCulture))
                        {
                            case "FORECOLOR":
                                a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                                g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                                b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                                res.ForeColor = Color.FromArgb(a, r, g, b);
                                x.Read();
                                break;
                            case "BACKCOLOR":
                                a = int.Parse(x.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                r = int.Parse(x.GetAttribute("r"), CultureInfo.InvariantCulture);
                                g = int.Parse(x.GetAttribute("g"), CultureInfo.InvariantCulture);
                                b = int.Parse(x.GetAttribute("b"), CultureInfo.InvariantCulture);
                                res.BackColor = Color.FromArgb(a, r, g, b);
                                x.Read();
                                break;
                            default:
                                x.Read();
                                break;
                        }

                    }
                    return res;

                case "TEXTURE":
                    res.Type = RegioBrushType.Texture;
                    res.InternalTextureID = int.Parse(x.GetAttribute("internalid"), CultureInfo.InvariantCulture);
                    return res;

                default:
                    // Callers check for null: initColumnFormat only calls this on one of the four
                    // brush names, and initColorCombinationPalette only after findNextBrush has
                    // found one.
                    return null;
            }
        }

        /// <summary>
        /// Reads forward until it stands on the start of a Color, Gradient, Pattern or Texture
        /// element and returns true; it returns false at the end of input. It always reads at least
        /// once, so a call made while on a brush moves to the next one.
        /// </summary>
        private bool findNextBrush(XmlTextReader reader)
        {
            bool found = false;
            while (!found)
            {
                // IsStartElement also skips whitespace and other non-content nodes, so these are
                // never mistaken for brushes.
                if (reader.Read())
                {
                    if (reader.IsStartElement())
                    {
                        string name = reader.Name.ToUpper(CultureInfo.InvariantCulture);
                        if ((name == "COLOR") || (name == "GRADIENT") || (name == "PATTERN") || (name == "TEXTURE"))
                        {
                            found = true;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        // Private utility functions

        public string GetPalettePath()
        {
            // Returns the palette directory with its trailing separator, ready for a file name to
            // be appended.
            return this._palettePath;
        }

        /// <summary>
        /// The field is initialised at its declaration and is never set to null in this class, so
        /// loads go through SetContent.
        /// </summary>
        private void updateColorCombinationPalette(ArrayList palette)
        {
            //create the combo palette if not existing
            if (_colorCombinationPalette == null)
            {
                _colorCombinationPalette = new ColorCombinationPalette(palette);
            }
            else
            {
                // update the existing one so we dont have to tell all the ...
                // ... maps about it.
                _colorCombinationPalette.SetContent(palette);
            }
        }

        /// <summary>
        /// Returns the user's palette directory when it exists and contains at least one file
        /// matching filter (for example "*.pal"), otherwise the palettes folder beside the entry
        /// assembly.
        /// </summary>
        private DirectoryInfo getPaletteDirectoryInfo(string filter)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(_palettePath);
            if (!dirInfo.Exists || dirInfo.GetFiles(filter).Length == 0)
            {
                // The trailing separator is added so that "palettes" is appended as a subfolder
                // rather than glued onto the directory name.
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                if (!path.EndsWith("\\"))
                    path += "\\";

                dirInfo = new DirectoryInfo(path + "palettes");
            }

            return dirInfo;
        }

        // Init-Functions to load XML-Palette into memory 

        private bool initTexturePalette(XmlTextReader paletteReader)
        {
            // Each init method follows the same pattern: clear the list, read until the section's
            // own end tag or the end of input, build objects from start elements, and return false
            // on any parse error, leaving the list partly filled.
            _texturePalette.Clear();
            RgBrush brush = new RgBrush();
            try
            {
                bool done = false;
                while (!done)
                {
                    // Texture elements are self-closing, so each brush is added at its start tag
                    // instead of waiting for an end tag.
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "TEXTUREPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "TEXTURE":
                            if (paletteReader.IsStartElement())
                            {
                                brush = new RgBrush();
                                brush.Type = RegioBrushType.Texture;
                                brush.InternalTextureID = int.Parse(paletteReader.GetAttribute("internalid"), CultureInfo.InvariantCulture);
                                _texturePalette.Add(brush);
                            }
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the color grid: a PaletteRow start tag opens a new row, Color elements add
        /// named colors to it, and the row joins the grid only when its end tag is read.
        /// </summary>
        private bool initColorPalette(XmlTextReader paletteReader)
        {
            _colorPalette.Clear();
            try
            {
                bool done = false;
                ArrayList paletteRow = new ArrayList();
                while (!done)
                {
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "COLORPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "PALETTEROW":
                            if (paletteReader.IsStartElement())
                            {
                                paletteRow = new ArrayList();
                            }
                            else
                            {
                                _colorPalette.Add(paletteRow);
                            }
                            break;
                        case "COLOR":
                            if (paletteReader.IsStartElement())
                            {
                                int a = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                int r = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int g = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int b = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                // The element's text is the color's display name; ReadString
                                // leaves the reader on the Color end tag, which the next Read
                                // passes.
                                string colorName = paletteReader.ReadString();
                                Color myColor = Color.FromArgb(a, r, g, b);
                                paletteRow.Add(new ColorContainer(colorName, myColor));
                            }
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the pen list. The pen is created at its start tag from its attributes, and its
        /// three parts are filled as PenPart elements close, part advancing from 0 to 2. The pen is
        /// added at its end tag.
        /// </summary>
        private bool initPenPalette(XmlTextReader paletteReader)
        {
            _penPalette.Clear();
            RgPen pen = new RgPen();
            int part = 0;
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    string name = paletteReader.Name.ToUpper(CultureInfo.InvariantCulture);
                    switch (name)
                    {
                        case "PENPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "PEN":
                            if (paletteReader.IsStartElement())
                            {
                                pen = new RgPen();

                                pen.PolygonPenStyle = (PolygonPenStyle)Enum.Parse(typeof(PolygonPenStyle), paletteReader.GetAttribute("polygonposition"));

                                pen.Size = float.Parse(paletteReader.GetAttribute("size"), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // part is reset so the next pen's first PenPart writes into index
                                // 0.
                                part = 0;
                                _penPalette.Add(pen);
                                
                            }
                            break;
                        case "PENPART":
                            if (paletteReader.IsStartElement())
                            {
                                pen[part].PercentWidth = float.Parse(paletteReader.GetAttribute("percentwidth"), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                part++;
                            }
                            break;
                        case "BACKGROUNDCOLOR":
                            if (paletteReader.IsStartElement())
                            {
                                int r = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int g = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int b = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                int a = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                pen[part].BackColor = Color.FromArgb(a, r, g, b);
                            }
                            break;

                        case "FOREGROUNDCOLOR":
                            if (paletteReader.IsStartElement())
                            {
                                int r = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int g = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int b = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                int a = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                pen[part].ForeColor = Color.FromArgb(a, r, g, b);
                            }
                            break;
                        case "DASHSTYLE":
                            if (paletteReader.IsStartElement())
                            {
                                pen[part].DashStyle = (PenDashStyle)Enum.Parse(typeof(PenDashStyle), paletteReader.GetAttribute("style"));
                            }
                            break;

                        case "STARTARROW":
                            if (paletteReader.IsStartElement())
                            {
                                pen.StartArrow.Style = (ArrowType)Enum.Parse(typeof(ArrowType), paletteReader.GetAttribute("style"));
                                pen.StartArrow.Length = float.Parse(paletteReader.GetAttribute("length"), CultureInfo.InvariantCulture);
                                pen.StartArrow.Width = float.Parse(paletteReader.GetAttribute("width"), CultureInfo.InvariantCulture);
                            }
                            break;

                        case "ENDARROW":
                            if (paletteReader.IsStartElement())
                            {
                                pen.EndArrow.Style = (ArrowType)Enum.Parse(typeof(ArrowType), paletteReader.GetAttribute("style"));
                                pen.EndArrow.Length = float.Parse(paletteReader.GetAttribute("length"), CultureInfo.InvariantCulture);
                                pen.EndArrow.Width = float.Parse(paletteReader.GetAttribute("width"), CultureInfo.InvariantCulture);
                            }
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the ramp list. The count attribute on Colors sizes the color array, Color
        /// elements fill it in order, and the array is attached to the ramp when Colors closes.
        /// More Color elements than the count cause an index exception, which makes the method
        /// return false.
        /// </summary>
        private bool initColorRampPalette(XmlTextReader paletteReader)
        {
            _colorRampPalette.Clear();
            RgColorRamp cr = new RgColorRamp();
            Color[] ca = null;
            int count = 0;
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "COLORRAMPPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "COLORRAMP":
                            if (paletteReader.IsStartElement())
                            {
                                cr = new RgColorRamp();
                                cr.ColorRampType = (ColorRampType)Enum.Parse(typeof(ColorRampType), paletteReader.GetAttribute("type"));
                            }
                            else
                            {
                                _colorRampPalette.Add(cr);
                            }
                            break;
                        case "COLORS":
                            if (paletteReader.IsStartElement())
                            {
                                ca = new Color[int.Parse(paletteReader.GetAttribute("count"))];
                            }
                            else
                            {
                                // Resetting count here lets the next ramp's Colors element start
                                // filling at index 0.
                                cr.Colors = ca;
                                count = 0;
                            }
                            break;
                        case "COLOR":
                            if (paletteReader.IsStartElement())
                            {
                                int r = int.Parse(paletteReader.GetAttribute("r"));
                                int g = int.Parse(paletteReader.GetAttribute("g"));
                                int b = int.Parse(paletteReader.GetAttribute("b"));
                                int a = int.Parse(paletteReader.GetAttribute("alpha"));
                                ca[count] = Color.FromArgb(a, r, g, b);
                                count++;
                            }
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the new combination list in a local list and installs it through
        /// updateColorCombinationPalette only after the whole section has parsed. Unlike the other
        /// init methods, a failure leaves the previous combinations untouched. Ramps use ColorRamp,
        /// Colors and Color elements; individual combinations hold a fixed number of brushes.
        /// </summary>
        private bool initColorCombinationPalette(XmlTextReader paletteReader)
        {
            RgColorRamp colorRamp = null;
            RgColorCombination colorCombination = null;
            Color[] colorArray = null;
            RgBrush[] brushArray = null;
            int countcolors = -1;
            ArrayList palette = new ArrayList();
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    string name = paletteReader.Name.ToUpper(CultureInfo.InvariantCulture);
                    switch (name)
                    {
                        case "COLORCOMBINATIONPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "COLORRAMP":
                            if (paletteReader.IsStartElement())
                            {
                                colorRamp = new RgColorRamp();
                                colorRamp.ColorRampType = (ColorRampType)Enum.Parse(typeof(ColorRampType), paletteReader.GetAttribute("type"));
                            }
                            else
                            {
                                palette.Add(colorRamp);
                            }
                            break;
                        case "COLORS":
                            if (paletteReader.IsStartElement())
                            {
                                colorArray = new Color[int.Parse(paletteReader.GetAttribute("count"))];
                                countcolors = 0;
                            }
                            else
                            {
                                colorRamp.Colors = colorArray;
                            }
                            break;
                        case "COLOR":
                            if (paletteReader.IsStartElement())
                            {
                                int r = int.Parse(paletteReader.GetAttribute("r"));
                                int g = int.Parse(paletteReader.GetAttribute("g"));
                                int b = int.Parse(paletteReader.GetAttribute("b"));
                                int a = int.Parse(paletteReader.GetAttribute("alpha"));
                                colorArray[countcolors] = Color.FromArgb(a, r, g, b);
                                countcolors++;
                            }
                            break;
                        case "INDIVIDUALCOMBINATION":
                            if (paletteReader.IsStartElement())
                            {
                                colorCombination = new RgColorCombination();
                                // All brushes are read at the start tag. Example: count="3" makes
                                // three findNextBrush and GetBrushFromXml rounds, and the outer
                                // loop then meets the IndividualCombination end tag, which
                                // attaches the array.
                                brushArray = new RgBrush[int.Parse(paletteReader.GetAttribute("count"))];
                                int count = 0;
                                while (count < brushArray.Length)
                                {
                                    if (!findNextBrush(paletteReader))
                                    {
                                        // Input that ends before count brushes are found is
                                        // treated as a broken palette: the throw reaches the catch
                                        // below and the method returns false.
                                        throw (new Exception("Error reading palette"));
                                    }

                                    brushArray[count] = GetBrushFromXml(paletteReader);
                                    count++;
                                }
                            }
                            else
                            {
                                colorCombination.Brushes = brushArray;
                                palette.Add(colorCombination);
                            }
                            break;
                    }
                }
                this.updateColorCombinationPalette(palette);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the table formats. At each TableFormat start tag, two initColumnFormat calls
        /// consume the header and the data cell format; the format joins the list at the
        /// TableFormat end tag.
        /// </summary>
        private bool initTableFormatPalette(XmlTextReader paletteReader)
        {
            _tableFormatPalette.Clear();

            RgTableFormat tableFormat = new RgTableFormat();
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "TABLEFORMATPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "TABLEFORMAT":
                            if (paletteReader.IsStartElement())
                            {
                                tableFormat = new RgTableFormat();
                                tableFormat.ColumnHeaderVisible = bool.Parse(paletteReader.GetAttribute("columnHeader"));
                                // The order of these two calls must match WriteTableFormatToXml,
                                // which writes the header format first.
                                tableFormat.ColumnHeaderFormat = this.initColumnFormat(paletteReader);
                                tableFormat.DataCellFormat = this.initColumnFormat(paletteReader);
                            }
                            else
                            {
                                _tableFormatPalette.Add(tableFormat);
                            }
                            break;
                    }

                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads forward to the next CellFormat start element and fills a cell format from it by
        /// position: the first brush element, the next six Pen elements as top, bottom, left,
        /// right, row and column borders, then an optional Font. It returns on the CellFormat end
        /// tag. Exceptions are reported and then rethrown to initTableFormatPalette, which returns
        /// false.
        /// </summary>
        private RgCellFormat initColumnFormat(XmlTextReader paletteReader)
        {
            RgCellFormat cellFormat = new RgCellFormat();

            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    string t = paletteReader.Name.ToUpper(CultureInfo.InvariantCulture);
                    if (t == "CELLFORMAT")
                    {
                        if (paletteReader.IsStartElement())
                        {
                            cellFormat = new RgCellFormat();
                            cellFormat.Alignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), paletteReader.GetAttribute("Alignment"));

                            // Skips the attribute-bearing start tag and any whitespace until the
                            // first brush element; GetBrushFromXml then reads whichever of the
                            // four kinds it is.
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "COLOR" &&
                                paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "GRADIENT" &&
                                paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PATTERN" &&
                                paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "TEXTURE")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.Background = GetBrushFromXml(paletteReader);
                            paletteReader.Read();

                            // Each border is found by scanning for the next node named Pen; the
                            // Read after each GetPenFromXml moves off the previous closing Pen tag
                            // so the scan does not stop on it again.
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.TopBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();
                            
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.BottomBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();
                            
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.LeftBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();
                            
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.RightBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();
                            
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.RowBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();
                            
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "PEN")
                            {
                                paletteReader.Read();
                            }

                            cellFormat.ColumnBorder = GetPenFromXml(paletteReader);
                            paletteReader.Read();


                            //17.08.2009: Now some API-Addings bring here the support for changing fonts in user defined table styles
                            // Formats saved before fonts were stored have no Font element, so
                            // the search stops at the end of this cell format or of the input.
                            while (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "FONT" &&
                                paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "CELLFORMAT" &&
                                !paletteReader.EOF)
                            {
                                paletteReader.Read();
                            }

                            // Reached when the scan stopped on a CellFormat end tag or at the end
                            // of input: the format is returned without a font, so its font keeps
                            // the RgCellFormat default.
                            if (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture) != "FONT")
                            {
                                return cellFormat;
                            }

                            cellFormat.Font = GetFontFromXml(paletteReader);
                            paletteReader.Read();
                        }
                        else
                        {
                            // A CellFormat end tag met in the outer loop, after the font was read,
                            // ends this cell format.
                            return cellFormat;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GuiTools.HandleUnexpectedException(this, e);
                throw;
            }

            // Reached only if the input ends before any CellFormat start element is found.
            return null;
        }

        /// <summary>
        /// Rebuilds the symbol list. A Symbol start tag creates the symbol from its attributes, the
        /// color, bitmap and hotspot elements fill the current symbol, and the symbol is added at
        /// its end tag.
        /// </summary>
        private bool initSymbolPalette(XmlTextReader paletteReader)
        {
            _symbolPalette.Clear();
            RgSymbol symbol = new RgSymbol();
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    string name = paletteReader.Name.ToUpper(CultureInfo.InvariantCulture);
                    switch (name)
                    {
                        case "SYMBOLPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "SYMBOL":
                            if (paletteReader.IsStartElement())
                            {
                                symbol = new RgSymbol();
                                symbol.Alpha = (byte)int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                                symbol.Size = float.Parse(paletteReader.GetAttribute("size"), CultureInfo.InvariantCulture);
                                symbol.UsesOriginalColor = (paletteReader.GetAttribute("usesoriginalcolor").Equals("True"));
                                symbol.UsesVariableColor = (paletteReader.GetAttribute("usesvariablecolor").Equals("True"));
                            }
                            else
                            {
                                _symbolPalette.Add(symbol);
                            }
                            break;

                        // There is no start-tag check here: the writer emits Color as a
                        // self-closing element, so it is met only once per symbol.
                        case "COLOR":
                            {
                                int colA = int.Parse(paletteReader.GetAttribute("a"), CultureInfo.InvariantCulture);
                                int colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                symbol.Color = Color.FromArgb(colA, colR, colG, colB);
                            }
                            break;

                        case "TRANSPARENTCOLOR":
                            {
                                int colA = int.Parse(paletteReader.GetAttribute("a"), CultureInfo.InvariantCulture);
                                int colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                symbol.TransparentColor = Color.FromArgb(colA, colR, colG, colB);
                            }
                            break;

                        case "VARIABLECOLOR":
                            {
                                int colA = int.Parse(paletteReader.GetAttribute("a"), CultureInfo.InvariantCulture);
                                int colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                                int colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                                int colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                                symbol.VariableColor = Color.FromArgb(colA, colR, colG, colB);
                            }
                            break;

                        // ReadString consumes the hex text and stops on the Rawimage end tag,
                        // which the next loop iteration reads past.
                        case "RAWIMAGE":
                            symbol.RawImage = string2raw(paletteReader.ReadString());
                            break;

                        case "HOTSPOT":
                            PointF p = new PointF(float.Parse(paletteReader.GetAttribute("x"), CultureInfo.InvariantCulture), float.Parse(paletteReader.GetAttribute("y"), CultureInfo.InvariantCulture));
                            symbol.HotSpot = p;
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the gradient list. The style and, where applicable, the angle come from the
        /// Gradient start tag; StartColor and EndColor set the fore and back colors of the current
        /// gradient, which is added at its end tag.
        /// </summary>
        private bool initGradientPalette(XmlTextReader paletteReader)
        {
            _gradientPalette.Clear();
            RgBrush gradient = new RgBrush();
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "GRADIENTPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "GRADIENT":
                            if (paletteReader.IsStartElement())
                            {
                                gradient = new RgBrush();
                                gradient.Type = RegioBrushType.Gradient;
                                gradient.GradientType = (RegioBrushGradientType)Enum.Parse(typeof(RegioBrushGradientType), paletteReader.GetAttribute("style"));
                                if ((gradient.GradientType == RegioBrushGradientType.Linear) || (gradient.GradientType == RegioBrushGradientType.CenterToCorner))
                                    gradient.GradientAngle = float.Parse(paletteReader.GetAttribute("linearangle"), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                _gradientPalette.Add(gradient);
                            }
                            break;
                        // Start and end colors become ForeColor and BackColor, the same mapping
                        // writeGradientToXml and GetBrushFromXml use.
                        case "STARTCOLOR":
                            int colA = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            int colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            gradient.ForeColor = Color.FromArgb(colA, colR, colG, colB);
                            break;
                        case "ENDCOLOR":
                            colA = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            gradient.BackColor = Color.FromArgb(colA, colR, colG, colB);
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the pattern list. TextureStyle comes from the Pattern start tag, ForeColor and
        /// BackColor fill the current pattern, and the pattern is added at its end tag.
        /// </summary>
        private bool initPatternPalette(XmlTextReader paletteReader)
        {
            _patternPalette.Clear();
            RgBrush pattern = new RgBrush();
            try
            {
                bool done = false;
                while (!done)
                {
                    done = !paletteReader.Read();
                    switch (paletteReader.Name.ToUpper(CultureInfo.InvariantCulture))
                    {
                        case "PATTERNPALETTE":
                            if (!paletteReader.IsStartElement())
                            {
                                done = true;
                            }
                            break;
                        case "PATTERN":
                            if (paletteReader.IsStartElement())
                            {
                                pattern = new RgBrush();
                                pattern.Type = RegioBrushType.Pattern;
                                pattern.TextureStyle = ulong.Parse(paletteReader.GetAttribute("TextureStyle"), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                _patternPalette.Add(pattern);
                            }
                            break;
                        case "FORECOLOR":
                            int colA = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            int colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            int colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            int colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            pattern.ForeColor = Color.FromArgb(colA, colR, colG, colB);
                            break;
                        case "BACKCOLOR":
                            colA = int.Parse(paletteReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                            colR = int.Parse(paletteReader.GetAttribute("r"), CultureInfo.InvariantCulture);
                            colG = int.Parse(paletteReader.GetAttribute("g"), CultureInfo.InvariantCulture);
                            colB = int.Parse(paletteReader.GetAttribute("b"), CultureInfo.InvariantCulture);
                            pattern.BackColor = Color.FromArgb(colA, colR, colG, colB);
                            break;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the color grid as PaletteRow elements holding Color elements whose text is the
        /// color's name, the layout initColorPalette reads.
        /// </summary>
        private void writeColorPalette(XmlTextWriter x)
        {
            x.WriteStartElement("ColorPalette");
            x.WriteAttributeString("version", "1.0");
            foreach (ArrayList paletteRow in _colorPalette)
            {
                x.WriteStartElement("PaletteRow");
                foreach (ColorContainer cc in paletteRow)
                {
                    x.WriteStartElement("Color");
                    x.WriteAttributeString("r", cc.MyColor.R.ToString(CultureInfo.InvariantCulture));
                    x.WriteAttributeString("g", cc.MyColor.G.ToString(CultureInfo.InvariantCulture));
                    x.WriteAttributeString("b", cc.MyColor.B.ToString(CultureInfo.InvariantCulture));
                    x.WriteAttributeString("alpha", cc.MyColor.A.ToString(CultureInfo.InvariantCulture));
                    x.WriteString(cc.Name);
                    x.WriteEndElement();
                }
                x.WriteEndElement();
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// Writes a solid color as a Color element with the "alpha" attribute that GetBrushFromXml
        /// reads for solid brushes.
        /// </summary>
        private void writeColorToXml(XmlTextWriter x, Color c)
        {
            x.WriteStartElement("Color");
            x.WriteAttributeString("r", c.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", c.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", c.B.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("alpha", c.A.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
        }

        /// <summary>
        /// Pens are written in list order, so the indexes used by GetRgPen stay the same after a
        /// reload.
        /// </summary>
        private void writePenPalette(XmlTextWriter x)
        {
            x.WriteStartElement("PenPalette");
            x.WriteAttributeString("version", "1.0");
            foreach (RgPen p in _penPalette)
            {
                this.writePenToXml(x, p);
            }

            x.WriteEndElement();
        }

        private void writeSymbolPalette(XmlTextWriter x)
        {
            x.WriteStartElement("SymbolPalette");
            x.WriteAttributeString("version", "1.0");

            // bogus symbol to guarantee there are ALWAYS rawimages in the palette
            if (_symbolPalette.Count == 0)
                this.writeSymbolToXml(x, new RgSymbol());
            else
            {
                // Symbols are written in list order, so indexes used with GetRgSymbol survive a
                // save and reload.
                foreach (RgSymbol s in _symbolPalette)
                {
                    this.writeSymbolToXml(x, s);
                }
            }
            x.WriteEndElement();
        }

        private void writeGradientPalette(XmlTextWriter x)
        {
            x.WriteStartElement("GradientPalette");
            x.WriteAttributeString("version", "1.0");
            foreach (RgBrush gb in _gradientPalette)
            {
                this.writeGradientToXml(x, gb);
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// The style is written by enum name, and the angle only for Linear and CenterToCorner;
        /// both readers apply the same condition, so these three places must stay in step.
        /// </summary>
        private void writeGradientToXml(XmlTextWriter x, RgBrush b)
        {
            x.WriteStartElement("Gradient");
            x.WriteAttributeString("style", b.GradientType.ToString());
            if ((b.GradientType == RegioBrushGradientType.Linear) || (b.GradientType == RegioBrushGradientType.CenterToCorner))
                x.WriteAttributeString("linearangle", b.GradientAngle.ToString(CultureInfo.InvariantCulture));
            x.WriteStartElement("StartColor");
            x.WriteAttributeString("alpha", b.ForeColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", b.ForeColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", b.ForeColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", b.ForeColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteStartElement("EndColor");
            x.WriteAttributeString("alpha", b.BackColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", b.BackColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", b.BackColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", b.BackColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteEndElement();
        }

        private void writePatternPalette(XmlTextWriter x)
        {
            x.WriteStartElement("PatternPalette");
            x.WriteAttributeString("version", "1.0");
            foreach (RgBrush p in _patternPalette)
            {
                this.writePatternToXml(x, p);
            }
            x.WriteEndElement();
        }

        /// <summary>
        /// TextureStyle is written as a decimal integer, and the two colors as ForeColor and
        /// BackColor children.
        /// </summary>
        private void writePatternToXml(XmlTextWriter x, RgBrush b)
        {
            x.WriteStartElement("Pattern");
            x.WriteAttributeString("TextureStyle", b.TextureStyle.ToString(CultureInfo.InvariantCulture));
            x.WriteStartElement("ForeColor");
            x.WriteAttributeString("alpha", b.ForeColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", b.ForeColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", b.ForeColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", b.ForeColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteStartElement("BackColor");
            x.WriteAttributeString("alpha", b.BackColor.A.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("r", b.BackColor.R.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("g", b.BackColor.G.ToString(CultureInfo.InvariantCulture));
            x.WriteAttributeString("b", b.BackColor.B.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
            x.WriteEndElement();
        }


        private void writeTexturePalette(XmlTextWriter x)
        {
            x.WriteStartElement("TexturePalette");
            x.WriteAttributeString("version", "1.0");
            foreach (RgBrush t in _texturePalette)
            {
                this.writeTextureToXml(x, t);
            }

            x.WriteEndElement();
        }

        /// <summary>
        /// Only the numeric id of a texture is stored; the texture itself is not written to the
        /// file.
        /// </summary>
        private void writeTextureToXml(XmlTextWriter x, RgBrush b)
        {
            x.WriteStartElement("Texture");
            x.WriteAttributeString("internalid", b.InternalTextureID.ToString(CultureInfo.InvariantCulture));
            x.WriteEndElement();
        }

        /// <summary>
        /// Encodes each byte as two uppercase hexadecimal digits, for example bytes 0x0A and 0xFF
        /// become "0AFF"; an empty array gives an empty string.
        /// </summary>
        private string raw2string(byte[] raw)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < raw.Length; i++)
            {
                sb.Append(raw[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Decodes pairs of uppercase hexadecimal digits back into bytes, the reverse of
        /// raw2string. A character outside 0-9 and A-F adds nothing to its half of the byte, so
        /// lowercase digits decode as 0. A string of odd length throws when the last pair is read,
        /// which makes the calling loader return false.
        /// </summary>
        private byte[] string2raw(string symbolstring)
        {
            byte[] ret = new byte[symbolstring.Length / 2];
            for (int i = 0; i < symbolstring.Length; i = i + 2)
            {
                switch (symbolstring[i])
                {
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        ret[i / 2] = (byte)(symbolstring[i] - 'A' + 10);
                        break;
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        ret[i / 2] = (byte)(symbolstring[i] - '0');
                        break;
                }
                // The high digit is shifted into the upper four bits before the low digit is ORed
                // in; for "0A" this gives 0, then 0, then 0x0A.
                ret[i / 2] <<= 4;
                switch (symbolstring[i + 1])
                {
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                        ret[i / 2] |= (byte)(symbolstring[i + 1] - 'A' + 10);
                        break;
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        ret[i / 2] |= (byte)(symbolstring[i + 1] - '0');
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads palette.pal at startup. If the file exists but fails to load, it is renamed to
        /// palette.pal.err, the shipped palette is copied in again, and a second load is tried. If
        /// no palette.pal exists, nothing is loaded and the lists stay empty.
        /// </summary>
        private void initPalettes()
        {
            //Load & Init Palette
            if (File.Exists(_palettePath + "palette.pal"))  //Try to load palette.pal from the palette directory
            {
                if (!LoadPalette(_palettePath + "palette.pal"))
                {
                    if (File.Exists(_palettePath + "palette.pal"))
                    {
                        try
                        {
                            // File.Move throws if palette.pal.err already exists; the error is
                            // ignored, the bad file then stays in place, and CopyPalettes will not
                            // overwrite it.
                            File.Move(_palettePath + "palette.pal", _palettePath + "palette.pal.err");
                        }
                        catch { }
                    }
                    // CopyPalettes adds only files missing from the palette directory, so the
                    // shipped palette.pal is copied only when the rename above removed the old
                    // one.
                    CopyPalettes();
                    // A second failure only shows the default-palette error; the manager then
                    // continues with whatever the failed loads left in the lists.
                    if (!LoadPalette(_palettePath + "palette.pal"))
                    {
                        GuiMessages.ShowError(GuiStrings.DefaultPaletteFileInvalid);
                    }
                }
            }
        }
    }
}
