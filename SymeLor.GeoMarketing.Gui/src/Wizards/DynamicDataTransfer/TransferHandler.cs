/*
 * Wraps a DataImporter obtained from the running application and forwards most properties and
 * operations to it, so a data transfer wizard can move records from a source layer into a target
 * layer. Reassigning the source or target layer to a different layer clears the configured target
 * columns, so columns have to be set after both layers are chosen. The handler also owns a map
 * position form, which is disposed together with the importer. Dispose stops matching and waits a
 * bounded time for the background import before releasing the importer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.IO;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Api.Import;
using SymeLor.GeoMarketing.Shared;
using System.Data;
using SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicDataTransfer
{
	internal class TransferHandler : IDisposable, IImportHandler
	{
		DynamicDataTransferWizard _Wizard;
		DataImporter _DataImporter;
		Gui.Wizards.DynamicImportWizard.frmGetPositionFromMap _FrmMap;

		#region Public properties

		public Gui.Wizards.DynamicImportWizard.frmGetPositionFromMap FrmSelectFromMap
		{
			get { return _FrmMap; }
		}

		public ImportResultCounts Counts
		{
			get { return _DataImporter.Counts; }
		}

		public DataImporter DataImporter
		{
			get { return _DataImporter; }
		}

		public DataSet ImportErrors
		{
			get { return _DataImporter.ImportErrors; }
		}

		public int FullErrorCount
		{
			get { return _DataImporter.FullErrorCount; }
		}

		public IEnumerable<PairOf<object[]>> FullErrorData
		{
			get { return _DataImporter.FullErrorData; }
		}

		public bool CreateAutoIncrementKey
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool ImportInProgress
		{
			get { return _DataImporter.ImportInProgress; }
		}

		public DataImportMode ImportMode
		{
			get { return _DataImporter.ImportMode; }
			set { _DataImporter.ImportMode = value; }
		}

		public DynamicDataTransferWizard Wizard
		{
			get { return _Wizard; }
			set { _Wizard = value; }
		}

		public bool Done
		{
			get { return _DataImporter.Done; }
		}

		public IImportDataSource Source
		{
			get { return _DataImporter.Source; }
		}

		public DataSet SourcePreview
		{
			get { return _DataImporter.SourcePreview; }
		}

		public DataSet ResultPreview
		{
			get { return _DataImporter.ResultPreview; }
		}

		public DataSet TargetLayerPreview
		{
			get { return _DataImporter.TargetLayerPreview; }
		}

		public Layer TargetLayer
		{
			get { return _DataImporter.TargetLayer; }
			set
			{
				// The comparison uses the importer's value read back after the assignment.
				// Assigning the same layer again keeps the current column configuration, while any
				// other layer replaces it with an empty array.
				Layer OldTarget = _DataImporter.TargetLayer;
				_DataImporter.TargetLayer = value;
				if (OldTarget != _DataImporter.TargetLayer)
				{
					_DataImporter.SetTargetColumns(new TargetColumnConfiguration[0]);
				}
			}
		}

		public MatchConfiguration FirstPointConfiguration
		{
			get { return _DataImporter.FirstPointConfiguration; }
			set { _DataImporter.FirstPointConfiguration = value; }
		}
		#endregion

		#region Construct/Destruct

		public TransferHandler()
		{
			_DataImporter = GuiComponentAccessor.Instance.RegioApplication.CreateDataImporter();
			// Replacing existing data is only the default; callers can switch it through
			// ImportMode.
			_DataImporter.ImportMode = DataImportMode.ReplaceExistingData;

			_FrmMap = new Gui.Wizards.DynamicImportWizard.frmGetPositionFromMap();
		}

		public void Dispose()
		{
			//Stop reading the input source (usually from file e.g.)
			_DataImporter.ResetMatching();
			//Wait for thread to finish
			for (int i = 0; _DataImporter.ImportInProgress && i < 150; i++)
			{
				System.Threading.Thread.Sleep(100);
			}
			_DataImporter.Dispose();
			_FrmMap.Dispose();
		}

		#endregion

		#region Dynamic DataTransfer

		public TargetColumnConfiguration[] GetTargetColumns()
		{
			return _DataImporter.GetTargetColumns();
		}

		public void StartMatching()
		{
			_DataImporter.StartMatching();
		}

		public void ResetMatching()
		{
			_DataImporter.ResetMatching();
		}

		public void StartTarget()
		{
			_DataImporter.StartTarget();
		}

		public void ResetTarget()
		{
			_DataImporter.ResetTarget();
		}

		public void WriteResult()
		{
			_DataImporter.WriteResult();

			// When other instances of the layer are open, the layer is not saved here.
			if (TargetLayer.LocalOpenInstances == 1)		//DataTransfer Wizard ist hier noch enthalten
			{
				TargetLayer.Save();
			}
		}

		public void Correct(int[] sourceRows)
		{
			// Forwards with null as the final argument to the importer's overload.
			_DataImporter.Correct(sourceRows, null);
		}

		public void Correct(int[] sourceRows, LayerImportMatching matchType)
		{
			_DataImporter.Correct(sourceRows, matchType, null);
		}

		public int FindBestMatch(object compareValue, bool secondPoint, MatchType matchType)
		{
			return _DataImporter.FindBestMatch(compareValue, secondPoint, matchType);
		}

		public Layer SourceLayer
		{
			get
			{
				if (_DataImporter.Source != null)
				{
					// Casts without a type check, relying on the setter, which always stores a
					// LayerDataSource.
					return ((LayerDataSource)_DataImporter.Source).ApiLayer;
				}
				else
				{
					return null;
				}
			}
			set
			{
				Layer OldSource = null;
				// A source of another kind yields a null old layer. For example, switching from
				// such a source to any non-null layer counts as a change and clears the columns.
				if (_DataImporter.Source != null && _DataImporter.Source is LayerDataSource)
				{
					OldSource = ((LayerDataSource)_DataImporter.Source).ApiLayer;
				}
				// A new LayerDataSource is built on every assignment, even when the layer is
				// unchanged; only the column reset depends on the comparison.
				_DataImporter.Source = new LayerDataSource() { ApiLayer = value };
				if (OldSource != value)
				{
					SetTargetColumns(new TargetColumnConfiguration[0]);
				}				
			}
		}

		public void SetTargetColumns(TargetColumnConfiguration[] value)
		{
			_DataImporter.SetTargetColumns(value);
		}

		public string GetResultString()
		{
			StringBuilder sb = new StringBuilder();

			// Selects a string table message by the first point's match mode and fills it with the
			// source and target layer names, so both layers must be set for the listed modes. Any
			// other mode leaves the builder empty and returns an empty string.
			switch (_DataImporter.FirstPointConfiguration.MatchMode)
			{
				case ImportPositionMode.MatchEqualClmns:
				case ImportPositionMode.MatchVersionExactCtxCols:
					sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_MatchColUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					break;
				case ImportPositionMode.MatchHierarchy:
					sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_HierarchyUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					break;
				case ImportPositionMode.MatchNextLocation:
					sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_NextLocationUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					break;
				case ImportPositionMode.MatchByDistribution:
					sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_DistributeDataUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					break;
				case ImportPositionMode.MatchOverlaps:
					// For overlap matching, the wording depends on whether the source layer is
					// territorial, which decides if containing objects or contained objects were
					// used.
					if (SourceLayer.Type == LayerType.Territorial)
					{
						sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_ContainingObjectsUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					}
					else
					{
						sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_ObjectsContainedUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					}
					break;
				case ImportPositionMode.GeoPointToStreet:
					sb.AppendLine(GuiManager.StringTable.Get("DataTransfer_Result_StreetPointsUsed", new object[] { SourceLayer.Name, _DataImporter.TargetLayer.Name }));
					break;
			}

			return sb.ToString();
		}
		#endregion

		internal void RemoveErrors(int[] sourceRows)
		{
			_DataImporter.RemoveErrors(sourceRows);
		}
	}
}
