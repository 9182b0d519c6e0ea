using System.Collections.Generic;
using System.Text;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Reads table text from the clipboard as spreadsheets write it: rows end with a line break,
    /// cells are separated by tabs, and a cell in double quotes may hold tabs, line breaks and
    /// doubled quotes.
    /// </summary>
    internal class ClipboardStringProcessor
    {
        private readonly string _Text;
        private int _Position;

        public ClipboardStringProcessor(string text)
        {
            _Text = text ?? "";
        }

        public void StartFromBeginning()
        {
            _Position = 0;
        }

        /// <summary>
        /// The next row, quotes kept, without its line break; null at the end. A trailing line
        /// break does not start another row.
        /// </summary>
        public string ReadLine()
        {
            if (_Position >= _Text.Length)
                return null;
            bool quoted = false;
            bool cellStart = true;
            int start = _Position;
            while (_Position < _Text.Length)
            {
                char c = _Text[_Position];
                if (c == '"' && (quoted || cellStart))
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '\r' || c == '\n'))
                {
                    string line = _Text.Substring(start, _Position - start);
                    _Position++;
                    if (c == '\r' && _Position < _Text.Length && _Text[_Position] == '\n')
                        _Position++;
                    return line;
                }
                cellStart = !quoted && c == '\t';
                _Position++;
            }
            return _Text.Substring(start);
        }

        /// <summary>
        /// Splits a row into its cells, removing the quotes around a cell and undoubling quotes
        /// inside it.
        /// </summary>
        public string[] GetColumnsOfLine(string line)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            bool cellStart = true;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                            quoted = false;
                    }
                    else
                        cell.Append(c);
                }
                else if (c == '"' && cellStart)
                {
                    quoted = true;
                    cellStart = false;
                }
                else if (c == '\t')
                {
                    cells.Add(cell.ToString());
                    cell.Length = 0;
                    cellStart = true;
                }
                else
                {
                    cell.Append(c);
                    cellStart = false;
                }
            }
            cells.Add(cell.ToString());
            return cells.ToArray();
        }
    }
}
