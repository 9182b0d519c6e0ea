using System; using System.Collections; using System.Drawing; using System.ComponentModel; using System.Windows.Forms; using FarPoint.Win.Spread;
namespace SymeLor.GeoMarketing.Gui.Controls {
    partial class DataSeriesConfig {
        private System.ComponentModel.IContainer components;
        private FarPoint.Win.Spread.FpSpread spread;
        private FarPoint.Win.Spread.SheetView sheet;

        protected override void Dispose( bool disposing ) {
            if( disposing && (components != null) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( DataSeriesConfig ) );
            FarPoint.Win.Spread.TipAppearance appearance2 = new FarPoint.Win.Spread.TipAppearance();
            this.spread = new FarPoint.Win.Spread.FpSpread();
            this.sheet = new FarPoint.Win.Spread.SheetView();
            ((System.ComponentModel.ISupportInitialize)(this.spread)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sheet)).BeginInit();
            this.SuspendLayout();
            // 
            // spread
            // 
            this.spread.About = "2.0.7.0";
            resources.ApplyResources( this.spread, "spread" );
            this.spread.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.Never;
            this.spread.Name = "spread";
            this.spread.Sheets.AddRange( new FarPoint.Win.Spread.SheetView[] {
            this.sheet} );
            appearance2.BackColor = System.Drawing.SystemColors.Info;
            appearance2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)) );
            appearance2.ForeColor = System.Drawing.SystemColors.InfoText;
            this.spread.TextTipAppearance = appearance2;
            this.spread.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            // 
            // sheet
            // 
            this.sheet.Reset();
            this.sheet.SheetName = "sheet";
            // Formulas and custom names must be loaded with R1C1 reference style
            this.sheet.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
            this.sheet.ColumnCount = 2;
            this.sheet.RowCount = 5;
            this.sheet.AllowNoteEdit = false;
            this.sheet.RowHeader.AutoText = FarPoint.Win.Spread.HeaderAutoText.Blank;
            this.sheet.RowHeader.Rows.Default.Resizable = true;
            this.sheet.RowHeader.Visible = false;
            this.sheet.Rows.Default.Resizable = true;
            // Formulas and custom names must be loaded with R1C1 reference style
            this.sheet.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // DataSeriesConfig
            // 
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.spread );
            this.Name = "DataSeriesConfig";
            ((System.ComponentModel.ISupportInitialize)(this.spread)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sheet)).EndInit();
            this.ResumeLayout( false );

        }

        #endregion
    }
}
