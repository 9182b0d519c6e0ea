namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Parameter für Plugin-Event, wenn alle Reports geschlossen werden sollen.
    /// </summary>
    public class QS_CloseReportsParams
    {
        /// <summary>
        /// Bestimmt, ob das Schließen abgebrochen wird.
        /// </summary>
        public bool Cancel;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="cancel">Angabe, ob die Aktion abgebrochen werden soll.</param>
        public QS_CloseReportsParams(bool cancel)
        {
            // Handlers set Cancel to true to stop all reports from being closed.
            Cancel = cancel;
        }
    }
}
