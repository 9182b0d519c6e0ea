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
            Location = _hasLastLocation ? _lastLocation : defaultLocation;
            DialogResult result = ShowDialog(owner);
            _lastLocation = Location;
            _hasLastLocation = true;
            return result;
        }
    }
}
