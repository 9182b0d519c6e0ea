/*
 * Lets a WinForms form swap between a caller-supplied parameters panel and up to nine other
 * full-size panels, each holding one GUI control, that are created on demand. CreatePanel builds a
 * panel the first time its type is requested, copying the parameters panel's size and location so
 * it overlays that panel exactly, and adds it to the parent form. SetPanelVisible then hides every
 * panel and shows the requested one, so at most one managed panel is visible at a time. The typed
 * properties return the single child control of each panel, or null before that panel exists.
 * DisposeAll releases the created panels and their controls once.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Gui;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Panels are kept in one field per PanelType rather than in a collection, so adding a new type
    /// means adding a field, a CreatePanel case, a SetPanelVisible case, an IsPanelVisible case, a
    /// line in setAllPanelsVisible, an accessor property and a block in DisposeAll.
    /// </summary>
    internal class PanelManager
    {
        /// <summary>
        /// Parameters is the only value backed by an existing panel; every other value has a lazily
        /// created panel. Both ReplaceProjectLayer values map to the _pnl_UpdateProjectLayer
        /// fields.
        /// </summary>
        public enum PanelType { Parameters, Import_Progress, Import_Result, Import_CreatingMap, Import_ErrorFixing, ReplaceProjectLayer_Progress, ReplaceProjectLayer_Result, LocationRanking_Progress, CompositionList_Progress, CompositionList_Result }

        /// <summary>
        /// Form that receives each created panel in its Controls collection; it is supplied by the
        /// caller and never replaced.
        /// </summary>
        private Form _parentForm;
        /// <summary>
        /// Supplied by the caller and used as the size and location template for every created
        /// panel. DisposeAll does not dispose it, so the caller keeps ownership.
        /// </summary>
        private Panel _pnlParameters;
        /// <summary>
        /// This and the following panel fields stay null until CreatePanel is called for the
        /// matching PanelType. Every null check in this class uses that to mean the panel has not
        /// been created.
        /// </summary>
        private Panel _pnl_Import_Progress;
        private Panel _pnl_Import_Result;
        private Panel _pnl_Import_CreatingMap;
        private Panel _pnl_Import_ErrorFixing;
        private Panel _pnl_UpdateProjectLayer_Progress;
        private Panel _pnl_UpdateProjectLayer_Result;
        private Panel _pnl_LocationRanking_Progress;
        private Panel _pnl_CompositionList_Progress;
        private Panel _pnl_CompositionList_Result;

        /// <summary>
        /// Set at the end of DisposeAll so that a second call does nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// No panels are created here; each one appears only when CreatePanel is called for its
        /// type.
        /// </summary>
        public PanelManager(Form parentForm, Panel panelParameters)
        {
            _parentForm = parentForm;
            _pnlParameters = panelParameters;
        }


        /// <summary>
        /// For each created panel, disposes the hosted control (fetched through its accessor
        /// property, so as Controls[0]) and then the panel itself. Panels never created are
        /// skipped, and the parameters panel is left alone.
        /// </summary>
        public void DisposeAll()
        {
            if (!_disposed)
            {
                // The non-null panel check comes first because the accessor property returns null
                // for a missing panel, and calling Dispose on that would throw.
                if (_pnl_Import_Progress != null)
                {
                    this.ImportProgressControl.Dispose();
                    _pnl_Import_Progress.Dispose();
                }
                if (_pnl_Import_Result != null)
                {
                    this.ResultDisplayControl.Dispose();
                    _pnl_Import_Result.Dispose();
                }
                if (_pnl_Import_CreatingMap != null)
                {
                    this.CreateMapDisplayControl.Dispose();
                    _pnl_Import_CreatingMap.Dispose();
                }
                if (_pnl_Import_ErrorFixing != null)
                {
                    this.FixImportErrorsControl.Dispose();
                    _pnl_Import_ErrorFixing.Dispose();
                }


                if (_pnl_UpdateProjectLayer_Progress != null)
                {
                    this.UpdateProjectLayerProgressControl.Dispose();
                    _pnl_UpdateProjectLayer_Progress.Dispose();
                }
                if (_pnl_UpdateProjectLayer_Result != null)
                {
                    this.UpdateProjectLayerResultControl.Dispose();
                    _pnl_UpdateProjectLayer_Result.Dispose();
                }

                if (_pnl_LocationRanking_Progress != null)
                {
                    this.LocationRankingProgressControl.Dispose();
                    _pnl_LocationRanking_Progress.Dispose();
                }

                if (_pnl_CompositionList_Progress != null)
                {
                    this.CompositionListProgressControl.Dispose();
                    _pnl_CompositionList_Progress.Dispose();
                }
                if (_pnl_CompositionList_Result != null)
                {
                    this.CompositionListResultControl.Dispose();
                    _pnl_CompositionList_Result.Dispose();
                }
                // The panel fields are not cleared here, so the flag is what stops a repeated call
                // from disposing the same objects again.
                _disposed = true;
            }
        }

        /// <summary>
        /// Idempotent per type: a second call for a panel that already exists changes nothing. The
        /// existing panel is not resized to match a parameters panel that has moved or grown since.
        /// Values not listed in the switch fall through without effect.
        /// </summary>
        public void CreatePanel(PanelType panelType)
        {
            // Parameters is refused because that panel comes from the constructor and has no field
            // to create into.
            if (panelType == PanelType.Parameters)
                throw new Exception("Parameter Panel not valid for dynamic creation");

            switch (panelType)
            {
                case PanelType.Import_Progress:
                    // The null check makes creation happen once; the same Panel and child control
                    // are reused on every later call.
                    if (_pnl_Import_Progress == null)
                    {
                        this._pnl_Import_Progress = new Panel();
                        // Size and Location are copied once, at creation, from the parameters
                        // panel, so the new panel covers the same rectangle. For example, a
                        // 600x400 parameters panel at (12, 40) yields a 600x400 panel at (12, 40).
                        this._pnl_Import_Progress.Size = _pnlParameters.Size;
                        this._pnl_Import_Progress.Location = _pnlParameters.Location;

                        // The panel is added to the form before its child control is added. Newly
                        // created panels are visible by default, so callers normally follow
                        // creation with SetPanelVisible.
                        this._parentForm.Controls.Add(this._pnl_Import_Progress);
                        // The hosted control is the panel's only child, which is what the accessor
                        // property's Controls[0] cast depends on. Adding any other control to the
                        // panel first would break that cast.
                        ImportProgress em_progress = new ImportProgress();
                        // Fill docking makes the control track the panel's full size.
                        em_progress.Dock = DockStyle.Fill;
                        this._pnl_Import_Progress.Controls.Add(em_progress);
                    }
                    break;

                case PanelType.Import_Result:
                    if (_pnl_Import_Result == null)
                    {
                        this._pnl_Import_Result = new Panel();
                        this._pnl_Import_Result.Size = _pnlParameters.Size;
                        this._pnl_Import_Result.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_Import_Result);
                        ResultDisplayControl rd = new ResultDisplayControl();
                        rd.Dock = DockStyle.Fill;
                        this._pnl_Import_Result.Controls.Add(rd);
                    }
                    break;

                case PanelType.Import_CreatingMap:
                    if (_pnl_Import_CreatingMap == null)
                    {
                        this._pnl_Import_CreatingMap = new Panel();
                        this._pnl_Import_CreatingMap.Size = _pnlParameters.Size;
                        this._pnl_Import_CreatingMap.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_Import_CreatingMap);
                        CreateMapDisplayControl cm = new CreateMapDisplayControl();
                        cm.Dock = DockStyle.Fill;
                        this._pnl_Import_CreatingMap.Controls.Add(cm);
                    }
                    break;

                case PanelType.Import_ErrorFixing:
                    if (_pnl_Import_ErrorFixing == null)
                    {
                        this._pnl_Import_ErrorFixing = new Panel();
                        this._pnl_Import_ErrorFixing.Size = _pnlParameters.Size;
                        this._pnl_Import_ErrorFixing.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_Import_ErrorFixing);
                        FixErrorsControl fe = new FixErrorsControl();
                        fe.Dock = DockStyle.Fill;
                        this._pnl_Import_ErrorFixing.Controls.Add(fe);
                    }
                    break;

                // The ReplaceProjectLayer enum value fills the _pnl_UpdateProjectLayer_Progress
                // field; the enum and field names differ but refer to the same panel.
                case PanelType.ReplaceProjectLayer_Progress:
                    if (_pnl_UpdateProjectLayer_Progress == null)
                    {
                        this._pnl_UpdateProjectLayer_Progress = new Panel();
                        this._pnl_UpdateProjectLayer_Progress.Size = _pnlParameters.Size;
                        this._pnl_UpdateProjectLayer_Progress.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_UpdateProjectLayer_Progress);
                        ReplaceLayerProgressControl ls_progress = new ReplaceLayerProgressControl();
                        ls_progress.Dock = DockStyle.Fill;
                        this._pnl_UpdateProjectLayer_Progress.Controls.Add(ls_progress);
                    }
                    break;


                // As with the progress case, ReplaceProjectLayer_Result is stored in the
                // _pnl_UpdateProjectLayer_Result field.
                case PanelType.ReplaceProjectLayer_Result:
                    if (_pnl_UpdateProjectLayer_Result == null)
                    {
                        this._pnl_UpdateProjectLayer_Result = new Panel();
                        this._pnl_UpdateProjectLayer_Result.Size = _pnlParameters.Size;
                        this._pnl_UpdateProjectLayer_Result.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_UpdateProjectLayer_Result);
                        ReplaceLayerResultControl lb_result = new ReplaceLayerResultControl();
                        lb_result.Dock = DockStyle.Fill;
                        this._pnl_UpdateProjectLayer_Result.Controls.Add(lb_result);
                    }
                    break;


                case PanelType.LocationRanking_Progress:
                    if (_pnl_LocationRanking_Progress == null)
                    {
                        this._pnl_LocationRanking_Progress = new Panel();
                        this._pnl_LocationRanking_Progress.Size = _pnlParameters.Size;
                        this._pnl_LocationRanking_Progress.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_LocationRanking_Progress);
                        LocationRankingProgressControl lr = new LocationRankingProgressControl();
                        lr.Dock = DockStyle.Fill;
                        this._pnl_LocationRanking_Progress.Controls.Add(lr);
                    }
                    break;


                case PanelType.CompositionList_Progress:
                    if (_pnl_CompositionList_Progress == null)
                    {
                        this._pnl_CompositionList_Progress = new Panel();
                        this._pnl_CompositionList_Progress.Size = _pnlParameters.Size;
                        this._pnl_CompositionList_Progress.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_CompositionList_Progress);
                        CompositionListProgressControl cpl = new CompositionListProgressControl();
                        cpl.Dock = DockStyle.Fill;
                        this._pnl_CompositionList_Progress.Controls.Add(cpl);
                    }
                    break;


                case PanelType.CompositionList_Result:
                    if (_pnl_CompositionList_Result == null)
                    {
                        this._pnl_CompositionList_Result = new Panel();
                        this._pnl_CompositionList_Result.Size = _pnlParameters.Size;
                        this._pnl_CompositionList_Result.Location = _pnlParameters.Location;

                        this._parentForm.Controls.Add(this._pnl_CompositionList_Result);
                        CompositionListResultControl cpl = new CompositionListResultControl();
                        cpl.Dock = DockStyle.Fill;
                        this._pnl_CompositionList_Result.Controls.Add(cpl);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every case first hides all panels, including the parameters panel, and then shows the
        /// requested one. If the requested panel has not been created, the show step is skipped for
        /// the null field and every panel ends up hidden.
        /// </summary>
        public void SetPanelVisible(PanelType panelType)
        {
            switch (panelType)
            {
                case PanelType.Parameters:
                    // Hiding everything before showing one panel keeps at most one managed panel
                    // visible, since all of them occupy the same rectangle.
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnlParameters, true);
                    break;

                case PanelType.Import_Progress:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_Import_Progress, true);
                    break;

                case PanelType.Import_Result:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_Import_Result, true);
                    break;

                case PanelType.Import_CreatingMap:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_Import_CreatingMap, true);
                    break;

                case PanelType.Import_ErrorFixing:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_Import_ErrorFixing, true);
                    break;

                case PanelType.ReplaceProjectLayer_Progress:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_UpdateProjectLayer_Progress, true);
                    break;


                case PanelType.ReplaceProjectLayer_Result:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_UpdateProjectLayer_Result, true);
                    break;


                case PanelType.LocationRanking_Progress:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_LocationRanking_Progress, true);
                    break;


                case PanelType.CompositionList_Progress:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_CompositionList_Progress, true);
                    break;


                case PanelType.CompositionList_Result:
                    setAllPanelsVisible(false);
                    setPanelVisible(this._pnl_CompositionList_Result, true);
                    break;

                
            }
            // Processes pending window messages so the visibility change is painted before this
            // method returns. This also means other queued UI events, such as clicks, can run
            // during this call.
            Application.DoEvents();
        }

        /// <summary>
        /// Applies the same visibility to all ten panels; null, uncreated panels are skipped by
        /// setPanelVisible. Only SetPanelVisible calls it, and only with false.
        /// </summary>
        private void setAllPanelsVisible(bool visible)
        {
            setPanelVisible(this._pnl_Import_Result, visible);
            setPanelVisible(this._pnl_Import_Progress, visible);
            setPanelVisible(this._pnl_Import_CreatingMap, visible);
            setPanelVisible(this._pnl_Import_ErrorFixing, visible);

            setPanelVisible(this._pnl_UpdateProjectLayer_Progress, visible);
            setPanelVisible(this._pnl_UpdateProjectLayer_Result, visible);


            setPanelVisible(this._pnl_LocationRanking_Progress, visible);

            // The parameters panel is included here, so showing any other panel hides it.
            setPanelVisible(this._pnlParameters, visible);

            setPanelVisible(this._pnl_CompositionList_Progress, visible);
            setPanelVisible(this._pnl_CompositionList_Result, visible);
        }

        /// <summary>
        /// Returns false for a panel that has not been created. For a created panel it returns
        /// Control.Visible, which in WinForms is also false when the parent form is not shown.
        /// </summary>
        public bool IsPanelVisible(PanelType panelType)
        {
            switch (panelType)
            {
                case PanelType.Parameters:
                    return isPanelVisible(this._pnlParameters);

                case PanelType.Import_Progress:
                    return isPanelVisible(this._pnl_Import_Progress);

                case PanelType.Import_Result:
                    return isPanelVisible(this._pnl_Import_Result);

                case PanelType.Import_CreatingMap:
                    return isPanelVisible(this._pnl_Import_CreatingMap);

                case PanelType.Import_ErrorFixing:
                    return isPanelVisible(this._pnl_Import_ErrorFixing);

                case PanelType.ReplaceProjectLayer_Progress:
                    return isPanelVisible(this._pnl_UpdateProjectLayer_Progress);


                case PanelType.ReplaceProjectLayer_Result:
                    return isPanelVisible(this._pnl_UpdateProjectLayer_Result);


                case PanelType.LocationRanking_Progress:
                    return isPanelVisible(this._pnl_LocationRanking_Progress);


                case PanelType.CompositionList_Progress:
                    return isPanelVisible(this._pnl_CompositionList_Progress);


                case PanelType.CompositionList_Result:
                    return isPanelVisible(this._pnl_CompositionList_Result);

                // Reached only for integer values outside the defined PanelType members.
                default:
                    return false;
            }      
        }

        /// <summary>
        /// Each accessor returns null until CreatePanel has built its panel. After that it returns
        /// the same control instance every time, so callers can hold on to it or update it between
        /// visibility switches.
        /// </summary>
        public ImportProgress ImportProgressControl
        {
            get
            {
                // This null return is what lets callers, and DisposeAll, check for an uncreated
                // panel without catching exceptions.
                if (_pnl_Import_Progress == null) return null;
                // Index 0 is the control CreatePanel added. The cast assumes that control is still
                // the first child of the panel.
                return (ImportProgress)_pnl_Import_Progress.Controls[0];
            }
        }

        public ResultDisplayControl ResultDisplayControl
        {
            get
            {
                if (_pnl_Import_Result == null) return null;
                return (ResultDisplayControl)_pnl_Import_Result.Controls[0];
            }
        }

        public CreateMapDisplayControl CreateMapDisplayControl
        {
            get
            {
                if (_pnl_Import_CreatingMap == null) return null;
                return (CreateMapDisplayControl)_pnl_Import_CreatingMap.Controls[0];
            }
        }

        public FixErrorsControl FixImportErrorsControl
        {
            get
            {
                if (_pnl_Import_ErrorFixing == null) return null;
                return (FixErrorsControl)_pnl_Import_ErrorFixing.Controls[0];
            }
        }


        public ReplaceLayerProgressControl UpdateProjectLayerProgressControl
        {
            get
            {
                if (_pnl_UpdateProjectLayer_Progress == null) return null;
                return (ReplaceLayerProgressControl)_pnl_UpdateProjectLayer_Progress.Controls[0];
            }
        }

        public ReplaceLayerResultControl UpdateProjectLayerResultControl
        {
            get
            {
                if (_pnl_UpdateProjectLayer_Result == null) return null;
                return (ReplaceLayerResultControl)_pnl_UpdateProjectLayer_Result.Controls[0];
            }
        }

        public LocationRankingProgressControl LocationRankingProgressControl
        {
            get
            {
                if (_pnl_LocationRanking_Progress == null) return null;
                return (LocationRankingProgressControl)_pnl_LocationRanking_Progress.Controls[0];
            }
        }


        public CompositionListProgressControl CompositionListProgressControl
        {
            get
            {
                if (_pnl_CompositionList_Progress == null) return null;
                return (CompositionListProgressControl)_pnl_CompositionList_Progress.Controls[0];
            }
        }

        public CompositionListResultControl CompositionListResultControl
        {
            get
            {
                if (_pnl_CompositionList_Result == null) return null;
                return (CompositionListResultControl)_pnl_CompositionList_Result.Controls[0];
            }
        }
        



        /// <summary>
        /// Null-tolerant setter: it is what lets setAllPanelsVisible and SetPanelVisible run no
        /// matter which panels exist yet.
        /// </summary>
        private void setPanelVisible(Panel panel, bool visible)
        {
            if (panel != null)
            {
                panel.Visible = visible;
            }
        }

        /// <summary>
        /// A missing panel is reported as not visible rather than causing an error.
        /// </summary>
        private bool isPanelVisible(Panel panel)
        {
            if (panel == null)
                return false;
            else
                return panel.Visible;
        }

    }
}
