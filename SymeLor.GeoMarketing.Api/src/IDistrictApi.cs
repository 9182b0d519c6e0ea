using System;
using System.Drawing;

namespace SymeLor.GeoMarketing.Api
{
    /// <summary>
    /// ColumnKeys and ColumnWeight are read as parallel arrays, so the weight at an index belongs
    /// to the key at the same index.
    /// </summary>
    public interface IDistrictApi
    {

        #region --- Optimizations ---

        /// <summary>
        /// Optimizes selected objects in layer. First the owner with the largest
        /// shared area with each object is found, and then selected segments are checked
        /// to determine if reassigning them to a different owner will improve
        /// fairness.
        /// </summary>
        /// <param name="BaseLayer">
        ///    Layer to search.
        /// </param>
        /// <param name="ColumnKeys">
        ///    Attributes to consider for calculating fairness.
        /// </param>
        /// <param name="tolerance">
        ///    Maximum difference in owner attribute values compared to average.
        /// </param>
        /// <param name="useSelection">Wheter to use selection or not</param>
        /// <param name="useInfrastructure">Use infrastructure for calculation</param>
        /// <param name="keepNextLevel">Keep structure of next lower owner level if that level was already defined</param>
        void Optimize(
            Layer BaseLayer, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            bool keepNextLevel);

        /// <summary>
        /// This variant also limits reassignment by the local disruption cost in the named column.
        /// </summary>
        void Optimize(
            Layer BaseLayer, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            string disruptionCostColumnKey, double maxLocalDisruptionCost,
            bool keepNextlevel);

        /// <summary>
        ///  Convenience method to generate a best location layer directly from a base layer
        /// </summary>
        /// <param name="maplayer">dataset to work on</param>
        /// <param name="layer">the basic layer</param>
        /// <param name="newLayerName">name of the new layer</param>
        /// <param name="columnKeys">keys of the columns to evaluate. Add at least one key!</param>
        /// <param name="columnWeights">weights of the columns to evaluate. Add at least on weight!</param>
        void GenerateBestLocations(
            MapLayer maplayer, Layer layer, string newLayerName,
            string[] columnKeys, double[] columnWeights,
            bool insertAverageValue, bool insertMaximumValue,
            int averageColumnIndex, int maximumColumnIndex, string averageColumnName, string maximumColumnName,
            bool useInfrastructure);

        /// <summary>
        /// Splits the selected objecs into new owners and merges its pieces to
        /// owners to achieve approximate equality by attributes.
        /// </summary>
        /// <param name="BaseLayer">
        ///  Layer to work with.
        /// </param>
        /// <param name="ColumnKeys">
        ///  Attributes to consider for calculating fairness.
        /// </param>
        /// <param name="tolerance">
        ///  Maximum difference in owner attribute values compared to average.
        /// </param>
        /// <param name="newRegionCount">
        ///  The number of new districts to generate. 
        /// </param>
        /// <param name="keepNextLevel">Keep structure of next lower owner level if that level was already defined</param>
        /// <returns>The generated owner keys.</returns>
        int[] SplitMerge(
            Layer BaseLayer,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, int newRegionCount,
            String ownerNamePattern, bool useInfrastructure,
            bool keepNextLevel);

        /// <summary>
        /// This variant works on a base column instead of a layer and stops after autoTimeout.
        /// </summary>
        int[] SplitMerge(
            Column BaseColumn,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, int newRegionCount,
            String ownerNamePattern, bool useInfrastructure,
            bool keepNextLevel,
            TimeSpan autoTimeout);


        /// <summary>
        /// Split and merge algorithm.
        /// </summary>
        /// <param name="keepNextLevel">Keep structure of next lower owner level if that level was already defined</param>
        void Generate(Layer baseLayer, Layer borderLayer, double borderWeight, int RegionCount,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance,
            String ownerNamePattern, bool useInfrastructure,
            bool keepNextLevel);

        /// <summary>
        /// The same as the previous Generate, but it stops after autoTimeout.
        /// </summary>
        void Generate(Layer baseLayer, Layer borderLayer, double borderWeight,
            int RegionCount,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance,
            String ownerNamePattern,
            bool useInfrastructure,
            bool keepNextLevel,
            TimeSpan autoTimeout);

        /// <summary>
        /// Uses the location layer and weight column to seed the generated districts.
        /// </summary>
        void Generate(
            Layer BaseLayer, Layer borderLayer, double borderWeight,
            Layer locationLayer, string weightColumnKey, 
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, int regionCount,
            String ownerNamePattern, bool useInfrastructure, bool keepNextLevel);

        /// <summary>
        /// The same as the previous location-based Generate, with a timeout.
        /// </summary>
        void Generate(
            Layer BaseLayer, Layer borderLayer, double borderWeight,
            Layer locationLayer, string weightColumnKey, 
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, int regionCount,
            String ownerNamePattern, bool useInfrastructure, bool keepNextLevel,
            TimeSpan autoTimeout);

