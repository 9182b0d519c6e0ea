/*
 * Exposes the backend import statistics as read-only properties: rows read from the source,
 * matching and targeting results with their active and corrected errors, target rows changed,
 * created and deleted, and an index percentage. Each property reads the backend counts object
 * passed to the constructor; nothing is computed, cached or validated here.
 */
using SymeLorGeo = SymeLor.GeoMarketing;

namespace SymeLor.GeoMarketing.Api.Import
{
  public class ImportResultCounts
  {
    SymeLorGeo.Interfaces.ImportResultCounts _ResultCounts;
    public int ReadFromSource { get { return _ResultCounts.ReadFromSource; } }
    public int MatchedPerfectly { get { return _ResultCounts.MatchedPerfectly; } }
    public int MatchedWithAutomaticCorrection { get { return _ResultCounts.MatchedWithAutomaticCorrection; } }
    public int SkippedOnMatch { get { return _ResultCounts.SkippedOnMatch; } }
    public int ActiveMatchErrors { get { return _ResultCounts.ActiveMatchErrors; } }
    public int CorrectedMatchErrors { get { return _ResultCounts.CorrectedMatchErrors; } }
    public int TotalMatches { get { return _ResultCounts.TotalMatches; } }
    public int TargetedCorrectly { get { return _ResultCounts.TargetedCorrectly; } }
    public int ActiveTargetErrors { get { return _ResultCounts.ActiveTargetErrors; } }
    public int CorrectedTargetErrors { get { return _ResultCounts.CorrectedTargetErrors; } }
    public int TotalTargeted { get { return _ResultCounts.TotalTargeted; } }
    public int TargetRowsChanged { get { return _ResultCounts.TargetRowsChanged; } }
    public int TargetRowsCreated { get { return _ResultCounts.TargetRowsCreated; } }
    public int TargetRowsDeleted { get { return _ResultCounts.TargetRowsDeleted; } }
    public ImportResultCounts(SymeLorGeo.Interfaces.ImportResultCounts counts)
    {
      _ResultCounts = counts;
    }
    public int IndexPercentage { get { return _ResultCounts.IndexPercentage; } }
  }
}
