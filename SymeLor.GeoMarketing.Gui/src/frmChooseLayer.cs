/*
 * Modal dialog in which the user picks one layer of a project from a sorted drop-down list,
 * filtered by geometry type, optionally with a "new layer" text entry placed first. The caller
 * sets Project, the Show flags and PreSelectedLayerName, then calls Init before showing the form.
 * After the dialog closes, Layer holds the chosen layer, or null when the new-layer entry or
 * nothing is selected. Init appends items without clearing the list, so calling it twice
 * duplicates entries.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;
namespace SymeLor.GeoMarketing.Gui
{
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using ProjectResourceType = SymeLor.GeoMarketing.Api.ProjectResourceType;
	/// <summary>
	/// Zusammenfassung für frmChooseLayer.
	/// </summary>
	internal class frmChooseLayer : DefaultModalFormBase
	{
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox cbLayer;
		/// <summary>
		/// Defaults: all four layer types are listed, and the new-layer entry is hidden.
		/// </summary>
		private bool _ShowPointLayer = true;
		private bool _ShowLineLayer = true;
		private bool _ShowPolygonLayer = true;
		private bool _ShowObjectLayer = true;
		private bool _ShowNewLayer=false;
		private SymeLor.GeoMarketing.Api.Project _Project;
		/// <summary>
		/// Set only by the selection handler, so it stays null until an item is selected.
		/// </summary>
		private SymeLor.GeoMarketing.Api.Layer _Layer;
		private string _PreSelectedLayerName = "";

		public bool ShowPointLayer
		{
			get {return _ShowPointLayer;}
			set {_ShowPointLayer = value;}
		}
		public bool ShowLineLayer
		{
			get {return _ShowLineLayer;}
			set {_ShowLineLayer = value;}
		}
		public bool ShowPolygonLayer
		{
			get {return _ShowPolygonLayer;}
			set {_ShowPolygonLayer = value;}
		}
		public bool ShowObjectLayer
		{
			get {return _ShowObjectLayer;}
			set {_ShowObjectLayer = value;}
		}
		public bool ShowNewLayer
		{
			get {return _ShowNewLayer;}
			set {_ShowNewLayer = value;}
		}

		public Project Project
		{
			get {return _Project;}
			set {_Project = value;}
		}
		public SymeLor.GeoMarketing.Api.Layer Layer
		{
			get {return _Layer;}
		}

		public string PreSelectedLayerName
		{
			get { return _PreSelectedLayerName; }
			set { _PreSelectedLayerName = value; }
		}

		public frmChooseLayer()
		{
			// Wird für die Unterstützung des Windows Form-Designers benötigt.
			InitializeComponent();
			this.HelpTopic = "Zusammenfassung.htm#aufzeichnen";
		}

		/// <summary>
		/// Does nothing when Project is null.
		/// </summary>
		public void Init()
		{
			if( _Project != null )
			{
				int preSel = -1;

				if( _ShowNewLayer )
				{
					cbLayer.Items.Add(GuiManager.StringTable.Get("AutoImportNewLayer"));
				}
				
				// Sorting a copied array leaves the project's own layer collection in its original
				// order.
				Layer[] layers = new Layer[_Project.Layers.Count];
				for( int i = 0; i < _Project.Layers.Count; i++ )
				{
					layers[i] = _Project.Layers[i];
				}

				Array.Sort(layers, new LayerComparer());

				for( int i = 0; i < layers.Length; i++ )
				{
					// A layer whose type is none of these four is never listed.
					if( ( layers[i].Type == LayerType.Polygon && _ShowPolygonLayer ) || 
						( layers[i].Type == LayerType.Line && _ShowLineLayer ) ||
						( layers[i].Type == LayerType.Point && _ShowPointLayer ) ||
						( layers[i].Type == LayerType.Object && _ShowObjectLayer ) )
					{
						cbLayer.Items.Add(layers[i]);
						if (layers[i].Name == _PreSelectedLayerName)
						{
							// Items.Count already includes the new-layer entry, so the index is
							// correct either way. If several layers share the name, the last match
							// wins.
							preSel = cbLayer.Items.Count -1;
						}
					}
				}

				if (preSel == -1)
				{
					// Fallback order: the activated layer table, then the layer of the activated
					// work layer. IndexOf returns -1 when that layer was filtered out.
					Layer preLayer = GuiComponentAccessor.Instance.ActivatedLayerTable; 
					if(preLayer == null && GuiComponentAccessor.Instance.ActivatedWorkLayer != null)
					{
						preLayer = GuiComponentAccessor.Instance.ActivatedWorkLayer.Layer; 
					}
					if(preLayer != null)
					{
						preSel = cbLayer.Items.IndexOf(preLayer);
					}
				}
				if(preSel == -1 && cbLayer.Items.Count > 0)
				{
					// The first item is the new-layer entry when it is shown. For example, with
					// ShowNewLayer set and no match, the selection lands on "new" and Layer
					// becomes null.
					preSel = 0;
				}
				cbLayer.SelectedIndex = preSel;
			}
		}

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			 System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChooseLayer));
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOk = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cbLayer = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			// 
			// btnOk
			// 
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Name = "btnOk";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbLayer
			// 
			resources.ApplyResources(this.cbLayer, "cbLayer");
			this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLayer.Name = "cbLayer";
			this.cbLayer.SelectedIndexChanged += new System.EventHandler(this.cbLayer_SelectedIndexChanged);
			// 
			// frmChooseLayer
			// 
			this.AcceptButton = this.btnOk;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.cbLayer);
			this.Controls.Add(this.label1);
			this.Name = "frmChooseLayer";
			this.ResumeLayout(false);

		}
		#endregion

		private void cbLayer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The only string item is the new-layer entry, which maps to no existing layer.
				if(cbLayer.SelectedItem is string)
				{
					_Layer = null;
				}
				else
				{
					_Layer = (SymeLor.GeoMarketing.Api.Layer)cbLayer.SelectedItem;
				}
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}

		}
	}
}
