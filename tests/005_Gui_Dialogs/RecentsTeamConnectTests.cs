using System;
using System.Reflection;
using System.Windows.Forms;
using SymeLor.GeoMarketing.Gui;
using Xunit;

namespace SymeLor.GeoMarketing.Tests.Gui
{
    /// <summary>
    /// The team view of the application menu's recent files (RecentsControl) with a team plug-in's
    /// control.
    /// </summary>
    [Collection("Started program")]
    public class RecentsTeamConnectTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public RecentsTeamConnectTests(StartedProgram started)
        {
        }

        // A logged-in team server whose files cannot be read.
        class FailingTeamConnect : ITeamConnectControl
        {
            public int Initialized;
            public override bool IsLoggedIn { get { return true; } }
            public override bool Login() { return true; }
            public override bool Initialize()
            {
                if (++Initialized > 20)
                    throw new InvalidOperationException("Initialize asked again and again");
                return false;
            }
        }

        // The user is logged in and the team view cannot be filled: the click asks the server once.
        [Fact]
        public void TeamButton_InitializeFailsWhileLoggedIn_AsksOnce()
        {
            ITeamConnectControl before = GuiComponentAccessor.Instance.TeamConnectControl;
            FailingTeamConnect team = new FailingTeamConnect();
            GuiComponentAccessor.Instance.TeamConnectControl = team;
            try
            {
                using (Control recents = (Control)Activator.CreateInstance(typeof(GuiComponentAccessor).Assembly.GetType("SymeLor.GeoMarketing.Gui.Controls.RecentsControl", true), true))
                {
                    recents.GetType().GetMethod("btnTC_Click", Any).Invoke(recents, new object[] { null, EventArgs.Empty });
                }
                Assert.Equal(1, team.Initialized);
            }
            finally
            {
                GuiComponentAccessor.Instance.TeamConnectControl = before;
                team.Dispose();
            }
        }
    }
}
