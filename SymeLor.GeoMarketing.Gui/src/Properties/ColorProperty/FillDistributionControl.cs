using System;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.ColorCombinations;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Properties.ColorProperty
{
	/// <summary>
	/// class to fill coloring arguments
	/// </summary>
	internal partial class FillDistributionControl : UserControl
	{
		#region const and data members 

		/// <summary>
		/// Set while the slider is moved from code, so its ValueChanged handler does not write the
		/// value back to the combinations.
		/// </summary>
		private bool _Changing = false;

		#endregion
		
		#region constructor
		public FillDistributionControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			cbCombinations.AddToPaletteEntryAvailable = true;
			cbCombinations.DisplayColorCount = 0;
			cbCombinations.DisplayMode = ColorCombinationComboBox.ListMode.All;
			cbCombinations.SelectedObject = null;
		}
		#endregion

		/// <summary>
		/// init values of all controls for fill distribution
		/// </summary>
		public void Init()
		{
			// Without a GuiManager there are no settings to read, so the controls keep their
			// constructor values.
			if (GuiManager.Instance == null)
				return;
			cbNumberOfColors.Items.Clear();
			cbNumberOfColors.Items.Add(GuiStrings.Default);
			cbNumberOfColors.Items.Add("1");
			cbNumberOfColors.Items.Add("2");
			cbNumberOfColors.Items.Add("3");
			cbNumberOfColors.Items.Add("4");
			cbNumberOfColors.Items.Add("5");
			cbNumberOfColors.Items.Add("6");
			cbNumberOfColors.Items.Add("7");
			cbNumberOfColors.Items.Add("8");
			cbNumberOfColors.Items.Add("9");
			cbNumberOfColors.Items.Add("10");
			cbNumberOfColors.SelectedIndex = 0;
			// The handlers are attached only after the list is filled and index 0 is selected, so
			// that setup does not trigger them.
			cbNumberOfColors.SelectionChangeCommitted += new EventHandler(handle_cbNumberOfColors_SelectionChangeCommitted);
			cbNumberOfColors.TextChanged += new EventHandler(handle_cbNumberOfColors_TextChanged);
			cbCombinations.AddToPaletteEntryAvailable = false;
			cbCombinations.SelectedIndex = 0;
			cbCombinations.DisplayColorCount = GuiManager.RegioApplication.Settings.DefNoOfColorCombinationColors;
			// Called directly so the slider starts at the first combination's transparency,
			// whether or not setting SelectedIndex raised the event.
			cbCombinations_SelectedIndexChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// get selected brushes from n color combinations
		/// </summary>
		/// <returns></returns>
		public RgBrush[] GetBrushes()
		{
			return cbCombinations.GetSelectedBrushes();
		}

		#region event handlers
		/// <summary>
		///  handle change number of colors manually
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void handle_cbNumberOfColors_TextChanged(object sender, EventArgs e)
		{
			string strNumberOfColors = cbNumberOfColors.Text;
			int iNumberOfColors = 0;
			if (strNumberOfColors == GuiStrings.Default)
				cbCombinations.DisplayColorCount = GuiManager.RegioApplication.Settings.DefNoOfColorCombinationColors;
			else if (Int32.TryParse(strNumberOfColors, out iNumberOfColors))
			{
				// A zero or negative count falls back to 0, the same as unparsable text and the
				// constructor value.
				if (iNumberOfColors > 0)
					cbCombinations.DisplayColorCount = iNumberOfColors;
				else
					cbCombinations.DisplayColorCount = 0;
			}
			else
				cbCombinations.DisplayColorCount = 0;
			cbCombinations.Refresh();
		}

		/// <summary>
		/// number of colors changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void handle_cbNumberOfColors_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Index 0 is the Default entry and "1" to "10" follow in order, so the index equals
			// the count, e.g. index 3 is "3".
			if (cbNumberOfColors.SelectedIndex == 0)
				cbCombinations.DisplayColorCount = GuiManager.RegioApplication.Settings.DefNoOfColorCombinationColors;
			else
				cbCombinations.DisplayColorCount = cbNumberOfColors.SelectedIndex;
			cbCombinations.Refresh();
		}

		/// <summary>
		/// alpha value of colors changed
		/// </summary>
		/// <param name="Value"></param>
		private void Handle_scAlpha_ValueChanged(int Value)
		{
			// The slider shows transparency and the brushes hold alpha, so the value is inverted,
			// e.g. slider 55 gives alpha 200.
			if (!_Changing)
				cbCombinations.AssignTransparency(255 - scAlpha.Value);
		}

		/// <summary>
		/// color combination changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbCombinations_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With no brushes the slider keeps its value and enabled state.
			if (cbCombinations.GetSelectedBrushes().Length > 0)
			{
				scAlpha.Enabled = true;
				// Suppresses Handle_scAlpha_ValueChanged while the slider takes the brush value,
				// e.g. alpha 255 shows 0.
				this._Changing = true;
				this.scAlpha.Value = 255 - cbCombinations.GetSelectedBrushes()[0].ForeColor.A;
				this._Changing = false;
			}
		}

		/// <summary>
		/// transparency changed,handle transparency same as selected color changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cbCombinations_TransparencyChanged(object sender, EventArgs e)
		{
			cbCombinations_SelectedIndexChanged(sender,e);
		}


		#endregion
	}
}
