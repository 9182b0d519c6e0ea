namespace SymeLor.GeoMarketing.QuickStart
{
  partial class FixErrors_AddressesControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixErrors_AddressesControl));
        this.grpAddressMatching = new System.Windows.Forms.GroupBox();
        this.lvStreets = new System.Windows.Forms.ListView();
        this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
        this.lvPlzCity = new System.Windows.Forms.ListView();
        this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
        this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
        this.btnGeocodeLocation = new Infragistics.Win.Misc.UltraButton();
        this.grpAddressMatching.SuspendLayout();
        this.SuspendLayout();
        // 
        // grpAddressMatching
        // 
        this.grpAddressMatching.Controls.Add(this.lvStreets);
        this.grpAddressMatching.Controls.Add(this.lvPlzCity);
        this.grpAddressMatching.Controls.Add(this.btnGeocodeLocation);
        resources.ApplyResources(this.grpAddressMatching, "grpAddressMatching");
        this.grpAddressMatching.Name = "grpAddressMatching";
        this.grpAddressMatching.TabStop = false;
        // 
        // lvStreets
        // 
        resources.ApplyResources(this.lvStreets, "lvStreets");
        this.lvStreets.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3});
        this.lvStreets.FullRowSelect = true;
        this.lvStreets.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        this.lvStreets.HideSelection = false;
        this.lvStreets.MultiSelect = false;
        this.lvStreets.Name = "lvStreets";
        this.lvStreets.UseCompatibleStateImageBehavior = false;
        this.lvStreets.View = System.Windows.Forms.View.Details;
        // 
        // columnHeader3
        // 
        resources.ApplyResources(this.columnHeader3, "columnHeader3");
        // 
        // lvPlzCity
        // 
        resources.ApplyResources(this.lvPlzCity, "lvPlzCity");
        this.lvPlzCity.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
        this.lvPlzCity.FullRowSelect = true;
        this.lvPlzCity.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
        this.lvPlzCity.HideSelection = false;
        this.lvPlzCity.MultiSelect = false;
        this.lvPlzCity.Name = "lvPlzCity";
        this.lvPlzCity.UseCompatibleStateImageBehavior = false;
        this.lvPlzCity.View = System.Windows.Forms.View.Details;
        // 
        // columnHeader1
        // 
        resources.ApplyResources(this.columnHeader1, "columnHeader1");
        // 
        // columnHeader2
        // 
        resources.ApplyResources(this.columnHeader2, "columnHeader2");
        // 
        // btnGeocodeLocation
        // 
        resources.ApplyResources(this.btnGeocodeLocation, "btnGeocodeLocation");
        this.btnGeocodeLocation.ButtonStyle = Infragistics.Win.UIElementButtonStyle.VisualStudio2005Toolbar;
        this.btnGeocodeLocation.Cursor = System.Windows.Forms.Cursors.Hand;
        this.btnGeocodeLocation.Name = "btnGeocodeLocation";
        // 
        // FixErrors_AddressesControl
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.grpAddressMatching);
        this.Name = "FixErrors_AddressesControl";
        this.grpAddressMatching.ResumeLayout(false);
        this.ResumeLayout(false);

    }
    #endregion

    private System.Windows.Forms.GroupBox grpAddressMatching;
    private System.Windows.Forms.ListView lvStreets;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    private System.Windows.Forms.ListView lvPlzCity;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private Infragistics.Win.Misc.UltraButton btnGeocodeLocation;
  }
}
