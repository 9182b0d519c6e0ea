/*
 * Searches an address near a given position; each result pairs a description with a bounding box
 * and a match quality.
 */
using SymeLor.GeoMarketing.Shared;
using System.Drawing;

namespace SymeLor.GeoMarketing.Interfaces
{
    public struct GoToResult
    {
        public string Description;
        public BoundingBox BoundingBox;
        public int MatchQuality;
    }

    public interface IGoToIndex : IProjectMember
    {
        GoToResult[] Search(string address, Point position);
        bool Supported { get; }
    }
}
