/*
 * Holds counters for an import run as plain public fields, plus one flag that passes news of
 * matches between threads. AddNewMatches sets the flag and reading HasNewMatches returns and
 * clears it, both between ThreadSync.Enter and Exit on this object.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	public class ImportResultCounts
	{
		public int ReadFromSource;

		public int MatchedPerfectly;
		public int MatchedWithAutomaticCorrection;
		public int SkippedOnMatch;
		public int ActiveMatchErrors;
		public int CorrectedMatchErrors;
		public int TotalMatches;
		private bool _hasNewMatches;

		public int TargetedCorrectly;
		public int ActiveTargetErrors;
		public int CorrectedTargetErrors;
		public int TotalTargeted;

		public int TargetRowsChanged;
		public int TargetRowsCreated;
		public int TargetRowsDeleted;

		/// <summary>
		/// IndexPercentage starts at 100, while every other counter starts at 0.
		/// </summary>
		public int IndexPercentage = 100;

		public bool HasNewMatches
		{
			get
			{
				ThreadSync.Enter(this);
				try
				{
					bool result = this._hasNewMatches;
					// Clearing on read reports each set once; a second read returns false until
					// AddNewMatches runs again.
					this._hasNewMatches = false;
					return result;
				}
				finally
				{
					ThreadSync.Exit(this);
				}
			}
		}

		public void AddNewMatches()
		{
			ThreadSync.Enter(this);
			try
			{
				this._hasNewMatches = true;
			}
			finally
			{
				ThreadSync.Exit(this);
			}
		}
	}
}
