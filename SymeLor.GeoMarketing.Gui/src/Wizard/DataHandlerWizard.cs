namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// A wizard whose steps share one DataHandler (the layer import and data transfer steps).
    /// </summary>
    internal class DataHandlerWizard : BaseWizard
    {
        private DataHandler _DataHandler;
        private string _ProjectPath;

        public DataHandler DataHandler
        {
            get { return _DataHandler; }
            set { _DataHandler = value; }
        }

        /// <summary>The file of the new project the wizard's import goes into.</summary>
        public string ProjectPath
        {
            get { return _ProjectPath; }
            set { _ProjectPath = value; }
        }
    }
}
