using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Properties
{
	/// <summary>
	/// Defines a gradient fill: the gradients of the palette, shown in the foreground and
	/// background colours chosen beside them. A click on a gradient makes it (in those colours)
	/// the selected brush and raises GradientSelected; Cancel raises SelectionCanceled.
	/// </summary>
	internal class GradientDefiner : UserControl
	{
		private GradientControl gradientControl1;
		private ForeBackColorSelector fbcsColors;
		private Button btnCancel;

		private RgBrush _SelectedBrush;

		public event EventHandler GradientSelected;
		public event EventHandler SelectionCanceled;

		public GradientDefiner()
		{
			InitializeComponent();
			btnCancel.Text = GuiStrings.ButtonText_Cancel;

			gradientControl1.GradientSelected += new EventHandler(handle_gradientControl1_GradientSelected);
			fbcsColors.ForegroundChanged += new EventHandler(handle_fbcsColors_ColorChanged);
			fbcsColors.BackgroundChanged += new EventHandler(handle_fbcsColors_ColorChanged);
			btnCancel.Click += new EventHandler(handle_btnCancel_Click);
		}

		public void init()
		{
			gradientControl1.init();
			fbcsColors.init();
		}

		/// <summary>
		/// The brush to start from and, after GradientSelected, the chosen gradient. A gradient
		/// given here lends its colours to the palette.
		/// </summary>
		public RgBrush SelectedBrush
		{
			get { return _SelectedBrush; }
			set
			{
				_SelectedBrush = value;
				if (value != null && value.Type == RegioBrushType.Gradient)
				{
					fbcsColors.Foreground = value.ForeColor;
					fbcsColors.Background = value.BackColor;
					gradientControl1.SetPaletteForeColor(value.ForeColor);
					gradientControl1.SetPaletteBackColor(value.BackColor);
				}
			}
		}

		private void handle_gradientControl1_GradientSelected(object sender, EventArgs e)
		{
			try
			{
				_SelectedBrush = gradientControl1.SelectedBrush;
				if (GradientSelected != null)
					GradientSelected(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_fbcsColors_ColorChanged(object sender, EventArgs e)
		{
			try
			{
				gradientControl1.SetPaletteForeColor(fbcsColors.Foreground);
				gradientControl1.SetPaletteBackColor(fbcsColors.Background);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void handle_btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				if (SelectionCanceled != null)
					SelectionCanceled(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void InitializeComponent()
		{
			this.gradientControl1 = new GradientControl();
			this.fbcsColors = new ForeBackColorSelector();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// gradientControl1
			// 
			this.gradientControl1.BackColor = Color.White;
			this.gradientControl1.Cursor = Cursors.Hand;
			this.gradientControl1.GradientButtonSize = 34;
			this.gradientControl1.MappingMode = true;
			this.gradientControl1.ShowSelected = false;
			this.gradientControl1.Location = new Point(4, 4);
			this.gradientControl1.Size = new Size(200, 150);
			this.gradientControl1.Name = "gradientControl1";
			// 
			// fbcsColors
			// 
			this.fbcsColors.Foreground = Color.Black;
			this.fbcsColors.Background = Color.White;
			this.fbcsColors.Location = new Point(210, 4);
			this.fbcsColors.Name = "fbcsColors";
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new Point(129, 160);
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Name = "btnCancel";
			// 
			// GradientDefiner
			// 
			this.Controls.Add(this.gradientControl1);
			this.Controls.Add(this.fbcsColors);
			this.Controls.Add(this.btnCancel);
			this.Size = new Size(246, 187);
			this.Name = "GradientDefiner";
			this.ResumeLayout(false);
		}
	}
}
