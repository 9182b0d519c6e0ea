/*
 * Keeps a GUI-side group of map layers next to the API group it wraps. Visibility passes straight
 * through to the API object, while the name, key and layer list live only here. Add and Remove
 * each build a new array, so an array already returned by MapLayers is not altered by later calls.
 */
namespace SymeLor.GeoMarketing.Gui.MapControl
{
	internal class MapLayerGroup
	{
		private SymeLor.GeoMarketing.Api.MapLayerGroup		_ApiMlg;
		private SymeLor.GeoMarketing.Api.MapLayer[]			_MapLayers;
		private string									_Key;
		private string									_Name = "Gruppe";

		public MapLayerGroup(SymeLor.GeoMarketing.Api.MapLayerGroup ApiMlg)
		{
			_ApiMlg = ApiMlg;
			_MapLayers = new SymeLor.GeoMarketing.Api.MapLayer[0];
			// The key is copied once, so setting Key later does not change the API group.
			_Key = ApiMlg.Key;
		}

		public string Name
		{
			get {return _Name;}
			set {_Name = value;}
		}

		public string Key
		{
			get {return _Key;}
			set {_Key = value;}
		}

		public SymeLor.GeoMarketing.Api.MapLayerGroup ApiMlg
		{
			get {return _ApiMlg;}
			set {_ApiMlg = value;}
		}

		public SymeLor.GeoMarketing.Api.MapLayerGroupVisibility Visible
		{
			get {return _ApiMlg.Visible;}
			set {_ApiMlg.Visible = value;}
		}

		public void Add(SymeLor.GeoMarketing.Api.MapLayer[] NewMapLayers, int InsertIndex)
		{
			// An index below 0 or past the end appends. Example: with [A,B,C], inserting [X,Y] at
			// 1 copies A, then at i=1 adds X, Y and B, then C, giving [A,X,Y,B,C].
			if(InsertIndex < 0 || InsertIndex > _MapLayers.Length)
				InsertIndex = _MapLayers.Length;

			System.Collections.ArrayList oAl = new System.Collections.ArrayList();
			bool bInserted = false;

			bool bAddToEnd = false;

			// An index equal to the length, which includes every index on an empty group, is never
			// met inside the loop. So all existing layers are copied first and the new ones are
			// appended after the loop.
			if(InsertIndex == _MapLayers.Length)
			{
				bInserted = true;
				bAddToEnd = true;
			}

			for(int i = 0; i < _MapLayers.Length; i++)
			{
				if(i < InsertIndex || bInserted)
				{
					oAl.Add(_MapLayers[i]);
				}
				else if(i == InsertIndex)
				{
					for(int j = 0; j <NewMapLayers.Length; j++)
					{
						oAl.Add(NewMapLayers[j]);
					}
					oAl.Add(_MapLayers[i]);
					bInserted = true;
				}
			}

			if(bAddToEnd)
			{
				for(int j = 0; j <NewMapLayers.Length; j++)
				{
					oAl.Add(NewMapLayers[j]);
				}
				
			}
			_MapLayers = (SymeLor.GeoMarketing.Api.MapLayer[])oAl.ToArray(typeof(SymeLor.GeoMarketing.Api.MapLayer));
		}

		public void Remove(SymeLor.GeoMarketing.Api.MapLayer[] maplayers)
		{
			System.Collections.ArrayList oAl = new System.Collections.ArrayList();

			for(int i = 0; i < _MapLayers.Length; i++)
			{
				bool bOkay = false;
				
				// A layer is dropped when its Key equals the Key of any given layer. Given layers
				// with no match are ignored, and every existing layer sharing a matching key is
				// removed.
				for(int j = 0; j < maplayers.Length; j++)
				{
					if(_MapLayers[i].Key == maplayers[j].Key)
					{
						bOkay = true;
						break;
					}
				}

				if(!bOkay)
				{
					oAl.Add(_MapLayers[i]);
				}
			}

			_MapLayers = (SymeLor.GeoMarketing.Api.MapLayer[])oAl.ToArray(typeof(SymeLor.GeoMarketing.Api.MapLayer));
		}

		public SymeLor.GeoMarketing.Api.MapLayer[] MapLayers
		{
			get {return _MapLayers;}
		}
	}
}
