/*
 * Wraps a file on disk together with the import filter that reads it, and answers questions about
 * that file without loading it. Each member first refreshes the file's state and checks that it
 * still exists. If the file is missing, the member returns a fallback such as null, an empty
 * bounding box, false or a sentinel value. Otherwise it passes the file's full path to the filter,
 * or reads the path or name itself. Nothing is cached, so every access touches the file system.
 */
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend {
    /// <summary>
    /// Template file.
    /// </summary>
    public class TemplateFile : ITemplateFile {
        /// <summary>
        /// Queried again through Refresh on every access, so existence reflects the disk at call
        /// time rather than at construction.
        /// </summary>
        private FileInfo _file;
        /// <summary>
        /// Receives the full path on each call; no result from it is stored here.
        /// </summary>
        private IImportFilter _filter;

        /// <summary>
        /// Constructs a new template file instance.
        /// </summary>
        /// <param name="file">File.</param>
        /// <param name="filter">Import filter capable of loading (importing) the file and retrieving preview information.</param>
        public TemplateFile(FileInfo file, IImportFilter filter) {
            this._file = file;
            this._filter = filter;
        }

        public string Name {
            get {
                // FileInfo caches Exists after its first read, so without Refresh a file deleted
                // or created after construction would be reported wrongly.
                _file.Refresh();
                if (!_file.Exists) {
                    return null;
                }
                return _filter.GetName(_file.FullName);
            }
        }

        public string FileName {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    return null;
                }
                return _file.Name;
            }
        }

        public string FullFileName {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    return null;
                }
                return _file.FullName;
            }
        }

        public BoundingBox BoundingBox {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    // A missing file yields an empty bounding box rather than null.
                    return BoundingBox.CreateEmptyBoundingBox();
                }
                return _filter.GetBoundingBox(_file.FullName);
            }
        }

        public Image PreviewImage {
            get {
                return null;
            }
        }

        /// <summary>
        /// Null for a missing file, so callers must check before using the filter.
        /// </summary>
        internal IImportFilter Filter {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    return null;
                }
                return _filter;
            }
        }

        public LayerType PreviewType {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    // The unchecked cast of -1 acts as the missing-file marker and need not match
                    // any named LayerType member.
                    return unchecked((LayerType)(-1));
                }
                return _filter.PreviewType(_file.FullName);
            }
        }

        public bool PreviewSegmented {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    return false;
                }
                return _filter.PreviewSegmented(_file.FullName);
            }
        }

        public bool IsIncomplete {
            get {
                _file.Refresh();
                if (!_file.Exists) {
                    // A missing file reports false, the same result as an existing complete file.
                    return false;
                }
                return _filter.IsIncomplete(_file.FullName);
            }
        }

        public IDictionary<string, string> GetMetaData() {
            _file.Refresh();
            if (!_file.Exists) {
                // Null rather than an empty dictionary when the file is gone.
                return null;
            }
            return _filter.GetMetadataPreview(_file.FullName);
        }
    }
}
