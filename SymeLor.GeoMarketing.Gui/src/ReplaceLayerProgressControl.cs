/*
 * Shows the stages of a layer replacement as rows, each with an OK mark, plus one arrow that moves
 * to the running row, a progress bar and a text line. The replacement code drives the rows through
 * the IReplaceLayerSteps calls and through StartBackup, FinishBackup or DisableBackup. Each start
 * call moves the arrow, and each end call hides it and shows that row's mark. Between Start and
 * Stop the control listens to the application's progress events, fills the bar from them and hands
 * the Cancelled flag back on each step. Every update pumps the message loop so the change appears
 * before the caller continues.
 */
namespace SymeLor.GeoMarketing.Gui
{
    using SymeLor.GeoMarketing.Api;
    using SymeLor.GeoMarketing.Interfaces;
    using SymeLor.GeoMarketing.Reporting;
    using SymeLor.GeoMarketing.Shared;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Step panel for a layer replacement. Each step moves an arrow to its row on start and shows
    /// an OK mark on finish. While running, it also mirrors the application's progress events in
    /// the bar and text.
    /// </summary>
    internal class ReplaceLayerProgressControl : UserControl, IReplaceLayerSteps
    {
        /// <summary>
        /// Holds the application's ignore setting from before Start so that Stop can put it back.
        /// It has meaning only between a Start and its Stop.
        /// </summary>
        private bool _guiIgnoresProgressEvents;
        /// <summary>
        /// The cancel request. Every ProgressStep copies it into the progress object, and
        /// ProgressStart and ProgressReset clear it.
        /// </summary>
        private bool _cancelled;
        private IContainer components;
        private GroupBox groupBox1;
        private Panel pnlBackup;
        private Label lblBackup;
        private Panel pnlBackupOkImage;
        private Panel pnlReplaceMapLayers;
        private Panel pnlReplaceMapLayersOkImage;
        private Label lblReplaceMapLayers;
        private Panel pnlUpdateLayer;
        private Panel pnlUpdateLayerOkImage;
        private Label lblUpdateLayer;
        private ProgressBar progressBar1;
        /// <summary>
        /// The one arrow shared by all rows. Only its Top changes, so it stays in its own column.
        /// </summary>
        private Panel pnlCurrentJobImage;
        private Label lblProgress;
        private Panel pnlUpdateRelations;
        private Panel pnlUpdateRelationsOkImage;
        private Label lblUpdateRelations;
        private Panel pnlSaveLayouts;
        private Label lblSaveLAyouts;
        private Panel pnlSaveLayoutsOkImage;

        public ReplaceLayerProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call once per run and pair it with Stop. Otherwise the handlers stay attached to the
        /// application and the ignore flag stays forced on.
        /// </summary>
        public void Start()
        {
            // Clears all marks and the arrow, so a reused control starts with no step shown as
            // done.
            this.pnlBackupOkImage.Visible = false;
            this.pnlUpdateLayerOkImage.Visible = false;
            this.pnlUpdateRelationsOkImage.Visible = false;
            this.pnlReplaceMapLayersOkImage.Visible = false;
            this.pnlSaveLayoutsOkImage.Visible = false;
            this.pnlCurrentJobImage.Visible = false;

            GuiComponentAccessor.Instance.RegioApplication.ProgressStart += Handle_RegioApplication_ProgressStart;
            GuiComponentAccessor.Instance.RegioApplication.ProgressStep += Handle_RegioApplication_ProgressStep;
            GuiComponentAccessor.Instance.RegioApplication.ProgressReset += Handle_RegioApplication_ProgressReset;
            // The previous ignore setting must be read before it is forced to true, so that Stop
            // can restore it.
            _guiIgnoresProgressEvents = GuiComponentAccessor.Instance.ProgressEventsIgnored;
            GuiComponentAccessor.Instance.IgnoreProgressEvents(true);
        }

        public void Stop()
        {
            GuiComponentAccessor.Instance.RegioApplication.ProgressStart -= Handle_RegioApplication_ProgressStart;
            GuiComponentAccessor.Instance.RegioApplication.ProgressStep -= Handle_RegioApplication_ProgressStep;
            GuiComponentAccessor.Instance.RegioApplication.ProgressReset -= Handle_RegioApplication_ProgressReset;
            // Restores the saved setting rather than false, so a caller that already ignored
            // progress events keeps doing so.
            GuiComponentAccessor.Instance.IgnoreProgressEvents(_guiIgnoresProgressEvents);
        }

