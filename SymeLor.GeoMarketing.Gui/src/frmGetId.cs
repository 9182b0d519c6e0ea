/*
 * Takes an id from a text box, trimmed, and on OK checks it against the id column of the layer
 * given to Init before closing. OK stays disabled while the trimmed text is empty, so spaces alone
 * are not accepted. A failed check shows an error and keeps the dialog open.
 */
using System;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Asks for an object id of a layer. Depending on the check type, OK accepts only an id the
    /// layer already has, or only one it does not have yet.
    /// </summary>
    internal class frmGetId : DefaultModalFormBase
    {
        private Layer _Layer;
        private CheckIdType _CheckType = CheckIdType.None;
        private Label lblId;
        private TextBox txtId;
        private Button btnOK;
        private Button btnCancel;

        public frmGetId()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this before showing the dialog. Without it the check type stays None and any
        /// non-empty id is accepted.
        /// </summary>
        public void Init(string labelText, Layer layer, CheckIdType checkType)
        {
            lblId.Text = labelText;
            _Layer = layer;
            _CheckType = checkType;
        }

        public string Id
        {
            get { return txtId.Text.Trim(); }
        }

        private void Handle_txtId_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = Id.Length > 0;
        }

        private void Handle_btnOK_Click(object sender, EventArgs e)
        {
            // The check is skipped when the type is None, no layer was given, or the layer has no
            // id column (IdColumnIndex below 0). For example, MustNotExist with an id that
            // FindValue finds shows Msg_IdExists and returns without closing.
            if (_CheckType != CheckIdType.None && _Layer != null && _Layer.IdColumnIndex >= 0)
            {
                bool exists = _Layer.FindValue(_Layer.IdColumnIndex, Id) >= 0;
                if (_CheckType == CheckIdType.MustNotExist && exists)
                {
                    GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_IdExists"));
                    return;
                }
                if (_CheckType == CheckIdType.MustExist && !exists)
                {
                    GuiMessages.ShowError(GuiManager.StringTable.Get("Msg_IdNotExists"));
                    return;
                }
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lblId = new Label();
            this.txtId = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblId.Location = new System.Drawing.Point(12, 9);
            this.lblId.Size = new System.Drawing.Size(250, 30);
            this.txtId.Location = new System.Drawing.Point(12, 42);
            this.txtId.Size = new System.Drawing.Size(250, 20);
            this.txtId.Name = "txtId";
            this.txtId.TextChanged += new EventHandler(Handle_txtId_TextChanged);
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(106, 76);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(Handle_btnOK_Click);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 76);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 111);
            this.Controls.Add(this.lblId);
            this.Controls.Add(this.txtId);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmGetId";
            this.Text = "Object Id";
            this.ResumeLayout(false);
        }
    }
}
