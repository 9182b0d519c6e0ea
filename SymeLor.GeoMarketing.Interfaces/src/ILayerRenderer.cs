using System;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Manages drawing of layers on the map. Different renderers might produce static or dynamic resulsts.
	/// </summary>
	public interface ILayerRenderer
	{
		/// <summary>
		/// Returns the type of this renderer.
		/// </summary>
		ushort Type { get; }

		/// <summary>
		/// Gets a renderer parameter, optionally accessing an individual object.
		/// </summary>
		/// <param name="paramKey"></param>
		/// <param name="keys"></param>
		/// <returns></returns>
		object GetParameter(string paramKey, params object[] keys);

		/// <summary>
		/// Sets a renderer parameter, optionally accesing an individual object.
		/// </summary>
		/// <param name="paramKey"></param>
		/// <param name="parameters"></param>
		void SetParameter(string paramKey, params object[] parameters);

		/// <summary>
		/// Destroys this renderer.
		/// </summary>
		void Destroy();

		/// <summary>
		/// The layer or symbol container that holds this renderer.
		/// </summary>
		IProjectMember Owner { get; }

		/// <summary>
		/// The map layer that is presented by this renderer.
		/// </summary>
		IMapLayer MapLayer { get; }

		/// <summary>
		/// Gets the layer that is referenced by this renderer
		/// </summary>
		ILayer ReferencedLayer { get; }

		/// <summary>
		/// tells about the renderer being able to give attribute query boxes for features.
		/// </summary>
		bool SupportsAttributeQuery { get; }

		/// <summary>
		/// When true, pens are set per object instead of once for the renderer.
		/// </summary>
		bool UsesIndividualPens
		{
			// Read-only. It depends on the renderer's configuration.
			get;
		}

		/// <summary>
		/// When true, brushes are set per object.
		/// </summary>
		bool UsesIndividualBrushes
		{
			// Read-only.
			get;
		}

		/// <summary>
		/// When true, symbols are set per object.
		/// </summary>
		bool UsesIndividualSymbols
		{
			// Read-only.
			get;
		}
	}
}
