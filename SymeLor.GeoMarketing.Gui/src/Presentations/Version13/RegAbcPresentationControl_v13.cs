/*
 * Backs a tabbed dialog page for a regional ABC presentation of a map layer, built around an inner
 * data control whose AbcLimitedPresentationDescription is the shared state. When that description
 * changes, the legend and distribution tabs are refilled from it, and edits on the legend tab are
 * written back into it. Applying the presentation aligns the range bounds, copies the legend
 * settings, and hands the description to the layer inside a layout transaction. Init must run
 * first, because most other members read the layer's type through the inner control's MapLayer.
 */
using System;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Presentations.Version13
{
    /// <summary>
    /// Description of RegAbcPresentationControl.
    /// </summary>
    internal partial class RegAbcPresentationControl_v13 : PresentationBaseControl_v13
    {
        /// <summary>
        /// Limit column key from the last histogram rebuild. It starts empty, so the first real key
        /// always differs from it.
        /// </summary>
        private string _LimitColumnKey = "";

        /// <summary>
        /// Data column key from the last histogram rebuild, compared in the same way as the limit
        /// column key.
        /// </summary>
        private string _ColumnKey = "";


        #region Konstruktoren

        public RegAbcPresentationControl_v13()
        {
            InitializeComponent();

            // Every description change in the data tab refills the legend and distribution tabs.
            regABCPresentationControl1.AbcLimitedPresentationDescriptionChanged +=
                new RegABCPresentationControl.PositionAwareEventHandler(regABCLimitedPresentationControl1_AbcLimitedPresentationDescriptionChanged);
            // Legend edits are written back into the inner control's description.
            legendControl1.LegendChanged += new EventHandler(legendControl1_LegendChanged);

            //Hilfe-Thema festlegen
            HelpTopic = "regionale_abc-analyse.htm";

            //Reihenfolge der Registerkarten festlegen: erst Daten dann Format
            InitTabControlParams(ultraTabPageControl4, ultraTabControl1, "Data", "Format");


            // This is larger in both directions than the 257 by 220 minimum the designer gives the
            // inner data control.
            _standardSize = new System.Drawing.Size(320, 280);
        }

        #endregion



        #region Public-Methoden

        /// <summary>
        /// The layer must be assigned before init runs, because init works on the control's
        /// MapLayer. If init returns false, InitializationErrorMessage passes on the inner
        /// control's message.
        /// </summary>
        public override bool Init(SymeLor.GeoMarketing.Api.MapLayer mapLayer, bool showErrorMessage)
        {
            regABCPresentationControl1.MapLayer = mapLayer;

            return regABCPresentationControl1.init(showErrorMessage);
        }

        public override string InitializationErrorMessage
        {
            get
            {
                return regABCPresentationControl1.InitializationErrorMessage;
            }
        }

        public override void SetPresentationToMapLayer()
        {
            try
            {
                // The range, legend and symbol adjustments below are all made on this description
                // before it reaches the layer.
                AbcLimitedPresentationDescription ad = regABCPresentationControl1.AbcLimitedPresentationDescription;

                //Prüfen, ob die Ranges richtig aufeinander abgestimmt sind
                checkRanges(ad);

                // The legend settings are read straight from the legend tab at apply time, so the
                // applied description matches what the tab currently shows.
                ad.LegendColumns = legendControl1.LegendColumnCount;
                ad.LegendRangeStrings = legendControl1.GetCategoryStrings();
                ad.LegendRangeStringsFont = legendControl1.CategoryFont;
                ad.LegendSubtitle = legendControl1.SubTitle;
                ad.LegendSubtitleFont = legendControl1.SubTitleFont;
                ad.LegendTitle = legendControl1.Title;
                ad.LegendTitleFont = legendControl1.TitleFont;
                ad.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                ad.UseDefaultLegendText = legendControl1.UseDefaultText;

                //Wenn der Layer ein PointLayer ist, wird dem gewählten Objekttyp für alle Ranges eine einheitliche Größe zugewiesen
                if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.PointMap && regABCPresentationControl1.UseSameSize)
                {
                    // This runs only for point layers with UseSameSize set. Otherwise each range
                    // keeps its own symbol size.
                    for (int i = 0; i < ad.Ranges.Length; i++)
                    {
                        ad.Ranges[i].Symbol.Size = regABCPresentationControl1.SymbolSize;
                    }
                }


                ((ProjectResource)((LayoutElement)((MapElement)regABCPresentationControl1.MapLayer).Map).Layout).StartTransaction("TA_MapLayer_SetPresentation");

                // Initialize, registration, activation and the legend visibility are committed
                // together. Any failure rolls back the layout transaction.
                try
                {
                    regABCPresentationControl1.MapLayer.Presentations.AbcLimited.Initialize(ad);
                    // Stores the applied description in DialogManager under the layer's key and
                    // the data column key.
                    DialogManager.Instance.AddAbcLimitedPresentationDescription(((ProjectResource)regABCPresentationControl1.MapLayer.Layer).Key, ad.ColumnKey, ad);

                    regABCPresentationControl1.MapLayer.Presentations.AbcLimited.Activate();
                    regABCPresentationControl1.MapLayer.IsLegendVisible = legendControl1.ShowLegend;
                    ((ProjectResource)((LayoutElement)((MapElement)regABCPresentationControl1.MapLayer).Map).Layout).CommitTransaction();
                }
                catch
                {
                    ((ProjectResource)((LayoutElement)((MapElement)regABCPresentationControl1.MapLayer).Map).Layout).RollbackTransaction();
                    // Rethrows so the outer handler reports the error after the rollback.
                    throw;
                }
            }
            catch (Exception e)
            {
                // Errors are reported to the user here and are not passed to the caller.
                GuiTools.HandleUnexpectedException(this, e);
            }
        }

        /// <summary>
        /// Wird vom Parent-Control aufgerufen.
        /// </summary>
        public override bool IsFormatTypeVisible(FormatType formatType)
        {
            // Choropleth layers show Border and Area, point layers show only Area, and every other
            // layer type shows none. This matches the tabs set in AdjustFormatTabsVisibility.
            if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Choropleth)
            {
                if (formatType == FormatType.Border || formatType == FormatType.Area)
                    return true;

                return false;
            }
            else if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.PointMap)
            {
                if (formatType == FormatType.Area)   //nur für Area!
                    return true;

                return false;
            }

            return false;
        }

        /// <summary>
        /// Wird aufgerufen, nachdem bei dem Projact-Layer Spalten gelöscht, hinzugefügt, umbenannt worden sind, die evtl. für Tooltiptexte verwendet wurden.
        /// Dann muss dieses Dialog-Control aktualisiert werden.
        /// </summary>
        /// <returns>true, wenn das Control aktualisiert werden konnte.</returns>
        public override bool UpdateAfterColumnsChanged(SymeLor.GeoMarketing.Api.Layer layer, SymeLor.GeoMarketing.Api.Column column, SymeLor.GeoMarketing.Api.ColumnChangeEventInfo[] changes)
        {
            // Only the layer is passed on; the column and the change details are ignored here.
            return regABCPresentationControl1.UpdateAfterColumnsChanged(layer);
        }

        public override bool HasAnyTextboxFocus()
        {
            // Returns true if a textbox on either the data tab or the legend tab has focus.
            return regABCPresentationControl1.HasAnyTextboxFocus() || legendControl1.HasAnyTextboxFocus();
        }

        #endregion


        #region Protected-Methoden

        /// <summary>
        /// Wird vom PresentationControl aufgerufen.
        /// </summary>
        protected override void AdjustFormatTabsVisibility(IndividualFormatControl_v13 formatControl)
        {
            // For layer types other than Choropleth and PointMap, no tab is touched, so each tab
            // keeps the visibility it had before.
            if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.Choropleth)
            {
                formatControl.SetTabVisible(FormatType.LabelText, false);
                formatControl.SetTabVisible(FormatType.Border, true);
                formatControl.SetTabVisible(FormatType.Line, false);
                formatControl.SetTabVisible(FormatType.Area, true);
                formatControl.SetTabVisible(FormatType.Symbol, false);
            }
            else if (regABCPresentationControl1.MapLayer.Layer.Type == LayerType.PointMap)
            {
                //für PointLayer nur die Format-Registerkarte Area einblenden
                formatControl.SetTabVisible(FormatType.LabelText, false);
                formatControl.SetTabVisible(FormatType.Border, false);
                formatControl.SetTabVisible(FormatType.Line, false);
                formatControl.SetTabVisible(FormatType.Area, true);
                formatControl.SetTabVisible(FormatType.Symbol, false);
            }
        }

        #endregion


        #region Private-Methoden

        /// <summary>
        /// Makes neighbouring ranges share a bound, choosing the direction from the bounds mode. In
        /// example (0–10, 12–20, 25–30), WithHighLimit or WithNoLimit copies each next low upward,
        /// giving highs of 12, 25 and 30. All or WithLowLimit copies each previous high downward,
        /// giving lows of 0, 10 and 20. With fewer than two ranges, or with any other mode, nothing
        /// changes.
        /// </summary>
        private void checkRanges(AbcLimitedPresentationDescription ad)
        {
            //Obere Grenze einer Range muss immer der unteren Grenze der nächsten Range entsprechen!
            //Gibt es eine Lücke zwischen den Bereichen, dann wird diese gefüllt.
            if (ad.RangeBoundsMode == RangeBoundsMode.WithHighLimit || ad.RangeBoundsMode == RangeBoundsMode.WithNoLimit)
            {
                for (int i = 0; i < ad.Ranges.Length - 1; i++)
                {
                    ad.Ranges[i].HighValue = ad.Ranges[i + 1].LowValue;
                }
            }
            else if (ad.RangeBoundsMode == RangeBoundsMode.All || ad.RangeBoundsMode == RangeBoundsMode.WithLowLimit)
            {
                for (int i = 1; i < ad.Ranges.Length; i++)
                {
                    ad.Ranges[i].LowValue = ad.Ranges[i - 1].HighValue;
                }
            }
        }

        private void regABCLimitedPresentationControl1_AbcLimitedPresentationDescriptionChanged(int position)
        {
            try
            {
                // The page is disabled while the legend and histogram are refilled, and the
                // finally block enables it again even if refilling fails.
                this.Enabled = false;

                //Initialisierung der Controls, die sich in dem Register Distribution und Legende befinden
                initLegend();
                initHistogram();
            }
            catch (Exception e)
            {
                GuiTools.HandleUnexpectedException(this, e);
            }
            finally
            {
                this.Enabled = true;
            }
        }


        /// <summary>
        /// The layer, ranges, column key, bounds mode and layer type are refreshed on every call,
        /// whether or not the heights are rebuilt.
        /// </summary>
        private void initHistogram()
        {
            histogramControl1.MapLayer = regABCPresentationControl1.MapLayer;
            histogramControl1.Ranges = regABCPresentationControl1.AbcLimitedPresentationDescription.Ranges;
            histogramControl1.ColumnKey = regABCPresentationControl1.AbcLimitedPresentationDescription.ColumnKey;
            histogramControl1.RangeBoundsMode = regABCPresentationControl1.AbcLimitedPresentationDescription.RangeBoundsMode;
            histogramControl1.DrawLayerType = regABCPresentationControl1.MapLayer.Layer.Type;

            // The histogram heights are recomputed only on the first call or when the data or limit
            // column has changed. In every other case the stored heights, minimum and maximum are reused,
            // and only the ranges, column key and bounds mode are refreshed.
            if (histogramControl1.Heights == null || _LimitColumnKey != regABCPresentationControl1.AbcLimitedPresentationDescription.LimitColumnKey
                || _ColumnKey != regABCPresentationControl1.AbcLimitedPresentationDescription.ColumnKey)
            {
                //Die Anzahl der angezeigten Nachkommastellen
                histogramControl1.DecimalPlaces = 2;

                // The buffer has one entry per unit of the histogram's width, and CreateHistogram
                // fills it.
                uint[] heights = new uint[histogramControl1.HistogramWidth];
                // Because these are out parameters, CreateHistogram must assign them, so the -1
                // start values never reach the histogram.
                decimal min = -1;
                decimal max = -1;

                //Histogramm erstellen
                regABCPresentationControl1.MapLayer.Presentations.AbcLimited.CreateHistogram(
                    regABCPresentationControl1.AbcLimitedPresentationDescription.ColumnKey,
                    regABCPresentationControl1.AbcLimitedPresentationDescription.LimitColumnKey,
                    heights,
                    out min,
                    out max);

                //Histogramm ins Dialogfenster anzeigen
                histogramControl1.Heights = heights;
                histogramControl1.Minimum = min;
                histogramControl1.Maximum = max;
                // The data and limit columns are remembered only after a successful rebuild, so they can be
                // compared on the next change.
                _LimitColumnKey = regABCPresentationControl1.AbcLimitedPresentationDescription.LimitColumnKey;
                _ColumnKey = regABCPresentationControl1.AbcLimitedPresentationDescription.ColumnKey;
            }

            // The histogram is redrawn on every call, including when the cached heights are
            // reused.
            histogramControl1.RefreshHistogram();
        }

        /// <summary>
        /// Initialisiert das Legendе-Register.
        /// </summary>
        private void initLegend()
        {
            AbcLimitedPresentationDescription ad = regABCPresentationControl1.AbcLimitedPresentationDescription;

            // A legend counts as shown if the active presentation is of the Text type; otherwise
            // the layer's IsLegendVisible flag decides.
            bool show = false;

            //schauen, ob die Legend schon angezeigt wird
            if (regABCPresentationControl1.MapLayer.Presentations.ActivePresentation.Type == LayerPresentationType.Text)
            {
                show = true;
            }
            else
            {
                show = regABCPresentationControl1.MapLayer.IsLegendVisible;
            }

            //Text-Range-Container auffüllen (einzelne ControlArray's)
            legendControl1.init(ad.LegendRangeStrings,
                                regABCPresentationControl1.RangeStats);

            // The display settings are applied after init has filled the range strings and
            // statistics.
            legendControl1.ShowLegend = show;
            legendControl1.Title = ad.LegendTitle;
            legendControl1.TitleFont = ad.LegendTitleFont;
            legendControl1.SubTitle = ad.LegendSubtitle;
            legendControl1.SubTitleFont = ad.LegendSubtitleFont;
            legendControl1.CategoryFont = ad.LegendRangeStringsFont;
            legendControl1.UseDefaultText = ad.UseDefaultLegendText;
            legendControl1.ShowObjectCount = ad.ShowLegendObjectCounts;
            legendControl1.LegendColumnCount = ad.LegendColumns;
        }


        /// <summary>
        /// Handles a legend edit in one of two ways. If default text has just been switched on (the
        /// legend tab says yes, the description still says no), the layer's default texts are
        /// fetched and pushed into the legend tab. Otherwise the user's texts are copied into the
        /// description. Example: ticking default text loads the defaults once; later edits find
        /// both flags true and take the else branch.
        /// </summary>
        private void legendControl1_LegendChanged(object sender, EventArgs e)
        {
            try
            {
                //Zuerst einen Klon von der AbcLimitedPresentationDescription erstellen.
                //Es kann aber nicht eine Kopie von AbcLimitedPresentationDescription erstellt werden, da einige Eigenschaften geändert wurden
                AbcLimitedPresentationDescription ad = regABCPresentationControl1.AbcLimitedPresentationDescription;

                if (legendControl1.UseDefaultText && !ad.UseDefaultLegendText)
                {
                    ad = regABCPresentationControl1.MapLayer.Presentations.AbcLimited.GetDefaultLegendTexts(ad);
                    legendControl1.Title = ad.LegendTitle;
                    legendControl1.SubTitle = ad.LegendSubtitle;
                    legendControl1.SetCategoryStrings(ad.LegendRangeStrings);
                }
                else
                {
                    ad.LegendRangeStrings = legendControl1.GetCategoryStrings();
                    ad.LegendTitle = legendControl1.Title;
                    ad.LegendSubtitle = legendControl1.SubTitle;
                }

                ad.LegendTitleFont = legendControl1.TitleFont;
                ad.LegendSubtitleFont = legendControl1.SubTitleFont;
                ad.LegendRangeStringsFont = legendControl1.CategoryFont;
                ad.LegendColumns = legendControl1.LegendColumnCount;
                ad.ShowLegendObjectCounts = legendControl1.ShowObjectCount;
                // Updated last, so the next legend change compares against the new state.
                ad.UseDefaultLegendText = legendControl1.UseDefaultText;

                // The updated description is handed back to the data control, which keeps it for
                // the next apply.
                regABCPresentationControl1.AbcLimitedPresentationDescription = ad;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        #endregion
    }
}
