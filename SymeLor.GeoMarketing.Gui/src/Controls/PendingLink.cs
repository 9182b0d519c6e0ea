/*
 * Holds what is needed to link a target column to a source column in a layer that may not be
 * loaded, and performs that link later in Link. The source column is kept as its layer plus key,
 * so the column is looked up again after the layer's resource is opened. Link opens the source
 * layer's resource if needed, gets or creates the relation and links the column. On failure it
 * removes a relation it created before rethrowing, and a resource it opened is closed again in
 * every case.
 */
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Controls
{
    /// <summary>
    /// Class for saving the calculated Relationships for columns of layers that are not present within the project.
    /// </summary>
    internal class PendingLink
    {
        private Layer _Source;
        private string _SourceColKey;
        private Column _TargetColumn;
        private string _MatchColumnFromKey;
        private Column _MatchColumnTo;

        private ColumnCalculationMode _Mode;
        private string _Filter;
        private RelationType _RelationType = RelationType.Simple;

        public string Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        public Layer SourceLayer
        {
            get { return _Source; }
            set { _Source = value; }
        }

        public string SourceColumnKey
        {
            get { return _SourceColKey; }
            set { _SourceColKey = value; }
        }

        public Column TargetColumn
        {
            get { return _TargetColumn; }
        }

        public ColumnCalculationMode Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        /// <summary>
        /// sourceColumn must not be null; only its layer and key are kept. matchColFromKey and
        /// matchColTo are used only when type is RelationType.ColumnValues.
        /// </summary>
        public PendingLink(Column targetColumn, Column sourceColumn, ColumnCalculationMode mode, string filter, RelationType type, string matchColFromKey, Column matchColTo)
        {
            _TargetColumn = targetColumn;
            _Source = sourceColumn.Layer;
            _SourceColKey = sourceColumn.Key;
            _MatchColumnFromKey = matchColFromKey;
            _MatchColumnTo = matchColTo;
            _RelationType = type;
            _Mode = mode;
            _Filter = filter;
        }

        public void Link()
        {
            // These track what this call opened or created, so the catch and finally blocks undo
            // only that.
            bool openedSourceResource = false;
            bool relationCreated = false;
            Relation relation = null;

            if (!_Source.IsLocalOpen)
            {
                openedSourceResource = true;
                _Source.Project.LoadResource(_Source);
            }

            try
            {
                // Columns are looked up by key only after the resource is loaded and inside try,
                // so a failed lookup still closes the resource.
                Column sourceColumn = _Source.Columns[_SourceColKey];
                Project project = GuiComponentAccessor.Instance.RegioApplication.Project;

                // ColumnValues relates the layers through a pair of matching columns; every other
                // type relates the source layer to the target column's layer directly.
                if (_RelationType == RelationType.ColumnMatch)
                {
                    Column matchColumnFrom = _Source.Columns[_MatchColumnFromKey];
                    // For ColumnMatch, the relation joins the source layer's match column, found
                    // by key, to the stored target-side match column.
                    relation = project.GetOrCreateColumnRelation(matchColumnFrom, _MatchColumnTo, false, out relationCreated);
                }
                else
                {
                    relation = project.GetOrCreateRelation(_Source, _TargetColumn.Layer, out relationCreated, _RelationType);
                }
                _TargetColumn.LinkToSourceColumn(relation, sourceColumn, _Mode, _Filter);
            }
            catch 
            {
                // A relation that already existed is left in place; only one created by this call
                // is deleted before the exception is passed on.
                if (relationCreated && relation != null)
                {
                    relation.Project.DeleteRelation(relation);                
                }
                throw;
            }
            finally
            {
                if (openedSourceResource)
                {
                    _Source.Project.CloseResource(_Source);
                }
            }
        }
    }
}
