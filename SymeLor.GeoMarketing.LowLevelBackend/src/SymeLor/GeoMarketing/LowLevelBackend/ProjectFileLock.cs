using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.LowLevelBackend
{
    /// <summary>
    /// this class serves for locking a SymeLor geomarketing project
    /// if a new object of this class is created a semaphore-file (the project-file + .lck)
    /// is written next to the project file
    /// periodically the modified date of this lock file is touched to
    /// indicate that the project file is still locked
    /// </summary>
    internal sealed partial class ProjectFileLock :
        IDisposable
    {
        #region private members

        private bool _disposed;

        private string _lockFilename;
        private Timer _lockTimer;
        private bool _isReadOnly;
        private bool _lockFileExists;
        
        #endregion

        #region construction

        /// <summary>
        /// constructs and initializes a new instance of the ProjectFileLock class.
        /// </summary>
        /// <param name="filename">the project file name to lock</param>
        /// <param name="readOnly">indicate if the project file must be locked in read-only or write-permitted mode</param>
        public ProjectFileLock(String filename, [MarshalAs(UnmanagedType.U1)] Boolean readOnly)
        {
            _disposed = false;

            // The suffix appended here must stay four characters long, because the exception paths
            // cut exactly four characters off to get the project name back.
            _lockFilename = filename + ".lck";

            if (readOnly)
                InitReadOnly();
            else
                InitReadWrite();

            // create a periodic timer which touches the lock file periodically
            _lockTimer = new Timer(Refresh, null, 1000, 500);
        }

        #endregion

        #region destruction

        private void RealDispose()
        {
            if (!_disposed)
            {
                // Set before any cleanup so that repeated Dispose calls do nothing.
                _disposed = true;

                // stop the touch-lock-file timer and dispose
                _lockTimer.Change(Timeout.Infinite, Timeout.Infinite);

                if (_lockTimer != null)
                    _lockTimer.Dispose();

                ThreadSync.Enter(this);

                // Any failure while deleting the lock file is swallowed, so disposing never throws
                // from here.
                try
                {
                    if (File.Exists(_lockFilename))
                        File.Delete(_lockFilename);
                }
                catch (Exception)
                {
                }
                finally
                {
                    ThreadSync.Exit(this);
                }

                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// returns true if the project file is in read-only mode
        /// </summary>
        public Boolean ReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _isReadOnly; }
        }

        /// <summary>
        /// returns true if the lock is inconsistent
        /// that means the project file was unlocked by an other user or the process terminated
        /// </summary>
        public Boolean Unsafe
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return !_lockFileExists; }
        }

        #endregion

        #region helper methods

        private void InitReadWrite()
        {
            _isReadOnly = false;

            if (File.Exists(_lockFilename))
            {
                // A lock file that already exists blocks write access unless TryRemove reports it
                // could be removed.
                Boolean canRemove = TryRemove();

                if (!canRemove)
                {
                    // Stripping the four characters of ".lck" recovers the project file name for
                    // the exception, e.g. "plan.gmp.lck" gives "plan.gmp".
                    throw new ProjectFileException(_lockFilename.Substring(0, _lockFilename.Length - 4), ProjectFileExceptionReason.ProjectFileAlreadyLocked);
                }
            }

            // open / create the lock file 
            try
            {
                // CreateNew fails if the file appeared after the existence check, so losing that
                // race ends in ProjectFileCannotLock rather than sharing the lock.
                FileStream fs = new FileStream(_lockFilename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);

                try
                {
                    // In write-permitted mode the lock file always holds the single byte 'W'.
                    fs.WriteByte((byte)'W');
                }
                finally
                {
                    fs.Close();
                }

                // Set only after the file is written and closed, so Unsafe stays true if creation
                // fails.
                _lockFileExists = true;
            }
            catch (Exception)
            {
                throw new ProjectFileException(_lockFilename.Substring(0, _lockFilename.Length - 4), ProjectFileExceptionReason.ProjectFileCannotLock);
            }
        }

        private void InitReadOnly()
        {
            // Readers write no lock file; only a writer's lock keeps others out.
            _isReadOnly = true;
            _lockFileExists = true;
        }

        /// <summary>
        /// Removes a lock file that its owner stopped touching (the owner touches it every half
        /// second), and tells whether the lock is gone.
        /// </summary>
        private Boolean TryRemove()
        {
            try
            {
                if (DateTime.UtcNow - File.GetLastWriteTimeUtc(_lockFilename) < TimeSpan.FromSeconds(10))
                    return false;
                File.Delete(_lockFilename);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Timer callback: touches the lock file; a lock file that vanished makes the lock unsafe.
        /// </summary>
        private void Refresh(Object state)
        {
            ThreadSync.Enter(this);
            try
            {
                if (!_disposed && !_isReadOnly)
                {
                    _lockFileExists = File.Exists(_lockFilename);
                    if (_lockFileExists)
                        File.SetLastWriteTimeUtc(_lockFilename, DateTime.UtcNow);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                ThreadSync.Exit(this);
            }
        }

        #endregion

        #region IDispose implementation

        /// <summary>
        /// dispose the ProjectFileLock class instance
        /// </summary>
        /// <param name="disposing">false if method is called from destructor</param>
        protected void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            // With false, nothing is released and the lock file stays on disk.
            if (disposing)
                RealDispose();
        }

        /// <summary>
        /// dispose the ProjectFileLock class instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
