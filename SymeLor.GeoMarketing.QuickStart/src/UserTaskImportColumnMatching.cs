using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.QuickStart
{
	/// <summary>
	/// A column matching of a recorded import together with the role its target column had in the
	/// layer (ID column, owner column).
	/// </summary>
	internal class UserTaskImportColumnMatching
	{
		public UserTaskImportColumnMatching(ImportColumnMatching importColumnMatching, bool targetColumnIsIdColumn, bool targetColumnIsOwnerColumn)
		{
			this._importColumnMatching = importColumnMatching;
			this._targetColumnIsIdColumn = targetColumnIsIdColumn;
			this._targetColumnIsOwnerColumn = targetColumnIsOwnerColumn;
		}

		public string SourceColumnName
		{
			get { return this._importColumnMatching.SourceColumnName; }
		}

		public bool TargetColumnIsIdColumn
		{
			get { return this._targetColumnIsIdColumn; }
		}

		public bool TargetColumnIsOwnerColumn
		{
			get { return this._targetColumnIsOwnerColumn; }
		}

		private ImportColumnMatching _importColumnMatching;
		private bool _targetColumnIsIdColumn;
		private bool _targetColumnIsOwnerColumn;
	}
}
