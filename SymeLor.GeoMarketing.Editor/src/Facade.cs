namespace SymeLor.GeoMarketing.Editor
{
    /// <summary>
    /// This is the implementation of the facade class for the functional area Editor.
    /// </summary>
    public class Facade : SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade
    {
        /// <summary>
        /// Singleton instance of this facade class
        /// </summary>
        private static Facade _instance;

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="backend">backend instance</param>
        private Facade(Backend.Backend backend)
        {
        }

        /// <summary>
        /// Creates the singleton instance of the Editor facade class
        /// This has to be called first before Instance can be called
        /// </summary>
        /// <remarks>This method has to be called exactly one time during the lifetime of the using application.</remarks>
        /// <param name="backend">not used</param>
        /// <returns>The new instance of the Editor facade class</returns>
        public static Interfaces.Editor.IEditorFacade CreateInstance(SymeLor.GeoMarketing.Backend.Backend backend)
        {
            // Each call replaces the stored instance, so Instance only returns the facade made by
            // the most recent call. The backend argument is passed on but the constructor ignores
            // it.
            _instance = new Facade(backend);
            return _instance;
        }

        /// <summary>
        /// Accesses the singleton instance of this type
        /// </summary>
        public static Facade Instance
        {
            // Null until CreateInstance has run; callers must not read this before that.
            get { return _instance; }
        }

        #region IEditorFacade Members

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade.CreateEditorSession(SymeLor.GeoMarketing.Interfaces.IMap)"/>
        public Interfaces.Editor.IEditorSession CreateEditorSession(Interfaces.IMap map)
        {
            return new EditorSession(map, this);
        }

        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade.CreateEditorSession(SymeLor.GeoMarketing.Interfaces.IProject)"/>
        public Interfaces.Editor.IEditorSession CreateEditorSession(Interfaces.IProject project)
        {
            return new EditorSession(project, this);
        }


        /// <see cref="SymeLor.GeoMarketing.Interfaces.Editor.IEditorFacade.Preferences"/>
        public Interfaces.Editor.EditorPreferences Preferences
        {
            get
            {
                // The -1 user id and the "EditorPreferences" key must match the setter, or stored
                // preferences are never read back.
                object o = SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.GetUserObject(-1, "EditorPreferences");
                if (o == null) {
                    // A user with no stored object gets fresh defaults each time; nothing is
                    // written back until the setter is used.
                    return Interfaces.Editor.EditorPreferences.CreateDefault();
                }
                // This cast throws if anything other than EditorPreferences was stored under this
                // key.
                return (Interfaces.Editor.EditorPreferences)o;
            }
            set
            {
                SymeLor.GeoMarketing.LowLevelBackend.MultiUserManager.SetUserObject(-1, "EditorPreferences", value);
            }
        }

        #endregion
    }
}
