using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.RegioControls
{
    /// <summary>
    /// The layout control loads its cursors, menu images and strings when it is created, so a
    /// resource that its ResourceManager or Cursor(Type, name) cannot find stops every layout
    /// window (J31) from opening.
    /// </summary>
    public class LayoutResourcesTests
    {
        private static readonly Assembly RegioControls = Assembly.Load("SymeLor.GeoMarketing.RegioControls");

        [Fact]
        public void LayoutControlResources_LoadUnderTheNamesTheCodeAsks()
        {
            Type cursorsType = RegioControls.GetType("SymeLor.GeoMarketing.RegioControls.Cursor.Cursors", true);
            object cursors = Activator.CreateInstance(cursorsType, true);
            cursorsType.GetMethod("Load").Invoke(cursors, null);
            Assert.NotNull(cursorsType.GetField("AddMap").GetValue(cursors));
            Assert.NotNull(cursorsType.GetField("AddText").GetValue(cursors));
            cursorsType.GetMethod("Dispose").Invoke(cursors, null);

            ResourceManager images = new ResourceManager("SymeLor.GeoMarketing.RegioControls.Properties.Resources", RegioControls);
            Assert.IsAssignableFrom<Bitmap>(images.GetObject("EditCut"));

            ResourceManager strings = new ResourceManager("SymeLor.GeoMarketing.RegioControls.RcStrings", RegioControls);
            Assert.Contains("{0}", strings.GetString("TooltipAggregatedValues"));
        }
    }
}
