/*
 * Hosts the circle-creation wizard: it registers four named steps, gives each the same
 * CreateCircleHandler built for the project, and settles that handler when the dialog closes. The
 * designer sets "CirclesStart" as the first step. The steps record the user's choices in the
 * shared handler and run it. Closing with OK commits, closing with Cancel rolls back, and Abort
 * runs after either.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Gui.Properties;

namespace SymeLor.GeoMarketing.Gui.Wizard
{

    internal partial class CircleWizard : BaseWizard
    {
        private Project _Project = null;
        private SymeLor.GeoMarketing.Gui.Wizard.CreateCircleHandler _CreateCirclesHandler;
     


        /// <summary>
        /// A null project is rejected before any controls or the handler exist, so every later
        /// member can rely on _Project and _CreateCirclesHandler being set.
        /// </summary>
        public CircleWizard(Project project)
        {
            if (project == null)
            {
                throw new RegioApplicationException(ExceptionReason.ProjectMissing);
            }
            _Project = project;
            InitializeComponent();
            _CreateCirclesHandler = new SymeLor.GeoMarketing.Gui.Wizard.CreateCircleHandler(project, GuiManager.Instance, this);
            Closed += new EventHandler(Wizard_Closed);
            _HelpTopic = "kreise_erzeugen.htm";            
        }

        
        /// <summary>
        /// Any DialogResult other than OK or Cancel skips both Commit and Rollback, but Abort is
        /// still called.
        /// </summary>
        private void Wizard_Closed(object sender, EventArgs e)
        {
            if (DialogResult == DialogResult.Cancel)
            {
                _CreateCirclesHandler.Rollback();
            }
            else if (DialogResult == DialogResult.OK)
            {
                _CreateCirclesHandler.Commit();
            }

            _CreateCirclesHandler.Abort();
        }


                
        private void ZonesWizard_LoadSteps(object sender, EventArgs e)
        {
            try
            {
                // Each step is added by its string key and then fetched back by that key to
                // receive the shared handler, so the keys here must match FirstStepName and every
                // NextStep and PreviousStep value.
                Steps.Add("CirclesStart", new CirclesStart());
                ((CirclesStart)GetStep("CirclesStart")).CreateCircleHandler = _CreateCirclesHandler;

                // Setting NextStep here links the radius step to the import step by key, as
                // CirclesImportData's own designer values expect.
                Steps.Add("ChooseCircleRadius", new CirclesChooseRadius());
                ((CirclesChooseRadius)GetStep("ChooseCircleRadius")).CreateCircleHandler = _CreateCirclesHandler;
                ((CirclesChooseRadius)GetStep("ChooseCircleRadius")).NextStep = "CirclesImportData";
                
                Steps.Add("CirclesImportData", new CirclesImportData());
                ((CirclesImportData)GetStep("CirclesImportData")).CreateCircleHandler = _CreateCirclesHandler;

                Steps.Add("CreateCirclesFinished", new CreateCirclesFinished());
                ((CreateCirclesFinished)GetStep("CreateCirclesFinished")).CreateCircleHandler = _CreateCirclesHandler;
                ((CreateCirclesFinished)GetStep("CreateCirclesFinished")).PreviousStep = "CirclesImportData";
            }
            catch (Exception ex)
            {
                // If adding a step throws, the steps after it are never registered.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }
    }
}
