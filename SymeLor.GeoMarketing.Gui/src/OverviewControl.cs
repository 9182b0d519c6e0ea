/*
 * Hosts a map overview and a page preview in the same docked area and shows one of them according
 * to the current toolbar state. States with the map, draw, rectangle select, table edit, paint or
 * map layer flags show the map overview; any other state shows the page preview. Map overview
 * refresh is enabled only while the overview is visible and the caller allows refreshing.
 * BeginActions hides both views and freezes state changes until EndActions reapplies the current
 * toolbar state.
 */
using SymeLor.GeoMarketing.Api;
using System.Windows.Forms;

namespace SymeLor.GeoMarketing.Gui
{
    /// <summary>
    /// Description: This control is responsible for displaying a MapOverview of a map if a map is active and a PageOverview of a pagelayout if a pagelayout is active.
    ///  It tries to be clever and spares the PagelayoutPreview from getting updated if it is not visible.
    /// </summary>
    internal class OverviewControl : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        private MapOverview mapOverview1;
        private PagePreview pagePreview1;
        private bool _externalRefreshEnabled = true;
        /// <summary>
        /// Minus one matches no real state, so the first SetCurrentState call, and the one made by
        /// EndActions, always applies.
        /// </summary>
        private MenuToolState _currentState = (MenuToolState)(-1);

        private bool _insideBeginEndActions = false;

        #region Constructor
        public OverviewControl()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
        #endregion

        #region Public properties

        internal MapOverview MapOverview
        {
            get { return mapOverview1; }
        }

        internal PagePreview PagePreview
        {
            get { return pagePreview1; }
        }

        /// <summary>
        /// Stores the caller's choice; the map overview refresh also requires the overview to be
        /// visible, so a hidden overview stays off even when refresh is enabled.
        /// </summary>
        public void EnableRefresh(bool enable)
        {
            _externalRefreshEnabled = enable;
            if (mapOverview1.Visible && _externalRefreshEnabled)
            {
                mapOverview1.EnableRefresh(true);
            }
            else
            {
                mapOverview1.EnableRefresh(false);
            }
        }

        /// <summary>
        /// Ignored between BeginActions and EndActions, or when the state is unchanged. Any one of
        /// the listed flags is enough to select the map overview.
        /// </summary>
        public void SetCurrentState(MenuToolState toolbarState)
        {
            if (_insideBeginEndActions)
            {
                return;
            }
            if (_currentState == toolbarState)
            {
                return;
            }
            _currentState = toolbarState;
            bool showMapOverview = false;
            if ((MenuToolState.Map & toolbarState) != 0
                || (MenuToolState.DrawMode & toolbarState) != 0
                || (MenuToolState.SelectRectMode & toolbarState) != 0
                || (MenuToolState.EditTable & toolbarState) != 0
                || (MenuToolState.PaintMode & toolbarState) != 0
                || (MenuToolState.MapLayer & toolbarState) != 0)
            {
                showMapOverview = true;
            }

            this.SuspendLayout();
            if (showMapOverview)
            {
                if (_externalRefreshEnabled)
                {
                    mapOverview1.EnableRefresh(true);
                }
                else
                {
                    mapOverview1.EnableRefresh(false);
                }
                mapOverview1.Visible = true;
                pagePreview1.Visible = false;
            }
            else
            {
                mapOverview1.EnableRefresh(false);
                mapOverview1.Visible = false;
                pagePreview1.Visible = true;
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Needed to postpone refreshing of overviews when doing an undo/redo
        /// </summary>
        public void BeginActions()
        {
            this.mapOverview1.Visible = false;
            this.pagePreview1.Visible = false;
            this._insideBeginEndActions = true;
        }

        /// <summary>
        /// Clears the stored state so SetCurrentState cannot skip, then reapplies the toolbar state
        /// to make one view visible again, since BeginActions hid both.
        /// </summary>
        public void EndActions()
        {
            this._insideBeginEndActions = false;
            _currentState = (MenuToolState)(-1);
            SetCurrentState((MenuToolState)GuiManager.Instance.GetCurrentToolbarState());
        }

        #endregion

        #region Component Designer generated code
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
            this.mapOverview1 = new SymeLor.GeoMarketing.Gui.MapOverview();
            this.pagePreview1 = new SymeLor.GeoMarketing.Gui.PagePreview();
            this.SuspendLayout();
            // 
            // mapOverview1
            // 
            this.mapOverview1.BackColor = System.Drawing.SystemColors.Window;
            this.mapOverview1.Dock = DockStyle.Fill;
            this.mapOverview1.Location = new System.Drawing.Point(0, 0);
            this.mapOverview1.Name = "mapOverview1";
            this.mapOverview1.Size = new System.Drawing.Size(290, 284);
            this.mapOverview1.TabIndex = 0;
            // 
            // pagePreview1
            // 
            this.pagePreview1.Dock = DockStyle.Fill;
            this.pagePreview1.Location = new System.Drawing.Point(0, 0);
            this.pagePreview1.Name = "pagePreview1";
            this.pagePreview1.Size = new System.Drawing.Size(290, 284);
            this.pagePreview1.TabIndex = 1;
            // 
            // OverviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pagePreview1);
            this.Controls.Add(this.mapOverview1);
            this.Name = "OverviewControl";
            this.Size = new System.Drawing.Size(290, 284);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
