using System;
using System.Drawing;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
	/// <summary>
	/// Provides a special type of map selection that may be specific to a special edit view on one particular map
	/// (a so-called marking).
	/// </summary>
	public interface IMapSelectionPane: IDisposable
	{
		/// <summary>
		/// Returns the key that all other calls of this pane use to refer to the marking.
		/// </summary>
		int CreateMarking( ILayer layer );
		void RemoveMarking( int markingKey );
		void SetColor( int markingKey, Color color );
		Color GetColor( int markingKey );

		/// <summary>
		/// Replaces the marking's object keys as a whole.
		/// </summary>
		void SetSelection( int markingKey, int[] objectKeys );
		int[] GetSelection( int markingKey );

		/// <summary>
		/// The map linked to this pane.<para/>
		/// Attention: If this pane is used for another map, use that one to create a new pane.
		/// </summary>
		IMap LinkedMap { get; }
	}
}
