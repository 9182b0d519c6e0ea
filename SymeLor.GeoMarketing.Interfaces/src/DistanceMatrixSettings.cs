/*
 * Options for building a distance matrix. It chooses air-line or routed distance through the given
 * routing indices, speed profile, limit and direction. It names the location, base and result
 * layers and the column ids to match and write. It selects the Excel, PDF or CSV exports, with
 * their paths, names and length unit. Snap distances and flags for selection, drawn route lines
 * and a new result layer complete the set.
 */
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Interfaces
{
    public struct DistanceMatrixSettings
    {
        public bool UseAirLineDistance;
        public bool UseTriangulation;
        public IRoutingIndex[] RoutingIndices;
        public SpeedProfile SpeedProfile;
        public float RoutingLimit;
        public bool FastestRoutes;
        public bool OnlyNearestTarget;
        public string LocationLayerKey;
        public int MatchingColumnIdLocation;
        public int MatchingColumnIdBase;
        public string ResultLayerKey;
        public int OptimizedDistanceColumnId;
        public int DependentDistanceColumnId;
        public int BaseNameColumnId;
        public int LocationNameColumnId;
        public bool ExportExcel;
        public string ExcelPath;
        public bool ExportPdf;
        public bool ExportCSVMatrix;
        public bool ExportCSVList;
        public string PdfPath;
        public string CSVPath;
        public string PdfReportName;
        public int PdfColumnNumberPerTable;
        public string OptimizedTableName;
        public string DependentTableName;
        public GeoLengthUnit ExportLengthUnit;
        public string[] ExportLengthUnitStrings;
        public bool OnlySelected;
        public bool DrawRoutedLines;
        public string PageNumberingString;
        public string CreationText;
        public bool IsNewLayer;
        public bool AddSnapDistance;
        public IsochronDirection IsochronDirection;
        public float MaxStreetSnapDistance;
        public float MaxSnapDistance;
    }
}
