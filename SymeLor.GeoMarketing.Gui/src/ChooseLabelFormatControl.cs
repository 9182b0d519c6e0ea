/*
 * Lets the user choose how labels on a map layer are placed and aligned, and hands the choice back
 * as a LabelDescription11 plus several layer-level label settings. Init must run first: it fills
 * the alignment-type list for the layer, seeds every setting from the label of the selected object
 * or else the first object, and sets the combo boxes. The advanced button opens a settings dialog
 * that edits the copied fields in place. Reading LabelDescription afterwards merges the initial
 * description with the current combo selections and those fields.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using System.Drawing;
namespace SymeLor.GeoMarketing.Gui
{
  [CLSCompliant(false)]
  internal class ChooseLabelFormatControl : UserControl
  {
    /// <summary>
    /// Indexes into cmbAlignmentType; they must match the order in which Init adds its items.
    /// </summary>
    private const int ALIGNMENTTYPE_INDEX_FREE           = 0;
    private const int ALIGNMENTTYPE_INDEX_FREE_WITH_LINE = 1;
    private const int ALIGNMENTTYPE_INDEX_SYMBOL_ALIGNED = 2;
    /// <summary>
    /// This index exists only when Init added the fourth item, which it does for line layers only.
    /// </summary>
    private const int ALIGNMENTTYPE_INDEX_LINE_ALIGNED   = 3;

    // column-alignment
    private const int COLUMN_ALIGNMENT_LEFT   = 0;
    private const int COLUMN_ALIGNMENT_RIGHT  = 1;
    private const int COLUMN_ALIGNMENT_CENTER = 2;

    private System.ComponentModel.IContainer components;
    private ControlComboBox ccmbAlignment;
    private System.Windows.Forms.Label lblAlignment;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ComboBox cmbColumnAlignment;
    private System.Windows.Forms.Label lblColumnAlignment;
    private System.Windows.Forms.ComboBox cmbAlignmentType;
    private System.Windows.Forms.Button btnAdvanced;

    private MapLayer _WorkLayer;
    /// <summary>
    /// Label read from the layer in Init; LabelDescription starts from it, so fields this control
    /// does not edit keep their values.
    /// </summary>
    private LabelDescription11 _InitialLabelDescription;
    private AlignmentControl_v11 _AlignmentControl;

    // values controlled by additional options dialog
    private bool _ConstantFontSize;
    /// <summary>
    /// These fields are seeded from the layer or the initial label in Init and overwritten by the
    /// advanced dialog.
    /// </summary>
    private Boolean _LabelOverlappingControlActive;
    private VisibilityRange _LabelVisibilityRange;
    private RgPen _ConnectionPen;
    private int _LabelDistance;
    private float _LabelAngle;
    private bool _LabelsOnTop;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChooseLabelFormatControl));
      this.lblAlignment = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.cmbColumnAlignment = new System.Windows.Forms.ComboBox();
      this.lblColumnAlignment = new System.Windows.Forms.Label();
      this.cmbAlignmentType = new System.Windows.Forms.ComboBox();
      this.btnAdvanced = new System.Windows.Forms.Button();
      this.ccmbAlignment = new SymeLor.GeoMarketing.Gui.ControlComboBox();
      this.SuspendLayout();
      // 
      // lblAlignment
      // 
      resources.ApplyResources(this.lblAlignment, "lblAlignment");
      this.lblAlignment.BackColor = System.Drawing.Color.Transparent;
      this.lblAlignment.Name = "lblAlignment";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.BackColor = System.Drawing.Color.Transparent;
      this.label4.Name = "label4";
      // 
      // cmbColumnAlignment
      // 
      this.cmbColumnAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbColumnAlignment.FormattingEnabled = true;
      this.cmbColumnAlignment.Items.AddRange(new object[] {
            resources.GetString("cmbColumnAlignment.Items"),
            resources.GetString("cmbColumnAlignment.Items1"),
            resources.GetString("cmbColumnAlignment.Items2")});
      resources.ApplyResources(this.cmbColumnAlignment, "cmbColumnAlignment");
      this.cmbColumnAlignment.Name = "cmbColumnAlignment";
      // 
      // lblColumnAlignment
      // 
      resources.ApplyResources(this.lblColumnAlignment, "lblColumnAlignment");
      this.lblColumnAlignment.BackColor = System.Drawing.Color.Transparent;
      this.lblColumnAlignment.Name = "lblColumnAlignment";
      // 
      // cmbAlignmentType
      // 
      this.cmbAlignmentType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAlignmentType.FormattingEnabled = true;
      this.cmbAlignmentType.Items.AddRange(new object[] {
            resources.GetString("cmbAlignmentType.Items"),
            resources.GetString("cmbAlignmentType.Items1"),
            resources.GetString("cmbAlignmentType.Items2")});
      resources.ApplyResources(this.cmbAlignmentType, "cmbAlignmentType");
      this.cmbAlignmentType.Name = "cmbAlignmentType";
      // 
      // btnAdvanced
      // 
      resources.ApplyResources(this.btnAdvanced, "btnAdvanced");
      this.btnAdvanced.Name = "btnAdvanced";
      this.btnAdvanced.UseVisualStyleBackColor = true;
      // 
      // ccmbAlignment
      // 
      this.ccmbAlignment.BackColor = System.Drawing.SystemColors.Control;
      this.ccmbAlignment.BuddyControl = null;
      resources.ApplyResources(this.ccmbAlignment, "ccmbAlignment");
      this.ccmbAlignment.Name = "ccmbAlignment";
      // 
      // ChooseLabelFormatControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.btnAdvanced);
      this.Controls.Add(this.ccmbAlignment);
      this.Controls.Add(this.lblAlignment);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.cmbColumnAlignment);
      this.Controls.Add(this.lblColumnAlignment);
      this.Controls.Add(this.cmbAlignmentType);
      this.Name = "ChooseLabelFormatControl";
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    public ChooseLabelFormatControl()
    {
      InitializeComponent();

      // The designer fills this list from resources; it is rebuilt from the string table in the
      // order left, right, center so the COLUMN_ALIGNMENT constants line up.
      cmbColumnAlignment.Items.Clear();
      cmbColumnAlignment.Items.Add(GuiManager.StringTable.Get("LabelControl_ColumnAlignment_Left"));
      cmbColumnAlignment.Items.Add(GuiManager.StringTable.Get("LabelControl_ColumnAlignment_Right"));
      cmbColumnAlignment.Items.Add(GuiManager.StringTable.Get("LabelControl_ColumnAlignment_Center"));

      _AlignmentControl = new AlignmentControl_v11();
      // The alignment picker is shown through the combo box as its BuddyControl; OuterAlignment
      // reads its result back from _AlignmentControl.
      ccmbAlignment.BuddyControl = _AlignmentControl;

      // Wired before Init, so the SetAlignmentType call in Init already updates which controls are
      // enabled.
      cmbAlignmentType.SelectedIndexChanged += new System.EventHandler(Handle_cmbAlignmentType_SelectedIndexChanged);
      btnAdvanced.Click += new System.EventHandler(Handle_btnAdvanced_Click);
    }

    /// <summary>
    /// Takes the initial description and overwrites position type, outer and inner alignment,
    /// connection pen and angle with the current choices. Visibility range, distance, overlap
    /// control, on-top and constant fonts are layer settings and are exposed by the separate
    /// properties below.
    /// </summary>
    public LabelDescription11 LabelDescription
    {
      get
      {
        LabelDescription11 labelDescription = _InitialLabelDescription;
        labelDescription.LabelPositionType = this.LabelPositionType;
        labelDescription.OuterAlignment = this.OuterAlignment;
        labelDescription.InnerAlignment = this.InnerAlignment;
        labelDescription.ConnectionLinePen = _ConnectionPen;
        labelDescription.Angle = _LabelAngle;
        return labelDescription;
      }
    }

    public VisibilityRange VisibilityRange { get { return _LabelVisibilityRange; } }
    public int LabelDistance { get { return _LabelDistance; } }
    public Boolean LabelOverlappingControlActive { get { return _LabelOverlappingControlActive; } }
    public bool LabelsOnTop { get { return _LabelsOnTop; } }
    public bool ConstantFonts { get { return _ConstantFontSize; } }

    /// <summary>
    /// advancedButtonVisible only shows or hides the button; the advanced fields are seeded either
    /// way.
    /// </summary>
    public void Init( MapLayer workLayer, bool advancedButtonVisible )
    {
      _WorkLayer = workLayer;
      btnAdvanced.Visible = advancedButtonVisible;
      _ConstantFontSize = _WorkLayer.HasConstantFonts;
      cmbAlignmentType.Items.Clear();
      cmbAlignmentType.Items.Add( GuiManager.StringTable.Get( "LabelControl_Alignment_Free" ) );
      cmbAlignmentType.Items.Add( GuiManager.StringTable.Get( "LabelControl_Alignment_FreeWithLine" ) );
      cmbAlignmentType.Items.Add( GuiManager.StringTable.Get( "LabelControl_Alignment_Symbol" ) );
      // Only line layers get the on-line option, so for other layers the list holds indexes 0 to
      // 2.
      if ( _WorkLayer.Layer.Type == LayerType.Line )
      {
        cmbAlignmentType.Items.Add( GuiManager.StringTable.Get( "LabelControl_Alignment_Line" ) );
      }

      // Stays the default description when the layer has no selection and no objects.
      _InitialLabelDescription = new LabelDescription11();
      if ( _WorkLayer != null )
      {
        if ( _WorkLayer.Layer.IsAnySelected() )
        {
          // With a selection, only the first selected key's label seeds the controls.
          _InitialLabelDescription = _WorkLayer.GetLabelDescription11( _WorkLayer.Layer.SelectedKeys[0] );
        }
        else
        {
          if ( _WorkLayer.Layer.ObjectCount > 0 )
          {
            // Fuer die Berechnung der Vorbelegung (gerade fuer den Positionstyp) nehmen wir die
            // Beschriftung des ersten Objektschlüssels.
            int Key = _WorkLayer.Layer.GetObjectKey( 0 );
            _InitialLabelDescription = _WorkLayer.GetLabelDescription11( Key );
          }
        }
        SetAlignmentType( _InitialLabelDescription.LabelPositionType );
      }
      _AlignmentControl.Init( _InitialLabelDescription.OuterAlignment );
      // Any other alignment value leaves the column selection as it was.
      switch ( _InitialLabelDescription.InnerAlignment )
      {
        case HorizontalAlignment.Left:
          cmbColumnAlignment.SelectedIndex = COLUMN_ALIGNMENT_LEFT;
          break;
        case HorizontalAlignment.Right:
          cmbColumnAlignment.SelectedIndex = COLUMN_ALIGNMENT_RIGHT;
          break;
        case HorizontalAlignment.Center:
          cmbColumnAlignment.SelectedIndex = COLUMN_ALIGNMENT_CENTER;
          break;
      }

      // values controlled by additional options dialog

      _LabelOverlappingControlActive = _WorkLayer.LabelOverlappingControlActive;
      _LabelVisibilityRange = _WorkLayer.LabelVisibilityRange;
      _ConnectionPen = _InitialLabelDescription.ConnectionLinePen;
      _LabelDistance = _WorkLayer.MinimumLabelDistance;
      _LabelAngle = _InitialLabelDescription.Angle;
      _LabelsOnTop = _WorkLayer.ShowLabelsOnTop;
    }

    /// <summary>
    /// Maps the selected index back to a position type; with nothing selected (index -1) it falls
    /// back to Free.
    /// </summary>
    private ApiLabelPositionType LabelPositionType
    {
      get
      {
        switch ( cmbAlignmentType.SelectedIndex )
        {
          case ALIGNMENTTYPE_INDEX_FREE:
            return ApiLabelPositionType.Free;
          case ALIGNMENTTYPE_INDEX_FREE_WITH_LINE:
            return ApiLabelPositionType.FreeWithAnchor;
          case ALIGNMENTTYPE_INDEX_SYMBOL_ALIGNED:
            return ApiLabelPositionType.Aligned;
          case ALIGNMENTTYPE_INDEX_LINE_ALIGNED:
            return ApiLabelPositionType.OnLine;
          default:
            return ApiLabelPositionType.Free;
        }
      }
    }

    private ContentAlignment OuterAlignment
    {
      get
      {
        return _AlignmentControl.ContentAlignment;
      }
    }

    /// <summary>
    /// With nothing selected (index -1) it falls back to Left.
    /// </summary>
    private HorizontalAlignment InnerAlignment
    {
      get
      {
        switch ( cmbColumnAlignment.SelectedIndex )
        {
          case COLUMN_ALIGNMENT_LEFT:
            return HorizontalAlignment.Left;
          case COLUMN_ALIGNMENT_RIGHT:
            return HorizontalAlignment.Right;
          case COLUMN_ALIGNMENT_CENTER:
            return HorizontalAlignment.Center;
          default:
            return HorizontalAlignment.Left;
        }
      }
    }

    /// <summary>
    /// Inverse of LabelPositionType. A value outside the four listed cases leaves the selection
    /// unchanged. Setting SelectedIndex raises SelectedIndexChanged, which updates the enabled
    /// state.
    /// </summary>
    private void SetAlignmentType( ApiLabelPositionType apiLabelPositionType )
    {
      switch ( apiLabelPositionType )
      {
        case ApiLabelPositionType.Free:
          cmbAlignmentType.SelectedIndex = ALIGNMENTTYPE_INDEX_FREE;
          break;
        case ApiLabelPositionType.FreeWithAnchor:
          cmbAlignmentType.SelectedIndex = ALIGNMENTTYPE_INDEX_FREE_WITH_LINE;
          break;
        case ApiLabelPositionType.Aligned:
          cmbAlignmentType.SelectedIndex = ALIGNMENTTYPE_INDEX_SYMBOL_ALIGNED;
          break;
        case ApiLabelPositionType.OnLine:
          cmbAlignmentType.SelectedIndex = ALIGNMENTTYPE_INDEX_LINE_ALIGNED;
          break;
      }
    }

    private void Handle_btnAdvanced_Click( object sender, System.EventArgs e )
    {
      Presentations.CommonControls.frmLabelSettings options = new Presentations.CommonControls.frmLabelSettings();
      // Places the dialog 2 pixels under the button: a button at (10, 40) with height 23 gives
      // (10, 65) in control coordinates, which PointToScreen turns into screen coordinates.
      Point toScreen = btnAdvanced.Location;
      Point location = new Point( toScreen.X, btnAdvanced.Location.Y + btnAdvanced.Size.Height + 2 );
      location = this.PointToScreen( location );
      options.Location = location;
      // Manual start position is needed, or the form would ignore the Location set above.
      options.StartPosition = FormStartPosition.Manual;
      options.Init( _LabelVisibilityRange, _ConnectionPen, _LabelDistance, _LabelAngle, _LabelOverlappingControlActive,
                    _LabelsOnTop, _ConstantFontSize );
      options.ShowDialog( this );
      // Values are read back after the dialog closes, whatever its result, and only reach the
      // caller through LabelDescription and the getters.
      _LabelVisibilityRange = options.VisibilityRange;
      _ConnectionPen = options.ConnectionPen;
      _LabelDistance = options.LabelDistance;
      _LabelAngle = options.LabelAngle;
      _LabelOverlappingControlActive = options.LabelOverlappingControlActive;
      _LabelsOnTop = options.LabelsOnTop;
      _ConstantFontSize = options.ConstantFonts;
      // ShowDialog does not dispose the form when it closes, so it is released here after its
      // values have been read.
      options.Dispose();
    }

    private void Handle_cmbAlignmentType_SelectedIndexChanged( object sender, System.EventArgs e )
    {
      // The outer alignment picker is enabled only for symbol-aligned labels, and column alignment
      // is disabled only for on-line labels. Index -1 changes nothing.
      switch ( cmbAlignmentType.SelectedIndex )
      {
        case ALIGNMENTTYPE_INDEX_FREE:
          lblAlignment.Enabled = false;
          ccmbAlignment.Enabled = false;
          cmbColumnAlignment.Enabled = true;
          lblColumnAlignment.Enabled = true;
          break;
        case ALIGNMENTTYPE_INDEX_FREE_WITH_LINE:
          lblAlignment.Enabled = false;
          ccmbAlignment.Enabled = false;
          cmbColumnAlignment.Enabled = true;
          lblColumnAlignment.Enabled = true;
          break;
        case ALIGNMENTTYPE_INDEX_SYMBOL_ALIGNED:
          lblAlignment.Enabled = true;
          ccmbAlignment.Enabled = true;
          cmbColumnAlignment.Enabled = true;
          lblColumnAlignment.Enabled = true;
          break;
        case ALIGNMENTTYPE_INDEX_LINE_ALIGNED:
          lblAlignment.Enabled = false;
          ccmbAlignment.Enabled = false;
          cmbColumnAlignment.Enabled = false;
          lblColumnAlignment.Enabled = false;
          break;
      }
    }
  }
}
