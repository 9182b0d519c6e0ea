/*
 * Shows the importer's result preview, the first table of ResultPreview, in a read-only grid that
 * cannot be sorted. Initialize subscribes to the importer's ResultPreviewChanged event and removes
 * any earlier subscription; Dispose also removes it. OnWorkerShown forces one refresh. Each
 * refresh rebinds the grid and formats non-text columns as numbers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui.DynamicWizard;

namespace SymeLor.GeoMarketing.Gui.Wizards.DynamicImportWizard
{
	internal partial class ResultWorker : BaseWorker
	{
		private DynamicImportHandler _DataHandler;

		public ResultWorker()
		{
			InitializeComponent();
			dataGridView1.BorderStyle = BorderStyle.None;
			dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
			dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			dataGridView1.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			// Without this, the grid would draw its headers with the system visual style and
			// ignore the white back colour and bold font set here.
			dataGridView1.EnableHeadersVisualStyles = false;
			dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridView1.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 3, 0, 3);
			dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
			dataGridView1.ColumnHeadersDefaultCellStyle.Font = new Font(dataGridView1.ColumnHeadersDefaultCellStyle.Font, FontStyle.Bold);
			dataGridView1.RowHeadersDefaultCellStyle.BackColor = Color.White;
			dataGridView1.BackgroundColor = Color.White;
		}

		public override void OnWorkerShown()
		{
			this.Handle_DataImporter_ResultPreviewChanged(this, EventArgs.Empty);
			base.OnWorkerShown();
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribing stops the importer's event from keeping a reference to this disposed
			// control.
			if (_DataHandler != null)
				_DataHandler.DataImporter.ResultPreviewChanged -= Handle_DataImporter_ResultPreviewChanged;

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public void Initialize(DynamicImportHandler dataHandler)
		{
			if (_DataHandler != null)
				_DataHandler.DataImporter.ResultPreviewChanged -= Handle_DataImporter_ResultPreviewChanged;

			_DataHandler = dataHandler;
			_DataHandler.DataImporter.ResultPreviewChanged += Handle_DataImporter_ResultPreviewChanged;
		}

		private void Handle_DataImporter_ResultPreviewChanged(object sender, EventArgs e)
		{
			try
			{
				//Wenn wir einen Worker haben, ist the Parent != null. Wird auf der Shown()- Methode gesetzt.
				if (this.Parent != null)
				{
					// Generated columns default to automatic sorting, which the grid does not
					// allow under the designer's FullColumnSelect, so selection changes to
					// CellSelect before the columns are rebuilt.
					dataGridView1.SelectionMode = DataGridViewSelectionMode.CellSelect;
					dataGridView1.SuspendLayout();
					// Autosizing and headers are off while the columns are rebuilt, and are turned
					// back on afterwards so sizes come from the finished columns.
					dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
					dataGridView1.ColumnHeadersVisible = false;
					dataGridView1.DataSource = null;
					// Setting the source to null first makes the grid create its columns again
					// from the new table.
					dataGridView1.DataSource = _DataHandler.ResultPreview.Tables[0];
					// CurrentInfo is read-only; one writable copy of the current culture's format
					// is shared by all numeric columns.
					System.Globalization.NumberFormatInfo numberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
					foreach (DataGridViewColumn dgv in dataGridView1.Columns)
					{
						if (dgv.ValueType != typeof(string))
						{
							dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
							dgv.DefaultCellStyle.FormatProvider = numberFormat;
							// "N" gives group separators and two decimals by default, so 1234.5
							// shows as 1.234,50 under a German culture.
							dgv.DefaultCellStyle.Format = "N";
						}
						else
							dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
					}
					dataGridView1.ColumnHeadersVisible = true;
					dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
					dataGridView1.ResumeLayout();
					// Clears the current cell so no cell appears selected after a refresh.
					dataGridView1.CurrentCell = null;
				}
			}
			catch
			{
				// On any error, headers, autosizing and layout are restored, and the grid stays
				// usable without the exception being passed on.
				dataGridView1.ColumnHeadersVisible = true;
				dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
				dataGridView1.ResumeLayout();
			}
		}
	}


	/// <summary>
	/// Both Sort overloads do nothing, so clicking a header or calling Sort leaves the preview in
	/// the table's row order.
	/// </summary>
	internal class UnsortableDataGridView : DataGridView
	{
		public override void Sort(DataGridViewColumn dataGridViewColumn, System.ComponentModel.ListSortDirection direction)
		{
		}

		public override void Sort(System.Collections.IComparer comparer)
		{
		}
	}
}
