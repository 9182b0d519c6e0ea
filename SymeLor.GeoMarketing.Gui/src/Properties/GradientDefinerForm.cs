/*
 * Hosts the embedded gradient control in a fixed tool-window dialog, passing the selected brush
 * through to it and closing with OK or Cancel when it reports a selection or a cancel.
 */
using System;
using System.Windows.Forms;
using System.Resources;

using SymeLor.GeoMarketing.Api;
using System.ComponentModel;

namespace SymeLor.GeoMarketing.Gui.Properties {
	internal partial class GradientDefinerForm:Form {
		public GradientDefinerForm() {
			InitializeComponent();
		}

		public void init() {
			gradientDefiner1.init();
		}

		/// <summary>
		/// Hidden from the designer's property grid.
		/// </summary>
		[Browsable( false )]
		public RgBrush SelectedBrush {
			get { return gradientDefiner1.SelectedBrush; }
			set { gradientDefiner1.SelectedBrush = value; }
		}

		private void gradientDefiner1_GradientSelected( object sender, EventArgs e ) {
			try {
				// DialogResult is set before Close so that a ShowDialog caller can read the
				// outcome.
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			catch(Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void gradientDefiner1_SelectionCanceled( object sender, EventArgs e ) {
			try {
				this.DialogResult = DialogResult.Cancel;
				this.Close();
			}
			catch(Exception ex) {
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
