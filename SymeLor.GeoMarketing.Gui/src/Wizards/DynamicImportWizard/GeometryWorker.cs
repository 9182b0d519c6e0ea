using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    internal partial class GeometryWorker : BaseWorker
    {
        #region members


        DynamicImportHandler _DataHandler = null;

        int _FitInAtRefreshCount = 1;

        #endregion


        #region properties

        /// <summary>
        /// Gibt die aktuelle Kartenskalierung zurück.
        /// </summary>
        public float MapScale
        {
            get { return layoutControl1.MaximizedMap.Scale; }
        }

        /// <summary>
        /// Gibt den aktuellen Mittelpunkt der Karte zurück.
        /// </summary>
        public Point CentralPoint
        {
            get { return layoutControl1.MaximizedMap.CentralPoint; }
        }
        #endregion


        #region Ctr

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryWorker"/> class.
        /// </summary>
        public GeometryWorker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribing keeps the handler from calling back into a disposed control.
            if (_DataHandler != null)
            {
                _DataHandler.MatchingChanged -= new EventHandler(Handle_DataImporter_MatchingChanged);
                _DataHandler.FitInChanged -= new EventHandler(Handle_DataImporter_FitInChanged);
            }

            Layout layout = layoutControl1.ApiLayout;
            if (layout != null)
            {
                layoutControl1.DetachLayout();
                // The layout may be open more than once; it is closed until IsLocalOpen is false,
                // after being detached from the control.
                while (layout.IsLocalOpen)
                {
                    layout.Project.CloseResource(layout);
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion // Ctr


        #region Public Interface

        /// <summary>
        /// Initializes the wizard page.
        /// </summary>
        public void Initialize(DynamicImportHandler dataHandler)
        {
            // Handlers from an earlier Initialize are removed first, so calling it again does not
            // subscribe twice.
            if (_DataHandler != null)
            {
                _DataHandler.MatchingChanged -= new EventHandler(Handle_DataImporter_MatchingChanged);
                _DataHandler.FitInChanged -= new EventHandler(Handle_DataImporter_FitInChanged);

           }

            _DataHandler = dataHandler;
            _DataHandler.MatchingChanged += new EventHandler(Handle_DataImporter_MatchingChanged);
            _DataHandler.FitInChanged += new EventHandler(Handle_DataImporter_FitInChanged);

            Map previewMap = GuiComponentAccessor.Instance.RegioApplication.Project.CreateVirtualMap();
            // All preview map setup runs in one layout transaction, committed in finally even if a
            // step throws.
            previewMap.Layout.StartTransaction("");
            try
            {
                SymeLor.GeoMarketing.Interfaces.IMapMixin gridMixin = previewMap.InternalMap.RootGroup.AddMixin(AppConfig.OverviewLayoutKey, 0);  //overview klappt nicht als overview, da map2shape error knallt

                // Three insert positions keep mixin groups in order: water goes at k, transport at
                // i, cities at j. Each insert moves the positions that sit after it, so a hydro
                // layer shifts i and j, and a transport layer shifts j.
                int i = 1; //street and water before decco&
                int j = 1; //cities
                int k = 1; //water
                // Background mixins are only added when fewer than 11 background projects exist.
                if (GuiManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects.Length < 11)
                {
                    foreach (BackgroundProject proj in GuiManager.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
                    {
                        for (int l = 0; l < proj.BackgroundMaps.Count; l++) //31022015: wird mixins hinzugefügt. Fügt mixins anhand ihrer namen jeweils grupeniert hinzu.
                                                                            //mixins erster Ebene (zusätzliche projekte wie city infos) werden zuerst hinzugefügt, danach
                                                                            // Deco&, Cities, Streets, Water
                        {
                            string key = proj.BackgroundMaps[l].MetadataKey;
                            if (key != null)
                            {
                                // The first two characters of the metadata key are skipped and the
                                // rest is matched, including its leading space; keys of two
                                // characters or fewer match nothing.
                                string name = key.Length > 2 ? key.Substring(2) : "";
                                if (name.Equals(" transport"))
                                {
                                    previewMap.InternalMap.RootGroup.AddMixin(key, i);
                                    i++;
                                    j++;
                                }
                                else if (name.Equals(" hydro"))
                                {
                                    previewMap.InternalMap.RootGroup.AddMixin(key, k);
                                    k++;
                                    i++;
                                    j++;
                                }
                                else if (name.Equals(" cities"))
                                {
                                    previewMap.InternalMap.RootGroup.AddMixin(key, j);
                                    j++;
                                }
                            }
                        }
                    }
                }

                //set standard params of preview map
                previewMap.Projection = previewMap.Application.CreateProjection("4000");
                previewMap.BackgroundScaleFactor = 0.2f;
                previewMap.CentralPoint = new Point(15731088, 52940475);
                previewMap.Scale = 31793823;

                // Refresh stays off until the worker is shown; OnWorkerShown turns it on.
                layoutControl1.RefreshEnabled = false;
                layoutControl1.SetMaximizedMap(previewMap, false);
                layoutControl1.DoubleClickMaximizeMapAllowed = false;
                layoutControl1.ContextMenuLocked = true;

                _DataHandler.SetPreviewMap(previewMap);
            }
            finally
            {
                previewMap.Layout.CommitTransaction();
            }

        }

        #endregion // Public Interface


        /// <summary>
        /// handles the event fired by the data importer,
        /// this refreshes the preview map to show the new matches
        /// updates the current map scale, if it has been changed
        /// </summary>
        void Handle_DataImporter_MatchingChanged(object sender, EventArgs e)
        {
            _DataHandler.FitInPreviewMap();

            // Abfrage auf 0, wenn mehrere Punktqellen angegeben werden. Es müsste auf die gleiche Projektion noch abgefragt werden
            if (layoutControl1.MaximizedMap.ElementRoot.MapElements.Count == 0 
                && _DataHandler.FirstPointConfiguration.MatchColumns != null
                && _DataHandler.FirstPointConfiguration.MatchColumns.Length > 0 
                && !layoutControl1.MaximizedMap.Projection.Equals(_DataHandler.FirstPointConfiguration.MatchColumns[0].Layer.DefaultProjection))
            {
                layoutControl1.MaximizedMap.Projection = _DataHandler.FirstPointConfiguration.MatchColumns[0].Layer.DefaultProjection;
            }

            layoutControl1.RefreshLayout();
        }


        /// <summary>
        /// Event that gets raised when the worker is shown.
        /// </summary>
        public override void OnWorkerShown()
        {
            layoutControl1.RefreshEnabled = true;
            // Refreshing starts every 5 seconds and stretches by 20 % after each tick that found
            // new matches, for example 5000, 6000, 7200 ms.
            timer1.Interval = 5000;
            timer1.Start();
            base.OnWorkerShown();
        }


        /// <summary>
        /// Event that gets raised when the worker is hidden.
        /// </summary>
        public override void OnWorkerHidden()
        {
            layoutControl1.RefreshEnabled = false;
            timer1.Stop();
            base.OnWorkerHidden();
        }

        void Handle_DataImporter_FitInChanged(object sender, EventArgs e)
        {
            
        }


        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                if (_DataHandler.HasNewMatches)
                {
                    timer1.Interval = (int)(timer1.Interval * 1.2f);

                    // The counter starts at 1, so the second refresh with new matches fits the
                    // map; after that every sixth one does (five plain refreshes, then a fit).
                    if (this._FitInAtRefreshCount == 0)
                    {
                        _DataHandler.FitInPreviewMap();
                        _FitInAtRefreshCount = 5;
                    }
                    else
                    {
                        layoutControl1.RefreshLayout();
                        _FitInAtRefreshCount--;
                    }
                }
            }
            catch
            {
                timer1.Stop();
            }

        }
    }
}
