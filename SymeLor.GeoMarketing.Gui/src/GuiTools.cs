#region "SymeLor Usings"
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SymeLor.GeoMarketing.Api;
using FarPoint.Win.Spread;
using SymeLor.GeoMarketing.Shared;
using System.Windows.Forms;
using SymeLor.GeoMarketing.RegioControls;
using SymeLor.GeoMarketing.Gui.Properties;
using System.Collections.ObjectModel;
#endregion
namespace SymeLor.GeoMarketing.Gui
{
    using GeoLengthUnit = SymeLor.GeoMarketing.Api.GeoLengthUnit;
    using LayerType = SymeLor.GeoMarketing.Api.LayerType;
    using Column = SymeLor.GeoMarketing.Api.Column;
    public class GuiTools
    {
        #region SetDropDownWidth
        /// <summary>
        /// Adapt the drop down width to the width of its items but limit to "max" pixels.
        /// </summary>
        /// <param name="cb">The combobox</param>
        /// <param name="max">Maximum</param>
        public static void SetDropDownWidth(System.Windows.Forms.ComboBox cb, int max)
        {
            int maxWidth = 0;
            int temp = 0;
            foreach (object item in cb.Items)
            {
                // Widths are measured with the combobox font through TextRenderer, the same
                // renderer the control uses to draw its text. Each item's ToString() text is what
                // gets measured.
                temp = TextRenderer.MeasureText(item.ToString(), cb.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            // The dropdown is never narrower than the combobox itself. The 5 extra pixels are
            // added before the cap is applied, so "max" is a hard upper limit: items measuring 120
            // px in a 100 px box give 125, and items measuring 500 px give 400 with the default
            // cap.
            maxWidth = Math.Max(cb.Width, maxWidth);
            cb.DropDownWidth = Math.Min(max, maxWidth + 5);
        }

        /// <summary>
        /// Adapt the drop down width to the width of its items but limit to "max" pixels.
        /// </summary>
        /// <param name="cb">The combobox</param>
        public static void SetDropDownWidth(System.Windows.Forms.ComboBox cb)
        {
            // The default cap on the dropdown width is 400 pixels.
            SetDropDownWidth(cb, 400);
        }
        #endregion

        /// <summary>
        /// Finds the handler that should handle copy/cut/paste operations if the user
        /// presses CTRL+C/X/V.
        /// </summary>
        /// <returns></returns>
        public static IClipboardHandler GetFocusedClipboardHandler()
        {
            // This walks from the focused control up through its parents and returns the nearest
            // one that implements IClipboardHandler. It returns null when nothing in the chain
            // does, or when no control has focus.
            for (Control ctrl = Tools.GetFocusedControl(); ctrl != null; ctrl = ctrl.Parent)
            {
                if (ctrl is IClipboardHandler)
                {
                    return ctrl as IClipboardHandler;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a white transparent bitmap out of the original.
        /// </summary>
        /// <param name="original"></param>
        /// <returns></returns>
        public static Bitmap CreateWhiteBitmap(Bitmap original)
        {
            // The copy keeps the original size and pixel format. Graphics.FromImage throws for
            // indexed pixel formats, so an indexed original cannot be converted here.
            Bitmap modifiedBitmap = new Bitmap(original.Width, original.Height, original.PixelFormat);
            using (Graphics g = Graphics.FromImage(modifiedBitmap))
            {
                // In this matrix the last row adds 1 to each of R, G and B, and the results are
                // clamped. Every pixel becomes white while its alpha is kept, so only the shape of
                // the image stays visible.
                ColorMatrix colorMatrix = new ColorMatrix(new float[][]
                   {
                      new float[] {1,   0,   0,   0, 0},
                      new float[] {0,   1,   0,   0, 0},
                      new float[] {0,   0,   1,   0, 0},
                      new float[] {0,   0,   0,   1, 0},
                      new float[] {1,   1,   1,   0, 1}
                   });
                // The ImageAttributes object is disposed once the image is drawn.
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    attributes.SetColorMatrix(colorMatrix);
                    g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
                }
            }
            return modifiedBitmap;

        }

        /// <summary>
        /// The purpose of this function is that the user can asynchronesly change
        ///  some obsessity settings that were valid during last checks but are now changed.
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="objectIndex"></param>
        /// <param name="columnIndex"></param>
        /// <param name="newOwnerName"></param>
        /// <param name="showMessage"></param>
        /// <returns></returns>
        public static bool CheckIfValueChangeIsAllowed(Layer layer, int objectIndex, int columnIndex,
           object newOwnerName, bool showMessage)
        {
            // The lock state is checked again at the moment of the edit, because it may have
            // changed since the cell was first offered for editing.
            if (!layer.IsValueChangeAllowed(objectIndex, columnIndex))
            {
                // Check if edit is still allowed because the user
                // could have "unlocked" the layer in the mean time
                if (showMessage)
                {
                    GuiMessages.ShowMessage(GuiStrings.Msg_ValueChangeNotAllowed_ObjectIsLocked);
                }
                return false;
            }

            // The owner check only applies when the new value is a string. A value of any other
            // type skips it and is allowed, provided the lock check above passed.
            if (newOwnerName is string && layer.IsNewOwnerValueLocked(layer.Columns[columnIndex], (string)newOwnerName))
            {
                // Check that there is no change because the user could have changed
                // owner visibility in the mean time
                if (showMessage)
                {
                    GuiMessages.ShowMessage(GuiStrings.Msg_ValueChangeNotAllowed_ObjectIsLocked);
                }
                return false;
            }

            return true;
        }

        #region FindValueStr
        /// <summary>
        /// Searches through the values and returns the index of
        /// the value that corresponds to "value".
        /// </summary>
        /// <param name="value"></param>
        /// <param name="allValues"></param>
        /// <returns></returns>
        public static int FindValueStr(object value, object[] allValues)
        {
            for (int i = 0; i < allValues.Length; i++)
            {
                // Values are matched by their ToString() text using culture-sensitive CompareTo,
                // so two values with the same text but different types still match. A null value,
                // or a null entry before the match, throws.
                if (value.ToString().CompareTo(allValues[i].ToString()) == 0)
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion FindValueStr

        #region AskUserForFolder
        /// <summary>
        /// Opens a folder browser dialog and the returns the new path or "null" if task was cancelled.
        /// </summary>
        /// <param name="initialDirectory"></param>
        /// <param name="caption"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static string AskUserForFolder(string initialDirectory, string caption, Control owner)
        {
            FolderSelectDialog dlg = new FolderSelectDialog();
            dlg.Title = caption;
            dlg.InitialDirectory = initialDirectory;

            // The dialog is shown modally over the owner's window handle. A null owner throws
            // before the dialog opens.
            if (dlg.ShowDialog(owner.Handle))
                return dlg.FileName;

            return null;
        }
        #endregion AskUserForFolder

        #region CanDragDropImportAny

        /// <summary>
        /// materials that has any importable fileformat
        /// </summary>
        /// <param name="files"></param>
        /// <param name="path">the path of the actual file , with wich will can the drag and drop impoer follow on </param>
        /// <returns></returns>
        internal static bool CanDragDropImportAny(ArrayList files, out string path)
        {
            // Files are tried in list order, and only the first existing file with a supported
            // extension is returned through "path". Entries that are not strings, and files that
            // do not exist, are skipped.
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i] is string)
                {
                    path = (string)files[i];

                    if (File.Exists(path))
                    {
                        // The extension is upper-cased with the invariant culture, so the
                        // comparison does not depend on the user's locale. For example, ".Csv" and
                        // ".CSV" are both accepted.
                        if (Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".IMP" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".XLS" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".XLSX" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".XLSB" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".XLSM" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".MDB" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".ACCDB" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".TXT" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".CSV" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".TAB" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".DBF" ||
                            Path.GetExtension(path).ToUpper(CultureInfo.InvariantCulture) == ".ASC" 
                        )
                        {
                            return true;
                        }
                    }
                }
            }
            // "path" is always null when false is returned, because an out parameter must be
            // assigned on every exit.
            path = null;
            return false;
        }

        #endregion

        #region GetPresentationClassCount

        /// <summary>
        /// Returns the number of presentation classes for the given number of objects.
        /// </summary>
        /// <param name="objectCount"></param>
        /// <returns></returns>
        internal static int GetPresentationClassCount(int objectCount)
        {
            // square root of the object count was found to be the best solution
            if (objectCount < 43)
            {
                return Math.Max(1, (int)Math.Sqrt(objectCount));
            }

            // if there are more than 43 rsegions no improvment was attanable
            return 8;
        }
        #endregion

        #region Table elements - Get Statistics

        #region GetTableElementStatisticStrings

        /// <summary>
        /// This function returns all statistics which are applied to a table element column
        /// </summary>
        /// <returns>The strings of all table element statistic functions.</returns>
        public static string[] GetTableElementStatisticStrings()
        {
            // The order of these strings is Average, Sum, Maximum, Minimum. Callers that pick a
            // statistic by index depend on this order.
            string[] statStrings = new string[]{
				GuiManager.StringTable.Get("frmStatisticsAverage"),
				GuiManager.StringTable.Get("frmStatisticsSum"),
				GuiManager.StringTable.Get("frmStatisticsMaximum"),
				GuiManager.StringTable.Get("frmStatisticsMinimum")
								  };
            return statStrings;
        }

        #endregion GetTableElementStatisticStrings

        #endregion Table statistics

        #region ContinueDeletingLayerObjects

        /// <summary>
        /// This function displays a question for deleting layer objects and returns the answer of the user.
        /// </summary>
        /// <returns> If true then continue deleting else cancel deleting.</returns>
        internal static bool ContinueDeletingLayerObjects()
        {
			// When the warning setting is off, deletion goes ahead without asking the user.
			if(!GuiManager.RegioApplication.Settings.ShowWarningBeforeDeleteLayerObjects)
			{
				return true;
			}

        	if(MessageBox.Show(GuiManager.StringTable.Get("Msg_PreDeleteLayerObjects"), GuiManager.StringTable.Get("MsgTitle_Warning"),
				MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				return true;
			}

            return false;
        }

        #endregion ContinueDeletingLayerObjects

        #region GetValidFilename

        internal static string GetValidFilename(string s)
        {
            // Each character that is not allowed in a file name is replaced with '_', so the
            // result has the same length as the input. An empty input stays empty.
            char[] invalidChars = Path.GetInvalidFileNameChars();


            foreach (char ch in invalidChars)
                s = s.Replace(ch, '_');

            return s;
        }

        #endregion

        #region FindValue

        /// <summary>
        /// Searches through the string values and returns the index of
        /// the value that corresponds to "str".
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strings"></param>
        /// <returns></returns>
        internal static int FindValue(string str, string[] strings)
        {
            // A null array counts as "not found". Null entries inside the array, however, throw
            // when they are reached.
            if (strings == null)
            {
                return -1;
            }
            for (int i = 0; i < strings.Length; i++)
            {
                // Matching uses exact, case-sensitive Equals, and the first match wins when
                // entries are duplicated.
                if (strings[i].Equals(str))
                {
                    return i;
                }
            }

            return -1;
        }
        #endregion FindValue

        #region UnitStrings

        /// <summary>
        /// This function returns the shortcut of the units.
        /// </summary>
        /// <param name="units"></param>
        /// <returns>The shortcut of the units e.g. km, m, mi, yd, ft, mdist.</returns>
        public static string GetDistanceUnitString(GeoLengthUnit units)
        {
            switch (units)
            {
                case GeoLengthUnit.Kilometer:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Kilometer");
                case GeoLengthUnit.Meter:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Meter");
                case GeoLengthUnit.Mile:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Miles");
                case GeoLengthUnit.Yard:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Yards");
                case GeoLengthUnit.Foot:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Feet");
                default:
                    // Units that are not listed here give an empty string.
                    return "";
            }
        }


        /// <summary>
        /// This function returns the longname of the units.
        /// </summary>
        /// <param name="units"></param>
        /// <returns>The longname of the units.</returns>
        public static string GetLongDistanceUnitString(GeoLengthUnit units)
        {
            switch (units)
            {
                case GeoLengthUnit.Kilometer:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Kilometer_Long");
                case GeoLengthUnit.Meter:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Meter_Long");
                case GeoLengthUnit.Mile:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Miles_Long");
                case GeoLengthUnit.Yard:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Yards_Long");
                case GeoLengthUnit.Foot:
                    return GuiManager.StringTable.Get("str_DistanceUnits_Feet_Long");
                default:
                    return "";
            }

        }

        /// <summary>
        /// Gives the shortcut for: "Minute(s)" as used by "Rubini" or "Star" analysis
        /// </summary>
        /// <returns>The shortcut.</returns>
        public static string GetMinutesUnitString()
        {
            return GuiManager.StringTable.Get("str_Minutes_short");
        }

        #endregion UnitStrings

        #region CreatePresentationString

        /// <summary>
        /// This function returns the explicit presentation string of the layer.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <returns>The string of the presentation type e.g. "Individual", "Simple", "Categories",...</returns>
        public static string GetPresentationString(LayerPresentationType presentationType)
        {
            return GetPresentationString(presentationType, false);
        }

		/// <summary>
		/// This function returns the explicit presentation string of the layer.
		/// </summary>
		/// <param name="presentationType"></param>
		/// <param name="transparent"></param>
		/// <returns>The string of the presentation type e.g. "Individual", "Simple", "Categories",...</returns>
		public static string GetPresentationString(LayerPresentationType presentationType, bool transparent)
		{
			switch (presentationType)
			{
				case LayerPresentationType.Individual:
					// The transparent flag matters only for Individual presentations. Every other
					// type ignores it.
					if (transparent)
					{
						return GuiStrings.PresentationText_Transparent;
					}
					return GuiStrings.PresentationText_Individual;
				case LayerPresentationType.Simple:
					return GuiStrings.PresentationText_Simple;
				case LayerPresentationType.Characteristics:
                    return GuiStrings.PresentationText_Categories;
                case LayerPresentationType.Pictogram:
                    return GuiStrings.PresentationText_Pictogram;
                case LayerPresentationType.Symbol:
                    return GuiStrings.PresentationText_Symbol;
				case LayerPresentationType.Portfolio:
					return GuiStrings.PresentationText_Portfolio;
				case LayerPresentationType.SymbolPortfolio:
					return GuiStrings.PresentationText_SymbolPortfolio;
                case LayerPresentationType.Symbol3DPortfolio:
					return GuiStrings.PresentationText_Symbol3DPortfolio;
				case LayerPresentationType.Abc:
					return GuiStrings.PresentationText_Abc;
				case LayerPresentationType.AbcLimited:
                    return GuiStrings.PresentationText_AbcLimited;
				case LayerPresentationType.DotDensity:
					return GuiStrings.PresentationText_DotDensity;
				case LayerPresentationType.Charts:
					return GuiStrings.PresentationText_Charts;
				case LayerPresentationType.DistanceToNextLocation:
					return GuiStrings.PresentationText_DistanceToNextLocation;
				case LayerPresentationType.DistanceToMatchedLocation:
					return GuiStrings.PresentationText_DistanceToMatchedLocation;
				case LayerPresentationType.Radial:
					return GuiStrings.PresentationText_Radial;
				case LayerPresentationType.RadialMatched:
                    return GuiStrings.PresentationText_RadialMatched;
                case LayerPresentationType.Prism:
					return GuiStrings.PresentationText_Prism;
				case LayerPresentationType.Grid:
					return GuiStrings.PresentationText_Grid;
                case LayerPresentationType.Delaunay:
                    return GuiStrings.PresentationText_Delaunay;
                case LayerPresentationType.RubiniDistances:
                    return GuiStrings.PresentationText_RubiniDistances;
                case LayerPresentationType.RubiniCategories:
                    return GuiStrings.PresentationText_RubiniCategories;
                case LayerPresentationType.StarDistances:
                    return GuiStrings.PresentationText_StarDistances;
                case LayerPresentationType.StarCategories:
                    return GuiStrings.PresentationText_StarCategories;
                case LayerPresentationType.Flow:
                    return GuiStrings.PresentationText_Flow;
                case LayerPresentationType.Cluster:
                    return GuiStrings.PresentationText_Cluster;
				// Presentation types that are not listed here give an empty string.
				default:
				return "";
			}
		}
        #endregion CreatePresentationString

        #region CreatePresentationDescriptionString

        /// <summary>
        /// This function returns the presentationdescription strings described in manual for the layer.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <returns>The presentationdescription string.</returns>
        public static string GetPresentationDescriptionString(LayerPresentationType presentationType)
        {
			return GetPresentationDescriptionString(presentationType, false);
        }

		/// <summary>
		/// This function returns the presentationdescription strings described in manual for the layer.
		/// </summary>
		/// <param name="presentationType"></param>
		/// <param name="transparent"></param>
		/// <returns>The presentationdescription string.</returns>
		public static string GetPresentationDescriptionString(LayerPresentationType presentationType, bool transparent)
		{
			switch (presentationType)
			{
				case LayerPresentationType.Individual:
					if (transparent)
					{
						return GuiStrings.PresentationDescription_Transparent;
					}
					return GuiStrings.PresentationDescription_Individual;
				case LayerPresentationType.Simple:
					return GuiStrings.PresentationDescription_Simple;
				case LayerPresentationType.Characteristics:
                    return GuiStrings.PresentationDescription_Categories;
                case LayerPresentationType.Pictogram:
                    return GuiStrings.PresentationDescription_Pictogram;
                case LayerPresentationType.Symbol:
                    return GuiStrings.PresentationDescription_Symbol;
				case LayerPresentationType.Portfolio:
					return GuiStrings.PresentationDescription_Portfolio;
				case LayerPresentationType.SymbolPortfolio:
					return GuiStrings.PresentationDescription_SymbolPortfolio;
                case LayerPresentationType.Symbol3DPortfolio:
					return GuiStrings.PresentationDescription_Symbol3DPortfolio;
				case LayerPresentationType.Abc:
					return GuiStrings.PresentationDescription_Abc;
				case LayerPresentationType.AbcLimited:
                    return GuiStrings.PresentationDescription_AbcLimited;
				case LayerPresentationType.DotDensity:
					return GuiStrings.PresentationDescription_DotDensity;
				case LayerPresentationType.Charts:
					return GuiStrings.PresentationDescription_Charts;
				case LayerPresentationType.DistanceToNextLocation:
					return GuiStrings.PresentationDescription_DistanceToNextLocation;
				case LayerPresentationType.DistanceToMatchedLocation:
					return GuiStrings.PresentationDescription_DistanceToMatchedLocation;
				case LayerPresentationType.Radial:
					return GuiStrings.PresentationDescription_Radial;
				case LayerPresentationType.RadialMatched:
                    return GuiStrings.PresentationDescription_RadialMatched;
                case LayerPresentationType.Prism:
					return GuiStrings.PresentationDescription_Prism;
				case LayerPresentationType.Grid:
					return GuiStrings.PresentationDescription_Grid;
                case LayerPresentationType.Delaunay:
                    return GuiStrings.PresentationDescription_Delaunay;
                case LayerPresentationType.RubiniDistances:
                    return GuiStrings.PresentationDescription_RubiniDistances;
                case LayerPresentationType.RubiniCategories:
                    return GuiStrings.PresentationDescription_RubiniCategories;
                case LayerPresentationType.StarDistances:
                    return GuiStrings.PresentationDescription_StarDistances;
                case LayerPresentationType.StarCategories:
                    return GuiStrings.PresentationDescription_StarCategories;
                case LayerPresentationType.Flow:
                    return GuiStrings.PresentationDescription_Flow;
                case LayerPresentationType.Cluster:
                    return GuiStrings.PresentationDescription_Cluster;
				default:
				return "";
			}
		}

		#endregion CreatePresentationDescriptionString

        #region GetPresentationImageLarge

        /// <summary>
        /// This function loads a Image and returns it.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <returns>The loaded image for the presentation type.</returns>
        public static Image GetPresentationImageLarge(LayerPresentationType presentationType)
        {
            return GetPresentationImageLarge(presentationType, false);
        }

        /// <summary>
        /// This function loads a Image and returns it.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <param name="transparent"></param>
        /// <returns>The loaded image for the presentation type.</returns>
        public static Image GetPresentationImageLarge(LayerPresentationType presentationType, bool transparent)
        {
            // Without a layer type, region icons are used.
            return GetPresentationImageLarge(presentationType, transparent, LayerType.Region);
        }

        /// <summary>
        /// This function loads a Image and returns it.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <param name="transparent"></param>
        /// <param name="type"></param>
        /// <returns>The loaded image for the presentation type.</returns>
        public static Image GetPresentationImageLarge(LayerPresentationType presentationType, bool transparent, LayerType type)
        {
            switch (presentationType)
            {
                case LayerPresentationType.Individual:
                    if (transparent)
                    {
                        return Resources.PresentationTransparentLarge;
                    }
                    // For Individual presentations the transparent icon takes precedence over the
                    // point-layer icon.
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationIndividualLargePoint;
                    }
                    return Resources.PresentationIndividualLarge;
                case LayerPresentationType.Simple:
                    return Resources.PresentationSimpleLarge;
                case LayerPresentationType.Characteristics:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationCharacteristicsLargePoint;
                    }
                    return Resources.PresentationCharacteristicsLarge;
                case LayerPresentationType.Pictogram:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationPictogramLargePoint;
                    }
                    return Resources.PresentationPictogramLarge;
                case LayerPresentationType.Symbol:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationSymbolLargePoint;
                    }
                    return Resources.PresentationSymbolLarge;
                case LayerPresentationType.Portfolio:
                    return Resources.PresentationPortfolioLarge;
                case LayerPresentationType.SymbolPortfolio:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationSymbolPortfolioLargePoint;
                    }
                    return Resources.PresentationSymbolPortfolioLarge;
                case LayerPresentationType.Symbol3DPortfolio:
                    return Resources.PresentationSymbol3DPortfolioLarge;
                case LayerPresentationType.Abc:
                    return Resources.PresentationAbcLarge;
                case LayerPresentationType.AbcLimited:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationAbcRegionalLargePoint;
                    }
                    return Resources.PresentationAbcRegionalLarge;
                case LayerPresentationType.DotDensity:
                    return Resources.PresentationDotDensityLarge;
                case LayerPresentationType.Charts:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationChartLargePoint;
                    }
                    return Resources.PresentationChartLarge;
                case LayerPresentationType.DistanceToNextLocation:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationDist2NextLocLargePoint;
                    }
                    return Resources.PresentationDist2NextLocLarge;
                case LayerPresentationType.DistanceToMatchedLocation:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationDist2MatchedLocLargePoint;
                    }
                    return Resources.PresentationDist2MatchedLocLarge;
                case LayerPresentationType.Radial:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationRadialLargePoint;
                    }
                    return Resources.PresentationRadialLarge;
                case LayerPresentationType.RadialMatched:
                    if (type == LayerType.Point)
                    {
                        return Resources.PresentationRadialRegionalLargePoint;
                    }
                    return Resources.PresentationRadialRegionalLarge;
                case LayerPresentationType.Prism:
                    return Resources.PresentationPrismLarge;
                case LayerPresentationType.Grid:
                    return Resources.PresentationGridLarge;
                case LayerPresentationType.Delaunay:
                    return Resources.PresentationDelaunayLarge;
                case LayerPresentationType.RubiniDistances:
                    return Resources.PresentationRubiniDistancesLarge;
                case LayerPresentationType.RubiniCategories:
                    return Resources.PresentationRubiniCharacteristicsLarge;
                case LayerPresentationType.StarDistances:
                    return Resources.PresentationStarDistancesLarge;
                case LayerPresentationType.StarCategories:
                    return Resources.PresentationStarCharacteristicsLarge;
                case LayerPresentationType.Flow:
                    return Resources.PresentationFlowLarge;
                case LayerPresentationType.Cluster:
                    return Resources.PresentationClusterLarge;
                // Types that are not listed here give null, so callers must handle a missing
                // image.
                default:
                    return null;
            }
        }
        #endregion GetPresentationImage

        #region GetPresentationImage

        /// <summary>
        /// This function loads a Image and returns it.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <returns>The loaded image for the presentation type.</returns>
        public static Image GetPresentationImage(LayerPresentationType presentationType)
        {
            return GetPresentationImage(presentationType, false);
        }

        /// <summary>
        /// This function loads a Image and returns it.
        /// </summary>
        /// <param name="presentationType"></param>
        /// <param name="transparent"></param>
        /// <returns>The loaded image for the presentation type.</returns>
        public static Image GetPresentationImage(LayerPresentationType presentationType, bool transparent)
        {
            switch (presentationType)
            {
                case LayerPresentationType.Individual:
                    if (transparent)
                    {
                        return Resources.PresentationTransparent;
                    }
                    return Resources.PresentationIndividual;
                case LayerPresentationType.Simple:
                    return Resources.PresentationSimple;
                case LayerPresentationType.Characteristics:
                    return Resources.PresentationCharacteristics;
                case LayerPresentationType.Pictogram:
                    return Resources.PresentationPictogram;
                case LayerPresentationType.Symbol:
                    return Resources.PresentationSymbol;
                case LayerPresentationType.Portfolio:
                    return Resources.PresentationPortfolio;
                case LayerPresentationType.SymbolPortfolio:
                    return Resources.PresentationSymbolPortfolio;
                case LayerPresentationType.Symbol3DPortfolio:
                    return Resources.PresentationSymbol3DPortfolio;
                case LayerPresentationType.Abc:
                    return Resources.PresentationAbc;
                case LayerPresentationType.AbcLimited:
                    return Resources.PresentationAbcRegional;
                case LayerPresentationType.DotDensity:
                    return Resources.PresentationDotDensity;
                case LayerPresentationType.Charts:
                    return Resources.PresentationChart;
                case LayerPresentationType.DistanceToNextLocation:
                    return Resources.PresentationDist2NextLoc;
                case LayerPresentationType.DistanceToMatchedLocation:
                    return Resources.PresentationDist2MatchedLoc;
                case LayerPresentationType.Radial:
                    return Resources.PresentationRadial;
                case LayerPresentationType.RadialMatched:
                    return Resources.PresentationRadialRegional;
                case LayerPresentationType.Prism:
                    return Resources.PresentationPrism;
                case LayerPresentationType.Grid:
                    return Resources.PresentationGrid;
                case LayerPresentationType.Delaunay:
                    return Resources.PresentationDelaunay;
                case LayerPresentationType.RubiniDistances:
                    return Resources.PresentationRubiniDistances;
                case LayerPresentationType.RubiniCategories:
                    return Resources.PresentationRubiniCharacteristics;
                case LayerPresentationType.StarDistances:
                    return Resources.PresentationStarDistances;
                case LayerPresentationType.StarCategories:
                    return Resources.PresentationStarCharacteristics;
                case LayerPresentationType.Flow:
                    return Resources.PresentationFlow;
                case LayerPresentationType.Cluster:
                    return Resources.PresentationCluster;
                // Unlisted types give null in this small-image variant too.
                default:
                    return null;
            }
        }
        #endregion GetPresentationImage

        #region GetMenuToolImage

        /// <summary>
        /// This function returns the image of the menu or tool item.
        /// </summary>
        /// <param name="toolKey"></param>
        /// <returns>The image image of the menu or tool item.</returns>
        public static Image GetMenuToolImage(string toolKey)
        {
            // This requires GuiManager to have its main form set up already.
            return GuiManager.Instance.MainForm.GetMenuToolImage(toolKey);
        }
        #endregion GetMenuToolImage

        #region GetLabelOf

        /// <summary>
        /// This function return the label of the layout element.
        /// </summary>
        /// <param name="le"></param>
        /// <returns>The label of the layout element.</returns>
        public static string GetLabelOf(LayoutElement le)
        {
            // The label depends only on the element's type; the north arrow, which shares the map
            // scale's type value, is told by its class.
            if (le is NorthArrowElement) return GuiStrings.NorthArrowElement;
            return GetLabelOf(le.Type);
        }

        /// <summary>
        /// This function return the label of the layout element type.
        /// </summary>
        /// <param name="leType"></param>
        /// <returns>The label of the layout element.</returns>
        public static string GetLabelOf(RgLayoutElementType leType)
        {
            switch (leType)
            {
                case RgLayoutElementType.Box:
                    return GuiStrings.Rectangle;
                case RgLayoutElementType.RoundedRectangle:
                    return GuiStrings.RoundedRectangle;
                case RgLayoutElementType.Ellipse:
                    return GuiStrings.Ellipse;
                case RgLayoutElementType.PolyLine:
                    return GuiStrings.PolyLine;
                case RgLayoutElementType.Polygon:
                    return GuiStrings.Polygon;
                case RgLayoutElementType.Text:
                    return GuiStrings.TextElement;
                case RgLayoutElementType.Map:
                    return GuiStrings.Map;
                case RgLayoutElementType.Image:
                    return GuiStrings.Image;
                case RgLayoutElementType.OLE:
                    return GuiStrings.OLE_Element;
                case RgLayoutElementType.Group:
                    return GuiStrings.GroupElement;
                case RgLayoutElementType.Legend:
                    return GuiStrings.Legend;
                case RgLayoutElementType.MapLegendElement:
                    return GuiStrings.MapLegendElement;
                case RgLayoutElementType.Table:
                    return GuiStrings.TableElement;
                case RgLayoutElementType.Chart:
                    return GuiStrings.ChartElement;
                case RgLayoutElementType.TOC:
                    return GuiStrings.TOCElement;
                case RgLayoutElementType.MapScale:
                    return GuiStrings.MapScaleElement;
                // Types without a label of their own give an empty string.
                default:
                    return "";
            }
        }
        #endregion GetLabelOf

        internal static string GetLongMinutesUnitString()
        {
            return GuiManager.StringTable.Get("str_Minutes_long");
        }

        #region MakeFileNameValid
        /// <summary>
        /// Make more valid a filename (remove illegal characters).
        /// </summary>
        /// <param name="name">The filename.</param>
        /// <param name="defaultName"></param>
        /// <returns>A valid filename.</returns>
        public static string MakeFileNameValid(string name, string defaultName)
        {
            // Unlike GetValidFilename, this removes invalid characters instead of replacing them.
            // If nothing is left, the default name is returned; for example, "a?b" becomes "ab",
            // and "??" returns defaultName.
            List<char> invalidChars = new List<char>(Path.GetInvalidFileNameChars());

            string validName = "";
            for (int i = 0; i < name.Length; i++)
            {
                if (!invalidChars.Contains(name[i]))
                {
                    // The result is built by string concatenation, so each kept character creates
                    // a new string. The cost grows with the square of the name length.
                    validName += name[i];
                }
            }
            if (validName == "")
            {
                return defaultName;
            }
            return validName;
        }
        #endregion MakeFileNameValid

        #region CheckForWritableFilename
        /// <summary>
        /// Checks whether the file exists, readonly and user has enough permissions to overwrite.
        /// In case of not enough permissions you will get an error message.
        /// If the file doesn't exist it checks the path whether it's possible to create the file. In case this is not possible you will get an error message.
        /// </summary>
        /// <param name="fileName">Filename with complete path.</param>
        /// <returns>True when the file can be created, otherwise false.</returns>
        public static bool CheckForWritableFilename(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // check whether the file exists already
            if (fi.Exists)
            {
                // when the file exists we will ask the user whether we shall overwrite it
                if (!GuiMessages.OverwriteExistingFile(fileName))
                {
                    fi = null;
                    return false;
                }
                else
                {
                    // check for readonly-attribute
                    if ((fi.Attributes & System.IO.FileAttributes.ReadOnly) != 0)
                    {
                        GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotOverwriteWriteProtectedFile", fileName));
                        fi = null;
                        return false;
                    }
                }
                fi = null;
                return true;
            }
            else
            {
                try
                {
                    // For a file that does not exist yet, the check creates a real
                    // one-byte-buffered file with DeleteOnClose, so closing it removes it again.
                    // Success means the directory accepts new files at this moment.
                    System.IO.FileStream fs = System.IO.File.Create(fi.FullName, 1, System.IO.FileOptions.DeleteOnClose);
                    fs.Close();
                    fs = null;

                    fi = null;
                    return true;
                }
                catch
                {
                    GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotCreateFileDirectoryReadOnly", fileName));
                    fi = null;
                    return false;
                }
            }
        }
        #endregion CheckForWritableFilename

        #region Workspaces

        #region GetDefaultWorkspaceFile
        /// <summary>
        /// Get the filepath of the workspace which is set as default by the administrator.
        /// </summary>
        /// <returns></returns>
        internal static string GetDefaultWorkspaceFile()
        {
            // The default workspace file lives next to the executable, not in the user's
            // directory.
            return Path.GetDirectoryName(Application.ExecutablePath) + "\\wsdef.dat";
        }
        #endregion GetDefaultWorkspaceFile

        #region GetUserWorkspaceFile
        /// <summary>
        /// Get the filepath of the last opened workspace.
        /// </summary>
        /// <returns></returns>
        internal static string GetUserWorkspaceFile()
        {
            // This path is joined without a separator, so UserDirectory must already end with a
            // backslash.
            return RegioApplication.UserDirectory + "ws.dat";
        }
        #endregion GetUserWorkspaceFile

        #endregion Workspaces

        #region Layer Attributes

        #region CreateLayerColumnDescription

        /// <summary>
        /// Creates a LayerColumnDescription with all necessary informations out of a column object.
        /// </summary>
        /// <param name="Column"></param>
        /// <returns></returns>
        internal static LayerColumnDescription CreateLayerColumnDescription(Column Column)
        {
            return new LayerColumnDescription
            {
                Column = Column,
                Name = Column.Name,
                Type = Column.Type,
                IsIdColumn = Column.IsIdColumn,
                IsOwnerColumn = (Column.IsOwnerColumn || Column.IsAlternativeOwnerColumn),
                MultiLine = Column.MultiLine,
                IsLocked = Column.IsLocked,
                IsNumeric = Column.IsNumeric,
                ShowSeparator = Column.ShowSeparator,
                DisplayStyle = Column.DisplayStyle,
                CalculationMode = Column.CalculationMode,
                Formula = Column.FormulaString,
                DecimalPlaces = Column.DecimalPlaces,
                Length = Column.Length,
                Textcolor = Column.Textcolor,
                Backcolor = Column.Backcolor,
                PositiveBarColor = Column.PositiveBarColor,
                NegativeBarColor = Column.NegativeBarColor,
                TableFont = Column.TableFont,
                Prefix = Column.Prefix,
                Suffix = Column.Suffix,
                Indexed = Column.Indexed,
                Linked = (Column.IsLinkedIn),
                IsHyperLink = ((Column.Layer.HyperLinkColumn != null) && (Column.Layer.HyperLinkColumn == Column))
            };
        }

        /// <summary>
        /// Createse an array of LayerColumnDescriptions with all necessary informations out of an array of column objects.
        /// </summary>
        /// <param name="Columns"></param>
        /// <returns></returns>
        internal static LayerColumnDescription[] CreateLayerColumnDescription(Column[] Columns)
        {
            // The descriptions are built in the same order as the input columns, one per column.
            LayerColumnDescription[] colsDescriptions = new LayerColumnDescription[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
            {
                colsDescriptions[i] = CreateLayerColumnDescription(Columns[i]);
            }
            return colsDescriptions;
        }

        #endregion CreateLayerColumnDescription

        #endregion Layer Attributes

        #region CheckFileAccessRW
        /// <summary>
        /// Checks whether the file or directory has read/write privileges.
        /// </summary>
        /// <param name="filename">Filename with complete path.</param>
        /// <returns></returns>
        internal static bool CheckFileAccessRW(string filename)
        {
            try
            {
                // OpenOrCreate creates an empty file when none exists, so a successful check can
                // leave a new zero-length file behind at this path.
                System.IO.FileStream fs = System.IO.File.Open(filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                fs.Close();
                return true;
            }
            catch
            {
                GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_CannotCreateOrOpenFile", filename));
                return false;
            }
        }
        #endregion

        #region HandleUnexpectedException

        internal static void HandleUnexpectedException(object sender, Exception e, bool msgOnlyInDebugMode)
        {
            // When msgOnlyInDebugMode is true this overload does nothing at all. The exception is
            // neither shown nor passed to the ExceptionManager.
            if (!msgOnlyInDebugMode)
            {
                HandleUnexpectedException(sender, e);
            }
        }

        /// <summary>
        /// This is used for handling unknown exceptions.
        /// The exceptions will be catched and displayed depending on its severity.
        /// In case of severe exceptions the comlete GeoMarketing will be shut down.
        /// </summary>
        /// <param name="sender">The sender that raised the exception</param>
        /// <param name="e">The exception</param>
        internal static void HandleUnexpectedException(object sender, Exception e)
        {
            // All overloads pass the exception to ExceptionManager. The description and method
            // logger are null unless the matching overload supplies them.
            ExceptionManager.HandleException(sender, e, null, null);
        }

        /// <summary>
        /// This is used for handling unknown exceptions.
        /// The exceptions will be catched and displayed depending on its severity.
        /// In case of severe exceptions the comlete GeoMarketing will be shut down.
        /// </summary>
        /// <param name="sender">The sender that raised the exception</param>
        /// <param name="e">The exception</param>
        /// <param name="description"></param>
        internal static void HandleUnexpectedException(object sender, Exception e, string description)
        {
            ExceptionManager.HandleException(sender, e, description, null);
        }

        /// <summary>
        /// This is used for handling unknown exceptions.
        /// The exceptions will be catched and displayed depending on its severity.
        /// In case of severe exceptions the GeoMarketing will be shut down.
        /// </summary>
        /// <param name="sender">The sender that raised the exception</param>
        /// <param name="e">The exception</param>
        /// <param name="methodLogger"></param>
        internal static void HandleUnexpectedException(object sender, Exception e, MethodLogger methodLogger)
        {
            ExceptionManager.HandleException(sender, e, null, methodLogger);
        }
        #endregion HandleUnexpectedException

        #region GetLayerNames and GetTemplateFile

        /// <summary>
        /// Generates a list of layertemplate names in templatepath of
        /// a templatefolder and it's childs recursiv. Every name might
        /// be in the list only one time.
        /// </summary>
        /// <param name="fldr"></param>
        /// <returns></returns>
        internal static Collection<string> GetLayerNames(TemplateFolder fldr)
        {
            Collection<string> layernames = new Collection<string>();

            GetLayerNames(fldr, layernames);

            return layernames;
        }

        /// <summary>
        /// Generates recursiv a list of layertemplate names in templatepath of
        /// a templatefolder and it's childs. The references of layernames is
        /// used for adding the layernames.
        /// </summary>
        /// <param name="fldr"></param>
        /// <param name="layernames"></param>
        internal static void GetLayerNames(TemplateFolder fldr, Collection<string> layernames)
        {
            foreach (TemplateFolder folder in fldr.Folders)
            {
                GetLayerNames(folder, layernames);
            }
            foreach (TemplateFile file in fldr.Templates)
            {
                // Duplicate names are checked with IndexOf, which is a linear scan, so building
                // the list costs roughly n squared in the number of templates.
                if (layernames.IndexOf(file.Name) == -1)
                {
                    layernames.Add(file.Name);
                }
            }
        }

        /// <summary>
        /// Generates a list of unique layertemplate names for a templatefile collection.
        /// </summary>
        /// <param name="templatefiles"></param>
        /// <returns></returns>
        internal static Collection<string> GetLayerNames(Collection<TemplateFile> templatefiles)
        {
            Collection<string> layernames = new Collection<string>();
            foreach (TemplateFile file in templatefiles)
            {
                if (layernames.IndexOf(file.Name) == -1)
                {
                    layernames.Add(file.Name);
                }
            }
            return layernames;
        }

        /// <summary>
        /// Generates a list of unique layertemplate names for a list of path of templatefiles.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="filenames"></param>
        /// <returns></returns>
        internal static Collection<string> GetLayerNames(RegioApplication app, Collection<string> filenames)
        {
            Collection<string> layernames = new Collection<string>();
            foreach (string filename in filenames)
            {
                string name = app.GetLayerNameOfTemplateFile(filename);
                // Files for which no layer name can be found are left out of the result.
                if (name != null)
                {
                    if (layernames.IndexOf(name) == -1)
                    {
                        layernames.Add(name);
                    }
                }
            }
            return layernames;
        }

        /// <summary>
        /// Generates recursiv a list of all templatefiles excluded by
        /// all templatefiles that has a layertemplate name of the layernamelist.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="layerNamesToExclude"></param>
        /// <returns></returns>
        internal static ArrayList GetTemplateFilesExcludeLayers(TemplateFolder folder, Collection<string> layerNamesToExclude)
        {
            // All templates, including those in subfolders, are collected first, and the result
            // then keeps those whose name is not in the exclusion list.
            Collection<TemplateFile> templateFiles = new Collection<TemplateFile>();
            GetAllTemplateFilesInFolder(folder, templateFiles);

            ArrayList templateFiles2 = new ArrayList();
            foreach (TemplateFile file in templateFiles)
            {
                if (layerNamesToExclude.IndexOf(file.Name) == -1)
                {
                    templateFiles2.Add(file);
                }
            }
            return templateFiles2;
        }

        /// <summary>
        /// Generates a list of all templatefiles excluded by
        /// all templatefiles that has a layertemplate name of the layernamelist.
        /// </summary>
        /// <param name="TemplateFileList"></param>
        /// <param name="layerNamesToExclude"></param>
        /// <returns></returns>
        internal static ArrayList GetTemplateFilesExcludeLayers(ArrayList TemplateFileList, Collection<string> layerNamesToExclude)
        {
            ArrayList templateFiles2 = new ArrayList();
            // Every item in the list is cast to TemplateFile, so an item of any other type throws
            // an InvalidCastException.
            foreach (TemplateFile file in TemplateFileList)
            {
                if (layerNamesToExclude.IndexOf(file.Name) == -1)
                {
                    templateFiles2.Add(file);
                }
            }
            return templateFiles2;
        }

        /// <summary>
        /// Generates a list of all templatefiles excluded by
        /// all templatefiles that has a layertemplate name of the layernamelist.
        /// The templatefiles are generated with the function GetTemplateFile() of app.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="TemplateFileNames"></param>
        /// <param name="layerNamesToExclude"></param>
        /// <returns></returns>
        internal static ArrayList GetTemplateFilesExcludeLayers(RegioApplication app, string[] TemplateFileNames,
            Collection<string> layerNamesToExclude)
        {
            ArrayList templateFiles2 = new ArrayList();
            for (int i = 0; i < TemplateFileNames.Length; i++)
            {
                // Here the result holds the file name strings, not TemplateFile objects. If no
                // layer name can be found for a file, IndexOf(null) is -1, so that file is kept.
                string name = app.GetLayerNameOfTemplateFile(TemplateFileNames[i]);
                if (layerNamesToExclude.IndexOf(name) == -1)
                {
                    templateFiles2.Add(TemplateFileNames[i]);
                }
            }
            return templateFiles2;
        }

        /// <summary>
        /// Returns a list of templatefiles that are referenced in the container.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="templateFiles"></param>
        internal static void GetAllTemplateFilesInFolder(TemplateFolder folder, Collection<TemplateFile> templateFiles)
        {
            // Subfolders are added before the folder's own templates, and duplicates are kept.
            foreach (TemplateFolder fldr in folder.Folders)
            {
                GetAllTemplateFilesInFolder(fldr, templateFiles);
            }
            foreach (TemplateFile file in folder.Templates)
            {
                templateFiles.Add(file);
            }
        }

        #endregion GetLayerNames and GetTemplateFile

        #region MapBookmarks
        /// <summary>
        /// This function tries to find an available name for a new MapBookmark.
        /// </summary>
        /// <param name="existingBookmarks">An array of (already existing) MapBookmarks.</param>
        /// <returns>The new MapBookmarkName.</returns>
        internal static string CreateNameForNewMapBookmark(Collection<MapBookmark> existingBookmarks)
        {
            int i = 1;
            int maxIterations = 10000;
            string baseName = GuiManager.StringTable.Get("DefaultMapBookmarkName");
            string newName = baseName + " " + i.ToString();
            bool alreadyExists = false;
            for (int j = 0; j < existingBookmarks.Count; j++)
            {
                // Names are compared with ordinal, case-sensitive string equality, so "x 1" does
                // not block "X 1".
                if (existingBookmarks[j].Name == newName)
                {
                    alreadyExists = true;
                    break;
                }
            }

            // Suffixes start at 1 and grow one at a time until a free one is found. With bookmarks
            // "X 1" and "X 2" present, the result is "X 3".
            while (alreadyExists)
            {
                i++;
                newName = baseName + " " + i.ToString();
                alreadyExists = false;
                for (int j = 0; j < existingBookmarks.Count; j++)
                {
                    if (existingBookmarks[j].Name == newName)
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                // This checks the number of tries, not the names: after 10000 taken suffixes the
                // bare base name is returned, and that name may itself already be in use.
                if (i >= maxIterations)
                {
                    return baseName;
                }
            }

            return newName;
        }

        /// <summary>
        /// This function tries to find an available name for a new MapBookmark.
        /// </summary>
        /// <param name="existingBookmarks">An array of (already existing) MapBookmarks.</param>
        /// <returns>The new MapBookmarkName.</returns>
        internal static string CreateNameForNewMapBookmark(MapBookmark[] existingBookmarks)
        {
            int i = 1;
            int maxIterations = 10000;
            string baseName = GuiManager.StringTable.Get("DefaultMapBookmarkName");
            string newName = baseName + " " + i.ToString();
            bool alreadyExists = false;
            for (int j = 0; j < existingBookmarks.Length; j++)
            {
                if (existingBookmarks[j].Name == newName)
                {
                    alreadyExists = true;
                    break;
                }
            }

            // This array overload uses the same search as the collection overload: start at 1 and
            // stop at the first free suffix or at 10000 tries.
            while (alreadyExists)
            {
                i++;
                newName = baseName + " " + i.ToString();
                alreadyExists = false;
                for (int j = 0; j < existingBookmarks.Length; j++)
                {
                    if (existingBookmarks[j].Name == newName)
                    {
                        alreadyExists = true;
                        break;
                    }
                }
                if (i >= maxIterations)
                {
                    return baseName;
                }
            }

            return newName;
        }
        #endregion MapBookmarks

        #region CreateNameForNewProject
        /// <summary>
        /// Creates a name for a new project which does not already exists.
        /// </summary>
        /// <returns></returns>
        internal static string CreateNameForNewProject()
        {
                string dir = GuiComponentAccessor.Instance.RegioApplication.Settings.ProjectPath;
                // When the configured project folder is missing, the user's Personal (My
                // Documents) folder is used instead.
                if (!Directory.Exists(dir))
                {
                    dir = System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.Personal).ToString();
                }
                // A trailing separator is added because the file name below is built by plain
                // string concatenation, not by Path.Combine.
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;
                string prjName = GuiComponentAccessor.Instance.StringTable.Get("DefaultProjectName");
                string prjExt = GuiComponentAccessor.Instance.StringTable.Get("DlgExtension_SymelorProject");
                string fName = dir + prjName + "." + prjExt;
                int i = 0;
                // Only the existence of the file is checked. The returned path is not reserved, so
                // another process or call can take it before it is written.
                while (File.Exists(fName))
                {
                    i++;
                    // The first candidate has no number at all. Later tries put the counter
                    // straight after the name, with no space, giving for example "Name.ext", then
                    // "Name1.ext", "Name2.ext".
                    fName = dir + prjName + i + "." + prjExt;
                }
                return fName;
            }
        /// <summary>
            /// overload, when directory already known
            /// </summary>
            /// <param name="directory"></param>
            /// <returns></returns>
            internal static string CreateNameForNewProject(string directory)
            {
                string dir = directory;
                // As in the overload without arguments, a missing directory falls back to the
                // Personal folder, so the result may lie outside the folder that was passed in.
                if (!Directory.Exists(dir))
                {
                    dir = System.Environment.GetFolderPath(
                        System.Environment.SpecialFolder.Personal).ToString();
                }
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;

                string prjName = GuiComponentAccessor.Instance.StringTable.Get("DefaultProjectName");
                string prjExt = GuiComponentAccessor.Instance.StringTable.Get("DlgExtension_SymelorProject");
                string fName = dir + prjName + "." + prjExt;
                int i = 0;
                while (File.Exists(fName))
                {
                    i++;
                    fName = dir + prjName + i + "." + prjExt;
                }
                return fName;
            }
        #endregion CreateNameForNewProject

        #region ConvertAlignment
                /// <summary>
                /// The mapping between the two label position types is not symmetric. Change both
                /// directions together.
                /// </summary>
                internal static LabelAlignmentType ConvertAlignment(ApiLabelPositionType labelPositionType)
                {
                    switch (labelPositionType)
                    {
                        case ApiLabelPositionType.Aligned:
                            return LabelAlignmentType.ObjectAligned;
                        case ApiLabelPositionType.Free:
                            return LabelAlignmentType.Free;
                        case ApiLabelPositionType.FreeWithAnchor:
                            return LabelAlignmentType.FreeWithLine;
                        case ApiLabelPositionType.OnLine:
                            return LabelAlignmentType.OnLine;
                        default:
                            return LabelAlignmentType.Undefined;
                    }
                }

                internal static ApiLabelPositionType ConvertAlignment(LabelAlignmentType labelAlignment)
                {
                    switch (labelAlignment)
                    {
                        case LabelAlignmentType.Undefined:
                            return ApiLabelPositionType.Free;
                        case LabelAlignmentType.ObjectAligned:
                            return ApiLabelPositionType.Aligned;
                        case LabelAlignmentType.Free:
                            return ApiLabelPositionType.Free;
                        case LabelAlignmentType.FreeWithLine:
                            return ApiLabelPositionType.FreeWithAnchor;
                        case LabelAlignmentType.OnLine:
                            return ApiLabelPositionType.OnLine;
                        default:
                            return ApiLabelPositionType.Free;
                    }
                }

                internal static LabelColumnAlignment ConvertColumnAlignment(HorizontalAlignment horizontalAlignment)
                {
                    switch (horizontalAlignment)
                    {
                        case HorizontalAlignment.Center:
                            return LabelColumnAlignment.Center;
                        case HorizontalAlignment.Left:
                            return LabelColumnAlignment.Left;
                        case HorizontalAlignment.Right:
                            return LabelColumnAlignment.Right;
                        default:
                            return LabelColumnAlignment.Undefined;
                    }
                }


                internal static HorizontalAlignment ConvertColumnAlignment(LabelColumnAlignment lcAlignment)
                {
                    switch (lcAlignment)
                    {
                        // Undefined and Left both become Left, so converting back does not restore
                        // Undefined.
                        case LabelColumnAlignment.Undefined:
                            return HorizontalAlignment.Left;
                        case LabelColumnAlignment.Left:
                            return HorizontalAlignment.Left;
                        case LabelColumnAlignment.Center:
                            return HorizontalAlignment.Center;
                        case LabelColumnAlignment.Right:
                            return HorizontalAlignment.Right;
                        default:
                            return HorizontalAlignment.Left;
                    }
                }
        #endregion ConvertAlignment

        #region IsVerticalScrollbarVisible
        /// <summary>
                /// Returns whether the vertical scrollbar of the FpSpread-control is visible.
                /// </summary>
                /// <param name="fpSpread"></param>
                /// <returns></returns>
                internal static bool IsVerticalScrollbarVisible(FpSpread fpSpread)
                {
                    // Viewport 0 is the first viewport of the spread. Any other split viewports
                    // are not taken into account.
                    int topRow = fpSpread.GetViewportTopRow(0);
                    int bottomRow = fpSpread.GetViewportBottomRow(0);
                    return (topRow != 0 || bottomRow < fpSpread.ActiveSheet.RowCount - 1);
                }
        #endregion IsVerticalScrollbarVisible

        #region IsHorizontalScrollbarVisible
                /// <summary>
                /// Returns whether the horizontal scrollbar of the FpSpread-control is visible.
                /// </summary>
                /// <param name="fpSpread"></param>
                /// <returns></returns>
                internal static bool IsHorizontalScrollbarVisible(FpSpread fpSpread)
                {
                    int leftColumn = fpSpread.GetViewportLeftColumn(0);
                    int rightColumn = fpSpread.GetViewportRightColumn(0);
                    return (leftColumn != 0 || rightColumn < fpSpread.ActiveSheet.ColumnCount - 1);
                }
        #endregion IsHorizontalScrollbarVisible

        #region Dialog - Get Attributes
                /// <summary>
                /// Reads the attributes (that are necessary for dialogs) from the
                /// (first selected) individual value in a map layer.
                /// </summary>
                /// <param name="mapLayer"></param>
                /// <param name="brush"></param>
                /// <param name="pen"></param>
                /// <param name="font"></param>
                /// <param name="symbol"></param>
                /// <param name="shadow"></param>
                internal static void GetDialogAttributes(MapLayer mapLayer,
                    out RgBrush brush, out RgPen pen, out RgFont font, out RgSymbol symbol, out RgShadow shadow)
                {
                    brush = null;
                    pen = null;
                    font = null;
                    symbol = null;
                    shadow = null;

                    // The attributes come from the first selected key only, whatever other objects
                    // are selected.
                    int[] selectedKeys = mapLayer.Layer.SelectedKeys;
                    if (selectedKeys != null && selectedKeys.Length > 0)
                    {
                        brush = mapLayer.Presentations.Individual.GetBrush(selectedKeys[0]);
                        pen = mapLayer.Presentations.Individual.GetPen(selectedKeys[0]);
                        symbol = mapLayer.Presentations.Individual.GetSymbol(selectedKeys[0]);
                        shadow = mapLayer.Presentations.Individual.GetShadow(selectedKeys[0]);
                        // Line layers take their font from the individual presentation and fall
                        // back to a new default font when none is set. Other layer types use the
                        // label font instead.
                        if (mapLayer.Layer.Type == LayerType.Line)
                        {
                            font = mapLayer.Presentations.Individual.GetFont(selectedKeys[0]);
                            if (font == null)
                            {
                                font = new RgFont();
                            }
                        }
                        else
                        {
                            font = mapLayer.GetLabelFont(selectedKeys[0]);
                        }
                    }
                    else
                    {
                        brush = mapLayer.Presentations.Individual.LastUsedBrush;
                        pen = mapLayer.Presentations.Individual.LastUsedPen;
                        symbol = mapLayer.Presentations.Individual.LastUsedSymbol;
                        shadow = new RgShadow();
                        if (mapLayer.Layer.Type == LayerType.Line)
                        {
                            font = new RgFont();
                        }
                        else
                        {
                            font = mapLayer.LastUsedLabelFont;
                        }
                    }
                }
        #endregion Dialog - Get Attributes

        #region LayoutControl
        /// <summary>
                /// Get the last (i.e. latest created) selected layout element that is currently displayed in the LayoutControl..
                /// </summary>
                /// <param name="layoutControl"></param>
                /// <returns></returns>
                internal static LayoutElement GetLastSelectedLayoutElement(LayoutControl layoutControl)
                {
                    // The last entry in SelectedObjectKeys is taken to be the most recently
                    // selected element.
                    if (layoutControl == null || layoutControl.SelectedObjectCount == 0)
                    {
                        return null;
                    }
                    // The element is looked up on the active page only, so the result is null when
                    // that key lies on another page.
                    int elmtKey = layoutControl.SelectedObjectKeys[layoutControl.SelectedObjectCount - 1];
                    Page page = layoutControl.ActivePage;
                    if (page == null)
                    {
                        return null;
                    }
                    return page.SearchElement(elmtKey);
                }
        #endregion LayoutControl

        internal static AskForReferenceMapResult AskForReferenceMap(Layout layout, Form dialogOwner)
        {
            Map[] maps = layout.AllMaps13;
            // The three values passed to AskForReferenceMapResult follow a fixed pattern. No maps
            // gives (true, false, null), a cancelled choice gives (false, true, null), and a
            // chosen or only map gives (false, false, map).
            if (maps == null || maps.Length == 0)
            {
                return new AskForReferenceMapResult(true, false, null);
            }

            // The user is asked to pick a map only when there are two or more. A single map is
            // used directly.
            if (maps.Length > 1)
            {
                // There are more than 1 map in the layout
                frmSelectMap selDlg = new frmSelectMap();
                selDlg.Init(maps);
                if (selDlg.ShowDialog(dialogOwner) == DialogResult.OK)
                {
                    Map m = selDlg.SelectedMap;
                    // The dialog is disposed on both paths. The selected map is read before the
                    // dialog is disposed.
                    selDlg.Dispose();
                    return new AskForReferenceMapResult(false, false, m);
                }
                else
                {
                    selDlg.Dispose();
                    return new AskForReferenceMapResult(false, true, null);
                }
            }
            else
            {
                return new AskForReferenceMapResult(false, false, maps[0]);
            }
        }

        #region CompareSymbolSizes
        /// <summary>
        /// This function compares the symbol sizes of range symbols.
        /// </summary>
        /// <param name="range1"></param>
        /// <param name="range2"></param>
        /// <returns></returns>
        internal static bool CompareSymbolSizes(Range[] range1, Range[] range2)
        {
            // Arrays of different lengths never match. Equal-length arrays match only if every
            // pair of symbol sizes at the same index is within a tolerance of 0.1.
            if (range1.Length != range2.Length)
            {
                return false;
            }

            for (int i = 0; i < range1.Length; i++)
            {
                if (!Tools.NumbersEqual(range1[i].Symbol.Size, range2[i].Symbol.Size, 0.1f))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion CompareSymbolSizes

        #region StartWait / EndWait
        /// <summary>
        /// This disables the whole form and shows the wait cursor. Pass the returned form to
        /// EndWait, which also accepts null when the control has no form.
        /// </summary>
        internal static Form StartWait(Control control)
        {
                Form frm = control.FindForm();
                if (frm != null)
                {
                    frm.Enabled = false;
                    frm.Cursor = Cursors.WaitCursor;
                }
                return frm;
            }

        /// <summary>
        /// This must be called with the form returned by StartWait, otherwise that form stays
        /// disabled.
        /// </summary>
        internal static void EndWait(Form frm)
        {
            if (frm != null)
            {
                frm.Enabled = true;
                frm.Cursor = Cursors.Default;
            }
        }
        #endregion

        #region GetDialogLocation
        /// <summary>
        /// The dialog is placed at the mouse position and pulled back when it would run past the
        /// screen size. It then sits 50 px from the right edge or 75 px from the bottom edge; for
        /// example, on a 1920-wide screen a 400-wide dialog at X 1800 moves to X 1470.
        /// </summary>
        internal static Point GetDialogLocation(Control parent, Size dialogSize)
        {
            // Position der Maus des Eltern-Controls
            Point ptDialogLocation = Control.MousePosition;

            if (ptDialogLocation.X + dialogSize.Width > Screen.FromControl(parent).Bounds.Right)
            {
                ptDialogLocation.X = Screen.FromControl(parent).Bounds.Right - dialogSize.Width - 50;
            }
            if (ptDialogLocation.Y + dialogSize.Height > Screen.FromControl(parent).Bounds.Bottom)
            {
                ptDialogLocation.Y = Screen.FromControl(parent).Bounds.Bottom - dialogSize.Height - 75;
            }

            return ptDialogLocation;
        }
        #endregion
    }
}
