using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// A display that takes over the progress of some operations from the status bar (the
    /// report presenter shows the progress of its reports itself). GuiManager asks IsAcceptable
    /// for each progress and hands the accepted ones on.
    /// </summary>
    internal interface IProgressSink
    {
        void Start(Progress prg);
        void Step(Progress prg);
        void Reset(Progress prg);
        bool IsAcceptable(Progress prg);
    }
}
