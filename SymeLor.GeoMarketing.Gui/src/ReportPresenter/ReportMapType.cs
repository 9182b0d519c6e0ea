/*
 * Defines the two report map kinds and the contract a report creator fulfils: supplying layouts or
 * a bookmarked map, building the report as a stream, and hearing when the presenter closes.
 */
using System.IO;

namespace SymeLor.GeoMarketing.Gui.ReportPresenter
{
    public enum ReportMapType
    {
        MultipleLayouts,
        MapWithBookmarks
    }

    public interface IReportCreator
    {
        ReportMapType ReportMapType { get; }

        MapBookmarksContainer GetMapWithBookmarks();
        void FormatLayoutForBookmark(int bookmarkIndex);
        Api.Layout[] Layouts { get; }

        MemoryStream CreateReport();
        void ReportPresenterClosed();
        string GetCreateReportProgressID();
    }
}
