using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;
using Infragistics.Win;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.Misc;
using SymeLor.GeoMarketing.Gui;
namespace SymeLor.GeoMarketing.QuickStart
{
	partial class FixErrors_PlzControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private GroupBox grpPlzMatching;
		private System.Windows.Forms.ListView lvPlzCity;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private UltraButton btnGeocodeLocation;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FixErrors_PlzControl));
			this.grpPlzMatching = new System.Windows.Forms.GroupBox();
			this.lvPlzCity = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.btnGeocodeLocation = new Infragistics.Win.Misc.UltraButton();
			this.grpPlzMatching.SuspendLayout();
			this.SuspendLayout();
			resources.ApplyResources(this.grpPlzMatching, "grpPlzMatching");
			this.grpPlzMatching.Controls.Add(this.lvPlzCity);
			this.grpPlzMatching.Controls.Add(this.btnGeocodeLocation);
			this.grpPlzMatching.Name = "grpPlzMatching";
			this.grpPlzMatching.TabStop = false;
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
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			resources.ApplyResources(this.btnGeocodeLocation, "btnGeocodeLocation");
			this.btnGeocodeLocation.ButtonStyle = Infragistics.Win.UIElementButtonStyle.SystemButtonNormal;
			this.btnGeocodeLocation.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnGeocodeLocation.Name = "btnGeocodeLocation";
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.grpPlzMatching);
			this.Name = "FixErrors_PlzControl";
			this.grpPlzMatching.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
