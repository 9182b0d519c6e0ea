using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.QuickStart
{
    /// <summary>
    /// Dialog that shows at the given default location the first time and where the user left it
    /// every later time.
    /// </summary>
    public class LastLocationForm : DefaultModalFormBase
    {
        private bool _hasLastLocation;
        private Point _lastLocation;

        public virtual DialogResult ShowAtLastLocation(IWin32Window owner, Point defaultLocation)
        {
            StartPosition = FormStartPosition.Manual;
            Point location = _hasLastLocation ? _lastLocation : defaultLocation;
            // kept whole on the working area of the screen it is placed on
            Rectangle area = Screen.GetWorkingArea(location);
            Location = new Point(Math.Max(area.Left, Math.Min(location.X, area.Right - Width)), Math.Max(area.Top, Math.Min(location.Y, area.Bottom - Height)));
            DialogResult result = ShowDialog(owner);
            _lastLocation = Location;
            _hasLastLocation = true;
            return result;
        }
    }
}
