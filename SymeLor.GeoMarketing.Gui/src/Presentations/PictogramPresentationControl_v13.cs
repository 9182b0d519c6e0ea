/*
 * Hosts a pictogram presentation editor inside an Infragistics tab control with one own tab and
 * connects it to the presentation dialog framework of its base class. Most members forward to the
 * embedded PictogramPresentationControl, which holds the map layer, the presentation description
 * and the sizing info, so Init has to run before the overrides that read its MapLayer.
 * SetPresentationToMapLayer applies the edited description inside one layout transaction, records
 * it with the DialogManager and the DirtyChecker, then activates the pictogram presentation. The
 * layer type of that map layer decides which format tabs are offered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.Pictogram;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Summary description for PictogramPresentationControl_v13.
	/// </summary>
	internal class PictogramPresentationControl_v13 : PresentationBaseControl_v13
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Tab control whose own tab has the key "Data"; the constructor and the tab-change handler
		/// look that tab up by this key.
		/// </summary>
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		/// <summary>
		/// Inner editor that holds the pictogram settings; every data operation of this class goes
		/// through it.
		/// </summary>
		private PictogramPresentationControl pictogramPresentationControl1;


		public PictogramPresentationControl_v13()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Without a GuiManager instance the constructor stops here, so the Data tab keeps its
			// resource text, no event handlers are attached and no help topic is set.
			if (GuiManager.Instance == null)
			{
				return;
			}

			// The text is cleared so the tab shows only the centered pictogram image, and the
			// localized name appears as its tooltip instead.
			ultraTabControl1.Tabs["Data"].Text = "";
			ultraTabControl1.Tabs["Data"].ToolTipText =
				GuiManager.StringTable.Get("TT_PresentationTab_Data",
				GuiTools.GetPresentationString(LayerPresentationType.Pictogram));
			ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Pictogram);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = VAlign.Middle;

			ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

			// Toolbar Event-Handler
			this.pictogramPresentationControl1.Toolbar.LegendSettingsClicked
				+= new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);

			HelpTopic = "piktogramme.htm";

			// The key of the Data tab is passed to the base class together with the tab control,
			// for its handling of the merged format tabs.
			this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
		}

		#region IPresentationControl Members

		/// <summary>
		/// The inner control's result is returned unchanged; the legend-settings button is visible
		/// only outside full-screen mode, and this is decided on each Init call, not when
		/// full-screen mode changes later.
		/// </summary>
		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			bool bRet = pictogramPresentationControl1.Init(mapLayer, showErrorMessage);

			// This presentation has a legend, this is depending on the fullscreen-mode.
			this.pictogramPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;

			return bRet;
		}

			
		public override string InitializationErrorMessage
		{
			get
			{
				return this.pictogramPresentationControl1.InitializationErrorMessage;
			}
		}


		public override void SetPresentationToMapLayer()
		{
			// The outer catch receives the exception rethrown after rollback and reports it, so
			// callers never see it; a failure while reading the inner control or in
			// StartTransaction also lands here, with no rollback.
			try
			{
				PictogramPresentationDescription ppd = this.pictogramPresentationControl1.PresentationDescription;
				MapLayer ml = this.pictogramPresentationControl1.MapLayer;

				// Initialize, the DialogManager and DirtyChecker records and the activation share
				// one layout transaction; CommitTransaction runs only if every step before it
				// succeeded.
				ml.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
				try
				{
					ml.Presentations.Pictogram.Initialize(ppd, this.pictogramPresentationControl1.SizingInfo);

					// remember description of initialized map
					DialogManager.Instance.AddPictogramPresentationDescription(ml.Layer.Key, ppd);

					// after init

					// remember data for controlling dirty-behaviour
					DirtyChecker.SetInitialData(ml, ppd, this.pictogramPresentationControl1.SizingInfo);

					// activate the Presentation
					ml.Presentations.Pictogram.Activate();
					ml.Map.Layout.CommitTransaction();
				}
				catch
				{
					// Any failure after the transaction started undoes its layout changes, then
					// the throw hands the original exception to the outer handler.
					ml.Map.Layout.RollbackTransaction();
					throw;
				}
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Example: for a Points layer Pen and Unknown return true while Fill and Font return
		/// false; for Rings only Unknown is true; for a layer type not listed every format returns
		/// false.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.PostCodes)
			{
				return (formatType == FormatType.Fill
					|| formatType == FormatType.Pen
					|| formatType == FormatType.Unknown);
			}
			else if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				return (formatType == FormatType.Pen
					|| formatType == FormatType.Unknown);
			}
			else if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.Rings)
			{
				return (formatType == FormatType.Unknown);
			}
			return false;
		}

		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return pictogramPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		public override bool HasAnyTextboxFocus()
		{
			return this.pictogramPresentationControl1.HasAnyTextboxFocus();
		}
			
		#endregion


		/// <summary>
		/// Each branch sets the visibility of the Fill, Pen, Unknown and Font tabs for one layer
		/// type, with Unknown visible in every branch; for a layer type not listed the tabs are
		/// left as they were.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.PostCodes)
			{
				formatControl.SetTabVisible(FormatType.Fill, true);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Unknown, true);
				formatControl.SetTabVisible(FormatType.Font, false);
			}
			else if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Unknown, true);
				formatControl.SetTabVisible(FormatType.Font, false);
			}
			else if (pictogramPresentationControl1.MapLayer.Layer.Type == LayerType.Rings)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, false);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Unknown, true);
				formatControl.SetTabVisible(FormatType.Font, false);
			}
		}

		/// <summary>
		/// Updates the shared format controls if switched to Data-Tab or Settings-Tab
		/// </summary>
		private void handle_ultraTabControl1_SelectedTabChanged(object sender, SelectedTabChangedEventArgs e)
		{
			if (e.Tab == null)
			{
				return;
			}

			// The newly selected tab refreshes the dirty state of what it shows: Data the inner
			// editor, the settings tab the attached settings control, and any other tab the
			// attached format control; the last two are skipped when nothing is attached.
			if (e.Tab.Key == "Data")
			{
				this.pictogramPresentationControl1.UpdateDirtyState();
			}
			else if (e.Tab.Key == TAB_KEY_SETTINGS)
			{
				if (_attachedSettingsControl != null)
				{
					_attachedSettingsControl.UpdateDirtyState();
				}
			}
			else
			{
				if (AttachedFormatControl != null)
				{
					AttachedFormatControl.UpdateDirtyState();
				}
			}
		}

		private void handle_PresentationToolbar_ShowLegendSettingsClicked(object sender, EventArgs e)
		{
			this.ShowLegendSettings(this.pictogramPresentationControl1.MapLayer);
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; base.Dispose runs both when disposing
			// and when not.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PictogramPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.pictogramPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.Pictogram.PictogramPresentationControl();
            this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
            this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
            this.ultraTabPageControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
            this.ultraTabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ultraTabPageControl1
            // 
            resources.ApplyResources(this.ultraTabPageControl1, "ultraTabPageControl1");
            this.ultraTabPageControl1.Controls.Add(this.pictogramPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // pictogramPresentationControl1
            // 
            resources.ApplyResources(this.pictogramPresentationControl1, "pictogramPresentationControl1");
            this.pictogramPresentationControl1.Name = "pictogramPresentationControl1";
            // 
            // ultraTabControl1
            // 
            appearance1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            appearance1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(226)))), ((int)(((byte)(230)))), ((int)(((byte)(234)))));
            appearance1.ThemedElementAlpha = Infragistics.Win.Alpha.Transparent;
            this.ultraTabControl1.Appearance = appearance1;
            appearance2.ThemedElementAlpha = Infragistics.Win.Alpha.Opaque;
            this.ultraTabControl1.ClientAreaAppearance = appearance2;
            this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
            this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
            resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
            this.ultraTabControl1.Name = "ultraTabControl1";
            this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
            this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Excel;
            ultraTab1.Key = "Data";
            ultraTab1.TabPage = this.ultraTabPageControl1;
            resources.ApplyResources(ultraTab1, "ultraTab1");
            ultraTab1.ForceApplyResources = "";
            this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
            ultraTab1});
            this.ultraTabControl1.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // ultraTabSharedControlsPage1
            // 
            resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
            this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
            // 
            // PictogramPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "PictogramPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
