// Stand-in for the Infragistics WinForms library (the resource customizers of Infragistics.Win.UltraWinGrid,
// Infragistics.Win.SupportDialogs and Infragistics.Win.UltraWinExplorerBar, the grid row and the app
// stylist component), written from the program's calls.
using System;
using System.ComponentModel;
using Infragistics.Shared;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>Texts of the grid.</summary>
    public static class Resources
    {
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }

    /// <summary>A row of a grid (looked up from a UI element).</summary>
    public class UltraGridRow
    {
        Appearance _appearance;
        public Appearance Appearance { get { if (_appearance == null) _appearance = new Appearance(); return _appearance; } set { _appearance = value; } }
        public object ListObject { get; set; }
        public int Index { get; set; }
    }
}

namespace Infragistics.Win.SupportDialogs
{
    /// <summary>Texts of the support dialogs.</summary>
    public static class Resources
    {
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }
}

namespace Infragistics.Win.UltraWinExplorerBar
{
    /// <summary>Texts of the explorer bar.</summary>
    public static class Resources
    {
        public static readonly ResourceCustomizer Customizer = new ResourceCustomizer();
    }
}

namespace Infragistics.Win.AppStyling.Runtime
{
    /// <summary>Holds an application style library; no style is loaded here, so controls keep their own look.</summary>
    public class AppStylistRuntime : Component
    {
        public AppStylistRuntime() { }
        public AppStylistRuntime(IContainer container) { if (container != null) container.Add(this); }
        public bool Enabled { get; set; }
        public string ApplicationStyleLibraryPath { get; set; }
    }
}
