using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls
{
	/// <summary>
	/// Dialog of the LocationMatchDisplayControl: chooses the location layer, its match column and
	/// the work layer's match column. OK and Cancel close it; the caller reads the choice from
	/// LocationMatchControl.
	/// </summary>
	internal class frmLocationMatch : Form
	{
		private LocationMatchControl _locationMatchControl;
		private Button btnOK;
		private Button btnCancel;

		public frmLocationMatch()
		{
			InitializeComponent();
		}

		public LocationMatchControl LocationMatchControl
		{
			get { return _locationMatchControl; }
		}

		private void InitializeComponent()
		{
			this._locationMatchControl = new LocationMatchControl();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.SuspendLayout();
			// 
			// _locationMatchControl
			// 
			this._locationMatchControl.Location = new Point(8, 8);
			this._locationMatchControl.Size = new Size(420, 260);
			this._locationMatchControl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;
			this._locationMatchControl.Name = "locationMatchControl";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point(272, 276);
			this.btnOK.Size = new Size(75, 23);
			this.btnOK.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(353, 276);
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// frmLocationMatch
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(436, 307);
			this.Controls.Add(this._locationMatchControl);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "frmLocationMatch";
			this.ResumeLayout(false);
		}
	}

	/// <summary>
	/// The MatchLocationControl with the work layer, location layer and both match columns as
	/// objects, as the LocationMatchDisplayControl reads them.
	/// </summary>
	internal class LocationMatchControl : MatchLocationControl
	{
		/// <summary>
		/// Fills the lists for workLayer and selects the given location layer (null: none, when
		/// locations are not required) and the two match columns.
		/// </summary>
		public void Init(MapLayer workLayer, Layer locationLayer, string workLayerMatchColumnKey, string locationsMatchColumnKey, bool locationsRequired)
		{
			this.ShowNoLocation = !locationsRequired;
			if (!Init(workLayer))
				return;
			Init(locationLayer == null ? "" : locationLayer.Key, locationsMatchColumnKey, workLayerMatchColumnKey);
		}

		/// <summary>
		/// Null for the "no locations" entry.
		/// </summary>
		public Layer LocationLayer
		{
			get
			{
				string key = LocationLayerKey;
				if (key == "" || !MapLayer.Layer.Project.ResourceExists(key))
					return null;
				return (Layer)MapLayer.Layer.Project.GetResource(key);
			}
		}

		/// <summary>
		/// Null when no location layer or no column is chosen.
		/// </summary>
		public UnloadedColumn LocationMatchColumn
		{
			get
			{
				Layer layer = LocationLayer;
				if (layer == null)
					return null;
				UnloadedColumnCollection cols = layer.GetUnloadedColumns();
				return cols.Exist(LocationColumnKey) ? cols[LocationColumnKey] : null;
			}
		}

		/// <summary>
		/// Null when no column is chosen.
		/// </summary>
		public Column WorkLayerMatchColumn
		{
			get
			{
				string key = TargetColumnKey;
				if (key == "" || !MapLayer.Layer.Columns.Exist(key))
					return null;
				return MapLayer.Layer.Columns[key];
			}
		}
	}
}
