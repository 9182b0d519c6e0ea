/*
 * Shows one label and progress bar per nesting level of a running Progress and keeps them in step
 * with the application's progress events. The constructor subscribes to the start, step and reset
 * events, disables the main GUI, tells GuiManager to ignore progress events while saving its
 * previous setting, and then handles the given progress as a start. A root start builds the level
 * controls, steps redraw a bar only each time about 5% of its range is passed, and the cancel
 * button sets a flag that the next redrawing step passes on through CancelAll. The reset of the
 * last root clears the controls, detaches the handlers, restores the GUI settings and closes the
 * form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
	/// <summary>
	/// Summary description for frmProgress.
	/// </summary>
	internal class frmProgress : System.Windows.Forms.Form
	{
    #region Windows Form Designer generated code
    private System.ComponentModel.Container components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The flag makes repeated calls no-ops; CleanUp detaches the handlers from the application
      // events, which would otherwise keep calling into this form.
      if (_Disposed) return;
      CleanUp();
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
      _Disposed = true;
    }

    #region "private void InitializeComponent()"
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProgress));
      this.SuspendLayout();
      // 
      // frmProgress
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(398, 172);
      this.ControlBox = false;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "frmProgress";
      this.ShowInTaskbar = false;
      this.Text = "SymeLor GeoMarketing";
      this.ResumeLayout(false);

    }
    #endregion
    #endregion

    #region private members
    private ProgressBar[]  _ProgressBars;
    private Label[]        _Labels;
    private Button         _CancelButton;
    private bool           _Disposed           = false;
    private bool           _Cancelled          = false;
    private float          _RefreshStep        = 0.05F;// Update Progress every 5%
    /// <summary>
    /// Per level, the value a step must reach before the bar is redrawn.
    /// </summary>
    private int[]          _StepSums           = null;
    /// <summary>
    /// Per level, how far that threshold moves after each redraw.
    /// </summary>
    private int[]          _Steps              = null;
    private GuiManager     _GuiManager         = null;
    private bool           _ProgressListenersAttached  = false;
    /// <summary>
    /// The setting GuiManager had before this form asked it to ignore progress events; restored
    /// when the last root resets.
    /// </summary>
    private bool           _GuiIgnoresProgressEvents = false;
    /// <summary>
    /// Pixel layout for the level rows and the cancel button, used by InitControls.
    /// </summary>
    private const int      TOP_DIST            = 8;
    private const int      LABEL_PROGRESS_DIST = 4;
    private const int      LABEL_HEIGHT        = 16;
    private const int      PROGRESS_HEIGHT     = 16;
    private const int      CANCEL_BUTTON_HEIGHT= 22;
    private const int      CANCEL_BUTTON_WIDTH = 74;
    private const int      ELEMENT_WIDTH       = 384;
    private const int      ELEMENT_LEFT_POS    = 8;
    #endregion

    #region constructor
    public frmProgress(GuiManager gm, Progress prg)
    {
      InitializeComponent();
      _GuiManager = gm;
      // Handlers are attached before the first Start so later events of the same operation reach
      // this form; the GUI stays disabled until the final Reset.
      AttachProgressListeners();
      _GuiManager.GUIEnabled = false;
      _GuiIgnoresProgressEvents = _GuiManager.IgnoreProgressEvents(true);
      Start(prg);
    }
    #endregion

    #region private functions
    private void AttachProgressListeners()
    {
      // The flag keeps handlers from being added twice or removed when not attached.
      if(_ProgressListenersAttached) return;
      GuiManager.RegioApplication.ProgressStart += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressStart);
      GuiManager.RegioApplication.ProgressStep  += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressStep);
      GuiManager.RegioApplication.ProgressReset += new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressReset);
      _ProgressListenersAttached = true;
    }

    private void DetachProgressListeners()
    {
      if(!_ProgressListenersAttached) return;
      GuiManager.RegioApplication.ProgressStart -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressStart);
      GuiManager.RegioApplication.ProgressStep  -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressStep);
      GuiManager.RegioApplication.ProgressReset -= new SymeLor.GeoMarketing.Interfaces.ProgressHandler(Handle_RegioApplication_ProgressReset);
      _ProgressListenersAttached =false;
    }

    private void Handle_RegioApplication_ProgressStart(Progress prg)
    {
      try
      {
        Start(prg);
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    
    private void Handle_RegioApplication_ProgressStep(Progress prg)
    {
      try
      {
        Step(prg);
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    
    private void Handle_RegioApplication_ProgressReset(Progress prg)
    {
      try
      {
        Reset(prg);
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }

    private void Start(Progress prg)
    {
      try
      {
        // create controls at first ProgressStart event received
        if(prg.IsRoot) InitControls(prg.MaxLevelCount);
      
        // Levels deeper than the count given at the root start are ignored. If no root start has
        // built the controls yet, the array access throws and the catch below only traces it.
        int level     = prg.Level;
        if(level>=_ProgressBars.Length)
          return;
        _ProgressBars[level].Minimum  = prg.Minimum;
        _ProgressBars[level].Maximum  = prg.Maximum;
        _Labels[level].Text           = GuiManager.CreateProgressText(prg);
        _Labels[level].Refresh();
        // E.g. Minimum 0 and Maximum 200 give step 10 and a first threshold of 10; a range under
        // 20 gives step 0, so every step redraws.
        _Steps[level]     = (int)((float)(prg.Maximum-prg.Minimum)*_RefreshStep);
        _StepSums[level]  = prg.Minimum + _Steps[level];
        // A new root start clears a cancel request left from an earlier operation.
        if(prg.IsRoot) _Cancelled = false;
        // Pumps messages so the label repaints and a cancel click can be handled during the
        // operation.
        Application.DoEvents();
      }
      catch
      {
        Trace.WriteLine("StartProgress failed");
      }
    }

    private void Step(Progress prg)
    {
      try
      {
        int level     = prg.Level;
        if(level>=_ProgressBars.Length)
          return;
        // Below the threshold only messages are pumped, keeping the form responsive without
        // redrawing.
        if(prg.Value < _StepSums[level])
        {
          Application.DoEvents();
          return;
        }
        // The threshold moves by one step however far the value jumped: at threshold 10, value 35
        // moves it to 20, so the next step at 36 redraws again.
        _StepSums[level]  += _Steps[level];
        _ProgressBars[level].Value = prg.Value;
        // A cancel request is passed on only here, on a step that redraws.
        if(_Cancelled)
          prg.CancelAll();
        Application.DoEvents();
      }
      catch
      {
        Trace.WriteLine("StepProgress failed");
      }
    }

    private void Reset(Progress prg)
    {
      // Every level below prg, following the Child chain, is cleared before prg itself.
      for(Progress child = prg.Child; child != null; child = child.Child)
      {
        ResetLevel(child);
      }
      ResetLevel(prg);
      // Only the last root operation ends the dialog; other resets leave it open for the next
      // start.
      if(prg.IsRoot && prg.IsLast)
      {
        CleanUp();
        _GuiManager.GUIEnabled = true;
        _GuiManager.IgnoreProgressEvents(_GuiIgnoresProgressEvents);
        Close();
      }
      Application.DoEvents();
    }

    private void ResetLevel(Progress prg)
    {
      try
      {
        int level     = prg.Level;
        if(level >= _ProgressBars.Length)
          return;
        _ProgressBars[level].Value = prg.Minimum;
        _Labels[level].Text = "";
        Application.DoEvents();
      }
      catch
      {
        Trace.WriteLine("ResetProgress failed");
      }
    }

    private void InitControls(int count)
    {
      // A non-positive count keeps any existing controls.
      if(count <= 0)
        return;

      this.Width  = 400;
      // Each level takes 16 + 4 + 16 + 8 = 44 pixels, plus 62 for the button area, so two levels
      // give 150.
      this.Height = (count * (LABEL_HEIGHT + LABEL_PROGRESS_DIST + PROGRESS_HEIGHT + TOP_DIST)) + 10 + CANCEL_BUTTON_HEIGHT + 30;
      
      // Controls from an earlier root start are disposed before new ones are made.
      DisposeLevelControls();
      _ProgressBars = new ProgressBar[count];
      _Labels       = new Label[count];
      _StepSums     = new int[count];
      _Steps        = new int[count];
      int totalTop  = 0;

      for(int i=0; i < count; i++)
      {
        _ProgressBars[i] = new ProgressBar();
        _Labels[i]       = new Label();
        this.Controls.Add(_ProgressBars[i]);
        this.Controls.Add(_Labels[i]);
        // Each row is a gap, the label, a small gap and the bar; totalTop ends at the last bar's
        // bottom, below which the button goes.
        totalTop += TOP_DIST;
        _Labels[i].AutoSize       = false;
        _Labels[i].AutoEllipsis   = true;
        _Labels[i].Location       = new Point(ELEMENT_LEFT_POS, totalTop);
        _Labels[i].Size           = new Size(ELEMENT_WIDTH, LABEL_HEIGHT);
        totalTop += LABEL_HEIGHT + LABEL_PROGRESS_DIST;
        _ProgressBars[i].Location = new Point(ELEMENT_LEFT_POS, totalTop);
        _ProgressBars[i].Size     = new Size(ELEMENT_WIDTH, PROGRESS_HEIGHT);
        totalTop += PROGRESS_HEIGHT;
        _StepSums[i]              = 0;
        _Steps[i]                 = 0;
      }
      _CancelButton          = new Button();
      _CancelButton.Text     = GuiManager.StringTable.Get("btnCancel_Text");
      _CancelButton.Click   += new EventHandler(_CancelButton_Click);
      _CancelButton.Location = new Point(162, totalTop + 10);
      _CancelButton.Size     = new Size(CANCEL_BUTTON_WIDTH, CANCEL_BUTTON_HEIGHT);
      _CancelButton.FlatStyle = FlatStyle.System;
      this.Controls.Add(_CancelButton);
      this.Text = GuiManager.StringTable.Get("Progress");
      this.Refresh();
    }

    private void CleanUp()
    {
      // A second call does nothing more, since the arrays are set to null and detaching checks its
      // flag.
      DisposeLevelControls();
      if(_ProgressListenersAttached)
        DetachProgressListeners();
    }

    // The bars, labels and cancel button of the levels shown; InitControls makes new ones.
    private void DisposeLevelControls()
    {
      if(_ProgressBars!=null)
        for(int i=0; i<_ProgressBars.Length; i++)
          _ProgressBars[i].Dispose();
      _ProgressBars = null;
      if(_Labels!=null)
        for(int i=0; i<_Labels.Length; i++)
          _Labels[i].Dispose();
      _Labels = null;
      if(_CancelButton!=null)
        _CancelButton.Dispose();
      _CancelButton = null;
    }
    #endregion

    #region event handler

    private void _CancelButton_Click(object sender, EventArgs e)
    {
      try
      {
        // Only records the request; Step acts on it.
        _Cancelled = true;
      }
      catch(Exception ex)
      {
        GuiTools.HandleUnexpectedException(this, ex);
      }
    }
    #endregion
	}

}
