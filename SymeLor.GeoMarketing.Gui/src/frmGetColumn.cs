/*
 * Lists a layer's columns in layer order, shown by their Name property, and hands back the chosen
 * Column object. Selecting an item enables OK, and a double click on an item closes the dialog
 * with OK at once.
 */
using System.Windows.Forms;
using SymeLor.GeoMarketing.Shared;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Lets the user pick one column of a layer; OK stays disabled until a column is chosen.
    /// </summary>
    internal class frmGetColumn : DefaultModalFormBase
    {
        private Label lblColumn;
        private ListBox lstColumns;
        private Button btnOK;
        private Button btnCancel;

        public frmGetColumn(Layer layer)
        {
            InitializeComponent();
            lstColumns.DisplayMember = "Name";
            foreach (Column column in layer.Columns)
                lstColumns.Items.Add(column);
        }

        /// <summary>The chosen column, or null.</summary>
        public Column Column
        {
            get { return lstColumns.SelectedItem as Column; }
        }

        /// <summary>The layer's index of the chosen column, or -1.</summary>
        public int SelectedColumnIndex
        {
            // Gives Column.Index, the column's index in the layer, which need not be its position
            // in the list box.
            get { return Column == null ? -1 : Column.Index; }
        }

        private void InitializeComponent()
        {
            this.lblColumn = new Label();
            this.lstColumns = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblColumn.Location = new System.Drawing.Point(12, 12);
            this.lblColumn.Size = new System.Drawing.Size(250, 18);
            this.lblColumn.Text = "Column:";
            this.lstColumns.Location = new System.Drawing.Point(12, 32);
            this.lstColumns.Size = new System.Drawing.Size(250, 180);
            this.lstColumns.Name = "lstColumns";
            this.lstColumns.SelectedIndexChanged += delegate { btnOK.Enabled = lstColumns.SelectedItem != null; };
            this.lstColumns.DoubleClick += delegate { if (lstColumns.SelectedItem != null) { DialogResult = DialogResult.OK; } };
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(106, 224);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 224);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 259);
            this.Controls.Add(this.lblColumn);
            this.Controls.Add(this.lstColumns);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetColumn";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Choose Column";
            this.ResumeLayout(false);
        }
    }
}
