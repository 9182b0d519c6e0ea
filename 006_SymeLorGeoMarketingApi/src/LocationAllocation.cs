using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Api
{
	/// <summary>
	/// What the location allocation minimises or maximises. Weighted variants use
	/// LocationAllocationSettings.WeightColumnKey, unweighted ones count the demand objects.
	/// </summary>
	public enum LocationAllocationOptimizationType
	{
		MinImpedanceUnweighted,
		MinImpedanceWeighted,
		MaxCoverageUnweighted,
		MaxCoverageWeighted
	}

	/// <summary>
	/// The parameters of one location allocation run, filled by the location allocation dialog.
	/// Empty layer keys mean "not used"; "-2147483648" as WeightColumnKey means no weight column.
	/// </summary>
	public struct LocationAllocationSettings
	{
		public KeyValuePair<string, string[]>[] DialogSettings;
		public string DemandLayerKey;
		public string CandidateLocationsLayerKey;
		public bool UseSelectionForCandidates;
		public string FixedLocationsLayerKey;
		public int NumberOfLocations;
		public int NumberOfRuns;
		public LocationAllocationOptimizationType OptimizationType;
		public int RoutingLimit;
		public float DemandLimit;
		public string WeightColumnKey;
		public GeoLengthUnit GeoLengthUnit;
		public bool UseInfrastructure;
		public string LocationLayerName;
		public string OwnerLayerName;
		public bool CreateNewOwnerLayer;
	}

	/// <summary>
	/// Runs a location allocation on a project. Project.GetLocationAllocationManager hands out a
	/// new instance per run.
	/// </summary>
	public class LocationAllocationManager : IDisposable
	{
		Project _Project;
		float _Coverage;
		string _AverageDistance = "";
		bool _ResultAvailable;
		bool _WriteResult = true;

		internal LocationAllocationManager(Project project)
		{
			_Project = project;
		}

		/// <summary>Share of the demand covered by the chosen locations (0..1).</summary>
		public float Coverage { get { return _Coverage; } }

		/// <summary>Average distance of the demand to its location, formatted with its unit.</summary>
		public string AverageDistance { get { return _AverageDistance; } }

		/// <summary>True once a run has an intermediate result that can be accepted.</summary>
		public bool ResultAvailable { get { return _ResultAvailable; } }

		/// <summary>Whether a cancelled run still writes its best result so far.</summary>
		public bool WriteResult
		{
			get { return _WriteResult; }
			set { _WriteResult = value; }
		}

		/// <summary>
		/// Checks that every layer the settings name exists in the project. Returns false with the
		/// message in error otherwise.
		/// </summary>
		public bool Check(LocationAllocationSettings settings, ref string error)
		{
			foreach (string key in new string[] { settings.DemandLayerKey, settings.CandidateLocationsLayerKey, settings.FixedLocationsLayerKey })
			{
				if (!String.IsNullOrEmpty(key) && _Project.Layers[key] == null)
				{
					error = ApiStrings.Err_MemberKeyNotFound;
					return false;
				}
			}
			if (String.IsNullOrEmpty(settings.DemandLayerKey))
			{
				error = ApiStrings.Err_MemberKeyNotFound;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the optimisation and returns the key of the created location layer.
		/// </summary>
		public string Run(LocationAllocationSettings settings)
		{
			// The backend offers no location allocation computation.
			throw new NotSupportedException("Location allocation is not available in this build.");
		}

		/// <summary>Writes the run's result properties to the created location layer.</summary>
		public void AddProperties(string locationLayerName)
		{
			throw new NotSupportedException("Location allocation is not available in this build.");
		}

		public void Dispose()
		{
			_Project = null;
		}
	}

	public partial class Project
	{
		/// <summary>Returns a new manager for one location allocation run on this project.</summary>
		public LocationAllocationManager GetLocationAllocationManager()
		{
			return new LocationAllocationManager(this);
		}

		/// <summary>Returns the info of the layer with the given name, or null if there is none.</summary>
		public LayerInfo GetLayerInfo(string layerName)
		{
			foreach (Layer layer in Layers)
			{
				if (layer.Name == layerName) return new LayerInfo(layer);
			}
			return null;
		}
	}

	public partial class Layer
	{
		/// <summary>True when the layer stores a distance graph (see the district facade).</summary>
		public bool HasDistanceGraph
		{
			get { return Application.InternalApplication.DistrictFacade.HasDistanceGraph(_backendLayer); }
		}
	}
}
