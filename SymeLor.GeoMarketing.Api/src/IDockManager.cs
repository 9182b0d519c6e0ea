using System.Windows.Forms;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Specifies the position a dockable control has inside the main window.
    /// </summary>
    public enum DockPosition
    {
        /// <summary>
        /// The implicit values run from 0 to 4, and Floating is the last of them.
        /// </summary>
        Left = 0,
        Top,
        Right,
        Bottom,
        Floating
    };

    /// <summary>
    /// Specifies the style a dockable controlgroup will have.
    /// </summary>
    public enum DockableGroupChildPaneStyle
    {
        VerticalSplit = 0,
        HorizontalSplit,
        TabGroup,
        SlidingGroup
    };

    /// <summary>
    /// Specifies the dockable components of the application.
    /// </summary>
    public enum DockableComponent
    {
        /// <summary>
        /// The obsolete entries still keep their positions, so the values of InfoBrowser and
        /// Presentation do not change.
        /// </summary>
        [System.Obsolete("Use Gui.NavigationControlType")]
        MapControl,
        [System.Obsolete("Use Gui.NavigationControlType")]
        ProjectExplorer,
        [System.Obsolete("Use Gui.NavigationControlType")]
        TemplateExplorer,
        [System.Obsolete("Use Presentation")]
        FormatControl,	// Formatsteuerung
        InfoBrowser,
        Presentation,	// Theming
        // Other versions' names of these values, which callers in this code use:
        Presentations = Presentation,
        Palette = Presentation,
        TAM_Presentations = Presentation,
        INFOBROWSER = InfoBrowser,
        COLOR_MANAGER = Presentation,
        FormatAndAnalyze = Presentation,
        InfoLayers = InfoBrowser,
        Infobrowser = InfoBrowser,
        FormatMapcolorWindow = Presentation,
        FormatAndAnalysis = Presentation,
        PresentationControl = Presentation,
        BrowserInformation = InfoBrowser
    };

    /// <summary>
    /// Controls are created with the guid of the sending plugin and a key, then added to the
    /// manager.
    /// </summary>
    public interface IDockManager
    {
        IDockableControl CreateDockableControl(System.Guid SenderGuid, string Key, Control control);
        void AddDockableControl(IDockableControl dc);
        void AddDockableControl(IDockableControl dc, Size size, Point location);
        /// <summary>
        /// All the given controls share one dock position and one pane style.
        /// </summary>
        void AddDockableControls(IDockableControl[] dc, DockPosition DockPos, DockableGroupChildPaneStyle style);
        void AddDockableControls(IDockableControl[] dc, DockPosition DockPos, DockableGroupChildPaneStyle style, Size size, Point location);
        void RemoveDockableControl(IDockableControl dc);
        bool DockableControlExists(IDockableControl dc);

        /// <summary>
        /// The size applies to the whole dock area at that position, not to a single control.
        /// </summary>
        void SetDockAreaPaneSize(DockPosition dockPosition, int size);
    }
}