        /// <summary>
        /// Uses the point layers to generate districts in the base layer. The point layer
        /// data is merged with the base layer first and is assumed to contain an ID column 
        /// that matches with a column (same name and type) in the base layer.
        /// Objects in the point layers are used as starting points. Base area segments are
        /// merged from then on to equalize the attributes in the point layers over all generated owners.
        /// </summary>
        void GenerateFromPoints(
            Layer baseLayer, Layer pointLayer, string matchColumnID,
            bool useInfrastructure);

        /// <summary>
        /// Adds a location layer, whose column with the given id is used as well.
        /// </summary>
        void GenerateFromPoints(
            Layer baseLayer, Layer pointLayer, String matchColumnID,
            Layer locationLayer, String locationColumnId,
            bool useInfrastructure);


        /// <summary>
        /// Creates a district around a star shaped node network by adding segments
        /// from the base layer until a defined set of column values is reached. To speed
        /// up checking for candidate base layer segments, the function works around the
        /// specified center point with increments depending on the radius size. When
        /// no substantial increase in column values is sensed, the radius is increased.
        /// </summary>
        /// <param name="centralPoint">
        ///     This point must lie within an existing base layer segment and is used
        ///     as starting point for the node network.
        /// </param>
        /// <param name="radius">
        ///     The initial radius for the star shaped node network. Only segments
        ///     with their midpoint in a range from the central point up to 
        ///     that radius size are evaluated.
        /// </param>        
        /// <param name="maxValues">
        ///     Target assignment limits for each target column.
        /// </param>
        void GenerateFromRadius(Layer baseLayer, string ownerName, System.Drawing.Point centralPoint,
            double radius,
            string[] columnKeys, double[] maxValues,
            bool useInfrastructure);

        /// <summary>
        ///  Generate a new owner layer based on a layer with distance information.
        /// </summary>
        /// <param name="baseLayer">Layer to generate new owners from</param>
        /// <param name="locationLayer">Layer with distance information</param>
        /// <param name="locationColumnKey">Column with distance information</param>
        /// <param name="maxDistance">Applied distance ("at most x meter") as fixed distance</param>
        /// <param name="constraintColumnKeys">Column keys for column with assignment constraints</param>
        /// <param name="maxValues">Allowed maximum values of columns with assignment constraints</param>
        /// <param name="useInfrastructure">Use synthetic roads if base layer doesn't provide routing info</param>
        void GenerateFromDistance(
            Layer baseLayer, Layer locationLayer, string locationColumnKey,
            float maxDistance,
            string[] constraintColumnKeys, double[] maxValues,
            bool useInfrastructure);

        /// <summary>
        /// Executes a specialized algorithm based on the split and merge
        /// approach.
        /// The goal of this approach is to grow owners until all controlled 
        /// attributes reach a defined maximum value. Attributes on which 
        /// overgrowth of owners should not occur can also be controlled. In case
        /// all maxima are not reached, but the owner can't grow any more
        /// due to lack of adjacent unowned segments, the process stops.
        /// </summary>
        /// <param name="pattern">
        ///     Name pattern for the generated owners (i.e. "($id)")
        ///</param>
        /// <param name="constraintColumnKeys">
        ///     Attribute keys that should only be changed until a defined
        ///     maximum growth.
        ///</param>
        /// <param name="maxValues">
        ///     Target assignment limits for each target column.
        ///</param>
        void GenerateWithMaxValues(Layer baseLayer, string pattern,
            string[] constraintColumnKeys, double[] maxValues,
            bool useInfrastructure, bool keepNextLevel);

        /// <summary>
        /// When combineOr is true, it is enough for any one of the limits to be reached, rather
        /// than all of them.
        /// </summary>
        void GenerateWithMaxValues(Layer baseLayer, string pattern,
            string[] constraintColumnKeys, double[] maxValues,
            bool combineOr, bool useInfrastructure, bool keepNextLevel);

        /// <summary>
        /// The same as the previous GenerateWithMaxValues, with a timeout.
        /// </summary>
        void GenerateWithMaxValues(Layer baseLayer, string pattern,
            string[] constraintColumnKeys, double[] maxValues,
            bool combineOr, bool useInfrastructure,
            bool keepNextLevel,
            TimeSpan autoTimeout);

