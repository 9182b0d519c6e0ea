/*
 * Reads one column of a layer row by row as a formula leaf, built either from a column code typed
 * in a formula or from a stored column ID. The column object is cached, but the Column property
 * looks it up again by ID whenever it is null or disposed, and moves the event subscription to the
 * new object. Evaluation treats string and creation-date columns as strings and every other column
 * as numbers. Only data, pending-update, decimals and separator events are passed on unless
 * ForwardAllEvents is set.
 */
using System;
using System.Collections.Generic;

using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Interfaces;
using System.Globalization;


namespace SymeLor.GeoMarketing.Backend.Formulas
{
    public class ColumnBrick : FormulaBrick
    {
        #region Declarations

        /// <summary>
        /// The stable identifier used to find the column again after the cached object is replaced;
        /// the fields below hold the cached column, its layer and the formula type fixed at
        /// construction.
        /// </summary>
        private int _columnID;
        private Layer _columnLayer;
        private Column _column;
        private FormulaDataType _type;
        private bool _forwardAllEvents;

        #endregion  //  Declarations

        #region Constructor

        public ColumnBrick(String columnCode, Layer l, int position)
            : base(position, columnCode.Length)
        {
            // The code is upper-cased with the invariant culture so that lower-case codes resolve
            // the same way. Any index outside 0 to ColumnCount-1 is a parse error at the code's
            // position.
            int colIndex = Tools.ColumnCodeToIndex(columnCode.ToUpper(CultureInfo.InvariantCulture));
            if (colIndex < 0 || colIndex >= l.ColumnCount)
                throw new ParseException("Err_InvalidColumnID", position);
            _column = (Column)l.GetColumn(colIndex);
            _columnLayer = l;
            _columnID = _column.ColumnID;

            // The result type is decided once here; a later change to the column's type does not
            // change _type.
            if (this.Column.Type == ColumnType.String || this.Column.Type == ColumnType.CreationDates)
                _type = FormulaDataType.String;
            else
                _type = FormulaDataType.Numeric;

            EventHub.Register(HandleEvent, _column);
        }

        /// <summary>
        /// Constructor used by serialiser
        /// </summary>
        public ColumnBrick(int columnID, Layer l, int position)
            : base(position, 0)
        {
            // The length is zero because there is no source text. A column no longer present in
            // the layer is looked up among the deleted columns before failing, so a stored formula
            // that references it can still be built.
            _columnID = columnID;
            _columnLayer = l;
            _column = (Column)_columnLayer.GetColumnByID(_columnID);
            if (_column == null)
            {
                _column = _columnLayer.GetDeletedColumn(_columnID);
                if (_column == null)
                    throw new ParseException("Err_InvalidColumnID", position);
            }

            if (this.Column.Type == ColumnType.String || this.Column.Type == ColumnType.CreationDates)
                _type = FormulaDataType.String;
            else
                _type = FormulaDataType.Numeric;
            
            EventHub.Register(HandleEvent, _column);
        }

        public int ColumnID
        {
            get { return _column.ColumnID; }
        }

        /// <summary>
        /// Write-only switch; when true, HandleEvent relays every event type instead of only the
        /// four listed ones.
        /// </summary>
        public bool ForwardAllEvents { set { _forwardAllEvents = value; } }

        private void RefreshColumn()
        {
            // this is necessary because the column may have been reallocated, so we need to reregister, and update our references
            EventHub.DeregisterAllForListener(this);
            // Unlike the serialiser constructor, a column that cannot be found here raises
            // InvalidOperationException instead of ParseException.
            _column = (Column)_columnLayer.GetColumnByID(_columnID);
            if (_column == null)
            {
                _column = _columnLayer.GetDeletedColumn(_columnID);
                if (_column == null)
                    throw new InvalidOperationException("Err_InvalidColumnID");
            }
            EventHub.Register(HandleEvent, _column);
        }

        private void HandleEvent(Transaction ta, IEventSource sender, EventHub.EventType type, bool postEvent, Object[] args)
        {
            // Other event types from the column are dropped unless _forwardAllEvents is set.
            if (_forwardAllEvents
                        ||type == EventHub.EventType.DataChanged
                        || type == EventHub.EventType.DataUpdatePending
                        || type == EventHub.EventType.DecimalsChanged
                        || type == EventHub.EventType.SeparatorChanged)
            {
                EventHub.FireEvent(ta, this, type, postEvent, args);
            }
        }

        #endregion  //  Constructor

        #region Properties

        public Column Column
        {
            get
            {
                // Every member reads the column through this check, so callers get the current
                // object even after the old one was disposed.
                if (_column == null || _column.IsDisposed)
                    RefreshColumn();
                return _column;
            }
        }

        #region Public Methods

        public override Object Evaluate(int unsortedIndex)
        {
            // The null test comes first, so a nullable cell that is null returns DBNull even for
            // string columns; a string cell returns an empty string only when the cell value
            // itself is DBNull.
            if (this.Column.IsNullable_Impl && this.Column.IsNull_Impl(unsortedIndex))
                return DBNull.Value;

            if (_type == FormulaDataType.String)
            {
                Object cell = this.Column[unsortedIndex];
                if (Convert.IsDBNull(cell))
                    return "";
                return Convert.ToString(cell, CultureInfo.InvariantCulture);
            }
            else
            {
                // Non-string columns are converted through the column's own converter into
                // ColumnType.Decimals form.
                return Column.ConvertToColumnType_TypeSafe(this.Column[unsortedIndex], ColumnType.Decimals, null, true);
            }
        }

        #endregion  //  Public Methods

        public override FormulaDataType Type()
        {
            return _type;
        }

        public override FormulaType FormulaType
        {
            get { return FormulaType.ColumnReference; }
        }

        #endregion  //  Properties

        #region Properties

        public override int Decimals
        {
            get { return this.Column.DecimalPlaces; }
        }

        public override Boolean Separator
        {
            get { return this.Column.ShowThousandSeparator; }
        }

        public override bool IsConstant
        {
            get { return false; }
        }

        /// <summary>
        /// Return list of columns referenced by this formula fragment,
        /// including those referenced in sub-fragments.
        /// </summary>
        /// <param name="colRefs">Collection of columns referenced to add to. Key is column number, Value is dependency.</param>
        public override void GetReferencedColumns(Dictionary<int, bool> colRefs)
        {
            // Records this column's ID with the dependency flag false.
            AddColRef(colRefs, _columnID, false);
            return;
        }

        public override ushort MinimumVersion 
        { 
            get 
            {
                return 256;
            }
        }

        #endregion  //  Properties

        #region Name

        public override String Name
        {
            get
            {
                // Searches the layer for the cached column's current index and returns that code,
                // so the name follows the column if it moves. A column not found among the layer's
                // columns is shown by its ID in brackets, for example "[42]".
                Layer l = this.Column.Layer;
                for (int i = 0; i < l.ColumnCount; i++)
                    if (l.GetColumn(i) == _column)
                        return Tools.ColumnIndexToCode(i);
                return "[" + _columnID + "]";
            }
        }

        #endregion  //  Name

        #region Children

        /// <summary>
        /// A leaf node with no sub-formulas.
        /// </summary>
        public override String[] Children(String originalFormula)
        {
            return new String[0];
        }

        #endregion  //  Children
    }
}
