/*
 * Hosts a portfolio presentation editor inside an Infragistics tab control with one own tab and
 * connects it to the presentation dialog framework of its base class. Nearly every override
 * forwards to the embedded PortfolioPresentationControl, which holds the map layer, description
 * and sizing info, so Init has to run first. Init also resizes this control so the tab page fits
 * the editor's reported height. SetPresentationToMapLayer applies the description inside a layout
 * transaction, records it with its x and y column keys in the DialogManager, stores it in the
 * DirtyChecker and activates the portfolio presentation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Presentations.Version13;
using SymeLor.GeoMarketing.Gui.Presentations.CommonControls;
using Infragistics.Win;
using Infragistics.Win.UltraWinTabControl;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
	/// <summary>
	/// Summary description for PortfolioPresentationControl_v13.
	/// </summary>
	internal class PortfolioPresentationControl_v13 : PresentationBaseControl_v13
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
		/// Inner editor that holds the portfolio settings; every data operation of this class goes
		/// through it.
		/// </summary>
		private PortfolioPresentationControl portfolioPresentationControl1;

		public PortfolioPresentationControl_v13()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Without a GuiManager instance the constructor stops here, so the Data tab keeps its
			// resource text, no event handlers are attached and no help topic is set.
			if (GuiManager.Instance == null)
			{
				return;
			}

			// The text is cleared so the tab shows only the centered portfolio image, and the
			// localized name appears as its tooltip instead.
			ultraTabControl1.Tabs["Data"].Text = "";
			ultraTabControl1.Tabs["Data"].ToolTipText =
				GuiManager.StringTable.Get("TT_PresentationTab_Data",
				GuiTools.GetPresentationString(LayerPresentationType.Portfolio));
			ultraTabControl1.Tabs["Data"].Appearance.Image = GuiTools.GetPresentationImage(LayerPresentationType.Portfolio);
			ultraTabControl1.Tabs["Data"].Appearance.ImageHAlign = HAlign.Center;
			ultraTabControl1.Tabs["Data"].Appearance.ImageVAlign = VAlign.Middle;

			ultraTabControl1.SelectedTabChanged += new Infragistics.Win.UltraWinTabControl.SelectedTabChangedEventHandler(handle_ultraTabControl1_SelectedTabChanged);

			// Toolbar Event-Handler
			this.portfolioPresentationControl1.Toolbar.LegendSettingsClicked
				+= new EventHandler(handle_PresentationToolbar_ShowLegendSettingsClicked);

			HelpTopic = "portfolio.htm";

			this.InitForMergedFormatTabs(this.ultraTabControl1, "Data");
		}

		#region IPresentationControl Members

		public override bool Init(MapLayer mapLayer, bool showErrorMessage)
		{
			// The inner Init gets false before showErrorMessage; its result is returned unchanged
			// after the resize below.
			bool bRet = portfolioPresentationControl1.Init(mapLayer, false, showErrorMessage);

			// This presentation has a legend, this is depending on the fullscreen-mode.
			this.portfolioPresentationControl1.Toolbar.ButtonVisible_LegendSettings = !FullScreenManager.IsFullScreenActive;


			///////////////////////
			// adjust the dialog-height to the height of the portfolio-control
			///////////////////////

			// adjust height to the height of the portfolio-control
			int h = this.portfolioPresentationControl1.GetControlHeight();
			Size sz = this.ClientSize;
			// height of the presentation-control
			int deltaH = this.ultraTabControl1.Size.Height - this.ultraTabPageControl1.Size.Height;
			sz.Height = deltaH + h + 4; // 4 for the space around
			// Only the height is replaced; the width of the current client size is kept.
			this.ClientSize = sz;

			return bRet;
		}

		public override string InitializationErrorMessage
		{
			get
			{
				return this.portfolioPresentationControl1.InitializationErrorMessage;
			}
		}


		public override void SetPresentationToMapLayer()
		{
			// These two lines run outside the try, so an exception from reading the map layer or
			// from StartTransaction reaches the caller instead of HandleUnexpectedException.
			MapLayer ml = this.portfolioPresentationControl1.MapLayer;

			ml.Map.Layout.StartTransaction("TA_MapLayer_SetPresentation");
			try
			{
				PortfolioPresentationDescription pd = this.portfolioPresentationControl1.PresentationDescription;
				ml.Presentations.Portfolio.Initialize(pd, this.portfolioPresentationControl1.SizingInfo);

				// remember description of initialized map
				DialogManager.Instance.AddPortfolioPresentationDescription(ml.Layer.Key, pd.xColumnKey, pd.yColumnKey, pd);

				// after init

				// remember data for controlling dirty-behaviour
				DirtyChecker.SetInitialData(ml, pd, this.portfolioPresentationControl1.SizingInfo);

				// activate the Presentation
				ml.Presentations.Portfolio.Activate();
				// Commit is reached only when Initialize, both records and Activate all succeeded.
				ml.Map.Layout.CommitTransaction();
			}
			catch (Exception ex)
			{
				// The layout changes of the transaction are undone, and the exception is reported
				// here and not rethrown, so callers do not see it.
				ml.Map.Layout.RollbackTransaction();
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		/// <summary>
		/// Example: for a PostCodes layer Pen and Unknown return true while Fill and Font return
		/// false; for Points only Unknown is true; any other layer type returns false for every
		/// format.
		/// </summary>
		public override bool IsFormatTypeVisible(FormatType formatType)
		{
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.PostCodes)
			{
				if (formatType == FormatType.Pen
					|| formatType == FormatType.Unknown)
				{
					return true;
				}
			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
			{
				if (formatType == FormatType.Unknown)
				{
					return true;
				}
			}
			return false;
		}

		public override bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
		{
			return portfolioPresentationControl1.UpdateAfterColumnsChanged(layer);
		}

		/// <summary>
		/// Changes of the map layer filter are passed to the inner editor, which returns the
		/// result.
		/// </summary>
		public override bool UpdateAfterMaplayerFilterChanged(MapLayer mapLayer)
		{
			return portfolioPresentationControl1.UpdateAfterMaplayerFilterChanged(mapLayer);
		}

		public override bool UpdateAfterLayerContentChanged(Layer layer)
		{
			// A change of layer content reaches the inner editor as an object-count change.
			return portfolioPresentationControl1.UpdateAfterLayerObjectCountChanged(layer);
		}


		public override bool HasAnyTextboxFocus()
		{
			return this.portfolioPresentationControl1.HasAnyTextboxFocus();
		}

		#endregion


		/// <summary>
		/// Each branch sets the visibility of the Fill, Pen, Unknown and Font tabs for one layer
		/// type, with Unknown visible in both; for any other layer type the tabs are left as they
		/// were.
		/// </summary>
		protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
		{
			if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.PostCodes)
			{
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Pen, true);
				formatControl.SetTabVisible(FormatType.Fill, false);
				formatControl.SetTabVisible(FormatType.Unknown, true);
				formatControl.SetTabVisible(FormatType.Font, false);
			}
			else if (portfolioPresentationControl1.MapLayer.Layer.Type == LayerType.Points)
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
				this.portfolioPresentationControl1.UpdateDirtyState();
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
			this.ShowLegendSettings(this.portfolioPresentationControl1.MapLayer);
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortfolioPresentationControl_v13));
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
            this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
            this.portfolioPresentationControl1 = new SymeLor.GeoMarketing.Gui.Presentations.PortfolioPresentationControl();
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
            this.ultraTabPageControl1.Controls.Add(this.portfolioPresentationControl1);
            this.ultraTabPageControl1.Name = "ultraTabPageControl1";
            // 
            // portfolioPresentationControl1
            // 
            resources.ApplyResources(this.portfolioPresentationControl1, "portfolioPresentationControl1");
            this.portfolioPresentationControl1.Name = "portfolioPresentationControl1";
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
            // PortfolioPresentationControl_v13
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(250)))), ((int)(((byte)(254)))));
            this.Controls.Add(this.ultraTabControl1);
            this.Name = "PortfolioPresentationControl_v13";
            resources.ApplyResources(this, "$this");
            this.ultraTabPageControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
            this.ultraTabControl1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
