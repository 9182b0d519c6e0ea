/*
 * Shows a modal dialog in which the user picks a color combination for a distribution from a
 * color-combination combo box. The constructor sets how many colors the combo shows. Init
 * preselects the first entry when nothing is chosen. GetBrushes then reads the brushes of the
 * current choice. ColorCount reads and writes the same color count on the combo.
 */
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using static SymeLor.GeoMarketing.Api.Settings;

namespace SymeLor.GeoMarketing.Gui
{
  /// <summary>
  /// Zeigt die Auswahl der Farbverteilung an
  /// </summary>
  internal class frmColorRampSelect : DefaultModalFormBase
  {
    #region Components and  variables

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox cbColorCombinations;
    
    /// <summary>
    /// muss aufgerufen werden nachdem die Farbwerte für die Verteilung gesetzt wurden
    /// </summary>
    public void Init()
    {
      // Both selection properties are checked so that an existing choice of either kind is kept.
      // The Items.Count test avoids setting SelectedIndex to 0 on an empty list, which would
      // throw.
      if (this.cbColorCombinations.SelectedItem == null && this.cbColorCombinations.SelectedObject == null 
        && cbColorCombinations.Items.Count > 0)
        cbColorCombinations.SelectedIndex = 0;
    }

    /// <summary>
    /// liefert die ausgewählten brushes zurück
    /// </summary>
    public RgBrush[] GetBrushes()
    {
      // Reflects the combo's current selection, so call it after Init and once the dialog has
      // closed.
      return cbColorCombinations.GetSelectedBrushes();
    }
    /// <summary>
    /// Anzahl der verwendeteten Farben.
    /// </summary>
    public int ColorCount
    {
      get { return cbColorCombinations.DisplayColorCount; }
      set { cbColorCombinations.DisplayColorCount=value; }
    }
    #endregion

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="count">Anzahl der Gruppen</param>
    public frmColorRampSelect(int count)
    {
      InitializeComponent();
      InitStrings();
      // This must come after InitializeComponent, which creates the combo and sets its count to 0.
      cbColorCombinations.DisplayColorCount = count;
    }
    
    private void InitStrings()
    {
      HelpTopic = "fuellung_formatieren.htm#verteilung";
      btnOK.Text=GuiManager.StringTable.Get("ButtonText_OK");
      btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) 
        components.Dispose();
      
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmColorRampSelect));
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.cbColorCombinations = new SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox();
      this.SuspendLayout();
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Name = "btnCancel";
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Name = "btnOK";
      // 
      // cbColorCombinations
      // 
      this.cbColorCombinations.AddToPaletteEntryAvailable = true;
      this.cbColorCombinations.DisplayColorCount = 0;
      this.cbColorCombinations.DisplayMode = SymeLor.GeoMarketing.Gui.ColorCombinations.ColorCombinationComboBox.ListMode.All;
      this.cbColorCombinations.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.cbColorCombinations.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cbColorCombinations.FormattingEnabled = true;
      resources.ApplyResources(this.cbColorCombinations, "cbColorCombinations");
      this.cbColorCombinations.Name = "cbColorCombinations";
      this.cbColorCombinations.SelectedItem = null;
      this.cbColorCombinations.SelectedObject = null;
      // 
      // frmColorRampSelect
      // 
      this.AcceptButton = this.btnOK;
      this.CancelButton = this.btnCancel;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.cbColorCombinations);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Name = "frmColorRampSelect";
      this.ResumeLayout(false);

    }
  }
}
