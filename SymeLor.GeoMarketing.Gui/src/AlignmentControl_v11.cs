/*
 * Holds one ContentAlignment for the label alignment combo box and reports it as display text.
 * Init and each change from the embedded TextAlignmentControl both pass through SetAlignment.
 * SetAlignment stores the value before it raises ItemSelected with the localized name, so a
 * handler that reads ContentAlignment already sees the new value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Drop-down part of the label alignment combo box: the three-by-three alignment grid. It keeps
  /// the chosen position of the label relative to its symbol and names it to the combo box
  /// through ItemSelected, on Init and on each click.
  /// </summary>
  internal class AlignmentControl_v11 : UserControl, IControlComboBoxBuddy
  {
    private TextAlignmentControl textAlignmentControl1;
    /// <summary>
    /// MiddleCenter until Init or a click in the grid sets another position.
    /// </summary>
    private ContentAlignment _ContentAlignment = ContentAlignment.MiddleCenter;

    public event ItemSelectedHandler ItemSelected;

    public AlignmentControl_v11()
    {
      this.textAlignmentControl1 = new TextAlignmentControl();
      this.textAlignmentControl1.Location = new Point(0, 0);
      this.textAlignmentControl1.Name = "textAlignmentControl1";
      this.Controls.Add(this.textAlignmentControl1);
      // The control takes the grid's size, so the drop-down is exactly as large as the grid.
      this.Size = this.textAlignmentControl1.Size;
      this.Name = "AlignmentControl_v11";

      // Clicks in the grid reach SetAlignment through this handler, which is the same path Init
      // takes.
      this.textAlignmentControl1.AlignmentChanged += new TextAlignmentControl.AlignmentChangedHandler(Handle_textAlignmentControl1_AlignmentChanged);
    }

    public UserControl UserControl
    {
      get { return this; }
    }

    public ContentAlignment ContentAlignment
    {
      get { return _ContentAlignment; }
    }

    /// <summary>
    /// This raises ItemSelected as well, so the combo box gets the text of the starting value
    /// before any click.
    /// </summary>
    public void Init( ContentAlignment contentAlignment )
    {
      SetAlignment( contentAlignment );
    }

    private void Handle_textAlignmentControl1_AlignmentChanged( ContentAlignment newValue )
    {
      SetAlignment( newValue );
    }

    private void SetAlignment( ContentAlignment contentAlignment )
    {
      _ContentAlignment = contentAlignment;
      // With no subscriber the value is only stored.
      if ( ItemSelected != null )
      {
        ItemSelected( GetText( contentAlignment ) );
      }
    }

    /// <summary>
    /// MiddleCenter has no case of its own: it and any value not matched below fall to the default,
    /// such as a combination of flags, and read as middle centre.
    /// </summary>
    private static string GetText( ContentAlignment contentAlignment )
    {
      switch ( contentAlignment )
      {
        case ContentAlignment.TopLeft:
          return GuiStrings.LabelAlignmentControl_Text_TopLeft;
        case ContentAlignment.TopCenter:
          return GuiStrings.LabelAlignmentControl_Text_TopCenter;
        case ContentAlignment.TopRight:
          return GuiStrings.LabelAlignmentControl_Text_TopRight;
        case ContentAlignment.MiddleLeft:
          return GuiStrings.LabelAlignmentControl_Text_MiddleLeft;
        case ContentAlignment.MiddleRight:
          return GuiStrings.LabelAlignmentControl_Text_MiddleRight;
        case ContentAlignment.BottomLeft:
          return GuiStrings.LabelAlignmentControl_Text_BottomLeft;
        case ContentAlignment.BottomCenter:
          return GuiStrings.LabelAlignmentControl_Text_BottomCenter;
        case ContentAlignment.BottomRight:
          return GuiStrings.LabelAlignmentControl_Text_BottomRight;
        default:
          return GuiStrings.LabelAlignmentControl_Text_MiddleCenter;
      }
    }
  }
}
