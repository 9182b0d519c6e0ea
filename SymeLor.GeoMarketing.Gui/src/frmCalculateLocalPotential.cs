/*
 * Lets the user pick a layer of one of two potential-calculation types, a background project tied
 * to a routing provider, and whether only selected objects are used. The caller must call
 * Initialize after construction and show the dialog only when it returns true. Initialize fills
 * both combo boxes from the running application and preselects the layer that was active in the
 * layer table or work layer. After the dialog closes, the caller reads SourceLayer,
 * BackgroundProject and OnlySelected, which read the controls directly.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api.Routing;

namespace SymeLor.GeoMarketing.Gui
{
	internal class frmCalculateLocalPotential : DefaultModalFormBase
	{
		private System.ComponentModel.IContainer components;
		private Button btnCancel;
		private Button btnOK;
		private ComboBox cbDataLayer;
		private ComboBox cbBackgroundProject;
		private CheckBox ckbOnlySelected;
		private Label label1;
		private Label label2;


		/// <summary>
		/// Eingabe des Hintergrundprojekts als BackgroundProject
		/// </summary>
		public SymeLor.GeoMarketing.Api.BackgroundProject BackgroundProject
		{
			// Null when nothing is selected; Initialize selects an entry in this combo box
			// whenever it returns true.
			get { return (SymeLor.GeoMarketing.Api.BackgroundProject) cbBackgroundProject.SelectedItem; }
		}

		/// <summary>
		/// Eingabe der Datenbasis als Layer
		/// </summary>
		public SymeLor.GeoMarketing.Api.Layer SourceLayer
		{
			get { return (SymeLor.GeoMarketing.Api.Layer) cbDataLayer.SelectedItem; }
		}


		/// <summary>
		/// Eingabe, ob nur selektierte bzw. alle Objekte genutzt werden sollen
		/// </summary>
		public bool OnlySelected 
		{
			get { return this.ckbOnlySelected.Checked; }
		}


		public frmCalculateLocalPotential()
		{
			InitializeComponent();
			InitStrings();
		}


		private void InitStrings()
		{
			this.HelpTopic = "potenziallayer_berechnen.htm";
			
			this.btnOK.Text = GuiManager.StringTable.Get("ButtonText_OK");
			this.btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
		}


		public bool Initialize()
		{
			//---Layer in ComboBox einfügen

			//falls möglich, Layer suchen, durch den das Layout gestartet wurde
			Layer preselectedLayer = null;
			// The active layer table takes priority over the active work layer, and either one
			// counts only if its layer has one of the two accepted types.
			if (GuiComponentAccessor.Instance.ActivatedLayerTable != null)
			{
				if (GuiComponentAccessor.Instance.ActivatedLayerTable.Type == LayerType.PixelPlus50urDeResCalcPot 
						|| GuiComponentAccessor.Instance.ActivatedLayerTable.Type == LayerType.MultiPixelPlus50urDeResCalcPot)
				{
					preselectedLayer = GuiComponentAccessor.Instance.ActivatedLayerTable;
				}
			} 
			
			if (preselectedLayer == null && GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
			{
				if (GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.Type == LayerType.PixelPlus50urDeResCalcPot 
						|| GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer.Type == LayerType.MultiPixelPlus50urDeResCalcPot)
				{
					preselectedLayer = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer;
				}
			}

			//sonst normale Suche nach geeigneten Layern
			foreach (SymeLor.GeoMarketing.Api.Layer layer in GuiComponentAccessor.Instance.RegioApplication.Project.Layers)
			{
				if (layer.Type == LayerType.PixelPlus50urDeResCalcPot || layer.Type == LayerType.MultiPixelPlus50urDeResCalcPot  )
				{
					bool closeAfterUse = false;
					try
					{
						// A layer that isn't open locally is loaded only for this check and closed
						// again in the finally block, so its open state is left as found; the
						// finally block also runs on the continue below.
						if (!layer.IsLocalOpen)
						{
							closeAfterUse = true;
							layer.Project.LoadResource(layer);
						}

						// A layer is listed only if it holds objects and has at least one column
						// that isn't an ID column; the break stops the same layer from being added
						// once per such column.
						if(layer.ObjectCount == 0) continue;
				
						foreach (SymeLor.GeoMarketing.Api.Column column in layer.Columns)
						{
							if (!column.IsIdColumn )
							{
								this.cbDataLayer.Items.Add(layer);
								break;
							}
						}
					}
					finally
					{
						if (closeAfterUse) layer.Project.CloseResource(layer);
					}
				}
			}

			// The preselected layer is chosen only if it passed the filter above; otherwise index
			// 0 is used, which is the alphabetically first display text because the combo box is
			// sorted.
			if (this.cbDataLayer.Items.Count > 0 && preselectedLayer != null && this.cbDataLayer.Items.Contains(preselectedLayer))
			{
				this.cbDataLayer.SelectedItem = preselectedLayer;
			}
			else if (this.cbDataLayer.Items.Count > 0)
			{
				this.cbDataLayer.SelectedIndex = 0;
			}

			//falls keine geeigneten Layer im Projekt vorhanden sind, abbrechen
			if (cbDataLayer.Items.Count == 0)
			{
				return false;
			}

			//falls im Projekt kein Routing vorhanden ist, abbrechen
			if (!GuiComponentAccessor.Instance.RegioApplication.IsRouterPresent)
			{
				return false;
			}

			//---BackgroundProjects in ComboBox aufnehmen
			foreach (IRoutingProvider routingProvider in GuiComponentAccessor.Instance.RegioApplication.RouterApi.GetProviders())
			{
				// Each provider's router is mapped to its internal project, and only background
				// projects whose InternalProject is that same instance are offered; the comparison
				// is by reference because both operands are interface-typed.
				SymeLor.GeoMarketing.Interfaces.IProject internalProject = ((SymeLor.GeoMarketing.Interfaces.IProjectMember) routingProvider.InternalRouter).Project;

				foreach (BackgroundProject backgroundProject in GuiComponentAccessor.Instance.RegioApplication.BackgroundProjectTree.AvailableBackgroundProjects)
				{
					if (backgroundProject.InternalProject == internalProject)
					{
						cbBackgroundProject.Items.Add(backgroundProject); 
					}
				}
			}

			if (this.cbBackgroundProject.Items.Count > 0)
			{
				this.cbBackgroundProject.SelectedIndex = 0;
			}
			else
			{
				// Unlike the two earlier exits, this one tells the user why the dialog can't be
				// shown.
				GuiMessages.ShowMessage( GuiManager.StringTable.Get("NoBackgroundProjectsAvailable"));
				return false;
			}
			
			//nur ausgewählte Datenobjekte nutzen
			if (preselectedLayer != null && preselectedLayer.IsAnySelected())
				this.ckbOnlySelected.Checked = true;
			else
				this.ckbOnlySelected.Checked = false;

			return true;
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCalculateLocalPotential));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.cbDataLayer = new System.Windows.Forms.ComboBox();
			this.cbBackgroundProject = new System.Windows.Forms.ComboBox();
			this.ckbOnlySelected = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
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
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// cbDataLayer
			// 
			this.cbDataLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDataLayer.FormattingEnabled = true;
			resources.ApplyResources(this.cbDataLayer, "cbDataLayer");
			this.cbDataLayer.Name = "cbDataLayer";
			this.cbDataLayer.Sorted = true;
			// 
			// cbBackgroundProject
			// 
			this.cbBackgroundProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbBackgroundProject.FormattingEnabled = true;
			resources.ApplyResources(this.cbBackgroundProject, "cbBackgroundProject");
			this.cbBackgroundProject.Name = "cbBackgroundProject";
			this.cbBackgroundProject.Sorted = true;
			// 
			// ckbOnlySelected
			// 
			resources.ApplyResources(this.ckbOnlySelected, "ckbOnlySelected");
			this.ckbOnlySelected.Name = "ckbOnlySelected";
			this.ckbOnlySelected.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// frmCalculateLocalPotential
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cbBackgroundProject);
			this.Controls.Add(this.cbDataLayer);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.ckbOnlySelected);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "frmCalculateLocalPotential";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

	}
}
