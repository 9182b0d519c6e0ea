/*
 * Builds the legend content for a chart layer and handles edits made to legend text.
 * GetLegendBlock puts the title and subtitle lines first, then one block per partial chart from
 * GetPartialLegendBlock. Each partial block is a table whose first column is a sample shape from
 * CreateSignatureBlock, followed by the caption segments found by splitting each column caption on
 * '#'. Some chart types add a cube unit row or a size illustration below the table. Each text
 * block carries a delegate from CreateLegendTextCallback that writes the edited text back inside
 * an owner transaction. The rest reports symbol resources, which per-object styles the layer uses,
 * and the lowest file version able to hold these settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SymeLor.GeoMarketing.Interfaces;
using SymeLor.GeoMarketing.LowLevelBackend;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Backend.Renderers
{
    public partial class ChartRenderer : IBackendRenderer, ILayerRenderer, IUndoSubject, IDisposable, IEventSource
    {
        /// <summary>
        /// Works out the size of a chart size sample for the legend, or returns (-1, -1) when the
        /// chart type or compare mode gets no sample. Width is a multiple of the font size plus the
        /// measured width of a sample number. Height is a multiple of the font size alone. For
        /// example, with font size 10 and a sample text width of 80, SingleSymbol gives (6*10+80,
        /// 5*10) = (140, 50). The casts to int truncate the fractions.
        /// </summary>
        internal Size GetLegendSizeIllustrationSize(ref ChartDescription cd, FontDescription legendItemFont)
        {
            // A wide sample number is measured so the width leaves room for value labels beside
            // the illustration. Only the width of the resulting rectangle is used.
            RectF bounds = DrawManager.GetLayoutTextBoundingRect(new PointF(), 0, "1,234,567,890", ContentAlignment.MiddleRight, legendItemFont);
            float width = bounds.AbsWidth;
            switch (cd.Type)
            {
                case ChartType.SingleSymbol:
                case ChartType.ScaledSphere:
                    return new Size((int)(6 * legendItemFont.Size + width), (int)(5 * legendItemFont.Size));
                case ChartType.AreaStripedTriangle:
                case ChartType.TriangleSqrt:
                    // For these types a size sample is offered only in InColumn compare mode;
                    // any other mode returns the no-sample marker.
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)((5 / SIN_PI_3 + 1) * legendItemFont.Size + width), (int)(5 * legendItemFont.Size));
                case ChartType.ScaledCube:
                    return new Size((int)(5.5 * legendItemFont.Size + width), (int)(4.5 * legendItemFont.Size));
                case ChartType.Block:
                case ChartType.Pillar:
                case ChartType.Stacked:
                case ChartType.StackedSqrt:
                case ChartType.Ring:
                case ChartType.RingSqrt:
                case ChartType.Stacked3D:
                case ChartType.StackedSqrt3D:
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)(6 * legendItemFont.Size + width), (int)(5 * legendItemFont.Size));
                case ChartType.HalfPie2D:
                case ChartType.KlaiberSqrt:
                case ChartType.Annular:
                case ChartType.AnnularSqrt:
                case ChartType.HalfSegments2D:
                case ChartType.KlaiberSqrt3D:
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)(3.5 * legendItemFont.Size + width), (int)(5 * legendItemFont.Size));
                case ChartType.StackedResult:
                case ChartType.RingResult:
                case ChartType.StackedResult3D:
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)(7 * legendItemFont.Size + width), (int)(3 * legendItemFont.Size));
                case ChartType.KlaiberResult:
                case ChartType.AnnularResult:
                case ChartType.KlaiberResult3D:
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)(4 * legendItemFont.Size + width), (int)(3 * legendItemFont.Size));
                case ChartType.GridColored:
                case ChartType.BarsSymbol:
                case ChartType.GridLinear:
                case ChartType.GridLog:
                case ChartType.BarColored:
                case ChartType.BarUnified:
                case ChartType.BarContinous:
                case ChartType.ColorGrid:
                case ChartType.GridColored3D:
                case ChartType.GridLinear3D:
                case ChartType.GridLog3D:
                case ChartType.BarColored3D:
                case ChartType.BarUnified3D:
                case ChartType.BarContinous3D:
                case ChartType.ColorGrid3D:
                case ChartType.BlockGrid:
                case ChartType.PillarGrid:
                case ChartType.PillarSqrtGrid:
                case ChartType.TriangleGrid:
                    if (cd.CompareType != ChartCompareType.InColumn)
                        return new Size(-1, -1);
                    return new Size((int)(2.25f * legendItemFont.Size + width), (int)(5 * legendItemFont.Size));
            }
            // Chart types not listed above, such as Klaiber2D and the cube types, fall through to
            // the no-sample marker.
            return new Size(-1, -1);
        }
        /// <summary>
        /// Returns a delegate that writes edited legend text back into the chart data, or null when
        /// the indices name no editable text. chartPart -2 selects the title and -1 the subtitle;
        /// field and part are ignored for both. chartPart 0 or more selects a partial chart; field
        /// then selects a column caption, and part selects either the whole caption (negative) or
        /// one of its '#'-separated segments. The index checks run when the delegate is created.
        /// The disposed check runs each time the delegate is called.
        /// </summary>
        public MapLegendTextEditInfo.UpdateTextDelegate CreateLegendTextCallback(int chartPart, int field, int part)
        {
            if (chartPart < _data.PartialCharts.Length && chartPart >= -2)
            {
                // The range check above lets -2 and -1 through even when there are no partial
                // charts, so title and subtitle callbacks can always be created.
                if (chartPart == -2)
                {
                    return (newText) =>
                    {
                        if (_disposed)
                        {
                            throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                        }
                        Transaction transaction = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try
                        {
                            // The order of steps matters: the write lock is taken, a
                            // LegendSettingsChanged event is fired with false before the change,
                            // and the memento is saved before any field is touched, so the
                            // transaction holds the prior state for undo. Every manual edit also
                            // switches off automatic legend adjustment. A second event is then
                            // fired with true after the change.
                            _owner.WriteLock(transaction);
                            EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, false);
                            transaction.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendTitle = newText;
                            EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, true);
                        }
                        catch
                        {
                            // On any exception the owner's transaction is rolled back and the
                            // exception is rethrown to the caller of the delegate.
                            _owner.RollbackTransaction();
                            throw;
                        }
                        finally
                        {
                            _owner.CommitTransaction();
                        }
                    };
                }
                else if (chartPart == -1)
                {
                    // Same sequence as the title callback, but the edit targets the subtitle.
                    return (newText) =>
                    {
                        if (_disposed)
                        {
                            throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                        }
                        Transaction transaction = _owner.StartAndGetTransaction("TA_SetLegendItem");
                        try
                        {
                            _owner.WriteLock(transaction);
                            EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, false);
                            transaction.SaveObjectMemento(this);
                            _data.AdjustLegendAutomatically = false;
                            _data.LegendSubtitle = newText;
                            EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, true);
                        }
                        catch
                        {
                            _owner.RollbackTransaction();
                            throw;
                        }
                        finally
                        {
                            _owner.CommitTransaction();
                        }
                    };
                }
                // An out-of-range field leads to the final return of null, so no callback is
                // created for a caption that does not exist.
                if (field >= 0 && field < _data.PartialCharts[chartPart].ColumnCaptions.Length)
                {
                    // A negative part replaces the whole caption, including any '#' separators it
                    // holds.
                    if (part < 0)
                    {
                        return (newText) =>
                        {
                            if (_disposed)
                            {
                                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                            }
                            Transaction transaction = _owner.StartAndGetTransaction("TA_SetLegendItem");
                            try
                            {
                                _owner.WriteLock(transaction);
                                EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, false);
                                transaction.SaveObjectMemento(this);
                                _data.AdjustLegendAutomatically = false;
                                _data.PartialCharts[chartPart].ColumnCaptions[field] = newText;
                                EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, true);
                            }
                            catch
                            {
                                _owner.RollbackTransaction();
                                throw;
                            }
                            finally
                            {
                                _owner.CommitTransaction();
                            }
                        };
                    }
                    else
                    {
                        // Segments are counted once here to reject a part index past the end. For
                        // example, caption "A#B" has two segments, so part 2 returns null.
                        string[] colCaps = _data.PartialCharts[chartPart].ColumnCaptions[field].Split(new char[] { '#' });
                        if (part >= colCaps.Length)
                            return null;
                        return (newText) =>
                        {
                            if (_disposed)
                            {
                                throw new ObjectDisposedException(MethodBase.GetCurrentMethod().DeclaringType.FullName);
                            }
                            Transaction transaction = _owner.StartAndGetTransaction("TA_SetLegendItem");
                            try
                            {
                                _owner.WriteLock(transaction);
                                EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, false);
                                transaction.SaveObjectMemento(this);
                                _data.AdjustLegendAutomatically = false;
                                // The caption is split again at call time so that the edit applies
                                // to the current text. For example, with caption "A#B#C", part 1
                                // and new text "X", the stored caption becomes "A#X#C". If the new
                                // text itself holds '#', the caption gains extra segments.
                                string[] tempColCaps = _data.PartialCharts[chartPart].ColumnCaptions[field].Split(new char[] { '#' });
                                tempColCaps[part] = newText;
                                _data.PartialCharts[chartPart].ColumnCaptions[field] = String.Join("#", tempColCaps);
                                EventHub.FireEvent(transaction, this, EventHub.EventType.LegendSettingsChanged, true);
                            }
                            catch
                            {
                                _owner.RollbackTransaction();
                                throw;
                            }
                            finally
                            {
                                _owner.CommitTransaction();
                            }
                        };
                    }
                }
            }
            // Reached for a chartPart outside -2 to Length-1 or for an invalid field.
            return null;
        }
        /// <summary>
        /// Builds the top-level group in the order title, subtitle, then partial charts. The title
        /// and subtitle are added only when their text is non-empty. skinItem and effectiveScale
        /// are not read here.
        /// </summary>
        public MapLegendBlock GetLegendBlock(MapItem skinItem, float effectiveScale)
        {
            GroupLegendBlock group = new GroupLegendBlock();
            if (!String.IsNullOrEmpty(_data.LegendTitle))
            {
                // The -2 and -1 callbacks ignore field and part, so passing 0, 0 has no effect.
                group.AddChild(new TextLegendBlock(_data.LegendTitle, LegendTextStyle.Title, StringAlignment.Near, CreateLegendTextCallback(-2, 0, 0)));
            }
            if (!String.IsNullOrEmpty(_data.LegendSubtitle))
            {
                group.AddChild(new TextLegendBlock(_data.LegendSubtitle, LegendTextStyle.Subtitle, StringAlignment.Near, CreateLegendTextCallback(-1, 0, 0)));
            }
            for (int i = 0; i < _data.PartialCharts.Length; i++)
            {
                group.AddChild(GetPartialLegendBlock(i));
            }
            return group;
        }

        /// <summary>
        /// Klaiber types get their own fixed layout. Every other type gets a table with one row per
        /// column caption, in which cell 0 holds the signature and cells 1 to n hold that caption's
        /// '#'-segments. Some types then wrap that table in a group with an extra row.
        /// </summary>
        private MapLegendBlock GetPartialLegendBlock(int partIndex)
        {
            ChartDescription cd = _data.PartialCharts[partIndex];
            switch (cd.Type)
            {
                // Klaiber2D needs at least two column captions and KlaiberResultColored needs
                // three, plus one brush. These use whole captions, so their callbacks pass part
                // -1.
                case ChartType.Klaiber2D:
                    return new KlaiberLegendBlock(cd.Brushes[0], cd.ColumnCaptions[0], cd.ColumnCaptions[1], null, CreateLegendTextCallback(partIndex, 0, -1), CreateLegendTextCallback(partIndex, 1, -1), null);
                case ChartType.KlaiberResultColored:
                    return new KlaiberLegendBlock(cd.Brushes[0], cd.ColumnCaptions[0], cd.ColumnCaptions[1], cd.ColumnCaptions[2], CreateLegendTextCallback(partIndex, 0, -1), CreateLegendTextCallback(partIndex, 1, -1), CreateLegendTextCallback(partIndex, 2, -1));
            }
            List<String[]> columnCaptions = new List<string[]>();
            // The widest caption sets the table width. Rows with fewer segments leave their
            // trailing cells unset.
            int maxseg = 0;
            for (int i = 0; i < cd.ColumnCaptions.Length; i++)
            {
                string[] colCaps = cd.ColumnCaptions[i].Split(new char[] { '#' });
                maxseg = Math.Max(colCaps.Length, maxseg);
                columnCaptions.Add(colCaps);
            }
            // The extra column is for the signature. For example, captions "A" and "B#C" give
            // maxseg 2 and a table of 2 rows by 3 columns; row 0 fills only cell 1.
            TableLegendBlock fields = new TableLegendBlock(cd.ColumnCaptions.Length, maxseg + 1, 1);
            for (int i = 0; i < cd.ColumnCaptions.Length; i++)
            {
                // For chart types that CreateSignatureBlock does not list, the signature cell
                // receives null.
                fields.SetChild(i, 0, CreateSignatureBlock(cd.Brushes, cd.Symbols, i, cd.Type));
                for (int j = 0; j < columnCaptions[i].Length; j++)
                {
                    // Each segment gets its own callback with index j, so editing it rewrites only
                    // that segment of caption i.
                    fields.SetChild(i, j + 1, new TextLegendBlock(columnCaptions[i][j], LegendTextStyle.Text, StringAlignment.Near, CreateLegendTextCallback(partIndex, i, j)));
                }
            }

            MapLegendBlock block = fields;
            switch (cd.Type)
            {
                // Cube charts add a row with a default cube sample and the number of units one
                // cube stands for.
                case ChartType.CubeA:
                case ChartType.CubeB:
                    TableLegendBlock cb = new TableLegendBlock(1, 2, 1);
                    cb.SetChild(0, 0, new BrushLegendBlock(BrushDescription.CreateDefault(), true, false));
                    // The "n" format prints the value with group separators and the current
                    // culture's default number of decimals.
                    cb.SetChild(0, 1, new TextLegendBlock("= " + _data.PartialCharts[partIndex].UnitsPerCube.ToString("n"), LegendTextStyle.Text, StringAlignment.Near, null));

                    GroupLegendBlock glb = new GroupLegendBlock();
                    glb.AddChild(fields);
                    glb.AddChild(cb);

                    block = glb;
                    break;
                case ChartType.CubeSqrtA:
                case ChartType.CubeResultA:
                case ChartType.CubeSqrtB:
                    TableLegendBlock csb = new TableLegendBlock(1, 2, 1);
                    // These cube variants use the CubeBrushLegendBlock sample instead of the
                    // BrushLegendBlock one used just above.
                    csb.SetChild(0, 0, new CubeBrushLegendBlock(BrushDescription.CreateDefault(), false));
                    csb.SetChild(0, 1, new TextLegendBlock("= " + _data.PartialCharts[partIndex].UnitsPerCube.ToString("n"), LegendTextStyle.Text, StringAlignment.Near, null));

                    GroupLegendBlock gbb = new GroupLegendBlock();
                    gbb.AddChild(fields);
                    gbb.AddChild(csb);

                    block = gbb;
                    break;
                default:
                    // The size is computed only to see whether this type and compare mode get an
                    // illustration, which is the case when the width is not -1. The default font
                    // is used for this test, and the size itself is not kept.
                    Size iSize = GetLegendSizeIllustrationSize(ref cd, FontDescription.CreateDefault());

                    if (iSize.Width >= 0)
                    {
                        ChartSizeIllustrationBlock csib = new ChartSizeIllustrationBlock(this, partIndex, cd);
                        GroupLegendBlock gb = new GroupLegendBlock();
                        gb.AddChild(fields);
                        gb.AddChild(csib);

                        block = gb;
                    }
                    break;
            }
            return block;
        }
        /// <summary>
        /// Chooses the sample shape shown beside caption index for a chart type. Brush-based shapes
        /// read brushes[index]. BarsSymbol and SingleSymbol read symbols[index] instead, so that
        /// array must be long enough for those types. Any other type returns null.
        /// </summary>
        public SignatureLegendBlock CreateSignatureBlock(BrushDescription[] brushes, SymbolDescription[] symbols, int index, ChartType type)
        {
            switch (type)
            {
                case ChartType.GridColored:
                case ChartType.GridLinear:
                case ChartType.GridLog:
                case ChartType.BarColored:
                case ChartType.BarUnified:
                case ChartType.BarContinous:
                case ChartType.ColorGrid:
                case ChartType.GridColored3D:
                case ChartType.GridLinear3D:
                case ChartType.GridLog3D:
                case ChartType.BarColored3D:
                case ChartType.BarUnified3D:
                case ChartType.BarContinous3D:
                case ChartType.ColorGrid3D:
                case ChartType.CubeA:
                case ChartType.CubeB:
                case ChartType.BlockGrid:
                case ChartType.PillarGrid:
                case ChartType.PillarSqrtGrid:
                case ChartType.TriangleGrid:
                case ChartType.AreaStripedTriangle:
                case ChartType.TriangleSqrt:
                case ChartType.Block:
                case ChartType.Pillar:
                    return new BrushLegendBlock(brushes[index], true, false);
                case ChartType.CubeSqrtA:
                case ChartType.CubeResultA:
                case ChartType.CubeSqrtB:
                // ScaledCube is grouped with the cube types here, although
                // GetLegendSizeIllustrationSize treats it separately.
                case ChartType.ScaledCube:
                    return new CubeBrushLegendBlock(brushes[index], false);

                case ChartType.Stacked:
                case ChartType.StackedSqrt:
                case ChartType.StackedResult:
                case ChartType.HalfPie2D:
                case ChartType.KlaiberSqrt:
                case ChartType.KlaiberResult:
                case ChartType.Stacked3D:
                case ChartType.StackedSqrt3D:
                case ChartType.StackedResult3D:
                case ChartType.HalfSegments2D:
                case ChartType.KlaiberSqrt3D:
                case ChartType.KlaiberResult3D:
                    return new PieBrushLegendBlock(brushes[index]);

                case ChartType.Ring:
                case ChartType.RingSqrt:
                case ChartType.RingResult:
                case ChartType.Annular:
                case ChartType.AnnularSqrt:
                case ChartType.AnnularResult:
                    return new RingBrushLegendBlock(brushes[index]);

                case ChartType.Circle:
                case ChartType.CircleSqrt:
                    return new SphereBrushLegendBlock(brushes[index], false);

                // ScaledSphere passes true where Circle and CircleSqrt pass false.
                case ChartType.ScaledSphere:
                    return new SphereBrushLegendBlock(brushes[index], true);

                case ChartType.BarsSymbol:
                case ChartType.SingleSymbol:
                    // The symbol sample also gets the owner's project.
                    return new SymbolLegendBlock(symbols[index], _owner.Project, false);

                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Marks the key of every symbol used by any partial chart as true in usedResources. A key
        /// that is already present is simply overwritten. Any symbol that is not yet bound is bound
        /// through the project first, in place in the chart data, so that its SymbolKey can be
        /// read.
        /// </summary>
        public void GetUsedResources(Dictionary<string, bool> usedResources)
        {
            for (int i = 0; i < _data.PartialCharts.Length; i++)
            {
                for (int j = 0; j < _data.PartialCharts[i].Symbols.Length; j++)
                {
                    if (!_data.PartialCharts[i].Symbols[j].IsBound)
                        _owner.Project.BindSymbol(ref _data.PartialCharts[i].Symbols[j]);

                    usedResources[_data.PartialCharts[i].Symbols[j].SymbolKey] = true;
                }
            }
        }
        public bool UsesIndividualPens
        {
            get
            {
                // This is equivalent to DrawObjects && layer type != Point, so any non-point layer
                // that draws objects uses individual pens.
                return !(!_data.DrawObjects || _layer.Type == LayerType.Point);
            }
        }
        public bool UsesIndividualBrushes
        {
            get
            {
                // Individual brushes apply only to Standard layers that draw objects and are not
                // drawn transparent.
                return _layer.Type == LayerType.Standard && _data.DrawObjects && !_data.DrawTransparent;
            }
        }
        public bool UsesIndividualSymbols
        {
            get
            {
                // Point layers use individual symbols in place of the individual pens excluded
                // above.
                return _data.DrawObjects && _layer.Type == LayerType.Point;
            }
        }
        /// <summary>
        /// Converts a label position from layout space to geographic coordinates through
        /// Map.LayoutToGeo. The out flag is discarded, and unsortedIndex is not read.
        /// </summary>
        public Point UnprojectLabelPoint(int unsortedIndex, Point labelPoint, IProjection projection, Transformation transformation)
        {
            bool unused;
            return Map.LayoutToGeo(projection, transformation, labelPoint, out unused);
        }
        public bool SupportsAttributeQuery
        {
            get { return false; }
        }
        /// <summary>
        /// Only the cached extrema are discarded here; this class holds no other references to
        /// refresh.
        /// </summary>
        public void UpdateReferences()
        {
            UncacheExtrema();
        }
        /// <summary>
        /// Starts from 0x0100 and raises the result with Math.Max for each feature found, so the
        /// highest requirement wins. For example, any partial chart with a Y axis or X-axis labels
        /// needs at least 0x0D00, and DrawTransparent being false raises it to 0x0E00 whatever the
        /// axes are. A null PartialCharts array skips the axis check.
        /// </summary>
        public virtual UInt16 GetMinimumVersion(bool keepLow)
        {
            UInt16 minVersion = 0x0100;
            if (_data.PartialCharts != null)
            {
                foreach (var cd in _data.PartialCharts)
                {
                    if ((cd.DrawYAxis || cd.XAxisLabelType != ChartLabelType.None))
                        minVersion = Math.Max(minVersion, (UInt16)0x0D00);
                }
            }

            if (!_data.DrawTransparent)
                minVersion = Math.Max(minVersion, (UInt16)0x0E00);

            return minVersion;
        }
        /// <summary>
        /// Reads a value as a decimal, mapping both a null column and a null value in a nullable
        /// column to 0. Because of this, a missing value and a true zero cannot be told apart
        /// afterwards.
        /// </summary>
        private static decimal GetColumnValue(Column col, int objIndex)
        {
            if (col == null)
                return 0;
            else
                return col.IsNullable_Impl && col.IsNull_Impl(objIndex) ? 0 : col.GetValueAsDecimal(objIndex);
        }
    }

}
