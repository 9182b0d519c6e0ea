/*
 * Loads a layer's column-group settings into editable arrays and writes them back inside one layer
 * transaction. The constructor reads the group properties, plus each column's "ColumnGroupDataKey"
 * metadata entry. Save writes both back and sets the layer's "LayerProvidesBackgroundData" entry
 * to "True". If any write throws, Save rolls the transaction back and rethrows; otherwise it
 * commits. Clone makes an independent copy for editing.
 */
using System;
using System.Collections.Generic;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.DataApi
{
	internal class ColumnGroupMetaDataContainer : ICloneable
	{
		public Layer Layer;
        public ColumnGroupProperties[] GroupProperties;
        /// <summary>
        /// Parallel to Layer.Columns: entry i holds column i's group key, or an empty string when
        /// that column had none.
        /// </summary>
        public string[] GroupColumnKeys;

		public ColumnGroupMetaDataContainer( Layer layer )
		{
			Layer = layer;
			IDictionary<string, string> metaData = layer.Metadata;

            GroupProperties = ColumnGroupProperties.GetGroupProperties(layer);
            GroupColumnKeys = new string[layer.Columns.Count];
            for (int i = 0; i < layer.Columns.Count; i++)
            {
                Column col = layer.Columns[i];

                if (col.Metadata.ContainsKey("ColumnGroupDataKey"))
                {
                    GroupColumnKeys[i] = col.Metadata["ColumnGroupDataKey"];
                }
                else
                {
                    GroupColumnKeys[i] = "";
                }
            }
		}

		public void Save()
		{
			Layer.StartTransaction( DataManager.StringTable.Get( "SetMetaData" ) );
			try
			{
				ColumnGroupProperties.SaveToLayer(Layer, GroupProperties);
                for (int i = 0; i < GroupColumnKeys.Length; i++)
                {
                    // Keys are matched to columns by position, so the column order must be the one
                    // read in the constructor.
                    Column col = Layer.Columns[i];
                    if ( col.Metadata.ContainsKey( "ColumnGroupDataKey" ) )
                    {
                        col.Metadata["ColumnGroupDataKey"] = GroupColumnKeys[i];
                    }
                    else
                    {
                        col.Metadata.Add( "ColumnGroupDataKey", GroupColumnKeys[i]);
                    }
                }

				if ( Layer.Metadata.ContainsKey( "LayerProvidesBackgroundData" ) )
				{
					Layer.Metadata["LayerProvidesBackgroundData"] = "True";
				}
				else
				{
					Layer.Metadata.Add( "LayerProvidesBackgroundData", "True" );
				}

			}
			catch
			{
				Layer.RollbackTransaction();
				throw;
			}

			Layer.CommitTransaction();
		}

        #region ICloneable Members
        public object Clone()
        {
            // The constructor re-reads the layer. Its arrays are then replaced by copies of this
            // instance's possibly edited state, with each group property cloned on its own.
            ColumnGroupMetaDataContainer clone = new ColumnGroupMetaDataContainer(Layer);
            clone.GroupProperties = new ColumnGroupProperties[GroupProperties.Length];
            for (int i = 0; i < GroupProperties.Length; i++)
            {
                clone.GroupProperties[i] = (ColumnGroupProperties)this.GroupProperties[i].Clone();
            }
            clone.GroupColumnKeys = (string[]) this.GroupColumnKeys.Clone();
            return clone;
        }
        #endregion
    }
}
