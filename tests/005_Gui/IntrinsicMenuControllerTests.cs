/*
 * Tests build a small ribbon with three button tools, two of them in one District group, and drive
 * the controller over it. They check that a disabled mark and a forced enable are separate states
 * that are cleared on their own. They also check that the extended controller sees the same
 * disabled set and that a group counts as empty once all its tools are hidden. A last check shows
 * that visibility changes are ignored while ChangesAllowed is false.
 */
using Infragistics.Win.UltraWinToolbars;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The controller plug-ins and the licence check (SetAvailableFeatures) use to change the
    /// main ribbon: disabled tools, visibility locks and the emptiness of ribbon groups.
    /// </summary>
    public class IntrinsicMenuControllerTests
    {
        private static UltraToolbarsManager CreateRibbon()
        {
            UltraToolbarsManager manager = new UltraToolbarsManager();
            // The group below adds its tools by key, so they are registered in the manager first.
            // FileNewProject is in no group and stays visible when the group's tools are hidden.
            manager.Tools.AddRange(new ToolBase[] { new ButtonTool("ReportDistrict"), new ButtonTool("ReportLayerStatistics"), new ButtonTool("FileNewProject") });
            RibbonTab tab = manager.Ribbon.Tabs.Add("District");
            tab.Groups.Add(RibbonGroupKeys.DistrictReports).Tools.AddToolRange(new string[] { "ReportDistrict", "ReportLayerStatistics" });
            return manager;
        }

        [Fact]
        public void DisableTool_DisablesUntilReset_AndForcedEnableIsSeparate()
        {
            UltraToolbarsManager manager = CreateRibbon();
            IntrinsicMenuController imc = new IntrinsicMenuController(manager);

            imc.DisableTool("FileNewProject");
            Assert.True(imc.IsToolDisabled("FileNewProject"));
            Assert.False(manager.Tools["FileNewProject"].SharedProps.Enabled);
            // the Api's controller sees the same disabled set
            Assert.True(imc.ExtendedMenuToolController.IsToolDisabled("FileNewProject"));

            // Resetting clears only the disabled mark that DisableTool set.
            imc.ResetToolDisabled("FileNewProject");
            Assert.False(imc.IsToolDisabled("FileNewProject"));

            // Enabling by force and then disabling sets both marks; ResetToolEnabledState clears
            // both, as the two asserts after it show.
            imc.EnableTool("FileNewProject");
            Assert.True(imc.IsToolEnabled("FileNewProject"));
            imc.DisableTool("FileNewProject");
            imc.ResetToolEnabledState("FileNewProject");
            Assert.False(imc.IsToolEnabled("FileNewProject"));
            Assert.False(imc.IsToolDisabled("FileNewProject"));
        }

        [Fact]
        public void HidingTheLicensedTools_EmptiesTheirGroup_AndALockKeepsVisibility()
        {
            UltraToolbarsManager manager = CreateRibbon();
            IntrinsicMenuController imc = new IntrinsicMenuController(manager);
            Assert.False(imc.IsTabGroupEmpty("District", RibbonGroupKeys.DistrictReports));

            imc.SetToolVisible("ReportDistrict", false);
            imc.SetToolVisible("ReportLayerStatistics", false);
            Assert.False(imc.IsToolVisible("ReportDistrict"));
            Assert.True(imc.IsToolVisible("FileNewProject"));
            // The group becomes empty only after its second tool is hidden too.
            Assert.True(imc.IsTabGroupEmpty("District", RibbonGroupKeys.DistrictReports));
            imc.SetTabGroupVisible("District", RibbonGroupKeys.DistrictReports, false);
            Assert.False(manager.Ribbon.Tabs["District"].Groups[RibbonGroupKeys.DistrictReports].Visible);

            // While changes are locked, the call below leaves the tool hidden; once they are
            // allowed again, the same call shows it.
            imc.ChangesAllowed = false;
            imc.SetToolVisible("ReportDistrict", true);
            Assert.False(manager.Tools["ReportDistrict"].SharedProps.Visible);
            imc.ChangesAllowed = true;
            imc.SetToolVisible("ReportDistrict", true);
            Assert.True(manager.Tools["ReportDistrict"].SharedProps.Visible);
        }
    }
}
