/*
 * Modal dialog for choosing a north arrow's shape, colors and visibility. The caller assigns
 * NorthArrowDescription, and its setter pushes the values into the controls. Each control's
 * handler writes its change back into the stored description and redraws the shape list. The list
 * is owner-drawn, so every arrow type is previewed with the current colors. Reading the property
 * after the dialog closes first syncs Visible from the checkbox. The property should be set after
 * construction, because the list items are filled in the constructor and init selects among them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using NorthArrowType = SymeLor.GeoMarketing.Api.NorthArrowType;

namespace SymeLor.GeoMarketing.Gui
{
    internal class frmNorthArrow : DefaultModalFormBase
    {
        private Button btnCancel;
        private CheckBox ckbShow;
        private ComboBox cbNorthArrows;
        private Button btnOk;
        private ForeBackColorSelector foreBackColorSelector1;
        private Label label1;
        private Label label2;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components;
        private Label label3;
        private ColorDropdownButton colorDropdownButton1;
        public NorthArrowDescription NorthArrowDescription
        {
            get
            {
                // The getter syncs Visible from the checkbox before returning, so the result
                // reflects the checkbox even if no click was handled.
                _NorthArrowDescription.Visible = ckbShow.Checked;

                return _NorthArrowDescription;
            }
            set
            {
                // init selects among the list items, which the constructor has already filled.
                _NorthArrowDescription = value;

                // init the formular
                init();
            }
        }

        void init()
        {
            colorDropdownButton1.Init();

            // Selects the first item whose type equals the description's type. If none matches,
            // the current selection stays as it is.
            for (int i = 0; i < cbNorthArrows.Items.Count; i++)
            {
                if ((NorthArrowType)cbNorthArrows.Items[i] == _NorthArrowDescription.Type)
                {
                    cbNorthArrows.SelectedIndex = i;
                    break;
                }
            }

            foreBackColorSelector1.Foreground = _NorthArrowDescription.Color;
            foreBackColorSelector1.Background = _NorthArrowDescription.SecondColor;
            colorDropdownButton1.SelectedColor = _NorthArrowDescription.BackgroundColor;

            // init sets Show from the Visible value of the incoming description.
            ckbShow.Checked = _NorthArrowDescription.Visible;
        }

        /// <summary>
        /// This default is used until a description is assigned. Before that, the type is changed
        /// by the selection handler when the constructor selects the first list item.
        /// </summary>
        private NorthArrowDescription _NorthArrowDescription = new NorthArrowDescription(NorthArrowType.Triangle,
                                                                                         new RectF(0, 0, 0, 0),
                                                                                         true);

        #region construction / destruction
        /// <summary>
        /// default constructor
        /// </summary>
        public frmNorthArrow()
        {
            // Required for Windows.Forms Class Composition Designer support
            InitializeComponent();

            initStrings();
            // The items are the enum values boxed as Int32. Selecting index 0 raises
            // SelectedIndexChanged, which sets the stored type to the first enum value.
            initCbItems();
            foreBackColorSelector1.init();

            this.HelpTopic = "nordpfeil.htm";
        }

        void initCbItems()
        {
            Int32[] values = (Int32[])Enum.GetValues(typeof(NorthArrowType));

            foreach (Int32 value in values)
                cbNorthArrows.Items.Add(value);

            cbNorthArrows.SelectedIndex = 0;
        }

        void initStrings()
        {
            btnOk.Text = GuiManager.StringTable.Get("ButtonText_OK");
            btnCancel.Text = GuiManager.StringTable.Get("ButtonText_Cancel");
        }

        #endregion construction / destruction

        #region windows control designer stuff

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNorthArrow));
            this.cbNorthArrows = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ckbShow = new System.Windows.Forms.CheckBox();
            this.foreBackColorSelector1 = new SymeLor.GeoMarketing.Gui.ForeBackColorSelector();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.colorDropdownButton1 = new SymeLor.GeoMarketing.Gui.ColorDropdownButton();
            this.SuspendLayout();
            // 
            // cbNorthArrows
            // 
            this.cbNorthArrows.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.cbNorthArrows.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbNorthArrows, "cbNorthArrows");
            this.cbNorthArrows.Name = "cbNorthArrows";
            this.cbNorthArrows.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cbNorthArrow_DrawItem);
            this.cbNorthArrows.SelectedIndexChanged += new System.EventHandler(this.cbNorthArrows_SelectedIndexChanged);
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // ckbShow
            // 
            resources.ApplyResources(this.ckbShow, "ckbShow");
            this.ckbShow.Checked = true;
            this.ckbShow.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckbShow.Name = "ckbShow";
            this.ckbShow.Click += new System.EventHandler(this.ckbShow_Click);
            // 
            // foreBackColorSelector1
            // 
            this.foreBackColorSelector1.Background = System.Drawing.Color.White;
            this.foreBackColorSelector1.Foreground = System.Drawing.Color.Black;
            resources.ApplyResources(this.foreBackColorSelector1, "foreBackColorSelector1");
            this.foreBackColorSelector1.Name = "foreBackColorSelector1";
            this.foreBackColorSelector1.BackgroundChanged += new System.EventHandler(this.foreBackColorSelector1_BackgroundChanged);
            this.foreBackColorSelector1.ForegroundChanged += new System.EventHandler(this.foreBackColorSelector1_ForegroundChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // colorDropdownButton1
            // 
            this.colorDropdownButton1.BackColor = System.Drawing.Color.White;

            this.colorDropdownButton1.DisplayText = GuiStrings.CreateCirclesFinishedStepTitle;
            resources.ApplyResources(this.colorDropdownButton1, "colorDropdownButton1");
            this.colorDropdownButton1.Name = "colorDropdownButton1";
            this.colorDropdownButton1.SelectedColor = System.Drawing.Color.Transparent;
            this.colorDropdownButton1.ColorSelected += new System.EventHandler(this.colorDropdownButton1_ColorSelected);
            // 
            // frmNorthArrow
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.colorDropdownButton1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.foreBackColorSelector1);
            this.Controls.Add(this.ckbShow);
            this.Controls.Add(this.cbNorthArrows);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "frmNorthArrow";
            this.ResumeLayout(false);

        }
        #endregion

        #region event handlers

        private void cbNorthArrow_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                // e.Graphics can do weird things (like stretch the shape), so we set a clip region before drawing.
                e.DrawBackground();
                // The clip is the item bounds shrunk by one pixel on each side. For example,
                // bounds of 0, 0, 100, 20 give a clip of 1, 1, 98, 18.
                Rectangle clipRectangle = new Rectangle(e.Bounds.Left + 1,
                                                       e.Bounds.Top + 1,
                                                       e.Bounds.Width - 2,
                                                       e.Bounds.Height - 2);
                e.Graphics.SetClip(clipRectangle);

                // draw the north arrow
                NorthArrowType type = (NorthArrowType)cbNorthArrows.Items[e.Index];
                // Each item is drawn from a new description that carries the dialog's current
                // colors, so every preview follows the color choices rather than only the selected
                // type.
                NorthArrowDescription nad = new NorthArrowDescription(type, new RectF(0, 0, 0, 0), true);

                nad.Color = foreBackColorSelector1.Foreground;
                nad.SecondColor = foreBackColorSelector1.Background;
                nad.BackgroundColor = colorDropdownButton1.SelectedColor;

                nad.DrawTo(e.Graphics, BackgroundType.None);

                // reset the clip and draw a focus rectangle to indicate association with an item in the drop-down list
                e.Graphics.ResetClip();
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void foreBackColorSelector1_BackgroundChanged(object sender, EventArgs e)
        {
            try
            {
                _NorthArrowDescription.SecondColor = foreBackColorSelector1.Background;
                // Redrawing the list lets every preview pick up the new color. The foreground and
                // background handlers both do this.
                cbNorthArrows.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void foreBackColorSelector1_ForegroundChanged(object sender, EventArgs e)
        {
            try
            {
                _NorthArrowDescription.Color = foreBackColorSelector1.Foreground;
                cbNorthArrows.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }


        private void cbNorthArrows_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // SelectedItem is null when nothing is selected, and the stored type is then left
                // unchanged.
                if (cbNorthArrows.SelectedItem != null)
                {
                   _NorthArrowDescription.Type = (NorthArrowType) cbNorthArrows.SelectedItem;
                }
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
            
        }

        private void ckbShow_Click(object sender, EventArgs e)
        {
            try
            {
                // The box is checked when the form is built and is later set from the assigned
                // description.
                _NorthArrowDescription.Visible = ckbShow.Checked;
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        private void colorDropdownButton1_ColorSelected(object sender, EventArgs e)
        {
            try
            {
                _NorthArrowDescription.BackgroundColor = colorDropdownButton1.SelectedColor;
                cbNorthArrows.Refresh();
            }
            catch (Exception ex)
            {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion event handlers
    }
}