        /// <summary>
        /// Set from outside to request a cancel. It is only passed on at the next progress step.
        /// </summary>
        public Boolean Cancelled
        {
            get { return _cancelled;}
            set 
            {
                _cancelled = value;
            }
        }

        private void Handle_RegioApplication_ProgressStart(Progress p)
        {
            // A new progress run clears any earlier cancel request.
            _cancelled = false;
            progressBar1.Minimum = p.Minimum;
            progressBar1.Maximum = p.Maximum;
            // Value is set after the new bounds, so the bar starts at the new Minimum. For
            // example, a run from 0 to 250 that follows a run from 0 to 100 starts at 0.
            progressBar1.Value = progressBar1.Minimum;
            lblProgress.Text = createProgressText(p);
            // Processes pending window messages, so the panel repaints and input is handled while
            // the work holds the UI thread.
            Application.DoEvents();
        }

        private void Handle_RegioApplication_ProgressStep(Progress p)
        {
            // Out-of-range values are skipped because ProgressBar.Value throws when given a value
            // outside Minimum..Maximum.
            if (p.Value >= progressBar1.Minimum && p.Value <= progressBar1.Maximum)
                progressBar1.Value = p.Value;
            // The cancel request travels back to the progress source only through this step event.
            p.Cancelled = _cancelled;
            Application.DoEvents();
        }

        private void Handle_RegioApplication_ProgressReset(Progress p)
        {
            _cancelled = false;
            // Only the bar value and the cancel flag go back. The bounds and the text keep the
            // values from the last ProgressStart.
            progressBar1.Value = progressBar1.Minimum;
            Application.DoEvents();
        }

        private string createProgressText(Progress p)
        {
            // For the import message only the first format argument is passed. All other messages
            // get the whole array.
            if (p.ID == "Progress_Import")
            {
                // For the import message, FormatArgs must be an object array with at least one
                // element. Otherwise the cast or the index throws.
                return GuiComponentAccessor.Instance.StringTable.Get(p.ID, ((object[])p.FormatArgs)[0]);
            }
            else
            {
                return GuiComponentAccessor.Instance.StringTable.Get(p.ID, (object[])p.FormatArgs);
            }
        }

        internal void StartBackup()
        {
            // The OK mark sits inside its step panel while the arrow sits in the group box. Its
            // location goes through screen coordinates so that only its Y lines the arrow up with
            // that row.
            Point p = this.pnlBackupOkImage.Parent.PointToScreen(this.pnlBackupOkImage.Location);
            // Example: a mark at Y 2 inside a row panel whose top is 40 in the group box puts the
            // arrow's Top at 42 after the screen round trip.
            this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
            this.pnlCurrentJobImage.Visible = true;
            Application.DoEvents();
        }

        internal void FinishBackup()
        {
            this.pnlCurrentJobImage.Visible = false;
            // The arrow is hidden on finish, so between two steps no row shows as running.
            this.pnlBackupOkImage.Visible = true;
            Application.DoEvents();
        }

        /// <summary>
        /// Greys out the backup row and hides its marks when that step does not run.
        /// </summary>
        internal void DisableBackup()
        {
            this.pnlCurrentJobImage.Visible = false;
            this.lblBackup.Enabled = false;
            this.pnlBackupOkImage.Visible = false;
            Application.DoEvents();
        }
        #region IReplaceLayerSteps Members

