namespace SymeLor.GeoMarketing.Gui
{
	internal partial class frmMain
	{
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateCircles = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateCircles");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateHuff = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateHuff");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateIndex = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateIndex");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateIsochroneAreas = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateIsochroneAreas");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateLocalPotential = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateLocalPotential");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateLocationAllocation = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateLocationAllocation");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateRoutedDistance = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateRoutedDistance");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateScore = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateScore");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateTableValues = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateTableValues");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateVoronoi = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateVoronoi");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateZones = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateZones");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculationIsochrones = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculationIsochrones");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculationLayerTable = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculationLayerTable");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculationsLinkColumn = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculationsLinkColumn");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_DataSortAsc = new Infragistics.Win.UltraWinToolbars.ButtonTool("DataSortAsc");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_DataSortDel = new Infragistics.Win.UltraWinToolbars.ButtonTool("DataSortDel");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_DataSortDesc = new Infragistics.Win.UltraWinToolbars.ButtonTool("DataSortDesc");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_DataSortMulti = new Infragistics.Win.UltraWinToolbars.ButtonTool("DataSortMulti");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_DataTableDesign = new Infragistics.Win.UltraWinToolbars.StateButtonTool("DataTableDesign");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditCopy = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditCopy");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditCut = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditCut");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditDelete = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditDelete");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditFind = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditFind");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_EditGroup = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("EditGroup");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditGroupGroup = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditGroupGroup");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditGroupUngroup = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditGroupUngroup");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditPaste = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditPaste");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditPasteFormat = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditPasteFormat");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditRedo = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditRedo");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_EditSelect = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("EditSelect");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectAll");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectByDriveDistance = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectByDriveDistance");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectByDriveTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectByDriveTime");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectByPolygon = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectByPolygon");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectByRadius = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectByRadius");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectClick = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectClick");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectDownToLast = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectDownToLast");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectReset = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectReset");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectReverse = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectReverse");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectRoutingSettings = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectRoutingSettings");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectUpToFirst = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectUpToFirst");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditSelectedToTop = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditSelectedToTop");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditUndo = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditUndo");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ExtrasAddIns = new Infragistics.Win.UltraWinToolbars.ButtonTool("ExtrasAddIns");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_ExtrasOptions = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("ExtrasOptions");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_ExtrasReportConfig = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("ExtrasReportConfig");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_FastFormatCaptionBoxed = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FastFormatCaptionBoxed");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_FastFormatCaptionHalo = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FastFormatCaptionHalo");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatFontBigger = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatFontBigger");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_FastFormatFontBold = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FastFormatFontBold");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatFontColor = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatFontColor");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_FastFormatFontFamily = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("FastFormatFontFamily");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_FastFormatFontItalic = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FastFormatFontItalic");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_FastFormatFontSize = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("FastFormatFontSize");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatFontSmaller = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatFontSmaller");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatLineColor = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatLineColor");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_FastFormatParagraphStyle = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("FastFormatParagraphStyle");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatPen = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatPen");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatPenBigger = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatPenBigger");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatPenSmaller = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatPenSmaller");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatPenWidth = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatPenWidth");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatSolidBrush = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatSolidBrush");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatSymbol = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatSymbol");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatSymbolBigger = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatSymbolBigger");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatSymbolSize = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatSymbolSize");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatSymbolSmaller = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatSymbolSmaller");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileCloseProject = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileCloseProject");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileDuplicateLayout = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileDuplicateLayout");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileExit = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileExit");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileExport = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileExport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileImport = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileImport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileNewDefaultMap = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileNewDefaultMap");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileNewLayout = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileNewLayout");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileNewLayoutLandscape = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileNewLayoutLandscape");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileNewLayoutPortrait = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileNewLayoutPortrait");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileNewProject = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileNewProject");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileOpenProject = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileOpenProject");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FilePageSetup = new Infragistics.Win.UltraWinToolbars.ButtonTool("FilePageSetup");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FilePrint = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FilePrint");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FilePrintMultipleLayouts = new Infragistics.Win.UltraWinToolbars.ButtonTool("FilePrintMultipleLayouts");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FilePrintPreview = new Infragistics.Win.UltraWinToolbars.ButtonTool("FilePrintPreview");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FilePrinterSetup = new Infragistics.Win.UltraWinToolbars.ButtonTool("FilePrinterSetup");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FileProjectProperties = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FileProjectProperties");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FileRecentProjects = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FileRecentProjects");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileReorg = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileReorg");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileReplaceLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileReplaceLayer");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileSave = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileSave");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileSaveAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileSaveAll");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileSaveAs = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileSaveAs");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileSendMapAsMail = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileSendMapAsMail");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileSlideshow = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileSlideshow");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileTogglePageFormat = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileTogglePageFormat");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileTransferLayerData = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileTransferLayerData");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileUpdateImport = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileUpdateImport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FileWebApplication = new Infragistics.Win.UltraWinToolbars.ButtonTool("FileWebApplication");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignBottom = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignBottom");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignHorizontal = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignHorizontal");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignLeft = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignLeft");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignRight = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignRight");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignTop = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignTop");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatAlignVertical = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatAlignVertical");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatAlignment = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatAlignment");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatArrange = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatArrange");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatArrangeHorizontal = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatArrangeHorizontal");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatArrangeVertical = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatArrangeVertical");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatCenter = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatCenter");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatCenterHorizontal = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatCenterHorizontal");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatCenterVertical = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatCenterVertical");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatFill = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatFill");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatFillSpread = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatFillSpread");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatFont = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatFont");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatLine = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatLine");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatOrder = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatOrder");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatOrderOneDown = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatOrderOneDown");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatOrderOneUp = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatOrderOneUp");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatOrderToBack = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatOrderToBack");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatOrderToFront = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatOrderToFront");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatPalette = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatPalette");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatPaletteColorRamp = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatPaletteColorRamp");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatPaletteDefault = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatPaletteDefault");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatPaletteLoad = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatPaletteLoad");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatPaletteSave = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatPaletteSave");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatProperty = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatProperty");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatShadow = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatShadow");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_FormatSize = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("FormatSize");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatSizeBoth = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatSizeBoth");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatSizeHeight = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatSizeHeight");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatSizeWidth = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatSizeWidth");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatSymbol = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatSymbol");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FormatTable = new Infragistics.Win.UltraWinToolbars.ButtonTool("FormatTable");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FormatTextAlignment = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FormatTextAlignment");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_HelpAbout = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("HelpAbout");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpConsulting = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpConsulting");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpContent = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpContent");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpHotline = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpHotline");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpIndex = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpIndex");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpMaps = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpMaps");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpMarketData = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpMarketData");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpNewFunctions = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpNewFunctions");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpRegioGraphOnline = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpRegioGraphOnline");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpRegister = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpRegister");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpSearch = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpSearch");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpSupport = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpSupport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_HelpUpdates = new Infragistics.Win.UltraWinToolbars.ButtonTool("HelpUpdates");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAddress = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAddress");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAreaLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAreaLayer");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_InsertAutoText = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("InsertAutoText");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextAuthor = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextAuthor");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextCompany = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextCompany");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextDate = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextDate");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextLayoutCreatedDate = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextLayoutCreatedDate");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextLayoutCreatedTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextLayoutCreatedTime");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextLayoutName = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextLayoutName");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextLayoutSavedDate = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextLayoutSavedDate");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextLayoutSavedTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextLayoutSavedTime");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextPageNumbering = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextPageNumbering");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextPageNumberingForSection = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextPageNumberingForSection");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextPath = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextPath");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextProjectName = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextProjectName");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextSectionNumbering = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextSectionNumbering");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextTime");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertAutoTextTopic = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertAutoTextTopic");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertChart = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertChart");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertCircle = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertCircle");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertGrid = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertGrid");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_InsertLayer = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("InsertLayer");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertLegend = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertLegend");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertLineLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertLineLayer");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertMap = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertMap");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertMapScale = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertMapScale");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertNorthArrow = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertNorthArrow");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertObjectLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertObjectLayer");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_InsertObjects = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("InsertObjects");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertOle = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertOle");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertPoint = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertPoint");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertPointLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertPointLayer");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertPolygon = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertPolygon");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertPolyline = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertPolyline");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertRect = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertRect");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_InsertRegionLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("InsertRegionLayer");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertRoundRect = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertRoundRect");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertSymbolFromFile = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertSymbolFromFile");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertSymbolFromPalette = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertSymbolFromPalette");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertTOC = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertTOC");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertTable = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertTable");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_InsertText = new Infragistics.Win.UltraWinToolbars.StateButtonTool("InsertText");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationDeletePage = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationDeletePage");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationDuplicatePage = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationDuplicatePage");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationDuplicateSection = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationDuplicateSection");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationFirst = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationFirst");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationInsertPage = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationInsertPage");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationLast = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationLast");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_LayoutNavigationMasterPage = new Infragistics.Win.UltraWinToolbars.StateButtonTool("LayoutNavigationMasterPage");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationNewSection = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationNewSection");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationNext = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationNext");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_LayoutNavigationPage = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("LayoutNavigationPage");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_LayoutNavigationPrevious = new Infragistics.Win.UltraWinToolbars.ButtonTool("LayoutNavigationPrevious");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapAddToOwner = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapAddToOwner");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_MapAggregate = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("MapAggregate");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapAggregateObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapAggregateObjects");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_MapBackgroundScale = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("MapBackgroundScale");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapBookmarkExport = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapBookmarkExport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapBookmarkImport = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapBookmarkImport");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapBookmarkNext = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapBookmarkNext");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapBookmarkPrevious = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapBookmarkPrevious");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_MapCaption = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("MapCaption");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionArrange = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionArrange");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionAuto = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionAuto");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionColumns = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionColumns");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionConfig = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionConfig");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionFormat = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionFormat");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionOff = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionOff");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCaptionOn = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCaptionOn");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCopyArea = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCopyArea");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCreateCircles = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCreateCircles");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCutLayers = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCutLayers");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapFilterEdit = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapFilterEdit");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapFilterOnOff = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapFilterOnOff");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapFilterRemove = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapFilterRemove");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapGrid = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapGrid");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapHideAllObjectsExceptSelected = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapHideAllObjectsExceptSelected");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapHideObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapHideObjects");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_MapInfos = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("MapInfos");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosByCircle = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosByCircle");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosByClick = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosByClick");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosByCondition = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosByCondition");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosByPolygon = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosByPolygon");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosInDriveDistance = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosInDriveDistance");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosInDriveTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosInDriveTime");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosInsideBuffer = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosInsideBuffer");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosInsideRadius = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosInsideRadius");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosInsideRegion = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosInsideRegion");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInfosSettings = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInfosSettings");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapInsertObjectLegend = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapInsertObjectLegend");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapLayoutGenerator = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapLayoutGenerator");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapLoadLayerDefaultSettings = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapLoadLayerDefaultSettings");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapManageSections = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapManageSections");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapOptimizeLayerOrder = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapOptimizeLayerOrder");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapPasteArea = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapPasteArea");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_MapPerspective = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("MapPerspective");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapProjection = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapProjection");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapRearrangeObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapRearrangeObjects");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapRemoveDuplicatePoints = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapRemoveDuplicatePoints");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapRemoveFromOwner = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapRemoveFromOwner");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapSaveLayerDefaultSettings = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapSaveLayerDefaultSettings");
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool tool_FastFormatPenColor = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool("FastFormatPenColor");
			Infragistics.Win.UltraWinToolbars.TextBoxTool tool_GoToBox = new Infragistics.Win.UltraWinToolbars.TextBoxTool("GoToBox");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDesignPendingLinks = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDesignPendingLinks");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_ViewZoom = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("ViewZoom");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewMapOverview = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewMapOverview");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewLayercontrol = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewLayercontrol");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewProjectExplorer = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewProjectExplorer");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewTemplates = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewTemplates");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewInfoBrowser = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewInfoBrowser");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewFormatAndAnalysisToggle = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewFormatAndAnalysisToggle");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_SnapToElements = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SnapToElements");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_SnapToGrid = new Infragistics.Win.UltraWinToolbars.StateButtonTool("SnapToGrid");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_FilterOnOff = new Infragistics.Win.UltraWinToolbars.StateButtonTool("FilterOnOff");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_WindowList = new Infragistics.Win.UltraWinToolbars.ButtonTool("WindowList");
			Infragistics.Win.UltraWinToolbars.ComboBoxTool tool_MapGotoBookmark = new Infragistics.Win.UltraWinToolbars.ComboBoxTool("MapGotoBookmark");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_View = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("View");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ReportLayerStatistics = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportLayerStatistics");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ReportDistrict = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportDistrict");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ReportGrowthOptions = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportGrowthOptions");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ReportCompositionList = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportCompositionList");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ReportLocationRanking = new Infragistics.Win.UltraWinToolbars.ButtonTool("ReportLocationRanking");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MapShowQuickInfo = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MapShowQuickInfo");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_SelectByDriveDistance = new Infragistics.Win.UltraWinToolbars.ButtonTool("SelectByDriveDistance");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_SelectByDriveTime = new Infragistics.Win.UltraWinToolbars.ButtonTool("SelectByDriveTime");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewMappingOnly = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewMappingOnly");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_GoToSearch = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("GoToSearch");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_File = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("File");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_WindowActiveWindows = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("WindowActiveWindows");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingABC = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingABC");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRegABC = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRegABC");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingCategory = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingCategory");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingChart = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingChart");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingDelaunay = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingDelaunay");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingDist2AssLoc = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingDist2AssLoc");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingDist2Loc = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingDist2Loc");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingDotDensity = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingDotDensity");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingGrid = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingGrid");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingPictogram = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingPictogram");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingPortfolio = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingPortfolio");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingSymbolPortfolio = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingSymbolPortfolio");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingPrism = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingPrism");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRadial = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRadial");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRegRadial = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRegRadial");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRubini = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRubini");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRubiniChar = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRubiniChar");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingRubiniDist = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingRubiniDist");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingSimple = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingSimple");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingStar = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingStar");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingStarChar = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingStarChar");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingStarDist = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingStarDist");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingStream = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingStream");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingSymbol = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingSymbol");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingSymbol3DPortfolio = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingSymbol3DPortfolio");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_CalculateRoutedDistances = new Infragistics.Win.UltraWinToolbars.ButtonTool("CalculateRoutedDistances");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDataBrowser = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDataBrowser");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableConfigureGroups = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableConfigureGroups");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MyLocation = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MyLocation");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MyMap = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MyMap");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MyPersonal = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MyPersonal");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MyTerritory = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MyTerritory");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapSectionFitSelected = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapSectionFitSelected");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapSectionFitSelectedMapElements = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapSectionFitSelectedMapElements");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_SwitchMenu = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("SwitchMenu");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_HiddenAddinMain = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("HiddenAddinMain");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_EditUngroup = new Infragistics.Win.UltraWinToolbars.ButtonTool("EditUngroup");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatFontHalo = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatFontHalo");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_FastFormatFontRectangle = new Infragistics.Win.UltraWinToolbars.ButtonTool("FastFormatFontRectangle");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapAggregateSelectedObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapAggregateSelectedObjects");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapCopyRegion = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapCopyRegion");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapManageBookmarks = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapManageBookmarks");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapNewBookmark = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapNewBookmark");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapPasteLayerFromClipboard = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapPasteLayerFromClipboard");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapPasteRegion = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapPasteRegion");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapSectionZoomBack = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapSectionZoomBack");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MapSectionZoom = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MapSectionZoom");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_MapSectionPan = new Infragistics.Win.UltraWinToolbars.StateButtonTool("MapSectionPan");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapShowAllObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapShowAllObjects");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapShowObjects = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapShowObjects");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapToggleQuickInfo = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapToggleQuickInfo");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_PaletteColorRamp = new Infragistics.Win.UltraWinToolbars.ButtonTool("PaletteColorRamp");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_PaletteDefault = new Infragistics.Win.UltraWinToolbars.ButtonTool("PaletteDefault");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_PaletteLoad = new Infragistics.Win.UltraWinToolbars.ButtonTool("PaletteLoad");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_PaletteSave = new Infragistics.Win.UltraWinToolbars.ButtonTool("PaletteSave");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingIndividual = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingIndividual");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingThematic = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingThematic");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ShadingTransparent = new Infragistics.Win.UltraWinToolbars.ButtonTool("ShadingTransparent");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableColumnProperties = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableColumnProperties");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDesignAddColumn = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDesignAddColumn");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDesignAddLayer = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDesignAddLayer");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDesignAddPendingLinks = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDesignAddPendingLinks");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableDesignRemoveColumn = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableDesignRemoveColumn");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableNewColumn = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableNewColumn");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableShowHideColumns = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableShowHideColumns");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableSort = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableSort");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_TableStructure = new Infragistics.Win.UltraWinToolbars.ButtonTool("TableStructure");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ToggleSnapOnElement = new Infragistics.Win.UltraWinToolbars.ButtonTool("ToggleSnapOnElement");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ToggleSnapOnGrid = new Infragistics.Win.UltraWinToolbars.ButtonTool("ToggleSnapOnGrid");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ViewFormatAndAnalysis = new Infragistics.Win.UltraWinToolbars.ButtonTool("ViewFormatAndAnalysis");
			Infragistics.Win.UltraWinToolbars.StateButtonTool tool_ViewFullScreen = new Infragistics.Win.UltraWinToolbars.StateButtonTool("ViewFullScreen");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ViewLayout = new Infragistics.Win.UltraWinToolbars.ButtonTool("ViewLayout");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ViewNumericLayerValues = new Infragistics.Win.UltraWinToolbars.ButtonTool("ViewNumericLayerValues");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ViewRefresh = new Infragistics.Win.UltraWinToolbars.ButtonTool("ViewRefresh");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_ViewSetDefault = new Infragistics.Win.UltraWinToolbars.ButtonTool("ViewSetDefault");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_WindowCloseAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("WindowCloseAll");
			Infragistics.Win.UltraWinToolbars.ButtonTool tool_MapSectionFitAll = new Infragistics.Win.UltraWinToolbars.ButtonTool("MapSectionFitAll");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_MapSectionFit = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("MapSectionFit");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_MapShowHideObjects = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("MapShowHideObjects");
			Infragistics.Win.UltraWinToolbars.PopupMenuTool tool_Shading = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("Shading");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Start = new Infragistics.Win.UltraWinToolbars.RibbonTab("Start");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartDataSource = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartDataSource");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartClipboard = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartClipboard");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartFormat = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartFormat");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartLabels = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartLabels");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartBookmarks = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartBookmarks");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartAnalyse = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartAnalyse");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartDefault = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartDefault");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Start_StartDefaultMore = new Infragistics.Win.UltraWinToolbars.RibbonGroup("StartDefaultMore");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Insert = new Infragistics.Win.UltraWinToolbars.RibbonTab("Insert");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Insert_InsertInLayer = new Infragistics.Win.UltraWinToolbars.RibbonGroup("InsertInLayer");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Insert_InsertInLayout = new Infragistics.Win.UltraWinToolbars.RibbonGroup("InsertInLayout");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Document = new Infragistics.Win.UltraWinToolbars.RibbonTab("Document");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Document_DocumentTable = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DocumentTable");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Document_DocumentExport = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DocumentExport");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Document_DocumentDocument = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DocumentDocument");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Document_DocumentEdit = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DocumentEdit");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Map = new Infragistics.Win.UltraWinToolbars.RibbonTab("Map");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Map_MapFilter = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MapFilter");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Map_MapLabels = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MapLabels");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Map_MapTools = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MapTools");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Map_MapLayerObjects = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MapLayerObjects");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Map_MapView = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MapView");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Data = new Infragistics.Win.UltraWinToolbars.RibbonTab("Data");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Data_DataStart = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DataStart");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Data_DataSort = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DataSort");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Data_DataSelection = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DataSelection");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Data_DataCalculate = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DataCalculate");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Data_DataDisplay = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DataDisplay");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Reports = new Infragistics.Win.UltraWinToolbars.RibbonTab("Reports");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Reports_ReportsLocationPlanning = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ReportsLocationPlanning");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Reports_ReportsTools = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ReportsTools");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Reports_ReportsWebApp = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ReportsWebApp");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_View = new Infragistics.Win.UltraWinToolbars.RibbonTab("View");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_View_ViewInterface = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ViewInterface");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_View_ViewWorkspace = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ViewWorkspace");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_View_ViewWindow = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ViewWindow");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_District = new Infragistics.Win.UltraWinToolbars.RibbonTab("District");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_District_DistrictAggregate = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DistrictAggregate");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_District_DistrictReports = new Infragistics.Win.UltraWinToolbars.RibbonGroup("DistrictReports");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_Addins = new Infragistics.Win.UltraWinToolbars.RibbonTab("Addins");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_Addins_AddinLegacy = new Infragistics.Win.UltraWinToolbars.RibbonGroup("AddinLegacy");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_TableDesignTab = new Infragistics.Win.UltraWinToolbars.RibbonTab("TableDesignTab");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_TableDesignTab_TableDesignExecute = new Infragistics.Win.UltraWinToolbars.RibbonGroup("TableDesignExecute");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_TableDesignTab_TableDesignTools = new Infragistics.Win.UltraWinToolbars.RibbonGroup("TableDesignTools");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_MyLocation = new Infragistics.Win.UltraWinToolbars.RibbonTab("MyLocation");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_rgSwitch = new Infragistics.Win.UltraWinToolbars.RibbonGroup("rgSwitch");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupDataDisplay = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupDataDisplay");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupDataSource = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupDataSource");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupLayerObjects = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupLayerObjects");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupLocationStrategy = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupLocationStrategy");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupMap = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupMap");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyLocation_MyLocationGroupOutput = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyLocationGroupOutput");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_MyMaps = new Infragistics.Win.UltraWinToolbars.RibbonTab("MyMaps");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_rgSwitch = new Infragistics.Win.UltraWinToolbars.RibbonGroup("rgSwitch");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupDataSource = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupDataSource");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupDocument = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupDocument");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupExport = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupExport");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupFilter = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupFilter");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupMap = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupMap");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyMaps_MyMapGroupAnalysis = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyMapGroupAnalysis");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_MyPersonal = new Infragistics.Win.UltraWinToolbars.RibbonTab("MyPersonal");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyPersonal_rgSwitch = new Infragistics.Win.UltraWinToolbars.RibbonGroup("rgSwitch");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyPersonal_MyPersonalGroupDataSource = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyPersonalGroupDataSource");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyPersonal_MyPersonalGroupMap = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyPersonalGroupMap");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyPersonal_MyPersonalGroupMyOwnTools = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyPersonalGroupMyOwnTools");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyPersonal_MyPersonalGroupOutput = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyPersonalGroupOutput");
			Infragistics.Win.UltraWinToolbars.RibbonTab ribbonTab_MyTerritory = new Infragistics.Win.UltraWinToolbars.RibbonTab("MyTerritory");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_rgSwitch = new Infragistics.Win.UltraWinToolbars.RibbonGroup("rgSwitch");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupAggregation = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupAggregation");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupDataSource = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupDataSource");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupLayerObjects = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupLayerObjects");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupOutput = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupOutput");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupPlanning = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupPlanning");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupTerritoryStructure = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupTerritoryStructure");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupTools = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupTools");
			Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MyTerritory_MyTerritoryGroupMap = new Infragistics.Win.UltraWinToolbars.RibbonGroup("MyTerritoryGroupMap");
			Infragistics.Win.UltraWinToolbars.ContextualTabGroup contextualTabGroup_ctgLocation = new Infragistics.Win.UltraWinToolbars.ContextualTabGroup("ctgLocation");
			Infragistics.Win.UltraWinToolbars.ContextualTabGroup contextualTabGroup_ctgMap = new Infragistics.Win.UltraWinToolbars.ContextualTabGroup("ctgMap");
			Infragistics.Win.UltraWinToolbars.ContextualTabGroup contextualTabGroup_ctgMy = new Infragistics.Win.UltraWinToolbars.ContextualTabGroup("ctgMy");
			Infragistics.Win.UltraWinToolbars.ContextualTabGroup contextualTabGroup_ctgTerritory = new Infragistics.Win.UltraWinToolbars.ContextualTabGroup("ctgTerritory");
			Infragistics.Win.UltraWinToolbars.ContextualTabGroup contextualTabGroup_DesignContextualTabGroup = new Infragistics.Win.UltraWinToolbars.ContextualTabGroup("DesignContextualTabGroup");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_Status = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("Status");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_Progress = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("Progress");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_Cancel = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("Cancel");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_MousePosition = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("MousePosition");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_Extent = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("Extent");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_MapScale = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("MapScale");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_TrackInfo = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("TrackInfo");
			Infragistics.Win.UltraWinStatusBar.UltraStatusPanel ultraStatusPanel_Navigation = new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel("Navigation");
			this.Toolbar = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
			this._frmMain_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmMain_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmMain_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this._frmMain_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
			this.ultraDockManager1 = new Infragistics.Win.UltraWinDock.UltraDockManager(this.components);
			this._frmMainUnpinnedTabAreaLeft = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._frmMainUnpinnedTabAreaRight = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._frmMainUnpinnedTabAreaTop = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._frmMainUnpinnedTabAreaBottom = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._frmMainAutoHideControl = new Infragistics.Win.UltraWinDock.AutoHideControl();
			this.ultraStatusBar1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.mapScaleComboBox1 = new SymeLor.GeoMarketing.Gui.Presentations.CommonControls.MapScaleComboBox();
			this.statusbarNavigation1 = new SymeLor.GeoMarketing.Gui.Controls.StatusbarNavigation();
			this.OpenDocumentsTabControl = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.ultraToolTipManager1 = new Infragistics.Win.UltraWinToolTip.UltraToolTipManager(this.components);
			this.appStylistRuntime1 = new Infragistics.Win.AppStyling.Runtime.AppStylistRuntime(this.components);
			((System.ComponentModel.ISupportInitialize)(this.Toolbar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.OpenDocumentsTabControl)).BeginInit();
			this.OpenDocumentsTabControl.SuspendLayout();
			this.ultraStatusBar1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Toolbar
			// 
			this.Toolbar.DesignerFlags = 1;
			this.Toolbar.DockWithinContainer = this;
			this.Toolbar.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
			this.Toolbar.ShowFullMenusDelay = 500;
			this.Toolbar.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2010;
			tool_CalculateCircles.SharedPropsInternal.Caption = resources.GetString("CalculateCircles.Caption");
			tool_CalculateCircles.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateHuff.SharedPropsInternal.Caption = resources.GetString("CalculateHuff.Caption");
			tool_CalculateHuff.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateIndex.SharedPropsInternal.Caption = resources.GetString("CalculateIndex.Caption");
			tool_CalculateIndex.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateIsochroneAreas.SharedPropsInternal.Caption = resources.GetString("CalculateIsochroneAreas.Caption");
			tool_CalculateIsochroneAreas.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateLocalPotential.SharedPropsInternal.Caption = resources.GetString("CalculateLocalPotential.Caption");
			tool_CalculateLocalPotential.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateLocationAllocation.SharedPropsInternal.Caption = resources.GetString("CalculateLocationAllocation.Caption");
			tool_CalculateLocationAllocation.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateRoutedDistance.SharedPropsInternal.Caption = resources.GetString("CalculateRoutedDistance.Caption");
			tool_CalculateRoutedDistance.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateScore.SharedPropsInternal.Caption = resources.GetString("CalculateScore.Caption");
			tool_CalculateScore.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateTableValues.SharedPropsInternal.Caption = resources.GetString("CalculateTableValues.Caption");
			tool_CalculateTableValues.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateVoronoi.SharedPropsInternal.Caption = resources.GetString("CalculateVoronoi.Caption");
			tool_CalculateVoronoi.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateZones.SharedPropsInternal.Caption = resources.GetString("CalculateZones.Caption");
			tool_CalculateZones.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculationIsochrones.SharedPropsInternal.Caption = resources.GetString("CalculationIsochrones.Caption");
			tool_CalculationIsochrones.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculationLayerTable.SharedPropsInternal.Caption = resources.GetString("CalculationLayerTable.Caption");
			tool_CalculationLayerTable.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculationsLinkColumn.SharedPropsInternal.Caption = resources.GetString("CalculationsLinkColumn.Caption");
			tool_CalculationsLinkColumn.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_DataSortAsc.SharedPropsInternal.Caption = resources.GetString("DataSortAsc.Caption");
			tool_DataSortAsc.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_DataSortDel.SharedPropsInternal.Caption = resources.GetString("DataSortDel.Caption");
			tool_DataSortDel.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_DataSortDesc.SharedPropsInternal.Caption = resources.GetString("DataSortDesc.Caption");
			tool_DataSortDesc.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_DataSortMulti.SharedPropsInternal.Caption = resources.GetString("DataSortMulti.Caption");
			tool_DataSortMulti.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_DataTableDesign.SharedPropsInternal.Caption = resources.GetString("DataTableDesign.Caption");
			tool_DataTableDesign.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditCopy.SharedPropsInternal.Caption = resources.GetString("EditCopy.Caption");
			tool_EditCopy.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditCut.SharedPropsInternal.Caption = resources.GetString("EditCut.Caption");
			tool_EditCut.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditDelete.SharedPropsInternal.Caption = resources.GetString("EditDelete.Caption");
			tool_EditDelete.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditFind.SharedPropsInternal.Caption = resources.GetString("EditFind.Caption");
			tool_EditFind.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditGroup.SharedPropsInternal.Caption = resources.GetString("EditGroup.Caption");
			tool_EditGroup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditGroupGroup.SharedPropsInternal.Caption = resources.GetString("EditGroupGroup.Caption");
			tool_EditGroupGroup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditGroupUngroup.SharedPropsInternal.Caption = resources.GetString("EditGroupUngroup.Caption");
			tool_EditGroupUngroup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditPaste.SharedPropsInternal.Caption = resources.GetString("EditPaste.Caption");
			tool_EditPaste.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditPasteFormat.SharedPropsInternal.Caption = resources.GetString("EditPasteFormat.Caption");
			tool_EditPasteFormat.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditRedo.SharedPropsInternal.Caption = resources.GetString("EditRedo.Caption");
			tool_EditRedo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelect.SharedPropsInternal.Caption = resources.GetString("EditSelect.Caption");
			tool_EditSelect.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectAll.SharedPropsInternal.Caption = resources.GetString("EditSelectAll.Caption");
			tool_EditSelectAll.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectByDriveDistance.SharedPropsInternal.Caption = resources.GetString("EditSelectByDriveDistance.Caption");
			tool_EditSelectByDriveDistance.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectByDriveTime.SharedPropsInternal.Caption = resources.GetString("EditSelectByDriveTime.Caption");
			tool_EditSelectByDriveTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectByPolygon.SharedPropsInternal.Caption = resources.GetString("EditSelectByPolygon.Caption");
			tool_EditSelectByPolygon.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectByRadius.SharedPropsInternal.Caption = resources.GetString("EditSelectByRadius.Caption");
			tool_EditSelectByRadius.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectClick.SharedPropsInternal.Caption = resources.GetString("EditSelectClick.Caption");
			tool_EditSelectClick.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectDownToLast.SharedPropsInternal.Caption = resources.GetString("EditSelectDownToLast.Caption");
			tool_EditSelectDownToLast.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectReset.SharedPropsInternal.Caption = resources.GetString("EditSelectReset.Caption");
			tool_EditSelectReset.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectReverse.SharedPropsInternal.Caption = resources.GetString("EditSelectReverse.Caption");
			tool_EditSelectReverse.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectRoutingSettings.SharedPropsInternal.Caption = resources.GetString("EditSelectRoutingSettings.Caption");
			tool_EditSelectRoutingSettings.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectUpToFirst.SharedPropsInternal.Caption = resources.GetString("EditSelectUpToFirst.Caption");
			tool_EditSelectUpToFirst.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditSelectedToTop.SharedPropsInternal.Caption = resources.GetString("EditSelectedToTop.Caption");
			tool_EditSelectedToTop.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_EditUndo.SharedPropsInternal.Caption = resources.GetString("EditUndo.Caption");
			tool_EditUndo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ExtrasAddIns.SharedPropsInternal.Caption = resources.GetString("ExtrasAddIns.Caption");
			tool_ExtrasAddIns.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ExtrasOptions.SharedPropsInternal.Caption = resources.GetString("ExtrasOptions.Caption");
			tool_ExtrasOptions.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ExtrasReportConfig.SharedPropsInternal.Caption = resources.GetString("ExtrasReportConfig.Caption");
			tool_ExtrasReportConfig.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_FastFormatCaptionBoxed.SharedPropsInternal.Caption = resources.GetString("FastFormatCaptionBoxed.Caption");
			tool_FastFormatCaptionBoxed.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatCaptionHalo.SharedPropsInternal.Caption = resources.GetString("FastFormatCaptionHalo.Caption");
			tool_FastFormatCaptionHalo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontBigger.SharedPropsInternal.Caption = resources.GetString("FastFormatFontBigger.Caption");
			tool_FastFormatFontBigger.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontBold.SharedPropsInternal.Caption = resources.GetString("FastFormatFontBold.Caption");
			tool_FastFormatFontBold.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontColor.SharedPropsInternal.Caption = resources.GetString("FastFormatFontColor.Caption");
			tool_FastFormatFontColor.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontColor.SharedPropsInternal.AppearancesSmall.Appearance.Image = ((object)(resources.GetObject("FastFormatFontColor.Image")));
			tool_FastFormatFontFamily.SharedPropsInternal.Caption = resources.GetString("FastFormatFontFamily.Caption");
			tool_FastFormatFontFamily.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontItalic.SharedPropsInternal.Caption = resources.GetString("FastFormatFontItalic.Caption");
			tool_FastFormatFontItalic.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontSize.SharedPropsInternal.Caption = resources.GetString("FastFormatFontSize.Caption");
			tool_FastFormatFontSize.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontSmaller.SharedPropsInternal.Caption = resources.GetString("FastFormatFontSmaller.Caption");
			tool_FastFormatFontSmaller.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatLineColor.SharedPropsInternal.Caption = resources.GetString("FastFormatLineColor.Caption");
			tool_FastFormatLineColor.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatParagraphStyle.SharedPropsInternal.Caption = resources.GetString("FastFormatParagraphStyle.Caption");
			tool_FastFormatParagraphStyle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPen.SharedPropsInternal.Caption = resources.GetString("FastFormatPen.Caption");
			tool_FastFormatPen.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPenBigger.SharedPropsInternal.Caption = resources.GetString("FastFormatPenBigger.Caption");
			tool_FastFormatPenBigger.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPenSmaller.SharedPropsInternal.Caption = resources.GetString("FastFormatPenSmaller.Caption");
			tool_FastFormatPenSmaller.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPenWidth.SharedPropsInternal.Caption = resources.GetString("FastFormatPenWidth.Caption");
			tool_FastFormatPenWidth.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatSolidBrush.SharedPropsInternal.Caption = resources.GetString("FastFormatSolidBrush.Caption");
			tool_FastFormatSolidBrush.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatSolidBrush.SharedPropsInternal.AppearancesSmall.Appearance.Image = ((object)(resources.GetObject("FastFormatSolidBrush.Image")));
			tool_FastFormatSymbol.SharedPropsInternal.Caption = resources.GetString("FastFormatSymbol.Caption");
			tool_FastFormatSymbol.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatSymbolBigger.SharedPropsInternal.Caption = resources.GetString("FastFormatSymbolBigger.Caption");
			tool_FastFormatSymbolBigger.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatSymbolSize.SharedPropsInternal.Caption = resources.GetString("FastFormatSymbolSize.Caption");
			tool_FastFormatSymbolSize.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatSymbolSmaller.SharedPropsInternal.Caption = resources.GetString("FastFormatSymbolSmaller.Caption");
			tool_FastFormatSymbolSmaller.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileCloseProject.SharedPropsInternal.Caption = resources.GetString("FileCloseProject.Caption");
			tool_FileCloseProject.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileDuplicateLayout.SharedPropsInternal.Caption = resources.GetString("FileDuplicateLayout.Caption");
			tool_FileDuplicateLayout.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileExit.SharedPropsInternal.Caption = resources.GetString("FileExit.Caption");
			tool_FileExit.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_FileExport.SharedPropsInternal.Caption = resources.GetString("FileExport.Caption");
			tool_FileExport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileImport.SharedPropsInternal.Caption = resources.GetString("FileImport.Caption");
			tool_FileImport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileNewDefaultMap.SharedPropsInternal.Caption = resources.GetString("FileNewDefaultMap.Caption");
			tool_FileNewDefaultMap.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileNewLayout.SharedPropsInternal.Caption = resources.GetString("FileNewLayout.Caption");
			tool_FileNewLayout.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileNewLayoutLandscape.SharedPropsInternal.Caption = resources.GetString("FileNewLayoutLandscape.Caption");
			tool_FileNewLayoutLandscape.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileNewLayoutPortrait.SharedPropsInternal.Caption = resources.GetString("FileNewLayoutPortrait.Caption");
			tool_FileNewLayoutPortrait.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileNewProject.SharedPropsInternal.Caption = resources.GetString("FileNewProject.Caption");
			tool_FileNewProject.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_FileOpenProject.SharedPropsInternal.Caption = resources.GetString("FileOpenProject.Caption");
			tool_FileOpenProject.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_FilePageSetup.SharedPropsInternal.Caption = resources.GetString("FilePageSetup.Caption");
			tool_FilePageSetup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FilePrint.SharedPropsInternal.Caption = resources.GetString("FilePrint.Caption");
			tool_FilePrint.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FilePrintMultipleLayouts.SharedPropsInternal.Caption = resources.GetString("FilePrintMultipleLayouts.Caption");
			tool_FilePrintMultipleLayouts.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FilePrintPreview.SharedPropsInternal.Caption = resources.GetString("FilePrintPreview.Caption");
			tool_FilePrintPreview.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FilePrinterSetup.SharedPropsInternal.Caption = resources.GetString("FilePrinterSetup.Caption");
			tool_FilePrinterSetup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileProjectProperties.SharedPropsInternal.Caption = resources.GetString("FileProjectProperties.Caption");
			tool_FileProjectProperties.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileRecentProjects.SharedPropsInternal.Caption = resources.GetString("FileRecentProjects.Caption");
			tool_FileRecentProjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_FileReorg.SharedPropsInternal.Caption = resources.GetString("FileReorg.Caption");
			tool_FileReorg.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileReplaceLayer.SharedPropsInternal.Caption = resources.GetString("FileReplaceLayer.Caption");
			tool_FileReplaceLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileSave.SharedPropsInternal.Caption = resources.GetString("FileSave.Caption");
			tool_FileSave.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileSaveAll.SharedPropsInternal.Caption = resources.GetString("FileSaveAll.Caption");
			tool_FileSaveAll.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileSaveAs.SharedPropsInternal.Caption = resources.GetString("FileSaveAs.Caption");
			tool_FileSaveAs.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileSendMapAsMail.SharedPropsInternal.Caption = resources.GetString("FileSendMapAsMail.Caption");
			tool_FileSendMapAsMail.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileSlideshow.SharedPropsInternal.Caption = resources.GetString("FileSlideshow.Caption");
			tool_FileSlideshow.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileTogglePageFormat.SharedPropsInternal.Caption = resources.GetString("FileTogglePageFormat.Caption");
			tool_FileTogglePageFormat.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileTransferLayerData.SharedPropsInternal.Caption = resources.GetString("FileTransferLayerData.Caption");
			tool_FileTransferLayerData.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileUpdateImport.SharedPropsInternal.Caption = resources.GetString("FileUpdateImport.Caption");
			tool_FileUpdateImport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FileWebApplication.SharedPropsInternal.Caption = resources.GetString("FileWebApplication.Caption");
			tool_FileWebApplication.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignBottom.SharedPropsInternal.Caption = resources.GetString("FormatAlignBottom.Caption");
			tool_FormatAlignBottom.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignHorizontal.SharedPropsInternal.Caption = resources.GetString("FormatAlignHorizontal.Caption");
			tool_FormatAlignHorizontal.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignLeft.SharedPropsInternal.Caption = resources.GetString("FormatAlignLeft.Caption");
			tool_FormatAlignLeft.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignRight.SharedPropsInternal.Caption = resources.GetString("FormatAlignRight.Caption");
			tool_FormatAlignRight.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignTop.SharedPropsInternal.Caption = resources.GetString("FormatAlignTop.Caption");
			tool_FormatAlignTop.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignVertical.SharedPropsInternal.Caption = resources.GetString("FormatAlignVertical.Caption");
			tool_FormatAlignVertical.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatAlignment.SharedPropsInternal.Caption = resources.GetString("FormatAlignment.Caption");
			tool_FormatAlignment.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatArrange.SharedPropsInternal.Caption = resources.GetString("FormatArrange.Caption");
			tool_FormatArrange.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatArrangeHorizontal.SharedPropsInternal.Caption = resources.GetString("FormatArrangeHorizontal.Caption");
			tool_FormatArrangeHorizontal.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatArrangeVertical.SharedPropsInternal.Caption = resources.GetString("FormatArrangeVertical.Caption");
			tool_FormatArrangeVertical.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatCenter.SharedPropsInternal.Caption = resources.GetString("FormatCenter.Caption");
			tool_FormatCenter.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatCenterHorizontal.SharedPropsInternal.Caption = resources.GetString("FormatCenterHorizontal.Caption");
			tool_FormatCenterHorizontal.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatCenterVertical.SharedPropsInternal.Caption = resources.GetString("FormatCenterVertical.Caption");
			tool_FormatCenterVertical.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatFill.SharedPropsInternal.Caption = resources.GetString("FormatFill.Caption");
			tool_FormatFill.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatFillSpread.SharedPropsInternal.Caption = resources.GetString("FormatFillSpread.Caption");
			tool_FormatFillSpread.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatFont.SharedPropsInternal.Caption = resources.GetString("FormatFont.Caption");
			tool_FormatFont.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatLine.SharedPropsInternal.Caption = resources.GetString("FormatLine.Caption");
			tool_FormatLine.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatOrder.SharedPropsInternal.Caption = resources.GetString("FormatOrder.Caption");
			tool_FormatOrder.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatOrderOneDown.SharedPropsInternal.Caption = resources.GetString("FormatOrderOneDown.Caption");
			tool_FormatOrderOneDown.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatOrderOneUp.SharedPropsInternal.Caption = resources.GetString("FormatOrderOneUp.Caption");
			tool_FormatOrderOneUp.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatOrderToBack.SharedPropsInternal.Caption = resources.GetString("FormatOrderToBack.Caption");
			tool_FormatOrderToBack.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatOrderToFront.SharedPropsInternal.Caption = resources.GetString("FormatOrderToFront.Caption");
			tool_FormatOrderToFront.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatPalette.SharedPropsInternal.Caption = resources.GetString("FormatPalette.Caption");
			tool_FormatPalette.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatPaletteColorRamp.SharedPropsInternal.Caption = resources.GetString("FormatPaletteColorRamp.Caption");
			tool_FormatPaletteColorRamp.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatPaletteDefault.SharedPropsInternal.Caption = resources.GetString("FormatPaletteDefault.Caption");
			tool_FormatPaletteDefault.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatPaletteLoad.SharedPropsInternal.Caption = resources.GetString("FormatPaletteLoad.Caption");
			tool_FormatPaletteLoad.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatPaletteSave.SharedPropsInternal.Caption = resources.GetString("FormatPaletteSave.Caption");
			tool_FormatPaletteSave.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatProperty.SharedPropsInternal.Caption = resources.GetString("FormatProperty.Caption");
			tool_FormatProperty.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatShadow.SharedPropsInternal.Caption = resources.GetString("FormatShadow.Caption");
			tool_FormatShadow.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatSize.SharedPropsInternal.Caption = resources.GetString("FormatSize.Caption");
			tool_FormatSize.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatSizeBoth.SharedPropsInternal.Caption = resources.GetString("FormatSizeBoth.Caption");
			tool_FormatSizeBoth.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatSizeHeight.SharedPropsInternal.Caption = resources.GetString("FormatSizeHeight.Caption");
			tool_FormatSizeHeight.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatSizeWidth.SharedPropsInternal.Caption = resources.GetString("FormatSizeWidth.Caption");
			tool_FormatSizeWidth.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatSymbol.SharedPropsInternal.Caption = resources.GetString("FormatSymbol.Caption");
			tool_FormatSymbol.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatTable.SharedPropsInternal.Caption = resources.GetString("FormatTable.Caption");
			tool_FormatTable.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FormatTextAlignment.SharedPropsInternal.Caption = resources.GetString("FormatTextAlignment.Caption");
			tool_FormatTextAlignment.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_HelpAbout.SharedPropsInternal.Caption = resources.GetString("HelpAbout.Caption");
			tool_HelpAbout.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpConsulting.SharedPropsInternal.Caption = resources.GetString("HelpConsulting.Caption");
			tool_HelpConsulting.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpContent.SharedPropsInternal.Caption = resources.GetString("HelpContent.Caption");
			tool_HelpContent.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpHotline.SharedPropsInternal.Caption = resources.GetString("HelpHotline.Caption");
			tool_HelpHotline.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpIndex.SharedPropsInternal.Caption = resources.GetString("HelpIndex.Caption");
			tool_HelpIndex.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpMaps.SharedPropsInternal.Caption = resources.GetString("HelpMaps.Caption");
			tool_HelpMaps.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpMarketData.SharedPropsInternal.Caption = resources.GetString("HelpMarketData.Caption");
			tool_HelpMarketData.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpNewFunctions.SharedPropsInternal.Caption = resources.GetString("HelpNewFunctions.Caption");
			tool_HelpNewFunctions.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpRegioGraphOnline.SharedPropsInternal.Caption = resources.GetString("HelpRegioGraphOnline.Caption");
			tool_HelpRegioGraphOnline.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpRegister.SharedPropsInternal.Caption = resources.GetString("HelpRegister.Caption");
			tool_HelpRegister.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpSearch.SharedPropsInternal.Caption = resources.GetString("HelpSearch.Caption");
			tool_HelpSearch.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpSupport.SharedPropsInternal.Caption = resources.GetString("HelpSupport.Caption");
			tool_HelpSupport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HelpUpdates.SharedPropsInternal.Caption = resources.GetString("HelpUpdates.Caption");
			tool_HelpUpdates.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_InsertAddress.SharedPropsInternal.Caption = resources.GetString("InsertAddress.Caption");
			tool_InsertAddress.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAreaLayer.SharedPropsInternal.Caption = resources.GetString("InsertAreaLayer.Caption");
			tool_InsertAreaLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoText.SharedPropsInternal.Caption = resources.GetString("InsertAutoText.Caption");
			tool_InsertAutoText.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextAuthor.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextAuthor.Caption");
			tool_InsertAutoTextAuthor.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextCompany.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextCompany.Caption");
			tool_InsertAutoTextCompany.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextDate.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextDate.Caption");
			tool_InsertAutoTextDate.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextLayoutCreatedDate.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextLayoutCreatedDate.Caption");
			tool_InsertAutoTextLayoutCreatedDate.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextLayoutCreatedTime.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextLayoutCreatedTime.Caption");
			tool_InsertAutoTextLayoutCreatedTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextLayoutName.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextLayoutName.Caption");
			tool_InsertAutoTextLayoutName.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextLayoutSavedDate.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextLayoutSavedDate.Caption");
			tool_InsertAutoTextLayoutSavedDate.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextLayoutSavedTime.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextLayoutSavedTime.Caption");
			tool_InsertAutoTextLayoutSavedTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextPageNumbering.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextPageNumbering.Caption");
			tool_InsertAutoTextPageNumbering.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextPageNumberingForSection.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextPageNumberingForSection.Caption");
			tool_InsertAutoTextPageNumberingForSection.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextPath.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextPath.Caption");
			tool_InsertAutoTextPath.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextProjectName.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextProjectName.Caption");
			tool_InsertAutoTextProjectName.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextSectionNumbering.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextSectionNumbering.Caption");
			tool_InsertAutoTextSectionNumbering.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextTime.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextTime.Caption");
			tool_InsertAutoTextTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertAutoTextTopic.SharedPropsInternal.Caption = resources.GetString("InsertAutoTextTopic.Caption");
			tool_InsertAutoTextTopic.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertChart.SharedPropsInternal.Caption = resources.GetString("InsertChart.Caption");
			tool_InsertChart.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertCircle.SharedPropsInternal.Caption = resources.GetString("InsertCircle.Caption");
			tool_InsertCircle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertGrid.SharedPropsInternal.Caption = resources.GetString("InsertGrid.Caption");
			tool_InsertGrid.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertLayer.SharedPropsInternal.Caption = resources.GetString("InsertLayer.Caption");
			tool_InsertLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertLegend.SharedPropsInternal.Caption = resources.GetString("InsertLegend.Caption");
			tool_InsertLegend.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertLineLayer.SharedPropsInternal.Caption = resources.GetString("InsertLineLayer.Caption");
			tool_InsertLineLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertMap.SharedPropsInternal.Caption = resources.GetString("InsertMap.Caption");
			tool_InsertMap.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertMapScale.SharedPropsInternal.Caption = resources.GetString("InsertMapScale.Caption");
			tool_InsertMapScale.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertNorthArrow.SharedPropsInternal.Caption = resources.GetString("InsertNorthArrow.Caption");
			tool_InsertNorthArrow.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertObjectLayer.SharedPropsInternal.Caption = resources.GetString("InsertObjectLayer.Caption");
			tool_InsertObjectLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertObjects.SharedPropsInternal.Caption = resources.GetString("InsertObjects.Caption");
			tool_InsertObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertOle.SharedPropsInternal.Caption = resources.GetString("InsertOle.Caption");
			tool_InsertOle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertPoint.SharedPropsInternal.Caption = resources.GetString("InsertPoint.Caption");
			tool_InsertPoint.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertPointLayer.SharedPropsInternal.Caption = resources.GetString("InsertPointLayer.Caption");
			tool_InsertPointLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertPolygon.SharedPropsInternal.Caption = resources.GetString("InsertPolygon.Caption");
			tool_InsertPolygon.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertPolyline.SharedPropsInternal.Caption = resources.GetString("InsertPolyline.Caption");
			tool_InsertPolyline.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertRect.SharedPropsInternal.Caption = resources.GetString("InsertRect.Caption");
			tool_InsertRect.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertRegionLayer.SharedPropsInternal.Caption = resources.GetString("InsertRegionLayer.Caption");
			tool_InsertRegionLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertRoundRect.SharedPropsInternal.Caption = resources.GetString("InsertRoundRect.Caption");
			tool_InsertRoundRect.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertSymbolFromFile.SharedPropsInternal.Caption = resources.GetString("InsertSymbolFromFile.Caption");
			tool_InsertSymbolFromFile.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertSymbolFromPalette.SharedPropsInternal.Caption = resources.GetString("InsertSymbolFromPalette.Caption");
			tool_InsertSymbolFromPalette.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertTOC.SharedPropsInternal.Caption = resources.GetString("InsertTOC.Caption");
			tool_InsertTOC.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertTable.SharedPropsInternal.Caption = resources.GetString("InsertTable.Caption");
			tool_InsertTable.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_InsertText.SharedPropsInternal.Caption = resources.GetString("InsertText.Caption");
			tool_InsertText.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationDeletePage.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationDeletePage.Caption");
			tool_LayoutNavigationDeletePage.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationDuplicatePage.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationDuplicatePage.Caption");
			tool_LayoutNavigationDuplicatePage.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationDuplicateSection.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationDuplicateSection.Caption");
			tool_LayoutNavigationDuplicateSection.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationFirst.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationFirst.Caption");
			tool_LayoutNavigationFirst.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationInsertPage.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationInsertPage.Caption");
			tool_LayoutNavigationInsertPage.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationLast.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationLast.Caption");
			tool_LayoutNavigationLast.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationMasterPage.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationMasterPage.Caption");
			tool_LayoutNavigationMasterPage.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationNewSection.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationNewSection.Caption");
			tool_LayoutNavigationNewSection.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationNext.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationNext.Caption");
			tool_LayoutNavigationNext.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationPage.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationPage.Caption");
			tool_LayoutNavigationPage.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_LayoutNavigationPrevious.SharedPropsInternal.Caption = resources.GetString("LayoutNavigationPrevious.Caption");
			tool_LayoutNavigationPrevious.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapAddToOwner.SharedPropsInternal.Caption = resources.GetString("MapAddToOwner.Caption");
			tool_MapAddToOwner.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapAggregate.SharedPropsInternal.Caption = resources.GetString("MapAggregate.Caption");
			tool_MapAggregate.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapAggregateObjects.SharedPropsInternal.Caption = resources.GetString("MapAggregateObjects.Caption");
			tool_MapAggregateObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapBackgroundScale.SharedPropsInternal.Caption = resources.GetString("MapBackgroundScale.Caption");
			tool_MapBackgroundScale.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapBookmarkExport.SharedPropsInternal.Caption = resources.GetString("MapBookmarkExport.Caption");
			tool_MapBookmarkExport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapBookmarkImport.SharedPropsInternal.Caption = resources.GetString("MapBookmarkImport.Caption");
			tool_MapBookmarkImport.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapBookmarkNext.SharedPropsInternal.Caption = resources.GetString("MapBookmarkNext.Caption");
			tool_MapBookmarkNext.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapBookmarkPrevious.SharedPropsInternal.Caption = resources.GetString("MapBookmarkPrevious.Caption");
			tool_MapBookmarkPrevious.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaption.SharedPropsInternal.Caption = resources.GetString("MapCaption.Caption");
			tool_MapCaption.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionArrange.SharedPropsInternal.Caption = resources.GetString("MapCaptionArrange.Caption");
			tool_MapCaptionArrange.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionAuto.SharedPropsInternal.Caption = resources.GetString("MapCaptionAuto.Caption");
			tool_MapCaptionAuto.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionColumns.SharedPropsInternal.Caption = resources.GetString("MapCaptionColumns.Caption");
			tool_MapCaptionColumns.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionConfig.SharedPropsInternal.Caption = resources.GetString("MapCaptionConfig.Caption");
			tool_MapCaptionConfig.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionFormat.SharedPropsInternal.Caption = resources.GetString("MapCaptionFormat.Caption");
			tool_MapCaptionFormat.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionOff.SharedPropsInternal.Caption = resources.GetString("MapCaptionOff.Caption");
			tool_MapCaptionOff.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCaptionOn.SharedPropsInternal.Caption = resources.GetString("MapCaptionOn.Caption");
			tool_MapCaptionOn.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCopyArea.SharedPropsInternal.Caption = resources.GetString("MapCopyArea.Caption");
			tool_MapCopyArea.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCreateCircles.SharedPropsInternal.Caption = resources.GetString("MapCreateCircles.Caption");
			tool_MapCreateCircles.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCutLayers.SharedPropsInternal.Caption = resources.GetString("MapCutLayers.Caption");
			tool_MapCutLayers.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapFilterEdit.SharedPropsInternal.Caption = resources.GetString("MapFilterEdit.Caption");
			tool_MapFilterEdit.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapFilterOnOff.SharedPropsInternal.Caption = resources.GetString("MapFilterOnOff.Caption");
			tool_MapFilterOnOff.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapFilterRemove.SharedPropsInternal.Caption = resources.GetString("MapFilterRemove.Caption");
			tool_MapFilterRemove.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapGrid.SharedPropsInternal.Caption = resources.GetString("MapGrid.Caption");
			tool_MapGrid.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapHideAllObjectsExceptSelected.SharedPropsInternal.Caption = resources.GetString("MapHideAllObjectsExceptSelected.Caption");
			tool_MapHideAllObjectsExceptSelected.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapHideObjects.SharedPropsInternal.Caption = resources.GetString("MapHideObjects.Caption");
			tool_MapHideObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfos.SharedPropsInternal.Caption = resources.GetString("MapInfos.Caption");
			tool_MapInfos.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosByCircle.SharedPropsInternal.Caption = resources.GetString("MapInfosByCircle.Caption");
			tool_MapInfosByCircle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosByClick.SharedPropsInternal.Caption = resources.GetString("MapInfosByClick.Caption");
			tool_MapInfosByClick.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosByCondition.SharedPropsInternal.Caption = resources.GetString("MapInfosByCondition.Caption");
			tool_MapInfosByCondition.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosByPolygon.SharedPropsInternal.Caption = resources.GetString("MapInfosByPolygon.Caption");
			tool_MapInfosByPolygon.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosInDriveDistance.SharedPropsInternal.Caption = resources.GetString("MapInfosInDriveDistance.Caption");
			tool_MapInfosInDriveDistance.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosInDriveTime.SharedPropsInternal.Caption = resources.GetString("MapInfosInDriveTime.Caption");
			tool_MapInfosInDriveTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosInsideBuffer.SharedPropsInternal.Caption = resources.GetString("MapInfosInsideBuffer.Caption");
			tool_MapInfosInsideBuffer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosInsideRadius.SharedPropsInternal.Caption = resources.GetString("MapInfosInsideRadius.Caption");
			tool_MapInfosInsideRadius.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosInsideRegion.SharedPropsInternal.Caption = resources.GetString("MapInfosInsideRegion.Caption");
			tool_MapInfosInsideRegion.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInfosSettings.SharedPropsInternal.Caption = resources.GetString("MapInfosSettings.Caption");
			tool_MapInfosSettings.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapInsertObjectLegend.SharedPropsInternal.Caption = resources.GetString("MapInsertObjectLegend.Caption");
			tool_MapInsertObjectLegend.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapLayoutGenerator.SharedPropsInternal.Caption = resources.GetString("MapLayoutGenerator.Caption");
			tool_MapLayoutGenerator.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapLoadLayerDefaultSettings.SharedPropsInternal.Caption = resources.GetString("MapLoadLayerDefaultSettings.Caption");
			tool_MapLoadLayerDefaultSettings.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapManageSections.SharedPropsInternal.Caption = resources.GetString("MapManageSections.Caption");
			tool_MapManageSections.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapOptimizeLayerOrder.SharedPropsInternal.Caption = resources.GetString("MapOptimizeLayerOrder.Caption");
			tool_MapOptimizeLayerOrder.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapPasteArea.SharedPropsInternal.Caption = resources.GetString("MapPasteArea.Caption");
			tool_MapPasteArea.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapPerspective.SharedPropsInternal.Caption = resources.GetString("MapPerspective.Caption");
			tool_MapPerspective.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapProjection.SharedPropsInternal.Caption = resources.GetString("MapProjection.Caption");
			tool_MapProjection.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapRearrangeObjects.SharedPropsInternal.Caption = resources.GetString("MapRearrangeObjects.Caption");
			tool_MapRearrangeObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapRemoveDuplicatePoints.SharedPropsInternal.Caption = resources.GetString("MapRemoveDuplicatePoints.Caption");
			tool_MapRemoveDuplicatePoints.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapRemoveFromOwner.SharedPropsInternal.Caption = resources.GetString("MapRemoveFromOwner.Caption");
			tool_MapRemoveFromOwner.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSaveLayerDefaultSettings.SharedPropsInternal.Caption = resources.GetString("MapSaveLayerDefaultSettings.Caption");
			tool_MapSaveLayerDefaultSettings.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPenColor.SharedPropsInternal.Caption = resources.GetString("FastFormatPenColor.Caption");
			tool_FastFormatPenColor.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatPenColor.SharedPropsInternal.AppearancesSmall.Appearance.Image = ((object)(resources.GetObject("FastFormatPenColor.Image")));
			tool_GoToBox.SharedPropsInternal.Caption = resources.GetString("GoToBox.Caption");
			tool_GoToBox.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDesignPendingLinks.SharedPropsInternal.Caption = resources.GetString("TableDesignPendingLinks.Caption");
			tool_TableDesignPendingLinks.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewZoom.SharedPropsInternal.Caption = resources.GetString("ViewZoom.Caption");
			tool_ViewZoom.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewMapOverview.SharedPropsInternal.Caption = resources.GetString("ViewMapOverview.Caption");
			tool_ViewMapOverview.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ViewLayercontrol.SharedPropsInternal.Caption = resources.GetString("ViewLayercontrol.Caption");
			tool_ViewLayercontrol.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ViewProjectExplorer.SharedPropsInternal.Caption = resources.GetString("ViewProjectExplorer.Caption");
			tool_ViewProjectExplorer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ViewTemplates.SharedPropsInternal.Caption = resources.GetString("ViewTemplates.Caption");
			tool_ViewTemplates.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ViewInfoBrowser.SharedPropsInternal.Caption = resources.GetString("ViewInfoBrowser.Caption");
			tool_ViewInfoBrowser.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ViewFormatAndAnalysisToggle.SharedPropsInternal.Caption = resources.GetString("ViewFormatAndAnalysisToggle.Caption");
			tool_ViewFormatAndAnalysisToggle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_SnapToElements.SharedPropsInternal.Caption = resources.GetString("SnapToElements.Caption");
			tool_SnapToElements.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_SnapToGrid.SharedPropsInternal.Caption = resources.GetString("SnapToGrid.Caption");
			tool_SnapToGrid.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FilterOnOff.SharedPropsInternal.Caption = resources.GetString("FilterOnOff.Caption");
			tool_FilterOnOff.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_WindowList.SharedPropsInternal.Caption = resources.GetString("WindowList.Caption");
			tool_WindowList.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapGotoBookmark.SharedPropsInternal.Caption = resources.GetString("MapGotoBookmark.Caption");
			tool_MapGotoBookmark.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_View.SharedPropsInternal.Caption = resources.GetString("View.Caption");
			tool_View.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_ReportLayerStatistics.SharedPropsInternal.Caption = resources.GetString("ReportLayerStatistics.Caption");
			tool_ReportLayerStatistics.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ReportDistrict.SharedPropsInternal.Caption = resources.GetString("ReportDistrict.Caption");
			tool_ReportDistrict.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ReportGrowthOptions.SharedPropsInternal.Caption = resources.GetString("ReportGrowthOptions.Caption");
			tool_ReportGrowthOptions.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ReportCompositionList.SharedPropsInternal.Caption = resources.GetString("ReportCompositionList.Caption");
			tool_ReportCompositionList.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ReportLocationRanking.SharedPropsInternal.Caption = resources.GetString("ReportLocationRanking.Caption");
			tool_ReportLocationRanking.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapShowQuickInfo.SharedPropsInternal.Caption = resources.GetString("MapShowQuickInfo.Caption");
			tool_MapShowQuickInfo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_SelectByDriveDistance.SharedPropsInternal.Caption = resources.GetString("SelectByDriveDistance.Caption");
			tool_SelectByDriveDistance.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_SelectByDriveTime.SharedPropsInternal.Caption = resources.GetString("SelectByDriveTime.Caption");
			tool_SelectByDriveTime.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewMappingOnly.SharedPropsInternal.Caption = resources.GetString("ViewMappingOnly.Caption");
			tool_ViewMappingOnly.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_GoToSearch.SharedPropsInternal.Caption = resources.GetString("GoToSearch.Caption");
			tool_GoToSearch.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_File.SharedPropsInternal.Caption = resources.GetString("File.Caption");
			tool_File.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_WindowActiveWindows.SharedPropsInternal.Caption = resources.GetString("WindowActiveWindows.Caption");
			tool_WindowActiveWindows.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingABC.SharedPropsInternal.Caption = resources.GetString("ShadingABC.Caption");
			tool_ShadingABC.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRegABC.SharedPropsInternal.Caption = resources.GetString("ShadingRegABC.Caption");
			tool_ShadingRegABC.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingCategory.SharedPropsInternal.Caption = resources.GetString("ShadingCategory.Caption");
			tool_ShadingCategory.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingChart.SharedPropsInternal.Caption = resources.GetString("ShadingChart.Caption");
			tool_ShadingChart.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingDelaunay.SharedPropsInternal.Caption = resources.GetString("ShadingDelaunay.Caption");
			tool_ShadingDelaunay.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingDist2AssLoc.SharedPropsInternal.Caption = resources.GetString("ShadingDist2AssLoc.Caption");
			tool_ShadingDist2AssLoc.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingDist2Loc.SharedPropsInternal.Caption = resources.GetString("ShadingDist2Loc.Caption");
			tool_ShadingDist2Loc.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingDotDensity.SharedPropsInternal.Caption = resources.GetString("ShadingDotDensity.Caption");
			tool_ShadingDotDensity.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingGrid.SharedPropsInternal.Caption = resources.GetString("ShadingGrid.Caption");
			tool_ShadingGrid.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingPictogram.SharedPropsInternal.Caption = resources.GetString("ShadingPictogram.Caption");
			tool_ShadingPictogram.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingPortfolio.SharedPropsInternal.Caption = resources.GetString("ShadingPortfolio.Caption");
			tool_ShadingPortfolio.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingSymbolPortfolio.SharedPropsInternal.Caption = resources.GetString("ShadingSymbolPortfolio.Caption");
			tool_ShadingSymbolPortfolio.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingPrism.SharedPropsInternal.Caption = resources.GetString("ShadingPrism.Caption");
			tool_ShadingPrism.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRadial.SharedPropsInternal.Caption = resources.GetString("ShadingRadial.Caption");
			tool_ShadingRadial.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRegRadial.SharedPropsInternal.Caption = resources.GetString("ShadingRegRadial.Caption");
			tool_ShadingRegRadial.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRubini.SharedPropsInternal.Caption = resources.GetString("ShadingRubini.Caption");
			tool_ShadingRubini.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRubiniChar.SharedPropsInternal.Caption = resources.GetString("ShadingRubiniChar.Caption");
			tool_ShadingRubiniChar.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingRubiniDist.SharedPropsInternal.Caption = resources.GetString("ShadingRubiniDist.Caption");
			tool_ShadingRubiniDist.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingSimple.SharedPropsInternal.Caption = resources.GetString("ShadingSimple.Caption");
			tool_ShadingSimple.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingStar.SharedPropsInternal.Caption = resources.GetString("ShadingStar.Caption");
			tool_ShadingStar.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingStarChar.SharedPropsInternal.Caption = resources.GetString("ShadingStarChar.Caption");
			tool_ShadingStarChar.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingStarDist.SharedPropsInternal.Caption = resources.GetString("ShadingStarDist.Caption");
			tool_ShadingStarDist.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingStream.SharedPropsInternal.Caption = resources.GetString("ShadingStream.Caption");
			tool_ShadingStream.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingSymbol.SharedPropsInternal.Caption = resources.GetString("ShadingSymbol.Caption");
			tool_ShadingSymbol.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingSymbol3DPortfolio.SharedPropsInternal.Caption = resources.GetString("ShadingSymbol3DPortfolio.Caption");
			tool_ShadingSymbol3DPortfolio.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_CalculateRoutedDistances.SharedPropsInternal.Caption = resources.GetString("CalculateRoutedDistances.Caption");
			tool_CalculateRoutedDistances.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDataBrowser.SharedPropsInternal.Caption = resources.GetString("TableDataBrowser.Caption");
			tool_TableDataBrowser.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableConfigureGroups.SharedPropsInternal.Caption = resources.GetString("TableConfigureGroups.Caption");
			tool_TableConfigureGroups.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsTable);
			tool_MyLocation.SharedPropsInternal.Caption = resources.GetString("MyLocation.Caption");
			tool_MyLocation.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_MyMap.SharedPropsInternal.Caption = resources.GetString("MyMap.Caption");
			tool_MyMap.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_MyPersonal.SharedPropsInternal.Caption = resources.GetString("MyPersonal.Caption");
			tool_MyPersonal.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_MyTerritory.SharedPropsInternal.Caption = resources.GetString("MyTerritory.Caption");
			tool_MyTerritory.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_MapSectionFitSelected.SharedPropsInternal.Caption = resources.GetString("MapSectionFitSelected.Caption");
			tool_MapSectionFitSelected.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionFitSelectedMapElements.SharedPropsInternal.Caption = resources.GetString("MapSectionFitSelectedMapElements.Caption");
			tool_MapSectionFitSelectedMapElements.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_SwitchMenu.SharedPropsInternal.Caption = resources.GetString("SwitchMenu.Caption");
			tool_SwitchMenu.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_HiddenAddinMain.SharedPropsInternal.Caption = resources.GetString("HiddenAddinMain.Caption");
			tool_HiddenAddinMain.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_EditUngroup.SharedPropsInternal.Caption = resources.GetString("EditUngroup.Caption");
			tool_EditUngroup.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontHalo.SharedPropsInternal.Caption = resources.GetString("FastFormatFontHalo.Caption");
			tool_FastFormatFontHalo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_FastFormatFontRectangle.SharedPropsInternal.Caption = resources.GetString("FastFormatFontRectangle.Caption");
			tool_FastFormatFontRectangle.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapAggregateSelectedObjects.SharedPropsInternal.Caption = resources.GetString("MapAggregateSelectedObjects.Caption");
			tool_MapAggregateSelectedObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapCopyRegion.SharedPropsInternal.Caption = resources.GetString("MapCopyRegion.Caption");
			tool_MapCopyRegion.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapManageBookmarks.SharedPropsInternal.Caption = resources.GetString("MapManageBookmarks.Caption");
			tool_MapManageBookmarks.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapNewBookmark.SharedPropsInternal.Caption = resources.GetString("MapNewBookmark.Caption");
			tool_MapNewBookmark.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapPasteLayerFromClipboard.SharedPropsInternal.Caption = resources.GetString("MapPasteLayerFromClipboard.Caption");
			tool_MapPasteLayerFromClipboard.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapPasteRegion.SharedPropsInternal.Caption = resources.GetString("MapPasteRegion.Caption");
			tool_MapPasteRegion.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionZoomBack.SharedPropsInternal.Caption = resources.GetString("MapSectionZoomBack.Caption");
			tool_MapSectionZoomBack.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionZoom.SharedPropsInternal.Caption = resources.GetString("MapSectionZoom.Caption");
			tool_MapSectionZoom.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionPan.SharedPropsInternal.Caption = resources.GetString("MapSectionPan.Caption");
			tool_MapSectionPan.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapShowAllObjects.SharedPropsInternal.Caption = resources.GetString("MapShowAllObjects.Caption");
			tool_MapShowAllObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapShowObjects.SharedPropsInternal.Caption = resources.GetString("MapShowObjects.Caption");
			tool_MapShowObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapToggleQuickInfo.SharedPropsInternal.Caption = resources.GetString("MapToggleQuickInfo.Caption");
			tool_MapToggleQuickInfo.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_PaletteColorRamp.SharedPropsInternal.Caption = resources.GetString("PaletteColorRamp.Caption");
			tool_PaletteColorRamp.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_PaletteDefault.SharedPropsInternal.Caption = resources.GetString("PaletteDefault.Caption");
			tool_PaletteDefault.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_PaletteLoad.SharedPropsInternal.Caption = resources.GetString("PaletteLoad.Caption");
			tool_PaletteLoad.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_PaletteSave.SharedPropsInternal.Caption = resources.GetString("PaletteSave.Caption");
			tool_PaletteSave.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingIndividual.SharedPropsInternal.Caption = resources.GetString("ShadingIndividual.Caption");
			tool_ShadingIndividual.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingThematic.SharedPropsInternal.Caption = resources.GetString("ShadingThematic.Caption");
			tool_ShadingThematic.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ShadingTransparent.SharedPropsInternal.Caption = resources.GetString("ShadingTransparent.Caption");
			tool_ShadingTransparent.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableColumnProperties.SharedPropsInternal.Caption = resources.GetString("TableColumnProperties.Caption");
			tool_TableColumnProperties.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDesignAddColumn.SharedPropsInternal.Caption = resources.GetString("TableDesignAddColumn.Caption");
			tool_TableDesignAddColumn.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDesignAddLayer.SharedPropsInternal.Caption = resources.GetString("TableDesignAddLayer.Caption");
			tool_TableDesignAddLayer.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDesignAddPendingLinks.SharedPropsInternal.Caption = resources.GetString("TableDesignAddPendingLinks.Caption");
			tool_TableDesignAddPendingLinks.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableDesignRemoveColumn.SharedPropsInternal.Caption = resources.GetString("TableDesignRemoveColumn.Caption");
			tool_TableDesignRemoveColumn.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableNewColumn.SharedPropsInternal.Caption = resources.GetString("TableNewColumn.Caption");
			tool_TableNewColumn.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableShowHideColumns.SharedPropsInternal.Caption = resources.GetString("TableShowHideColumns.Caption");
			tool_TableShowHideColumns.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableSort.SharedPropsInternal.Caption = resources.GetString("TableSort.Caption");
			tool_TableSort.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_TableStructure.SharedPropsInternal.Caption = resources.GetString("TableStructure.Caption");
			tool_TableStructure.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ToggleSnapOnElement.SharedPropsInternal.Caption = resources.GetString("ToggleSnapOnElement.Caption");
			tool_ToggleSnapOnElement.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ToggleSnapOnGrid.SharedPropsInternal.Caption = resources.GetString("ToggleSnapOnGrid.Caption");
			tool_ToggleSnapOnGrid.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewFormatAndAnalysis.SharedPropsInternal.Caption = resources.GetString("ViewFormatAndAnalysis.Caption");
			tool_ViewFormatAndAnalysis.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewFullScreen.SharedPropsInternal.Caption = resources.GetString("ViewFullScreen.Caption");
			tool_ViewFullScreen.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewLayout.SharedPropsInternal.Caption = resources.GetString("ViewLayout.Caption");
			tool_ViewLayout.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewNumericLayerValues.SharedPropsInternal.Caption = resources.GetString("ViewNumericLayerValues.Caption");
			tool_ViewNumericLayerValues.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewRefresh.SharedPropsInternal.Caption = resources.GetString("ViewRefresh.Caption");
			tool_ViewRefresh.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_ViewSetDefault.SharedPropsInternal.Caption = resources.GetString("ViewSetDefault.Caption");
			tool_ViewSetDefault.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsAll);
			tool_WindowCloseAll.SharedPropsInternal.Caption = resources.GetString("WindowCloseAll.Caption");
			tool_WindowCloseAll.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionFitAll.SharedPropsInternal.Caption = resources.GetString("MapSectionFitAll.Caption");
			tool_MapSectionFitAll.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapSectionFit.SharedPropsInternal.Caption = resources.GetString("MapSectionFit.Caption");
			tool_MapSectionFit.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_MapShowHideObjects.SharedPropsInternal.Caption = resources.GetString("MapShowHideObjects.Caption");
			tool_MapShowHideObjects.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			tool_Shading.SharedPropsInternal.Caption = resources.GetString("Shading.Caption");
			tool_Shading.Tag = new SymeLor.GeoMarketing.Gui.ToolTag(SymeLor.GeoMarketing.Gui.Toolbar.tbsProjectLoaded);
			this.Toolbar.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
				tool_CalculateCircles,
				tool_CalculateHuff,
				tool_CalculateIndex,
				tool_CalculateIsochroneAreas,
				tool_CalculateLocalPotential,
				tool_CalculateLocationAllocation,
				tool_CalculateRoutedDistance,
				tool_CalculateScore,
				tool_CalculateTableValues,
				tool_CalculateVoronoi,
				tool_CalculateZones,
				tool_CalculationIsochrones,
				tool_CalculationLayerTable,
				tool_CalculationsLinkColumn,
				tool_DataSortAsc,
				tool_DataSortDel,
				tool_DataSortDesc,
				tool_DataSortMulti,
				tool_DataTableDesign,
				tool_EditCopy,
				tool_EditCut,
				tool_EditDelete,
				tool_EditFind,
				tool_EditGroup,
				tool_EditGroupGroup,
				tool_EditGroupUngroup,
				tool_EditPaste,
				tool_EditPasteFormat,
				tool_EditRedo,
				tool_EditSelect,
				tool_EditSelectAll,
				tool_EditSelectByDriveDistance,
				tool_EditSelectByDriveTime,
				tool_EditSelectByPolygon,
				tool_EditSelectByRadius,
				tool_EditSelectClick,
				tool_EditSelectDownToLast,
				tool_EditSelectReset,
				tool_EditSelectReverse,
				tool_EditSelectRoutingSettings,
				tool_EditSelectUpToFirst,
				tool_EditSelectedToTop,
				tool_EditUndo,
				tool_ExtrasAddIns,
				tool_ExtrasOptions,
				tool_ExtrasReportConfig,
				tool_FastFormatCaptionBoxed,
				tool_FastFormatCaptionHalo,
				tool_FastFormatFontBigger,
				tool_FastFormatFontBold,
				tool_FastFormatFontColor,
				tool_FastFormatFontFamily,
				tool_FastFormatFontItalic,
				tool_FastFormatFontSize,
				tool_FastFormatFontSmaller,
				tool_FastFormatLineColor,
				tool_FastFormatParagraphStyle,
				tool_FastFormatPen,
				tool_FastFormatPenBigger,
				tool_FastFormatPenSmaller,
				tool_FastFormatPenWidth,
				tool_FastFormatSolidBrush,
				tool_FastFormatSymbol,
				tool_FastFormatSymbolBigger,
				tool_FastFormatSymbolSize,
				tool_FastFormatSymbolSmaller,
				tool_FileCloseProject,
				tool_FileDuplicateLayout,
				tool_FileExit,
				tool_FileExport,
				tool_FileImport,
				tool_FileNewDefaultMap,
				tool_FileNewLayout,
				tool_FileNewLayoutLandscape,
				tool_FileNewLayoutPortrait,
				tool_FileNewProject,
				tool_FileOpenProject,
				tool_FilePageSetup,
				tool_FilePrint,
				tool_FilePrintMultipleLayouts,
				tool_FilePrintPreview,
				tool_FilePrinterSetup,
				tool_FileProjectProperties,
				tool_FileRecentProjects,
				tool_FileReorg,
				tool_FileReplaceLayer,
				tool_FileSave,
				tool_FileSaveAll,
				tool_FileSaveAs,
				tool_FileSendMapAsMail,
				tool_FileSlideshow,
				tool_FileTogglePageFormat,
				tool_FileTransferLayerData,
				tool_FileUpdateImport,
				tool_FileWebApplication,
				tool_FormatAlignBottom,
				tool_FormatAlignHorizontal,
				tool_FormatAlignLeft,
				tool_FormatAlignRight,
				tool_FormatAlignTop,
				tool_FormatAlignVertical,
				tool_FormatAlignment,
				tool_FormatArrange,
				tool_FormatArrangeHorizontal,
				tool_FormatArrangeVertical,
				tool_FormatCenter,
				tool_FormatCenterHorizontal,
				tool_FormatCenterVertical,
				tool_FormatFill,
				tool_FormatFillSpread,
				tool_FormatFont,
				tool_FormatLine,
				tool_FormatOrder,
				tool_FormatOrderOneDown,
				tool_FormatOrderOneUp,
				tool_FormatOrderToBack,
				tool_FormatOrderToFront,
				tool_FormatPalette,
				tool_FormatPaletteColorRamp,
				tool_FormatPaletteDefault,
				tool_FormatPaletteLoad,
				tool_FormatPaletteSave,
				tool_FormatProperty,
				tool_FormatShadow,
				tool_FormatSize,
				tool_FormatSizeBoth,
				tool_FormatSizeHeight,
				tool_FormatSizeWidth,
				tool_FormatSymbol,
				tool_FormatTable,
				tool_FormatTextAlignment,
				tool_HelpAbout,
				tool_HelpConsulting,
				tool_HelpContent,
				tool_HelpHotline,
				tool_HelpIndex,
				tool_HelpMaps,
				tool_HelpMarketData,
				tool_HelpNewFunctions,
				tool_HelpRegioGraphOnline,
				tool_HelpRegister,
				tool_HelpSearch,
				tool_HelpSupport,
				tool_HelpUpdates,
				tool_InsertAddress,
				tool_InsertAreaLayer,
				tool_InsertAutoText,
				tool_InsertAutoTextAuthor,
				tool_InsertAutoTextCompany,
				tool_InsertAutoTextDate,
				tool_InsertAutoTextLayoutCreatedDate,
				tool_InsertAutoTextLayoutCreatedTime,
				tool_InsertAutoTextLayoutName,
				tool_InsertAutoTextLayoutSavedDate,
				tool_InsertAutoTextLayoutSavedTime,
				tool_InsertAutoTextPageNumbering,
				tool_InsertAutoTextPageNumberingForSection,
				tool_InsertAutoTextPath,
				tool_InsertAutoTextProjectName,
				tool_InsertAutoTextSectionNumbering,
				tool_InsertAutoTextTime,
				tool_InsertAutoTextTopic,
				tool_InsertChart,
				tool_InsertCircle,
				tool_InsertGrid,
				tool_InsertLayer,
				tool_InsertLegend,
				tool_InsertLineLayer,
				tool_InsertMap,
				tool_InsertMapScale,
				tool_InsertNorthArrow,
				tool_InsertObjectLayer,
				tool_InsertObjects,
				tool_InsertOle,
				tool_InsertPoint,
				tool_InsertPointLayer,
				tool_InsertPolygon,
				tool_InsertPolyline,
				tool_InsertRect,
				tool_InsertRegionLayer,
				tool_InsertRoundRect,
				tool_InsertSymbolFromFile,
				tool_InsertSymbolFromPalette,
				tool_InsertTOC,
				tool_InsertTable,
				tool_InsertText,
				tool_LayoutNavigationDeletePage,
				tool_LayoutNavigationDuplicatePage,
				tool_LayoutNavigationDuplicateSection,
				tool_LayoutNavigationFirst,
				tool_LayoutNavigationInsertPage,
				tool_LayoutNavigationLast,
				tool_LayoutNavigationMasterPage,
				tool_LayoutNavigationNewSection,
				tool_LayoutNavigationNext,
				tool_LayoutNavigationPage,
				tool_LayoutNavigationPrevious,
				tool_MapAddToOwner,
				tool_MapAggregate,
				tool_MapAggregateObjects,
				tool_MapBackgroundScale,
				tool_MapBookmarkExport,
				tool_MapBookmarkImport,
				tool_MapBookmarkNext,
				tool_MapBookmarkPrevious,
				tool_MapCaption,
				tool_MapCaptionArrange,
				tool_MapCaptionAuto,
				tool_MapCaptionColumns,
				tool_MapCaptionConfig,
				tool_MapCaptionFormat,
				tool_MapCaptionOff,
				tool_MapCaptionOn,
				tool_MapCopyArea,
				tool_MapCreateCircles,
				tool_MapCutLayers,
				tool_MapFilterEdit,
				tool_MapFilterOnOff,
				tool_MapFilterRemove,
				tool_MapGrid,
				tool_MapHideAllObjectsExceptSelected,
				tool_MapHideObjects,
				tool_MapInfos,
				tool_MapInfosByCircle,
				tool_MapInfosByClick,
				tool_MapInfosByCondition,
				tool_MapInfosByPolygon,
				tool_MapInfosInDriveDistance,
				tool_MapInfosInDriveTime,
				tool_MapInfosInsideBuffer,
				tool_MapInfosInsideRadius,
				tool_MapInfosInsideRegion,
				tool_MapInfosSettings,
				tool_MapInsertObjectLegend,
				tool_MapLayoutGenerator,
				tool_MapLoadLayerDefaultSettings,
				tool_MapManageSections,
				tool_MapOptimizeLayerOrder,
				tool_MapPasteArea,
				tool_MapPerspective,
				tool_MapProjection,
				tool_MapRearrangeObjects,
				tool_MapRemoveDuplicatePoints,
				tool_MapRemoveFromOwner,
				tool_MapSaveLayerDefaultSettings,
				tool_FastFormatPenColor,
				tool_GoToBox,
				tool_TableDesignPendingLinks,
				tool_ViewZoom,
				tool_ViewMapOverview,
				tool_ViewLayercontrol,
				tool_ViewProjectExplorer,
				tool_ViewTemplates,
				tool_ViewInfoBrowser,
				tool_ViewFormatAndAnalysisToggle,
				tool_SnapToElements,
				tool_SnapToGrid,
				tool_FilterOnOff,
				tool_WindowList,
				tool_MapGotoBookmark,
				tool_View,
				tool_ReportLayerStatistics,
				tool_ReportDistrict,
				tool_ReportGrowthOptions,
				tool_ReportCompositionList,
				tool_ReportLocationRanking,
				tool_MapShowQuickInfo,
				tool_SelectByDriveDistance,
				tool_SelectByDriveTime,
				tool_ViewMappingOnly,
				tool_GoToSearch,
				tool_File,
				tool_WindowActiveWindows,
				tool_ShadingABC,
				tool_ShadingRegABC,
				tool_ShadingCategory,
				tool_ShadingChart,
				tool_ShadingDelaunay,
				tool_ShadingDist2AssLoc,
				tool_ShadingDist2Loc,
				tool_ShadingDotDensity,
				tool_ShadingGrid,
				tool_ShadingPictogram,
				tool_ShadingPortfolio,
				tool_ShadingSymbolPortfolio,
				tool_ShadingPrism,
				tool_ShadingRadial,
				tool_ShadingRegRadial,
				tool_ShadingRubini,
				tool_ShadingRubiniChar,
				tool_ShadingRubiniDist,
				tool_ShadingSimple,
				tool_ShadingStar,
				tool_ShadingStarChar,
				tool_ShadingStarDist,
				tool_ShadingStream,
				tool_ShadingSymbol,
				tool_ShadingSymbol3DPortfolio,
				tool_CalculateRoutedDistances,
				tool_TableDataBrowser,
				tool_TableConfigureGroups,
				tool_MyLocation,
				tool_MyMap,
				tool_MyPersonal,
				tool_MyTerritory,
				tool_MapSectionFitSelected,
				tool_MapSectionFitSelectedMapElements,
				tool_SwitchMenu,
				tool_HiddenAddinMain,
				tool_EditUngroup,
				tool_FastFormatFontHalo,
				tool_FastFormatFontRectangle,
				tool_MapAggregateSelectedObjects,
				tool_MapCopyRegion,
				tool_MapManageBookmarks,
				tool_MapNewBookmark,
				tool_MapPasteLayerFromClipboard,
				tool_MapPasteRegion,
				tool_MapSectionZoomBack,
				tool_MapSectionZoom,
				tool_MapSectionPan,
				tool_MapShowAllObjects,
				tool_MapShowObjects,
				tool_MapToggleQuickInfo,
				tool_PaletteColorRamp,
				tool_PaletteDefault,
				tool_PaletteLoad,
				tool_PaletteSave,
				tool_ShadingIndividual,
				tool_ShadingThematic,
				tool_ShadingTransparent,
				tool_TableColumnProperties,
				tool_TableDesignAddColumn,
				tool_TableDesignAddLayer,
				tool_TableDesignAddPendingLinks,
				tool_TableDesignRemoveColumn,
				tool_TableNewColumn,
				tool_TableShowHideColumns,
				tool_TableSort,
				tool_TableStructure,
				tool_ToggleSnapOnElement,
				tool_ToggleSnapOnGrid,
				tool_ViewFormatAndAnalysis,
				tool_ViewFullScreen,
				tool_ViewLayout,
				tool_ViewNumericLayerValues,
				tool_ViewRefresh,
				tool_ViewSetDefault,
				tool_WindowCloseAll,
				tool_MapSectionFitAll,
				tool_MapSectionFit,
				tool_MapShowHideObjects,
				tool_Shading});
			tool_File.Tools.AddToolRange(new string[] {"FileNewProject", "FileOpenProject", "FileSave", "FileSaveAs", "FileSaveAll", "FileCloseProject"});
			tool_View.Tools.AddToolRange(new string[] {"ViewMapOverview", "ViewLayercontrol", "ViewProjectExplorer", "ViewTemplates", "ViewInfoBrowser", "ViewFormatAndAnalysisToggle"});
			tool_SwitchMenu.Tools.AddToolRange(new string[] {"MyLocation", "MyMap", "MyPersonal", "MyTerritory"});
			tool_EditSelect.Tools.AddToolRange(new string[] {"EditSelectClick", "EditSelectByRadius", "EditSelectByPolygon", "EditSelectByDriveDistance", "EditSelectByDriveTime", "EditSelectRoutingSettings"});
			tool_EditGroup.Tools.AddToolRange(new string[] {"EditGroupGroup", "EditGroupUngroup"});
			tool_MapInfos.Tools.AddToolRange(new string[] {"MapInfosByClick", "MapInfosByCircle", "MapInfosByPolygon", "MapInfosInsideRadius", "MapInfosInsideRegion", "MapInfosInsideBuffer", "MapInfosInDriveDistance", "MapInfosInDriveTime", "MapInfosByCondition", "MapInfosSettings"});
			tool_MapCaption.Tools.AddToolRange(new string[] {"MapCaptionOn", "MapCaptionOff", "MapCaptionAuto", "MapCaptionArrange", "MapCaptionConfig", "MapCaptionColumns", "MapCaptionFormat"});
			tool_InsertAutoText.Tools.AddToolRange(new string[] {"InsertAutoTextAuthor", "InsertAutoTextCompany", "InsertAutoTextDate", "InsertAutoTextLayoutCreatedDate", "InsertAutoTextLayoutCreatedTime", "InsertAutoTextLayoutName", "InsertAutoTextLayoutSavedDate", "InsertAutoTextLayoutSavedTime", "InsertAutoTextPageNumbering", "InsertAutoTextPageNumberingForSection", "InsertAutoTextPath", "InsertAutoTextProjectName", "InsertAutoTextSectionNumbering", "InsertAutoTextTime", "InsertAutoTextTopic"});
			tool_InsertObjects.Tools.AddToolRange(new string[] {"InsertRect", "InsertCircle", "InsertRoundRect", "InsertPolyline", "InsertPolygon", "InsertPoint", "InsertText", "InsertOle", "InsertSymbolFromFile", "InsertSymbolFromPalette"});
			tool_InsertLayer.Tools.AddToolRange(new string[] {"InsertPointLayer", "InsertAreaLayer", "InsertLineLayer", "InsertObjectLayer", "InsertRegionLayer"});
			tool_FormatAlignment.Tools.AddToolRange(new string[] {"FormatAlignLeft", "FormatAlignRight", "FormatAlignTop", "FormatAlignBottom", "FormatAlignVertical", "FormatAlignHorizontal"});
			tool_FormatArrange.Tools.AddToolRange(new string[] {"FormatArrangeHorizontal", "FormatArrangeVertical"});
			tool_FormatCenter.Tools.AddToolRange(new string[] {"FormatCenterHorizontal", "FormatCenterVertical"});
			tool_FormatSize.Tools.AddToolRange(new string[] {"FormatSizeHeight", "FormatSizeWidth", "FormatSizeBoth"});
			tool_FormatOrder.Tools.AddToolRange(new string[] {"FormatOrderToFront", "FormatOrderToBack", "FormatOrderOneUp", "FormatOrderOneDown"});
			tool_FormatPalette.Tools.AddToolRange(new string[] {"PaletteLoad", "PaletteSave", "PaletteDefault", "PaletteColorRamp"});
			tool_MapAggregate.Tools.AddToolRange(new string[] {"MapAggregateObjects", "MapAggregateSelectedObjects"});
			tool_MapSectionFit.Tools.AddToolRange(new string[] {"MapSectionFitAll", "MapSectionFitSelected", "MapSectionFitSelectedMapElements"});
			tool_MapShowHideObjects.Tools.AddToolRange(new string[] {"MapShowObjects", "MapHideObjects", "MapShowAllObjects", "MapHideAllObjectsExceptSelected"});
			tool_Shading.Tools.AddToolRange(new string[] {"ShadingABC", "ShadingRegABC", "ShadingCategory", "ShadingChart", "ShadingDelaunay", "ShadingDist2AssLoc", "ShadingDist2Loc", "ShadingDotDensity", "ShadingGrid", "ShadingPictogram", "ShadingPortfolio", "ShadingSymbolPortfolio", "ShadingPrism", "ShadingRadial", "ShadingRegRadial", "ShadingRubini", "ShadingRubiniChar", "ShadingRubiniDist", "ShadingSimple", "ShadingStar", "ShadingStarChar", "ShadingStarDist", "ShadingStream", "ShadingSymbol", "ShadingSymbol3DPortfolio", "ShadingIndividual", "ShadingThematic", "ShadingTransparent"});
			this.Toolbar.Ribbon.Tabs.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonTab[] {ribbonTab_Start, ribbonTab_Insert, ribbonTab_Document, ribbonTab_Map, ribbonTab_Data, ribbonTab_Reports, ribbonTab_View, ribbonTab_District, ribbonTab_Addins, ribbonTab_TableDesignTab, ribbonTab_MyLocation, ribbonTab_MyMaps, ribbonTab_MyPersonal, ribbonTab_MyTerritory});
			ribbonTab_Start.Caption = resources.GetString("ribbonTab_Start.Caption");
			ribbonTab_Start.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Start_StartDataSource, ribbonGroup_Start_StartClipboard, ribbonGroup_Start_StartFormat, ribbonGroup_Start_StartLabels, ribbonGroup_Start_StartBookmarks, ribbonGroup_Start_StartAnalyse, ribbonGroup_Start_StartDefault, ribbonGroup_Start_StartDefaultMore});
			ribbonGroup_Start_StartDataSource.Caption = resources.GetString("ribbonGroup_StartDataSource.Caption");
			ribbonGroup_Start_StartDataSource.Tools.AddToolRange(new string[] {"FileNewDefaultMap", "FileNewLayout", "FileNewLayoutLandscape", "FileNewLayoutPortrait", "FileImport", "FileUpdateImport", "FileReplaceLayer", "FileTransferLayerData"});
			ribbonGroup_Start_StartClipboard.Caption = resources.GetString("ribbonGroup_StartClipboard.Caption");
			ribbonGroup_Start_StartClipboard.Tools.AddToolRange(new string[] {"EditPaste", "EditCut", "EditCopy", "EditPasteFormat", "EditDelete", "EditUndo", "EditRedo"});
			ribbonGroup_Start_StartFormat.Caption = resources.GetString("ribbonGroup_StartFormat.Caption");
			ribbonGroup_Start_StartFormat.Tools.AddToolRange(new string[] {"FastFormatCaptionBoxed", "FastFormatCaptionHalo", "FastFormatFontBigger", "FastFormatFontBold", "FastFormatFontColor", "FastFormatFontFamily", "FastFormatFontItalic", "FastFormatFontSize", "FastFormatFontSmaller", "FastFormatLineColor", "FastFormatParagraphStyle", "FastFormatPen", "FastFormatPenBigger", "FastFormatPenSmaller", "FastFormatPenWidth", "FastFormatSolidBrush", "FastFormatSymbol", "FastFormatSymbolBigger", "FastFormatSymbolSize", "FastFormatSymbolSmaller", "FastFormatPenColor", "FastFormatFontHalo", "FastFormatFontRectangle"});
			ribbonGroup_Start_StartLabels.Caption = resources.GetString("ribbonGroup_StartLabels.Caption");
			ribbonGroup_Start_StartLabels.Tools.AddToolRange(new string[] {"MapCaption"});
			ribbonGroup_Start_StartBookmarks.Caption = resources.GetString("ribbonGroup_StartBookmarks.Caption");
			ribbonGroup_Start_StartBookmarks.Tools.AddToolRange(new string[] {"MapNewBookmark", "MapGotoBookmark", "MapManageBookmarks", "MapBookmarkNext", "MapBookmarkPrevious", "MapBookmarkImport", "MapBookmarkExport"});
			ribbonGroup_Start_StartAnalyse.Caption = resources.GetString("ribbonGroup_StartAnalyse.Caption");
			ribbonGroup_Start_StartAnalyse.Tools.AddToolRange(new string[] {"MapInfos", "Shading"});
			ribbonGroup_Start_StartDefault.Caption = resources.GetString("ribbonGroup_StartDefault.Caption");
			ribbonGroup_Start_StartDefault.Tools.AddToolRange(new string[] {"GoToBox", "GoToSearch", "EditFind"});
			ribbonGroup_Start_StartDefaultMore.Caption = resources.GetString("ribbonGroup_StartDefaultMore.Caption");
			ribbonGroup_Start_StartDefaultMore.Tools.AddToolRange(new string[] {"FormatPaletteColorRamp", "FormatPaletteDefault", "FormatPaletteLoad", "FormatPaletteSave", "HelpConsulting", "HelpContent", "HelpHotline", "HelpIndex", "HelpMaps", "HelpMarketData", "HelpNewFunctions", "HelpRegioGraphOnline", "HelpRegister", "HelpSearch", "HelpSupport", "HelpUpdates", "SelectByDriveDistance", "SelectByDriveTime", "EditUngroup"});
			ribbonTab_Insert.Caption = resources.GetString("ribbonTab_Insert.Caption");
			ribbonTab_Insert.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Insert_InsertInLayer, ribbonGroup_Insert_InsertInLayout});
			ribbonGroup_Insert_InsertInLayer.Caption = resources.GetString("ribbonGroup_InsertInLayer.Caption");
			ribbonGroup_Insert_InsertInLayer.Tools.AddToolRange(new string[] {"InsertLayer", "InsertAddress", "InsertGrid"});
			ribbonGroup_Insert_InsertInLayout.Caption = resources.GetString("ribbonGroup_InsertInLayout.Caption");
			ribbonGroup_Insert_InsertInLayout.Tools.AddToolRange(new string[] {"InsertObjects", "InsertMap", "InsertLegend", "InsertTable", "InsertChart", "InsertTOC", "InsertMapScale", "InsertNorthArrow", "InsertAutoText", "MapInsertObjectLegend"});
			ribbonTab_Document.Caption = resources.GetString("ribbonTab_Document.Caption");
			ribbonTab_Document.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Document_DocumentTable, ribbonGroup_Document_DocumentExport, ribbonGroup_Document_DocumentDocument, ribbonGroup_Document_DocumentEdit});
			ribbonGroup_Document_DocumentTable.Caption = resources.GetString("ribbonGroup_DocumentTable.Caption");
			ribbonGroup_Document_DocumentTable.Tools.AddToolRange(new string[] {"FormatTable"});
			ribbonGroup_Document_DocumentExport.Caption = resources.GetString("ribbonGroup_DocumentExport.Caption");
			ribbonGroup_Document_DocumentExport.Tools.AddToolRange(new string[] {"FileSendMapAsMail", "FileWebApplication", "FileSlideshow", "FilePrintPreview", "FilePrintMultipleLayouts", "FilePrinterSetup"});
			ribbonGroup_Document_DocumentDocument.Caption = resources.GetString("ribbonGroup_DocumentDocument.Caption");
			ribbonGroup_Document_DocumentDocument.Tools.AddToolRange(new string[] {"FileDuplicateLayout", "FilePageSetup", "FileTogglePageFormat", "LayoutNavigationDeletePage", "LayoutNavigationDuplicatePage", "LayoutNavigationDuplicateSection", "LayoutNavigationFirst", "LayoutNavigationInsertPage", "LayoutNavigationLast", "LayoutNavigationMasterPage", "LayoutNavigationNewSection", "LayoutNavigationNext", "LayoutNavigationPage", "LayoutNavigationPrevious"});
			ribbonGroup_Document_DocumentEdit.Caption = resources.GetString("ribbonGroup_DocumentEdit.Caption");
			ribbonGroup_Document_DocumentEdit.Tools.AddToolRange(new string[] {"FormatProperty", "FormatFill", "FormatFillSpread", "FormatLine", "FormatSymbol", "FormatFont", "FormatShadow", "FormatTextAlignment", "FormatAlignment", "FormatArrange", "FormatCenter", "FormatSize", "FormatOrder", "FormatPalette", "EditGroup", "EditSelectAll", "EditSelectReverse", "EditSelectReset", "EditSelectedToTop", "EditSelectUpToFirst", "EditSelectDownToLast", "ToggleSnapOnElement", "ToggleSnapOnGrid", "SnapToElements", "SnapToGrid"});
			ribbonTab_Map.Caption = resources.GetString("ribbonTab_Map.Caption");
			ribbonTab_Map.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Map_MapFilter, ribbonGroup_Map_MapLabels, ribbonGroup_Map_MapTools, ribbonGroup_Map_MapLayerObjects, ribbonGroup_Map_MapView});
			ribbonGroup_Map_MapFilter.Caption = resources.GetString("ribbonGroup_MapFilter.Caption");
			ribbonGroup_Map_MapFilter.Tools.AddToolRange(new string[] {"MapFilterEdit", "MapFilterOnOff", "MapFilterRemove", "FilterOnOff", "MapShowHideObjects", "MapShowQuickInfo"});
			ribbonGroup_Map_MapLabels.Caption = resources.GetString("ribbonGroup_MapLabels.Caption");
			ribbonGroup_Map_MapTools.Caption = resources.GetString("ribbonGroup_MapTools.Caption");
			ribbonGroup_Map_MapTools.Tools.AddToolRange(new string[] {"MapProjection", "MapGrid", "MapLayoutGenerator", "MapCopyArea", "MapPasteArea", "MapCopyRegion", "MapPasteRegion", "MapCutLayers", "MapPasteLayerFromClipboard", "MapOptimizeLayerOrder", "MapLoadLayerDefaultSettings", "MapSaveLayerDefaultSettings", "MapRemoveDuplicatePoints", "MapCreateCircles", "MapManageSections", "MapRearrangeObjects", "MapToggleQuickInfo"});
			ribbonGroup_Map_MapLayerObjects.Caption = resources.GetString("ribbonGroup_MapLayerObjects.Caption");
			ribbonGroup_Map_MapLayerObjects.Tools.AddToolRange(new string[] {"MapAggregate", "MapAddToOwner", "MapRemoveFromOwner", "EditSelect"});
			ribbonGroup_Map_MapView.Caption = resources.GetString("ribbonGroup_MapView.Caption");
			ribbonGroup_Map_MapView.Tools.AddToolRange(new string[] {"MapSectionFit", "MapBackgroundScale", "MapPerspective", "ViewZoom", "MapSectionZoomBack", "MapSectionZoom", "MapSectionPan"});
			ribbonTab_Data.Caption = resources.GetString("ribbonTab_Data.Caption");
			ribbonTab_Data.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Data_DataStart, ribbonGroup_Data_DataSort, ribbonGroup_Data_DataSelection, ribbonGroup_Data_DataCalculate, ribbonGroup_Data_DataDisplay});
			ribbonGroup_Data_DataStart.Caption = resources.GetString("ribbonGroup_DataStart.Caption");
			ribbonGroup_Data_DataStart.Tools.AddToolRange(new string[] {"DataTableDesign", "TableStructure", "TableNewColumn", "TableColumnProperties", "TableShowHideColumns", "TableDataBrowser", "TableConfigureGroups", "CalculationsLinkColumn", "CalculationLayerTable"});
			ribbonGroup_Data_DataSort.Caption = resources.GetString("ribbonGroup_DataSort.Caption");
			ribbonGroup_Data_DataSort.Tools.AddToolRange(new string[] {"DataSortAsc", "DataSortDel", "DataSortDesc", "DataSortMulti", "TableSort"});
			ribbonGroup_Data_DataSelection.Caption = resources.GetString("ribbonGroup_DataSelection.Caption");
			ribbonGroup_Data_DataCalculate.Caption = resources.GetString("ribbonGroup_DataCalculate.Caption");
			ribbonGroup_Data_DataCalculate.Tools.AddToolRange(new string[] {"CalculateCircles", "CalculateHuff", "CalculateIndex", "CalculateIsochroneAreas", "CalculateLocalPotential", "CalculateLocationAllocation", "CalculateRoutedDistance", "CalculateScore", "CalculateTableValues", "CalculateVoronoi", "CalculateZones", "CalculationIsochrones", "CalculateRoutedDistances"});
			ribbonGroup_Data_DataDisplay.Caption = resources.GetString("ribbonGroup_DataDisplay.Caption");
			ribbonGroup_Data_DataDisplay.Tools.AddToolRange(new string[] {"ViewNumericLayerValues"});
			ribbonTab_Reports.Caption = resources.GetString("ribbonTab_Reports.Caption");
			ribbonTab_Reports.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Reports_ReportsLocationPlanning, ribbonGroup_Reports_ReportsTools, ribbonGroup_Reports_ReportsWebApp});
			ribbonGroup_Reports_ReportsLocationPlanning.Caption = resources.GetString("ribbonGroup_ReportsLocationPlanning.Caption");
			ribbonGroup_Reports_ReportsLocationPlanning.Tools.AddToolRange(new string[] {"ReportGrowthOptions", "ReportLocationRanking", "ReportCompositionList"});
			ribbonGroup_Reports_ReportsTools.Caption = resources.GetString("ribbonGroup_ReportsTools.Caption");
			ribbonGroup_Reports_ReportsWebApp.Caption = resources.GetString("ribbonGroup_ReportsWebApp.Caption");
			ribbonTab_View.Caption = resources.GetString("ribbonTab_View.Caption");
			ribbonTab_View.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_View_ViewInterface, ribbonGroup_View_ViewWorkspace, ribbonGroup_View_ViewWindow});
			ribbonGroup_View_ViewInterface.Caption = resources.GetString("ribbonGroup_ViewInterface.Caption");
			ribbonGroup_View_ViewInterface.Tools.AddToolRange(new string[] {"ViewLayout", "ViewFullScreen", "ViewMappingOnly"});
			ribbonGroup_View_ViewWorkspace.Caption = resources.GetString("ribbonGroup_ViewWorkspace.Caption");
			ribbonGroup_View_ViewWorkspace.Tools.AddToolRange(new string[] {"View", "ViewSetDefault", "ViewRefresh", "ViewFormatAndAnalysis"});
			ribbonGroup_View_ViewWindow.Caption = resources.GetString("ribbonGroup_ViewWindow.Caption");
			ribbonGroup_View_ViewWindow.Tools.AddToolRange(new string[] {"WindowActiveWindows", "WindowCloseAll"});
			ribbonTab_District.Caption = resources.GetString("ribbonTab_District.Caption");
			ribbonTab_District.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_District_DistrictAggregate, ribbonGroup_District_DistrictReports});
			ribbonGroup_District_DistrictAggregate.Caption = resources.GetString("ribbonGroup_DistrictAggregate.Caption");
			ribbonGroup_District_DistrictReports.Caption = resources.GetString("ribbonGroup_DistrictReports.Caption");
			ribbonGroup_District_DistrictReports.Tools.AddToolRange(new string[] {"ReportDistrict", "ReportLayerStatistics"});
			ribbonTab_Addins.Caption = resources.GetString("ribbonTab_Addins.Caption");
			ribbonTab_Addins.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_Addins_AddinLegacy});
			ribbonGroup_Addins_AddinLegacy.Caption = resources.GetString("ribbonGroup_AddinLegacy.Caption");
			ribbonGroup_Addins_AddinLegacy.Tools.AddToolRange(new string[] {"ExtrasAddIns"});
			ribbonTab_TableDesignTab.Caption = resources.GetString("ribbonTab_TableDesignTab.Caption");
			ribbonTab_TableDesignTab.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_TableDesignTab_TableDesignExecute, ribbonGroup_TableDesignTab_TableDesignTools});
			ribbonGroup_TableDesignTab_TableDesignExecute.Caption = resources.GetString("ribbonGroup_TableDesignExecute.Caption");
			ribbonGroup_TableDesignTab_TableDesignExecute.Tools.AddToolRange(new string[] {"TableDesignPendingLinks", "TableDesignAddColumn", "TableDesignAddLayer", "TableDesignAddPendingLinks", "TableDesignRemoveColumn"});
			ribbonGroup_TableDesignTab_TableDesignTools.Caption = resources.GetString("ribbonGroup_TableDesignTools.Caption");
			ribbonTab_MyLocation.Caption = resources.GetString("ribbonTab_MyLocation.Caption");
			ribbonTab_MyLocation.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_MyLocation_rgSwitch, ribbonGroup_MyLocation_MyLocationGroupDataDisplay, ribbonGroup_MyLocation_MyLocationGroupDataSource, ribbonGroup_MyLocation_MyLocationGroupLayerObjects, ribbonGroup_MyLocation_MyLocationGroupLocationStrategy, ribbonGroup_MyLocation_MyLocationGroupMap, ribbonGroup_MyLocation_MyLocationGroupOutput});
			ribbonGroup_MyLocation_rgSwitch.Caption = resources.GetString("ribbonGroup_rgSwitch.Caption");
			ribbonGroup_MyLocation_rgSwitch.Tools.AddToolRange(new string[] {"SwitchMenu"});
			ribbonGroup_MyLocation_MyLocationGroupDataDisplay.Caption = resources.GetString("ribbonGroup_MyLocationGroupDataDisplay.Caption");
			ribbonGroup_MyLocation_MyLocationGroupDataSource.Caption = resources.GetString("ribbonGroup_MyLocationGroupDataSource.Caption");
			ribbonGroup_MyLocation_MyLocationGroupLayerObjects.Caption = resources.GetString("ribbonGroup_MyLocationGroupLayerObjects.Caption");
			ribbonGroup_MyLocation_MyLocationGroupLocationStrategy.Caption = resources.GetString("ribbonGroup_MyLocationGroupLocationStrategy.Caption");
			ribbonGroup_MyLocation_MyLocationGroupMap.Caption = resources.GetString("ribbonGroup_MyLocationGroupMap.Caption");
			ribbonGroup_MyLocation_MyLocationGroupOutput.Caption = resources.GetString("ribbonGroup_MyLocationGroupOutput.Caption");
			ribbonTab_MyMaps.Caption = resources.GetString("ribbonTab_MyMaps.Caption");
			ribbonTab_MyMaps.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_MyMaps_rgSwitch, ribbonGroup_MyMaps_MyMapGroupDataSource, ribbonGroup_MyMaps_MyMapGroupDocument, ribbonGroup_MyMaps_MyMapGroupExport, ribbonGroup_MyMaps_MyMapGroupFilter, ribbonGroup_MyMaps_MyMapGroupMap, ribbonGroup_MyMaps_MyMapGroupAnalysis});
			ribbonGroup_MyMaps_rgSwitch.Caption = resources.GetString("ribbonGroup_rgSwitch.Caption");
			ribbonGroup_MyMaps_rgSwitch.Tools.AddToolRange(new string[] {"SwitchMenu"});
			ribbonGroup_MyMaps_MyMapGroupDataSource.Caption = resources.GetString("ribbonGroup_MyMapGroupDataSource.Caption");
			ribbonGroup_MyMaps_MyMapGroupDocument.Caption = resources.GetString("ribbonGroup_MyMapGroupDocument.Caption");
			ribbonGroup_MyMaps_MyMapGroupExport.Caption = resources.GetString("ribbonGroup_MyMapGroupExport.Caption");
			ribbonGroup_MyMaps_MyMapGroupFilter.Caption = resources.GetString("ribbonGroup_MyMapGroupFilter.Caption");
			ribbonGroup_MyMaps_MyMapGroupMap.Caption = resources.GetString("ribbonGroup_MyMapGroupMap.Caption");
			ribbonGroup_MyMaps_MyMapGroupAnalysis.Caption = resources.GetString("ribbonGroup_MyMapGroupAnalysis.Caption");
			ribbonTab_MyPersonal.Caption = resources.GetString("ribbonTab_MyPersonal.Caption");
			ribbonTab_MyPersonal.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_MyPersonal_rgSwitch, ribbonGroup_MyPersonal_MyPersonalGroupDataSource, ribbonGroup_MyPersonal_MyPersonalGroupMap, ribbonGroup_MyPersonal_MyPersonalGroupMyOwnTools, ribbonGroup_MyPersonal_MyPersonalGroupOutput});
			ribbonGroup_MyPersonal_rgSwitch.Caption = resources.GetString("ribbonGroup_rgSwitch.Caption");
			ribbonGroup_MyPersonal_rgSwitch.Tools.AddToolRange(new string[] {"SwitchMenu"});
			ribbonGroup_MyPersonal_MyPersonalGroupDataSource.Caption = resources.GetString("ribbonGroup_MyPersonalGroupDataSource.Caption");
			ribbonGroup_MyPersonal_MyPersonalGroupMap.Caption = resources.GetString("ribbonGroup_MyPersonalGroupMap.Caption");
			ribbonGroup_MyPersonal_MyPersonalGroupMyOwnTools.Caption = resources.GetString("ribbonGroup_MyPersonalGroupMyOwnTools.Caption");
			ribbonGroup_MyPersonal_MyPersonalGroupOutput.Caption = resources.GetString("ribbonGroup_MyPersonalGroupOutput.Caption");
			ribbonTab_MyTerritory.Caption = resources.GetString("ribbonTab_MyTerritory.Caption");
			ribbonTab_MyTerritory.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {ribbonGroup_MyTerritory_rgSwitch, ribbonGroup_MyTerritory_MyTerritoryGroupAggregation, ribbonGroup_MyTerritory_MyTerritoryGroupDataSource, ribbonGroup_MyTerritory_MyTerritoryGroupLayerObjects, ribbonGroup_MyTerritory_MyTerritoryGroupOutput, ribbonGroup_MyTerritory_MyTerritoryGroupPlanning, ribbonGroup_MyTerritory_MyTerritoryGroupTerritoryStructure, ribbonGroup_MyTerritory_MyTerritoryGroupTools, ribbonGroup_MyTerritory_MyTerritoryGroupMap});
			ribbonGroup_MyTerritory_rgSwitch.Caption = resources.GetString("ribbonGroup_rgSwitch.Caption");
			ribbonGroup_MyTerritory_rgSwitch.Tools.AddToolRange(new string[] {"SwitchMenu"});
			ribbonGroup_MyTerritory_MyTerritoryGroupAggregation.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupAggregation.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupDataSource.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupDataSource.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupLayerObjects.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupLayerObjects.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupOutput.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupOutput.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupPlanning.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupPlanning.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupTerritoryStructure.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupTerritoryStructure.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupTools.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupTools.Caption");
			ribbonGroup_MyTerritory_MyTerritoryGroupMap.Caption = resources.GetString("ribbonGroup_MyTerritoryGroupMap.Caption");
			contextualTabGroup_ctgLocation.Caption = resources.GetString("contextualTabGroup_ctgLocation.Caption");
			contextualTabGroup_ctgLocation.Tabs.Add(ribbonTab_MyLocation);
			ribbonTab_MyLocation.ContextualTabGroup = contextualTabGroup_ctgLocation;
			contextualTabGroup_ctgMap.Caption = resources.GetString("contextualTabGroup_ctgMap.Caption");
			contextualTabGroup_ctgMap.Tabs.Add(ribbonTab_MyMaps);
			ribbonTab_MyMaps.ContextualTabGroup = contextualTabGroup_ctgMap;
			contextualTabGroup_ctgMy.Caption = resources.GetString("contextualTabGroup_ctgMy.Caption");
			contextualTabGroup_ctgMy.Tabs.Add(ribbonTab_MyPersonal);
			ribbonTab_MyPersonal.ContextualTabGroup = contextualTabGroup_ctgMy;
			contextualTabGroup_ctgTerritory.Caption = resources.GetString("contextualTabGroup_ctgTerritory.Caption");
			contextualTabGroup_ctgTerritory.Tabs.Add(ribbonTab_MyTerritory);
			ribbonTab_MyTerritory.ContextualTabGroup = contextualTabGroup_ctgTerritory;
			contextualTabGroup_DesignContextualTabGroup.Caption = resources.GetString("contextualTabGroup_DesignContextualTabGroup.Caption");
			contextualTabGroup_DesignContextualTabGroup.Tabs.Add(ribbonTab_TableDesignTab);
			ribbonTab_TableDesignTab.ContextualTabGroup = contextualTabGroup_DesignContextualTabGroup;
			this.Toolbar.Ribbon.ContextualTabGroups.AddRange(new Infragistics.Win.UltraWinToolbars.ContextualTabGroup[] {contextualTabGroup_ctgLocation, contextualTabGroup_ctgMap, contextualTabGroup_ctgMy, contextualTabGroup_ctgTerritory, contextualTabGroup_DesignContextualTabGroup});
			this.Toolbar.Ribbon.ApplicationMenu2010.Caption = resources.GetString("File.Caption");
			this.Toolbar.Ribbon.ApplicationMenu2010.NavigationMenu.Tools.AddToolRange(new string[] {"FileNewProject", "FileOpenProject", "FileRecentProjects", "FileSave", "FileSaveAs", "FileSaveAll", "FileCloseProject", "FileImport", "FileExport", "FilePrint", "FileProjectProperties", "FileReorg", "ExtrasOptions", "ExtrasReportConfig", "HelpAbout", "FileExit"});
			this.Toolbar.Ribbon.QuickAccessToolbar.Tools.AddToolRange(new string[] {"FileSave", "EditUndo", "EditRedo"});
			this.Toolbar.Ribbon.Visible = true;
			// 
			// _frmMain_Toolbars_Dock_Area_Left
			// 
			this._frmMain_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmMain_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
			this._frmMain_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._frmMain_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmMain_Toolbars_Dock_Area_Left.Name = "_frmMain_Toolbars_Dock_Area_Left";
			this._frmMain_Toolbars_Dock_Area_Left.ToolbarsManager = this.Toolbar;
			// 
			// _frmMain_Toolbars_Dock_Area_Right
			// 
			this._frmMain_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmMain_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
			this._frmMain_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._frmMain_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmMain_Toolbars_Dock_Area_Right.Name = "_frmMain_Toolbars_Dock_Area_Right";
			this._frmMain_Toolbars_Dock_Area_Right.ToolbarsManager = this.Toolbar;
			// 
			// _frmMain_Toolbars_Dock_Area_Top
			// 
			this._frmMain_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmMain_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
			this._frmMain_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			this._frmMain_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmMain_Toolbars_Dock_Area_Top.Name = "_frmMain_Toolbars_Dock_Area_Top";
			this._frmMain_Toolbars_Dock_Area_Top.ToolbarsManager = this.Toolbar;
			// 
			// _frmMain_Toolbars_Dock_Area_Bottom
			// 
			this._frmMain_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._frmMain_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
			this._frmMain_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._frmMain_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
			this._frmMain_Toolbars_Dock_Area_Bottom.Name = "_frmMain_Toolbars_Dock_Area_Bottom";
			this._frmMain_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.Toolbar;
			// 
			// ultraDockManager1
			// 
			this.ultraDockManager1.HostControl = this;
			this.ultraDockManager1.ShowCloseButton = true;
			this.ultraDockManager1.ShowPinButton = true;
			this.ultraDockManager1.WindowStyle = Infragistics.Win.UltraWinDock.WindowStyle.Office2010;
			this._frmMainUnpinnedTabAreaLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this._frmMainUnpinnedTabAreaLeft.Name = "_frmMainUnpinnedTabAreaLeft";
			this._frmMainUnpinnedTabAreaLeft.Owner = this.ultraDockManager1;
			this._frmMainUnpinnedTabAreaRight.Dock = System.Windows.Forms.DockStyle.Right;
			this._frmMainUnpinnedTabAreaRight.Name = "_frmMainUnpinnedTabAreaRight";
			this._frmMainUnpinnedTabAreaRight.Owner = this.ultraDockManager1;
			this._frmMainUnpinnedTabAreaTop.Dock = System.Windows.Forms.DockStyle.Top;
			this._frmMainUnpinnedTabAreaTop.Name = "_frmMainUnpinnedTabAreaTop";
			this._frmMainUnpinnedTabAreaTop.Owner = this.ultraDockManager1;
			this._frmMainUnpinnedTabAreaBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._frmMainUnpinnedTabAreaBottom.Name = "_frmMainUnpinnedTabAreaBottom";
			this._frmMainUnpinnedTabAreaBottom.Owner = this.ultraDockManager1;
			this._frmMainAutoHideControl.Name = "_frmMainAutoHideControl";
			this._frmMainAutoHideControl.Owner = this.ultraDockManager1;
			// 
			// ultraStatusBar1
			// 
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(120, 16);
			this.mapScaleComboBox1.Name = "mapScaleComboBox1";
			this.mapScaleComboBox1.Size = new System.Drawing.Size(110, 21);
			this.statusbarNavigation1.Name = "statusbarNavigation1";
			ultraStatusPanel_Status.SizingMode = Infragistics.Win.UltraWinStatusBar.PanelSizingMode.Spring;
			ultraStatusPanel_Progress.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.ControlContainer;
			ultraStatusPanel_Progress.Control = this.progressBar1;
			ultraStatusPanel_Progress.Width = 124;
			ultraStatusPanel_Cancel.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.Button;
			ultraStatusPanel_Cancel.Text = resources.GetString("ultraStatusPanel_Cancel.Text");
			ultraStatusPanel_Cancel.Visible = false;
			ultraStatusPanel_MousePosition.Width = 150;
			ultraStatusPanel_Extent.Width = 150;
			ultraStatusPanel_MapScale.Control = this.mapScaleComboBox1;
			ultraStatusPanel_MapScale.Width = 114;
			ultraStatusPanel_TrackInfo.Width = 150;
			ultraStatusPanel_Navigation.Style = Infragistics.Win.UltraWinStatusBar.PanelStyle.ControlContainer;
			ultraStatusPanel_Navigation.Control = this.statusbarNavigation1;
			this.ultraStatusBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ultraStatusBar1.Name = "ultraStatusBar1";
			this.ultraStatusBar1.Panels.AddRange(new Infragistics.Win.UltraWinStatusBar.UltraStatusPanel[] {ultraStatusPanel_Status, ultraStatusPanel_Progress, ultraStatusPanel_Cancel, ultraStatusPanel_MousePosition, ultraStatusPanel_Extent, ultraStatusPanel_MapScale, ultraStatusPanel_TrackInfo, ultraStatusPanel_Navigation});
			this.ultraStatusBar1.Size = new System.Drawing.Size(1016, 23);
			// 
			// OpenDocumentsTabControl
			// 
			this.OpenDocumentsTabControl.Controls.Add(this.ultraTabSharedControlsPage1);
			this.OpenDocumentsTabControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.OpenDocumentsTabControl.Name = "OpenDocumentsTabControl";
			this.OpenDocumentsTabControl.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.OpenDocumentsTabControl.Size = new System.Drawing.Size(1016, 24);
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			this.ultraTabSharedControlsPage1.Size = new System.Drawing.Size(1016, 0);
			// 
			// ultraToolTipManager1
			// 
			this.ultraToolTipManager1.ContainingControl = this;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1016, 734);
			this.Controls.Add(this._frmMainAutoHideControl);
			this.Controls.Add(this.OpenDocumentsTabControl);
			this.Controls.Add(this._frmMainUnpinnedTabAreaLeft);
			this.Controls.Add(this._frmMainUnpinnedTabAreaRight);
			this.Controls.Add(this._frmMainUnpinnedTabAreaTop);
			this.Controls.Add(this._frmMainUnpinnedTabAreaBottom);
			this.Controls.Add(this.ultraStatusBar1);
			this.Controls.Add(this._frmMain_Toolbars_Dock_Area_Left);
			this.Controls.Add(this._frmMain_Toolbars_Dock_Area_Right);
			this.Controls.Add(this._frmMain_Toolbars_Dock_Area_Bottom);
			this.Controls.Add(this._frmMain_Toolbars_Dock_Area_Top);
			this.IsMdiContainer = true;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = resources.GetString("$this.Text");
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			((System.ComponentModel.ISupportInitialize)(this.Toolbar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.OpenDocumentsTabControl)).EndInit();
			this.OpenDocumentsTabControl.ResumeLayout(false);
			this.ultraStatusBar1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
