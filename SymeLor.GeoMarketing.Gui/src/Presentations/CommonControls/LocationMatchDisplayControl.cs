/*
 * Shows the current matching between a locations layer and a work layer as two labels, and lets
 * the user change it through a modal dialog. Init stores the keys and the work layer, fills in the
 * labels and sets the hint text. It must run before WorkLayerKey is read, because that property
 * dereferences the work layer. On an OK result, the click handler copies the dialog's choices back
 * into the fields and redraws the labels. It raises MatchingChanged only when a key actually
 * differs.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	internal partial class LocationMatchDisplayControl : UserControl
	{
		public LocationMatchDisplayControl()
		{
			InitializeComponent();

			btnChangeMatching.Click += handle_btnChangeMatching_Click;
		}

		#region members
		private string _locationsKey = "";
		private string _locationsMatchColumnKey = "";
		private string _workLayerMatchColumnKey = "";
		private MapLayer _workLayer;
		private bool _locationsRequired = true;

		/// <summary>
		/// One dialog instance is reused for every click, so its inner control is initialised again
		/// before each showing.
		/// </summary>
		frmLocationMatch _frm = new frmLocationMatch();
		#endregion

		public event EventHandler MatchingChanged;

		public void Init(string locationsKey, string locationsMatchColumnKey, MapLayer workLayer, string workLayerMatchColumnKey, bool locationsRequired)
		{
			_locationsKey = locationsKey;
			_locationsMatchColumnKey = locationsMatchColumnKey;
			_workLayer = workLayer;
			_workLayerMatchColumnKey = workLayerMatchColumnKey;
			_locationsRequired = locationsRequired;

			updateInfo();
			label2.Text = locationsRequired ? GuiStrings.Presentation_LocationMatch_LocationsRequired : GuiStrings.Presentation_LocationMatch_LocationsNotRequired;
		}

		public string LocationsKey
		{
			get { return _locationsKey; }
		}

		public string LocationsMatchColumnKey
		{
			get { return _locationsMatchColumnKey; }
		}

		public string WorkLayerKey
		{
			get { return _workLayer.Key; }
		}

		public string WorkLayerMatchColumnKey
		{
			get { return _workLayerMatchColumnKey; }
		}

		#region properties
		/// <summary>
		/// Looked up in the project on every access; null when the project holds no resource under
		/// the stored key.
		/// </summary>
		private Layer LocationLayer
		{
			get
			{
				if (GuiManager.RegioApplication.Project.ResourceExists(_locationsKey))
					return (Layer)GuiManager.RegioApplication.Project.GetResource(_locationsKey);
				return null;
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Each label shows the layer name and then the match column in brackets, or a placeholder
		/// when the column key is not found.
		/// </summary>
		private void updateInfo()
		{
			Layer l = LocationLayer;

			if (l != null)
			{
				UnloadedColumnCollection cols = l.GetUnloadedColumns();

				if (cols.Exist(_locationsMatchColumnKey))
					lblLocations.Text = l.Name + " [" + cols[_locationsMatchColumnKey].ToString() + "]";
				else
					lblLocations.Text = l.Name + " [" + GuiStrings.NoMatchColumn + "]";
			}
			else
				lblLocations.Text = GuiStrings.NoLocations;

			if (_workLayer.Layer.Columns.Exist(_workLayerMatchColumnKey))
				lblWorkLayer.Text = _workLayer.Layer.Name + " [" + _workLayer.Layer.Columns[_workLayerMatchColumnKey].ToString() + "]";
			else
				lblWorkLayer.Text = _workLayer.Layer.Name + " [" + GuiStrings.NoMatchColumn + "]";
		}

		/// <summary>
		/// Passes null as the event arguments, so handlers must not read them.
		/// </summary>
		private void raise_MatchingChanged()
		{
			if (MatchingChanged != null)
				MatchingChanged(this, null);
		}
		#endregion

		#region button events
		private void handle_btnChangeMatching_Click(object sender, EventArgs e)
		{
			if (_locationsRequired)
			{
				if (LocationLayer == null || _workLayer == null)
					return;
			}
			else
			{
				if (_workLayer == null)
					return;
			}

			bool changed = false;

			LocationMatchControl tclLocationMatch = _frm.LocationMatchControl;

			tclLocationMatch.Init(_workLayer, LocationLayer, _workLayerMatchColumnKey, _locationsMatchColumnKey, _locationsRequired);

			// These calls bracket the modal dialog and should stay paired around ShowDialog.
			GuiManager.Instance.BeforeShowModalDialog();

			DialogResult res = _frm.ShowDialog(GuiManager.Instance.MainForm);

			GuiManager.Instance.AfterShowModalDialog();

			if (res == DialogResult.OK)
			{
				// The dialog returned no location layer. This counts as a change only if a key was
				// set before, and the column key becomes int.MinValue as text, "-2147483648".
				if (tclLocationMatch.LocationLayer == null)
				{
					changed = _locationsKey != "";
					_locationsKey = "";
					_locationsMatchColumnKey = int.MinValue.ToString();
				}
				else
				{
					changed = _locationsKey != tclLocationMatch.LocationLayer.Key || _locationsMatchColumnKey != tclLocationMatch.LocationMatchColumn.Key;
					_locationsKey = tclLocationMatch.LocationLayer.Key;
					_locationsMatchColumnKey = tclLocationMatch.LocationMatchColumn.Key;
				}

				// The work-layer column is compared only when the location side is unchanged,
				// because one difference is enough to raise the event.
				if (!changed)
					changed = tclLocationMatch.WorkLayerMatchColumn.Key != _workLayerMatchColumnKey;

				_workLayerMatchColumnKey = tclLocationMatch.WorkLayerMatchColumn.Key;

				updateInfo();

				if (changed)
					raise_MatchingChanged();
			}
		}
		#endregion
	}
}
