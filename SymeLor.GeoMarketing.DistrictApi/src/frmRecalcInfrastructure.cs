using System.Collections.Generic;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;

namespace SymeLor.GeoMarketing.DistrictApi
{
	/// <summary>
	/// Dialog of the recalculate infrastructure tool: the point layers of the map whose objects
	/// (city locations) the drive-time distance graph of the base layer is routed between
	/// (IDistrictFacade.CreateDistanceGraph).
	/// </summary>
	internal class frmRecalcInfrastructure : DefaultModalFormBase
	{
		private CheckedListBox clbLocationLayers = new CheckedListBox();
		private Button btnOk = new Button();
		private Button btnCancel = new Button();

		public frmRecalcInfrastructure(Map map)
		{
			HelpTopic = HelpTopics.RecalculateInfrastructures;
			Text = DistrictManager.StringTable.Get("tbDistrictRecalcInfrastructure_Caption");
			ClientSize = new System.Drawing.Size(320, 230);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			clbLocationLayers.SetBounds(10, 10, 300, 180);
			clbLocationLayers.CheckOnClick = true;
			foreach (MapLayer ml in map.MapLayers)
			{
				if (ml.Layer.Type == LayerType.Point && !clbLocationLayers.Items.Contains(ml.Layer))
					clbLocationLayers.Items.Add(ml.Layer, true);
			}
			btnOk.SetBounds(150, 200, 75, 23);
			btnOk.Text = DistrictManager.StringTable.Get("ButtonText_OK");
			btnOk.DialogResult = DialogResult.OK;
			btnCancel.SetBounds(235, 200, 75, 23);
			btnCancel.Text = DistrictManager.StringTable.Get("ButtonText_Cancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { clbLocationLayers, btnOk, btnCancel });
		}

		public Layer[] LocationLayers
		{
			get
			{
				List<Layer> result = new List<Layer>();
				foreach (Layer layer in clbLocationLayers.CheckedItems)
					result.Add(layer);
				return result.ToArray();
			}
		}
	}
}
