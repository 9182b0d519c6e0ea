using System;
using System.Windows.Forms;

// The two classes below stand in GuiComponentAccessor.cs, which holds another version's
// GuiComponentAccessor and stays out of the build (GuiComponentAccessor.AddInApi.cs is built); the
// built GuiComponentAccessor, Skin and the skin plug-in use them, so they are built from here.
namespace SymeLor.GeoMarketing.Gui
{
    public class SplashScreenOptions
    {
        public Form SplashScreen;
    }

    public class GuiNotInitializedException : Exception
    {
        /// <summary>
        /// Internal, so only this assembly creates it.
        /// </summary>
        internal GuiNotInitializedException()
            : base("GuiComponentAccessor is not initialized")
        { }
    }
}
