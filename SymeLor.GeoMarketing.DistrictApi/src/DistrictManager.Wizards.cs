using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui;
using SymeLor.GeoMarketing.DistrictApi.ReportWizard;

namespace SymeLor.GeoMarketing.DistrictApi
{
	internal partial class DistrictManager
	{
		/// <summary>
		/// The district report of an owner layer of the activated map (the work layer when it is
		/// one), made by the district report wizard.
		/// </summary>
		partial void mcRegionReport()
		{
			Map map = GuiComponentAccessor.Instance.ActivatedMap;
			List<MapLayer> ownerLayers = new List<MapLayer>();
			if (map != null)
			{
				foreach (MapLayer ml in map.MapLayers)
				{
					if (ml.Layer.MemberLayer != null)
						ownerLayers.Add(ml);
				}
			}
			if (ownerLayers.Count == 0)
			{
				MessageBox.Show(StringTable.Get("Msg_NoOwnerLayer"), StringTable.Get("MsgTitle_Hint"), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			ReportManager rm = new ReportManager(_RegioApp);
			rm.AvailableMapLayers = ownerLayers;
			rm.DistrictBackend = DistrictFacade;
			rm.StartMap = map;
			rm.StartLayout = map.Layout;
			if (map.WorkLayer != null && ownerLayers.Contains(map.WorkLayer))
				rm.OwnerMapLayer = map.WorkLayer;
			DistrictReportWizard wizard = new DistrictReportWizard(rm);
			try
			{
				wizard.ShowDialog(GuiComponentAccessor.Instance.MdiParent);
			}
			finally
			{
				rm.CleanUpLayouts();
				wizard.Dispose();
			}
		}

		/// <summary>
		/// The statistics report (column statistics, histograms and the table) of the work layer,
		/// written into a chosen folder.
		/// </summary>
		partial void mcStatisticReport()
		{
			MapLayer workLayer = GetWorkLayer();
			if (workLayer == null)
				return;
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.SelectedPath = _RegioApp.Settings.ExportPath;
				if (dlg.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				LayerReportGenerator.CreateLayerReport(workLayer.Layer, true, true, dlg.SelectedPath);
			}
		}

		/// <summary>
		/// The district wizard on the work layer of the activated map; without a map the wizard
		/// makes a new layout, which is shown when the wizard is finished.
		/// </summary>
		partial void mcGenerateWizard()
		{
			Map map = GuiComponentAccessor.Instance.ActivatedMap;
			DistrictWizard.DistrictWizard wizard = new DistrictWizard.DistrictWizard(map != null ? map.WorkLayer : null, DistrictFacade);
			try
			{
				if (wizard.ShowDialog(GuiComponentAccessor.Instance.MdiParent) != DialogResult.OK)
					return;
				ShowOwnerLayer(wizard.CreatedLayout != null ? wizard.CreatedLayout.Maps[0] : map, wizard.DistrictHandler.BaseLayer);
				if (wizard.CreatedLayout != null)
					GuiComponentAccessor.Instance.SetResourceVisible(wizard.CreatedLayout, true);
			}
			finally
			{
				wizard.Dispose();
			}
		}
	}
}
