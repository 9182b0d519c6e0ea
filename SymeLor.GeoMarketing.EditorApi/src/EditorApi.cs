using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using System.Drawing;
using LayoutDisplayContext = SymeLor.GeoMarketing.Api.LayoutDisplayContext;

namespace SymeLor.GeoMarketing.EditorApi
{
    /// <summary>
    /// This is the wrapper class for the editor functionality exposed to the views.
    /// </summary>
    public class EditorApi
    {
        /// <summary>
        /// Creates an editor session and activates the editor mode.
        /// </summary>
        /// <param name="map">The map which contains the layers to be edited.</param>
        public static void CreateSession(Map map)
        {
            // Passing null as the second argument leaves any further session setting at whatever
            // EditorManager uses when none is supplied; views cannot pass one through this
            // wrapper.
            EditorManager.Instance.CreateSession(map, null);
        }

        /// <summary>
        /// Closes the current editor session.
        /// </summary>
        public static void CloseSession()
        {
            // Closing goes through the same shared EditorManager instance, so it ends the session
            // that any view opened, not only one opened by the caller.
            EditorManager.Instance.CloseSession();
        }

        /// <summary>
        /// Gets the edited map.
        /// </summary>
        public static Map Map
        {
            get
            {
                // The map comes from the shared manager, so it reflects whichever session is
                // current rather than a copy held by this wrapper.
                return EditorManager.Instance.Map;
            }
        }

        #region Edit oprations

        /// <summary>
        /// Separates an object part into a new object.
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="objectIndex">The parent object index.</param>
        /// <param name="partIndex">The part index.</param>
        /// <returns>The index of the newly created object.</returns>
        public static int SeparateObjectPart(MapLayer mapLayer, int objectIndex, int partIndex)
        {
            // Every edit operation forwards to the single EditorManager instance; this class holds
            // no state of its own, so all views share one session and one edited map.
            return EditorManager.Instance.SeparateObjectPart(mapLayer, objectIndex, partIndex);
        }

        /// <summary>
        /// Separates all parts of an object into separate objects
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="objectIndex">The parent object index.</param>
        /// <returns>An array containing the parent index and the indices of the separated objects.</returns>
        public static int[] SeparateObjectToParts(MapLayer mapLayer, int objectIndex)
        {
            // The first element of the returned array is the parent index and the separated
            // objects follow it, so callers must skip index 0 to reach only the new objects.
            return EditorManager.Instance.SeparateObjectToParts(mapLayer, objectIndex);
        }

        /// <summary>
        /// Deletes a part of an object.
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="objectIndex">The parent object index.</param>
        /// <param name="partIndex">The part index.</param>
        public static void DeleteObjectPart(MapLayer mapLayer, int objectIndex, int partIndex)
        {
            // Object and part indices refer to the layer as it stands now; after a separate,
            // delete or merge, indices obtained earlier may no longer name the same object.
            EditorManager.Instance.DeleteObjectPart(mapLayer, objectIndex, partIndex);
        }

        /// <summary>
        /// Merges a group of objects into a single one.
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="tableValues">If not null, the supplied values are used to merge the attribute table. Otherwise the attributed of the first object are retained for the merged object.</param>
        /// <returns>The index of the merged object.</returns>
        public static int MergeSelectedObjects(MapLayer mapLayer, object[] tableValues)
        {
            // The objects to merge are taken from the layer's current selection rather than passed
            // in, so the selection must be set before this call.
            return EditorManager.Instance.MergeSelectedObjects(mapLayer, tableValues);
        }

        /// <summary>
        /// Performs a batch merge operation on a set of objects, based on a column and its values.
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="mergeColumnIndex">The merge column index.</param>
        /// <param name="charactersToKeep">The number of characters to keep when creating merge value (to merge on the first three characters of a ZIP code, for example).</param>
        /// <param name="mergeActions">A list of actions to perform on table data.</param>
        public static void MergeByValue(MapLayer mapLayer, int mergeColumnIndex, int charactersToKeep, ColumnImportAction[] mergeActions)
        {
            // The charactersToKeep argument cuts each merge value to a prefix before grouping;
            // with 3, values such as 12345 and 12399 both reduce to 123 and land in one merged
            // object.
            EditorManager.Instance.MergeByValue(mapLayer, mergeColumnIndex, charactersToKeep, mergeActions);
        }

