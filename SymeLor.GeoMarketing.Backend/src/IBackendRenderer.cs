/*
 * Defines what a layer renderer must provide on top of layer rendering, undo, disposal and event
 * sourcing. It covers binary and XML persistence, and drawing of objects, selections and index
 * mappings. It also covers label anchor geometry, legend settings, and the export, import and
 * duplication of resources and blocks. One exportHints object ties the export calls together:
 * ExportResources produces it, and ExportBlocks, DuplicateBlocks, SaveTo, GetDataSize and
 * CreateXml take it back. Only signatures are declared, so each implementation supplies the
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Interfaces;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;

namespace SymeLor.GeoMarketing.Backend
{
    public interface IBackendRenderer : ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        void SaveTo(BinaryWriter bw, bool saveBlocks, object exportHints);

        int GetDataSize(object exportHints);

        void Draw(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, int[] sortedIndices);

        void DrawSelection(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle);
        /// <summary>
        /// This overload adds a UserLayerView and otherwise takes the same box, draw managers,
        /// distance and toggle as the form above.
        /// </summary>
        void DrawSelection(UserLayerView ulv, BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, bool toggle);
        void DrawIndices(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, List<int> mapping, bool visible);
        /// <summary>
        /// The action gets unsorted object indices, which matches the GraphicObjectAction
        /// signature.
        /// </summary>
        void ForEachObjectInsideRegion(BoundingBox geoBox, DrawManager drawManager, DrawManagerBuffer dmBuffer, int safeGeoDistance, GraphicObjectAction action, bool testInvisibleObjects);

        long WriteBackInternalOffset { get; set; }

        void Revert();

        bool AllowLabel(int unsortedIndex);

        /// <summary>
        /// The anchor point is the return value, but alignment is passed by ref, so an
        /// implementation can also change the caller's alignment.
        /// </summary>
        Point GetAnchorPoint(
            int unsortedObjectIndex, // sort via GraphicLayer.GetSortedIndex()
            LabelPositionType lpt,
            Point labelPoint,
            ref ContentAlignment alignment,
            IMapItem skinItem,
            IProjection projection,
            Transformation transformation,
            Point mapCentralPoint
            );

        RectF GetFitRectangle(
            bool onlySelected,
            IMapItem skinItem,
            UserLayerView ulv,
            int[] keyList);

        RECTANGLE GetMaxDrawOffset(
            IMapItem skinItem,
            Transformation transf,
            IProjection proj,
            Point refPoint
            );

        IBackendRenderer CreateCopy(IMapLayer forMapLayer);

        void AdjustFixation(bool pensAreLayout, bool symbolsAreLayout, bool fontsAreLayout, Transaction ta);

        bool AdjustLegendAutomatically { get; set; }

        bool ShowLegendObjectCount { get; set; }

        string LegendTitle { get; set; }
        string LegendSubtitle { get; set; }
        int LegendColumns { get; set; }

        MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale);

        // rebuild as appropriate all interdependencies which are typically broken through shifting the file offset on loading
        void InitDependencies();

        bool LegendUpdate();

        void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable);

        // exportHints is an auxiliary structure depending on the renderer
        void ExportResources(Stream destination, ObjectOrderDictionary exportedKeyTable, out object exportHints, List<SymeLor.GeoMarketing.Interfaces.IProjectMember> exportedMembers);
        // exportHints is built over ExportResources
        void ExportBlocks(Stream destination, IList<ImportObjectDescription> objectOrder, object exportHints);
        /// <summary>
        /// Takes the exportHints from ExportResources, as ExportBlocks does, but its target is
        /// another renderer instead of a destination stream.
        /// </summary>
        void DuplicateBlocks(IBackendRenderer copiedRenderer, IList<ImportObjectDescription> objectOrder, object exportHints);

        bool SupportsRectangle { get; }

        RectF GetLayoutRectangle(
            int objectIndex,
            IMapItem skinItem);


        /// <summary>
        /// Returns nothing and puts its results into the dictionary the caller supplies, so several
        /// renderers can add to one shared collection.
        /// </summary>
        void GetUsedResources(Dictionary<string, bool> usedResourceKeys);

        Point UnprojectLabelPoint(int unsortedIndex,
                       Point labelPoint,
                       IProjection projection,
                       Transformation transformation);

        void UpdateReferences();

        ushort GetMinimumVersion(bool keepLow);

        #region XmlBacking

        /// <summary>
        /// TestRealloc and DestroyUnnecessaryBlocks take the same kind of string-keyed offset
        /// table, so a caller can pass one table to both.
        /// </summary>
        void TestRealloc(Dictionary<string, long> updates);
        void DestroyUnnecessaryBlocks(Dictionary<string, long> updates);

        XmlElement CreateXml(XmlDocument xmlDoc, bool saveBlocks, object exportHints);

        /// <summary>
        /// This XML-backed overload takes the same source stream and key rewrite table, plus the
        /// renderer element and a queue of XPath navigators.
        /// </summary>
        void FinishImport(Stream source, Dictionary<int, int> keyRewriteTable, XmlElement rendererElement, Queue<XPathNavigator> pathQueue);

        #endregion
    }

}