        void IReplaceLayerSteps.StartUpdateLayer()
        {
            // Placed the same way as in StartBackup, but against this row's OK mark. Start and end
            // calls touch only their own row's mark, so finished rows keep theirs.
            Point p = this.pnlUpdateLayerOkImage.Parent.PointToScreen(this.pnlUpdateLayerOkImage.Location);
            this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
            this.pnlCurrentJobImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.EndUpdateLayer()
        {
            this.pnlCurrentJobImage.Visible = false;
            // Marks only this row as done and leaves the other rows as they are.
            this.pnlUpdateLayerOkImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.StartUpdateRelations()
        {
            // Row positions come from the layout resources, and nothing here enforces a step
            // order. The arrow jumps to whichever row is named.
            Point p = this.pnlUpdateRelationsOkImage.Parent.PointToScreen(this.pnlUpdateRelationsOkImage.Location);
            this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
            this.pnlCurrentJobImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.EndUpdateRelations()
        {
            this.pnlCurrentJobImage.Visible = false;
            this.pnlUpdateRelationsOkImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.StartReplaceMapLayers()
        {
            // Uses the same screen-coordinate conversion as the other start calls, because the
            // mark and the arrow have different parents.
            Point p = this.pnlReplaceMapLayersOkImage.Parent.PointToScreen(this.pnlReplaceMapLayersOkImage.Location);
            this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
            this.pnlCurrentJobImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.EndReplaceMapLayers()
        {
            this.pnlCurrentJobImage.Visible = false;
            this.pnlReplaceMapLayersOkImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.StartSaveLayouts()
        {
            // The save-layouts row is handled like the others: the arrow moves here and the OK
            // mark appears in EndSaveLayouts.
            Point p = this.pnlSaveLayoutsOkImage.Parent.PointToScreen(this.pnlSaveLayoutsOkImage.Location);
            this.pnlCurrentJobImage.Top = this.pnlCurrentJobImage.Parent.PointToClient(p).Y;
            this.pnlCurrentJobImage.Visible = true;
            Application.DoEvents();
        }

        void IReplaceLayerSteps.EndSaveLayouts()
        {
            this.pnlCurrentJobImage.Visible = false;
            this.pnlSaveLayoutsOkImage.Visible = true;
            Application.DoEvents();
        }
        #endregion

        protected override void Dispose( bool disposing )
        {
            // components holds the components created by the designer. The child controls are
            // disposed by the base call.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Positions, sizes and texts of every row come from the resource file through
        /// ApplyResources. Only the arrow image, the window colour, the border and the scaling mode
        /// are set here in code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SymeLor.GeoMarketing.Gui.ReplaceLayerProgressControl));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pnlSaveLayouts = new System.Windows.Forms.Panel();
            this.pnlSaveLayoutsOkImage = new System.Windows.Forms.Panel();
            this.lblSaveLAyouts = new System.Windows.Forms.Label();
            this.pnlUpdateRelations = new System.Windows.Forms.Panel();
            this.pnlUpdateRelationsOkImage = new System.Windows.Forms.Panel();
            this.lblUpdateRelations = new System.Windows.Forms.Label();
            this.lblProgress = new System.Windows.Forms.Label();
            this.pnlCurrentJobImage = new System.Windows.Forms.Panel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlReplaceMapLayers = new System.Windows.Forms.Panel();
            this.pnlReplaceMapLayersOkImage = new System.Windows.Forms.Panel();
            this.lblReplaceMapLayers = new System.Windows.Forms.Label();
            this.pnlUpdateLayer = new System.Windows.Forms.Panel();
            this.pnlUpdateLayerOkImage = new System.Windows.Forms.Panel();
            this.lblUpdateLayer = new System.Windows.Forms.Label();
            this.pnlBackup = new System.Windows.Forms.Panel();
            this.pnlBackupOkImage = new System.Windows.Forms.Panel();
            this.lblBackup = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.pnlSaveLayouts.SuspendLayout();
            this.pnlUpdateRelations.SuspendLayout();
            this.pnlReplaceMapLayers.SuspendLayout();
            this.pnlUpdateLayer.SuspendLayout();
            this.pnlBackup.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pnlSaveLayouts);
            this.groupBox1.Controls.Add(this.pnlUpdateRelations);
            this.groupBox1.Controls.Add(this.lblProgress);
            this.groupBox1.Controls.Add(this.pnlCurrentJobImage);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.pnlReplaceMapLayers);
            this.groupBox1.Controls.Add(this.pnlUpdateLayer);
            this.groupBox1.Controls.Add(this.pnlBackup);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // pnlSaveLayouts
            // 
            this.pnlSaveLayouts.Controls.Add(this.pnlSaveLayoutsOkImage);
            this.pnlSaveLayouts.Controls.Add(this.lblSaveLAyouts);
            resources.ApplyResources(this.pnlSaveLayouts, "pnlSaveLayouts");
            this.pnlSaveLayouts.Name = "pnlSaveLayouts";
            // 
            // pnlSaveLayoutsOkImage
            // 
            resources.ApplyResources(this.pnlSaveLayoutsOkImage, "pnlSaveLayoutsOkImage");
            this.pnlSaveLayoutsOkImage.Name = "pnlSaveLayoutsOkImage";
            // 
            // lblSaveLAyouts
            // 
            resources.ApplyResources(this.lblSaveLAyouts, "lblSaveLAyouts");
            this.lblSaveLAyouts.Name = "lblSaveLAyouts";
            // 
            // pnlUpdateRelations
            // 
            this.pnlUpdateRelations.Controls.Add(this.pnlUpdateRelationsOkImage);
            this.pnlUpdateRelations.Controls.Add(this.lblUpdateRelations);
            resources.ApplyResources(this.pnlUpdateRelations, "pnlUpdateRelations");
            this.pnlUpdateRelations.Name = "pnlUpdateRelations";
            // 
            // pnlUpdateRelationsOkImage
            // 
            resources.ApplyResources(this.pnlUpdateRelationsOkImage, "pnlUpdateRelationsOkImage");
            this.pnlUpdateRelationsOkImage.Name = "pnlUpdateRelationsOkImage";
            // 
            // lblUpdateRelations
            // 
            resources.ApplyResources(this.lblUpdateRelations, "lblUpdateRelations");
            this.lblUpdateRelations.Name = "lblUpdateRelations";
            // 
            // lblProgress
            // 
            resources.ApplyResources(this.lblProgress, "lblProgress");
            this.lblProgress.Name = "lblProgress";
            // 
            // pnlCurrentJobImage
            // 
            this.pnlCurrentJobImage.BackgroundImage = (global::System.Drawing.Image)IconResources.arrow_right_16;
            resources.ApplyResources(this.pnlCurrentJobImage, "pnlCurrentJobImage");
            this.pnlCurrentJobImage.Name = "pnlCurrentJobImage";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // pnlReplaceMapLayers
            // 
            this.pnlReplaceMapLayers.Controls.Add(this.pnlReplaceMapLayersOkImage);
            this.pnlReplaceMapLayers.Controls.Add(this.lblReplaceMapLayers);
            resources.ApplyResources(this.pnlReplaceMapLayers, "pnlReplaceMapLayers");
            this.pnlReplaceMapLayers.Name = "pnlReplaceMapLayers";
            // 
            // pnlReplaceMapLayersOkImage
            // 
            resources.ApplyResources(this.pnlReplaceMapLayersOkImage, "pnlReplaceMapLayersOkImage");
            this.pnlReplaceMapLayersOkImage.Name = "pnlReplaceMapLayersOkImage";
            // 
            // lblReplaceMapLayers
            // 
            resources.ApplyResources(this.lblReplaceMapLayers, "lblReplaceMapLayers");
            this.lblReplaceMapLayers.Name = "lblReplaceMapLayers";
            // 
            // pnlUpdateLayer
            // 
            this.pnlUpdateLayer.Controls.Add(this.pnlUpdateLayerOkImage);
            this.pnlUpdateLayer.Controls.Add(this.lblUpdateLayer);
            resources.ApplyResources(this.pnlUpdateLayer, "pnlUpdateLayer");
            this.pnlUpdateLayer.Name = "pnlUpdateLayer";
            // 
            // pnlUpdateLayerOkImage
            // 
            resources.ApplyResources(this.pnlUpdateLayerOkImage, "pnlUpdateLayerOkImage");
            this.pnlUpdateLayerOkImage.Name = "pnlUpdateLayerOkImage";
            // 
            // lblUpdateLayer
            // 
            resources.ApplyResources(this.lblUpdateLayer, "lblUpdateLayer");
            this.lblUpdateLayer.Name = "lblUpdateLayer";
            // 
            // pnlBackup
            // 
            this.pnlBackup.Controls.Add(this.pnlBackupOkImage);
            this.pnlBackup.Controls.Add(this.lblBackup);
            resources.ApplyResources(this.pnlBackup, "pnlBackup");
            this.pnlBackup.Name = "pnlBackup";
            // 
            // pnlBackupOkImage
            // 
            resources.ApplyResources(this.pnlBackupOkImage, "pnlBackupOkImage");
            this.pnlBackupOkImage.Name = "pnlBackupOkImage";
            // 
            // lblBackup
            // 
            resources.ApplyResources(this.lblBackup, "lblBackup");
            this.lblBackup.Name = "lblBackup";
            // 
            // ReplaceLayerProgressControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.groupBox1);
            this.Name = "ReplaceLayerProgressControl";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.pnlSaveLayouts.ResumeLayout(false);
            this.pnlSaveLayouts.PerformLayout();
            this.pnlUpdateRelations.ResumeLayout(false);
            this.pnlUpdateRelations.PerformLayout();
            this.pnlReplaceMapLayers.ResumeLayout(false);
            this.pnlReplaceMapLayers.PerformLayout();
            this.pnlUpdateLayer.ResumeLayout(false);
            this.pnlUpdateLayer.PerformLayout();
            this.pnlBackup.ResumeLayout(false);
            this.pnlBackup.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
