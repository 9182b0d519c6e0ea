/*
 * Shows and edits the attribute values, bounding limits, label placement and point position of the
 * selected map-layer object or objects, inside a host control the caller supplies. Init and the
 * three Init…Controls methods wire up the caller's viewer, panel and input controls.
 * DisplaySettings then fills those controls from the layer and copies the editable values into one
 * shared LayerElementSettingsControlData. Edits flow back into that copy through the viewer
 * callback and the input handlers, and each one passes the copy to DirtyChecker. ApplySettings
 * writes the copy into the layer inside one transaction, and DisplaySettingsChanged redisplays
 * when it is called for the shown layer. Coordinates are held as integers scaled by 1,000,000 and
 * shown divided by that factor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using LayerType = SymeLor.GeoMarketing.Api.LayerType;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Gui;
using System.Globalization;

namespace SymeLor.GeoMarketing.Gui.Presentations.CommonControls.OtherSettings
{
    /// <summary>
    /// Klasse für die Überlagerungselementeeinstellungen.
    /// </summary>
    internal class CommonLayerElementSettings
    {
        #region members, properties and methods

        /// <summary>
        /// Shown in place of the editing panel when nothing is selected; setControlVisible fills in
        /// its text.
        /// </summary>
        private Label _lblNothingSelected = new Label();

        /// <summary>
        /// Set at the start of every DisplaySettings call, even when that call then returns false;
        /// ApplySettings and DisplaySettingsChanged act on whatever it holds.
        /// </summary>
        private MapLayer _mapLayer = null;
        /// <summary>
        /// Der zugehörige MapLayer.
        /// </summary>
        public MapLayer MapLayer
        {
            get { return _mapLayer; }
        }

        /// <summary>
        /// -1 means no single object; the multi-selection overload also sets it to -1.
        /// </summary>
        private int _objectKey = -1;
        /// <summary>
        /// Der zugehörige Objekt-Key.
        /// </summary>
        public int ObjectKey
        {
            get { return _objectKey; }
        }
        private int[] _objectKeys = null;

        /// <summary>
        /// Working copy of the edits: column values in Data plus LabelPoint, LabelAngle and
        /// PointPosition. The handlers change it, DirtyChecker receives it after each change, and
        /// ApplySettings writes it back to the layer.
        /// </summary>
        private LayerElementSettingsControlData _data = new LayerElementSettingsControlData();

        private LayerObjectDataViewer _dataViewer = null;
        private Panel _pnlControlContainer = null;

        // Controls for Limits
        private TextBox _tbEast = null;
        private TextBox _tbWest = null;
        private TextBox _tbNorth = null;
        private TextBox _tbSouth = null;

        // Controls for Label
        private TextBox _tbLabelLat = null;
        private TextBox _tbLabelLong = null;
        private NumericUpDown _nudLabelAngle = null;

        // Controls for Point Position
        private TextBox _tbPointPositionLat = null;
        private TextBox _tbPointPositionLong = null;

        // control to work on
        private Control _control = null;


        /// <summary>
        /// Must run before any other member, because setControlVisible replaces the children of
        /// control. ObjectDataChanged is registered so that edits made in the viewer land in _data.
        /// DisplaySettings(null, -1) then starts the host on the nothing-selected label.
        /// </summary>
        public void Init(LayerObjectDataViewer dataViewer, Panel pnlControlContainer, Control control)
        {
            _dataViewer = dataViewer;
            _pnlControlContainer = pnlControlContainer;
            _control = control;
            _lblNothingSelected.TextAlign = ContentAlignment.MiddleCenter;
            dataViewer.DataChangedMethod = new LayerObjectDataViewer.DataChangedDelegate(ObjectDataChanged);
            DisplaySettings(null, -1);
        }

        /// <summary>
        /// These boxes are display-only: DisplaySettings writes them and nothing here reads them
        /// back. They must be set before a polygon or line layer is displayed, because those fields
        /// are used without null checks.
        /// </summary>
        public void InitLimitControls(TextBox tbEast, TextBox tbWest, TextBox tbNorth, TextBox tbSouth)
        {
            _tbEast = tbEast;
            _tbWest = tbWest;
            _tbNorth = tbNorth;
            _tbSouth = tbSouth;
            _tbEast.ForeColor = SystemColors.GrayText;
            _tbWest.ForeColor = SystemColors.GrayText;
            _tbNorth.ForeColor = SystemColors.GrayText;
            _tbSouth.ForeColor = SystemColors.GrayText;
        }

        /// <summary>
        /// The 0 to 360 range must be in place before DisplaySettings assigns an angle, since
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum. Both
        /// text boxes share the character filter and commit on Enter or on losing focus. Needed
        /// before any layer whose type is not Undefined is displayed.
        /// </summary>
        public void InitLabelControls(TextBox tbLabelLat, TextBox tbLabelLong, NumericUpDown nudLabelAngle)
        {
            _tbLabelLat = tbLabelLat;
            _tbLabelLong = tbLabelLong;
            _nudLabelAngle = nudLabelAngle;
            _nudLabelAngle.Minimum = 0;
            _nudLabelAngle.Maximum = 360;
            _tbLabelLat.KeyPress += new KeyPressEventHandler(handle_NumericTextBox_KeyPress);
            _tbLabelLat.LostFocus += new EventHandler(handle_tbLabelLat_LostFocus);
            _tbLabelLat.KeyDown += new KeyEventHandler(handle_tbLabelLat_KeyDown);

            _tbLabelLong.KeyPress += new KeyPressEventHandler(handle_NumericTextBox_KeyPress);
            _tbLabelLong.LostFocus += new EventHandler(handle_tbLabelLong_LostFocus);
            _tbLabelLong.KeyDown += new KeyEventHandler(handle_tbLabelLong_KeyDown);
            _nudLabelAngle.ValueChanged += new EventHandler(handle_nudLabelAngle_ValueChanged);
        }

        /// <summary>
        /// Same wiring as the label boxes; needed before a point layer is displayed.
        /// </summary>
        public void InitPointPositionControls(TextBox tbLat, TextBox tbLong)
        {
            _tbPointPositionLat = tbLat;
            _tbPointPositionLong = tbLong;
            _tbPointPositionLat.KeyPress += new KeyPressEventHandler(handle_NumericTextBox_KeyPress);
            _tbPointPositionLat.LostFocus += new EventHandler(handle_tbPointPositionLat_LostFocus);
            _tbPointPositionLat.KeyDown += new KeyEventHandler(handle_tbPointPositionLat_KeyDown);

            _tbPointPositionLong.KeyPress += new KeyPressEventHandler(handle_NumericTextBox_KeyPress);
            _tbPointPositionLong.LostFocus += new EventHandler(handle_tbPointPositionLong_LostFocus);
            _tbPointPositionLong.KeyDown += new KeyEventHandler(handle_tbPointPositionLong_KeyDown);
        }


        /// <summary>
        /// Einstellungen anzeigen.
        /// </summary>
        /// <param name="mapLayer">Der zugehörige MapLayer.</param>
        /// <param name="objectKey">Der zugehörige Objekt-Key.</param>
        /// <returns>DisplaySettings erfolgreich?</returns>
        public bool DisplaySettings(MapLayer mapLayer, int objectKey)
        {
            _mapLayer = mapLayer;
            _objectKey = objectKey;
         
            // A null layer or key -1 is the nothing-selected case: the label replaces the panel
            // and the method reports false.
            if (mapLayer == null || objectKey == -1)
            {
                setControlVisible(_lblNothingSelected);
                return false;
            }

            setControlVisible(_pnlControlContainer);

            // An unknown key returns false after the panel is already shown, so its controls keep
            // the values of the previously shown object.
            int objIndex = mapLayer.Layer.GetObjectIndex(objectKey);
            if(objIndex == -1) return false;
                   
            // The viewer and _data are filled from the same object, and edits in the viewer come
            // back through ObjectDataChanged.
            _dataViewer.SetObject(mapLayer.Layer, objectKey);
            _data.InitTableDataFrom(mapLayer.Layer, objIndex);

            if (_mapLayer.Layer.Type == LayerType.Polygon || _mapLayer.Layer.Type == LayerType.Line)
            {
                // Grenzopunkte
                GeoBox box = mapLayer.Layer.GetGeoObjectBox(objIndex);
                // Example: North 52500000 becomes 52.5 and shows as "52.500000", with the current
                // culture's decimal separator.
                _tbNorth.Text = ((double)box.North / 1000000).ToString("f6");
                _tbSouth.Text = ((double)box.South / 1000000).ToString("f6");
                // When UseBackBox is set, east and west come from BackEast and BackWest; north and
                // south always come from the main box.
                if (box.UseBackBox)
                {
                    _tbEast.Text = ((double)box.BackEast / 1000000).ToString("f6");
                    _tbWest.Text = ((double)box.BackWest / 1000000).ToString("f6");
                }
                else
                {
                    _tbEast.Text = ((double)box.East / 1000000).ToString("f6");
                    _tbWest.Text = ((double)box.West / 1000000).ToString("f6");
                }
            }

            // Beschriftung
            if (_mapLayer.Layer.Type != LayerType.Undefined)
            {
                Point labelPoint = mapLayer.GetLabelPoint(objectKey);
                float labelAngle = mapLayer.GetLabelDescription(objectKey).Angle;
                // ToString() has no format here, so 8500000 shows as "8.5" rather than "8.500000".
                _tbLabelLong.Text = ((double)labelPoint.X / 1000000).ToString();
                _tbLabelLat.Text = ((double)labelPoint.Y / 1000000).ToString();
                // Assigning Value raises ValueChanged, so handle_nudLabelAngle_ValueChanged
                // already stores the angle and calls DirtyChecker.DataChanged at this point. The
                // ReadOnly resets below undo the locking done by the multi-selection overload.
                _nudLabelAngle.Value = (decimal)labelAngle;
                _tbLabelLong.ReadOnly = false;
                _tbLabelLat.ReadOnly = false;
                _nudLabelAngle.ReadOnly = false;
                _data.LabelPoint = labelPoint;
                _data.LabelAngle = labelAngle;
            }

            if (_mapLayer.Layer.Type == LayerType.Point)
            {
                // A point object's position is the first coordinate of its first part.
                Point position = _mapLayer.Layer.GetGeoObjectCoordinates(objIndex)[0][0];
                _tbPointPositionLong.Text = ((double)position.X / 1000000).ToString("f6");
                _tbPointPositionLat.Text = ((double)position.Y / 1000000).ToString("f6");
                _tbPointPositionLong.ReadOnly = false;
                _tbPointPositionLat.ReadOnly = false;
                _data.PointPosition = position;
            }

            // Runs after every field of _data has been refreshed, so the data it receives matches
            // what the controls now show.
            DirtyChecker.SetInitialData(_data);

            return true;
        }


        /// <summary>
        /// Einstellungen anzeigen (für Multiselektion).
        /// </summary>
        /// <param name="mapLayer">Der zugehörige MapLayer.</param>
        /// <param name="objectIndices">Die zugehörigen Objekt-Indizes.</param>
        /// <returns>DisplaySettings erfolgreich?</returns>
        public bool DisplaySettings(MapLayer mapLayer, int[] objectIndices)
        {
            _mapLayer = mapLayer;
            // No single object applies, so ApplySettings and DisplaySettingsChanged see -1 after a
            // multi-selection.
            _objectKey = -1;

            if (mapLayer == null || objectIndices == null || objectIndices.Length == 0)
            {
                setControlVisible(_lblNothingSelected);
                return false;
            }
            // One index is turned into its key and handed to the single-object overload, so a
            // single selected object gets the full editor.
            if (objectIndices.Length == 1)
                return DisplaySettings(mapLayer, _mapLayer.Layer.GetObjectKey_AllowInvalidIndex(objectIndices[0]));

            setControlVisible(_pnlControlContainer);
            _dataViewer.SetObjects(mapLayer.Layer, objectIndices);

            if (_mapLayer.Layer.Type == LayerType.Polygon || _mapLayer.Layer.Type == LayerType.Line)
            {
                // Grenzopunkte anzeigen (bezieht sich auf alle selektierten Objekten)
                GeoBox box = new GeoBox();
                // The box spans all selected objects; it replaces the freshly constructed GeoBox.
                box = _mapLayer.Layer.GetGeoObjectBox(objectIndices);
                _tbNorth.Text = ((double)box.North / 1000000).ToString("f6");
                _tbSouth.Text = ((double)box.South / 1000000).ToString("f6");     
                if (box.UseBackBox)
                {
                    _tbEast.Text = ((double)box.BackEast / 1000000).ToString("f6");
                    _tbWest.Text = ((double)box.BackWest / 1000000).ToString("f6");
                }
                else
                {
                    _tbEast.Text = ((double)box.East / 1000000).ToString("f6");
                    _tbWest.Text = ((double)box.West / 1000000).ToString("f6");
                }
            }

            // Beschriftung --> muss deaktiviert werden (Punkt kann bei mehreren selektierten Objekten nicht bestimmt werden)
            if (_mapLayer.Layer.Type != LayerType.Undefined)
            {
                // Setting Value to 0 raises ValueChanged, which writes 0 into _data.LabelAngle.
                _tbLabelLong.Text = "";
                _tbLabelLat.Text = "";
                _nudLabelAngle.Value = 0;
                _tbLabelLong.ReadOnly = true;
                _tbLabelLat.ReadOnly = true;
                _nudLabelAngle.ReadOnly = true;
            }
            // Punktposition --> muss deaktiviert werden (Punktposition kann bei mehreren selektierten Objekten nicht bestimmt werden)
            if (_mapLayer.Layer.Type == LayerType.Point)
            {
                _tbPointPositionLong.Text = "";
                _tbPointPositionLat.Text = "";
                _tbPointPositionLong.ReadOnly = true;
                _tbPointPositionLat.ReadOnly = true;
            }

            DirtyChecker.SetInitialData(_data);

            return true;
        }



        /// <summary>
        /// Einstellungen anwenden.
        /// </summary>
        public void ApplySettings()
        {
            // Without a layer there is nothing to write, and no message is shown.
            if (_mapLayer == null)
            {
                return;
            }

            // An unknown key leaves the layer untouched and shows no message.
            int objIndex = _mapLayer.Layer.GetObjectIndex(_objectKey);
            if(objIndex == -1) return;

            // All column, label and position writes share this transaction: it is committed at the
            // end, or rolled back in the catch.
            _mapLayer.Layer.StartTransaction("TA_Layer_SetValues");

            try
            {
                // Problems are collected in these flags rather than stopping the loop, so other
                // columns are still written and each message is shown at most once.
                bool wasErrorIdColumn = false;
                bool wasErrorInputLocked = false;

                for (int i = 0; i < _data.Data.Length; i++)
                {
                    // ID-column rules apply only when the layer has a MemberLayer. They reject
                    // null, an empty string, and a value already held by another object. Example:
                    // editing index 3 to a value FindValue reports at index 7 is flagged and
                    // skipped, while a hit at index 3 itself passes.
                    if (_mapLayer.Layer.MemberLayer != null && i == _mapLayer.Layer.IdColumnIndex)
                    {
                        // Abfrage auf Leerlassung
                        if (_data.Data[i] == null)
                        {
                            wasErrorIdColumn = true;
                            continue;
                        }

                        // Abfrage auf Leerlassung
                        if (_data.Data[i] is string &&
                            (string)_data.Data[i] == "")
                        {
                            wasErrorIdColumn = true;
                            continue;
                        }

                        // Kein Mitgliedseinsatz mehr, wenn neuer Wert bereits vorhanden.
                        int index = _mapLayer.Layer.FindValue(i, _data.Data[i]);
                        if (index != -1 &&
                            index != objIndex)
                        {
                            wasErrorIdColumn = true;
                            continue;
                        }
                    }

                    // A refused change is flagged only if it differs from the stored value. Old 5
                    // and new 5, or both null, pass silently; old null and new "x" is flagged.
                    if (!GuiTools.CheckIfValueChangeIsAllowed(_mapLayer.Layer, objIndex, i, _data.Data[i], false))
                    {
                        object oldValue = _mapLayer.Layer.GetValue(objIndex, i);
                        if ((oldValue != null || _data.Data[i] != null) && ((oldValue == null || _data.Data[i] == null) || (!oldValue.Equals(_data.Data[i]))))
                            wasErrorInputLocked = true;
                    }
                    else if (!_mapLayer.Layer.Columns[i].IsInputLocked)
                    {
                        if (i < _mapLayer.Layer.Columns.Count)
                        {
                            _mapLayer.Layer.SetValue(objIndex, i, _data.Data[i]);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if (_mapLayer.Layer.Type != LayerType.Undefined)
                {
                    // The label point and angle are written every time, even when unchanged. The
                    // angle is set on the description read from the layer, so its other settings
                    // are carried over.
                    LabelDescription11 labelDescription = _mapLayer.GetLabelDescription11(_objectKey);
                    _mapLayer.SetLabelPoint(_objectKey, _data.LabelPoint);
                    labelDescription.Angle = _data.LabelAngle;
                    _mapLayer.SetLabelDescription(_objectKey, labelDescription);
                }

                if (_mapLayer.Layer.Type == LayerType.Point)
                {
                    // Vergeleiche, ob Position verändert wurde
                    Point position = _mapLayer.Layer.GetGeoObjectCoordinates(objIndex)[0][0];
                    // Geometry is rewritten only when X or Y differs; the new geometry is one part
                    // holding the single point.
                    if (position.X != _data.PointPosition.X || position.Y != _data.PointPosition.Y)
                    {
                        Point[][] coord = new Point[1][] { new Point[1] { new Point(_data.PointPosition.X, _data.PointPosition.Y) } };
                        _mapLayer.Layer.SetGeoObjectCoordinates(objIndex, coord);
                    }
                }

                if (wasErrorIdColumn)
                {
                    // The viewer and _data are reloaded from the layer, so the user's rejected
                    // column edits are discarded before the error is shown; the writes made in
                    // this pass are still committed below.
                    _dataViewer.SetObject(_mapLayer.Layer, _objectKey);
                    _data.InitTableDataFrom(_mapLayer.Layer, objIndex);

                    GuiMessages.ShowError(GuiStrings.ErrMsg_InvalidIDColumnValue);
                }

                if (wasErrorInputLocked)
                {
                    // Same reload as for an ID error, followed by an informational message instead
                    // of an error.
                    _dataViewer.SetObject(_mapLayer.Layer, _objectKey);
                    _data.InitTableDataFrom(_mapLayer.Layer, objIndex);

                    GuiMessages.ShowMessage(GuiStrings.Msg_ValueChangeNotAllowed_ObjectIsLocked);
                }

                // _data, whether just applied or reloaded, is handed to DirtyChecker before the
                // commit.
                DirtyChecker.SetInitialData(_data);
                _mapLayer.Layer.CommitTransaction();
            }
            catch (Exception e)
            {
                // Any exception is reported and the whole transaction is rolled back, so none of
                // this call's writes remain.
                GuiTools.HandleUnexpectedException(this, e);
                _mapLayer.Layer.RollbackTransaction();
                return;
            }
        }

        /// <summary>
        /// Mitteilung, falls DisplaySettings für einen Ebene geändert wurden.
        /// </summary>
        /// <param name="layer">Die geänderte Ebene.</param>
        public void DisplaySettingsChanged(Layer layer)
        {
            // Calls for nothing shown, for a disposed map layer or for another layer are ignored.
            if (_mapLayer == null)
            {
                return;
            }
            if (_mapLayer.IsDisposed)
            {
                return;
            }

            if (!_mapLayer.Layer.Equals(layer))
            {
                return;
            }

            // Redisplays with the stored key. After a multi-selection that key is -1, so this
            // shows the nothing-selected label.
            this.DisplaySettings(_mapLayer, _objectKey);
        }
        #endregion

        #region private methods

        private void setControlVisible(Control control)
        {
            // Removing every child keeps exactly one of the label or the panel in the host.
            while (_control.Controls.Count > 0)
                _control.Controls.RemoveAt(0);
            _control.Controls.Add(control);
            // Anchoring is cleared while position and size are set to fill the client area. It is
            // then set on all four sides, so the control follows the host's resizing.
            control.Anchor = AnchorStyles.None;
            control.Location = new Point(0, 0);
            control.Size = _control.ClientSize;
            control.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Layer workLayer = null;
            // The label text comes from the active map's work layer, not from _mapLayer. Without
            // an initialized accessor, an active map or a work layer, the text keeps its previous
            // value, which is empty at first.
            if (GuiComponentAccessor.IsInitialized && GuiComponentAccessor.Instance.ActivatedMap != null && GuiComponentAccessor.Instance.ActivatedMap.WorkLayer != null)
                workLayer = GuiComponentAccessor.Instance.ActivatedMap.WorkLayer.Layer;
            if (control.Equals(_lblNothingSelected) && workLayer != null)
            {
                switch (workLayer.Type)
                {
                    case LayerType.Polygon:
                        _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoPolygonSelected;
                        break;
                    case LayerType.Line:
                        _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoLineSelected;
                        break;
                    case LayerType.Point:
                        _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoPointSelected;
                        break;
                    case LayerType.Undefined:
                        _lblNothingSelected.Text = GuiStrings.PresentationDialog_Label_NoObjectSelected;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses with NumberStyles.Any and the current culture, then stores the value times
        /// 1,000,000, truncated toward zero, in LabelPoint.Y. Example: 48.1234567 becomes 48123456.
        /// On a parse failure the old Y stays, and the returned text, always built from _data via
        /// Tools.NumberToString with 4, puts the stored value back into the box.
        /// </summary>
        private string changeLabelLatitude(string newVal)
        {
            double newValD = 0;
            Point newPos = _data.LabelPoint;
            if (double.TryParse(newVal, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out newValD))
            {
                newPos.Y = (int)(newValD * 1000000);
                _data.LabelPoint = newPos;
            }
            return Tools.NumberToString((float)_data.LabelPoint.Y / 1000000, 4);
        }
        /// <summary>
        /// Same steps as changeLabelLatitude, applied to LabelPoint.X.
        /// </summary>
        private string changeLabelLongtitude(string newVal)
        {
            double newValD = 0;
            Point newPos = _data.LabelPoint;
            if (double.TryParse(newVal, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out newValD))
            {
                newPos.X = (int)(newValD * 1000000);
                _data.LabelPoint = newPos;
            }
            return Tools.NumberToString((float)_data.LabelPoint.X / 1000000, 4);
        }

        /// <summary>
        /// Same steps, applied to PointPosition.Y. ApplySettings compares PointPosition with the
        /// layer's coordinates to decide whether to rewrite the geometry.
        /// </summary>
        private string changePointPositionLatitude(string newVal)
        {
            double newValD = 0;
            Point newPos = _data.PointPosition;
            if (double.TryParse(newVal, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out newValD))
            {
                newPos.Y = (int)(newValD * 1000000);
                _data.PointPosition = newPos;
            }
            return Tools.NumberToString((float)_data.PointPosition.Y / 1000000, 4);
        }

        /// <summary>
        /// Same steps, applied to PointPosition.X.
        /// </summary>
        private string changePointPositionLongtitude(string newVal)
        {
            double newValD = 0;
            Point newPos = _data.PointPosition;
            if (double.TryParse(newVal, NumberStyles.Any, NumberFormatInfo.CurrentInfo, out newValD))
            {
                newPos.X = (int)(newValD * 1000000);
                _data.PointPosition = newPos;
            }
            return Tools.NumberToString((float)_data.PointPosition.X / 1000000, 4);
        }

        /// <summary>
        /// Lets the caller hand the current _data to DirtyChecker.DataChanged on demand.
        /// </summary>
        public void UpdateDirtyState()
        {
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Viewer callback that converts the value by column type. Real requires a boxed double.
        /// Integer goes through Convert.ToInt32, so a boxed long 7 becomes 7. Other types are cast
        /// to string. A null Data array or an index outside it is ignored, but DirtyChecker is
        /// still notified.
        /// </summary>
        private void ObjectDataChanged(int columnIndex, object newValue)
        {
            if (_data.Data != null && columnIndex >= 0 && columnIndex < _data.Data.Length)
            {
                if (newValue == null)
                {
                    _data.Data[columnIndex] = null;
                }
                else if (_mapLayer.Layer.Columns[columnIndex].Type == LayerColumnType.Real)
                {
                    _data.Data[columnIndex] = (double)newValue;
                }
                else if (_mapLayer.Layer.Columns[columnIndex].Type == LayerColumnType.Integer)
                {
                    _data.Data[columnIndex] = Convert.ToInt32(newValue);
                }
                else
                {
                    _data.Data[columnIndex] = (string)newValue;
                }
            }
            DirtyChecker.DataChanged(_data);
        }

        /// <summary>
        /// Lets through only digits, the current culture's decimal separator, '-' and control
        /// characters such as Backspace; setting Handled drops everything else. Where '-' appears
        /// and how many separators are typed is not checked; the change… methods' TryParse rejects
        /// malformed text.
        /// </summary>
        private void handle_NumericTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Support for negative numbers
            char decimalChar = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            if (!Char.IsNumber(e.KeyChar) && e.KeyChar != decimalChar && e.KeyChar != '-' && !Char.IsControl(e.KeyChar))
            {
                e.Handled = true;
            }
        }
        private void handle_tbLabelLat_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the same way leaving the box does: the text is rewritten from the
            // stored value and DirtyChecker is notified.
            if (e.KeyCode == Keys.Return)
            {
                _tbLabelLat.Text = changeLabelLatitude(_tbLabelLat.Text);
                DirtyChecker.DataChanged(_data);
            }
        }
        private void handle_tbLabelLat_LostFocus(object sender, EventArgs e)
        {
            // Also runs after an Enter commit when the box later loses focus; reparsing the text
            // that was just written back changes nothing further.
            _tbLabelLat.Text = changeLabelLatitude(_tbLabelLat.Text);
            DirtyChecker.DataChanged(_data);
        }
        private void handle_tbLabelLong_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                _tbLabelLong.Text = changeLabelLongtitude(_tbLabelLong.Text);
                DirtyChecker.DataChanged(_data);
            }
        }
        private void handle_tbLabelLong_LostFocus(object sender, EventArgs e)
        {
            _tbLabelLong.Text = changeLabelLongtitude(_tbLabelLong.Text);
            DirtyChecker.DataChanged(_data);
        }
        private void handle_nudLabelAngle_ValueChanged(object sender, EventArgs e)
        {
            // Also runs when DisplaySettings assigns the angle programmatically, not only on user
            // edits.
            _data.LabelAngle = (float)_nudLabelAngle.Value;
            DirtyChecker.DataChanged(_data);
        }

        private void handle_tbPointPositionLat_KeyDown(object sender, KeyEventArgs e)
        {
            // Same commit-on-Enter pattern as the label boxes, applied to the point position.
            if (e.KeyCode == Keys.Return)
            {
                _tbPointPositionLat.Text = changePointPositionLatitude(_tbPointPositionLat.Text);
                DirtyChecker.DataChanged(_data);
            }
        }
        private void handle_tbPointPositionLat_LostFocus(object sender, EventArgs e)
        {
            _tbPointPositionLat.Text = changePointPositionLatitude(_tbPointPositionLat.Text);
            DirtyChecker.DataChanged(_data);
        }
        private void handle_tbPointPositionLong_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                _tbPointPositionLong.Text = changePointPositionLongtitude(_tbPointPositionLong.Text);
                DirtyChecker.DataChanged(_data);
            }
        }
        private void handle_tbPointPositionLong_LostFocus(object sender, EventArgs e)
        {
            _tbPointPositionLong.Text = changePointPositionLongtitude(_tbPointPositionLong.Text);
            DirtyChecker.DataChanged(_data);
        }

        #endregion
    }
}
