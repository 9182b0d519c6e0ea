using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Base class for all calculation controls.
	/// </summary>
	internal class CalcControlBase : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Shared by all calculation controls. It is built by the first constructor that finds an
		/// application and kept until Reset, so layer changes in the project are not seen before
		/// Reset.
		/// </summary>
		private static Layer[] _SortedProjectLayers = null;
		private static LayerComparer _LayerComparer = new LayerComparer();
		private static ProjectLayerProvider _ProjectLayerProvider = new ProjectLayerProvider();

		private bool _InitializationError = false;

		private System.ComponentModel.IContainer components;

		public bool InitializationError
		{
			get { return _InitializationError; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public CalcControlBase()
		{
			InitializeComponent();

			// Without an application the cache stays null.
			if (_SortedProjectLayers == null && GuiManager.RegioApplication != null)
			{
				_SortedProjectLayers = new Layer[GuiManager.RegioApplication.Project.Layers.Count];
				for (int i = 0; i < GuiManager.RegioApplication.Project.Layers.Count; i++)
				{
					_SortedProjectLayers[i] = GuiManager.RegioApplication.Project.Layers[i];
				}
				// Sorted with the same comparer as SortLayerItems, so combo boxes filled from here
				// keep the same order.
				Array.Sort(_SortedProjectLayers, _LayerComparer);
			}			
		}

		/// <summary>
		/// Resets the layer data cached by the gui frame.
		/// </summary>
		public static void Reset()
		{
			_ProjectLayerProvider.Reset();
			// The next constructed control rebuilds the sorted array.
			_SortedProjectLayers = null;
		}

		/// <summary>
		/// Calls the Calculate method in the base implementation.
		/// </summary>
		public void DoCalculation()
		{
			// Skipped once ShowErrorLabel has marked the control as unusable.
			if (!_InitializationError)
				Calculate();
		}

		public static ProjectLayerProvider ProjectLayerProvider
		{
			get { return _ProjectLayerProvider; }
		}

		/// <summary>
		/// This method checks whether the needed input was given in the calc dialog.
		/// Should be overriden by calc controls.
		/// </summary>
		/// <returns>Returns whether all needed data was given.</returns>
		public virtual bool ValidateInput()
		{
			return true;
		}

		/// <summary>
		/// Calculates the results of this control. Should be overriden by calc controls.
		/// </summary>
		internal virtual void Calculate()
		{
		}

		/// <summary>
		/// Shows the error control containing the given text.
		/// </summary>
		protected void ShowErrorLabel(string text)
		{
			System.Windows.Forms.Label lblNoPolygon = new System.Windows.Forms.Label();
			lblNoPolygon.AutoSize = false;
			lblNoPolygon.Text = text;
			lblNoPolygon.Location = new System.Drawing.Point(0, 0);
			// Covers the whole control at its current size and sits in front, hiding the input
			// controls.
			lblNoPolygon.Size = new System.Drawing.Size(this.Width, this.Height);
			lblNoPolygon.TextAlign = ContentAlignment.MiddleLeft;
			this.Controls.Add(lblNoPolygon);
			lblNoPolygon.BringToFront();
			_InitializationError = true;
		}

		/// <summary>
		/// Gets the table form next to which the calculation dialog was opened.
		/// </summary>
        /// <returns>Returns the initialization layer.</returns>
        protected Layer InitializationLayer
		{
			get
			{
				// The active map work layer takes precedence over the active layer table.
				MapLayer mapLayer = GuiComponentAccessor.Instance.ActivatedWorkLayer;
				if (mapLayer != null)
				{
					return mapLayer.Layer;
				}
				else
					return GuiComponentAccessor.Instance.ActivatedLayerTable;
			}
		}

		/// <summary>
		/// Gets the project layer array sorted by the comparer.
		/// </summary>
        /// <returns>Returns the project layers.</returns>
        internal static Layer[] SortedProjectLayers
		{
			get
			{
				return _SortedProjectLayers;
			}
		}

		/// <summary>
		/// Gets the distance unit string to be used in calculation controls.
		/// </summary>
		internal string DistanceUnitString
		{
			get { return GuiTools.GetDistanceUnitString(GuiManager.RegioApplication.Settings.DistanceDisplayUnits); }
		}
        
		/// <summary>
		/// Sorts the layer combo box items by name.
		/// </summary>
		/// <param name="cmb">The combo box.</param>
		internal void SortLayerItems(ComboBox cmb)
		{
			// Clearing the items drops the selection, so it is remembered and restored afterwards.
			Layer selectedLayer = (Layer)cmb.SelectedItem;
			Layer[] sortedLayers = new Layer[cmb.Items.Count];

			for (int i = 0; i < cmb.Items.Count; i++)
			{
				sortedLayers[i] = (Layer)cmb.Items[i];
			}
			Array.Sort(sortedLayers, _LayerComparer);
			
			cmb.Items.Clear();
			foreach (Layer layer in sortedLayers)
			{
				cmb.Items.Add(layer);
			}

			if (selectedLayer != null)
				cmb.SelectedItem = selectedLayer;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CalcControlBase));
			this.SuspendLayout();
			// 
			// CalcControlBase
			// 
            resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "CalcControlBase";
			this.ResumeLayout(false);
		}
		#endregion
	}

	public class CalculationSettings
	{
		public CalculationType CalculationType
		{
			get;
			set;
		}

		/// <summary>
		/// Always non-null; callers fill the dictionary but cannot replace it.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, object> Parameters { get;  private set; }

		public CalculationSettings()
		{
			Parameters = new System.Collections.Generic.Dictionary<string,object>();
		}
	}
}
