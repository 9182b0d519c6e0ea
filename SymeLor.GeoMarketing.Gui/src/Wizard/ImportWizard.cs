using System;
using System.Drawing;
using SymeLor.GeoMarketing.Api;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
	/// <summary>
	/// Imports a table into a layer of the project, geocodes it into a point or line layer, or runs
	/// a recorded import: SelectImportGeocode chooses, SelectDataSource opens the source, the text
	/// steps describe a text source, ChooseTable picks the table of a database, MatchColumns and
	/// ConfigurateImport (or ConfigurateAddressGeocode) set the columns and run the DataHandler, and
	/// ImportFinished commits. The picture in the header tells import and geocoding apart.
	/// </summary>
	internal class ImportWizard : DataHandlerWizard
	{
		private Project _Project;
		private Bitmap _ImportBitmap = new Bitmap(typeof(ImportWizard), "Import.png");
		private Bitmap _GeocodeBitmap = new Bitmap(typeof(ImportWizard), "Geocode.png");

		public ImportWizard(Project project)
		{
			_Project = project;
			DataHandler = new DataHandler(project, this);
			FirstStepName = "SelectImportGeocode";
			_HelpTopic = HelpTopics.ImportWizard;
			this.LoadSteps += new EventHandler(this.ImportWizard_LoadSteps);
		}

		public Project Project
		{
			get { return _Project; }
		}

		public void showImportBitmap()
		{
			Logo = _ImportBitmap;
		}

		public void showGeocodeBitmap()
		{
			Logo = _GeocodeBitmap;
		}

		/// <summary>
		/// Steps are linked by name: the names are the ones the steps give as NextStep and PreviousStep.
		/// </summary>
		private void ImportWizard_LoadSteps(object sender, EventArgs e)
		{
			try
			{
				AddStep("SelectImportGeocode", new SelectImportGeocode());
				AddStep("SelectDataSource", new SelectDataSource());
				AddStep("ChooseTable", new ChooseTable());
				AddStep("TextWizardDataDefinition", new TextWizardDataDefinition());
				AddStep("TextWizardDataSeparation", new TextWizardDataSeparation());
				AddStep("TextWizardFixedWidthSeparation", new TextWizardFixedWidthSeparation());
				AddStep("TextWizardColumnDefinition", new TextWizardColumnDefinition());
				AddStep("ConfigurateGeocode", new ConfigurateGeocode());
				AddStep("MatchColumns", new MatchColumns());
				AddStep("ConfigurateImport", new ConfigurateImport());
				AddStep("ConfigurateAddressGeocode", new ConfigurateAddressGeocode());
				BaseStep stepImportFinished = new ImportFinished12();
				stepImportFinished.IsFinished = true;
				AddStep("ImportFinished", stepImportFinished);
			}
			catch (Exception ex)
			{
				GuiTools.HandleUnexpectedException(this, ex);
			}
		}
	}
}
