using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Presentations
{
    /// <summary>
    /// Lets the user tick the statistic rows (sum, minimum, maximum, average) a layout table
    /// shows under its objects; the given keys start ticked.
    /// </summary>
    internal class frmChooseTableStatisticKeys : DefaultModalFormBase
    {
        private static readonly StatisticKey[] Keys = { StatisticKey.Sum, StatisticKey.Minimum, StatisticKey.Maximum, StatisticKey.Average };
        private static readonly string[] TextKeys = { "frmStatisticsSum", "frmStatisticsMinimum", "frmStatisticsMaximum", "frmStatisticsAverage" };

        private CheckedListBox clbStatistics;
        private Button btnOK;
        private Button btnCancel;

        public frmChooseTableStatisticKeys(int[] statisticKeys)
        {
            InitializeComponent();
            for (int i = 0; i < Keys.Length; i++)
                clbStatistics.Items.Add(GuiManager.StringTable.Get(TextKeys[i]), Array.IndexOf(statisticKeys, (int)Keys[i]) >= 0);
        }

        /// <summary>The keys of the ticked statistics, in the order of the list.</summary>
        public int[] SelectedStatistics
        {
            get
            {
                List<int> keys = new List<int>();
                for (int i = 0; i < Keys.Length; i++)
                {
                    if (clbStatistics.GetItemChecked(i))
                        keys.Add((int)Keys[i]);
                }
                return keys.ToArray();
            }
        }

        private void InitializeComponent()
        {
            this.clbStatistics = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.clbStatistics.CheckOnClick = true;
            this.clbStatistics.Location = new System.Drawing.Point(12, 12);
            this.clbStatistics.Size = new System.Drawing.Size(250, 84);
            this.clbStatistics.Name = "clbStatistics";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(106, 108);
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(187, 108);
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(274, 143);
            this.Controls.Add(this.clbStatistics);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmChooseTableStatisticKeys";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Statistics";
            this.ResumeLayout(false);
        }
    }
}