        /// <summary>
        /// Executes a specialized algorithm based on the split and merge
        /// approach.
        /// The goal of this approach is to grow owners until all controlled 
        /// attributes reach a defined minimum value. In case
        /// all minima are not reached, but the owner can't grow any more
        /// due to lack of adjacent unowned segments, the process stops.
        /// </summary>
        /// <param name="pattern">
        ///     Name pattern for the generated owners (i.e. "($id)")
        ///</param>
        /// <param name="constraintColumnKeys">
        ///     Attribute keys that should only be changed until a defined
        ///     maximum growth.
        ///</param>
        /// <param name="minValues">
        ///     Target assignment limits for each target column.
        ///</param>
        void GenerateWithMinValues(Layer baseLayer,string pattern,string[] constraintColumnKeys,double[] minValues, bool combineOr, bool useInfrastructure,bool keepNextLevel);
        /// <summary>
        /// The same as the previous GenerateWithMinValues, with a timeout.
        /// </summary>
        void GenerateWithMinValues(Layer baseLayer,string pattern,string[] constraintColumnKeys,double[] minValues, bool combineOr, bool useInfrastructure,bool keepNextLevel, TimeSpan autoTimeout);

        #endregion

        #region --- Streets and Isochrones ---
        /// <summary>
        /// Inserts infrastructure data from the point layer and the list
        /// of dbf-files in the isochroneList. Files must have the same column
        /// layout in order to be merged.
        /// </summary>
        /// <param name="baseLayer">
        ///     Base layer where to put speed and distance measurements in.
        /// </param>
        /// <param name="locationLayer">
        ///     Location layer to create the infrastructure data from.
        /// </param>
        /// <param name="streetLayers">
        ///     Street layers to create infrastructure data from.
        /// </param>
        void InsertStreetData(Layer baseLayer, Layer locationLayer, IsochronesLayerData[] streetLayers,
            bool useSpeed, GeoLengthUnit lengthUnit, float globalDefaultSpeed, float minExpressSpeed);

        /// <summary>
        /// Writes a street index to files named by the prefix instead of writing into a base layer.
        /// </summary>
        void CreateStreetIndex(string fileNamePrefix,
            IsochronesLayerData[] streetLayers,
            bool useSpeed, GeoLengthUnit lengthUnit,
            float globalDefaultSpeed, float minExpressSpeed);

        /// <summary>
        /// Inserts infrastructure data from the color street files contained
        /// in the specified directory. Files are identified by the fileNamePrefix + "Cxx.Mif",
        /// where xx is the color index 01-64.
        /// </summary>
        /// <param name="baseLayer">
        ///     Base layer where to put speed and distance measurements in.
        /// </param>
        /// <param name="locationLayer">
        ///     Location layer to create the infrastructure data from.
        /// </param>
        /// <param name="fileNamePrefix">        
        ///     File name prefix for MIF/DBF files in the directory
        /// </param>
        void InsertStreetData(Layer baseLayer, Layer locationLayer, String fileNamePrefix);
        #endregion
        #region --- Ownership Layer Creation ---
        /// <summary>
        /// Names owners from point layer columns using the region pattern.
        /// </summary>
        void SetOwnerLayerNames(Layer targetLayer,
            Layer[] pointLayers, string[] columnKeys,
            string regionPattern);
        #endregion
        #region --- Wizards ---
        /// <summary>
        /// Opens a modal user interface, so call it only from the interface thread.
        /// </summary>
        void ShowGenerateWizard();


        /// <summary>
        /// Opens the district report wizard.
        /// </summary>
        void ShowDistrictReportWizard();

        /// <summary>
        /// Opens the layer statistics dialog.
        /// </summary>
        void ShowLayerStatisticsDialog();


        #endregion // Wizards
        #region --- GenerateSubstitute Methods ---

        /// <summary>
        /// NewSubstitutes sets how many substitutes are created, and maxDriveTime limits their
        /// reach.
        /// </summary>
        void CreateSubstitutes(Layer baseLayer, Layer locationLayer, String locationColumnKey,
            string[] assignedCols, int newSubstitutes, float maxDriveTime
            );

        #endregion

        #region --- Column API (Overloads using Base Column) ---
        /// <summary>
        /// These column-based overloads work on a base column and all take an autoTimeout.
        /// </summary>
        void Optimize(Column BaseColumn, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            bool keepNextLevel,
            TimeSpan autoTimeout);

        void Optimize(
            Column BaseColumn, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            string disruptionCostColumnKey, double maxLocalDisruptionCost,
            bool keepNextlevel,
            TimeSpan autoTimeout);

        /// <summary>
        /// Adds a location layer and weight column to the optimisation.
        /// </summary>
        void Optimize(
            Column BaseColumn, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            bool keepNextLevel, 
            Layer locationLayer, string weightColumnKey,
            TimeSpan autoTimeout);

        /// <summary>
        /// Combines the disruption-cost limit with the location layer.
        /// </summary>
        void Optimize(
            Column BaseColumn, Layer borderLayer, double borderWeight,
            string weightColKey,
            string[] ColumnKeys, double[] ColumnWeight,
            double tolerance, bool useSelection, bool useInfrastructure,
            string disruptionCostColumnKey, double maxLocalDisruptionCost,
            bool keepNextlevel,
            Layer locationLayer, string weightColumnKey,
            TimeSpan autoTimeout);
        #endregion
    }
}
