/*
 * Export settings are kept in serializable objects of two shapes, and ExportWizard is the form
 * that registers the export steps and passes context to them. ExportConfig holds a unit index,
 * DPI, width and height, while ExportConfig12 holds a resolution index, DPI and width only; both
 * carry the same per-format image options, and each has a PDF subclass. When LoadSteps fires, the
 * wizard adds its steps under string keys, with "ChooseAction" as the first step. At that moment
 * it hands the current layer and layout to the steps that need them, so callers must set
 * CurrentLayer and CurrentLayout before that event. When the form closes, it asks two steps to
 * close what they hold open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Reporting;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Shared;
using System.Drawing.Imaging;

namespace SymeLor.GeoMarketing.Gui.Wizard {
    /// <summary>
    /// Dpi, Width and Height are strings, so whoever reads them must convert them to numbers; the
    /// two constructors differ only in whether these five fields are filled.
    /// </summary>
    [Serializable]
    class ExportConfig {
        /// <summary>
        /// Only the five general fields are set here; the format options keep their initializer
        /// values.
        /// </summary>
        public ExportConfig(int formatIndex, int unitIndex, string dpi, string width, string height)
        {
            FormatIndex = formatIndex;
            UnitIndex = unitIndex;
            Dpi = dpi;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Every field stays at its initializer value.
        /// </summary>
        public ExportConfig() {
        }

        public int FormatIndex = 0;
        public int UnitIndex = 0;
        public string Dpi = "";
        public string Width = "";
        public string Height = "";

        public bool BMP8Bit = false;
        public bool GIFOptimize = false;
        public bool PNG8Bit = false;

        /// <summary>
        /// These defaults of 70 quality, 24-bit LZW TIFF and 255 GIF colours match the initial
        /// state of the TiffOptions and GifOptions controls.
        /// </summary>
        public long JPGQuality = 70;
        public long TIFFColorDepth = 24;
        /// <summary>
        /// TiffOptions shows only LZW or no compression, so any other value stored here reads back
        /// from that control as CompressionNone.
        /// </summary>
        public EncoderValue TIFFCompress = EncoderValue.CompressionLZW;
        /// <summary>
        /// GifOptions accepts only 3 to 255, so a stored value outside that range makes its Colors
        /// setter throw.
        /// </summary>
        public int GIFColors = 255;
    }

    [Serializable]
    class PdfExportConfig: ExportConfig {
        /// <summary>
        /// The field is marked obsolete in favour of Layout.SaveToPdf but is still serialized with
        /// the object.
        /// </summary>
        [Obsolete("Use Layout.SaveToPdf")]
        public bool EmbedVectors = false;

        /// <summary>
        /// Unlike its base, this class has no parameterless constructor, so all five values must be
        /// supplied.
        /// </summary>
        public PdfExportConfig(int formatIndex, int unitIndex, string dpi, string width, string height): base(formatIndex, unitIndex, dpi, width, height) { }

    }

    /// <summary>
    /// This class does not derive from ExportConfig, so the two can't be used in place of each
    /// other; ResolutionIndex takes the place of UnitIndex, and there is no Height.
    /// </summary>
    [Serializable]
    class ExportConfig12
    {
        public ExportConfig12(int formatIndex, int resolutionIndex, string dpi, string width)
        {
            FormatIndex = formatIndex;
            ResolutionIndex = resolutionIndex;
            Dpi = dpi;
            Width = width;
        }

        public ExportConfig12()
        {
        }

        public int FormatIndex = 0;
        public int ResolutionIndex = 0;
        public string Dpi = "";
        public string Width = "";

        public bool BMP8Bit = false;
        public bool GIFOptimize = false;
        public bool PNG8Bit = false;

        public long JPGQuality = 70;
        public long TIFFColorDepth = 24;
        public EncoderValue TIFFCompress = EncoderValue.CompressionLZW;
        public int GIFColors = 255;
    }

    [Serializable]
    class PdfExportConfig12 : ExportConfig12
    {
        [Obsolete("Use Layout.SaveToPdf")]
        public bool EmbedVectors = false;

        /// <summary>
        /// As with PdfExportConfig, only the full constructor exists here.
        /// </summary>
        public PdfExportConfig12(int formatIndex, int resolutionIndex, string dpi, string width) : base(formatIndex, resolutionIndex, dpi, width)
        { }

    }


    internal class ExportWizard : SymeLor.GeoMarketing.Gui.Wizard.BaseWizard {
        #region Felder

        private System.ComponentModel.IContainer components;

        // Wir wollen keine Singletons. Die geöffnete Karte (fortan Projekt) wird zwischen den CurrentProject gespeichert.
        private SymeLor.GeoMarketing.Api.Project _Project;
        private SymeLor.GeoMarketing.Api.Layer _Layer;
        private SymeLor.GeoMarketing.Api.Layout _Layout;
        private SymeLor.GeoMarketing.Api.Map _Map;
        private string _Target;
        private GuiManager _GuiManager;
        #endregion

        #region Eigenschaften

        public string TargetToOpen {
            get { return _Target; }
            set { _Target = value; }
        }

        /// <summary>
        /// Runs an export of the layout's page as the page view shows it: a window that shows only
        /// its map lets the page draw just that map in the window's extent, so the map-only map is
        /// cleared for the export and put back, as File Send map as mail does.
        /// </summary>
        internal static void AsThePageViewShows(SymeLor.GeoMarketing.Api.Layout layout, Action export)
        {
            // The map-only map is saved first so that the finally block can put back exactly what
            // was there, including null.
            SymeLor.GeoMarketing.Interfaces.IMap mapOnlyMap = layout.InternalLayout.MapOnlyMap;
            layout.InternalLayout.MapOnlyMap = null;
            // Because the restore sits in finally, the layout gets its map-only map back even when
            // export throws; the exception still propagates to the caller.
            try { export(); }
            finally { layout.InternalLayout.MapOnlyMap = mapOnlyMap; }
        }

        /// <summary>
        /// Die im Explorer aktuell ausgewählte Karte
        /// </summary>

        public SymeLor.GeoMarketing.Api.Map CurrentMap {
            get { return _Map; }
            set { _Map = value; }
        }

        /// <summary>
        /// Das im Explorer aktuell ausgewählte Layout
        /// </summary>

        public SymeLor.GeoMarketing.Api.Layout CurrentLayout {
            get { return _Layout; }
            set { _Layout = value; }
        }

        /// <summary>
        /// Die im Explorer aktuell ausgewählte thematische Ebene
        /// </summary>

        public SymeLor.GeoMarketing.Api.Layer CurrentLayer {
            get { return _Layer; }
            set { _Layer = value; }
        }

        /// <summary>
        /// Das im Explorer aktuell geöffnete Projekt
        /// </summary>

        public SymeLor.GeoMarketing.Api.Project CurrentProject {
            get { return _Project; }
            set { _Project = value; }
        }

        /// <summary>
        /// Die Managerklasse für verschiedene Details
        /// </summary>

        public GuiManager GuiManager {
            get { return _GuiManager; }
        }

        /// <summary>
        /// Erstellt einen neuen Export-Assistenten
        /// </summary>

        public ExportWizard(GuiManager manager) {
            //
            // Erforderlich für die Windows Form-Designerunterstützung
            //

            InitializeComponent();
            // The help topic is set after InitializeComponent, so it is the value in effect when
            // the form is shown.
            base._HelpTopic = "exportieren.htm";
            _GuiManager = manager;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Components are disposed only when called from Dispose(), not from a finalizer;
            // base.Dispose runs in both cases.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Designerunterstützung - diese Methode nicht mit
        /// dem Quelltext-Editor ändern.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportWizard));
            this.SuspendLayout();
            // 
            // help
            // 
            resources.ApplyResources(this.help, "help");
            // 
            // cancel
            // 
            resources.ApplyResources(this.cancel, "cancel");
            // 
            // next
            // 
            resources.ApplyResources(this.next, "next");
            // 
            // panelStep
            // 
            this.panelStep.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.panelStep, "panelStep");
            // 
            // ExportWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FirstStepName = "ChooseAction";
            this.Logo = SymeLor.GeoMarketing.Gui.IconResources.inbox_out_64;
            this.Name = "ExportWizard";
            this.ShowInTaskbar = false;
            this.SideBarImage = SymeLor.GeoMarketing.Gui.WizardResources.wizard;
            this.SideBarLogo = SymeLor.GeoMarketing.Gui.IconResources.inbox_out_64;
            this.LoadSteps += new System.EventHandler(this.ExportWizard_LoadSteps);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ExportWizard_Closing);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportWizard_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion

        #region Ereignisbehandlung

        /// <summary>
        /// Each GetStep cast below assumes the step registered under that key has the cast type, so
        /// a key and its type must be changed together.
        /// </summary>
        private void ExportWizard_LoadSteps(object sender, System.EventArgs e) {
            try {
                AddStep("ChooseAction", new ChooseAction());
                // The step receives the _Layer reference as it is now; setting CurrentLayer later
                // does not update the step.
                AddStep("ExportLayertable", new ExportLayertable());
                ((ExportLayertable)GetStep("ExportLayertable")).CurrentLayer = _Layer;
                AddStep("ChooseLayouts", new ChooseLayouts());
                AddStep("ExportLayoutAsGraphic", new ExportLayoutAsGraphic());
                // The same applies here: the layout is copied at load time, so a later change to
                // CurrentLayout does not reach this step.
                AddStep("ExportLayoutAsClickableMap", new ExportLayoutAsClickableMap());
                ((ExportLayoutAsClickableMap)GetStep("ExportLayoutAsClickableMap")).CurrentLayout = _Layout;
                AddStep("ConfigurateClickActions", new ConfigurateClickActions(_GuiManager));
                AddStep("ExportFinished", new ExportFinished());
            } catch (Exception ex) {
                // If a step constructor fails, loading stops at that point and the remaining steps
                // are not added; nothing here removes the steps added before it.
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// The Closing and FormClosing handlers both call CloseIfNecessary on the click-action
        /// step, so that method must tolerate being called twice during one close.
        /// </summary>
        private void ExportWizard_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // If the first call throws, the second one is skipped and the exception is handled
            // below.
            try {
                ((ExportLayertable)GetStep("ExportLayertable")).CloseLayerIfNecessary();
                ((ConfigurateClickActions)GetStep("ConfigurateClickActions")).CloseIfNecessary();
            } catch (Exception ex) {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        /// <summary>
        /// Neither closing handler sets e.Cancel, so the form always closes, even after an error.
        /// </summary>
        private void ExportWizard_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
            try {
                ((ConfigurateClickActions)GetStep("ConfigurateClickActions")).CloseIfNecessary();
            } catch (Exception ex) {
                GuiTools.HandleUnexpectedException(this, ex);
            }
        }

        #endregion
    }
}
