using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// A change on the layout asks the layout window for a repaint of its area when the change is
    /// committed, without a manual refresh.
    /// </summary>
    [Collection("Started program")]
    public class LayoutRepaintTests
    {
        private readonly StartedProgram _started;

        public LayoutRepaintTests(StartedProgram started)
        {
            _started = started;
        }

        [Fact]
        public void ResizedMap_RequestsARepaintOfItsArea()
        {
            _started.NewProject();
            LayoutControl lc = GuiComponentAccessor.Instance.ActivatedLayoutControl;
            Map map = (Map)lc.ActivePage.Element(0);
            List<RECTANGLE> requested = new List<RECTANGLE>();
            PageRefreshRequiredHandler record = (page, rects) => { if (page.Key.Equals(lc.ActivePage.Key)) requested.AddRange(rects); };
            _started.App.PageRefreshRequired += record;
            try
            {
                map.Rectangle = new RECTANGLE(500, 29200, 20500, 16000);
            }
            finally
            {
                _started.App.PageRefreshRequired -= record;
            }
            Assert.Contains(requested, r => r.Left <= 500 && r.Top >= 29200 && r.Right >= 20500 && r.Bottom <= 16000);
        }
    }
}
