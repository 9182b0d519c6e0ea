namespace SymeLor.GeoMarketing.Gui
{
    partial class frmProjectProperties
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Infragistics.Win.UltraWinTree.UltraTree tvResources;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.Panel pnlLayout;

        private System.Windows.Forms.Panel pnlProject;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbLayoutVersion;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbLayoutKey;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tbThema;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbAuthor;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox tbComment;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.TextBox tbKeywords;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox tbCategory;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox tbCompany;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox tbStatus;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label lbChanged;
        private System.Windows.Forms.Label lbCreated;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lbLayoutSaved;
        private System.Windows.Forms.Label lbLayoutCreated;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbLayoutStatus;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox tbLayoutComment;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox tbLayoutKeywords;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.TextBox tbLayoutCategory;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox tbLayoutThema;
        private System.Windows.Forms.PictureBox pbPreview;
        private System.Windows.Forms.Panel pnlColumn;
        private System.Windows.Forms.Label lColumnDescription;
        private System.Windows.Forms.TextBox tbColumnDescriptionEN;
        private System.Windows.Forms.TextBox tbColumnKey;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.TextBox tbShortNameDE;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.TextBox tbMatchLayerKey;
        private System.Windows.Forms.Label lColumnContent;
        private System.Windows.Forms.TextBox tbColumnNameDE;
        private System.Windows.Forms.TextBox tbColumnNameEN;
        private System.Windows.Forms.Label lColumnName;
        private System.Windows.Forms.Label lColumnEN;
        private System.Windows.Forms.Panel pnlLayer;
        private System.Windows.Forms.TextBox tbLegendEN;
        private System.Windows.Forms.TextBox tbLegendDE;
        private System.Windows.Forms.TextBox tbLayerNameEN;
        private System.Windows.Forms.Label lLAyerEN;
        private System.Windows.Forms.Label lLayerDE;
        private System.Windows.Forms.Label lLayerName;
        private System.Windows.Forms.Label lLayerLegendName;
        private System.Windows.Forms.TextBox tbLayerNameDE;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.TextBox tbLayerComment;
        private System.Windows.Forms.Button btnFillAutomatically;
        private System.Windows.Forms.TextBox tbLayerDomain;
        private System.Windows.Forms.TextBox tbLayerSubtype;
        private System.Windows.Forms.TextBox tbLayerSource;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.TextBox tbLayerLanguage;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox tbLayerCountry;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox tbLayerScale;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox tbLayerVersion;
        private System.Windows.Forms.TextBox tbLayerKey;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox tbShortNameEN;
        private System.Windows.Forms.DataGridView dgvColumnFreeTexts;
        private System.Windows.Forms.DataGridViewTextBoxColumn colDE;
        private System.Windows.Forms.DataGridViewTextBoxColumn colEN;
        private System.Windows.Forms.Label lQISuffix;
        private System.Windows.Forms.Label lQIPrefix;
        private System.Windows.Forms.TextBox tbQuickinfoSuffixEN;
        private System.Windows.Forms.TextBox tbQuickinfoSuffixDE;
        private System.Windows.Forms.TextBox tbQuickinfoPrefixEN;
        private System.Windows.Forms.TextBox tbQuickinfoPrefixDE;
        private System.Windows.Forms.Label lColumnDE;
        private System.Windows.Forms.TextBox tbColumnDescriptionDE;

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmProjectProperties));
            Infragistics.Win.UltraWinTree.Override _override1 = new Infragistics.Win.UltraWinTree.Override();
            this.tvResources = new Infragistics.Win.UltraWinTree.UltraTree();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.pnlColumn = new System.Windows.Forms.Panel();
            this.tbColumnDescriptionDE = new System.Windows.Forms.TextBox();
            this.lQISuffix = new System.Windows.Forms.Label();
            this.lQIPrefix = new System.Windows.Forms.Label();
            this.tbQuickinfoSuffixEN = new System.Windows.Forms.TextBox();
            this.tbQuickinfoSuffixDE = new System.Windows.Forms.TextBox();
            this.tbQuickinfoPrefixEN = new System.Windows.Forms.TextBox();
            this.tbQuickinfoPrefixDE = new System.Windows.Forms.TextBox();
            this.lColumnDE = new System.Windows.Forms.Label();
            this.dgvColumnFreeTexts = new System.Windows.Forms.DataGridView();
            this.colDE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colEN = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tbShortNameEN = new System.Windows.Forms.TextBox();
            this.lColumnContent = new System.Windows.Forms.Label();
            this.tbColumnNameDE = new System.Windows.Forms.TextBox();
            this.tbColumnNameEN = new System.Windows.Forms.TextBox();
            this.lColumnEN = new System.Windows.Forms.Label();
            this.label32 = new System.Windows.Forms.Label();
            this.tbMatchLayerKey = new System.Windows.Forms.TextBox();
            this.lColumnDescription = new System.Windows.Forms.Label();
            this.tbColumnDescriptionEN = new System.Windows.Forms.TextBox();
            this.tbColumnKey = new System.Windows.Forms.TextBox();
            this.label29 = new System.Windows.Forms.Label();
            this.tbShortNameDE = new System.Windows.Forms.TextBox();
            this.label30 = new System.Windows.Forms.Label();
            this.lColumnName = new System.Windows.Forms.Label();
            this.pnlLayer = new System.Windows.Forms.Panel();
            this.tbLegendEN = new System.Windows.Forms.TextBox();
            this.tbLegendDE = new System.Windows.Forms.TextBox();
            this.tbLayerNameEN = new System.Windows.Forms.TextBox();
            this.lLAyerEN = new System.Windows.Forms.Label();
            this.lLayerDE = new System.Windows.Forms.Label();
            this.lLayerName = new System.Windows.Forms.Label();
            this.lLayerLegendName = new System.Windows.Forms.Label();
            this.tbLayerNameDE = new System.Windows.Forms.TextBox();
            this.label27 = new System.Windows.Forms.Label();
            this.tbLayerComment = new System.Windows.Forms.TextBox();
            this.btnFillAutomatically = new System.Windows.Forms.Button();
            this.tbLayerDomain = new System.Windows.Forms.TextBox();
            this.tbLayerSubtype = new System.Windows.Forms.TextBox();
            this.tbLayerSource = new System.Windows.Forms.TextBox();
            this.label31 = new System.Windows.Forms.Label();
            this.tbLayerLanguage = new System.Windows.Forms.TextBox();
            this.label26 = new System.Windows.Forms.Label();
            this.tbLayerCountry = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.tbLayerScale = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.tbLayerVersion = new System.Windows.Forms.TextBox();
            this.tbLayerKey = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.pnlLayout = new System.Windows.Forms.Panel();
            this.pbPreview = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lbLayoutSaved = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbLayoutStatus = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tbLayoutComment = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.tbLayoutKeywords = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.tbLayoutCategory = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.tbLayoutThema = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbLayoutVersion = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbLayoutKey = new System.Windows.Forms.TextBox();
            this.lbLayoutCreated = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlProject = new System.Windows.Forms.Panel();
            this.label22 = new System.Windows.Forms.Label();
            this.label21 = new System.Windows.Forms.Label();
            this.lbChanged = new System.Windows.Forms.Label();
            this.lbCreated = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.tbStatus = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.tbComment = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tbKeywords = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.tbCategory = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.tbCompany = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbThema = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.tbAuthor = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.tvResources)).BeginInit();
            this.pnlRight.SuspendLayout();
            this.pnlColumn.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvColumnFreeTexts)).BeginInit();
            this.pnlLayer.SuspendLayout();
            this.pnlLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).BeginInit();
            this.pnlProject.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvResources
            // 
            this.tvResources.HideSelection = false;
            resources.ApplyResources(this.tvResources, "tvResources");
            this.tvResources.Name = "tvResources";
            _override1.SelectionType = Infragistics.Win.UltraWinTree.SelectType.None;
            this.tvResources.Override = _override1;
            this.tvResources.AfterSelect += new Infragistics.Win.UltraWinTree.AfterNodeSelectEventHandler(this.tvResources_AfterSelect);
            // 
            // pnlRight
            // 
            this.pnlRight.Controls.Add(this.pnlColumn);
            this.pnlRight.Controls.Add(this.pnlLayer);
            this.pnlRight.Controls.Add(this.pnlLayout);
            this.pnlRight.Controls.Add(this.pnlProject);
            resources.ApplyResources(this.pnlRight, "pnlRight");
            this.pnlRight.Name = "pnlRight";
            // 
            // pnlColumn
            // 
            this.pnlColumn.Controls.Add(this.tbColumnDescriptionDE);
            this.pnlColumn.Controls.Add(this.lQISuffix);
            this.pnlColumn.Controls.Add(this.lQIPrefix);
            this.pnlColumn.Controls.Add(this.tbQuickinfoSuffixEN);
            this.pnlColumn.Controls.Add(this.tbQuickinfoSuffixDE);
            this.pnlColumn.Controls.Add(this.tbQuickinfoPrefixEN);
            this.pnlColumn.Controls.Add(this.tbQuickinfoPrefixDE);
            this.pnlColumn.Controls.Add(this.lColumnDE);
            this.pnlColumn.Controls.Add(this.dgvColumnFreeTexts);
            this.pnlColumn.Controls.Add(this.tbShortNameEN);
            this.pnlColumn.Controls.Add(this.lColumnContent);
            this.pnlColumn.Controls.Add(this.tbColumnNameDE);
            this.pnlColumn.Controls.Add(this.tbColumnNameEN);
            this.pnlColumn.Controls.Add(this.lColumnEN);
            this.pnlColumn.Controls.Add(this.label32);
            this.pnlColumn.Controls.Add(this.tbMatchLayerKey);
            this.pnlColumn.Controls.Add(this.lColumnDescription);
            this.pnlColumn.Controls.Add(this.tbColumnDescriptionEN);
            this.pnlColumn.Controls.Add(this.tbColumnKey);
            this.pnlColumn.Controls.Add(this.label29);
            this.pnlColumn.Controls.Add(this.tbShortNameDE);
            this.pnlColumn.Controls.Add(this.label30);
            this.pnlColumn.Controls.Add(this.lColumnName);
            resources.ApplyResources(this.pnlColumn, "pnlColumn");
            this.pnlColumn.Name = "pnlColumn";
            this.pnlColumn.TabStop = true;
            // 
            // tbColumnDescriptionDE
            // 
            resources.ApplyResources(this.tbColumnDescriptionDE, "tbColumnDescriptionDE");
            this.tbColumnDescriptionDE.Name = "tbColumnDescriptionDE";
            this.tbColumnDescriptionDE.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // lQISuffix
            // 
            resources.ApplyResources(this.lQISuffix, "lQISuffix");
            this.lQISuffix.Name = "lQISuffix";
            // 
            // lQIPrefix
            // 
            resources.ApplyResources(this.lQIPrefix, "lQIPrefix");
            this.lQIPrefix.Name = "lQIPrefix";
            // 
            // tbQuickinfoSuffixEN
            // 
            resources.ApplyResources(this.tbQuickinfoSuffixEN, "tbQuickinfoSuffixEN");
            this.tbQuickinfoSuffixEN.Name = "tbQuickinfoSuffixEN";
            this.tbQuickinfoSuffixEN.TabStop = false;
            this.tbQuickinfoSuffixEN.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // tbQuickinfoSuffixDE
            // 
            resources.ApplyResources(this.tbQuickinfoSuffixDE, "tbQuickinfoSuffixDE");
            this.tbQuickinfoSuffixDE.Name = "tbQuickinfoSuffixDE";
            this.tbQuickinfoSuffixDE.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // tbQuickinfoPrefixEN
            // 
            resources.ApplyResources(this.tbQuickinfoPrefixEN, "tbQuickinfoPrefixEN");
            this.tbQuickinfoPrefixEN.Name = "tbQuickinfoPrefixEN";
            this.tbQuickinfoPrefixEN.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // tbQuickinfoPrefixDE
            // 
            resources.ApplyResources(this.tbQuickinfoPrefixDE, "tbQuickinfoPrefixDE");
            this.tbQuickinfoPrefixDE.Name = "tbQuickinfoPrefixDE";
            this.tbQuickinfoPrefixDE.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // lColumnDE
            // 
            resources.ApplyResources(this.lColumnDE, "lColumnDE");
            this.lColumnDE.Name = "lColumnDE";
            // 
            // dgvColumnFreeTexts
            // 
            this.dgvColumnFreeTexts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvColumnFreeTexts.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvColumnFreeTexts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvColumnFreeTexts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colDE,
            this.colEN});
            resources.ApplyResources(this.dgvColumnFreeTexts, "dgvColumnFreeTexts");
            this.dgvColumnFreeTexts.Name = "dgvColumnFreeTexts";
            this.dgvColumnFreeTexts.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // colDE
            // 
            resources.ApplyResources(this.colDE, "colDE");
            this.colDE.Name = "colDE";
            // 
            // colEN
            // 
            resources.ApplyResources(this.colEN, "colEN");
            this.colEN.Name = "colEN";
            // 
            // tbShortNameEN
            // 
            resources.ApplyResources(this.tbShortNameEN, "tbShortNameEN");
            this.tbShortNameEN.Name = "tbShortNameEN";
            this.tbShortNameEN.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // lColumnContent
            // 
            resources.ApplyResources(this.lColumnContent, "lColumnContent");
            this.lColumnContent.Name = "lColumnContent";
            // 
            // tbColumnNameDE
            // 
            resources.ApplyResources(this.tbColumnNameDE, "tbColumnNameDE");
            this.tbColumnNameDE.Name = "tbColumnNameDE";
            this.tbColumnNameDE.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // tbColumnNameEN
            // 
            resources.ApplyResources(this.tbColumnNameEN, "tbColumnNameEN");
            this.tbColumnNameEN.Name = "tbColumnNameEN";
            this.tbColumnNameEN.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // lColumnEN
            // 
            resources.ApplyResources(this.lColumnEN, "lColumnEN");
            this.lColumnEN.Name = "lColumnEN";
            // 
            // label32
            // 
            resources.ApplyResources(this.label32, "label32");
            this.label32.Name = "label32";
            // 
            // tbMatchLayerKey
            // 
            resources.ApplyResources(this.tbMatchLayerKey, "tbMatchLayerKey");
            this.tbMatchLayerKey.Name = "tbMatchLayerKey";
            this.tbMatchLayerKey.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // lColumnDescription
            // 
            resources.ApplyResources(this.lColumnDescription, "lColumnDescription");
            this.lColumnDescription.Name = "lColumnDescription";
            // 
            // tbColumnDescriptionEN
            // 
            resources.ApplyResources(this.tbColumnDescriptionEN, "tbColumnDescriptionEN");
            this.tbColumnDescriptionEN.Name = "tbColumnDescriptionEN";
            this.tbColumnDescriptionEN.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // tbColumnKey
            // 
            resources.ApplyResources(this.tbColumnKey, "tbColumnKey");
            this.tbColumnKey.Name = "tbColumnKey";
            this.tbColumnKey.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // label29
            // 
            resources.ApplyResources(this.label29, "label29");
            this.label29.Name = "label29";
            // 
            // tbShortNameDE
            // 
            resources.ApplyResources(this.tbShortNameDE, "tbShortNameDE");
            this.tbShortNameDE.Name = "tbShortNameDE";
            this.tbShortNameDE.Leave += new System.EventHandler(this.tbColumn_Leave);
            // 
            // label30
            // 
            resources.ApplyResources(this.label30, "label30");
            this.label30.Name = "label30";
            // 
            // lColumnName
            // 
            resources.ApplyResources(this.lColumnName, "lColumnName");
            this.lColumnName.Name = "lColumnName";
            // 
            // pnlLayer
            // 
            this.pnlLayer.Controls.Add(this.tbLegendEN);
            this.pnlLayer.Controls.Add(this.tbLegendDE);
            this.pnlLayer.Controls.Add(this.tbLayerNameEN);
            this.pnlLayer.Controls.Add(this.lLAyerEN);
            this.pnlLayer.Controls.Add(this.lLayerDE);
            this.pnlLayer.Controls.Add(this.lLayerName);
            this.pnlLayer.Controls.Add(this.lLayerLegendName);
            this.pnlLayer.Controls.Add(this.tbLayerNameDE);
            this.pnlLayer.Controls.Add(this.label27);
            this.pnlLayer.Controls.Add(this.tbLayerComment);
            this.pnlLayer.Controls.Add(this.btnFillAutomatically);
            this.pnlLayer.Controls.Add(this.tbLayerDomain);
            this.pnlLayer.Controls.Add(this.tbLayerSubtype);
            this.pnlLayer.Controls.Add(this.tbLayerSource);
            this.pnlLayer.Controls.Add(this.label31);
            this.pnlLayer.Controls.Add(this.tbLayerLanguage);
            this.pnlLayer.Controls.Add(this.label26);
            this.pnlLayer.Controls.Add(this.tbLayerCountry);
            this.pnlLayer.Controls.Add(this.label25);
            this.pnlLayer.Controls.Add(this.label24);
            this.pnlLayer.Controls.Add(this.tbLayerScale);
            this.pnlLayer.Controls.Add(this.label5);
            this.pnlLayer.Controls.Add(this.label3);
            this.pnlLayer.Controls.Add(this.label12);
            this.pnlLayer.Controls.Add(this.tbLayerVersion);
            this.pnlLayer.Controls.Add(this.tbLayerKey);
            this.pnlLayer.Controls.Add(this.label15);
            resources.ApplyResources(this.pnlLayer, "pnlLayer");
            this.pnlLayer.Name = "pnlLayer";
            // 
            // tbLegendEN
            // 
            resources.ApplyResources(this.tbLegendEN, "tbLegendEN");
            this.tbLegendEN.Name = "tbLegendEN";
            this.tbLegendEN.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // tbLegendDE
            // 
            resources.ApplyResources(this.tbLegendDE, "tbLegendDE");
            this.tbLegendDE.Name = "tbLegendDE";
            this.tbLegendDE.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // tbLayerNameEN
            // 
            resources.ApplyResources(this.tbLayerNameEN, "tbLayerNameEN");
            this.tbLayerNameEN.Name = "tbLayerNameEN";
            this.tbLayerNameEN.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // lLAyerEN
            // 
            resources.ApplyResources(this.lLAyerEN, "lLAyerEN");
            this.lLAyerEN.Name = "lLAyerEN";
            // 
            // lLayerDE
            // 
            resources.ApplyResources(this.lLayerDE, "lLayerDE");
            this.lLayerDE.Name = "lLayerDE";
            // 
            // lLayerName
            // 
            resources.ApplyResources(this.lLayerName, "lLayerName");
            this.lLayerName.Name = "lLayerName";
            // 
            // lLayerLegendName
            // 
            resources.ApplyResources(this.lLayerLegendName, "lLayerLegendName");
            this.lLayerLegendName.Name = "lLayerLegendName";
            // 
            // tbLayerNameDE
            // 
            resources.ApplyResources(this.tbLayerNameDE, "tbLayerNameDE");
            this.tbLayerNameDE.Name = "tbLayerNameDE";
            this.tbLayerNameDE.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label27
            // 
            resources.ApplyResources(this.label27, "label27");
            this.label27.Name = "label27";
            // 
            // tbLayerComment
            // 
            resources.ApplyResources(this.tbLayerComment, "tbLayerComment");
            this.tbLayerComment.Name = "tbLayerComment";
            this.tbLayerComment.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // btnFillAutomatically
            // 
            resources.ApplyResources(this.btnFillAutomatically, "btnFillAutomatically");
            this.btnFillAutomatically.Name = "btnFillAutomatically";
            this.btnFillAutomatically.UseVisualStyleBackColor = true;
            this.btnFillAutomatically.Click += new System.EventHandler(this.btnFillAutomatically_Click);
            // 
            // tbLayerDomain
            // 
            resources.ApplyResources(this.tbLayerDomain, "tbLayerDomain");
            this.tbLayerDomain.Name = "tbLayerDomain";
            this.tbLayerDomain.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // tbLayerSubtype
            // 
            resources.ApplyResources(this.tbLayerSubtype, "tbLayerSubtype");
            this.tbLayerSubtype.Name = "tbLayerSubtype";
            this.tbLayerSubtype.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // tbLayerSource
            // 
            resources.ApplyResources(this.tbLayerSource, "tbLayerSource");
            this.tbLayerSource.Name = "tbLayerSource";
            this.tbLayerSource.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label31
            // 
            resources.ApplyResources(this.label31, "label31");
            this.label31.Name = "label31";
            // 
            // tbLayerLanguage
            // 
            resources.ApplyResources(this.tbLayerLanguage, "tbLayerLanguage");
            this.tbLayerLanguage.Name = "tbLayerLanguage";
            this.tbLayerLanguage.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label26
            // 
            resources.ApplyResources(this.label26, "label26");
            this.label26.Name = "label26";
            // 
            // tbLayerCountry
            // 
            resources.ApplyResources(this.tbLayerCountry, "tbLayerCountry");
            this.tbLayerCountry.Name = "tbLayerCountry";
            this.tbLayerCountry.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label25
            // 
            resources.ApplyResources(this.label25, "label25");
            this.label25.Name = "label25";
            // 
            // label24
            // 
            resources.ApplyResources(this.label24, "label24");
            this.label24.Name = "label24";
            // 
            // tbLayerScale
            // 
            resources.ApplyResources(this.tbLayerScale, "tbLayerScale");
            this.tbLayerScale.Name = "tbLayerScale";
            this.tbLayerScale.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // tbLayerVersion
            // 
            resources.ApplyResources(this.tbLayerVersion, "tbLayerVersion");
            this.tbLayerVersion.Name = "tbLayerVersion";
            this.tbLayerVersion.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // tbLayerKey
            // 
            resources.ApplyResources(this.tbLayerKey, "tbLayerKey");
            this.tbLayerKey.Name = "tbLayerKey";
            this.tbLayerKey.Leave += new System.EventHandler(this.tbLayer_Leave);
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // pnlLayout
            // 
            this.pnlLayout.Controls.Add(this.pbPreview);
            this.pnlLayout.Controls.Add(this.label2);
            this.pnlLayout.Controls.Add(this.lbLayoutSaved);
            this.pnlLayout.Controls.Add(this.label6);
            this.pnlLayout.Controls.Add(this.tbLayoutStatus);
            this.pnlLayout.Controls.Add(this.label13);
            this.pnlLayout.Controls.Add(this.tbLayoutComment);
            this.pnlLayout.Controls.Add(this.label14);
            this.pnlLayout.Controls.Add(this.tbLayoutKeywords);
            this.pnlLayout.Controls.Add(this.label20);
            this.pnlLayout.Controls.Add(this.tbLayoutCategory);
            this.pnlLayout.Controls.Add(this.label23);
            this.pnlLayout.Controls.Add(this.tbLayoutThema);
            this.pnlLayout.Controls.Add(this.label7);
            this.pnlLayout.Controls.Add(this.tbLayoutVersion);
            this.pnlLayout.Controls.Add(this.label4);
            this.pnlLayout.Controls.Add(this.tbLayoutKey);
            this.pnlLayout.Controls.Add(this.lbLayoutCreated);
            this.pnlLayout.Controls.Add(this.label1);
            resources.ApplyResources(this.pnlLayout, "pnlLayout");
            this.pnlLayout.Name = "pnlLayout";
            // 
            // pbPreview
            // 
            this.pbPreview.BackColor = System.Drawing.Color.White;
            this.pbPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pbPreview, "pbPreview");
            this.pbPreview.Name = "pbPreview";
            this.pbPreview.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lbLayoutSaved
            // 
            resources.ApplyResources(this.lbLayoutSaved, "lbLayoutSaved");
            this.lbLayoutSaved.Name = "lbLayoutSaved";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tbLayoutStatus
            // 
            resources.ApplyResources(this.tbLayoutStatus, "tbLayoutStatus");
            this.tbLayoutStatus.Name = "tbLayoutStatus";
            this.tbLayoutStatus.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // tbLayoutComment
            // 
            resources.ApplyResources(this.tbLayoutComment, "tbLayoutComment");
            this.tbLayoutComment.Name = "tbLayoutComment";
            this.tbLayoutComment.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // tbLayoutKeywords
            // 
            resources.ApplyResources(this.tbLayoutKeywords, "tbLayoutKeywords");
            this.tbLayoutKeywords.Name = "tbLayoutKeywords";
            this.tbLayoutKeywords.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label20
            // 
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            // 
            // tbLayoutCategory
            // 
            resources.ApplyResources(this.tbLayoutCategory, "tbLayoutCategory");
            this.tbLayoutCategory.Name = "tbLayoutCategory";
            this.tbLayoutCategory.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label23
            // 
            resources.ApplyResources(this.label23, "label23");
            this.label23.Name = "label23";
            // 
            // tbLayoutThema
            // 
            resources.ApplyResources(this.tbLayoutThema, "tbLayoutThema");
            this.tbLayoutThema.Name = "tbLayoutThema";
            this.tbLayoutThema.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbLayoutVersion
            // 
            resources.ApplyResources(this.tbLayoutVersion, "tbLayoutVersion");
            this.tbLayoutVersion.Name = "tbLayoutVersion";
            this.tbLayoutVersion.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // tbLayoutKey
            // 
            resources.ApplyResources(this.tbLayoutKey, "tbLayoutKey");
            this.tbLayoutKey.Name = "tbLayoutKey";
            this.tbLayoutKey.Leave += new System.EventHandler(this.tbLayout_Leave);
            // 
            // lbLayoutCreated
            // 
            resources.ApplyResources(this.lbLayoutCreated, "lbLayoutCreated");
            this.lbLayoutCreated.Name = "lbLayoutCreated";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // pnlProject
            // 
            this.pnlProject.Controls.Add(this.label22);
            this.pnlProject.Controls.Add(this.label21);
            this.pnlProject.Controls.Add(this.lbChanged);
            this.pnlProject.Controls.Add(this.lbCreated);
            this.pnlProject.Controls.Add(this.label10);
            this.pnlProject.Controls.Add(this.tbStatus);
            this.pnlProject.Controls.Add(this.label19);
            this.pnlProject.Controls.Add(this.tbComment);
            this.pnlProject.Controls.Add(this.label18);
            this.pnlProject.Controls.Add(this.tbKeywords);
            this.pnlProject.Controls.Add(this.label17);
            this.pnlProject.Controls.Add(this.tbCategory);
            this.pnlProject.Controls.Add(this.label16);
            this.pnlProject.Controls.Add(this.tbCompany);
            this.pnlProject.Controls.Add(this.label8);
            this.pnlProject.Controls.Add(this.tbThema);
            this.pnlProject.Controls.Add(this.label9);
            this.pnlProject.Controls.Add(this.tbAuthor);
            this.pnlProject.Controls.Add(this.label11);
            this.pnlProject.Controls.Add(this.tbTitle);
            resources.ApplyResources(this.pnlProject, "pnlProject");
            this.pnlProject.Name = "pnlProject";
            // 
            // label22
            // 
            resources.ApplyResources(this.label22, "label22");
            this.label22.Name = "label22";
            // 
            // label21
            // 
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            // 
            // lbChanged
            // 
            resources.ApplyResources(this.lbChanged, "lbChanged");
            this.lbChanged.Name = "lbChanged";
            // 
            // lbCreated
            // 
            resources.ApplyResources(this.lbCreated, "lbCreated");
            this.lbCreated.Name = "lbCreated";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // tbStatus
            // 
            resources.ApplyResources(this.tbStatus, "tbStatus");
            this.tbStatus.Name = "tbStatus";
            this.tbStatus.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // tbComment
            // 
            resources.ApplyResources(this.tbComment, "tbComment");
            this.tbComment.Name = "tbComment";
            this.tbComment.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // tbKeywords
            // 
            resources.ApplyResources(this.tbKeywords, "tbKeywords");
            this.tbKeywords.Name = "tbKeywords";
            this.tbKeywords.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label17
            // 
            resources.ApplyResources(this.label17, "label17");
            this.label17.Name = "label17";
            // 
            // tbCategory
            // 
            resources.ApplyResources(this.tbCategory, "tbCategory");
            this.tbCategory.Name = "tbCategory";
            this.tbCategory.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // tbCompany
            // 
            resources.ApplyResources(this.tbCompany, "tbCompany");
            this.tbCompany.Name = "tbCompany";
            this.tbCompany.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // tbThema
            // 
            resources.ApplyResources(this.tbThema, "tbThema");
            this.tbThema.Name = "tbThema";
            this.tbThema.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // tbAuthor
            // 
            resources.ApplyResources(this.tbAuthor, "tbAuthor");
            this.tbAuthor.Name = "tbAuthor";
            this.tbAuthor.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.Name = "tbTitle";
            this.tbTitle.Leave += new System.EventHandler(this.tbProject_Leave);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmProjectProperties
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tvResources);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pnlRight);
            this.Name = "frmProjectProperties";
            ((System.ComponentModel.ISupportInitialize)(this.tvResources)).EndInit();
            this.pnlRight.ResumeLayout(false);
            this.pnlColumn.ResumeLayout(false);
            this.pnlColumn.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvColumnFreeTexts)).EndInit();
            this.pnlLayer.ResumeLayout(false);
            this.pnlLayer.PerformLayout();
            this.pnlLayout.ResumeLayout(false);
            this.pnlLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbPreview)).EndInit();
            this.pnlProject.ResumeLayout(false);
            this.pnlProject.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
