/*
 * A user control for GIF export options: one radio pair chooses between the default palette and an
 * optimized palette, and a number box sets the colour count from 3 to 255. The number box is
 * enabled only while the optimized palette is selected. Optimized and Colors read and write these
 * controls directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class GifOptions : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rbDefaultPalette;
		private System.Windows.Forms.RadioButton rbOptimizedPalette;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Setting false checks the default-palette button; the radio group then clears the other
        /// button and raises CheckedChanged, which disables the colour count.
        /// </summary>
        public bool Optimized {
            get {
                return rbOptimizedPalette.Checked;
            }
            set {
                if (value)
                    rbOptimizedPalette.Checked = true;
                else
                    rbDefaultPalette.Checked = true;
            }
        }

        /// <summary>
        /// The getter truncates the decimal value; the setter throws ArgumentOutOfRangeException
        /// outside 3 to 255, so for example Colors = 2 fails.
        /// </summary>
        public int Colors {
            get {
                return (int) numericUpDown1.Value;
            }
            set {
                numericUpDown1.Value = value;
            }
        }

		public GifOptions()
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
				if( components != null )
					components.Dispose();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GifOptions));
			this.label1 = new System.Windows.Forms.Label();
			this.rbDefaultPalette = new System.Windows.Forms.RadioButton();
			this.rbOptimizedPalette = new System.Windows.Forms.RadioButton();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// rbDefaultPalette
			// 
			resources.ApplyResources(this.rbDefaultPalette, "rbDefaultPalette");
			this.rbDefaultPalette.Name = "rbDefaultPalette";
			this.rbDefaultPalette.CheckedChanged += new System.EventHandler(this.rb_CheckedChanged);
			// 
			// rbOptimizedPalette
			// 
			this.rbOptimizedPalette.Checked = true;
			resources.ApplyResources(this.rbOptimizedPalette, "rbOptimizedPalette");
			this.rbOptimizedPalette.Name = "rbOptimizedPalette";
			this.rbOptimizedPalette.TabStop = true;
			// 
			// numericUpDown1
			// 
			resources.ApplyResources(this.numericUpDown1, "numericUpDown1");
			this.numericUpDown1.Maximum = new decimal(new int[] {
                                                                    255,
                                                                    0,
                                                                    0,
                                                                    0});
			this.numericUpDown1.Minimum = new decimal(new int[] {
                                                                    3,
                                                                    0,
                                                                    0,
                                                                    0});
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Value = new decimal(new int[] {
                                                                  255,
                                                                  0,
                                                                  0,
                                                                  0});
			// 
			// GifOptions
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.numericUpDown1);
			this.Controls.Add(this.rbOptimizedPalette);
			this.Controls.Add(this.rbDefaultPalette);
			this.Controls.Add(this.label1);
			this.Name = "GifOptions";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Only rbDefaultPalette raises this handler, but it raises it on both checking and
        /// unchecking, which covers both states. At start the optimized button is checked without
        /// raising this handler, so the count is enabled.
        /// </summary>
        private void rb_CheckedChanged(object sender, System.EventArgs e)
        {
            try {
                if (rbDefaultPalette.Checked) {
                    numericUpDown1.Enabled = false;
                }
                else {
                    numericUpDown1.Enabled = true;
                }
            } catch (Exception ex) {
                // Errors are reported rather than thrown, so a failure here does not escape into
                // the radio button's event.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


	}
}
