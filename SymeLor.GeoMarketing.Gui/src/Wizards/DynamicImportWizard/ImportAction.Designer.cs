namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	partial class ImportAction
	{

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportAction));
            this.cbImportLayer = new System.Windows.Forms.ComboBox();
            this.rbImport = new System.Windows.Forms.RadioButton();
            this.rbGeocodeNewLine = new System.Windows.Forms.RadioButton();
            this.lbLineLayerName = new System.Windows.Forms.Label();
            this.cbLineLayer = new System.Windows.Forms.ComboBox();
            this.tbLineLayerName = new System.Windows.Forms.TextBox();
            this.rbUpdateLine = new System.Windows.Forms.RadioButton();
            this.rbGeocodeNewPoint = new System.Windows.Forms.RadioButton();
            this.lbPointLayerName = new System.Windows.Forms.Label();
            this.cbPointLayer = new System.Windows.Forms.ComboBox();
            this.tbPointLayerName = new System.Windows.Forms.TextBox();
            this.rbUpdatePoint = new System.Windows.Forms.RadioButton();
            this.rbNewSourceGeometryLayer = new System.Windows.Forms.RadioButton();
            this.lbNewLayerName = new System.Windows.Forms.Label();
            this.cbSourceGeometryLayer = new System.Windows.Forms.ComboBox();
            this.tbSoureGeometryLayerName = new System.Windows.Forms.TextBox();
            this.rbUpdateSourceGeometry = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlGeocodePoint = new System.Windows.Forms.Panel();
            this.pnlGeocodeLine = new System.Windows.Forms.Panel();
            this.pnlGeocodeGeo = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1.SuspendLayout();
            this.pnlGeocodePoint.SuspendLayout();
            this.pnlGeocodeLine.SuspendLayout();
            this.pnlGeocodeGeo.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbImportLayer
            // 
            resources.ApplyResources(this.cbImportLayer, "cbImportLayer");
            this.cbImportLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.flowLayoutPanel1.SetFlowBreak(this.cbImportLayer, true);
            this.cbImportLayer.Name = "cbImportLayer";
            this.cbImportLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cb_SelectedIndexChanged);
            // 
            // rbImport
            // 
            resources.ApplyResources(this.rbImport, "rbImport");
            this.flowLayoutPanel1.SetFlowBreak(this.rbImport, true);
            this.rbImport.Name = "rbImport";
            this.rbImport.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // rbGeocodeNewLine
            // 
            resources.ApplyResources(this.rbGeocodeNewLine, "rbGeocodeNewLine");
            this.flowLayoutPanel1.SetFlowBreak(this.rbGeocodeNewLine, true);
            this.rbGeocodeNewLine.Name = "rbGeocodeNewLine";
            this.rbGeocodeNewLine.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // lbLineLayerName
            // 
            resources.ApplyResources(this.lbLineLayerName, "lbLineLayerName");
            this.lbLineLayerName.Name = "lbLineLayerName";
            // 
            // cbLineLayer
            // 
            resources.ApplyResources(this.cbLineLayer, "cbLineLayer");
            this.cbLineLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.flowLayoutPanel1.SetFlowBreak(this.cbLineLayer, true);
            this.cbLineLayer.Name = "cbLineLayer";
            this.cbLineLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cb_SelectedIndexChanged);
            // 
            // tbLineLayerName
            // 
            resources.ApplyResources(this.tbLineLayerName, "tbLineLayerName");
            this.tbLineLayerName.Name = "tbLineLayerName";
            this.tbLineLayerName.Leave += new System.EventHandler(this.Handle_tb_Leave);
            // 
            // rbUpdateLine
            // 
            resources.ApplyResources(this.rbUpdateLine, "rbUpdateLine");
            this.flowLayoutPanel1.SetFlowBreak(this.rbUpdateLine, true);
            this.rbUpdateLine.Name = "rbUpdateLine";
            this.rbUpdateLine.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // rbGeocodeNewPoint
            // 
            resources.ApplyResources(this.rbGeocodeNewPoint, "rbGeocodeNewPoint");
            this.flowLayoutPanel1.SetFlowBreak(this.rbGeocodeNewPoint, true);
            this.rbGeocodeNewPoint.Name = "rbGeocodeNewPoint";
            this.rbGeocodeNewPoint.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // lbPointLayerName
            // 
            resources.ApplyResources(this.lbPointLayerName, "lbPointLayerName");
            this.lbPointLayerName.Name = "lbPointLayerName";
            // 
            // cbPointLayer
            // 
            resources.ApplyResources(this.cbPointLayer, "cbPointLayer");
            this.cbPointLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.flowLayoutPanel1.SetFlowBreak(this.cbPointLayer, true);
            this.cbPointLayer.Name = "cbPointLayer";
            this.cbPointLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cb_SelectedIndexChanged);
            // 
            // tbPointLayerName
            // 
            resources.ApplyResources(this.tbPointLayerName, "tbPointLayerName");
            this.tbPointLayerName.Name = "tbPointLayerName";
            this.tbPointLayerName.Leave += new System.EventHandler(this.Handle_tb_Leave);
            // 
            // rbUpdatePoint
            // 
            resources.ApplyResources(this.rbUpdatePoint, "rbUpdatePoint");
            this.flowLayoutPanel1.SetFlowBreak(this.rbUpdatePoint, true);
            this.rbUpdatePoint.Name = "rbUpdatePoint";
            this.rbUpdatePoint.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // rbNewSourceGeometryLayer
            // 
            resources.ApplyResources(this.rbNewSourceGeometryLayer, "rbNewSourceGeometryLayer");
            this.flowLayoutPanel1.SetFlowBreak(this.rbNewSourceGeometryLayer, true);
            this.rbNewSourceGeometryLayer.Name = "rbNewSourceGeometryLayer";
            this.rbNewSourceGeometryLayer.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // lbNewLayerName
            // 
            resources.ApplyResources(this.lbNewLayerName, "lbNewLayerName");
            this.lbNewLayerName.Name = "lbNewLayerName";
            // 
            // cbSourceGeometryLayer
            // 
            resources.ApplyResources(this.cbSourceGeometryLayer, "cbSourceGeometryLayer");
            this.cbSourceGeometryLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.flowLayoutPanel1.SetFlowBreak(this.cbSourceGeometryLayer, true);
            this.cbSourceGeometryLayer.Name = "cbSourceGeometryLayer";
            this.cbSourceGeometryLayer.SelectedIndexChanged += new System.EventHandler(this.Handle_cb_SelectedIndexChanged);
            // 
            // tbSoureGeometryLayerName
            // 
            resources.ApplyResources(this.tbSoureGeometryLayerName, "tbSoureGeometryLayerName");
            this.tbSoureGeometryLayerName.Name = "tbSoureGeometryLayerName";
            // 
            // rbUpdateSourceGeometry
            // 
            resources.ApplyResources(this.rbUpdateSourceGeometry, "rbUpdateSourceGeometry");
            this.flowLayoutPanel1.SetFlowBreak(this.rbUpdateSourceGeometry, true);
            this.rbUpdateSourceGeometry.Name = "rbUpdateSourceGeometry";
            this.rbUpdateSourceGeometry.CheckedChanged += new System.EventHandler(this.Handle_rb_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.rbImport);
            this.flowLayoutPanel1.Controls.Add(this.cbImportLayer);
            this.flowLayoutPanel1.Controls.Add(this.rbGeocodeNewPoint);
            this.flowLayoutPanel1.Controls.Add(this.pnlGeocodePoint);
            this.flowLayoutPanel1.Controls.Add(this.rbUpdatePoint);
            this.flowLayoutPanel1.Controls.Add(this.cbPointLayer);
            this.flowLayoutPanel1.Controls.Add(this.rbGeocodeNewLine);
            this.flowLayoutPanel1.Controls.Add(this.pnlGeocodeLine);
            this.flowLayoutPanel1.Controls.Add(this.rbUpdateLine);
            this.flowLayoutPanel1.Controls.Add(this.cbLineLayer);
            this.flowLayoutPanel1.Controls.Add(this.rbNewSourceGeometryLayer);
            this.flowLayoutPanel1.Controls.Add(this.pnlGeocodeGeo);
            this.flowLayoutPanel1.Controls.Add(this.rbUpdateSourceGeometry);
            this.flowLayoutPanel1.Controls.Add(this.cbSourceGeometryLayer);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // pnlGeocodePoint
            // 
            resources.ApplyResources(this.pnlGeocodePoint, "pnlGeocodePoint");
            this.pnlGeocodePoint.Controls.Add(this.tbPointLayerName);
            this.pnlGeocodePoint.Controls.Add(this.lbPointLayerName);
            this.flowLayoutPanel1.SetFlowBreak(this.pnlGeocodePoint, true);
            this.pnlGeocodePoint.Name = "pnlGeocodePoint";
            // 
            // pnlGeocodeLine
            // 
            resources.ApplyResources(this.pnlGeocodeLine, "pnlGeocodeLine");
            this.pnlGeocodeLine.Controls.Add(this.tbLineLayerName);
            this.pnlGeocodeLine.Controls.Add(this.lbLineLayerName);
            this.flowLayoutPanel1.SetFlowBreak(this.pnlGeocodeLine, true);
            this.pnlGeocodeLine.Name = "pnlGeocodeLine";
            // 
            // pnlGeocodeGeo
            // 
            resources.ApplyResources(this.pnlGeocodeGeo, "pnlGeocodeGeo");
            this.pnlGeocodeGeo.Controls.Add(this.tbSoureGeometryLayerName);
            this.pnlGeocodeGeo.Controls.Add(this.lbNewLayerName);
            this.flowLayoutPanel1.SetFlowBreak(this.pnlGeocodeGeo, true);
            this.pnlGeocodeGeo.Name = "pnlGeocodeGeo";
            // 
            // ImportAction
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ImportAction";
            this.NextStep = "Step3";
            this.PreviousStep = "Step1";
            this.StepDescription = "Daten können auf verschiedene Weisen in RegioGraph gespeichert werden. Wählen Sie" +
    " eine Aktion, die zu Ihren Daten passt.";
            this.StepTitle = "Ziel auswählen";
            this.ShowStep += new SymeLor.GeoMarketing.Gui.DynamicWizard.ShowStepEventHandler(this.ImportAction_ShowStep);
            this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ImportAction_ValidateStep);
            this.SizeChanged += new System.EventHandler(this.ImportAction_SizeChanged);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.pnlGeocodePoint.ResumeLayout(false);
            this.pnlGeocodePoint.PerformLayout();
            this.pnlGeocodeLine.ResumeLayout(false);
            this.pnlGeocodeLine.PerformLayout();
            this.pnlGeocodeGeo.ResumeLayout(false);
            this.pnlGeocodeGeo.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

	}
}
