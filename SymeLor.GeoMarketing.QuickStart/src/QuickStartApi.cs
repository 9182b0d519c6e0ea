/*
 * Gives callers an object whose methods each forward, with no work of their own, to a static
 * member of QuickStartManager. Because the targets are static, every QuickStartApi object reaches
 * the same manager members. The constructor hands the application to the manager before any of
 * these methods can be called on the object.
 */
using System.IO;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;

using SymeLor.GeoMarketing.Shared;
using Stream = System.IO.Stream;

namespace SymeLor.GeoMarketing.QuickStart {
    public class QuickStartApi {
        /// <summary>
        /// CreateInstance runs on every construction, so each new QuickStartApi passes its own app
        /// to the manager again.
        /// </summary>
        public QuickStartApi(RegioApplication app) {
            QuickStartManager.CreateInstance(app);					
        }

        public void CreateDefaultMap() {
            QuickStartManager.ExecTask_CreateDefaultMap();
        }

        /// <summary>
        /// The parameter object goes to the manager unchanged, with no null check here.
        /// </summary>
        public void CloseReports(QS_CloseReportsParams crParams) {
            QuickStartManager.CloseReports(crParams);
        }

        // The ribbon tools FileReplaceLayer, ReportCompositionList, ReportLocationRanking and
        // ReportGrowthOptions hand on to these, as CreateDefaultMap does.
        public void ExecTask_ReplaceProjectLayer() {
            QuickStartManager.ExecTask_ReplaceProjectLayer();
        }

        public void ExecTask_CompositionList() {
            QuickStartManager.ExecTask_CompositionList();
        }

        public void ExecTask_LocationRanking() {
            QuickStartManager.ExecTask_LocationRanking();
        }

        public void ExecTask_CalcGrowthOptions() {
            QuickStartManager.ExecTask_CalcGrowthOptions();
        }

        // For the ribbon tool FileUpdateImport (update an imported location layer).
        public void ExecTask_UpdateLocations() {
            QuickStartManager.ExecTask_UpdateLocations();
        }
    }
}
