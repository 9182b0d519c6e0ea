/*
 * A user control offering an eight-bit and a 24-bit radio button, with 24-bit checked by default;
 * UseEightBit reads and sets that one choice.
 */
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  internal partial class BmpOptions : UserControl
  {
    #region UseEightBit
    public bool UseEightBit
    {
      get
      {
        return this.rbEightBit.Checked;
      }
      set
      {
        if (value == true)
        {
          this.rbEightBit.Checked = true;
        }
        else
        {
          this.rb24Bit.Checked = true;
        }
      }
    }
    #endregion



    #region Init
    public BmpOptions()
      : base()
    {
      InitializeComponent();
    }
    #endregion
  }
}
