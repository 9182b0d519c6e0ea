using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using IO = System.IO;


namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
    /// <summary>
    /// Klasse zur Darstellung und Speicherung von Regio-Berichten
    /// </summary>
    public class ReportPresenter
    {
        private IReportCreator _reportCreator;
        private frmReportPresenter _frmReportPresenter = new frmReportPresenter();

        #region Konstruktoren

        /// <summary>
        /// Konstruktor für Regio-Berichte
        /// </summary>
        public ReportPresenter(IReportCreator reportCreator)
		{
            _reportCreator = reportCreator;
            _frmReportPresenter = new frmReportPresenter();
            // The form is bound to this report creator here, before Show is ever called.
            _frmReportPresenter.Inititalize(reportCreator);
		}

	    #endregion

        /// <summary>
        /// Report anzeigen
        /// </summary>
        /// <param name="owner">Besitzer-Fenster</param>
        /// <param name="reportData">Daten des Berichts</param>
        public void Show(IWin32Window owner, IO.MemoryStream reportData)
        {
            //Bericht im Viewer öffnen
            _frmReportPresenter.StartPosition = FormStartPosition.CenterScreen;
            _frmReportPresenter.Show(owner, reportData);
        }

        #region Markt-Vorbereitung

        /// <summary>
        /// Markt-Vorbereitung
        /// </summary>
        public void BeginUpdateLayout(Layout layout)
        {
            // Forwarded to the map editor. Callers pair it with EndUpdateLayout around changes to
            // a layout.
            _frmReportPresenter.PresenterControl.BeginUpdateLayout(layout);
        }

        /// <summary>
        /// Markt-Vorbereitung
        /// </summary>
        public void EndUpdateLayout()
        {
            _frmReportPresenter.PresenterControl.EndUpdateLayout();
        }

        #endregion

        /// <summary>
        /// Report schließen
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // Close is sent only to a visible form. The result comes from the form's
            // FormClosingIsCanceled flag, so false means a closing handler cancelled.
            if(_frmReportPresenter.Visible){
                _frmReportPresenter.Close();
            }

            //Nur bei erfolgreichem CLuse true zurückgeben, bei Fehlern ist das "Cancel" Ereignis 
            if (!_frmReportPresenter.FormClosingIsCanceled) { return true; } else { return false; }
        }

    }
}
