using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;


using SymeLor.GeoMarketing.Api;


namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
  internal class PresentationBaseControl_v13 : UserControl
  {

    #region Members

    #region HelpSupport

    private string _HelpTopic;
    /// <summary>
    /// Static, so one file name serves every instance, while each instance keeps its own topic.
    /// </summary>
    private static string _HelpFileName;

    #endregion // HelpSupport


    private Infragistics.Win.UltraWinTabControl.UltraTabPageControl _utpcFormat;
    private Infragistics.Win.UltraWinTabControl.UltraTabControl _ultraTabControl;
    //
    private string _formatTabKey = "";
    private string _defaultTabKey = "";
    //
    protected bool _formatControlAttached;
    /// <summary>
    /// Default of 100 by 100 until a derived control assigns its own size.
    /// </summary>
    protected System.Drawing.Size _standardSize=new System.Drawing.Size(100,100);

    #endregion // Members


    public PresentationBaseControl_v13()
    {
      InitializeComponent();
    }

    #region HelpSupport

    /// <summary>
    /// An id string for the help system. The class can provide HelpFileName and HelpTopic as public properties of the class so that
    /// all instantiations of the form use the same HelpFileName. This approach allows the code in the UserControl to access the
    /// file name although it is specified from another location, e. g. "MyUserControl.HelpFileName = frm.HelpFileName".
    /// </summary>
    public static string HelpFileName
    {
      get { return _HelpFileName; }
      set { _HelpFileName = value; }
    }


    /// <summary>
    /// Help system ID (something like an anchor within the help file).
    /// </summary>
    public string HelpTopic
    {
      get { return _HelpTopic; }
      set { _HelpTopic = value; }
    }


    /// <summary>
    /// Bring up the help system with the help topic of this UserControl.
    /// </summary>
    public void ShowHelp()
    {
      // Help opens only when the shared file name has been set and the topic is not the empty
      // string; otherwise the request is silently dropped.
      if (_HelpTopic != "" && _HelpFileName != null)
      {
        Help.ShowHelp(null, _HelpFileName, HelpNavigator.Topic, _HelpTopic);
      }
    }

    #endregion // HelpSupport


    #region Initialization public methods

    /// <summary>
    /// If Init is overridden the user control won't return below error message as when the message
    /// context is extended, the message has to be returned from every UserControl depending on the
    /// current context. It is important that different messages are returned depending on the
    /// context in that the message is returned.
    /// </summary>
    public virtual string InitializationErrorMessage
    {
      get { return ""; }   // To be overriden
    }


    /// <summary>
    /// If a derived class supports data initialization from a map layer, this is the method for doing it
    /// Since this function can fail for different reasons (e.g. it does check the properties of the layer)
    /// the return value is true if initialization was accepted, false if not.
    /// If the return value is false, the initialization that was done should be rolled back.
    /// If the "showErrorMessage" parameter value is false it is suggested not to show even an error
    /// message and return as quickly as possible.
    /// </summary>
    /// <returns></returns>
    public virtual bool Init(MapLayer mapLayer, bool showErrorMessage)
    {
      // The base rejects every layer, so a control that does not override Init can never be
      // initialized from one.
      return false;   // To be overriden
    }

    #endregion // Initialization public methods


    public virtual void SetPresentationToMapLayer()
    {
      // To be overriden
    }


    #region Format control management

    /// <summary>
    /// Attaches the given format control to this presentation control.
    /// </summary>
    /// <param name="formatControl"></param>
    public virtual void AttachFormalControl(IndividualFormatControl_v13 formatControl)
    {
      // A second attach while one is attached is ignored, so the format page never holds more than
      // one control.
      if (_formatControlAttached == false)
      {
        _utpcFormat.Controls.Add(formatControl);
        //
        formatControl.Dock = DockStyle.Fill;
        //
        AdjustFormatTabsVisibility(formatControl);
        //
        // Crude hack: otherwise the Show Label and Rounding controls are disabled
        // since formatControl.SetToolStateEnabled = false was called in a previous
        // style of code in this class
        formatControl.SetToolStateEnabled = false;
        //
        _formatControlAttached = true;
      }
    }
    

    public virtual void DetachFormatControl()
    {
      if (_formatControlAttached == true)
      {
        // Assumes the attached control is the first child of the format page; the cast throws if
        // anything else was added there.
        IndividualFormatControl_v13 formatControl =
          (IndividualFormatControl_v13)_utpcFormat.Controls[0];
        _utpcFormat.Controls.RemoveAt(0);
        //
        // Crude hack: otherwise the Show Label and Rounding controls are disabled
        // since formatControl.SetToolStateEnabled = false was set elsewhere
        formatControl.SetToolStateEnabled = true;
        //
        _formatControlAttached = false;
      }
    }


    /// <summary>
    /// Adjust visibility of tabs in the Format Control that it sure is active
    /// </summary>
    public virtual void AdjustFormatTabsVisibility()
    {
      if (_formatControlAttached == true)
      {
        IndividualFormatControl_v13 formatControl =
          (IndividualFormatControl_v13)_utpcFormat.Controls[0];
        AdjustFormatTabsVisibility(formatControl);
      }
    }


    /// <summary>
    /// Returns whether the given format control is attached. If there is no
    /// format control at all at the presentation, this function returns false, too.
    /// </summary>
    public virtual bool IsFormatControlActive
    {
      get
      {
        if (_ultraTabControl == null)
          return false;
        //
        // FormatControlTab is created only on demand!
        if (((Infragistics.Shared.KeyedSubObjectsCollectionBase)_ultraTabControl.Tabs).Exists(_formatTabKey) == false)
          return false;
        //
        return _ultraTabControl.Tabs[_formatTabKey].Active;
      }//get
    }//IsFormatControlActive


    /// <summary>
    /// Activate format tab control
    /// </summary>
    public virtual void ActivateFormatControl()
    {
      // There is no null check on the tab control here, unlike IsFormatControlActive, so
      // InitTabControlParams must have been called.
      if (((Infragistics.Shared.KeyedSubObjectsCollectionBase)_ultraTabControl.Tabs).Exists(_formatTabKey) == true)
      {
        _ultraTabControl.Tabs[_formatTabKey].Active = true;
        _ultraTabControl.Tabs[_formatTabKey].Selected = true;
      }
    }//ActivateFormatControl


    public virtual void ActivateDefaultTab()
    {
      // Requires the default tab key to name an existing tab.
      _ultraTabControl.Tabs[_defaultTabKey].Active = true;
      _ultraTabControl.Tabs[_defaultTabKey].Selected = true;
    }
    

    #endregion // Format control management


    /// <summary>
    /// Returns whether there are any text box in focus in the presentation or not.
    /// </summary>
    /// <returns></returns>
    public virtual bool HasAnyTextboxFocus()
    {
      return false;     // To be (re)defined in derived classes!
    }


    /// <summary>
    /// Returns whether the given FormatControl tab is visible or not. The type is
    /// defined as the presentation control knows the derived class specific FormatType-s.
    /// </summary>
    /// <param name="formatType"></param>
    /// <returns></returns>
    public virtual bool IsFormatTypeVisible(FormatType formatType)
    {
      return false;     // To be redefined in derived classes!
    }


    public System.Drawing.Size StandardSize
    {
      get { return _standardSize; }
    }


    //------------------------------------------------------------------------


    #region UpdateAfter*

    //----------------------------------------------------------------
    // UpdateAfter*
    // To provide repeated data checks are executed if the data needed to refresh changes
    //

    /// <summary>
    /// Columns of the layer have been changed
    /// </summary>
    /// <param name="layer">Layer to check</param>
    /// <returns></returns>
    public virtual bool UpdateAfterColumnsChanged(Layer layer, Column column, ColumnChangeEventInfo[] changes)
    {
      // Returning true by default means a derived control that does not override this accepts the
      // change without further checks.
      return true;
    }


    /// <summary>
    /// Layer has been changed
    /// </summary>
    /// <returns></returns>
    public virtual bool UpdateAfterLayerContentChanged(Layer layer)
    {
      return true;
    }


    /// <summary>
    /// Firstly added to solve BB138, actually could be omitted by different UpdateAfter*
    /// functions refreshing manually all user controls in the 13.0.1 etc.
    /// </summary>
    public virtual bool UpdateAfterProjectContentChanged()
    {
      return true;
    }


    public virtual bool UpdateAfterLayerDataChanged(Layer layer, int startRow, int endRow)
    {
      return true;
    }


    public virtual bool UpdateAfterMapContentChanged(Map map)
    {
      return true;
    }

    #endregion // UpdateAfter*


    #region Previously defined as protected, for abstraction, in PresentationBaseControl<T>

    /// <summary>
    /// Must run before any tab method, since the format page, tab control and keys stay unset or
    /// empty until then. Only the first tab whose key equals the format key gets the localized
    /// header.
    /// </summary>
    protected void InitTabControlParams(Infragistics.Win.UltraWinTabControl.UltraTabPageControl utpFormatControl,
      Infragistics.Win.UltraWinTabControl.UltraTabControl utControl,
      string defaultTabKey, string formatTabKey)
    {
      _utpcFormat = utpFormatControl;
      _ultraTabControl = utControl;
      _defaultTabKey = defaultTabKey;
      _formatTabKey = formatTabKey;
      //
      foreach (var tab in _ultraTabControl.Tabs)
      {
        if (tab.Key == _formatTabKey)
        {
          tab.Text = GuiManager.StringTable.Get("FormatTabHeader");
          break;
        }
      }//foreach
    }

    #endregion // Previously defined as protected, for abstraction, in PresentationBaseControl<T>


    protected virtual void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
    {
    }


    #region Overridden private methods

    /// <summary>
    /// Both WM_HELP and the caption-bar help command (WM_SYSCOMMAND with SC_CONTEXTHELP) are
    /// answered by ShowHelp alone and never reach base.WndProc, so default help handling is
    /// suppressed. The catch swallows exceptions from every message, base processing included, so a
    /// failing handler never propagates out of the window procedure.
    /// </summary>
    protected override void WndProc(ref Message msg)
    {
      try
      {
        // NOTE: In some cases this class gets the message (e. g. when the parent form is
        // single-click-activated) the there is no HelpFileName yet set in the class, therefore
        // but the message hits this class. In this case the message should be bypassed.

        if (msg.Msg == 0x53)   // WM_HELP
        {
          ShowHelp();
          // NOTE: Does not call base!!!
        }
        else if ((msg.Msg == 0x112) && (((int)msg.WParam) == 0xF180))   // WM_SYSCOMMAND && SC_CONTEXTHELP
        {
          ShowHelp();
          // NOTE: Does not call base!!!
        }
        else
        {
          base.WndProc(ref msg);
        }
      }
      catch
      {
        // Do nothing now, just to keep standard functionality when the form is single-clicked to activate
      }
    }//WndProc

    #endregion // Overridden private methods

    #region Generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }


    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // PresentationBaseControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Name = "PresentationBaseControl";
      this.ResumeLayout(false);

    }//InitializeComponent
    #endregion

    #endregion // Generated code


    #region Auxiliary members
    private System.ComponentModel.IContainer components;
    #endregion // Auxiliary members
  }
}
