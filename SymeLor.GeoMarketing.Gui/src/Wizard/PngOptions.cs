/*
 * A user control that offers PNG export as either a palette image or true colour, with true colour
 * selected at start; UsePalette reads and sets the choice.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class PngOptions : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rbPalette;
		private System.Windows.Forms.RadioButton rbRealColor;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Setting false checks the true-colour button, and the radio group clears the palette
        /// button, so the getter then returns false.
        /// </summary>
        public bool UsePalette {
            get {
                return rbPalette.Checked;
            }
            set {
                if (value)
                    rbPalette.Checked = true;
                else
                    rbRealColor.Checked = true;
            }
        }

		public PngOptions()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}


		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PngOptions));
			this.rbPalette = new System.Windows.Forms.RadioButton();
			this.rbRealColor = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// rbPalette
			// 
			resources.ApplyResources(this.rbPalette, "rbPalette");
			this.rbPalette.Name = "rbPalette";
			// 
			// rbRealColor
			// 
			this.rbRealColor.Checked = true;
			resources.ApplyResources(this.rbRealColor, "rbRealColor");
			this.rbRealColor.Name = "rbRealColor";
			this.rbRealColor.TabStop = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// PngOptions
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.rbPalette);
			this.Controls.Add(this.rbRealColor);
			this.Controls.Add(this.label1);
			this.Name = "PngOptions";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