        /// <summary>
        /// Performs topology correction on the map data.
        /// </summary>
        /// <param name="maxError">The allowed error during correction.</param>
        /// <param name="maxDistance">The max distance between segments.</param>
        /// <param name="mapLayers">An array of map layers from the map to be corrected.</param>
        public static void Generalize(double maxError, double maxDistance, MapLayer[] mapLayers)
        {
            // The whole array of layers is forwarded in one call, so all of them are corrected
            // together with the same maxError and maxDistance.
            EditorManager.Instance.Generalize(maxError, maxDistance, mapLayers);
        }

        /// <summary>
        /// Returns the index of an object part at a specified point.
        /// </summary>
        /// <param name="mapLayer">The map layer to work with.</param>
        /// <param name="pixelPoint">The point in absolute pixel coordinates to compute the result for.</param>
        /// <param name="ldc">The clipping rectangle.</param>
        /// <param name="onlyVisibleObjects">Specifies whether to compute the return value based on filtered objects/parts.</param>
        /// <param name="onlySelectedObjects">Specifies whether to compute the return value based on selected objects/parts only.</param>
        /// <param name="maxPixelSnapDistance">The maximum distance of snapping (in pixels).</param>
        /// <returns>The object/part indices of the nearest drawable part (with respect to the supplied point, pixel accuracy).</returns>
        public static PairOf<int> GetObjectPartAt(MapLayer mapLayer, Point pixelPoint, LayoutDisplayContext ldc, bool onlyVisibleObjects, bool onlySelectedObjects, int maxPixelSnapDistance)
        {
            // The point is in absolute pixel coordinates, not geo coordinates, and the result is
            // an object/part index pair for the nearest drawable part within maxPixelSnapDistance
            // pixels.
            return EditorManager.Instance.GetObjectPartAt(mapLayer, pixelPoint, ldc, onlyVisibleObjects, onlySelectedObjects, maxPixelSnapDistance);
        }

        /// <summary>
        /// Creates a new GeoObject in a specific layer using the supplied polygon points.
        /// </summary>
        /// <param name="layer">The layer to add the object in.</param>
        /// <param name="Coordinates">The geo polygon.</param>
        /// <returns>The index of the newly created object.</returns>
        public static int AddGeoObject(Layer layer, Point[][] Coordinates)
        {
            // This overload takes one point array per polygon ring or part, while the overload
            // below takes a single point array for one polygon.
            return EditorManager.Instance.AddGeoObject(layer, Coordinates);
        }

        /// <summary>
        /// Creates a new GeoObject in a specific layer using the supplied polygon points.
        /// </summary>
        /// <param name="layer">The layer to add the object in.</param>
        /// <param name="polyPoints">The polygon points.</param>
        /// <returns>The index of the newly created object.</returns>
        public static int AddGeoObject(Layer layer, Point[] polyPoints)
        {
            // Both overloads return the index of the new object in the layer, which other edit
            // operations can then use as an objectIndex.
            return EditorManager.Instance.AddGeoObject(layer, polyPoints);
        }

        #endregion

        #region Util functions

        /// <summary>
        /// Saves the current map as a new layout with the supplied layout.
        /// </summary>
        /// <param name="layoutName">The name of the new layout.</param>
        /// <param name="folder">The new layout destination folder in the current map.</param>
        public static void SaveAsNewLayout(string layoutName, ProjectFolder folder)
        {
            // The map is saved as a new layout placed in the given folder of the current map;
            // SaveInRootMap below writes to the current root instead.
            EditorManager.Instance.SaveAsNewLayout(layoutName, folder);
        }

        /// <summary>
        /// Saves the current map in the current root (save).
        /// </summary>
        public static void SaveInRootMap()
        {
            // Writes the edits back into the current root map instead of creating a new layout.
            EditorManager.Instance.SaveInRootMap();
        }

        /// <summary>
        /// Gets a value indicating whether the current map contains unsaved changes.
        /// </summary>
        public static bool IsMapDirty
        {
            get
            {
                // Read from the shared manager, so the flag covers changes made by any view
                // through the current session.
                return EditorManager.Instance.IsMapDirty;
            }
        }

        /// <summary>
        /// The internal editor exposed to the tools.
        /// </summary>
        public static SymeLor.GeoMarketing.Interfaces.Editor.IEditorSession InternalEditor
        {
            get
            {
                // This exposes the manager's session object directly, so tools calling it bypass
                // this wrapper and act on the same shared session.
                return EditorManager.Instance.EditorSession;
            }
        }
        #endregion
    }
}
