using System;
using System.Drawing;
using System.Windows.Forms;

using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Api.Import;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// Lists the values of the match column of the layer a source row is matched against, so that a row
    /// whose value was not found can be given one that exists. The list is virtual: one row per object
    /// of the match layer. SetValue selects the entry that starts like the wrong value; the button hands
    /// the selected value on.
    /// </summary>
    internal class FixErrors_MatchLayerControl : UserControl
    {
        protected DynamicImportHandler _DataHandler;
        private GroupBox grpMatching;
        private ListView lvValues;
        private Button btnApply;
        private Layer _MatchLayer;
        private int _MatchColumnIndex = -1;

        public FixErrors_MatchLayerControl()
        {
            grpMatching = new GroupBox();
            lvValues = new ListView();
            btnApply = new Button();
            grpMatching.Dock = DockStyle.Fill;
            lvValues.Dock = DockStyle.Fill;
            lvValues.View = View.Details;
            lvValues.FullRowSelect = true;
            lvValues.HideSelection = false;
            lvValues.MultiSelect = false;
            lvValues.HeaderStyle = ColumnHeaderStyle.None;
            lvValues.Columns.Add("", 200);
            lvValues.VirtualMode = true;
            lvValues.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(lvValues_RetrieveVirtualItem);
            lvValues.SelectedIndexChanged += new EventHandler(lvValues_SelectedIndexChanged);
            btnApply.Dock = DockStyle.Bottom;
            btnApply.Enabled = false;
            btnApply.Click += new EventHandler(btnApply_Click);
            grpMatching.Controls.Add(lvValues);
            grpMatching.Controls.Add(btnApply);
            Controls.Add(grpMatching);
            Size = new Size(300, 160);
        }

        public void Initialize(DynamicImportHandler dataHandler)
        {
            _DataHandler = dataHandler;
        }

        /// <summary>
        /// Shows the objects of the layer the first (or second) match column points to.
        /// </summary>
        public void InitializeTargetLayer()
        {
            SetMatchLayer(false);
        }

        private void SetMatchLayer(bool second)
        {
            MatchConfiguration config = second && _DataHandler.SecondPointConfiguration.HasValue
                ? _DataHandler.SecondPointConfiguration.Value : _DataHandler.FirstPointConfiguration;
            _MatchLayer = null;
            _MatchColumnIndex = -1;
            if (config.MatchColumns != null && config.MatchColumns.Length > 0)
            {
                _MatchLayer = config.MatchColumns[0].Layer ?? _DataHandler.TargetLayer;
                if (_MatchLayer != null)
                {
                    _MatchColumnIndex = _MatchLayer.Columns.GetIndexOf(config.MatchColumns[0].LayerColumnKey);
                }
            }
            lvValues.SelectedIndices.Clear();
            lvValues.VirtualListSize = _MatchLayer != null && _MatchColumnIndex >= 0 ? _MatchLayer.ObjectCount : 0;
            grpMatching.Text = _MatchLayer != null ? _MatchLayer.Name : "";
            UpdateButton();
        }

        /// <summary>
        /// Selects the first value that the wrong value starts with, or that starts with it.
        /// </summary>
        protected void SetValue(string value, bool second)
        {
            SetMatchLayer(second);
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            for (int i = 0; i < lvValues.VirtualListSize; i++)
            {
                string text = GetText(i);
                if (text.Length > 0 && (value.StartsWith(text, StringComparison.CurrentCultureIgnoreCase) || text.StartsWith(value, StringComparison.CurrentCultureIgnoreCase)))
                {
                    lvValues.SelectedIndices.Add(i);
                    lvValues.EnsureVisible(i);
                    break;
                }
            }
            UpdateButton();
        }

        public void DisableAll()
        {
            grpMatching.Enabled = false;
        }

        protected string SelectedValue
        {
            get { return lvValues.SelectedIndices.Count == 1 ? GetText(lvValues.SelectedIndices[0]) : null; }
        }

        protected virtual void OnApply(string value)
        {
        }

        private string GetText(int index)
        {
            object value = _MatchLayer.GetValue(index, _MatchColumnIndex);
            return value == null ? "" : value.ToString();
        }

        private void lvValues_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = new ListViewItem(GetText(e.ItemIndex));
        }

        private void lvValues_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButton();
        }

        private void UpdateButton()
        {
            string value = SelectedValue;
            btnApply.Enabled = value != null;
            btnApply.Text = value ?? "";
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            string value = SelectedValue;
            if (value != null)
            {
                OnApply(value);
            }
        }
    }

    /// <summary>
    /// Corrects a post code or community that was not found in the match layer.
    /// </summary>
    internal class FixErrors_PlzControl : FixErrors_MatchLayerControl
    {
        internal delegate void GeocodeClickedHandler(string plz);
        public event GeocodeClickedHandler GeocodeClicked;

        public void SetPlz(string plz, bool second)
        {
            SetValue(plz, second);
        }

        protected override void OnApply(string value)
        {
            if (GeocodeClicked != null)
            {
                GeocodeClicked(value);
            }
        }
    }

    /// <summary>
    /// Corrects a key value of a data import (update of a layer) that was not found in the target layer.
    /// </summary>
    internal class FixErrors_DataImportControl : FixErrors_MatchLayerControl
    {
        internal delegate void ImportClickedHandler(string matchValue);
        public event ImportClickedHandler ImportClicked;

        public void SetMatchValue(string matchValue, bool second)
        {
            SetValue(matchValue, second);
        }

        protected override void OnApply(string value)
        {
            if (ImportClicked != null)
            {
                ImportClicked(value);
            }
        }
    }
}
