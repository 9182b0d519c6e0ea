/*
 * Translates between a resorted order of layer objects and their original sorted index or object
 * key, and reads raw or formatted column values by resorted index.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	public interface IResortedLayerView
	{
		object GetValue(int columnIndex, int resortedObjectIndex);
		string GetFormattedValue(int columnIndex, int resortedObjectIndex);
		int GetOriginalIndex(int resortedObjectIndex);
		int GetObjectKey(int resortedObjectIndex);
		int GetResortedIndex(int originalSortedIndex);
		int GetResortedIndexFromKey(int objectKey);
	}
}
