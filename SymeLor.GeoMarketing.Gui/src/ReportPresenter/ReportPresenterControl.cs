using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using IO = System.IO;

namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
    /// <summary>
    /// Klasse zur Darstellung und Speicherung von Regio-Berichten
    /// </summary>
    internal partial class ReportPresenterControl : UserControl
    {
        private IReportCreator _reportCreator;
        private bool _zoomInitialized = false;
        /// <summary>
        /// This becomes true after every report load, even a failed one, because it is set in
        /// finally. Only the viewer's Saved event clears it.
        /// </summary>
        private bool _isDirty = false; //Bericht geändert/neugeladen

        #region Construktors, Load

        /// <summary>
        /// Konstruktor für Regio-Berichte
        /// </summary>
        public ReportPresenterControl()
        {
            InitializeComponent();
            tabControl1.Selected += new TabControlEventHandler(Handle_tabControl1_Selected);
            pdfReportViewer1.Saved += new EventHandler(Handle_pdfReportViewer1_Saved);

            tabControl1.ShowToolTips = true;
            tabPage_Preview.ToolTipText = GuiManager.StringTable.Get("ReportPresenter_TabTooltip_Preview");
            tabPage_Maps.ToolTipText = GuiManager.StringTable.Get("ReportPresenter_TabTooltip_Maps");
        }

        /// <summary>
        /// Initlaisierung des Reports
        /// </summary>
        /// <param name="reportCreator">PDF-Generator zur Generierung des Berichts</param>
        /// <param name="reportData">Daten des Reports als MemoryStream falls bereits vorhanden</param>
        public void Initialize(IReportCreator reportCreator, IO.MemoryStream reportData)
        {
            _reportCreator = reportCreator;
            // The editor is initialized before the tab check and the first report build.
            layoutsEditorControl1.Initialize(reportCreator);

            // The Maps tab depends only on Layouts being empty, whatever ReportMapType is.
            if (reportCreator.Layouts.Length == 0)
            {
                tabControl1.TabPages.Remove(tabPage_Maps);
            }

            // Uninitialize must remove this handler, or the application keeps this control alive
            // and keeps rebuilding it. Removal with a new delegate works because delegates compare
            // by target and method.
            GuiComponentAccessor.Instance.RegioApplication.SettingChanged += new SymeLor.GeoMarketing.Api.SettingChangedHandler(Handle_RegioApplication_SettingChanged);

            //PDF-Ausgabe initialisieren
            updateReport(reportData);
            tabPage_Preview.Select();
        }

        /// <summary>
        /// Uninitalisierung des Reports
        /// </summary>
        public void Uninitialize()
        {
            GuiComponentAccessor.Instance.RegioApplication.SettingChanged -= new SymeLor.GeoMarketing.Api.SettingChangedHandler(Handle_RegioApplication_SettingChanged);
        }

        #endregion

        #region Kartenbericht/Markt-Vorbereitung - Methoden der Steuerschnittstelle

        /// <summary>
        /// Layout vorbereiten, bevor Änderungen vorgenommen werden
        /// </summary>
        /// <param name="layout"></param>
        public void BeginUpdateLayout(Layout layout)
        {
            layoutsEditorControl1.BeginUpdateLayout(layout);
        }

        /// <summary>
        /// Layout nach Vorbereitung wieder aktivieren
        /// </summary>
        public void EndUpdateLayout()
        {
            layoutsEditorControl1.EndUpdateLayout();
        }

        /// <summary>
        /// Gibt an ob der report geändert wurde und gespeichert werden muss
        /// </summary>
        public bool IsDirty { get { return _isDirty; } }

        /// <summary>
        /// Speichert den Regio-Bericht
        /// </summary>
        /// <returns>True bei Erfolg, Fasle bei Fehler</returns>
        public bool SaveReport()
        {
            return pdfReportViewer1.Save();
        }

        #endregion

        #region Activation/Deactivation

        /// <summary>
        /// Aktivierung von Kartenbericht/Markt-Vorbereitung 
        /// </summary>
        public void ActivationChanged(bool active)
        {
            layoutsEditorControl1.Activate(active);
        }
        #endregion

        /// <summary>
        /// Vor dem Schließen aufrufen
        /// </summary>
        internal void BeforeClose()
        {
            layoutsEditorControl1.BeforeClose();
        }

        #region Private methods

        /// <summary>
        /// Report aktualisieren
        /// </summary>
        private void updateReport(IO.MemoryStream reportData)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                //PDF-Datei im Viewer öffnen
                if (reportData == null) { reportData = _reportCreator.CreateReport(); } 
                // A null stream means the report is created anew by _reportCreator.
                pdfReportViewer1.InitializeReport(reportData);

                //Erste Darstellung ist 100% nicht Seite
                if (!_zoomInitialized)
                {
                    // This runs only on the first load, so later rebuilds keep the zoom the user
                    // chose.
                    pdfReportViewer1.LastPageZoom = -1;
                    _zoomInitialized = true;
                }

                // This is skipped if the build throws, so the layouts stay dirty and the next
                // switch to Preview tries again.
                layoutsEditorControl1.ResetDirtyFlags();
            }
            catch (Exception ex)
            {
                //Unerwartete Fehler Anzeigen
                GuiComponentAccessor.HandleUnexpectedException(this, ex);		
            }
            finally
            {
                Cursor = Cursors.Default;
                _isDirty = true;
            }     
        }

        #endregion

        #region Event-Handling
        
        /// <summary>
        /// Report updaten
        /// </summary>
        private void Handle_tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            //Events LayoutsEditorControl.Actrivate
            if (e.TabPage.Equals(tabPage_Maps))
            {
                // The map editor is the active external layout control only while the Maps tab is
                // selected.
                layoutsEditorControl1.Activate(true);
            }
            else
            {
                layoutsEditorControl1.Activate(false);
            }

            //Aktualisierung Bericht nach Ändereung im LayoutsEditorControl
            if (e.TabPage.Equals(tabPage_Preview) && layoutsEditorControl1.IsDirty)
            {
                // The report is rebuilt only when map edits are pending.
                updateReport(null);
            }
        }

        private void Handle_pdfReportViewer1_Saved(object sender, EventArgs e)
        {
            _isDirty = false;
        }

        /// <summary>
        /// Aktualisierung des Berichts nach evtl. geändertem Allokationsnetz 
        /// </summary>
        private void Handle_RegioApplication_SettingChanged(SymeLor.GeoMarketing.Api.Settings.SettingType st, object OldValue, object NewValue)
        {
            if (st == SymeLor.GeoMarketing.Api.Settings.SettingType.ActiveAllocationNetwork)
            {
                // Any other setting type leaves the report unchanged.
                updateReport(null);
            }

        }
        #endregion
    }
}
