/*
 * Shows the handler's settings and, when the step is validated, builds the territories. Generate
 * creates a district layer on the base layer or on its loaded distance graph, sets the owner name
 * pattern and an optional objective column, runs the first-level generation through Run and names
 * the owners; with CreateSecondLevel it repeats this on the base layer's owner layer using the
 * second-level settings. GenerateByAction picks the generation call from DistrictWizardAction. A
 * TransactionCancelledException or any other error cancels finishing, and the progress display is
 * on only while Generate runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Interfaces.District;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.DistrictApi.DistrictWizard
{
    /// <summary>
    /// Last step of the district wizard: shows the settings chosen and, when the wizard is
    /// finished, makes the territories the way the handler names, then the second level and the
    /// owner names.
    /// </summary>
    internal class Execute : BaseExteriorStep
    {
        private DistrictHandler _DistrictHandler;
        private TextBox tbSettings = new TextBox();

        public Execute(DistrictHandler districtHandler)
        {
            _DistrictHandler = districtHandler;
            StepTitle = DistrictManager.StringTable.Get("ExecuteStepTitle");
            StepDescription = DistrictManager.StringTable.Get("ExecuteStepDescription");
            tbSettings.Multiline = true;
            tbSettings.ReadOnly = true;
            tbSettings.ScrollBars = ScrollBars.Vertical;
            tbSettings.SetBounds(180, 60, 300, 220);
            Controls.Add(tbSettings);
            ShowStep += new ShowStepEventHandler(Execute_ShowStep);
            ValidateStep += new CancelEventHandler(Execute_ValidateStep);
        }

        private void Execute_ShowStep(object sender, ShowStepEventArgs e)
        {
            try
            {
                tbSettings.Text = _DistrictHandler.GetSettingText();
            }
            catch (Exception ex)
            {
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
        }

        private void Execute_ValidateStep(object sender, CancelEventArgs e)
        {
            // Enabled before the try so that the finally block pairs it with DisableProgress
            // whether Generate succeeds, is cancelled or fails.
            Wizard.EnableProgress();
            try
            {
                Generate();
            }
            catch (TransactionCancelledException)
            {
                // A cancelled transaction only keeps the wizard open; unlike other errors, nothing
                // is reported.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                GuiComponentAccessor.HandleUnexpectedException(this, ex);
            }
            finally
            {
                Wizard.DisableProgress();
            }
        }

        private void Generate()
        {
            IDistrictFacade facade = DistrictManager.Instance.RegioApplication.InternalApplication.DistrictFacade;
            Layer baseLayer = _DistrictHandler.BaseLayer;
            // With UseGraph the territories are built over the base layer's distance graph,
            // otherwise over the layer itself.
            IDistrictLayer districtLayer = _DistrictHandler.UseGraph
                ? facade.CreateDistrictLayer(facade.LoadDistanceGraph(baseLayer.InternalLayer))
                : facade.CreateDistrictLayer(baseLayer.InternalLayer);
            districtLayer.OwnerNamePattern = _DistrictHandler.OwnerPatternString;
            // An objective is added only when a column is chosen, with weight 1, after its key is
            // turned into a backend column key.
            if (_DistrictHandler.OptimizeColumn != null)
                districtLayer.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(_DistrictHandler.OptimizeColumn.Key), 1);

            // The generation runs inside Run so that the wizard's Cancel can end it.
            Run(districtLayer, delegate { GenerateByAction(districtLayer); });
            // Naming follows Run, so it works on the assignment the generation kept.
            NameOwners(districtLayer, _DistrictHandler.NamingLayer, _DistrictHandler.NamingColumn);

            if (_DistrictHandler.CreateSecondLevel)
            {
                // CreateSecondLevel needs the base layer to have an OwnerLayer, since it is used
                // here without a check.
                Layer ownerLayer = baseLayer.OwnerLayer;
                IDistrictLayer secondLevel = facade.CreateDistrictLayer(ownerLayer.InternalLayer);
                secondLevel.OwnerNamePattern = _DistrictHandler.SecondLevelRegionPatternString;
                if (_DistrictHandler.SecondLevelOptimizeColumn != null)
                    secondLevel.AddObjectiveColumn(DistrictTools.ToBackendColumnKey(_DistrictHandler.SecondLevelOptimizeColumn.Key), 1);
                // The second level is always made as a given number of new territories, whatever
                // the first level's action was.
                Run(secondLevel, delegate { secondLevel.Generate(_DistrictHandler.SecondLevelRegionCount, false, DistrictManager.GenerateTimeout); });
                NameOwners(secondLevel, _DistrictHandler.SecondLevelNamingLayer, _DistrictHandler.SecondLevelNamingColumn);
            }
        }

        /// <summary>
        /// Generates the first level's owners as the wizard's action asks.
        /// </summary>
        private void GenerateByAction(IDistrictLayer districtLayer)
        {
            switch (_DistrictHandler.DistrictWizardAction)
            {
                case DistrictWizardAction.GenerateNew:
                    districtLayer.Generate(_DistrictHandler.RegionCount, false, DistrictManager.GenerateTimeout);
                    break;
                case DistrictWizardAction.GenerateLocation:
                    {
                        Layer locations = _DistrictHandler.LocationLayer;
                        // Each location object becomes one seed with its centroid, a weight and
                        // its ID text as owner name. Example: 3 locations and no weight column
                        // give weights 1, 1, 1 and a request for 3 territories.
                        Point[] points = new Point[locations.ObjectCount];
                        double[] weights = new double[points.Length];
                        string[] names = new string[points.Length];
                        for (int i = 0; i < points.Length; i++)
                        {
                            points[i] = locations.GetObjectCentroid(i);
                            weights[i] = _DistrictHandler.PointLayerWeightColumn == null ? 1.0 : Convert.ToDouble(locations.GetValue(i, _DistrictHandler.PointLayerWeightColumn.Index));
                            names[i] = locations.GetFormattedValue(i, locations.IdColumn.Index);
                        }
                        districtLayer.Generate(points.Length, points, weights, names, false, DistrictManager.GenerateTimeout);
                        break;
                    }
                case DistrictWizardAction.GenerateCustomer:
                    {
                        Layer customers = _DistrictHandler.CustomerLayer;
                        int matchColumn = DistrictTools.ToBackendColumnKey(_DistrictHandler.CustomerLayerMatchColumn.Key);
                        Layer locations = _DistrictHandler.LocationLayer;
                        // A null LocationLayer selects the customers-only overload; the seeding
                        // loop below runs only when locations exist.
                        if (locations == null)
                        {
                            districtLayer.GenerateFromPoints(customers.InternalLayer, matchColumn);
                            break;
                        }
                        // The locations seed the territories named by their match values.
                        Point[] points = new Point[locations.ObjectCount];
                        string[] names = new string[points.Length];
                        for (int i = 0; i < points.Length; i++)
                        {
                            points[i] = locations.GetObjectCentroid(i);
                            names[i] = locations.GetFormattedValue(i, _DistrictHandler.LocationLayerMatchColumn.Index);
                        }
                        districtLayer.GenerateFromPoints(customers.InternalLayer, matchColumn, points, names);
                        break;
                    }
            }
        }

        /// <summary>
        /// A generation optimizes until its owners meet their targets, which the owners of few
        /// objects may never do: it runs as an optimization does (its progress in the status bar)
        /// and ends once DistrictManager.GenerateTimeout passes without a better assignment, or
        /// sooner by the wizard's Cancel, keeping the best assignment found.
        /// </summary>
        private void Run(IDistrictLayer districtLayer, Action generate)
        {
            // Kept in a variable so the same delegate instance can be removed again.
            EventHandler end = delegate { districtLayer.EndOptimization(); };
            Wizard.CancelClicked += end;
            try
            {
                DistrictManager.Instance.RunOptimization(districtLayer, generate);
            }
            finally
            {
                // Unsubscribing in finally stops a later Cancel click from ending a finished
                // optimization and keeps handlers from piling up across the two Run calls, even
                // when RunOptimization throws.
                Wizard.CancelClicked -= end;
            }
        }

        /// <summary>
        /// Names the owners after the points of the naming layer that lie in them.
        /// </summary>
        private static void NameOwners(IDistrictLayer districtLayer, Layer namingLayer, Column namingColumn)
        {
            // Naming is skipped unless both a layer and a column are chosen, leaving the names the
            // generation gave.
            if (namingLayer == null || namingColumn == null)
                return;
            // One layer and one column key are passed as parallel single-item arrays.
            districtLayer.AutoNameOwners(new Interfaces.ILayer[] { namingLayer.InternalLayer }, new int[] { DistrictTools.ToBackendColumnKey(namingColumn.Key) });
        }
    }
}
