using System;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.IO;
namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Creates, opens and gives handles to GeoMarketing-Projects and their corresponding File System. .
    /// </summary>
    /// <remarks>
    /// A ProjectFolder is mostly the same as a normal GeoMarketing folders with the difference that it contains a SharedProject-File
    /// and can be opened as a project by the GeoMarketing Main Project Screen
    /// </remarks>
    public class CSProjectFolder
    {
        SymeLor.GeoMarketing.Interfaces.IProjectFSFolder _backendProjectFSFolder;
      

        /// <summary>
        /// An array of all subfolders of this folder
        /// </summary>
        public CSProjectFolder[] Folders
        {
            get
            {
                IProjectFSFolder[] subfolders=_backendProjectFSFolder.Folders;
                // A null list from the backend is passed on as null rather than as an empty array.
                // Callers must check for both.
                if (subfolders == null) return null;
                CSProjectFolder[] result = new CSProjectFolder[subfolders.Length];
                for (int i = 0; i < subfolders.Length; i++)
                {
                    // Every read wraps the backend folders in new objects. Two reads give distinct
                    // arrays and distinct wrapper instances.
                    result[i] = new CSProjectFolder(subfolders[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// An array of all projects contained in this folder
        /// </summary>
        public CSProjectFile[] ProjectFiles
        {
            get
            {
                IProjectFSFile[] files = _backendProjectFSFolder.ProjectFiles;
                // Null from the backend is passed through unchanged. An empty folder may give null
                // or an empty array, depending on the backend.
                if (files == null) return null;
                CSProjectFile[] result = new CSProjectFile[files.Length];
                for (int i = 0; i < files.Length; i++)
                {
                    result[i] = new CSProjectFile(files[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// Adds a new subfolder to this folder
        /// </summary>
        /// <param name="name">The name of the new subfolder, included in GeoMarketing's file system</param>
        /// <returns>A handle to the newly created folder or null is the creation failed</returns>
        public CSProjectFolder AddFolder(string name)
        {
            // Any failure in the backend, including an invalid or duplicate name, is swallowed and
            // reported only as null. The cause is lost.
            try
            {
                CSProjectFolder result = new CSProjectFolder(_backendProjectFSFolder.AddFolder(name));
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The name of this folder (not the complete path)
        /// </summary>
        public string Name
        {
            get
            {
                return _backendProjectFSFolder.Name;
            }
        }

        /// <summary>
        /// true if a project with the given name exists in this folder
        /// </summary>
        public bool ProjectFileExists(string Filename)
        {
            // A null project list counts as "not found".
            IProjectFSFile[] subfiles = _backendProjectFSFolder.ProjectFiles;
            if (subfiles != null)
            {
                for (int i = 0; i < subfiles.Length; i++)
                {
                    // Compares with ==, which is an ordinal, case-sensitive match, so "A.prj" does
                    // not match "a.prj".
                    if (subfiles[i].FileName == Filename) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Goes straight to the backend with no existence check. Callers can use ProjectFileExists
        /// first.
        /// </summary>
        internal IProject CreateProject(string filename)
        {
            return _backendProjectFSFolder.CreateProject(filename);
        }

        internal CSProjectFolder(SymeLor.GeoMarketing.Interfaces.IProjectFSFolder ipf)
        {
            _backendProjectFSFolder = ipf;
        }
    }

    /// <summary>
    /// class describing an arrow (lines capped)
    /// </summary>
    [Serializable]
    public class RgArrow
    {
        private ArrowDescription _InternalArrow;

        /// <summary>
        /// Null for arrows built with the public constructor. Setters then change only the local
        /// description and notify nobody.
        /// </summary>
        private RgPen _ContainingPen=null;

        private string _WhichPenArrow = "";

        /// <summary>
        /// create a new, default arrow description
        /// </summary>
        public RgArrow()
        {
            _InternalArrow = ArrowDescription.CreateDefault();
        }

        /// <summary>
        /// create a hashcode for this object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes the description, matching Equals, so two arrows with equal descriptions give
            // equal hash codes even when they belong to different pens.
            return InternalArrow.GetHashCode();
        }

        /// <summary>
        /// compare to objects
        /// </summary>
        /// <param name="obj">must be a RGArrow, else result is false</param>
        /// <returns>true compare internal objects with Equal</returns>
        override public bool Equals(object obj) //Override the Object.Equals(Object) method:
        {

            // Pen ownership and arrow position are ignored. Only the descriptions are compared.
            if (obj is RgArrow)
            {
                return InternalArrow.Equals(((RgArrow)(obj)).InternalArrow);
            }
            return false;
        }


        /// <summary>
        /// Gets or sets the arrow style
        /// </summary>
        public ArrowType Style
        {
            get
            {
                return ApiTools.ToApi(_InternalArrow.Style);
            }
            set
            {
                _InternalArrow.Style = ApiTools.ToShared(value);
                // Only an arrow obtained through its pen notifies it. The description is updated
                // first, so the pen sees the new style when it is called.
                if (_ContainingPen != null)
                {
                    _ContainingPen.ArrowPropertyChanged(_WhichPenArrow);
                }
            }
        }

        /// <summary>
        /// Gets or sets the arrow width, relative to width of the pen at this location. Value of 1 means, that the arrow is as wide as the line itseld.
        /// </summary>
        public float Width
        {
            get
            {
                return _InternalArrow.Width;
            }
            set
            {
                _InternalArrow.Width = value;
                if (_ContainingPen != null)
                {
                    _ContainingPen.ArrowPropertyChanged(_WhichPenArrow);
                }
            }
        }

        /// <summary>
        /// Gets or sets the arrow length, relative to width of the pen at this location. Value of 1 means that the arrow is as long as its width.
        /// </summary>
        public float Length
        {
            get
            {
                return _InternalArrow.Length;
            }
            set
            {
                _InternalArrow.Length = value;
                if (_ContainingPen != null)
                {
                    _ContainingPen.ArrowPropertyChanged(_WhichPenArrow);
                }
            }
        }
        #region some internal stuff

        /// <summary>
        /// Attaches this arrow to a pen. WhichArrow is passed back to the pen on every property
        /// change so that it can tell which of its arrows changed.
        /// </summary>
        internal RgArrow(ArrowDescription ad, RgPen ContainingPen, string WhichArrow)
        {
            _InternalArrow = ad;
            _ContainingPen = ContainingPen;
            _WhichPenArrow = WhichArrow;
        }

        internal ArrowDescription InternalArrow
        {
            get { return _InternalArrow; }
        }
        #endregion
    }

    /// <summary>
    /// one part of a complex line definition. See RGPen.
    /// </summary>
    [Serializable]
    public class RgPenPart:ICloneable
    {
        #region Attributes
        
        private PenPartDescription _InternalPenPart;
        private RgPen _ContainingPen;
        /// <summary>
        /// Stays -1 for parts that belong to no pen. Notification is skipped for them because
        /// _ContainingPen is null.
        /// </summary>
        private int _IndexInContainingPen=-1;
        #endregion
               

        #region Constructor-Functions
        /// <summary>
        /// create a new invisible pen part
        /// </summary>
        public RgPenPart()
        {
            _InternalPenPart = PenPartDescription.CreateInvisible();
        }

        /// <summary>
        /// create a copy of the given pen parnt
        /// </summary>
        public RgPenPart(RgPenPart pp){
            // The clone shares the description value and is detached, with no containing pen and
            // index -1. Later changes to it notify no pen.
            this._InternalPenPart=pp.InternalPenPart;
        }
        #endregion

        #region vital properties

        
        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {            
            return InternalPenPart.GetHashCode();
        }

        /// <summary>
        /// compare this PenPart to another one.
        /// </summary>
        /// <param name="obj">object to compare with</param>
        /// <returns>true if obj is of tpe RgPenPart and all internal data are identical</returns>
        override public bool Equals(object obj) //Override the Object.Equals(Object) method:
        {
            
            // Equality ignores the containing pen and index, so a clone equals its source until
            // either one is changed.
            if (obj is RgPenPart)
            {
                return InternalPenPart.Equals(((RgPenPart)(obj)).InternalPenPart);
            }            
            return false;
        }

        /// <summary>
        /// Gets and sets the pen color. To get transparent pixels use Color.FromArgb. Use Color.Empty to omit the pen part completely.
        /// </summary>
        public System.Drawing.Color ForeColor
        {
            get{
                return InternalPenPart.Foreground;
            }
            set{
                _InternalPenPart.Foreground=value;
                // The new value is stored before the pen is told, so the pen reads the updated
                // part.
                if (_ContainingPen != null)
                {
                    _ContainingPen.PenPartPropertyChanged(_IndexInContainingPen);
                }
            }
        }

        /// <summary>
        /// Gets and sets the secondary color. Empty if what you want.To get transparent pixels use Color.FromArgb.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get{
                return InternalPenPart.Background;
            }
            set{
                _InternalPenPart.Background=value;
                if (_ContainingPen != null)
                {
                    _ContainingPen.PenPartPropertyChanged(_IndexInContainingPen);
                }
            }
        }


        /// <summary>
        /// Gets and sets a new fill style value 
        /// </summary>
        public PenDashStyle DashStyle
        {
            get{
                return ApiTools.ToApi(InternalPenPart.DashStyle);
            }
            set{
                _InternalPenPart.DashStyle=ApiTools.ToShared(value);
                if (_ContainingPen != null)
                {
                    _ContainingPen.PenPartPropertyChanged(_IndexInContainingPen);
                }
            }
        }

        /// <summary>
        /// Get or set the width of this PenPart. Width format is percent of the cumulated widths of all pens. 1.0 means that this pen part is exactly as wide as the pen. 0.5 means only half of the pen's cumulated widths. 4.0 means a pen part, which is forced to appear 3 times outside the lines. (This result is typically implemented to get tilds-like patterns.)
        /// </summary>
        public float PercentWidth
        {
            get{
                return InternalPenPart.PercentWidth;
            }
            set{
                // No range check is made here. As the summary describes, values above 1.0 let the
                // part reach past the cumulated pen width.
                _InternalPenPart.PercentWidth = value;
                if (_ContainingPen != null)
                {
                    _ContainingPen.PenPartPropertyChanged(_IndexInContainingPen);
                }
            }
        }

        /// <summary>
        /// Checks, if thi penpart will be in fact visible (not alpha=00, at least).
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // Only the alpha channels decide this. Color.Empty has alpha 0, so a part whose
                // two colors are both empty counts as invisible, whatever its width or dash style.
                if (ForeColor.A == 0 && BackColor.A == 0) return false;                         
                return true;
            }
        }
        #endregion


        /// <summary>
        /// Creates a copy of this RGPenPart.
        /// </summary>
        public object Clone()
        {
            return new RgPenPart(this);
        }


        #region internals
        /// <summary>
        /// Attaches this part to a pen at the given index. Every property setter reports this index
        /// to the pen so that the pen can refresh that entry.
        /// </summary>
        internal RgPenPart(PenPartDescription ppd, RgPen ContainingPen, int IndexInContainingPen)
        {
            _InternalPenPart = ppd;
            _ContainingPen = ContainingPen;
            _IndexInContainingPen = IndexInContainingPen;
        }
        internal PenPartDescription InternalPenPart
        {
            get { return _InternalPenPart; }
        }
        #endregion
    }
}
