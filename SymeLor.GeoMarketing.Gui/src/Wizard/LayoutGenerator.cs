/*
 * Hosts the layout generator wizard: it builds one Generator for the map assigned to SourceMap,
 * registers each step by name when the steps load and gives every step that same instance, and
 * aborts the generator when the form closes. SourceMap must be set before the steps load, because
 * LoadSteps hands out whatever _Generator holds at that moment.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
namespace SymeLor.GeoMarketing.Gui.Wizard
{
    internal class LayoutGenerator : SymeLor.GeoMarketing.Gui.Wizard.BaseWizard
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private Generator _Generator;
        private GuiManager _GuiManager;

        public SymeLor.GeoMarketing.Api.Map SourceMap 
        {
            get { return _Generator.SouceMap;}
            set
            {
                // Each assignment creates a fresh Generator for the map's project, so any settings
                // held by an earlier instance are dropped; _GuiManager comes from the constructor.
                _Generator= new Generator(_GuiManager, value.Project);
                _Generator.SouceMap= value;
            }
        }
		public LayoutGenerator(GuiManager manager)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            _HelpTopic="layoutgenerator.htm";
            _GuiManager = manager;
		}

		/// <summary> 
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LayoutGenerator));
            this.SuspendLayout();
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // LayoutGenerator
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "ChooseActions";
            this.Logo = SymeLor.GeoMarketing.Gui.IconResources.layoutwizard_2_64;
            this.Name = "LayoutGenerator";
            this.ShowInTaskbar = false;
            this.SideBarImage = SymeLor.GeoMarketing.Gui.WizardResources.wizard;
            this.SideBarLogo = SymeLor.GeoMarketing.Gui.IconResources.layoutwizard_2_64;
            this.LoadSteps += new System.EventHandler(this.LayoutGenerator_LoadSteps);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LayoutGenerator_FormClosed);
            this.ResumeLayout(false);

        }
		#endregion

		private void LayoutGenerator_LoadSteps(object sender, EventArgs e)
		{
			try
            {
                // These step names are the keys used by FirstStepName and by each step's NextStep
                // and PreviousStep, such as ChooseActions and GeneratorExecute.
                AddStep("ChooseActions", new ChooseActions());
                ((ChooseActions)GetStep("ChooseActions")).Generator = this._Generator;
                
                AddStep("SelectTargetFolder", new SelectTargetFolder());
                ((SelectTargetFolder)GetStep("SelectTargetFolder")).Generator = this._Generator;
                AddStep("ConfigurePointLayers", new ConfigurePointLayers());
                ((ConfigurePointLayers)GetStep("ConfigurePointLayers")).Generator = this._Generator;
                
                AddStep("LayoutsToCreate", new LayoutsToCreate());
                ((LayoutsToCreate)GetStep("LayoutsToCreate")).Generator = this._Generator;

                AddStep("ConfigureLayoutTemplates", new ConfigureLayoutTemplates());
                ((ConfigureLayoutTemplates)GetStep("ConfigureLayoutTemplates")).Generator = this._Generator;

                AddStep("GeneratorExecute", new GeneratorExecute());
                ((GeneratorExecute)GetStep("GeneratorExecute")).Generator = this._Generator;

                AddStep("HtmlBitmapAndFolder", new HtmlBitmapAndFolder());
                ((HtmlBitmapAndFolder)GetStep("HtmlBitmapAndFolder")).Generator = this._Generator;

                AddStep("HtmlClickActions", new HtmlClickActions());
                ((HtmlClickActions)GetStep("HtmlClickActions")).Generator = this._Generator;
            }
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}

		private void LayoutGenerator_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			try
			{
				// Abort runs on every close, whether or not the generator ran or finished.
				_Generator.Abort();
			}
			catch(Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
