using System;
using System.Drawing;

using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces.Editor
{
	/// <summary>
	/// Index of the error in the tracker that was added, removed or changed.
	/// </summary>
	public delegate void ErrorTrackerChangeDelegate(int index);

	/// <summary>
	/// enum for the different kind of errors which can be checked for
	/// </summary>
	[Flags]
	public enum ErrorTypes : uint
	{
		/// <summary>
		/// an object has no vertices
		/// </summary>
		EmptyObject				= 0x1,
		/// <summary>
		/// an object has vertices that are collinear
		/// </summary>
		DegeneratedObject		= 0x2,
		/// <summary>
		/// the same vertex occurs at least twice in the same object
		/// </summary>
		DuplicateVertex			= 0x4,
		/// <summary>
		/// two objects are congruent
		/// </summary>
		DuplicateObject			= 0x8,
		/// <summary>
		/// an object has two vertices too close to each other
		/// </summary>
		VerticesTooNarrow		= 0x10,
		/// <summary>
		/// an object has two vertices too wide apart from each other
		/// </summary>
		VerticesTooWide			= 0x20,
		/// <summary>
		/// calculated centroid of an object is not in the object
		/// </summary>
		CentroidOutsidePolygon	= 0x40,
		/// <summary>
		/// an object consists of at least two unconnected parts
		/// </summary>
		ConnectedObjectParts	= 0x80,
		/// <summary>
		/// an object has an angle too acute
		/// </summary>
		AcuteAngle				= 0x100,
		/// <summary>
		/// the borders of two objects are intersecting each other
		/// </summary>
		Intersection			= 0x200,
		/// <summary>
		/// an object is completely surrounded by another one
		/// </summary>
		InvalidEnclave			= 0x400,
		/// <summary>
		/// an object has a hole inside that is not outside
		/// </summary>
		EmptyHole				= 0x800,
		/// <summary>
		/// Two objects border each other that don't agree with each other regarding their topology
		/// </summary>
		GapOrOverlap			= 0x1000,
		/// <summary>
		/// an object has minimum width too small
		/// </summary>
		ObjectsTooNarrow = 0x2000,
		/// <summary>
		/// a line layer has no geometric point of intersection with any other line layer (only for PDQ projects!)
		/// a more severe instance occurs when the two ends of the line are not directly connected in any way
		/// </summary>
		LineGap = 0x4000,
		/// <summary>
		/// several objects intersect and conflict with their hierarchy positions
		/// </summary>
		Hierarchy = 0x8000,


		/// <summary>
		/// all kind of errors
		/// </summary>
		All						= 0xffff,
	}

	/// <summary>
	/// an error that has been found in an editor session
	/// </summary>
	public interface IEditorError
	{
		/// <summary>
		/// internal id, serves only as identifier
		/// </summary>
		int Id { get; }
		/// <summary>
		/// whether check for (i.e. create instances of) this error type is allowed
		/// </summary>
		bool Enabled { get; set; }
		/// <summary>
		/// what type of error has been found
		/// </summary>
		ErrorTypes Type { get; }
		/// <summary>
		/// human readable object description: errornous objects separated by comma and optional space
		/// </summary>
		string ObjectDescriptions { get; }
		/// <summary>
		/// flat box containing all relevant objects
		/// </summary>
		BoundingBox BoundingBox { get; }
		/// <summary>
		/// strengh of the error (whether it is an error or just something you should take a look at)
		/// </summary>
		bool CanShow { get; }
		/// <summary>
		/// go to this error on the map
		/// </summary>
		void FitIn();
		/// <summary>
		/// whether or not this error can be autocorrected (at all)
		/// </summary>
		bool CanAutoCorrect { get; }
		/// <summary>
		///autocorrect thiis error alone, remove it from the collection
		/// </summary>
		void AutoCorrect();
	}

	/// <summary>
	/// Selects which reference point of an object is used as its centroid.
	/// </summary>
	public enum CentroidType
	{
		/// <summary>
		/// center of flat outline
		/// </summary>
		GeoCentroid,
		/// <summary>
		/// anchor position of the object on the map
		/// </summary>
		ObjectAnchor,
		/// <summary>
		/// anchor position of the label on the map
		/// </summary>
		LabelAnchor,
		// Other versions' names of these values, which callers in this code use:
		BoxCenter = GeoCentroid,
		PointsAnchor = ObjectAnchor,
	}

	/// <summary>
	/// Links a centroid position to its object and states which kind of point it is.
	/// </summary>
	public struct EditorCentroidDescription
	{
		/// <summary>
		/// absolute geographic coordinates of the actual object centroid
		/// </summary>
		public Point GeoCoordinates;
		/// <summary>
		/// index of the object this point is associated with
		/// </summary>
		public int ObjectIndex;
		/// <summary>
		/// type of point this object represents
		/// </summary>
		public CentroidType CentroidType;
	}

	/// <summary>
	/// open, create, transform editor objects and check for errors
	/// </summary>
	public interface IEditorFacade
	{
		/// <summary>
		/// start an editor session on a map
		/// </summary>
		/// <param name="map">map to apply/inspect</param>
		IEditorSession CreateEditorSession(IMap map);
		/// <summary>
		/// start an editor session on the first layer of a map of the project
		/// </summary>
		/// <param name="project">project</param>
		IEditorSession CreateEditorSession(IProject project);

		/// <summary>
		/// settings used by all editor sessions (of all projects)
		/// </summary>
		EditorPreferences Preferences { get; set; }
	}
}
