/*
 * Holds the settings for the geometry checker as plain public fields: an error pen, angle,
 * distance and area thresholds, error limits and which error types to test. CreateDefault is the
 * only code here, and it fills every field with a preset value. Because this is a struct, each
 * copy carries its own field values.
 */
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.Editor
{
	///<summary>Structure containing preferences for the Geometry Checker.</summary>
	public struct EditorPreferences
	{
		/// <see cref="EditorPreferences.ErrorPen"/>
		public PenDescription ErrorPen;
		
		/// <see cref="EditorPreferences.MinimumAngle"/>
		public double MinimumAngle;
		/// <see cref="EditorPreferences.MinimumDistance"/>
		public double MinimumDistance;
		/// <see cref="EditorPreferences.MaximumDistance"/>
		public double MaximumDistance;
		/// <see cref="EditorPreferences.MinimumLineEndDistance"/>
		public double MinimumLineEndDistance;
		/// <see cref="EditorPreferences.CorrectLargeDistanceFollowingLoxodrome"/>
		public bool CorrectLargeDistanceFollowingLoxodrome;
		/// <see cref="EditorPreferences.TestedErrorTypes"/>
		public ErrorTypes TestedErrorTypes;
		
		/// <see cref="EditorPreferences.UpDateOnTheFly"/>
		public bool UpDateOnTheFly;
		
		/// <see cref="EditorPreferences.MaximumErrorCount"/>
		public int MaximumErrorCount;
		/// <see cref="EditorPreferences.MaximumPointNumber"/>
		public int MaximumPointNumber;
		/// <see cref="EditorPreferences.MaximumArea"/>
		public double MaximumArea;
		/// <see cref="EditorPreferences.AllowsDuplicateIds"/>
		public bool AllowsDuplicateIds;

		///<summary>Creates a instance containing default preferences.</summary>
		public static EditorPreferences CreateDefault()
		{
			// The local is left unassigned on purpose, so C# requires every field to be set before
			// it is returned; a new field added to the struct must also get a default below, or
			// this method will not compile.
			EditorPreferences retval;

			retval.ErrorPen = SymeLor.GeoMarketing.Shared.PenDescription.CreateDefault();
			// This assumes the default pen has at least one part, and it recolours only the first
			// part red.
			retval.ErrorPen.Parts[0].Foreground = System.Drawing.Color.Red;
			retval.MinimumAngle = 3;
			retval.MinimumDistance = 0.001;
			retval.MinimumLineEndDistance = 0.01;
			retval.MaximumDistance = 10;
			retval.CorrectLargeDistanceFollowingLoxodrome = false;
			retval.TestedErrorTypes = ErrorTypes.All;
			retval.MaximumErrorCount = 500;
			retval.UpDateOnTheFly = true;
			retval.AllowsDuplicateIds = false;
			retval.MaximumArea = 1.0;
			retval.MaximumPointNumber = 10;
			return retval;
		}
	}
}
