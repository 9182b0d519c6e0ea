namespace SymeLor.GeoMarketing.Gui.Presentations
{
	using System;
	using System.Windows.Forms;
	using SymeLor.GeoMarketing.Api;
	using SymeLor.GeoMarketing.Shared;

	/// <summary>
	/// Dialog to create a star characteristics presentation
	/// </summary>
	internal class frmStarCharPresentation : DefaultModalFormBase
	{
		/// <summary>
		/// Button Cancel
		/// </summary>
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Button OK
		/// </summary>
		private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// Variable de estado del sistema necesaria para el diseñador
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The legend control
		/// </summary>
		private CategoryLegendControl categoryLegendControl1;

		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl3;

		/// <summary>
		/// The control for mathing the location
		/// </summary>
		private SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl matchLocationControl1;

		/// <summary>
		/// The control to present the star charactersitics
		/// </summary>
		private StarCharPresentationControl starCharPresentationControl1;

		/// <summary>
		/// Initializes a new instance of the <see cref="frmStarCharPresentation"/> class.
		/// </summary>
		public frmStarCharPresentation()
		{
			InitializeComponent();
			this.HelpTopic = "StarCharPresentation.htm";
			initStrings();
		}

		#region " Windows-Schnittstelle: Init-String automatisch setzen "
		/// <summary>
		/// Initializes the strings.
		/// </summary>
		private void initStrings()
		{
			btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}
		#endregion

		/// <summary>
		/// Inits the presentation with the specified layer.
		/// </summary>
		/// <param name="maplayer">The maplayer.</param>
		/// <returns>Ok if it goes well</returns>
		public bool init(MapLayer maplayer)
		{
			if (!this.matchLocationControl1.Init(maplayer))
			{
				GuiMessages.ShowHint(GuiManager.StringTable.Get("NoPointLayerPresent"));
				return false;
			}
			bool bok = this.starCharPresentationControl1.Init(maplayer, true);
			if (bok)
				initLegend();

			return bok;
		}

		/// <summary>
		/// Bereinigen der verwendeten Ressourcen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStarCharPresentation));
			this.ultraTabPageControl3 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.starCharPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.StarCharPresentationControl();
			this.categoryLegendControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CategoryLegendControl();
			this.matchLocationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MatchLocationControl();
			this.ultraTabPageControl3.SuspendLayout();
			this.ultraTabPageControl1.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl3
			// 
			this.ultraTabPageControl3.Controls.Add(this.matchLocationControl1);
			resources.ApplyResources(this.ultraTabPageControl3, "ultraTabPageControl3");
			this.ultraTabPageControl3.Name = "ultraTabPageControl3";
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.starCharPresentationControl1);
			resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.categoryLegendControl1);
			resources.ApplyResources(this.ultraTabPageControl2, "ultraTabPageControl2");
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ultraTabControl1
			// 
			appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
			resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
			resources.ApplyResources(appearance1, "appearance1");
			((Infragistics.Shared.SubObjectBase)(appearance1)).ForceApplyResources = "FontData|";
			this.ultraTabControl1.Appearance = appearance1;
			appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
			resources.ApplyResources(appearance2.FontData, "appearance2.FontData");
			resources.ApplyResources(appearance2, "appearance2");
			((Infragistics.Shared.SubObjectBase)(appearance2)).ForceApplyResources = "FontData|";
			this.ultraTabControl1.ClientAreaAppearance = appearance2;
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl3);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			ultraTab3.TabPage = this.ultraTabPageControl3;
			resources.ApplyResources(ultraTab3, "ultraTab1");
			((Infragistics.Shared.SubObjectBase)(ultraTab3)).ForceApplyResources = "";
			ultraTab1.TabPage = this.ultraTabPageControl1;
			resources.ApplyResources(ultraTab1, "ultraTab2");
			((Infragistics.Shared.SubObjectBase)(ultraTab1)).ForceApplyResources = "";
			ultraTab2.TabPage = this.ultraTabPageControl2;
			resources.ApplyResources(ultraTab2, "ultraTab3");
			((Infragistics.Shared.SubObjectBase)(ultraTab2)).ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab3,
            ultraTab1,
            ultraTab2});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// starCharPresentationControl1
			// 
			resources.ApplyResources(this.starCharPresentationControl1, "starCharPresentationControl1");
			this.starCharPresentationControl1.Name = "starCharPresentationControl1";
			this.starCharPresentationControl1.StarCharacteristicsPresentationDescriptionChanged += new System.EventHandler(this.starCharControl1_StarCharacteristicsPresentationDescriptionChanged);
			this.starCharPresentationControl1.AskForMatching += new System.EventHandler(this.starCharControl1_AskForMatching);
			// 
			// categoryLegendControl1
			// 
			this.categoryLegendControl1.LegendColumnCount = 1;
			resources.ApplyResources(this.categoryLegendControl1, "categoryLegendControl1");
			this.categoryLegendControl1.Name = "categoryLegendControl1";
			this.categoryLegendControl1.ShowLegend = false;
			this.categoryLegendControl1.SubTitle = "Ein Untertitel";
			this.categoryLegendControl1.Title = "Ein Titel";
			this.categoryLegendControl1.UseDefaultText = true;
			this.categoryLegendControl1.LegendChanged += new System.EventHandler(this.categoryLegendControl1_LegendChanged);
			// 
			// matchLocationControl1
			// 
			resources.ApplyResources(this.matchLocationControl1, "matchLocationControl1");
			this.matchLocationControl1.LocationColumnKey = "-2147483648";
			this.matchLocationControl1.LocationLayerKey = GuiStrings.CreateCirclesFinishedStepTitle;
			this.matchLocationControl1.Name = "matchLocationControl1";
			this.matchLocationControl1.ShowNoLocation = false;
			this.matchLocationControl1.TargetColumnKey = GuiStrings.CreateCirclesFinishedStepTitle;
			this.matchLocationControl1.MatchingChanged += new System.EventHandler(this.matchLocationControl1_MatchingChanged);
			// 
			// frmStarCharPresentation
			// 
			this.AcceptButton = this.btnOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.ultraTabControl1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmStarCharPresentation";
			this.ultraTabPageControl3.ResumeLayout(false);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Handles the Click event of the btnOK control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void btnOK_Click(object sender, EventArgs e)
		{
			try
			{
				// gather data from control

				StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.PresentationDescription;
				desc.LegendColumns = categoryLegendControl1.LegendColumnCount;
				desc.LegendRangeStringsFont = categoryLegendControl1.CategoryFont;
				desc.LegendSubtitle = categoryLegendControl1.SubTitle;
				desc.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;
				desc.LegendTitle = categoryLegendControl1.Title;
				desc.LegendTitleFont = categoryLegendControl1.TitleFont;
				desc.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

				starCharPresentationControl1.MapLayer.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					// set properties
					starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.Initialize(desc);
					DialogManager.Instance.AddStarCharacteristicsPresentationDescription(starCharPresentationControl1.MapLayer.Layer.Key, desc.LocationLayerKey, desc.LocationGroupColumnKey, desc.GroupColumnKey, desc);

					// activate and legend visible
					starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.Activate();
					starCharPresentationControl1.MapLayer.IsLegendVisible = categoryLegendControl1.ShowLegend;
					starCharPresentationControl1.MapLayer.Map.Layout.CommitTransaction();
				}
				catch
				{
					starCharPresentationControl1.MapLayer.Map.Layout.RollbackTransaction();
					throw;
				}

				Close();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Initializes the legend.
		/// </summary>
		private void initLegend()
		{
			StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.PresentationDescription;

			//eye legend
			bool bShowLegend = false;
			if (starCharPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.StarCharacteristics)
			{
				bShowLegend = true;
			}
			else
			{
				bShowLegend = starCharPresentationControl1.MapLayer.IsLegendVisible;
			}
			categoryLegendControl1.ShowLegend = bShowLegend;

			//title
			categoryLegendControl1.Title = desc.LegendTitle;
			categoryLegendControl1.TitleFont = desc.LegendTitleFont;

			//subtitle
			categoryLegendControl1.SubTitle = desc.LegendSubtitle;
			categoryLegendControl1.SubTitleFont = desc.LegendSubtitleFont;

			//use default
			categoryLegendControl1.UseDefaultText = desc.UseDefaultLegendText;

			//category text format
			categoryLegendControl1.CategoryFont = desc.LegendRangeStringsFont;

			//legend columns
			categoryLegendControl1.LegendColumnCount = desc.LegendColumns;

			//show object count
			categoryLegendControl1.ShowObjectCount = desc.ShowLegendObjectCounts;
		}

		/// <summary>
		/// Handles the LegendChanged event of the categoryLegendControl1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void categoryLegendControl1_LegendChanged(object sender, EventArgs e)
		{
			try
			{
				StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.PresentationDescription;
				if (categoryLegendControl1.UseDefaultText && !desc.UseDefaultLegendText)
				{
					desc = starCharPresentationControl1.MapLayer.Presentations.StarCharacteristics.GetDefaultLegendTexts(desc);
					categoryLegendControl1.Title = desc.LegendTitle;
					categoryLegendControl1.SubTitle = desc.LegendSubtitle;
				}
				else
				{
					desc.LegendTitle = categoryLegendControl1.Title;
					desc.LegendSubtitle = categoryLegendControl1.SubTitle;
				}

				desc.LegendTitle = categoryLegendControl1.Title;
				desc.LegendTitleFont = categoryLegendControl1.TitleFont;
				desc.LegendSubtitle = categoryLegendControl1.SubTitle;
				desc.LegendSubtitleFont = categoryLegendControl1.SubTitleFont;
				desc.LegendRangeStringsFont = categoryLegendControl1.CategoryFont;
				desc.LegendColumns = categoryLegendControl1.LegendColumnCount;
				desc.UseDefaultLegendText = categoryLegendControl1.UseDefaultText;
				desc.ShowLegendObjectCounts = categoryLegendControl1.ShowObjectCount;

				starCharPresentationControl1.PresentationDescription = desc;
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Handles the StarCharacteristicsPresentationDescriptionChanged event of the starCharControl1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void starCharControl1_StarCharacteristicsPresentationDescriptionChanged(object sender, EventArgs e)
		{
			try
			{
				initLegend();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Handles the MatchingChanged event of the matchLocationControl1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void matchLocationControl1_MatchingChanged(object sender, EventArgs e)
		{
			try
			{
				StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.PresentationDescription;
				desc.LocationLayerKey = matchLocationControl1.LocationLayerKey;
				desc.LocationGroupColumnKey = matchLocationControl1.LocationColumnKey;
				if (matchLocationControl1.TargetColumnKey != desc.GroupColumnKey)
				{
					desc.GroupColumnKey = matchLocationControl1.TargetColumnKey;
					desc.Values = new object[0];
				}
				starCharPresentationControl1.PresentationDescription = desc;
				starCharPresentationControl1.RereadDescription();
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Handles the AskForMatching event of the starCharControl1 control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void starCharControl1_AskForMatching(object sender, EventArgs e)
		{
			try
			{
				bool result = this.matchLocationControl1.Init(this.starCharPresentationControl1.PresentationDescription.LocationLayerKey, this.starCharPresentationControl1.PresentationDescription.LocationGroupColumnKey, this.starCharPresentationControl1.PresentationDescription.GroupColumnKey);
				if (result)
				{
					StarCharacteristicsPresentationDescription desc = starCharPresentationControl1.PresentationDescription;
					desc.Values = new object[0];
					starCharPresentationControl1.PresentationDescription = desc;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
