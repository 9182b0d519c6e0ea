using System;

namespace SymeLor.GeoMarketing.Gui.Wizard
{
    /// <summary>
    /// Thrown by DataHandler.CheckCancelled when the user cancelled a running import or geocoding;
    /// the run rolls back and returns ERROR_USERINTERRUPT.
    /// </summary>
    internal class CancelledByUserException : Exception
    {
        public CancelledByUserException()
            : base("Cancelled by user")
        {
        }
    }

    /// <summary>
    /// Ends a running import when a plug-in refused it; the run rolls back and returns
    /// ERROR_PLUGININTERRUPT.
    /// </summary>
    internal class CancelledByPluginException : Exception
    {
        public CancelledByPluginException()
            : base("Cancelled by plug-in")
        {
        }
    }
}
