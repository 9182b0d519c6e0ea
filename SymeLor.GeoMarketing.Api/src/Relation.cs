using System;
using System.Collections.Generic;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// Relation between layers. Used to link data objects together.
    /// </summary>
    public class Relation
    {
        /// <summary>
        /// The internal relation.
        /// </summary>
        private GeoMarketing.Interfaces.IRelation _relation;
        /// <summary>
        /// The project.
        /// </summary>
        private Project _project;
        /// <summary>
        /// True if the relation exists otherwise false.
        /// </summary>
        private bool _exist;
        /// <summary>
        /// The local key.
        /// </summary>
        private string _localKey;

        /// <summary>
        /// Returns the key of the relation.
        /// </summary>
        public string Key
        {
            get
            {
                return _relation.Key;
            }
        }

        /// <summary>
        /// The internal relation object.
        /// </summary>
        public GeoMarketing.Interfaces.IRelation InternalRelation
        {
            get
            {
                return _relation;
            }
        }

        /// <summary>
        /// Returns the type of a relation.
        /// </summary>
        public RelationType Type
        {
            get
            {
                return ApiTools.ToApi(this.InternalRelation.Type);
            }
        }
        /// <summary>
        /// The name of the relation.
        /// </summary>
        public string Name
        {
            get
            {
                return InternalRelation.Name;
            }
        }
        /// <summary>
        /// The project the relation belongs to.
        /// </summary>
        public Project Project
        {
            get
            {
                return _project;
            }
        }
        
        /// <summary>
        /// Gets/sets if the relation is sticky.
        /// </summary>
        public bool Sticky
        {
            get { return _relation.Sticky; }
            set { _relation.Sticky = value; }
        }

        /// <summary>
        /// Gets the 'from' side of the relation.
        /// </summary>
        public Layer FromLayer
        {
           get
            {
              GeoMarketing.Interfaces.ILayer internalLayer = InternalRelation.FromLayer;
              // Returns null when the layer belongs to no loaded project, so callers must check.
              return FindApiLayer(internalLayer);
          }
        }


        /// <summary>
        /// Gets the 'to' side of the relation.
        /// </summary>
        public Layer ToLayer
        {
            get
            {
              GeoMarketing.Interfaces.ILayer internalLayer = InternalRelation.ToLayer;
              return FindApiLayer(internalLayer);
            }
        }

        /// <summary>
        /// Key of the matched column on the 'from' side of a column value relation; null for
        /// other relations.
        /// </summary>
        public string FromColumnKey
        {
            get { return InternalRelation.FromColumn == null ? null : InternalRelation.FromColumn.ColumnID.ToString(); }
        }

        /// <summary>
        /// Key of the matched column on the 'to' side of a column value relation; null for other
        /// relations.
        /// </summary>
        public string ToColumnKey
        {
            get { return InternalRelation.ToColumn == null ? null : InternalRelation.ToColumn.ColumnID.ToString(); }
        }

        /// <summary>
        /// Calculates keys on the 'to' side for given 'from' object keys.
        /// </summary>
        /// <param name="fromKeys">Array of 'from' keys.</param>
        /// <returns>Array of 'to' keys. !Can contain null components.</returns>
        public int[] ConvertObjectKeys_FromTo(int[] fromKeys)
        {
            return InternalRelation.ConvertObjectKeys_FromTo(fromKeys);
        }
        /// <summary>
        /// Calculates keys on the 'from' side for given 'to' object keys.
        /// </summary>
        /// <param name="toKeys">Array of 'to' keys.</param>
        /// <returns>Array of 'from' keys. !Can contain null components.</returns>
        public int[] ConvertObjectKeys_ToFrom(int[] toKeys)
        {
            return InternalRelation.ConvertObjectKeys_ToFrom(toKeys);
        }

        /// <summary>
        /// Calculates keys on the 'to' side for given 'from' object keys.
        /// Allow for faster retrival when filter is known.
        /// </summary>
        /// <param name="fromKeys">Array of 'from' keys.</param>
        /// <param name="filter">Filter on 'to' side</param>
        /// <returns>Array of 'to' keys. !Can contain null components.</returns>
        public int[] ConvertObjectKeys_FromTo(int[] fromKeys, string filter)
        {
            return InternalRelation.ConvertObjectKeys_FromTo(fromKeys, filter);
        }
        /// <summary>
        /// Calculates keys on the 'from' side for given 'to' object keys.
        /// Allow for faster retrival when filter is known.
        /// </summary>
        /// <param name="toKeys">Array of 'to' keys.</param>
        /// <param name="filter">Filter on 'to' side</param>
        /// <returns>Array of 'from' keys. !Can contain null components.</returns>
        public int[] ConvertObjectKeys_ToFrom(int[] toKeys, string filter)
        {
            return InternalRelation.ConvertObjectKeys_ToFrom(toKeys, filter);
        }
        
        /// <summary>
        /// Indicates whether the relation is temporary.
        /// </summary>
        public bool IsTemporary
        {
            get { return InternalRelation.IsTemporary; }
        }

        /// <summary>
        /// Tests the integrity of the relation.
        /// </summary>
        public bool IsValid
        {
            get { return _relation.IsValid; }
        }

        /// <summary>
        /// Gets the referenced layers.
        /// </summary>
        /// <remarks>The referenced layers of an Inferred relation contains the input layers of the inference---and not the inferred layer.</remarks>
        public Layer[] ReferencedLayers {
            get {
                // A null array from the internal relation is passed through as null. Individual
                // entries may also be null where a layer is not found.
                GeoMarketing.Interfaces.ILayer[] ILayers = InternalRelation.ReferencedLayers;
                if (ILayers == null)
                {
                    return null;
                }
                Layer[] ALayers = new Layer[ILayers.Length];
                for (int i = 0; i < ILayers.Length; i++)
                {
                    GeoMarketing.Interfaces.ILayer ILayer = ILayers[i];
                    ALayers[i] = FindApiLayer(ILayer);
                }
                return ALayers;
            }
        }

        #region Static Methods
        /// <summary>
        /// Returns default name for relation.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <param name="targetName"></param>
        /// <param name="inferedName"></param>
        /// <param name="type"></param>
        public static string GetDefaultRelationName(string sourceName, string targetName, string inferedName, RelationType type) 
        {
            // The arrow tags tell relations of different types apart when they join the same
            // layers. Unlisted types get an empty name.
            switch (type) {
                case RelationType.AggregationHierarchy:
                    return sourceName + " -agg->" + targetName;
                case RelationType.ColumnValues:
                    return sourceName + " -col->" + targetName;
                case RelationType.Custom:
                    return sourceName + " -cus->" + targetName;
                case RelationType.GeoPosition:
                    return sourceName + " -geo->" + targetName;
                case RelationType.Inferred:
                    // Only Inferred relations use inferedName. For example "A", "B" and "X" give
                    // "A -ind(X)->B".
                    return sourceName + " -ind(" + inferedName + ")->" + targetName;
            }
            return "";
        }

        #endregion Static Methods

        #region "Internal Code"
        /// <summary>
        /// Internal constructor.
        /// </summary>
        /// <param name="relation"></param>
        internal Relation(Project project, GeoMarketing.Interfaces.IRelation relation)
        {
            _project = project;
            _relation = relation;
            _exist = true;
            // The key is frozen here, so LocalKey keeps the key the relation had when this wrapper
            // was made.
            _localKey = relation.Key;
        }

        /// <summary>
        /// Exist property.
        /// </summary>
        internal bool Exist
        {
            get
            {
                return _exist;
            }
            set
            {
                _exist = value;
            }
        }

        /// <summary>
        /// LocalKey property.
        /// </summary>
        internal string LocalKey
        {
            get
            {
                return _localKey;
            }
        }
        #endregion "Internal Code"

        private Layer FindApiLayer(GeoMarketing.Interfaces.ILayer internalLayer)
        {
            if (internalLayer == null)
            {
                return null;
            }
            Layer aLayer = null;
            RegioApplication app = _project.Application;
            if (app == null)
            {
                return null;
            }
            else
            {
                // Main-project layers are looked up first. Background projects are searched only
                // when that lookup fails or the layer belongs elsewhere.
                if ((app.Project != null) && (internalLayer.Project == app.Project.InternalProject))
                {
                    aLayer = app.Project.Layers[internalLayer.Key];
                }

                if (aLayer == null)
                {
                    BackgroundProject[] bProjects = app.BackgroundProjectTree.AvailableBackgroundProjects;
                    if (bProjects != null)
                    {
                        // The loop does not break, so if several background projects match, the
                        // last one's lookup decides, including a null result.
                        foreach (BackgroundProject bkgrd in bProjects)
                        {
                            if (internalLayer.Project == bkgrd.InternalProject)
                            {
                                aLayer = bkgrd.Layers[internalLayer.Key];
                            }
                        }
                    }
                }
            }
            return aLayer;
        }

        #region Special Methods

        /// <summary>
        /// Creates a clone for new layers.
        /// </summary>
        public Relation CloneForNewLayers(UpdateSettings settings)
        {
            // ToInternal throws if settings hold null arrays or column keys that are not integers.
            GeoMarketing.Interfaces.IRelation irel = InternalRelation.CloneForNewLayers(settings.ToInternal());
            Relation rel = new Relation(this.Project, irel);

          // Set default name to relation
          string inferedName = string.Empty;
          // An empty inferred name is passed, so an Inferred clone is named like "A -ind()->B".
          // FromLayer and ToLayer must resolve to a layer, otherwise this throws.
          rel.InternalRelation.Name = GetDefaultRelationName(rel.FromLayer.Name, rel.ToLayer.Name, inferedName, Type);

          // The clone is saved before it is returned, yet it is not added to any
          // RelationCollection here.
          rel.InternalRelation.Save();

            return rel;
        }
        #endregion Special Methods
    }
  /// <summary>
  /// For the relation conversion of trip points to road segments, the same trip points
  /// need to be linked to two different road segment layers.
  /// </summary>
  public struct UpdateSettings 
    {
        /// <summary>
        /// The layers which will be updated
        /// </summary>
        public Layer[] OldLayers, NewLayers;

        /// <summary>
        /// Maps column keys of the Old layer to column keys of the New layer 
        /// </summary>
        public Dictionary<string, string>[] ColKeys;

        /// <summary>
        /// Columns that refer to other columns on the opposite layer of the relation
        /// </summary>
        public string[][] LinkedColumns;

        /// <summary>
        /// Layers of the columns that are linked
        /// </summary>
        public Layer[][] LinkedSourceLayers ;
        public string[][] LinkedSourceColumnKeys;
        public ColumnCalculationMode[][] LinkedCalculationModes;

        public string[][] TargetColumnKeys;
        public string[][] SourceColumnKeys;
        public string[][] TargetLayers ;
        public ColumnCalculationMode[][] CalculationModes;
        
        public UpdateSettings(Layer[] oldLayers, Layer[] newLayers, 
            Dictionary<string, string>[] colKeys,
            string[][] linkedColumns, Layer[][] linkedSourceLayers, 
            string[][] linkedSourceColumnKeys,
            ColumnCalculationMode[][] calculationModes, 
            string[][] targetColumnKeys, string[][] targetLayers, string[][] sourceColumnKeys,
            ColumnCalculationMode [][] targetCalculationModes)
        {
            this.OldLayers = oldLayers;
            this.NewLayers = newLayers;
            this.ColKeys = colKeys;
            this.LinkedColumns = linkedColumns;
            this.LinkedSourceLayers = linkedSourceLayers;
            this.LinkedSourceColumnKeys = linkedSourceColumnKeys;
            // The parameter named calculationModes fills LinkedCalculationModes, and
            // targetCalculationModes fills CalculationModes. Pass them in that order.
            this.LinkedCalculationModes = calculationModes;
            this.TargetColumnKeys = targetColumnKeys;
            this.TargetLayers = targetLayers;
            this.SourceColumnKeys = sourceColumnKeys;
            this.CalculationModes = targetCalculationModes;
        }

        public UpdateSettings(UpdateSettings[] updateSettings)
        {
            List<Layer> oldLayers = new List<Layer>();
            List<Layer> newLayers = new List<Layer>();
            List<Dictionary<string, string>> colKeys = new List<Dictionary<string, string>>();
            List<string[]> linkedColumns = new List<string[]>();
            List<Layer[]> linkedSourceLayers = new List<Layer[]>();
            List<string[]> linkedSourceColumnKeys = new List<string[]>();
            List<ColumnCalculationMode[]> linkedCalculationModes = new List<ColumnCalculationMode[]>();
            List<string[]> targetColumnKeys = new List<string[]>();
            List<string[]> targetLayers = new List<string[]>();
            List<string[]> sourceColumnKeys = new List<string[]>();
            List<ColumnCalculationMode[]> targetCalculationModes = new List<ColumnCalculationMode[]>();

            for (int i = 0; i < updateSettings.Length; i++) {
                // OldLayers sets the count per entry. Every other array in the same settings must
                // have at least as many elements, or this throws IndexOutOfRangeException.
                for (int j = 0; j < updateSettings[i].OldLayers.Length; j++) {
                    oldLayers.Add(updateSettings[i].OldLayers[j]);
                    newLayers.Add(updateSettings[i].NewLayers[j]);
                    linkedColumns.Add(updateSettings[i].LinkedColumns[j]);
                    linkedSourceLayers.Add(updateSettings[i].LinkedSourceLayers[j]);
                    linkedSourceColumnKeys.Add(updateSettings[i].LinkedSourceColumnKeys[j]);
                    linkedCalculationModes.Add(updateSettings[i].LinkedCalculationModes[j]);
                    colKeys.Add(updateSettings[i].ColKeys[j]);
                    targetColumnKeys.Add(updateSettings[i].TargetColumnKeys[j]);
                    sourceColumnKeys.Add(updateSettings[i].SourceColumnKeys[j]);
                    targetLayers.Add(updateSettings[i].TargetLayers[j]);
                    targetCalculationModes.Add(updateSettings[i].CalculationModes[j]);
                }
            }

            // Flattens the entries in input order. For example settings with 2 and 3 old layers
            // give 5 entries at indices 0–4.
            this.OldLayers = oldLayers.ToArray();
            this.NewLayers = newLayers.ToArray();
            this.ColKeys = colKeys.ToArray();
            this.LinkedColumns = linkedColumns.ToArray();
            this.LinkedSourceLayers = linkedSourceLayers.ToArray();
            this.LinkedSourceColumnKeys = linkedSourceColumnKeys.ToArray();
            this.LinkedCalculationModes = linkedCalculationModes.ToArray();
            this.TargetColumnKeys = targetColumnKeys.ToArray();
            this.TargetLayers = targetLayers.ToArray();
            this.CalculationModes = targetCalculationModes.ToArray();
            this.SourceColumnKeys = sourceColumnKeys.ToArray();
        }

      /// <summary>
      /// Convert to format expected by GeoMarketing.Interfaces
      /// </summary>
      /// <returns></returns>
      internal GeoMarketing.Interfaces.LayerUpdateSettings ToInternal() {
        // Only the layers and column key maps reach the internal form. The linked and calculation
        // fields are not passed on.
        Interfaces.ILayer[] oldLayers = new Interfaces.ILayer[OldLayers.Length];
        Interfaces.ILayer[] newLayers = new Interfaces.ILayer[NewLayers.Length];
        Dictionary<int, int>[] colKeys = new Dictionary<int, int>[ColKeys.Length];
        for (int i = 0; i < oldLayers.Length; i++) {
          oldLayers[i] = OldLayers[i].InternalLayer;
          newLayers[i] = NewLayers[i].InternalLayer;
          if (ColKeys[i] != null) {
            colKeys[i] = new Dictionary<int, int>();
            int oldKey, newKey;
            foreach (KeyValuePair<string, string> pair in ColKeys[i]) {
              // Column keys must be integer strings. int.Parse throws FormatException otherwise,
              // and a null map entry is left null.
              oldKey = int.Parse(pair.Key);
              newKey = int.Parse(pair.Value);
              colKeys[i][oldKey] = newKey;
            }
          }
        }
        return new Interfaces.LayerUpdateSettings(oldLayers, newLayers, colKeys);
      }
    }
}
