namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IRelation : IProjectMember
	{

		RelationType Type { get; }

		ILayer FromLayer { get; }
		ILayer ToLayer { get; }

		/// <summary>
		/// The columns whose values a column value relation matches, on FromLayer and on ToLayer;
		/// null for every other kind of relation.
		/// </summary>
		IColumn FromColumn { get; }
		IColumn ToColumn { get; }

		/// <summary>
		/// The four conversion methods map object keys in both directions between FromLayer and
		/// ToLayer; the overloads with a formula also filter the result.
		/// </summary>
		int[] ConvertObjectKeys_FromTo(int[] fromKeys);
		int[] ConvertObjectKeys_ToFrom(int[] toKeys);

		int[] ConvertObjectKeys_FromTo(int[] fromKeys, string filterFormula);
		int[] ConvertObjectKeys_ToFrom(int[] toKeys, string filterFormula);

		bool IsTemporary { get; }

		ILayer[] ReferencedLayers { get; }
		
		/// <summary>
		/// Adds one explicit pair of keys, from FromLayer to ToLayer.
		/// </summary>
		void AddCustomPair(int fromKey, int toKey);

		/// <summary>
		/// Returns a new relation that points at the updated layers.
		/// </summary>
		IRelation CloneForNewLayers(LayerUpdateSettings settings);

		bool IsValid { get; }

		bool Sticky { get; set; }
	}
}
