/*
 * Contract an import wizard reads its setup through: target columns, match settings, import mode,
 * key creation, source and target layer, and matching of a value.
 */
using System; 
 
using SymeLor.GeoMarketing.Api; 
using SymeLor.GeoMarketing.Api.Import; 
 
using Shared=SymeLor.GeoMarketing.Shared;


namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard 
{
	internal interface IImportHandler
	{
      	TargetColumnConfiguration[] GetTargetColumns();
		MatchConfiguration FirstPointConfiguration { get; }
		Shared.DataImportMode ImportMode { get; }
		bool CreateAutoIncrementKey { get; }
		Shared.IImportDataSource Source { get; }
		Api.Layer TargetLayer { get; }

		int FindBestMatch(Object compareValue, bool secondPoint, MatchType matchType);
		frmGetPositionFromMap FrmSelectFromMap{get;}
	}
} 
