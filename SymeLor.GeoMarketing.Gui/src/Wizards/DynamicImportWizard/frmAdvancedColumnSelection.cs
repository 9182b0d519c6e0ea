/*
 * Wraps a ColumnImportSettings control, shown in advanced view, in a resizable dialog with a check
 * box for an automatic running key column and OK and Cancel buttons. The caller calls Initialize
 * with the import handler before showing the dialog. After the dialog closes with OK, the caller
 * reads GetTargetColumns and CreateAutoIncrementKey, which return the state of the controls at
 * that moment. ShowAutoIdCheckbox decides whether the key choice counts at all: a hidden box
 * reports false, whatever its checked state.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api.Import;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
    /// <summary>
    /// The column settings of the import in the advanced view, with the choice of an automatic
    /// running key column.
    /// </summary>
    internal class frmAdvancedColumnSelection : Form
    {
        private ColumnImportSettings columnImportSettings1;
        private CheckBox ckbAutoId;

        public frmAdvancedColumnSelection()
        {
            // The settings control fills the upper area and is anchored on all four sides, so it
            // takes up any growth of the dialog while the check box and buttons stay pinned to the
            // bottom edge.
            columnImportSettings1 = new ColumnImportSettings();
            columnImportSettings1.AdvancedView = true;
            columnImportSettings1.BackColor = System.Drawing.Color.White;
            columnImportSettings1.SetBounds(12, 12, 660, 380);
            columnImportSettings1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ckbAutoId = new CheckBox();
            ckbAutoId.Text = GuiManager.StringTable.Get("AdvancedColumnSelection_CreateAutoIncrementKey");
            ckbAutoId.SetBounds(12, 403, 400, 20);
            ckbAutoId.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Button btnOk = new Button();
            btnOk.Text = GuiManager.StringTable.Get("OK");
            // A button with a DialogResult closes a modally shown form with that result when
            // clicked, and AcceptButton and CancelButton below also bind Enter and Esc to these
            // two buttons.
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(516, 400, 75, 23);
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Button btnCancel = new Button();
            btnCancel.Text = GuiManager.StringTable.Get("Cancel");
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.SetBounds(597, 400, 75, 23);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            this.Text = GuiManager.StringTable.Get("AdvancedColumnSelection_Title");
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(684, 435);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.Controls.AddRange(new Control[] { columnImportSettings1, ckbAutoId, btnOk, btnCancel });
        }

        /// <summary>
        /// Shows or hides the choice of the running key column.
        /// </summary>
        public bool ShowAutoIdCheckbox
        {
            get { return ckbAutoId.Visible; }
            set { ckbAutoId.Visible = value; }
        }

        /// <summary>
        /// Fills the column settings from the import handler.
        /// </summary>
        public void Initialize(IImportHandler dataHandler)
        {
            columnImportSettings1.Initialize(dataHandler);
            // The box starts from the handler's current value, even while it is hidden.
            ckbAutoId.Checked = dataHandler.CreateAutoIncrementKey;
        }

        public bool CreateAutoIncrementKey
        {
            // A hidden box counts as unchecked, so a value loaded by Initialize isn't passed on
            // when the choice isn't offered.
            get { return ckbAutoId.Visible && ckbAutoId.Checked; }
        }

        public TargetColumnConfiguration[] GetTargetColumns()
        {
            return columnImportSettings1.GetTargetColumns();
        }
    }
}
