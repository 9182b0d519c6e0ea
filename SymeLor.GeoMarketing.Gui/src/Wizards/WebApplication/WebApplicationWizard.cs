using System;
using SymeLor.GeoMarketing.Api;
using SymeLor.GeoMarketing.Gui.Wizard;
using SymeLor.GeoMarketing.Shared;

namespace SymeLor.GeoMarketing.Gui.Wizards.WebApplication
{
    /// <summary>
    /// The web application export (FileWebApplication): the local target folder, then the clickable
    /// layers of the active map and their columns; Export writes the map into the folder.
    /// </summary>
    internal class WebApplicationWizard : BaseWizard
    {
        public WebApplicationWizard()
        {
            Text = GuiStrings.tbFileWebApplication_Caption;
            LoadSteps += new EventHandler(WebApplicationWizard_LoadSteps);
        }

        private void WebApplicationWizard_LoadSteps(object sender, EventArgs e)
        {
            Steps.Add("SelectLocalTargetDirectory", new SelectLocalTargetDirectory());
            ConfigureColumns columns = new ConfigureColumns();
            // the output is local, so no application settings step follows: this step finishes
            columns.IsFinished = true;
            Steps.Add("ConfigureColumns", columns);
            FirstStepName = "SelectLocalTargetDirectory";
        }

        /// <summary>
        /// Writes the active map with its clickable layers, the data they show and the template
        /// page into the chosen folder; a local page reads its data from the written script, so
        /// the export is fully static.
        /// </summary>
        public string[] Export()
        {
            return GuiComponentAccessor.Instance.ActivatedMap.CreateSVG(
                ((ConfigureColumns)Steps["ConfigureColumns"]).ClickableMapLayers, 96f, 0, false,
                RegioApplication.SvgTemplateDirectory,
                ((SelectLocalTargetDirectory)Steps["SelectLocalTargetDirectory"]).LocalTargetDirectory,
                SvgDynamicMode.FullyStatic);
        }
    }
}
