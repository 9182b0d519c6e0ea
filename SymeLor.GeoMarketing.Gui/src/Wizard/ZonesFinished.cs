/*
 * Final wizard step of zone creation. It shows the execution message kept by the shared
 * ZoneHandler in a read-only text box, is marked as finished and has FinishStep as its next step.
 * Going back from it first rolls the handler back, then lets the base class navigate to
 * ZonesImportData.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
  class ZonesFinished : BaseExteriorStep
  {
    #region Attributes

    /// <summary>
    /// Must be assigned before the step is shown or left, since both ShowStep and OnBack
    /// dereference it.
    /// </summary>
    private ZoneHandler _ZoneHandler;

    #endregion

    #region Properties

    public ZoneHandler ZoneHandler
    {
      get { return _ZoneHandler; }
      set { _ZoneHandler = value; }
    }

    #endregion

    #region Methods

    //##########################################################################

    public ZonesFinished()
    {
      InitializeComponent();

      // Runs after InitializeComponent, so the localized description replaces the fixed one set
      // there.
      InitStrings();
    }

    //##########################################################################

    private void InitStrings()
    {
      StepTitle = GuiManager.StringTable.Get("ZonesFinishedStepTitle", new object[0]);
      StepDescription = GuiManager.StringTable.Get("ZonesFinishedStepDescription", new object[0]);
    }

    //##########################################################################

    protected override void OnBack()
    {
      // Rollback runs before base navigation, so the previous step is reached only after Rollback
      // has returned.
      _ZoneHandler.Rollback();
      
      base.OnBack();
    }

    //##########################################################################

    private void ZonesFinished_ShowStep(object sender, ShowStepEventArgs e)
    {
      try
      {
        textBox1.Text = _ZoneHandler.ExecutionMessage;
      }
      catch (Exception ex)
      {
        // Any exception, including one from a missing handler, goes to the shared exception
        // handler instead of escaping the event.
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    void ZonesFinished_ValidateStep(object sender, CancelEventArgs e)
    {
    }

    #endregion
    #region Generated Code

    //##########################################################################

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private System.ComponentModel.IContainer components;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZonesFinished));
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // Description
      // 
      resources.ApplyResources(this.Description, "Description");
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // textBox1
      // 
      this.textBox1.BackColor = System.Drawing.Color.White;
      resources.ApplyResources(this.textBox1, "textBox1");
      this.textBox1.Name = "textBox1";
      this.textBox1.ReadOnly = true;
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // ZonesFinished
      // 
      this.Controls.Add(this.textBox1);
      this.Controls.Add(this.label5);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.label1);
      this.IsFinished = true;
      this.Name = "ZonesFinished";
      this.NextStep = FinishStep;
      this.PreviousStep = "ZonesImportData";
      this.StepDescription = "Zonen erfolgreich erstellt!";
      this.ShowStep += new SymeLor.GeoMarketing.Gui.Wizard.ShowStepEventHandler(this.ZonesFinished_ShowStep);
      this.ValidateStep += new System.ComponentModel.CancelEventHandler(this.ZonesFinished_ValidateStep);
      this.Controls.SetChildIndex(this.Description, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.label4, 0);
      this.Controls.SetChildIndex(this.label5, 0);
      this.Controls.SetChildIndex(this.textBox1, 0);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.Label label1;

    #endregion
  }
}
