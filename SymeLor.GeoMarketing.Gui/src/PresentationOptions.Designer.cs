using System;
using SymeLor.GeoMarketing.Api;
namespace SymeLor.GeoMarketing.Gui
{
    partial class PresentationOptions
    {
        public event EventHandler LoadRangesClicked;
        public event EventHandler SaveRangesClicked;
        public event EventHandler ColorGradientClicked;
        public event EventHandler SymbolRampClicked;
        public event EventHandler PenRampClicked;
        public event DistModeEventHandler DistributionChanged;
        public event ValueEventHandler ClassCountChanged;
        public event BoundsEventHandler RangeBoundsModeChanged;

        public delegate void DistModeEventHandler(RangeCalcMode rcm);
        public delegate void ValueEventHandler(int pos);
        public delegate void BoundsEventHandler(RangeBoundsMode rbm);

        internal void SetMaxClasses(int selectedMapPresentation)
        {
            this.cbRanges.ValueList.ValueListItems.Clear();
            for (int i = 1; i <= selectedMapPresentation; i++)
            {
                cbRanges.ValueList.ValueListItems.Add(i.ToString());
            }
        }
    }
}
