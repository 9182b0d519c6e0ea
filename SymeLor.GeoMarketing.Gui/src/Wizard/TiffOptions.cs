/*
 * A user control for TIFF export options: a check box turns LZW compression on or off, and a radio
 * pair chooses 24-bit or 32-bit colour. At start, LZW and 24-bit are selected, which matches the
 * ExportConfig defaults. Both properties convert between these controls and the values used for
 * encoding.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	internal class TiffOptions : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public TiffOptions()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		}

        /// <summary>
        /// The control can only show LZW or no compression: any other EncoderValue, such as
        /// CompressionCCITT4, clears the box and then reads back as CompressionNone.
        /// </summary>
        public EncoderValue SelectedCompression {
            get {
                if (checkBox1.Checked)
                    return EncoderValue.CompressionLZW;
                else
                    return EncoderValue.CompressionNone;
            }
            set {
                if (value == EncoderValue.CompressionLZW)
                    checkBox1.Checked = true;
                else
                    checkBox1.Checked = false;
            }
        }

        /// <summary>
        /// Only 24 selects the first button; any other value, such as 8, selects the 32-bit button
        /// and reads back as 32.
        /// </summary>
        public long SelectedColorDepth {
            get {
                if (radioButton1.Checked)
                    return 24;
                else
                    return 32;
            }
            set {
                if (value == 24)
                    radioButton1.Checked = true;
                else
                    radioButton2.Checked = true;
            }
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TiffOptions));
			this.label2 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// checkBox1
			// 
			this.checkBox1.Checked = true;
			this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Name = "checkBox1";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// radioButton1
			// 
			this.radioButton1.Checked = true;
			resources.ApplyResources(this.radioButton1, "radioButton1");
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.TabStop = true;
			// 
			// radioButton2
			// 
			resources.ApplyResources(this.radioButton2, "radioButton2");
			this.radioButton2.Name = "radioButton2";
			// 
			// TiffOptions
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.radioButton2);
			this.Controls.Add(this.radioButton1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "TiffOptions";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
