/*
 * Central backend object that opens, creates, converts and recovers projects, builds projections
 * from binary codes, answers import-filter queries, routes progress events and keeps a
 * size-bounded global undo queue. The constructor builds the cache manager first, because the raw
 * undo store and temp cache streams depend on it, then loads templates and plug-ins and reads the
 * undo limit from configuration. Every open path goes through one private OpenProject, which
 * reuses an already open instance by raising its reference count, or else repairs column
 * statistics before the new project is registered in _openProjects. Progress handlers live in a
 * ProgressUserObject kept by MultiUserManager under the key "PROGRESS", and CreateProgress hands
 * them out, wrapped for main-thread delivery when called from another thread. Dispose closes
 * reference, overview and open projects before it disposes the undo store and cache manager they
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;

using SymeLor.GeoMarketing.Compatibility;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Interfaces.Editor;
using SymeLor.GeoMarketing.Filters;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Projections;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend
{
	public partial class Backend : IBackend, IDisposable, IProgress
	{
        #region Variablen

        /// <summary>
        /// IsLayoutTemplate rejects any layout stream whose stored version is greater than this
        /// value.
        /// </summary>
        internal const ushort CURRENT_VERSION = 3584;

        /// <summary>
        /// Stored from the constructor argument; the one-argument constructor passes null here.
        /// </summary>
        private MarshalToMainThreadDelegate _marshalDelegate;
        private MarshalToMainThreadDelegate _asyncMarshalDelegate;

        private TemplateFolder _templateRoot;

        /// <summary>
        /// Set from the constructor, true by default in the one-argument constructor, and
        /// changeable later through ShiftElementsUnderTable.
        /// </summary>
        private bool _shiftElementsUnderTable;

        private AccessCheckStrategy _accessCheckStrategy = AccessCheckStrategy.ConfigFile;

        /// <summary>
        /// Every project opened or created through this backend, each held once and reused through
        /// its reference count; RemoveProject takes entries out and Dispose closes whatever
        /// remains.
        /// </summary>
        private List<Project> _openProjects;
        /// <summary>
        /// Projects that Dispose closes before the open projects; RemoveProject also drops a
        /// project from here when it leaves _openProjects.
        /// </summary>
        private List<Project> _referenceProjects;
        private Project _overviewProject;

        private bool _disposed;

        /// <summary>
        /// Static, so every Backend constructed replaces the cache for all instances.
        /// </summary>
        private static DrawCache _drawCache;

        /// <summary>
        /// ThreadStatic gives each thread its own current transaction, so a transaction set on a
        /// worker thread is invisible to the main thread and to QueueAction calls made there.
        /// </summary>
        [ThreadStatic]
        private static Transaction _currentTransaction;

        /// <summary>
        /// Default location used until SetUserAppDataPath replaces it.
        /// </summary>
        private string _userAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        private CosmeticDrawCallback ph;

        #endregion

        #region Methoden
        /// <summary>
        /// Convenience constructor with no marshal delegate and elements shifted under tables.
        /// </summary>
        public Backend(string templateDir)
            : this(templateDir, null, true)
        {
        }

        /// <summary>
        /// Order matters: the cache manager must exist before RawUndoDataStore is built on it, and
        /// the template folder and plug-ins are loaded before the undo limit is read.
        /// </summary>
        public Backend(string templateDir, MarshalToMainThreadDelegate marshalDelegate, bool shiftElementsUnderTable)
        {
            _cacheManager = new CacheManager();

            _disposed = false;
            _openProjects = new List<Project>();
            _referenceProjects = new List<Project>();
            DirectoryInfo templateDirInfo = new DirectoryInfo(templateDir);
            _templateRoot = new TemplateFolder(templateDirInfo, this);
            _shiftElementsUnderTable = shiftElementsUnderTable;

            TryLoadDistrict();

            TryLoadEditor();

            LoadGeocoderCountryModules();
            
            // A missing or non-numeric undo setting makes int.Parse throw, and the catch falls
            // back to 32 MB; a setting of "50" yields 50 * 1048576 = 52428800 bytes.
            try
            {
                string s = AppConfig.UndoBuffer;
                this.MAX_GLOBAL_UNDO_QUEUE_SIZE = int.Parse(s, System.Globalization.CultureInfo.InvariantCulture) * (1024 * 1024); // maxundo ist in MB !!!
            }
            catch
            {
                this.MAX_GLOBAL_UNDO_QUEUE_SIZE = 32 * (1024 * 1024);
            }
            // Built only after MAX_GLOBAL_UNDO_QUEUE_SIZE is set and with the same cache manager
            // that Dispose later disposes after this store.
            _rawUndoDataStore = new RawUndoDataStore(_cacheManager);

            _drawCache = new DrawCache(256 << 20); //256 MB

            _marshalDelegate = marshalDelegate;
        }
		
        /// <summary>
        /// Static accessor, so any code can reach the cache manager most recently created by a
        /// Backend constructor without holding a Backend reference.
        /// </summary>
        public static CacheManager CacheManager
        {
            get
            {
                return _cacheManager;
            }
        }

        internal static RawUndoDataStore RawUndoDataStore
        {
            get
            {
                return _rawUndoDataStore;
            }
        }

        /// <summary>
        /// Saves the projects in list order under the backend lock; an exception from one Save
        /// stops the loop, so later projects stay unsaved and the lock is still released by the
        /// finally.
        /// </summary>
        public void SaveAll()
        {
            ThreadSync.Enter(this);
            try
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
			
                foreach (Project p in this._openProjects)
                {
                    p.Save();
                }
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

		
        /// <summary>
        /// Recovery data is a sidecar file named by appending ".asv" to the full project file name,
        /// so "map.prj" is checked as "map.prj.asv".
        /// </summary>
        public bool CanRecoverProject(string filename)
        {
            if (File.Exists(filename + ".asv"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the project writable and not in raw mode.
        /// </summary>
        public IProject OpenProject(string filename)
        {
            return this.OpenProject(filename, false);
        }

        public IProject OpenProject(string filename, bool readOnly)
        {
            return this.OpenProject(filename, readOnly, false);
        }


        /// <summary>
        /// Opens writable in raw mode; if the file is already open, the existing instance is
        /// returned whatever mode it was opened in.
        /// </summary>
        public IProject OpenProjectRaw(string filename)
        {
            return this.OpenProject(filename, false, true);
        }


        /// <summary>
        /// Shared open path for all public overloads; it normalises the path, reuses an open
        /// instance, validates file existence and write access, and only registers a new project
        /// after RepairColStats succeeds.
        /// </summary>
        private IProject OpenProject(string filename, bool readOnly, bool rawMode)
        {
            ThreadSync.Enter(this);
            try
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                // Normalising to a full path lets "data\map.prj" and its absolute form match the
                // same open project; the comparison below is ordinal and case-sensitive.
                filename = Path.GetFullPath(filename);
                //Is the file already open?
                foreach (Project openFile in this._openProjects)
                {
                    if (openFile.Name != null && openFile.Name.Equals(filename))
                    {
                        // A read-only instance cannot serve a writable request, but a writable
                        // instance is handed out for a read-only request.
                        if (openFile.ReadOnly == true && readOnly == false)
                        {
                            throw new ProjectFileException(filename, ProjectFileExceptionReason.FileWriteLocked);
                        }

                        // Reusing the instance keeps exactly one Project per file, and each
                        // caller's Close is balanced by this raised count.
                        openFile.RaiseReferenceCount();
                        return openFile;
                    }
                }

                //Exists the new file?
                if (File.Exists(filename) == false)
                {
                    throw new FileNotFoundException();
                }

                // Only writable opens check the file-system read-only attribute; read-only opens
                // of such a file go ahead.
                if (readOnly == false)
                {
                    FileAttributes attr = File.GetAttributes(filename);
                    if ((attr & FileAttributes.ReadOnly) != 0)
                    {
                        throw new ProjectFileException(filename, ProjectFileExceptionReason.FileWriteLocked);
                    }
                }

                Project p = new Project(this, filename, readOnly, rawMode);

                // If the repair throws, the new project is closed and the exception rethrown, so a
                // failed open never ends up in _openProjects.
                try
                {
                    RepairColStats(p);
                }
                catch
                {
                    p.Close();
                    throw;
                }

                this._openProjects.Add(p);
                return p;
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }
		
        /// <summary>
        /// Runs only for writable projects whose MainVersion is 12 or 13; all layers are opened
        /// once under a write lock inside one transaction, column statistics are repaired, formula
        /// columns are refreshed and layers are saved only when a repair asked for it.
        /// </summary>
        private static void RepairColStats(Project project)
        {
            if (!project.ReadOnly)
            {
                if (project.MainVersion == 12 || project.MainVersion == 13)
                {
                    Transaction ta = project.StartAndGetTransaction("TA_CheckNullObjectCount");
                    try
                    {
                        try
                        {
                            project.WriteLock();
                            foreach (Layer layer in project.Layers)
                            {
                                // Every layer is opened before any column is touched, and each
                                // OpenOnce is paired with the CloseOnce in the save loop further
                                // down.
                                layer.OpenOnce();
                            }
                            bool save = false;
                            {
                                List<Layer> toRecalc = new List<Layer>();
                                foreach (Layer layer in project.Layers)
                                {
                                    foreach (Column column in layer.Columns)
                                    {
                                        // Each column may set save through the ref argument; a
                                        // true result marks its layer for formula recalculation,
                                        // and the Contains check keeps each layer in toRecalc only
                                        // once.
                                        bool b = column.RepairColStats(ta, ref save);
                                        if (b && !toRecalc.Contains(layer))
                                        {
                                            toRecalc.Add(layer);
                                        }
                                    }
                                }
                                // if the nonempty count has been changed, update columns with certain formulas
                                foreach (Layer layer in toRecalc)
                                {
                                    foreach (Column column in layer.Columns)
                                    {
                                        // Only formula columns whose text names one of the listed
                                        // aggregate functions are updated, inside the same
                                        // transaction as the repair.
                                        if (column.UseFormula && !string.IsNullOrEmpty(column.FormulaString))
                                        {
                                            if (column.FormulaString.Contains(".MINIMUM") || column.FormulaString.Contains(".MAXIMUM") ||
                                                column.FormulaString.Contains(".AVERAGE") || column.FormulaString.Contains(".SUM") ||
                                                column.FormulaString.Contains(".INDEX") || column.FormulaString.Contains(".PERMILLESUM") ||
                                                column.FormulaString.Contains(".PERCENTSUM") || column.FormulaString.Contains(".PERCENTMAX") ||
                                                column.FormulaString.Contains(".PERCENTAVGDIST") || column.FormulaString.Contains(".ABSAVGDIST"))
                                            {
                                                column.UpdateFormula(-1, ta);
                                            }
                                        }
                                    }
                                }
                                
                                //save and close project
                                foreach (Layer layer in project.Layers)
                                {
                                    // Layers are saved only if at least one column set save, but
                                    // every layer gets its CloseOnce either way.
                                    if (save)
                                    {
                                        layer.Save();
                                    }
                                    layer.CloseOnce();
                                }
                            }
                            // Commit happens after all layers are closed; any exception from the
                            // work above is rolled back and rethrown, and the finally releases the
                            // write lock in both cases.
                            project.CommitTransaction();
                        }
                        catch
                        {
                            project.RollbackTransaction();
                            throw;
                        }
                    }
                    finally
                    {
                        project.Unlock();
                    }
                }
            }
        }
		
        /// <summary>
        /// Opens the project writable first, so an already open instance is reused with a raised
        /// count; without an ".asv" sidecar it returns that project with an empty member array
        /// instead of running Recover.
        /// </summary>
        public KeyValuePair<IProject, IProjectMember[]> RecoverProject(string filename)
        {
            //First open the project regularly
            IProject p = this.OpenProject(filename, false);

            if (this.CanRecoverProject(filename) == false)
            {
                return new KeyValuePair<IProject, IProjectMember[]>(p, new IProjectMember[0]);
            }

            //Then recover it
            IProjectMember[] corruptedMembers = ((Project)p).Recover();

            return new KeyValuePair<IProject, IProjectMember[]>(p, corruptedMembers);
        }

		
        /// <summary>
        /// Takes the project out of both lists; List.Remove drops only the first matching entry and
        /// does nothing if the project is absent.
        /// </summary>
        internal void RemoveProject(Project project)
        {
            this._openProjects.Remove(project);
            if (this._referenceProjects.Contains(project))
            {
                this._referenceProjects.Remove(project);
            }		
        }
		
        /// <summary>
        /// Adds the new project without checking _openProjects for one with the same name, unlike
        /// OpenProject.
        /// </summary>
        public IProject CreateProject(string filename)
        {
            ThreadSync.Enter(this);
            try
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }
			
                Project p = Project.Create(this, filename);
                this._openProjects.Add(p);
			
                return p;
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        /// <summary>
        /// The new project is created and registered before the old file is read; the old project
        /// is disposed in every case, and on any failure the new project is closed and its file
        /// deleted before the exception is rethrown.
        /// </summary>
        public IProject ConvertOldProject(string oldFilename, string newFilename)
        {
            Regio5Project oldp;
            IProject newp = CreateProject(newFilename);
            try
            {
                oldp = new Regio5Project(oldFilename);
                try
                {
                    oldp.ConvertInto(newp);
                }
                finally
                {
                    oldp.Dispose();
                }

                return newp;
            }
            catch
            {
                newp.Close();
                if (File.Exists(newFilename) == true)
                {
                    File.Delete(newFilename);
                }
                throw;
            }
        }

        /// <summary>
        /// Each stream is backed by the shared static cache manager, so it must not be used after
        /// Dispose has disposed that manager.
        /// </summary>
        public Stream CreateTempCacheStream()
        {
            return new TempCacheStream(CacheManager);
        }

        public IImportFilter[] ImportFilters
        {
            get
            {
                return SymeLor.GeoMarketing.Filters.Directory.ImportFilters;
            }
        }

        public IExportFilter[] ExportFilters
        {
            get
            {
                return SymeLor.GeoMarketing.Filters.Directory.ExportFilters;
            }
        }

        public IProjectionFactory[] ProjectionFactories
        {
            get
            {
                return SymeLor.GeoMarketing.Projections.Directory.List;
            }
        }

        public static IProjectionFactory[] ProjectionFactories_Static
        {
            get
            {
                return SymeLor.GeoMarketing.Projections.Directory.List;
            }
        }

        /// <summary>
        /// Instance wrapper over the static factory lookup so callers through IBackend need no
        /// static access.
        /// </summary>
        public IProjection CreateProjection(byte[] projectionCode)
        {
            return CreateProjection_Static(projectionCode);
        }

        /// <summary>
        /// Pins the managed array so the pointer overload can read the projection type from its
        /// first bytes.
        /// </summary>
        unsafe public static IProjection CreateProjection_Static(byte[] projectionCode)
        {
            fixed (byte* projCode = projectionCode)
            {
                return CreateProjection_Static(projCode);
            }
        }

        /// <summary>
        /// The default is a cylindrical equidistant projection built with both parameters zero.
        /// </summary>
        public static IProjection CreateDefaultProjection_Static()
        {
            return new CylindricalEquidistantProjection(0, 0);
        }

        public IProjection CreateDefaultProjection()
        {
            return CreateDefaultProjection_Static();
        }

        unsafe public IProjection CreateProjection(byte* projectionCode)
        {
            return CreateProjection_Static(projectionCode);
        }

        /// <summary>
        /// The first two bytes of the code, read as a ushort in machine byte order, select the
        /// factory; the first factory with a matching ProjectionType builds the projection from the
        /// whole code, and null means no factory matched.
        /// </summary>
        unsafe public static IProjection CreateProjection_Static(byte* projectionCode)
        {
            foreach (IProjectionFactory factory in Backend.ProjectionFactories_Static)
            {
                //Zuerst den Typ ermitteln:
                if ((ushort)(*(ushort*)projectionCode) == factory.ProjectionType)
                {
                    return factory.CreateProjection(projectionCode); //-- Projektionstyp gefunden
                }
            }
            return null; //-- Projektionstyp nicht gefunden
        }

        public IHuff CreateHuff()
        {
            return new Huff();
        }

        public ITemplateFolder TemplateRoot
        {
            get
            {
                return _templateRoot;
            }
        }

        /// <summary>
        /// Replaces the root folder; callers that already read TemplateRoot keep the previous
        /// folder object.
        /// </summary>
        public void SetTemplateRootDir(string path)
        {
            _templateRoot = new TemplateFolder(new DirectoryInfo(path), this);
        }

        /// <summary>
        /// Returns a template bound to the first import filter that accepts the full path; no match
        /// and any exception, such as an invalid path in the FileInfo constructor, both give null.
        /// </summary>
        public ITemplateFile GetTemplateFile(string filePath)
        {
            try
            {
                FileInfo file = new FileInfo(filePath);
                foreach (IImportFilter importFilter in this.ImportFilters)
                {
                    if (importFilter.CanImport(file.FullName) == true)
                    {
                        return new TemplateFile(file, importFilter);
                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public bool ShiftElementsUnderTable
        {
            get
            {
                return this._shiftElementsUnderTable;
            }
            set
            {
                this._shiftElementsUnderTable = value;
            }
        }

        /// <summary>
        /// True as soon as any filter accepts any path; an empty array gives false.
        /// </summary>
        public bool CanImportAny(string[] paths)
        {
            foreach (string path in paths)
            {
                foreach (IImportFilter importFilter in this.ImportFilters)
                {
                    if (importFilter.CanImport(path) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only filters with SupportsStreams are asked, and the first one that accepts the stream
        /// ends the search.
        /// </summary>
        public bool CanImport(Stream stream)
        {
            foreach (IImportFilter importFilter in this.ImportFilters)
            {
                if (importFilter.SupportsStreams == true)
                {
                    if (importFilter.CanImport(stream) == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public IProjectFSFolder ProjectRoot
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Only deregisters all EventHub registrations; it does not set _disposed, so Dispose still
        /// has to run afterwards.
        /// </summary>
        public void PrepareShutdown()
        {
            if (this._disposed == true)
            {
                return;
            }

            //Remove Client events
            EventHub.DeregisterAll();
        }

        /// <summary>
        /// Repeated calls return at once; the flag is set only at the end, so an exception during
        /// closing leaves the backend not marked as disposed.
        /// </summary>
        public void Dispose()
        {
            if (this._disposed == true)
            {
                return;
            }

            // Iterating a copy keeps the foreach valid when Close changes _referenceProjects.
            List<Project> referenceProjects = new List<Project>(this._referenceProjects);
            foreach (Project p in referenceProjects)
            {
                p.Close();
            }

            if (this._overviewProject != null)
            {
                this._overviewProject.Close();
            }

            // Projects still open are closed (each Close removes it once its count is down) while
            // the cache they use is still there.
            while (this._openProjects.Count > 0)
                this._openProjects[0].Close();

            // The undo store was built on the cache manager in the constructor, so it is disposed
            // first.
            _rawUndoDataStore.Dispose();
            _cacheManager.Dispose();

            this._disposed = true;
        }

        /// <summary>
        /// Start handlers are combined into the shared ProgressUserObject, created lazily on the
        /// first subscription; every progress event of this backend shares that one object.
        /// </summary>
        public event ProgressHandler ProgressStart
        {
            add
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    puo = new ProgressUserObject();
                    MultiUserManager.SetUserObject(-1, "PROGRESS", puo);
                }

                if (puo.Start == null)
                {
                    puo.Start = value;
                }
                else
                {
                    puo.Start += value;
                }
            }

            // Removing when no progress object exists, or when no Start handler is set, is a
            // no-op.
            remove
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    return;
                }

                if (puo.Start != null)
                {
                    puo.Start -= value;
                }
            }
        }

        /// <summary>
        /// Same lazy-creation and combine scheme as ProgressStart, applied to the Step handler.
        /// </summary>
        public event ProgressHandler ProgressStep
        {
            add
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    puo = new ProgressUserObject();
                    MultiUserManager.SetUserObject(-1, "PROGRESS", puo);
                }

                if (puo.Step == null)
                {
                    puo.Step = value;
                }
                else
                {
                    puo.Step += value;
                }
            }

            remove
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    return;
                }

                if (puo.Step != null)
                {
                    puo.Step -= value;
                }
            }
        }

        /// <summary>
        /// Same lazy-creation and combine scheme as ProgressStart, applied to the Reset handler.
        /// </summary>
        public event ProgressHandler ProgressReset
        {
            add
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    puo = new ProgressUserObject();
                    MultiUserManager.SetUserObject(-1, "PROGRESS", puo);
                }

                if (puo.Reset == null)
                {
                    puo.Reset = value;
                }
                else
                {
                    puo.Reset += value;
                }
            }

            remove
            {
                if (this._disposed == true)
                {
                    throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
                }

                ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
                if (puo == null)
                {
                    return;
                }

                if (puo.Reset != null)
                {
                    puo.Reset -= value;
                }
            }
        }

        /// <summary>
        /// Builds the event parameter for a progress run: without a progress object it carries no
        /// handlers, on a foreign thread with a ThreadSplitter it carries marshalling wrappers, and
        /// otherwise it carries the current delegates.
        /// </summary>
        public EventProgressParam CreateProgress(Progress pp)
        {
            if (this._disposed == true)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            ProgressUserObject puo = (ProgressUserObject)MultiUserManager.GetUserObject(-1, "PROGRESS");
            if (puo == null)
            {
                //no event cannels --> nop
                return new EventProgressParam(pp, null, null, null);
            }

            // Wrapping applies only when a ThreadSplitter is set and the caller is not the
            // recorded main thread; otherwise the delegates are passed unchanged.
            if (puo.ThreadSplitter != null)
            {
                //Cross-thread progress
                if (puo.MainThread != Thread.CurrentThread)
                {
                    ProgressHandler handlerStart = null;
                    ProgressHandler handlerStep = null;
                    ProgressHandler handlerReset = null;

                    if (puo.Start != null)
                    {
                        // The wrapper reads puo.Start when it runs, so handlers added after this
                        // call are included; it first tries this backend's MarshalToMainThread and
                        // queues the job on the ThreadSplitter only if that returns false.
                        handlerStart = delegate(Progress p)
                            {
                                ThreadSplitter.PartialJob job = new ThreadSplitter.PartialJob();
                                job.Method = delegate(object state) { puo.Start((Progress)state); };
                                job.State = p;

                                if (this.MarshalToMainThread(job.Method, new object[] { job.State }) == false)
                                {
                                    puo.ThreadSplitter.MarshalToMainThread(job);
                                }
                            };
                    }

                    if (puo.Step != null)
                    {
                        // Same two-stage marshalling as the Start wrapper, for Step notifications.
                        handlerStep = delegate(Progress p)
                            {
                                ThreadSplitter.PartialJob job = new ThreadSplitter.PartialJob();
                                job.Method = delegate(object state) { puo.Step((Progress)state); };
                                job.State = p;

                                if (this.MarshalToMainThread(job.Method, new object[] { job.State }) == false)
                                {
                                    puo.ThreadSplitter.MarshalToMainThread(job);
                                }
                            };
                    }

                    if (puo.Reset != null)
                    {
                        // Same two-stage marshalling as the Start wrapper, for Reset
                        // notifications.
                        handlerReset = delegate(Progress p)
                            {
                                ThreadSplitter.PartialJob job = new ThreadSplitter.PartialJob();
                                job.Method = delegate(object state) { puo.Reset((Progress)state); };
                                job.State = p;

                                if (this.MarshalToMainThread(job.Method, new object[] { job.State }) == false)
                                {
                                    puo.ThreadSplitter.MarshalToMainThread(job);
                                }
                            };
                    }

                    return new EventProgressParam(pp, handlerStart, handlerStep, handlerReset);
                }
            }

            // Delegates are immutable, so the handlers passed here are the ones subscribed at this
            // moment; later subscriptions do not reach this parameter.
            return new EventProgressParam(pp, puo.Start, puo.Step, puo.Reset);
        }

        public bool IsClientServer
        {
            get
            {
                return false;
            }
        }

        public void SetLayerAutosortOrder(string[] sortKeys)
        {
            if (this._disposed == true)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            MapLayer.SetAutosortOrder(sortKeys);
        }

        /// <summary>
        /// Stores the array reference itself as the string table, replacing any earlier table for
        /// all later GetString calls.
        /// </summary>
        public void SetStrings(StringTabItem[] strings)
        {
            if (this._disposed == true)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            MultiUserManager.SetUserObject(-1, "PERSONAL_STRINGS", strings);
        }

        /// <summary>
        /// Linear search where the first entry with an equal key wins; with no table or no match
        /// the key itself comes back, so "Layer" unconfigured returns "Layer".
        /// </summary>
        internal static string GetString(string key)
        {
            StringTabItem[] strings = (StringTabItem[])MultiUserManager.GetUserObject(-1, "PERSONAL_STRINGS");
            if (strings != null)
            {
                for (int i = 0; i < strings.Length; i++)
                {
                    if (strings[i].Key == key)
                    {
                        return strings[i].Value;
                    }
                }
            }
			
            //Not configured --> return key
            return key;
        }

        /// <summary>
        /// Replaces the default desktop path for UserAppDataPath.
        /// </summary>
        public void SetUserAppDataPath(string path)
        {
            if (this._disposed == true)
            {
                throw new ObjectDisposedException(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }

            this._userAppDataPath = path;
        }
        internal string UserAppDataPath
        {
            get
            {
                return this._userAppDataPath;
            }
        }
        #endregion

		
        /// <summary>
        /// Committed transactions, oldest first; _globalUndoQueueSize must always equal the sum of
        /// their MemorySize, so every add or removal updates both and deletes the raw undo data.
        /// </summary>
        private List<Transaction> _globalUndoQueue = new List<Transaction>();

        private int _globalUndoQueueSize;

        /// <summary>
        /// Byte limit for _globalUndoQueueSize, set once in the constructor from the configured
        /// megabytes.
        /// </summary>
        private int MAX_GLOBAL_UNDO_QUEUE_SIZE;


        private IDistrictFacade _districtFacade;

        private IEditorFacade _editorFacade;

        private List<SymeLor.GeoMarketing.Backend.Geocoder.ICountryPlugin> _geocoderPlugins = new List<SymeLor.GeoMarketing.Backend.Geocoder.ICountryPlugin>();

        private List<MapSkin> _skins = new List<MapSkin>();

		
		#region Eigenschaften
        /// <summary>
        /// Each read returns the current counter and advances it by one under the backend lock, so
        /// a read is not free of side effects and two reads through the same backend never return
        /// the same value.
        /// </summary>
        internal long UndoTimestamp
        {
            get
            {
                ThreadSync.Enter(this);
                try
                {
                    return Backend._nextUndoTimestamp++;
                }
                finally
                {
                    ThreadSync.Exit(this);
                }
            }
        }

        /// <summary>
        /// Backed by the ThreadStatic field, so getting and setting affect only the calling thread.
        /// </summary>
        public static Transaction CurrentTransaction
        {
            get
            {
                return Backend._currentTransaction;
            }
            set
            {
                Backend._currentTransaction = value;
            }
        }

		#endregion

		
        /// <summary>
        /// With no transaction on the calling thread the callback runs at once, synchronously, with
        /// null state; otherwise it is handed to the transaction's QueueAction.
        /// </summary>
        public void QueueAction(WaitCallback callback)
        {
            Transaction ta = Backend.CurrentTransaction;
            if (ta == null)
            {
                callback(null);
            }
            else
            {
                ta.QueueAction(callback);
            }
        }

        private DoEventsHandler pf;
		
        /// <summary>
        /// Lock-free subscription: the loop recombines and retries CompareExchange until no other
        /// thread changed pf between the read and the swap.
        /// </summary>
        public event DoEventsHandler ServerSpinWait 
        {
            add
            {
                DoEventsHandler p;
                DoEventsHandler q = this.pf;
                do 
                {
                    p = q;
                    q = System.Threading.Interlocked.CompareExchange(ref this.pf, (DoEventsHandler)System.Delegate.Combine(p, value), p);
                }
                while( (System.Object)p != (System.Object)q );
            }

            // Same retry loop as add; removing a handler that was never added leaves pf unchanged.
            remove
            {
                DoEventsHandler p;
                DoEventsHandler q = this.pf;
                do 
                {
                    p = q;
                    q = System.Threading.Interlocked.CompareExchange(ref this.pf, (DoEventsHandler)System.Delegate.Remove(p, value), p);
                }
                while((System.Object) p != (System.Object) q );
            }
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; it stops at end of stream
        /// (Read returns 0) and returns the count actually read, e.g. 3 then 2 bytes for size 5
        /// gives 5, and a size of 0 returns 0 without reading.
        /// </summary>
        internal static int ReadComplete(Stream stream, byte[] buffer, int offset, int size)
        {
            int bytesRead = 0;

            while (bytesRead < size)
            {
                int br = stream.Read(buffer, offset + bytesRead, size - bytesRead);
                if (br == 0)
                {
                    return bytesRead;
                }

                bytesRead += br;
            }

            return bytesRead;
        }

        /// <summary>
        /// Adds the transaction and, if the total exceeds the limit, drops the oldest entries but
        /// never the newest; with limit 32 MB and sizes 10, 10, 10, 5 MB plus a new 5 MB (35 MB),
        /// scan stops at index 0 and one 10 MB entry is removed, leaving 25 MB.
        /// </summary>
        internal void AddToGlobalUndoQueue(Transaction ta)
        {
            ThreadSync.Enter(this._globalUndoQueue);
            try
            {
                this._globalUndoQueueSize += ta.MemorySize;
                this._globalUndoQueue.Add(ta);

                if (this._globalUndoQueueSize > this.MAX_GLOBAL_UNDO_QUEUE_SIZE)
                {
                    // A single transaction is kept even when it alone exceeds the limit.
                    if (this._globalUndoQueue.Count <= 1)
                    {
                        return;
                    }

                    int remove = 0;
                    Transaction currentTa = null;
                    int scan = -1;
                    // scan stops at Count - 2, so the newest transaction is never chosen; with
                    // sizes 1 and 40 MB against 32 MB only the 1 MB entry goes, and 40 MB stays
                    // above the limit.
                    while ((this._globalUndoQueueSize - remove > this.MAX_GLOBAL_UNDO_QUEUE_SIZE) && (scan < this._globalUndoQueue.Count - 2))
                    {
                        currentTa = this._globalUndoQueue[++scan];

                        remove += currentTa.MemorySize;
                    }

                    // Removal runs from index scan down to 0 so that RemoveAt does not shift
                    // entries that have not been visited yet.
                    for (int i = scan; i >= 0; i--)
                    {
                        currentTa = this._globalUndoQueue[i];
                        this._globalUndoQueueSize -= currentTa.MemorySize;
                        this._globalUndoQueue.RemoveAt(i);

                        RawUndoDataStore.Delete(currentTa);
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(this._globalUndoQueue);
            }
        }

        /// <summary>
        /// A transaction not in the queue is ignored, and its raw undo data is then not deleted.
        /// </summary>
        internal void RemoveFromGlobalUndoQueue(Transaction ta)
        {
            ThreadSync.Enter(this._globalUndoQueue);
            try
            {
                int pos = this._globalUndoQueue.IndexOf(ta);

                if (pos < 0)
                {
                    return;
                }

                this._globalUndoQueueSize -= ta.MemorySize;
                this._globalUndoQueue.RemoveAt(pos);

                RawUndoDataStore.Delete(ta);
            }
            finally
            {
                ThreadSync.Exit(this._globalUndoQueue);
            }
        }

        /// <summary>
        /// Transactions from the list that are not in the queue are skipped; each one found is
        /// removed, subtracted from the size and deleted from the raw store.
        /// </summary>
        internal void CleanupGlobalUndoQueue(List<Transaction> transactions)
        {
            ThreadSync.Enter(this._globalUndoQueue);
            try
            {
                foreach (Transaction ta in transactions)
                {
                    int pos = this._globalUndoQueue.IndexOf(ta);
                    if (pos >= 0)
                    {
                        this._globalUndoQueueSize -= ta.MemorySize;
                        this._globalUndoQueue.RemoveAt(pos);

                        RawUndoDataStore.Delete(ta);
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(this._globalUndoQueue);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift unvisited entries, dropping every queued
        /// transaction that holds a lock on the owner.
        /// </summary>
        internal void CleanupGlobalUndoQueue(ProjectMember owner)
        {
            ThreadSync.Enter(this._globalUndoQueue);
            try
            {
                for (int i = (this._globalUndoQueue.Count - 1); i >= 0; i--)
                {
                    Transaction ta = (Transaction)this._globalUndoQueue[i];
                    if (ta.HoldsLock(owner) == true)
                    {
                        this._globalUndoQueueSize -= ta.MemorySize;
                        this._globalUndoQueue.RemoveAt(i);

                        RawUndoDataStore.Delete(ta);
                    }
                }
            }
            finally
            {
                ThreadSync.Exit(this._globalUndoQueue);
            }
        }

        /// <summary>
        /// Reads a fixed header: int32 magic, uint32 CRC, length-prefixed string, uint16 version,
        /// uint16 attribute, a 130-byte UTF-16 name, int32 reserved, then int32 width and height;
        /// on a seekable stream every return restores the start position, and a stream that ends
        /// inside the header makes BinaryReader throw EndOfStreamException out of this method.
        /// </summary>
        public bool IsLayoutTemplate(Stream stream, out string name, out Size layoutSize)
        {
            long oldPos = -1;
            name = null;
            layoutSize = new Size();

            //Remember the current position
            if (stream.CanSeek == true)
            {
                // A non-seekable stream cannot be rewound, so the bytes read here stay consumed
                // for the caller.
                oldPos = stream.Position;
            }

            //Add close blocker so that the stream does not get closed
            using (BinaryReader r = new BinaryReader(new StreamCloseBlocker(stream)))
            {
                int magicNumber = r.ReadInt32();
                if (magicNumber != unchecked((int)(0x1A464752)))
                {
                    if (oldPos >= 0)
                    {
                        stream.Position = oldPos;
                    }
                    return false;
                }

                // CRC, original path and attribute are read only to move the reader past them to
                // the fields that follow.
                UInt32 projectCRC32 = r.ReadUInt32();
                string originalPath = r.ReadString();
                UInt16 version = r.ReadUInt16();
                if (version > CURRENT_VERSION)
                {
                    if (oldPos >= 0)
                    {
                        stream.Position = oldPos;
                    }
                    return false;
                }
                UInt16 attribute = r.ReadUInt16();
                // 130 bytes decode to 65 UTF-16 characters, and the name is cut at the first NUL
                // padding character.
                name = System.Text.Encoding.Unicode.GetString(r.ReadBytes(130));
                int nulPos = name.IndexOf('\0');
                if (nulPos >= 0)
                {
                    name = name.Substring(0, nulPos);
                }

                // Skipped so that width and height are read from their fixed offsets.
                int reserved = r.ReadInt32();

                layoutSize.Width = r.ReadInt32();
                layoutSize.Height = r.ReadInt32();
            }

            if (oldPos >= 0)
            {
                stream.Position = oldPos;
            }

            return true;
        }
	}
}
