/*
 * Swaps which of several same-sized panels fills one area of a host form. The parameters panel
 * comes from the caller; the progress and result panels are built on first request, and each holds
 * one docked user control. CreatePanel must run for a type before SetPanelVisible can show it or
 * its typed control property returns anything but null. Showing a panel first hides every managed
 * panel, so after each SetPanelVisible call at most one of them is visible. DisposeAll frees the
 * created panels and their controls, and a flag stops it from running its body twice.
 */
using System;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    internal class PanelManager
    {
        /// <summary>
        /// enumeration für paneltypen
        /// </summary>
        public enum PanelType
        {
            /// <summary>
            /// Parameters is the only value backed by a caller-supplied panel; CreatePanel rejects
            /// it, while SetPanelVisible and IsPanelVisible accept it.
            /// </summary>
            Parameters,
            /// <summary>
            /// The ReplaceProjectLayer_ values map to the fields and properties named
            /// UpdateProjectLayer, so keep the two names in mind when tracing a case.
            /// </summary>
            ReplaceProjectLayer_Progress,
            ReplaceProjectLayer_Result,
            LocationRanking_Progress,
            CompositionList_Progress,
            CompositionList_Result
        }

        /// <summary>
        /// The created panels are added to this form's Controls collection.
        /// </summary>
        private Form _parentForm;
        /// <summary>
        /// This panel is never created or disposed here. Its Size and Location are the template
        /// copied onto every dynamic panel.
        /// </summary>
        private Panel _pnlParameters;
        private Panel _pnl_UpdateProjectLayer_Progress;
        private Panel _pnl_UpdateProjectLayer_Result;
        private Panel _pnl_LocationRanking_Progress;
        private Panel _pnl_CompositionList_Progress;
        private Panel _pnl_CompositionList_Result;

        /// <summary>
        /// Set at the end of DisposeAll, so later calls do nothing.
        /// </summary>
        private bool _disposed;

        public PanelManager(Form parentForm, Panel panelParameters)
        {
            _parentForm = parentForm;
            _pnlParameters = panelParameters;
        }

        /// <summary>
        /// Only panels that were created are disposed. For each one, the child control is disposed
        /// first and then its panel.
        /// </summary>
        public void DisposeAll()
        {
            if (!_disposed)
            {
                if (_pnl_UpdateProjectLayer_Progress != null)
                {
                    // The property reads the control through the panel's Controls[0], so it has to
                    // be fetched while the panel is still undisposed.
                    UpdateProjectLayerProgressControl.Dispose();
                    _pnl_UpdateProjectLayer_Progress.Dispose();
                }
                if (_pnl_UpdateProjectLayer_Result != null)
                {
                    UpdateProjectLayerResultControl.Dispose();
                    _pnl_UpdateProjectLayer_Result.Dispose();
                }

                if (_pnl_LocationRanking_Progress != null)
                {
                    LocationRankingProgressControl.Dispose();
                    _pnl_LocationRanking_Progress.Dispose();
                }

                if (_pnl_CompositionList_Progress != null)
                {
                    CompositionListProgressControl.Dispose();
                    _pnl_CompositionList_Progress.Dispose();
                }

                if (_pnl_CompositionList_Result != null)
                {
                    CompositionListResultControl.Dispose();
                    _pnl_CompositionList_Result.Dispose();
                }
                _disposed = true;
            }
        }

        #region "Interface"

        /// <summary>
        /// Erstellen von dynamischen Panels
        /// </summary>
        /// <remarks>
        ///     Bitte bei Erweiterung von Panels dynamisch CreatePanel hier und in SetPanelVisible
        ///     anpassen 
        /// </remarks>
        public void CreatePanel(PanelType panelType)
        {
            // The parameters panel belongs to the caller, so it is rejected with a general
            // Exception rather than being rebuilt.
            if (panelType == PanelType.Parameters)
            {
                throw new Exception("Parameter Panel not valid for dynamic creation");
            }

            // Each case builds its panel only while the field is null, so repeated calls are
            // no-ops. For example, calling CreatePanel(CompositionList_Result) twice adds one
            // panel and one CompositionListResultControl to the form.
            switch (panelType)
            {
                case PanelType.ReplaceProjectLayer_Progress:

                    if (_pnl_UpdateProjectLayer_Progress == null)
                    {
                        _pnl_UpdateProjectLayer_Progress = new Panel();
                        // Size and Location are copied once, when the panel is created. Later
                        // moves or resizes of the parameters panel are not followed.
                        _pnl_UpdateProjectLayer_Progress.Size = _pnlParameters.Size;
                        _pnl_UpdateProjectLayer_Progress.Location = _pnlParameters.Location;
                        // A new Panel is visible by default, so it can overlap the parameters
                        // panel until SetPanelVisible picks one.
                        _parentForm.Controls.Add(_pnl_UpdateProjectLayer_Progress);

                        // This control is the panel's only child. The typed property for this
                        // panel relies on that when it casts Controls[0].
                        var progressControl = new ReplaceLayerProgressControl();
                        // Fill docking stretches the control to the panel's size, which is copied
                        // from the parameters panel.
                        progressControl.Dock = DockStyle.Fill;
                        _pnl_UpdateProjectLayer_Progress.Controls.Add(progressControl);
                    }
                    break;

                case PanelType.ReplaceProjectLayer_Result:

                    if (_pnl_UpdateProjectLayer_Result == null)
                    {
                        _pnl_UpdateProjectLayer_Result = new Panel();
                        _pnl_UpdateProjectLayer_Result.Size = _pnlParameters.Size;
                        _pnl_UpdateProjectLayer_Result.Location = _pnlParameters.Location;
                        _parentForm.Controls.Add(_pnl_UpdateProjectLayer_Result);

                        var resultControl = new ReplaceLayerResultControl();
                        resultControl.Dock = DockStyle.Fill;
                        _pnl_UpdateProjectLayer_Result.Controls.Add(resultControl);
                    }
                    break;

                case PanelType.LocationRanking_Progress:

                    if (_pnl_LocationRanking_Progress == null)
                    {
                        _pnl_LocationRanking_Progress = new Panel();
                        _pnl_LocationRanking_Progress.Size = _pnlParameters.Size;
                        _pnl_LocationRanking_Progress.Location = _pnlParameters.Location;
                        _parentForm.Controls.Add(_pnl_LocationRanking_Progress);

                        var progressControl = new LocationRankingProgressControl();
                        progressControl.Dock = DockStyle.Fill;
                        _pnl_LocationRanking_Progress.Controls.Add(progressControl);
                    }
                    break;

                case PanelType.CompositionList_Progress:
                    if (_pnl_CompositionList_Progress == null)
                    {
                        _pnl_CompositionList_Progress = new Panel();
                        _pnl_CompositionList_Progress.Size = _pnlParameters.Size;
                        _pnl_CompositionList_Progress.Location = _pnlParameters.Location;
                        _parentForm.Controls.Add(_pnl_CompositionList_Progress);

                        var progressControl = new CompositionListProgressControl();
                        progressControl.Dock = DockStyle.Fill;
                        _pnl_CompositionList_Progress.Controls.Add(progressControl);
                    }
                    break;
                case PanelType.CompositionList_Result:
                    if (_pnl_CompositionList_Result == null)
                    {
                        _pnl_CompositionList_Result = new Panel();
                        _pnl_CompositionList_Result.Size = _pnlParameters.Size;
                        _pnl_CompositionList_Result.Location = _pnlParameters.Location;
                        _parentForm.Controls.Add(_pnl_CompositionList_Result);

                        var resultControl = new CompositionListResultControl();
                        resultControl.Dock = DockStyle.Fill;
                        _pnl_CompositionList_Result.Controls.Add(resultControl);
                    }
                    break;

                // Parameters was already rejected above, so only a PanelType value outside the
                // declared members reaches here, and it has no effect.
                default:
                    break;
            }


        }

        /// <summary>
        /// Hides every managed panel, then shows the requested one. If that panel was never created
        /// its field is null, the helper skips it, and nothing stays visible. For example,
        /// SetPanelVisible(LocationRanking_Progress) before CreatePanel for that type hides the
        /// parameters panel and shows nothing in its place.
        /// </summary>
        public void SetPanelVisible(PanelType panelType)
        {
            switch (panelType)
            {
                case PanelType.Parameters:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnlParameters, true);
                    break;

                case PanelType.ReplaceProjectLayer_Progress:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnl_UpdateProjectLayer_Progress, true);
                    break;

                case PanelType.ReplaceProjectLayer_Result:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnl_UpdateProjectLayer_Result, true);
                    break;

                case PanelType.LocationRanking_Progress:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnl_LocationRanking_Progress, true);
                    break;

                case PanelType.CompositionList_Progress:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnl_CompositionList_Progress, true);
                    break;

                case PanelType.CompositionList_Result:
                    SetAllPanelsVisible(false);
                    SetPanelVisible(_pnl_CompositionList_Result, true);
                    break;
            }

            // Processes pending window messages so the new visibility is painted even if the
            // caller keeps the UI thread busy right after this call.
            Application.DoEvents();
        }

        /// <summary>
        /// setzt alle Panels in der Form auf visisble/unvisiible
        /// </summary>
        private void SetAllPanelsVisible(bool visible)
        {
            // The list includes the parameters panel. Fields still null are skipped by the private
            // helper.
            SetPanelVisible(_pnl_UpdateProjectLayer_Progress, visible);
            SetPanelVisible(_pnl_UpdateProjectLayer_Result, visible);
            SetPanelVisible(_pnl_LocationRanking_Progress, visible);
            SetPanelVisible(_pnlParameters, visible);
            SetPanelVisible(_pnl_CompositionList_Progress, visible);
            SetPanelVisible(_pnl_CompositionList_Result, visible);
        }

        /// <summary>
        /// Returns false for a panel not yet created. Otherwise it returns Panel.Visible, which in
        /// Windows Forms also reads false while the host form itself is hidden.
        /// </summary>
        public bool IsPanelVisible(PanelType panelType)
        {
            switch (panelType)
            {
                case PanelType.Parameters:
                    return IsPanelVisible(_pnlParameters);

                case PanelType.ReplaceProjectLayer_Progress:
                    return IsPanelVisible(_pnl_UpdateProjectLayer_Progress);

                case PanelType.ReplaceProjectLayer_Result:
                    return IsPanelVisible(_pnl_UpdateProjectLayer_Result);

                case PanelType.LocationRanking_Progress:
                    return IsPanelVisible(_pnl_LocationRanking_Progress);

                case PanelType.CompositionList_Progress:
                    return IsPanelVisible(_pnl_CompositionList_Progress);

                case PanelType.CompositionList_Result:
                    return IsPanelVisible(_pnl_CompositionList_Result);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each typed property returns null until CreatePanel has run for its type. The cast
        /// assumes the panel's first child is the control CreatePanel added, so adding another
        /// control to that panel ahead of it would make the cast fail.
        /// </summary>
        public ReplaceLayerProgressControl UpdateProjectLayerProgressControl
        {
            get
            {
                if (_pnl_UpdateProjectLayer_Progress == null)
                {
                    return null;
                }
                return (ReplaceLayerProgressControl)_pnl_UpdateProjectLayer_Progress.Controls[0];
            }
        }



        public ReplaceLayerResultControl UpdateProjectLayerResultControl
        {
            get
            {
                if (_pnl_UpdateProjectLayer_Result == null)
                {
                    return null;
                }
                return (ReplaceLayerResultControl)_pnl_UpdateProjectLayer_Result.Controls[0];
            }
        }

        public LocationRankingProgressControl LocationRankingProgressControl
        {
            get
            {
                if (_pnl_LocationRanking_Progress == null)
                {
                    return null;
                }
                return (LocationRankingProgressControl)_pnl_LocationRanking_Progress.Controls[0];
            }
        }

        public CompositionListProgressControl CompositionListProgressControl
        {
            get
            {
                if (_pnl_CompositionList_Progress == null)
                {
                    return null;
                }
                return (CompositionListProgressControl)_pnl_CompositionList_Progress.Controls[0];
            }
        }

        public CompositionListResultControl CompositionListResultControl
        {
            get
            {
                if (_pnl_CompositionList_Result == null)
                {
                    return null;
                }
                return (CompositionListResultControl)_pnl_CompositionList_Result.Controls[0];
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Null-tolerant, so callers can pass fields for panels that were never created.
        /// </summary>
        private void SetPanelVisible(Panel panel, bool visible)
        {
            if (panel != null)
            {
                panel.Visible = visible;
            }
        }

        /// <summary>
        /// A panel that does not exist yet counts as hidden.
        /// </summary>
        private bool IsPanelVisible(Panel panel)
        {
            if (panel == null)
            {
                return false;
            }

            return panel.Visible;
        }

        #endregion



    }

}
