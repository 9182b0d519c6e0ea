using System;
using SymeLor.GeoMarketing.Api;
using Xunit;
using ExtendedMenuToolController = SymeLor.GeoMarketing.Api.Gui.ExtendedMenuToolController;

namespace SymeLor.GeoMarketing.Tests.Api
{
#pragma warning disable 618 // the controller is kept for plug-ins written against the older API
    /// <summary>
    /// The click handler a plug-in sets for a tool on the controller that IntrinsicMenuController
    /// asks on each tool click (Raise_ToolClick).
    /// </summary>
    public class ExtendedMenuToolClickTests
    {
        [Fact]
        public void SetToolClickHandler_OnANewController_IsCalledOnClick()
        {
            ExtendedMenuToolController controller = new ExtendedMenuToolController();
            object[] seen = null;
            controller.SetToolClickHandler("Tool_Print", e => { seen = e.Args; e.Cancel = true; });

            object[] args = { 1 };
            Assert.True(controller.CallClickHandler("Tool_Print", args));
            Assert.Same(args, seen);
        }
    }
#pragma warning restore 618
}
