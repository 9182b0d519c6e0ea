/*
 * A view over one layer that keeps a selection of its objects, addressed by object index, by
 * object key, or set from a formula. It also counts selection changes and lists the changed keys
 * and indices, with ResetSelectionChanges to clear that record, and offers layer, column and undo
 * events. AggregateSelected and GetAnySelectedKey read from the current selection.
 */
namespace SymeLor.GeoMarketing.Interfaces
{
	using SymeLor.GeoMarketing.Shared;

	public interface IUserLayerView
	{
		ILayer Layer { get; }
		void MoveSelectedToTop();
		bool IsSelected(int objIndex);
		void SetSelected(int objIndex, bool value);
		bool ToggleSelected(int objIndex);
		bool IsSelectedByKey(int objectKey);
		void SetSelectedByKey(int objectKey, bool value);
		bool SetSelectedByFormula(string formula, bool selected);
		bool ToggleSelectedByKey(int objectKey);
		bool ToggleSelectedByFormula(string formula);
		void SelectAll();
		void DeselectAll();
		void ToggleAll();
		bool IsAnySelected();
		bool AreAllSelected();
		void Close();
		int[] SelectedKeys { get; }
		int[] SelectedIndices { get; }
		int SelectionCount { get; }
		int SelectionChangeCount { get; }
		int[] SelectionChangedKeys { get; }
		int[] SelectionChangedIndices { get; }
		void ResetSelectionChanges();
		event ChangeEventHandler LayerChanged;
		event BeforeAndAfterFiringHandler ColumnsFiring;
		event UndoEventHandler UndoStackChanged;
		int AggregateSelected(string id);
		int AggregateSelected(IColumn ownerColumn, string id);
		int GetAnySelectedKey();
	}
}
