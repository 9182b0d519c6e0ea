using System.Reflection;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart {
    /// <summary>
    /// Holds the application the quick-start module works on and runs the tasks and reports that
    /// the quick-start controls (SelectTaskControl, SelectReportControl) and QuickStartApi offer.
    /// CreateInstance must run before any other member.
    /// </summary>
    internal partial class QuickStartManager {
        private static QuickStartManager _instance = null;
        private RegioApplication _regioApplication;

        /// <summary>
        /// The quick-start strings (QuickStartStrings.resx).
        /// </summary>
        public static StringTable StringTable = new StringTable("SymeLor.GeoMarketing.QuickStart.QuickStartStrings", Assembly.GetExecutingAssembly());

        private QuickStartManager(RegioApplication app) {
            _regioApplication = app;
        }

        public static void CreateInstance(RegioApplication app) {
            _instance = new QuickStartManager(app);
        }

        public static RegioApplication RegioApplication {
            get { return _instance._regioApplication; }
        }

        #region tasks

        public static void ExecTask_CreateDefaultMap() {
            GuiComponentAccessor.Instance.CreateDefaultMap();
        }

        public static void ExecTask_ShowPresentationWizard() {
            GuiComponentAccessor.Instance.ShowPresentationWizard();
        }

        /// <summary>
        /// The district wizard belongs to the district plug-in, which offers it as its tool
        /// "DistrictGenerateWizard"; the click is handed on as the toolbar hands on plug-in tools.
        /// </summary>
        public static void ExecTask_ShowDistrictWizard() {
            GuiManager.Instance.OnCustomToolClick("DistrictGenerateWizard");
        }

        public static void ExecTask_ReplaceProjectLayer() {
            frmTaskReplaceProjectLayer frm = new frmTaskReplaceProjectLayer();
            frm.StartPosition = FormStartPosition.CenterParent;
            frm.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
            frm.Dispose();
        }

        #endregion

        #region reports

        public static void ExecTask_CalcGrowthOptions() {
            TaskCalcGrowthOptions.Task.Start();
        }

        public static void ExecTask_LocationRanking() {
            TaskLocationRanking.Task.Start();
        }

        public static void ExecTask_CompositionList() {
            TaskCompositionList.Task.Start();
        }

        public static void ExecTask_CompareDistricts() {
            TaskCompareDistricts.Task.Start();
        }

        public static void ExecTask_LayerStatistics() {
            GuiComponentAccessor.Instance.ToolClick("ReportLayerStatistics");
        }

        public static void ExecTask_DistrictReport() {
            GuiComponentAccessor.Instance.ToolClick("ReportDistrict");
        }

        /// <summary>
        /// Closes the open report presenters of all report tasks; sets Cancel when one of them
        /// stays open.
        /// </summary>
        public static void CloseReports(QS_CloseReportsParams crParams) {
            bool closed = TaskCalcGrowthOptions.Task.CloseReportPresenter();
            closed = TaskLocationRanking.Task.CloseReportPresenter() && closed;
            closed = TaskCompositionList.Task.CloseReportPresenter() && closed;
            closed = TaskCompareDistricts.Task.CloseReportPresenter() && closed;
            if (!closed)
                crParams.Cancel = true;
        }

        #endregion
    }
}
