namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// A wizard whose steps share one DataHandler (the layer import and data transfer steps).
    /// </summary>
    internal class DataHandlerWizard : BaseWizard
    {
        private DataHandler _DataHandler;

        public DataHandler DataHandler
        {
            get { return _DataHandler; }
            set { _DataHandler = value; }
        }
    }
}
